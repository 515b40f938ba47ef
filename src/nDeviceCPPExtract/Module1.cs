/*
 * Gathers extern bindings to C runtime, Windows, osal* and DLMS routines together with the managed
 * helpers that sit beside them. Per-device methods either tear a driver object down by casting it
 * to a shared base type and passing it to that base's teardown routine, or return fixed protocol
 * facts such as response lengths, archive depths and quality codes. Pure helpers convert between
 * BCD, hex text and integers and compute checksums, parity and powers. Native structs reach
 * managed objects through a GCHandle kept in their first eight bytes, which must be allocated,
 * then set or read, then freed. Module load and unload share the counter tqj and the once-flag
 * ShutdownStarted.
 */
using g;
using SerialTepl;
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;

internal partial class Module1
{
	/// <summary>
	/// OnDomainUnload flips this from 0 to 1 with Interlocked.Exchange, so its unload work runs at
	/// most once; ClearInitFlag sets it back to 0. FixedAddressValueType gives each such static one
	/// fixed address, so native code can hold a pointer to it.
	/// </summary>
	[FixedAddressValueType]
	internal static int ShutdownStarted;

	/// <summary>
	/// Set back to Progress.Initial by ResetInitProgress; each Progress field here has its own
	/// Reset* method that does the same.
	/// </summary>
	[FixedAddressValueType]
	internal static Progress InitProgress;

	[FixedAddressValueType]
	internal static Progress UnloadProgress;

	/// <summary>
	/// OnDomainUnload does nothing while this is 0, whatever ShutdownStarted holds;
	/// ClearUnloadHandlerCount zeroes it.
	/// </summary>
	[FixedAddressValueType]
	internal static int UnloadHandlerCount;

	[FixedAddressValueType]
	internal static bool NativeStateLoaded;

	[FixedAddressValueType]
	internal static Progress StartupProgress;

	[FixedAddressValueType]
	internal static Progress ExitProgress;

	/// <summary>
	/// EncodePointer turns a pointer into a form that only DecodePointer in the same process turns
	/// back. The exit-list pointers set in _initatexit_m and _initatexit_app_domain are stored in
	/// encoded form, so any reader must decode them before dereferencing.
	/// </summary>
	[DllImport("KERNEL32.dll")]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[SuppressUnmanagedCodeSecurity]
	[SecurityCritical]
	public unsafe static extern void* DecodePointer(void* _Ptr);
	[DllImport("KERNEL32.dll")]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[SuppressUnmanagedCodeSecurity]
	[SecurityCritical]
	public unsafe static extern void* EncodePointer(void* _Ptr);

	/// <summary>
	/// Raw GCHandle value read by GetThreadDataValue; null means no handle is held.
	/// SetThreadDataValue clears it before passing the new object to yvp.
	/// </summary>
	[FixedAddressValueType]
	internal unsafe static void* ThreadDataHandle;

	/// <summary>
	/// Nesting depth for EnterThreadLock and ExitThreadLock; when ExitThreadLock brings it to 0,
	/// yvr runs.
	/// </summary>
	[FixedAddressValueType]
	internal static int ThreadLockDepth;

	/// <summary>
	/// Room, in entries, of the app-domain exit list; _initatexit_app_domain sets 32 for a 256-byte
	/// block of eight-byte function pointers.
	/// </summary>
	[FixedAddressValueType]
	internal static ulong __exit_list_size_app_domain;

	/// <summary>
	/// Start of the app-domain exit list, stored encoded; it starts equal to
	/// __onexitend_app_domain, which marks an empty list.
	/// </summary>
	[FixedAddressValueType]
	internal unsafe static delegate*<void>* __onexitbegin_app_domain;

	[FixedAddressValueType]
	internal unsafe static delegate*<void>* __onexitend_app_domain;

	/// <summary>
	/// The externs from here on have no managed body: calls go straight to native code with the
	/// security stack walk suppressed, so every pointer argument must point to live memory of the
	/// expected native layout for the whole call.
	/// </summary>
	[DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int atoi(sbyte* p0);

	[DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void DeleteCriticalSection(_RTL_CRITICAL_SECTION* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void osalMemFree(void* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void delete(void* p0);

	[DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void InitializeCriticalSection(_RTL_CRITICAL_SECTION* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void* @new(ulong p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void* osalMemAlloc(ulong p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void DeleteArray(void* p0, ulong p1);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int cl_read(dlmsSettings* p0, gxObject* p1, byte p2, message* p3);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int cosem_createObject(tagDLMS_OBJECT_TYPE p0, gxObject** p1);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int time_fromUnixTime3(gxtime* p0, ushort* p1, byte* p2, byte* p3, byte* p4, byte* p5, byte* p6, byte* p7);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void cl_init(dlmsSettings* p0, byte p1, ushort p2, uint p3, DLMS_AUTHENTICATION p4, sbyte* p5, DLMS_INTERFACE_TYPE p6);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int var_init(tagdlmsVARIANT* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int cl_parseApplicationAssociationResponse(dlmsSettings* p0, gxByteBuffer* p1);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int va_getByIndex(variantArray* p0, int p1, tagdlmsVARIANT** p2);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int cl_getData(dlmsSettings* p0, gxByteBuffer* p1, gxReplyData* p2);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern byte reply_isMoreData(gxReplyData* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int cl_releaseRequest(dlmsSettings* p0, message* p1);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void cl_clear(dlmsSettings* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int cl_getApplicationAssociationRequest(dlmsSettings* p0, message* p1);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int cl_parseAAREResponse(dlmsSettings* p0, gxByteBuffer* p1);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int cosem_init4(void* p0, ushort p1, tagDLMS_OBJECT_TYPE p2, byte* p3);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int cl_readRowsByEntry(dlmsSettings* p0, gxProfileGeneric* p1, uint p2, uint p3, message* p4);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int cl_receiverReady(dlmsSettings* p0, DLMS_DATA_REQUEST_TYPES p1, gxByteBuffer* p2);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int bb_clear(gxByteBuffer* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int cl_disconnectRequest(dlmsSettings* p0, message* p1);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int var_clear(tagdlmsVARIANT* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void obj_clear(gxObject* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int cl_parseUAResponse(dlmsSettings* p0, gxByteBuffer* p1);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int cl_write(dlmsSettings* p0, gxObject* p1, byte p2, message* p3);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int var_toInteger(tagdlmsVARIANT* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int bb_init(gxByteBuffer* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int cl_readRowsByRange(dlmsSettings* p0, gxProfileGeneric* p1, uint p2, uint p3, message* p4);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int cl_updateValue(dlmsSettings* p0, gxObject* p1, byte p2, tagdlmsVARIANT* p3);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void time_init(gxtime* p0, ushort p1, byte p2, byte p3, byte p4, byte p5, byte p6, ushort p7, short p8);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int arr_getByIndex(gxArray* p0, ushort p1, void** p2);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int cl_aarqRequest(dlmsSettings* p0, message* p1);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void reply_clear(gxReplyData* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int cl_method(dlmsSettings* p0, gxObject* p1, byte p2, tagdlmsVARIANT* p3, message* p4);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void reply_init(gxReplyData* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern sbyte* ba_toString(bitArray* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int bb_capacity(gxByteBuffer* p0, uint p1);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void mes_init(message* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void mes_clear(message* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int cl_snrmRequest(dlmsSettings* p0, message* p1);

	[DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void* memmove(void* p0, void* p1, ulong p2);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern double var_toDouble(tagdlmsVARIANT* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern osalTime_RTC_s* osalUnixTimeToRTC_Time(long* p0, osalTime_RTC_s* p1);

	[DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern sbyte* strchr(sbyte* p0, int p1);

	[DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern sbyte* strncpy(sbyte* p0, sbyte* p1, ulong p2);

	[DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern sbyte* strstr(sbyte* p0, sbyte* p1);

	[DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern uint strtoul(sbyte* p0, sbyte** p1, int p2);

	[DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern double atof(sbyte* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void* NewArray(ulong p0);

	/// <summary>
	/// Sized delete: the second argument is the byte size of the block, as DeleteRecord20 passes
	/// 24.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void delete(void* p0, ulong p1);

	[DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void __std_exception_copy(__std_exception_data* p0, __std_exception_data* p1);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void DeleteArray(void* p0);

	[DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void __std_exception_destroy(__std_exception_data* p0);

	[DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern sbyte* strtok(sbyte* p0, sbyte* p1);

	[DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void _CxxThrowException(void* p0, _s__ThrowInfo* p1);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static extern bool osalRTC_TimeToUnixTime(osalTime_RTC_s* p0, long* p1);

	[DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern float sqrtf(float p0);

	[DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int atol(sbyte* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void* osalMemRealloc(void* p0, ulong p1);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void* osalMemAllocClear(ulong p0, ulong p1);

	[DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int strcpy_s(sbyte* p0, ulong p1, sbyte* p2);

	[DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int strncmp(sbyte* p0, sbyte* p1, ulong p2);

	[DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void* malloc(ulong p0);

	[DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void free(void* p0);

	[DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern int __CxxQueryExceptionSize();

	[DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int __CxxDetectRethrow(void* p0);

	[DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void __CxxUnregisterExceptionObject(void* p0, int p1);

	[DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int __CxxExceptionFilter(void* p0, void* p1, int p2, void* p3);

	[DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern TimeStruct* _gmtime64(long* p0);

	[DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int __CxxRegisterExceptionObject(void* p0, void* p1);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static extern bool osalInit(osalInitParams_t* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void* osalMemAllocExHook(osalMemPartition_t* p0, ulong p1, uint p2);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void osalMemFreeExHook(osalMemPartition_t* p0, void* p1);

	[DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void LeaveCriticalSection(_RTL_CRITICAL_SECTION* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void osalDeleteMemPartition(osalMemPartition_t* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static extern bool osalGetMemPartitionState(osalMemPartition_t* p0, osalMemPartitionState_t* p1);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void osalTerm();

	[DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void EnterCriticalSection(_RTL_CRITICAL_SECTION* p0);

	[DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int strtol(sbyte* p0, sbyte** p1, int p2);

	[DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern int isxdigit(int p0);

	[DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern long _mktime64(TimeStruct* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static extern bool osalDestroyTimer(osalTimer_s* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static extern bool osalCancelTimer(osalTimer_s* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static extern bool osalWaitTimer(osalTimer_s* p0, uint p1);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern osalTimer_s* osalInitializeTimer(osalTimer_s* p0, [MarshalAs(UnmanagedType.U1)] bool p1);

	[DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern sbyte* strncat(sbyte* p0, sbyte* p1, ulong p2);

	[DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void SetLastError(uint p0);

	[DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern int isdigit(int p0);

	[DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int __FrameUnwindFilter(_EXCEPTION_POINTERS* p0);

	[DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void** __current_exception_context();

	[DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void terminate();

	[DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void** __current_exception();

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void* _getFiberPtrId();

	[DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void _cexit();

	[DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void Sleep(uint p0);

	[DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void abort();

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void __security_init_cookie();

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void _Init_thread_wait(uint p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void _Init_thread_notify();

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void _Init_thread_unlock();

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void _Init_thread_lock();

	/// <summary>
	/// Placement-delete overloads like this one have empty bodies and release nothing; the tag type
	/// only picks which overload applies.
	/// </summary>
	internal unsafe static void delete(void* A_0, void* A_1, al.__clr_placement_new_t A_2)
	{
	}

	/// <summary>
	/// Returns false for every device and parameter list, so callers see the write as not carried
	/// out.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool DeviceSetParams(DEVICE* a, ParamVals_t* Values, ushort count)
	{
		return false;
	}

	/// <summary>
	/// The DEVICE base reports 0 journals; DeviceGetJournalDescription below also returns 0 and
	/// writes nothing into Descr.
	/// </summary>
	internal unsafe static int DeviceGetJournalCount(DEVICE* a)
	{
		return 0;
	}

	internal unsafe static int DeviceGetJournalDescription(DEVICE* a, int JID, sbyte* Descr, int DescrSize)
	{
		return 0;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool DeviceGetInfo(DEVICE* a, DEVICE.DeviceInfo_t di, ParamValue_t* pv)
	{
		return false;
	}

	/// <summary>
	/// Reinterprets the driver as its DEVICE base and passes it to wye; the cast holds only while
	/// the DEVICE part sits at offset 0 of the derived struct. Most Destroy* methods below have
	/// this shape, using wye, tuf, wxm, xie, xpt, yfd, whw, wqp, xdf or vpu as the base routine.
	/// </summary>
	internal unsafe static void DestroyBETAR_WATER(BETAR_WATER* a)
	{
		wye((DEVICE*)(void*)a);
	}

	/// <summary>
	/// Runs tso on the record, then frees the pointer held in the record's first eight bytes, not
	/// the record itself. Each DeleteRecord* and Delete*Record method here follows the same two
	/// steps with its own first call; DeleteRecord20 also passes a size of 24.
	/// </summary>
	internal unsafe static void DeleteRecord16(Record16* a)
	{
		tso(a);
		delete((void*)*(long*)a);
	}

	internal unsafe static void delete(void* A_0, void* A_1, aa.__clr_placement_new_t A_2)
	{
	}

	internal unsafe static void DestroyCustomDevice(CustomDevice* a)
	{
		wye((DEVICE*)(void*)a);
	}

	/// <summary>
	/// Gives null for every authentication level, so a caller must handle a null password.
	/// </summary>
	internal unsafe static sbyte* DlmsGetPassword(DLMSBase* a, DLMS_AUTHENTICATION auth)
	{
		return null;
	}

	internal unsafe static void DeleteRecord06(Record06* a)
	{
		twd(a);
		delete((void*)*(long*)a);
	}

	internal unsafe static void DeleteEkRecord(ek* a)
	{
		twc(a);
		delete((void*)*(long*)a);
	}

	internal unsafe static void DeleteElRecord(el* a)
	{
		twb(a);
		delete((void*)*(long*)a);
	}

	internal unsafe static void DeleteRecord07(Record07* a)
	{
		twa(a);
		delete((void*)*(long*)a);
	}

	internal unsafe static void DeleteRecord08(Record08* a)
	{
		tvz(a);
		delete((void*)*(long*)a);
	}

	internal unsafe static void DeleteRecord04(Record04* a)
	{
		tvy(a);
		delete((void*)*(long*)a);
	}

	internal unsafe static void DeleteRecord05(Record05* a)
	{
		tvx(a);
		delete((void*)*(long*)a);
	}

	internal unsafe static void delete(void* A_0, void* A_1, r.__clr_placement_new_t A_2)
	{
	}

	/// <summary>
	/// DLMS-based meters go through their DLMSBase view and tuf instead of the DEVICE view and wye.
	/// </summary>
	internal unsafe static void DestroyEnergomeraCE207_SPODES(EnergomeraCE207_SPODES* a)
	{
		tuf((DLMSBase*)(void*)a);
	}

	internal unsafe static void DestroySPODESBase(SPODESBase* a)
	{
		tuf((DLMSBase*)(void*)a);
	}

	internal unsafe static void DestroyEnergomeraCE208S7_SPODES(EnergomeraCE208S7_SPODES* a)
	{
		tuf((DLMSBase*)(void*)a);
	}

	internal unsafe static void DestroyEnergomeraCE307_SPODES(EnergomeraCE307_SPODES* a)
	{
		tuf((DLMSBase*)(void*)a);
	}

	internal unsafe static void DestroyEnergomeraCE308_SPODES(EnergomeraCE308_SPODES* a)
	{
		tuf((DLMSBase*)(void*)a);
	}

	internal unsafe static void DestroyIProm1(IProm1* a)
	{
		tuf((DLMSBase*)(void*)a);
	}

	internal unsafe static void DestroyMercury_234_SPODES(Mercury_234_SPODES* a)
	{
		tuf((DLMSBase*)(void*)a);
	}

	internal unsafe static void DestroyMilur307S(Milur307S* a)
	{
		tuf((DLMSBase*)(void*)a);
	}

	internal unsafe static void DestroyMirS07Frame(MirS07Frame* a)
	{
		tuf((DLMSBase*)(void*)a);
	}

	internal unsafe static void DestroyHeatMeterMD(HeatMeterMD* a)
	{
		wye((DEVICE*)(void*)a);
	}

	internal unsafe static void DestroyPulsarM(PulsarM* a)
	{
		wye((DEVICE*)(void*)a);
	}

	internal unsafe static void DestroyPulsarTV(PulsarTV* a)
	{
		wye((DEVICE*)(void*)a);
	}

	internal unsafe static void DestroyPulsar1ph_spodesV1(Pulsar1ph_spodesV1* a)
	{
		tuf((DLMSBase*)(void*)a);
	}

	internal unsafe static void DestroyPulsar3ph_spodesV1(Pulsar3ph_spodesV1* a)
	{
		tuf((DLMSBase*)(void*)a);
	}

	internal unsafe static void DestroyQUANT_ST1000_09(QUANT_ST1000_09* a)
	{
		tuf((DLMSBase*)(void*)a);
	}

	internal unsafe static void DestroyQUANT_ST2000_12(QUANT_ST2000_12* a)
	{
		tuf((DLMSBase*)(void*)a);
	}

	internal unsafe static void DestroyCustomBusDevice(CustomBusDevice* a)
	{
		wye((DEVICE*)(void*)a);
	}

	/// <summary>
	/// Every Modbus device defaults to slave address 1.
	/// </summary>
	internal unsafe static byte ModbusGetDefaultSlaveId(ModbusDevice* a)
	{
		return 1;
	}

	/// <summary>
	/// Returns errorCode unchanged; command, packet, packetSize and tryCount are ignored.
	/// </summary>
	internal unsafe static int ModbusHandleError(ModbusDevice* a, byte command, void* packet, byte packetSize, byte errorCode, byte tryCount)
	{
		return errorCode;
	}

	internal unsafe static void DestroyModbusDevice(ModbusDevice* a)
	{
		wye((DEVICE*)(void*)a);
	}

	internal unsafe static void DestroySKM2(SKM2* a)
	{
		wye((DEVICE*)(void*)a);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool Skm2GetTime(SKM2* a, sbyte* Address, osalTime_RTC_s* Time)
	{
		return false;
	}

	internal unsafe static void DestroyVector300(Vector300* a)
	{
		tuf((DLMSBase*)(void*)a);
	}

	internal unsafe static void delete(void* A_0, void* A_1, an.__clr_placement_new_t A_2)
	{
	}

	internal unsafe static void DestroyVZLJOT_TCPB25(VZLJOT_TCPB25* a)
	{
		wye((DEVICE*)(void*)a);
	}

	/// <summary>
	/// Fixed retry count of 5 for this driver.
	/// </summary>
	internal unsafe static int VzljotTcpb25GetTryCount(VZLJOT_TCPB25* a)
	{
		return 5;
	}

	internal unsafe static void DeleteRecord27(Record27* a)
	{
		ueu(a);
		delete((void*)*(long*)a);
	}

	internal unsafe static void DeleteRecord21(Record21* a)
	{
		uet(a);
		delete((void*)*(long*)a);
	}

	internal unsafe static void delete(void* A_0, void* A_1, ao.__clr_placement_new_t A_2)
	{
	}

	internal unsafe static void DestroyABB(ABB* a)
	{
		wye((DEVICE*)(void*)a);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool AbbPrepareTasks(ABB* a, Task_list* lst)
	{
		return true;
	}

	/// <summary>
	/// Expected reply length for a sent command: 103 for command 20 and -1 for any other; neither
	/// buffer is read.
	/// </summary>
	internal unsafe static short AbbGetResponseLength(byte* sendBuf, int sendSize, byte* recvBuf, int recvSize, byte command)
	{
		if (command != 20)
		{
			return -1;
		}
		return 103;
	}

	internal unsafe static void DestroyABBBase(ABBBase* a)
	{
		wye((DEVICE*)(void*)a);
	}

	internal unsafe static void DestroyABB_A4x(ABB_A4x* a)
	{
		wye((DEVICE*)(void*)a);
	}

	internal unsafe static void DestroyABB_E3x(ABB_E3x* a)
	{
		wye((DEVICE*)(void*)a);
	}

	/// <summary>
	/// Runs round indices 0 through 10 in order. Round 0 is a single uge call; rounds 1 to 9 call
	/// ugf, ugg and ugh before uge; round 10 skips ugh. AesDecryptBlock walks the same rounds
	/// backwards, so the two must change together.
	/// </summary>
	internal unsafe static void AesEncryptBlock(Aes128* a)
	{
		byte b = 0;
		do
		{
			// b is 0 only on the first pass, which skips the three preparatory calls.
			if (b != 0)
			{
				ugf(a);
				ugg(a);
				if (b != 10)
				{
					ugh(a);
				}
			}
			uge(a, b);
			b++;
		}
		while (b <= 10);
	}

	/// <summary>
	/// Mirrors AesEncryptBlock: uge with index 10 first, then for rounds 9 down to 1 the sequence
	/// ugk, ugj, uge, ugi, and finally ugk, ugj and uge with index 0.
	/// </summary>
	internal unsafe static void AesDecryptBlock(Aes128* a)
	{
		uge(a, 10);
		byte b = 9;
		do
		{
			ugk(a);
			ugj(a);
			uge(a, b);
			ugi(a);
			b--;
		}
		while (b > 0);
		ugk(a);
		ugj(a);
		uge(a, 0);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool AesTransform(Aes128* a, void* source, void* dest, uint length)
	{
		return ugq(a, source, dest, length, false);
	}

	internal unsafe static void DestroyAGAT(AGAT* a)
	{
		wye((DEVICE*)(void*)a);
	}

	internal unsafe static void DestroyAGAT227M1(AGAT227M1* a)
	{
		wye((DEVICE*)(void*)a);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool ApatorElfPrepareTasks(ApatorElf* a, Task_list* lst)
	{
		return false;
	}

	internal unsafe static void DestroyAvectra(Avectra* a)
	{
		wye((DEVICE*)(void*)a);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool Mek61107ParseMessage(Mek61107Device* a, Mek61107Device._MessageInfo* info)
	{
		return false;
	}

	internal unsafe static void DestroyBoaMeterProfile(BoaMeterProfile* a)
	{
		wye((DEVICE*)(void*)a);
	}

	internal unsafe static void DestroyMek61107Device(Mek61107Device* a)
	{
		wye((DEVICE*)(void*)a);
	}

	/// <summary>
	/// Fills Time from the host clock through osalGetLocalTime instead of asking the meter, and
	/// reports success for any Address. Several *GetTime methods below do the same.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool Berill31GetTime(BERILL31* a, sbyte* Address, osalTime_RTC_s* Time)
	{
		osalGetLocalTime(Time);
		return true;
	}

	internal unsafe static void DeleteRecord14(Record14* a)
	{
		ujb(a);
		delete((void*)*(long*)a);
	}

	internal unsafe static void delete(void* A_0, void* A_1, z.__clr_placement_new_t A_2)
	{
	}

	internal unsafe static void DestroyBI0XBase(BI0XBase* a)
	{
		wye((DEVICE*)(void*)a);
	}

	internal unsafe static void DestroyBi02Meter(Bi02Meter* a)
	{
		wye((DEVICE*)(void*)a);
	}

	internal unsafe static void DestroyCe272xDevice(Ce272xDevice* a)
	{
		wye((DEVICE*)(void*)a);
	}

	internal unsafe static void delete(void* A_0, void* A_1, am.__clr_placement_new_t A_2)
	{
	}

	internal unsafe static void DestroyCM_ADNU(CM_ADNU* a)
	{
		wye((DEVICE*)(void*)a);
	}

	internal unsafe static void DeleteRecord02(Record02* a)
	{
		ull(a);
		delete((void*)*(long*)a);
	}

	internal unsafe static void delete(void* A_0, void* A_1, w.__clr_placement_new_t A_2)
	{
	}

	/// <summary>
	/// Calls ulv with 54 and zeros for the other arguments, then reports success whatever info
	/// holds.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool CorusParseMessage(Corus* a, Mek61107Device._MessageInfo* info)
	{
		ulv(a, 54, 0L, 0, 0L);
		return true;
	}

	/// <summary>
	/// Reads two bytes as a native-order ushort. The top exp bits, minus shift, give a power of
	/// ten; the low 16 - exp bits give the mantissa. Example with exp 4, shift 3 and value 0x5123:
	/// exponent 5 - 3 = 2, mantissa 0x123 = 291, result 29100.
	/// </summary>
	internal unsafe static float DecodeExpFloat(byte exp, sbyte shift, byte* source)
	{
		ushort num = *(ushort*)source;
		// Casting 0xFFFF << exp to ushort clears the low exp bits; shifting right by exp then
		// leaves a mask of the low 16 - exp bits, 0x0FFF when exp is 4.
		return (float)((double)(float)Math.Pow(10.0, (num >> (16 - exp)) - shift) * (double)(ushort)((ushort)(0xFFFF << exp) >> exp & num));
	}

	internal unsafe static void DeleteRecord03(Record03* a)
	{
		umo(a);
		delete((void*)*(long*)a);
	}

	internal unsafe static void delete(void* A_0, void* A_1, ae.__clr_placement_new_t A_2)
	{
	}

	internal unsafe static void DestroyDANFOSS_RUT01(DANFOSS_RUT01* a)
	{
		wye((DEVICE*)(void*)a);
	}

	internal unsafe static void DestroyDnepr7(Dnepr7* a)
	{
		wye((DEVICE*)(void*)a);
	}

	internal unsafe static void DestroyEk260Meter(Ek260Meter* a)
	{
		wye((DEVICE*)(void*)a);
	}

	internal unsafe static void DestroyElamed(Elamed* a)
	{
		wye((DEVICE*)(void*)a);
	}

	/// <summary>
	/// PulsarMJrnl reports a fixed 23 event kinds.
	/// </summary>
	internal unsafe static int PulsarMJrnlGetEventCount(PulsarMJrnl* a)
	{
		return 23;
	}

	/// <summary>
	/// The R, Q, S and T converters differ only in routine and scale: the letter picks uqr, uqq,
	/// uqs or uqt, and the number is passed as the scale (10, 100, 1000 or 10000).
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool PulsarConvertR10(PulsarM* driver, PulsarM._ParsedParam* param, byte* dest)
	{
		return uqr(driver, param, dest, 10f);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool PulsarConvertQ100(PulsarM* driver, PulsarM._ParsedParam* param, byte* dest)
	{
		return uqq(driver, param, dest, 100f);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool PulsarConvertR1000(PulsarM* driver, PulsarM._ParsedParam* param, byte* dest)
	{
		return uqr(driver, param, dest, 1000f);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool PulsarConvertS1000(PulsarM* driver, PulsarM._ParsedParam* param, byte* dest)
	{
		return uqs(driver, param, dest, 1000f);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool PulsarConvertT1000(PulsarM* driver, PulsarM._ParsedParam* param, byte* dest)
	{
		return uqt(driver, param, dest, 1000f);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool PulsarConvertS10000(PulsarM* driver, PulsarM._ParsedParam* param, byte* dest)
	{
		return uqs(driver, param, dest, 10000f);
	}

	/// <summary>
	/// Maps typeParam to a code byte through ten consecutive ranges; anything outside all ranges
	/// returns 0xFF. The test (uint)(typeParam - lo) &lt;= n holds only for lo..lo+n, because
	/// smaller values wrap to huge unsigned numbers. Tests run in order, so 30 falls in the 27
	/// range.
	/// </summary>
	internal unsafe static byte ElfGetParamCode(ElfMeter* a, int typeParam)
	{
		if ((uint)(typeParam - 1) <= 3u)
		{
			// typeParam 1..4 gives a negative product that wraps in the byte cast: 2 gives -96,
			// which becomes 0xA0.
			return (byte)((typeParam - 8) * 16);
		}
		if ((uint)(typeParam - 5) <= 3u)
		{
			return (byte)(typeParam * 16);
		}
		if ((uint)(typeParam - 9) <= 3u)
		{
			// Example: 10 * 16 - 140 = 20, which is 0x14.
			return (byte)(typeParam * 16 - 140);
		}
		if ((uint)(typeParam - 13) <= 4u)
		{
			return (byte)(typeParam * 16 - 12);
		}
		if ((uint)(typeParam - 18) <= 3u)
		{
			return (byte)(typeParam * 16 - 287);
		}
		if ((uint)(typeParam - 22) <= 4u)
		{
			return (byte)(typeParam * 16 - 159);
		}
		if ((uint)(typeParam - 27) <= 3u)
		{
			return (byte)(typeParam * 16 - 429);
		}
		if ((uint)(typeParam - 30) <= 5u)
		{
			return (byte)(typeParam * 16 - 349);
		}
		if ((uint)(typeParam - 36) <= 3u)
		{
			return (byte)(typeParam * 16 - 574);
		}
		if ((uint)(typeParam - 40) <= 4u)
		{
			// Example: 40 * 16 - 446 = 194, which is 0xC2; 44 gives 258, which wraps to 0x02.
			return (byte)(typeParam * 16 - 446);
		}
		return byte.MaxValue;
	}

	/// <summary>
	/// Reads the GCHandle stored as a 64-bit value in the first eight bytes, frees it and zeroes
	/// the slot. A second call would convert IntPtr.Zero, which GCHandle's explicit conversion
	/// rejects with InvalidOperationException, so free exactly once per AllocByteArrayHandle.
	/// </summary>
	[System.Diagnostics.DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static void FreeByteArrayHandle(ProcessInfo* a)
	{
		nint target = new System.IntPtr(*(long*)a);
		GCHandle gCHandle = (GCHandle)target;
		gCHandle.Free();
		*(long*)a = 0L;
	}

	[System.Diagnostics.DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static void FreeConnectorHandle(CounterValue* a)
	{
		nint target = new System.IntPtr(*(long*)a);
		GCHandle gCHandle = (GCHandle)target;
		gCHandle.Free();
		*(long*)a = 0L;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool Emis200PrepareTasks(Emis200* a, Task_list* lst)
	{
		return false;
	}

	internal unsafe static void DestroyEmis200(Emis200* a)
	{
		wye((DEVICE*)(void*)a);
	}

	/// <summary>
	/// Energomera102M is torn down through its Energomera_ce6850 view with xdf.
	/// </summary>
	internal unsafe static void DestroyEnergomera102M(Energomera102M* a)
	{
		xdf((Energomera_ce6850*)(void*)a);
	}

	internal unsafe static void ExtDeviceSetAddress(EXT_DEVICE* a, sbyte* Address)
	{
	}

	internal unsafe static void DestroyEnergomera_CE102(Energomera_CE102* a)
	{
		wxm((EXT_DEVICE*)(void*)a);
	}

	internal unsafe static void DestroyEnergomera(Energomera* a)
	{
		wxm((EXT_DEVICE*)(void*)a);
	}

	internal unsafe static void DestroyEu20m33Meter(Eu20m33Meter* a)
	{
		wye((DEVICE*)(void*)a);
	}

	internal unsafe static void delete(void* A_0, void* A_1, q.__clr_placement_new_t A_2)
	{
	}

	internal unsafe static void DestroyErgoMera125(ErgoMera125* a)
	{
		wye((DEVICE*)(void*)a);
	}

	internal unsafe static void DeleteRecord09(Record09* a)
	{
		uwm(a);
		delete((void*)*(long*)a);
	}

	internal unsafe static void delete(void* A_0, void* A_1, i.__clr_placement_new_t A_2)
	{
	}

	internal unsafe static void DestroyGefest(Gefest* a)
	{
		wye((DEVICE*)(void*)a);
	}

	internal unsafe static int GefestGetChannelCount(Gefest* a)
	{
		return 1;
	}

	internal unsafe static void DeleteRecord10(Record10* a)
	{
		uxq(a);
		delete((void*)*(long*)a);
	}

	/// <summary>
	/// (byte)(command + 191) &lt;= 2 holds only for commands 65, 66 and 67, which all expect a
	/// 32-byte reply; any other command gives -1.
	/// </summary>
	internal unsafe static short Goboy1mGetResponseLength(byte* sendBuf, int sendSize, byte* recvBuf, int recvSize, byte command)
	{
		if ((byte)(command + 191) <= 2u)
		{
			return 32;
		}
		return -1;
	}

	internal unsafe static void DestroyGoboy1m(Goboy1m* a)
	{
		wye((DEVICE*)(void*)a);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool HitermMbusGetTime(HitermMbus* a, sbyte* Address, osalTime_RTC_s* Time)
	{
		osalGetLocalTime(Time);
		return true;
	}

	internal unsafe static void delete(void* A_0, void* A_1, ar.__clr_placement_new_t A_2)
	{
	}

	internal unsafe static void DestroyIEK_MIRT_BASE(IEK_MIRT_BASE* a)
	{
		wye((DEVICE*)(void*)a);
	}

	internal unsafe static void DestroyIEK_STAR10X(IEK_STAR10X* a)
	{
		wye((DEVICE*)(void*)a);
	}

	internal unsafe static void DestroyIEK_STAR30X(IEK_STAR30X* a)
	{
		wye((DEVICE*)(void*)a);
	}

	internal unsafe static void DeleteRecord11(Record11* a)
	{
		vaf(a);
		delete((void*)*(long*)a);
	}

	internal unsafe static void DestroyIm2300Device(Im2300Device* a)
	{
		wye((DEVICE*)(void*)a);
	}

	internal unsafe static void DestroyIon6200Device(Ion6200Device* a)
	{
		wye((DEVICE*)(void*)a);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool Ion6200GetTime(Ion6200Device* a, sbyte* Address, osalTime_RTC_s* Time)
	{
		osalGetLocalTime(Time);
		return true;
	}

	internal unsafe static void DestroyKARAT(KARAT* a)
	{
		wye((DEVICE*)(void*)a);
	}

	internal unsafe static void delete(void* A_0, void* A_1, ab.__clr_placement_new_t A_2)
	{
	}

	internal unsafe static uint LenElectroGetDefaultPassword(LenElectro* a)
	{
		return 111111u;
	}

	internal unsafe static ushort LenElectroGetJournalCount(LenElectro* a)
	{
		return 0;
	}

	/// <summary>
	/// Fixed depths: 44 for DAY, 11 for MONTH and 0 for every other archive type.
	/// </summary>
	internal unsafe static ushort LenElectroGetArchiveDepth(LenElectro* a, TypeArhive ta)
	{
		if (ta != TypeArhive.DAY)
		{
			if (ta == TypeArhive.MONTH)
			{
				return 11;
			}
			return 0;
		}
		return 44;
	}

	internal unsafe static void DestroyLenElectro(LenElectro* a)
	{
		wye((DEVICE*)(void*)a);
	}

	internal unsafe static void DestroyLenElectro2211KR2(LenElectro2211KR2* a)
	{
		wye((DEVICE*)(void*)a);
	}

	internal unsafe static uint ZebraGetDefaultKey(LenElectro_Zebra* a)
	{
		return 1084852935u;
	}

	internal unsafe static void DestroyLenElectro_Zebra(LenElectro_Zebra* a)
	{
		wye((DEVICE*)(void*)a);
	}

	internal unsafe static void ZebraWriteParam(LenElectro_Zebra* a, sbyte* Address, sbyte* Name, ParamValue_t* Param)
	{
	}

	internal unsafe static PARAM_QUALITY LenElectroLe2ReadArchive(LenElectroLE2* a, TypeArhive arch, FloatValue* lst)
	{
		return (PARAM_QUALITY)20000;
	}

	internal unsafe static void DestroyLenElectroLE2(LenElectroLE2* a)
	{
		wye((DEVICE*)(void*)a);
	}

	internal unsafe static void DeleteScRecord(sc* a)
	{
		vfe(a);
		delete((void*)*(long*)a);
	}

	/// <summary>
	/// Returns 2 for every error, whatever errorCode and tryCount hold.
	/// </summary>
	internal unsafe static int LmGateHandleError(LMGATE* a, byte command, void* packet, byte packetSize, byte errorCode, byte tryCount)
	{
		return 2;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool LmGatePrepareTasks(LMGATE* a, Task_list* lst)
	{
		return false;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool LmGateGetTime(LMGATE* a, sbyte* Address, osalTime_RTC_s* Time)
	{
		return false;
	}

	internal unsafe static void LmGateWriteParam(LMGATE* a, sbyte* Address, sbyte* Name, ParamValue_t* Param)
	{
	}

	internal unsafe static void delete(void* A_0, void* A_1, ap.__clr_placement_new_t A_2)
	{
	}

	internal unsafe static void DestroyLogika9xx_20(Logika9xx_20* a)
	{
		xie((BaseLogika*)(void*)a);
	}

	internal unsafe static void DeleteRecord12(Record12* a)
	{
		vgq(a);
		delete((void*)*(long*)a);
	}

	internal unsafe static void DestroyMANS12(MANS12* a)
	{
		wye((DEVICE*)(void*)a);
	}

	internal unsafe static void delete(void* A_0, void* A_1, ah.__clr_placement_new_t A_2)
	{
	}

	/// <summary>
	/// Fixed depths: 1488 for HOUR, 366 for DAY, 144 for MONTH, 0 otherwise.
	/// </summary>
	internal unsafe static int MarsNeoGetArchiveDepth(STK_MARS_NEO_SERIALBUS* a, TypeArhive arc)
	{
		switch (arc)
		{
		case TypeArhive.HOUR:
			return 1488;
		case TypeArhive.DAY:
			return 366;
		default:
			if (arc == TypeArhive.MONTH)
			{
				return 144;
			}
			return 0;
		}
	}

	internal unsafe static void DestroySTK_MARS_NEO_SERIALBUS(STK_MARS_NEO_SERIALBUS* a)
	{
		wye((DEVICE*)(void*)a);
	}

	internal unsafe static int MarsNeoGetRetryCount(STK_MARS_NEO_SERIALBUS* a)
	{
		return 3;
	}

	/// <summary>
	/// Only the hourly archive exists for this device, with depth 8; other types give 0.
	/// </summary>
	internal unsafe static int VskmGetArchiveDepth(VSKM_IWAN* a, TypeArhive arc)
	{
		if (arc != TypeArhive.HOUR)
		{
			return 0;
		}
		return 8;
	}

	internal unsafe static void DestroyVSKM_IWAN(VSKM_IWAN* a)
	{
		wye((DEVICE*)(void*)a);
	}

	internal unsafe static int VskmGetJournalCount(VSKM_IWAN* a)
	{
		return 0;
	}

	internal unsafe static int VskmGetJournalDescription(VSKM_IWAN* a, int JID, sbyte* Descr, int DescrSize)
	{
		return 0;
	}

	internal unsafe static void DeleteRecord19(Record19* a)
	{
		vip(a);
		delete((void*)*(long*)a);
	}

	/// <summary>
	/// Correct, NoResponse and ParseFailure map to their own qualities; every other response code
	/// becomes a read/write error.
	/// </summary>
	internal static PARAM_QUALITY ToParamQuality(Mek61107Device.ResponseCode code)
	{
		return code switch
		{
			Mek61107Device.ResponseCode.Correct => PARAM_QUALITY.DEV_QUALITY_OK, 
			Mek61107Device.ResponseCode.NoResponse => PARAM_QUALITY.DEV_QUALITY_ERR_TIMEOUT, 
			Mek61107Device.ResponseCode.ParseFailure => PARAM_QUALITY.DEV_QUALITY_ERR_PARSE, 
			_ => PARAM_QUALITY.DEV_QUALITY_ERR_RW, 
		};
	}

	/// <summary>
	/// Counts the set bits among the low seven bits and writes that count's lowest bit into bit 7,
	/// so the whole byte carries an even number of ones. Example: 0x31 has three ones in bits 0 to
	/// 6, so bit 7 is set and the result is 0xB1.
	/// </summary>
	internal unsafe static byte Mek61107AddParity(Mek61107Device* a, byte data)
	{
		byte b = 1;
		byte b2 = 0;
		for (int i = 0; i < 7; i++)
		{
			if ((byte)(b & data) != 0)
			{
				b2++;
			}
			// The mask walks bits 0 through 6; the loop stops before bit 7, which is replaced
			// below.
			b = (byte)((uint)b << 1);
		}
		int num = (b2 & 1) << 7;
		return (byte)(((uint)data & 0x7Fu) | num);
	}

	internal unsafe static void delete(void* A_0, void* A_1, ak.__clr_placement_new_t A_2)
	{
	}

	/// <summary>
	/// Finds nothing for any code; callers receive null.
	/// </summary>
	internal unsafe static RttiObject* RttiFindObject(RttiObject* a, ulong code)
	{
		return null;
	}

	internal unsafe static void DestroyPureIdentificationHeader(MeterBus.PureIdentificationHeader* a)
	{
		vjr(a);
	}

	/// <summary>
	/// Reports success without moving *source or changing *size, so a caller's read position stays
	/// where it was.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool BaseLayerParse(MeterBus.BaseLayerStack* a, byte** source, int* size, [MarshalAs(UnmanagedType.U1)] bool swap, MeterBus.BaseLayerStack.ParseStageType stage)
	{
		return true;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool BaseLayerInitialize(MeterBus.BaseLayerStack* a, MeterBus.BaseLayerStack.InitializeObjectType obj)
	{
		return false;
	}

	internal unsafe static void DestroyDataRecordHeader(MeterBus.DataRecordHeader* a)
	{
		vks(a);
	}

	/// <summary>
	/// Strips a high nibble of 0xC, 0xD, 0xE or 0xF from values 192 and up: 0xC5 gives 5, 0xE9
	/// gives 9. Values 250 and up give 0, and values below 192 come back unchanged.
	/// </summary>
	internal static byte MbusDecodeDigit(byte value)
	{
		if (value >= 192)
		{
			if (value >= 208)
			{
				if (value >= 224)
				{
					if (value >= 240)
					{
						if (value >= 250)
						{
							return 0;
						}
						return (byte)(value - 240);
					}
					return (byte)(value - 224);
				}
				return (byte)(value - 208);
			}
			return (byte)(value - 192);
		}
		return value;
	}

	/// <summary>
	/// Builds the byte bit by bit: bit 6 always set, bit 5 set only when useAccept and success are
	/// both true, bit 4 equal to useAccept, bits 3 to 0 equal to f3..f0. Example: useAccept,
	/// success and f0 true give 0x71; all false give 0x40.
	/// </summary>
	internal static byte BuildControlByte([MarshalAs(UnmanagedType.U1)] bool f3, [MarshalAs(UnmanagedType.U1)] bool f2, [MarshalAs(UnmanagedType.U1)] bool f1, [MarshalAs(UnmanagedType.U1)] bool f0, [MarshalAs(UnmanagedType.U1)] bool useAccept, [MarshalAs(UnmanagedType.U1)] bool success)
	{
		byte b = 2;
		if (useAccept)
		{
			byte b2;
			if (!success)
			{
				b2 = b;
			}
			else
			{
				b2 = 3;
			}
			b = b2;
		}
		// Each shift makes room for the next flag in bit 0; five shifts move the starting value of
		// 2 or 3 into bits 6 and 5.
		b = (byte)((uint)b << 1);
		if (useAccept)
		{
			b = (byte)(b | 1u);
		}
		b = (byte)((uint)b << 1);
		if (f3)
		{
			b = (byte)(b | 1u);
		}
		b = (byte)((uint)b << 1);
		if (f2)
		{
			b = (byte)(b | 1u);
		}
		b = (byte)((uint)b << 1);
		if (f1)
		{
			b = (byte)(b | 1u);
		}
		b = (byte)((uint)b << 1);
		if (f0)
		{
			b = (byte)(b | 1u);
		}
		return b;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool MeterBusIsReady(MeterBusDevice* a)
	{
		return false;
	}

	internal unsafe static void DeleteRecord13(Record13* a)
	{
		vox(a);
		delete((void*)*(long*)a);
	}

	internal unsafe static void DestroyMilur104(Milur104* a)
	{
		wye((DEVICE*)(void*)a);
	}

	internal unsafe static void delete(void* A_0, void* A_1, aq.__clr_placement_new_t A_2)
	{
	}

	internal unsafe static void DestroyMilur307(Milur307* a)
	{
		vpu((Milur107*)(void*)a);
	}

	internal unsafe static void DeleteRecord15(Record15* a)
	{
		vqt(a);
		delete((void*)*(long*)a);
	}

	/// <summary>
	/// Returns 100 for every search and writes nothing into resultRecord.
	/// </summary>
	internal unsafe static int RecordSearcherFind(RecordSearcher* a, RecordSearcher.SearchInfo* searchInfo, RecordSearcher.ListInfo* listInfo, RecordSearcher.RecordInfo* resultRecord)
	{
		return 100;
	}

	internal unsafe static void DeleteRecord18(Record18* a)
	{
		vrr(a);
		delete((void*)*(long*)a);
	}

	/// <summary>
	/// -1 becomes a timeout, 0 success, 1 to 3 a read/write error, and any other code a format
	/// error. WMBusToParamQuality builds on this mapping.
	/// </summary>
	internal unsafe static PARAM_QUALITY ModbusToParamQuality(ModbusDevice* a, int code)
	{
		if (code != -1)
		{
			switch (code)
			{
			case 0:
				return PARAM_QUALITY.DEV_QUALITY_OK;
			case 1:
			case 2:
			case 3:
				return PARAM_QUALITY.DEV_QUALITY_ERR_RW;
			default:
				return PARAM_QUALITY.DEV_QUALITY_ERR_FORMAT;
			}
		}
		return PARAM_QUALITY.DEV_QUALITY_ERR_TIMEOUT;
	}

	internal unsafe static void ModbusWriteParam(ModbusDevice* a, sbyte* Address, sbyte* Name, ParamValue_t* Param)
	{
	}

	/// <summary>
	/// Adapts the end-of-reply callback shape: dummy is dropped and vrt gets null for its last two
	/// arguments.
	/// </summary>
	internal unsafe static int ModbusIsEnd(byte* sendBuf, int sendSize, byte* recvBuf, int recvSize, void* dummy)
	{
		return vrt(sendBuf, sendSize, recvBuf, recvSize, null, null);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool ModbusDecodeParam(ModbusDevice* a, ModbusDevice.mbParam_t* par, void* dataPtr, ParamValue_t* pv)
	{
		return false;
	}

	internal unsafe static PARAM_QUALITY ModbusReadArchive(ModbusDevice* a, TypeArhive arch, FloatValue* lst)
	{
		return PARAM_QUALITY.DEV_QUALITY_ERR_RW;
	}

	internal unsafe static void DestroyMulticalModbusBase(MulticalModbusBase* a)
	{
		wye((DEVICE*)(void*)a);
	}

	internal unsafe static void DeleteRecord30(Record30* a)
	{
		vtu(a);
		delete((void*)*(long*)a);
	}

	internal unsafe static void DestroyOMEGA_TR(OMEGA_TR* a)
	{
		wye((DEVICE*)(void*)a);
	}

	/// <summary>
	/// Commands 65 and 66 expect a reply of length 0, command 71 a reply of 7, and any other
	/// command -1.
	/// </summary>
	internal unsafe static short OmegaGetResponseLength(byte* sendBuf, int sendSize, byte* recvBuf, int recvSize, byte command)
	{
		switch (command)
		{
		case 65:
		case 66:
			return 0;
		case 71:
			return 7;
		default:
			return -1;
		}
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool PradexCombicGetTime(PradexCombic* a, sbyte* Address, osalTime_RTC_s* Time)
	{
		osalGetLocalTime(Time);
		return true;
	}

	internal unsafe static void DestroyPREM(PREM* a)
	{
		wye((DEVICE*)(void*)a);
	}

	internal unsafe static void delete(void* A_0, void* A_1, j.__clr_placement_new_t A_2)
	{
	}

	/// <summary>
	/// Tries vxc, vxd and vxh in that order and stops at the first that succeeds; false only when
	/// all three fail.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool PulsarConvertValue(PulsarM* driver, PulsarM._ParsedParam* param, byte* dest)
	{
		if (vxc(driver, param, dest))
		{
			return true;
		}
		if (vxd(driver, param, dest))
		{
			return true;
		}
		if (!vxh(driver, param, dest))
		{
			return false;
		}
		return true;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool PulsarConvertValueReset(PulsarM* driver, PulsarM._ParsedParam* param, byte* dest)
	{
		vzc(driver);
		return PulsarConvertValue(driver, param, dest);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool PulsarPackValue(PulsarM* driver, PulsarM._ParsedParam* param, byte* source)
	{
		return vxs(driver, param, source, 8uL);
	}

	/// <summary>
	/// 0 means success and 128 a timeout; any other code is a read/write error.
	/// </summary>
	internal static PARAM_QUALITY PulsarToParamQuality(byte code)
	{
		int num = code;
		if (num != 0)
		{
			return (num == 128) ? PARAM_QUALITY.DEV_QUALITY_ERR_TIMEOUT : PARAM_QUALITY.DEV_QUALITY_ERR_RW;
		}
		return PARAM_QUALITY.DEV_QUALITY_OK;
	}

	/// <summary>
	/// Returns 7 without writing anything into reqArcCmd or reading delta.
	/// </summary>
	internal unsafe static byte PulsarBuildArchiveRequest(PulsarM* a, osalTime_RTC_s* delta, byte* reqArcCmd)
	{
		return 7;
	}

	internal unsafe static void DeleteRecord17(Record17* a)
	{
		vzk(a);
		delete((void*)*(long*)a);
	}

	internal unsafe static void DestroyMeterBusDevice(MeterBusDevice* a)
	{
		wye((DEVICE*)(void*)a);
	}

	internal unsafe static void DestroyPULSE_STK_M_HEAT_METER_MBUS(PULSE_STK_M_HEAT_METER_MBUS* a)
	{
		wye((DEVICE*)(void*)a);
	}

	internal unsafe static void DestroyPULSE_EU_WATER_METER_MBUS(PULSE_EU_WATER_METER_MBUS* a)
	{
		wye((DEVICE*)(void*)a);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool TechemRayPrepareTasks(TechemRayHeatMeter* a, Task_list* lst)
	{
		return false;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool TechemRayGetTime(TechemRayHeatMeter* a, sbyte* Address, osalTime_RTC_s* Time)
	{
		osalGetLocalTime(Time);
		return true;
	}

	internal unsafe static void DestroyPzemState(PzemState* a)
	{
		wye((DEVICE*)(void*)a);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool PzemGetTime(PzemState* a, sbyte* Address, osalTime_RTC_s* Time)
	{
		osalGetLocalTime(Time);
		return true;
	}

	internal unsafe static void DestroyPzem016State(Pzem016State* a)
	{
		wye((DEVICE*)(void*)a);
	}

	/// <summary>
	/// Only command 67 has a known reply length, 3; others give -1.
	/// </summary>
	internal unsafe static short Pzem016GetResponseLength(byte* sendBuf, int sendSize, byte* recvBuf, int recvSize, byte command)
	{
		if (command != 67)
		{
			return -1;
		}
		return 3;
	}

	internal unsafe static void DestroyRUS1M(RUS1M* a)
	{
		wye((DEVICE*)(void*)a);
	}

	internal unsafe static void DestroySANEXT_MONO_CU_485(SANEXT_MONO_CU_485* a)
	{
		wye((DEVICE*)(void*)a);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool SanextMonoCu485PrepareTasks(SANEXT_MONO_CU_485* a, Task_list* lst)
	{
		return true;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool SanlineGetTime(SANLINE* a, sbyte* Address, osalTime_RTC_s* Time)
	{
		osalGetLocalTime(Time);
		return true;
	}

	internal unsafe static void DestroyIem3000Device(Iem3000Device* a)
	{
		wye((DEVICE*)(void*)a);
	}

	internal unsafe static void DestroyA9MEM3x50R(A9MEM3x50R* a)
	{
		wye((DEVICE*)(void*)a);
	}

	internal unsafe static void DestroyA9MEM3x55R(A9MEM3x55R* a)
	{
		wye((DEVICE*)(void*)a);
	}

	internal unsafe static void DestroySEGNETICS(SEGNETICS* a)
	{
		wye((DEVICE*)(void*)a);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool SipuMv4PrepareTasks(SIPU_MV4* a, Task_list* lst)
	{
		return false;
	}

	internal unsafe static void DestroySonoSelect(SonoSelect* a)
	{
		wye((DEVICE*)(void*)a);
	}

	internal unsafe static void DestroyTC220(TC220* a)
	{
		wye((DEVICE*)(void*)a);
	}

	internal unsafe static void DestroyTem104a(Tem104a* a)
	{
		whw((TemBase*)(void*)a);
	}

	internal unsafe static void DestroyVALTEC_VHMT_BASE(VALTEC_VHMT_BASE* a)
	{
		wye((DEVICE*)(void*)a);
	}

	internal unsafe static void DestroyVALTEC_VHMT_MODBUS(VALTEC_VHMT_MODBUS* a)
	{
		wye((DEVICE*)(void*)a);
	}

	internal unsafe static void DestroyVALTEC_VHMT_MODBUS_V2(VALTEC_VHMT_MODBUS_V2* a)
	{
		wye((DEVICE*)(void*)a);
	}

	internal unsafe static void DestroyVALTEC_PROTEY1(VALTEC_PROTEY1* a)
	{
		wye((DEVICE*)(void*)a);
	}

	internal unsafe static void DestroyVALTEC_PROTEY2(VALTEC_PROTEY2* a)
	{
		wye((DEVICE*)(void*)a);
	}

	internal unsafe static void DestroyVALTEC_PROTEY3(VALTEC_PROTEY3* a)
	{
		wye((DEVICE*)(void*)a);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool ValtecMbusGetTime(VALTEC_MBUS* a, sbyte* Address, osalTime_RTC_s* Time)
	{
		osalGetLocalTime(Time);
		return true;
	}

	internal unsafe static void DestroyVKT9(VKT9* a)
	{
		wye((DEVICE*)(void*)a);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool Vkt9PrepareTasks(VKT9* a, Task_list* lst)
	{
		return wyk((DEVICE*)(void*)a, lst);
	}

	/// <summary>
	/// Command 65 expects 33 bytes; any other gives -1.
	/// </summary>
	internal unsafe static short Vkt9GetResponseLength(byte* sendBuf, int sendSize, byte* recvBuf, int recvSize, byte command)
	{
		if (command == 65)
		{
			return 33;
		}
		return -1;
	}

	internal unsafe static void DestroyVZLJOT_ERLITE(VZLJOT_ERLITE* a)
	{
		wye((DEVICE*)(void*)a);
	}

	internal unsafe static void DestroyVZLJOT_MR_URSV311(VZLJOT_MR_URSV311* a)
	{
		wye((DEVICE*)(void*)a);
	}

	internal unsafe static void DestroyVZLJOT_RSL(VZLJOT_RSL* a)
	{
		wye((DEVICE*)(void*)a);
	}

	internal unsafe static void DestroyVZLJOT_TCPB43(VZLJOT_TCPB43* a)
	{
		wye((DEVICE*)(void*)a);
	}

	internal unsafe static void delete(void* A_0, void* A_1, u.__clr_placement_new_t A_2)
	{
	}

	/// <summary>
	/// Codes 8 and 9 become read/write errors here, where ModbusToParamQuality alone would call
	/// them format errors; every other code goes through that mapping unchanged.
	/// </summary>
	internal unsafe static PARAM_QUALITY WMBusToParamQuality(WMBusReceiver* a, int code)
	{
		if (code == 8 || code == 9)
		{
			return PARAM_QUALITY.DEV_QUALITY_ERR_RW;
		}
		return ModbusToParamQuality((ModbusDevice*)a, code);
	}

	internal unsafe static void DeleteRecord28(Record28* a)
	{
		wpn(a);
		delete((void*)*(long*)a);
	}

	internal unsafe static void delete(void* A_0, void* A_1, k.__clr_placement_new_t A_2)
	{
	}

	internal unsafe static void DestroyMagika(Magika* a)
	{
		wxm((EXT_DEVICE*)(void*)a);
	}

	internal unsafe static void DestroyMagika_Open(Magika_Open* a)
	{
		wxm((EXT_DEVICE*)(void*)a);
	}

	internal unsafe static void DestroyMagika_Close(Magika_Close* a)
	{
		wxm((EXT_DEVICE*)(void*)a);
	}

	internal unsafe static void DestroyLogika9xx(Logika9xx* a)
	{
		xie((BaseLogika*)(void*)a);
	}

	internal unsafe static void DestroyTERMOTRONIK_TV7_MKS(TERMOTRONIK_TV7_MKS* a)
	{
		wye((DEVICE*)(void*)a);
	}

	internal unsafe static void DestroyTERMOTRONIK_TV7(TERMOTRONIK_TV7* a)
	{
		wye((DEVICE*)(void*)a);
	}

	internal unsafe static void DestroyTMK_N12(TMK_N12* a)
	{
		wqp((TMK_N1x*)(void*)a);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool OwenRele32PrepareTasks(OwenRele32* a, Task_list* lst)
	{
		return false;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool OwenRele32GetTime(OwenRele32* a, sbyte* Address, osalTime_RTC_s* Time)
	{
		return false;
	}

	internal unsafe static void DestroyOwenRele32(OwenRele32* a)
	{
		wye((DEVICE*)(void*)a);
	}

	internal unsafe static void DestroyAvektraTSU(AvektraTSU* a)
	{
		wye((DEVICE*)(void*)a);
	}

	internal unsafe static void DestroyZelsiusC5(ZelsiusC5* a)
	{
		wye((DEVICE*)(void*)a);
	}

	internal unsafe static void DestroyPulseST(PulseST* a)
	{
		wye((DEVICE*)(void*)a);
	}

	internal unsafe static void DestroyTechemRayHeatMeter(TechemRayHeatMeter* a)
	{
		wye((DEVICE*)(void*)a);
	}

	internal unsafe static void DestroyNevaMT3(NevaMT3* a)
	{
		wye((DEVICE*)(void*)a);
	}

	internal unsafe static void DestroyPulsarHeatMbus(PulsarHeatMbus* a)
	{
		wye((DEVICE*)(void*)a);
	}

	internal unsafe static void DestroyPulsarHeatMbusV8(PulsarHeatMbusV8* a)
	{
		wye((DEVICE*)(void*)a);
	}

	internal unsafe static void DestroyCorus(Corus* a)
	{
		wye((DEVICE*)(void*)a);
	}

	internal unsafe static void DestroyEnergomera_SE306(Energomera_SE306* a)
	{
		wxm((EXT_DEVICE*)(void*)a);
	}

	internal unsafe static void DestroyPulsarEcmMbus(PulsarEcmMbus* a)
	{
		wye((DEVICE*)(void*)a);
	}

	internal unsafe static void DestroyApatorElf(ApatorElf* a)
	{
		wye((DEVICE*)(void*)a);
	}

	internal unsafe static void DestroySonoSafe(SonoSafe* a)
	{
		wye((DEVICE*)(void*)a);
	}

	internal unsafe static void DestroyWaterCounterSTM(WaterCounterSTM* a)
	{
		wye((DEVICE*)(void*)a);
	}

	internal unsafe static void DestroyPulsar_WaterCounterV1(Pulsar_WaterCounterV1* a)
	{
		wye((DEVICE*)(void*)a);
	}

	internal unsafe static void DestroyPulsar_WaterCounter_mini_v2(Pulsar_WaterCounter_mini_v2* a)
	{
		wye((DEVICE*)(void*)a);
	}

	internal unsafe static void DestroyPulsar_WaterCounterV2(Pulsar_WaterCounterV2* a)
	{
		wye((DEVICE*)(void*)a);
	}

	internal unsafe static void DestroyPulseCounter2K(PulseCounter2K* a)
	{
		wye((DEVICE*)(void*)a);
	}

	internal unsafe static void DestroyHeatCostAllocator(HeatCostAllocator* a)
	{
		wye((DEVICE*)(void*)a);
	}

	internal unsafe static void DestroyMultical602Mbus(Multical602Mbus* a)
	{
		wye((DEVICE*)(void*)a);
	}

	internal unsafe static void DestroyMultical302Mbus(Multical302Mbus* a)
	{
		wye((DEVICE*)(void*)a);
	}

	internal unsafe static void DestroyMultical603Mbus(Multical603Mbus* a)
	{
		wye((DEVICE*)(void*)a);
	}

	internal unsafe static void DestroyHitermMbus(HitermMbus* a)
	{
		wye((DEVICE*)(void*)a);
	}

	internal unsafe static void DestroyHeatMeterUS(HeatMeterUS* a)
	{
		wye((DEVICE*)(void*)a);
	}

	internal unsafe static void DestroyPulseCounter3K(PulseCounter3K* a)
	{
		wye((DEVICE*)(void*)a);
	}

	internal unsafe static void DestroyPradexCombic(PradexCombic* a)
	{
		wye((DEVICE*)(void*)a);
	}

	internal unsafe static void DestroyVALTEC_MBUS(VALTEC_MBUS* a)
	{
		wye((DEVICE*)(void*)a);
	}

	internal unsafe static void DestroyEnergomera_SE307(Energomera_SE307* a)
	{
		wxm((EXT_DEVICE*)(void*)a);
	}

	internal unsafe static void DestroySIPU_MV4(SIPU_MV4* a)
	{
		wye((DEVICE*)(void*)a);
	}

	internal unsafe static void DestroyNevaMT124Base(NevaMT124Base* a)
	{
		wye((DEVICE*)(void*)a);
	}

	internal unsafe static void DestroyNevaMT124AR2(NevaMT124AR2* a)
	{
		wye((DEVICE*)(void*)a);
	}

	internal unsafe static void DestroyPulsarMJrnl(PulsarMJrnl* a)
	{
		wye((DEVICE*)(void*)a);
	}

	internal unsafe static void DestroyElectroPulsarOnePhase(ElectroPulsarOnePhase* a)
	{
		wye((DEVICE*)(void*)a);
	}

	internal unsafe static void DestroyElectroPulsarThreePhase(ElectroPulsarThreePhase* a)
	{
		wye((DEVICE*)(void*)a);
	}

	internal unsafe static void DestroyBERILL31(BERILL31* a)
	{
		wye((DEVICE*)(void*)a);
	}

	internal unsafe static void DestroyLMGATE(LMGATE* a)
	{
		wye((DEVICE*)(void*)a);
	}

	internal unsafe static void DestroySANLINE(SANLINE* a)
	{
		wye((DEVICE*)(void*)a);
	}

	internal unsafe static void DestroySANEXT_MONO_CU_MBUS(SANEXT_MONO_CU_MBUS* a)
	{
		wye((DEVICE*)(void*)a);
	}

	internal unsafe static void DestroySANEXT_MONO_CU2_MBUS(SANEXT_MONO_CU2_MBUS* a)
	{
		wye((DEVICE*)(void*)a);
	}

	internal unsafe static void DestroySANEXT_KBY_S_MBUS(SANEXT_KBY_S_MBUS* a)
	{
		wye((DEVICE*)(void*)a);
	}

	internal unsafe static void DestroySTK_MARS_NEO_MBUS(STK_MARS_NEO_MBUS* a)
	{
		wye((DEVICE*)(void*)a);
	}

	internal unsafe static void DestroySMALT_US(SMALT_US* a)
	{
		wye((DEVICE*)(void*)a);
	}

	internal unsafe static void DestroyPulseCounter16K(PulseCounter16K* a)
	{
		wye((DEVICE*)(void*)a);
	}

	internal unsafe static void DestroyTechemUltraS3(TechemUltraS3* a)
	{
		wye((DEVICE*)(void*)a);
	}

	internal unsafe static void DestroyPulsarGasStandart(PulsarGasStandart* a)
	{
		wye((DEVICE*)(void*)a);
	}

	internal unsafe static void DestroyPulsarGasMenbran(PulsarGasMenbran* a)
	{
		wye((DEVICE*)(void*)a);
	}

	internal unsafe static void DestroyPulsarEMR(PulsarEMR* a)
	{
		wye((DEVICE*)(void*)a);
	}

	internal unsafe static void DestroyPulsarModemGSMv1(PulsarModemGSMv1* a)
	{
		wye((DEVICE*)(void*)a);
	}

	internal unsafe static void DestroyEcoNom_Heat_MBUS(EcoNom_Heat_MBUS* a)
	{
		wye((DEVICE*)(void*)a);
	}

	/// <summary>
	/// Delay goes through DeviceWork.Emulator.Events.Sleep rather than the Sleep extern, so
	/// whatever that Events object does with Timeout governs the wait.
	/// </summary>
	internal static void osalSleep_ms(int Timeout)
	{
		DeviceWork.Emulator.Events.Sleep(Timeout);
	}

	internal unsafe static void DestroySCHEDULE_DEVICE(SCHEDULE_DEVICE* a)
	{
		wye((DEVICE*)(void*)a);
	}

	/// <summary>
	/// GetHi(0x1234) gives 0x12 and GetLow(0x1234) gives 0x34.
	/// </summary>
	internal static byte GetHi(ushort value)
	{
		return (byte)((uint)value >> 8);
	}

	internal static byte GetLow(ushort value)
	{
		// In 32-bit arithmetic the two shifts cancel; the byte cast alone keeps the low eight
		// bits.
		return (byte)((uint)(value << 8) >> 8);
	}

	/// <summary>
	/// XORs _D into _C, then eight times shifts right, XORing 0x40 first whenever bit 0 is set.
	/// Only a byte-wide value comes back. Example: _D 1 and _C 0 give 1, then 0x20, 0x10, 0x08,
	/// 0x04, 0x02, 0x01, 0x20, and finally 0x10.
	/// </summary>
	internal static uint CRC32_Calc_Byte(byte _D, byte _C)
	{
		byte b = 8;
		_C = (byte)((uint)_D ^ (uint)_C);
		do
		{
			if ((byte)(_C & 1) != 0)
			{
				_C = (byte)((byte)(_C ^ 0x40) >> 1);
			}
			else
			{
				_C = (byte)((uint)_C >> 1);
			}
			b--;
		}
		while (b != 0);
		return _C;
	}

	/// <summary>
	/// End-of-reply callback that reports completion (1) at once without reading either buffer;
	/// DefIsEnd below reports 0 for every input.
	/// </summary>
	internal unsafe static int IsEndImmediate(byte* sendBuf, int sendSize, byte* recvBuf, int recvSize, void* dummy)
	{
		return 1;
	}

	internal unsafe static int DefIsEnd(byte* SentBuf, int SentSize, byte* RecBuf, int RecSize, void* foo)
	{
		return 0;
	}

	/// <summary>
	/// The DEVICE base returns 1 without writing SentBuf or SentSize, and DeviceParseResponse below
	/// likewise returns 1 without touching Param.
	/// </summary>
	internal unsafe static int DeviceBuildRequest(DEVICE* a, byte* SentBuf, int* SentSize, sbyte* Address, sbyte* Parametr, [MarshalAs(UnmanagedType.U1)] bool Write, ParamValue_t* Param)
	{
		return 1;
	}

	internal unsafe static int DeviceParseResponse(DEVICE* a, byte* RecBuf, int RecSize, sbyte* Name, ParamValue_t* Param)
	{
		return 1;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool DeviceReadArchive(DEVICE* a, sbyte* Address, sbyte* Parametr, TypeArhive Arh, osalTime_RTC_s* TimeStart, ParamValue_t* Param, int ParNum)
	{
		return false;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool DeviceGetTime(DEVICE* a, sbyte* Address, osalTime_RTC_s* Time)
	{
		return false;
	}

	/// <summary>
	/// '0'..'9' map to 0..9 and 'A'..'F' or 'a'..'f' to 10..15. Any other byte also yields 0, so
	/// '0' and an invalid character cannot be told apart. Malahit_CharToByte applies the same
	/// mapping.
	/// </summary>
	internal static byte EK88_GetIntValue(byte item)
	{
		if ((byte)(item - 48) <= 9u)
		{
			return (byte)(item - 48);
		}
		if ((byte)(item - 65) <= 5u)
		{
			return (byte)(item - 55);
		}
		if ((byte)(item - 97) <= 5u)
		{
			return (byte)(item - 87);
		}
		return 0;
	}

	internal unsafe static void ElfModelWriteParam(ElfMeterModel* a, sbyte* Address, sbyte* Name, ParamValue_t* Param)
	{
	}

	/// <summary>
	/// Four codes have sizes of their own; otherwise the low nibble picks a base size and the high
	/// nibble adds 0, 1 or 2. Example: 0x23 has low nibble 3, giving 3, and high nibble 2, adding
	/// 1, so 4. Nibbles with no case add nothing.
	/// </summary>
	internal unsafe static byte ElfModelGetValueSize(ElfMeterModel* a, byte xy)
	{
		byte b = 0;
		switch (xy)
		{
		// 26, 42, 58 and 74 are 0x1A, 0x2A, 0x3A and 0x4A; a low nibble of 0xA has no case in the
		// nibble table, so these need their own answers.
		case 26:
			return 5;
		case 42:
			return 5;
		case 58:
			return 6;
		case 74:
			return 6;
		}
		switch ((xy & 0xF) - 1)
		{
		case 0:
			b = 2;
			break;
		case 1:
			b = 2;
			break;
		case 2:
			b = 3;
			break;
		case 3:
			b = 3;
			break;
		case 4:
			b = 2;
			break;
		case 5:
			b = 4;
			break;
		case 6:
			break;
		case 7:
			b = 3;
			break;
		case 8:
			b = 4;
			break;
		}
		switch ((xy >> 4) - 1)
		{
		case 0:
			b = (byte)(b + 1);
			break;
		case 1:
			b = (byte)(b + 1);
			break;
		case 2:
			b = (byte)(b + 2);
			break;
		case 3:
			b = (byte)(b + 2);
			break;
		case 4:
			b = (byte)(b + 1);
			break;
		case 5:
			b = (byte)(b + 2);
			break;
		case 6:
			break;
		case 7:
			b = (byte)(b + 2);
			break;
		case 8:
			b = (byte)(b + 2);
			break;
		}
		return b;
	}

	internal unsafe static void DestroyEnergomera301(Energomera301* a)
	{
		wxm((EXT_DEVICE*)(void*)a);
	}

	internal unsafe static void DestroyEnergomera303(Energomera303* a)
	{
		wxm((EXT_DEVICE*)(void*)a);
	}

	internal unsafe static void Ce6850WriteParam(Energomera_ce6850* a, sbyte* Address, sbyte* Name, ParamValue_t* Param)
	{
	}

	/// <summary>
	/// Processes one byte of a bitwise CRC-16 with polynomial 0x1021, most significant bit first:
	/// the byte is XORed into the high half, then each of eight shifts XORs in 0x1021 when the bit
	/// shifted out was set. Feed bytes in order, carrying the result as crc1. Example: crc1 0 and p
	/// 1 give 0x1021.
	/// </summary>
	internal static ushort CrcCount(ushort crc1, byte p)
	{
		ushort num = (ushort)((uint)(p << 8) ^ (uint)crc1);
		num = (ushort)(((num & 0x8000) == 0) ? (num << 1) : ((num << 1) ^ 0x1021u));
		num = (ushort)(((num & 0x8000) == 0) ? (num << 1) : ((num << 1) ^ 0x1021u));
		num = (ushort)(((num & 0x8000) == 0) ? (num << 1) : ((num << 1) ^ 0x1021u));
		num = (ushort)(((num & 0x8000) == 0) ? (num << 1) : ((num << 1) ^ 0x1021u));
		num = (ushort)(((num & 0x8000) == 0) ? (num << 1) : ((num << 1) ^ 0x1021u));
		num = (ushort)(((num & 0x8000) == 0) ? (num << 1) : ((num << 1) ^ 0x1021u));
		num = (ushort)(((num & 0x8000) == 0) ? (num << 1) : ((num << 1) ^ 0x1021u));
		num = (ushort)(((num & 0x8000) == 0) ? (num << 1) : ((num << 1) ^ 0x1021u));
		return num;
	}

	internal unsafe static void SkrinWriteParam(Skrin* a, sbyte* Address, sbyte* Name, ParamValue_t* Param)
	{
	}

	internal unsafe static void EscoTWriteParam(ESCO_T* a, sbyte* Address, sbyte* Name, ParamValue_t* Param)
	{
	}

	internal unsafe static void IrvikonBt200WriteParam(IRVIKON_BT200* a, sbyte* Address, sbyte* Name, ParamValue_t* Param)
	{
	}

	internal unsafe static void Km5WriteParam(Km5Device* a, sbyte* Address, sbyte* Name, ParamValue_t* Param)
	{
	}

	internal unsafe static void delete(void* A_0, void* A_1, au.__clr_placement_new_t A_2)
	{
	}

	internal unsafe static void DeleteRecord01(Record01* a)
	{
		xjg(a);
		delete((void*)*(long*)a);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool LogikaMessageGetBytes(LogikaMessage* a, byte* destArray, int* lenDestArray)
	{
		return false;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool Spt943Open(LogikaSPT943* a, sbyte* Address)
	{
		return xki(a, Address, 0);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool MagikaOpenGetTime(Magika_Open* a, sbyte* Address, osalTime_RTC_s* Time)
	{
		osalGetLocalTime(Time);
		DateTimeDecN(Time, 2u, TypeArhive.HOUR);
		return true;
	}

	internal static byte Malahit_CharToByte(byte item)
	{
		if ((byte)(item - 48) <= 9u)
		{
			return (byte)(item - 48);
		}
		if ((byte)(item - 65) <= 5u)
		{
			return (byte)(item - 55);
		}
		if ((byte)(item - 97) <= 5u)
		{
			return (byte)(item - 87);
		}
		return 0;
	}

	/// <summary>
	/// Writes item as two uppercase ASCII hex characters through xmk, high nibble first: 0x3C
	/// becomes '3' then 'C'.
	/// </summary>
	internal unsafe static void MalahitWriteHexByte(Malahit* a, byte item)
	{
		byte b = (byte)((uint)item >> 4);
		if (b <= 9u)
		{
			xmk(a, (byte)(b + 48));
		}
		// (byte)(b + 246) <= 5 holds only for nibbles 10 to 15, because 10 + 246 wraps to 0;
		// adding 55 then gives 'A' to 'F'. The two tests never both hold, so each nibble yields
		// exactly one character.
		if ((byte)(b + 246) <= 5u)
		{
			xmk(a, (byte)(b + 55));
		}
		// Shifting left four in a byte drops the high nibble, so the shift right leaves the low
		// nibble.
		byte b2 = (byte)((uint)(byte)(item << 4) >> 4);
		if (b2 <= 9u)
		{
			xmk(a, (byte)(b2 + 48));
		}
		if ((byte)(b2 + 246) <= 5u)
		{
			xmk(a, (byte)(b2 + 55));
		}
	}

	/// <summary>
	/// Checks come first and return distinct codes before anything is written: 5 for a negative
	/// number, 6 for type_operation above 2, 7 for exactly 65535. The frame is then xmn with the
	/// address, four hex-encoded bytes (100, type_operation, high and low byte of number), and xmo;
	/// the result comes from xmm.
	/// </summary>
	internal unsafe static int MalahitSendCommand(Malahit* a, byte Address, byte type_operation, int number)
	{
		if (0 > number)
		{
			return 5;
		}
		if (2 < type_operation)
		{
			return 6;
		}
		if (ushort.MaxValue == number)
		{
			return 7;
		}
		xmn(a, Address);
		MalahitWriteHexByte(a, 100);
		MalahitWriteHexByte(a, type_operation);
		// Numbers above 65535 pass the checks and keep only their low 16 bits, so 70000 is sent as
		// 4464 (0x1170). Example frame body for type 1 and number 300: "64", "01", "01", "2C".
		ushort num = (ushort)number;
		MalahitWriteHexByte(a, (byte)((uint)num >> 8));
		MalahitWriteHexByte(a, (byte)(num << 8 >> 8));
		xmo(a);
		return xmm(a);
	}

	internal unsafe static void DestroyMERCURY200(MERCURY200* a)
	{
		wye((DEVICE*)(void*)a);
	}

	internal unsafe static void DestroyMERCURY203(MERCURY203* a)
	{
		wye((DEVICE*)(void*)a);
	}

	internal unsafe static void DestroyMERCURY206(MERCURY206* a)
	{
		wye((DEVICE*)(void*)a);
	}

	internal unsafe static void DestroyMERCURY233(MERCURY233* a)
	{
		wye((DEVICE*)(void*)a);
	}

	internal unsafe static void DestroyMERCURY230_new(MERCURY230_new* a)
	{
		wye((DEVICE*)(void*)a);
	}

	internal unsafe static void MicronPschWriteParam(MICRON_PSCH* a, sbyte* Address, sbyte* Name, ParamValue_t* Param)
	{
	}

	internal unsafe static void delete(void* A_0, void* A_1, af.__clr_placement_new_t A_2)
	{
	}

	internal unsafe static void DestroyMicron_psch3art(Micron_psch3art* a)
	{
		xpt((micronBase*)(void*)a);
	}

	internal unsafe static void DestroyMicron_seb_2a(Micron_seb_2a* a)
	{
		xpt((micronBase*)(void*)a);
	}

	internal unsafe static void DestroyMicron_psch3ta(Micron_psch3ta* a)
	{
		xpt((micronBase*)(void*)a);
	}

	internal unsafe static void DeleteRecord29(Record29* a)
	{
		xqi(a);
		delete((void*)*(long*)a);
	}

	/// <summary>
	/// Packs a value as two BCD digits, clamping anything above 99 to 99. Tens are counted by
	/// repeated subtraction into the high nibble: 57 gives 0x57, and 150 gives 0x99.
	/// </summary>
	internal unsafe static byte MicronToBcd(MICRON_PSCH4TM* a, byte hex)
	{
		byte b = 0;
		byte b2 = ((hex > 99) ? ((byte)99) : hex);
		// After the clamp the value is at most 99, so the 0x7F mask leaves it unchanged.
		hex = (byte)(b2 & 0x7Fu);
		if (hex >= 10)
		{
			do
			{
				b = (byte)(b + 1);
				hex = (byte)(hex - 10);
			}
			while (hex >= 10);
		}
		return (byte)((byte)(b << 4) | hex);
	}

	internal unsafe static void MktsSetAddress(MktsFrame* a, sbyte* Address)
	{
		StrIsNull(Address);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool Multiranger100PrepareTasks(MULTIRANGER100* a, Task_list* lst)
	{
		return false;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool Multiranger100GetTime(MULTIRANGER100* a, sbyte* Address, osalTime_RTC_s* Time)
	{
		return false;
	}

	internal unsafe static void PortReset(PORT* a)
	{
	}

	internal unsafe static int IsEndForSendDirectly(byte* SentBuf, int SentSize, byte* RecBuf, int RecSize, void* foo)
	{
		return 1;
	}

	/// <summary>
	/// Returns the target of the handle slot set up by AllocByteArrayHandle; the cast throws
	/// InvalidCastException if the target is not a byte[], and a null target gives null.
	/// GetByteArrayFromHandleSafe below does exactly the same.
	/// </summary>
	[SecuritySafeCritical]
	internal unsafe static byte[] GetByteArrayFromHandle(ProcessInfo* a)
	{
		nint target = new System.IntPtr(*(long*)a);
		GCHandle gCHandle = (GCHandle)target;
		object target2 = gCHandle.Target;
		return (byte[])target2;
	}

	[SecuritySafeCritical]
	internal unsafe static byte[] GetByteArrayFromHandleSafe(ProcessInfo* a)
	{
		nint target = new System.IntPtr(*(long*)a);
		GCHandle gCHandle = (GCHandle)target;
		object target2 = gCHandle.Target;
		return (byte[])target2;
	}

	/// <summary>
	/// Replaces the handle's target in place, so no new handle is made and earlier readers of the
	/// slot see the new array. Returns the same pointer.
	/// </summary>
	[SecurityCritical]
	[System.Diagnostics.DebuggerStepThrough]
	internal unsafe static ProcessInfo* SetByteArrayInHandle(ProcessInfo* a, byte[] t)
	{
		nint target = new System.IntPtr(*(long*)a);
		GCHandle gCHandle = (GCHandle)target;
		gCHandle.Target = t;
		return a;
	}

	/// <summary>
	/// Allocates a normal GCHandle with a null target and writes its value into the first eight
	/// bytes, overwriting whatever is there, so call it only on a slot that holds no live handle.
	/// Returns the same pointer for chaining.
	/// </summary>
	[System.Diagnostics.DebuggerStepThrough]
	[SecuritySafeCritical]
	internal unsafe static ProcessInfo* AllocByteArrayHandle(ProcessInfo* a)
	{
		System.IntPtr value = (nint)GCHandle.Alloc(null);
		*(long*)a = (long)value.ToPointer();
		return a;
	}

	/// <summary>
	/// The CounterValue helpers here use the same slot protocol as the ProcessInfo ones, holding an
	/// IConnectorSerial instead of a byte[].
	/// </summary>
	[SecuritySafeCritical]
	internal unsafe static IConnectorSerial GetConnectorFromHandle(CounterValue* a)
	{
		nint target = new System.IntPtr(*(long*)a);
		GCHandle gCHandle = (GCHandle)target;
		return (IConnectorSerial)gCHandle.Target;
	}

	[SecurityCritical]
	[System.Diagnostics.DebuggerStepThrough]
	internal unsafe static CounterValue* SetConnectorInHandle(CounterValue* a, IConnectorSerial t)
	{
		nint target = new System.IntPtr(*(long*)a);
		GCHandle gCHandle = (GCHandle)target;
		gCHandle.Target = t;
		return a;
	}

	[System.Diagnostics.DebuggerStepThrough]
	[SecuritySafeCritical]
	internal unsafe static CounterValue* AllocConnectorHandle(CounterValue* a)
	{
		System.IntPtr value = (nint)GCHandle.Alloc(null);
		*(long*)a = (long)value.ToPointer();
		return a;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool Rt2000ReadArchive(RT2000* a, sbyte* Address, sbyte* Parametr, TypeArhive Arh, osalTime_RTC_s* TimeStart, ParamValue_t* Param, int ParNum)
	{
		return false;
	}

	internal unsafe static int Rt2000ReadArchiveRecord(RT2000* a, sbyte* Parametr, TypeArhive Arh, osalTime_RTC_s* TimeStart, osalTime_RTC_s* CurrTime, ParamValue_t* Param)
	{
		return 0;
	}

	/// <summary>
	/// Turns a hex character into its value with no range check: '7' gives 7, 'B' (65 - 48 = 17,
	/// minus 7) gives 11, 'f' (97 - 48 = 49, minus 39) gives 15. Bytes below '0' wrap in the
	/// subtraction and take the first branch, so a space gives 201.
	/// </summary>
	internal static byte digchar(byte v)
	{
		v = (byte)(v - 48);
		if (v > 41u)
		{
			return (byte)(v - 39);
		}
		if (v > 9u)
		{
			return (byte)(v - 7);
		}
		return v;
	}

	/// <summary>
	/// Joins len nibbles, most significant first, into one integer; len must be 1 to 6, else -1.
	/// Example: 1, 2, 3 with len 3 give 0x123 = 291. len 0 wraps to 255 in the check and also gives
	/// -1.
	/// </summary>
	internal static int SEVC_D_TetradsToInt(byte t1, byte t2, byte t3, byte t4, byte t5, byte t6, byte len)
	{
		if ((byte)(len + -1) <= 5u)
		{
			int num = t1;
			if (len == 1)
			{
				return num;
			}
			num = num * 16 + t2;
			if (len == 2)
			{
				return num;
			}
			num = num * 16 + t3;
			if (len == 3)
			{
				return num;
			}
			num = num * 16 + t4;
			if (len == 4)
			{
				return num;
			}
			num = num * 16 + t5;
			if (len == 5)
			{
				return num;
			}
			return num * 16 + t6;
		}
		return -1;
	}

	/// <summary>
	/// Allocates 152 zeroed bytes and lets xyc build the copy from a in them. A null allocation
	/// returns null without calling xyc.
	/// </summary>
	internal unsafe static String* NewStringCopy(String* a)
	{
		void* ptr = osalMemAllocClear(1uL, 152uL);
		String* result = null;
		bool flag = false;
		try
		{
			if (ptr != null)
			{
				result = xyc((String*)ptr, a);
				flag = true;
			}
			else
			{
				result = null;
				flag = true;
			}
		}
		finally
		{
			// flag is still false only when xyc threw; the finally then frees the block through
			// FreeStringMemory while the exception keeps unwinding.
			if (!flag)
			{
				___CxxCallUnwindDelDtor(&FreeStringMemory, ptr);
			}
		}
		return result;
	}

	internal unsafe static void FreeStringMemory(void* p)
	{
		if (p != null)
		{
			osalMemFree(p);
		}
	}

	/// <summary>
	/// STU_1 and URG2 differ only in these layout numbers: both have parameter offset 24, archive
	/// offsets are 280 and 2008, archive sizes are 1024 and 2040.
	/// </summary>
	internal unsafe static ushort Stu1GetParamOffset(STU_1* a)
	{
		return 24;
	}

	internal unsafe static ushort Stu1GetArchiveOffset(STU_1* a)
	{
		return 280;
	}

	internal unsafe static ushort Stu1GetArchiveSize(STU_1* a)
	{
		return 1024;
	}

	internal unsafe static ushort Urg2GetParamOffset(URG2* a)
	{
		return 24;
	}

	internal unsafe static ushort Urg2GetArchiveOffset(URG2* a)
	{
		return 2008;
	}

	internal unsafe static ushort Urg2GetArchiveSize(URG2* a)
	{
		return 2040;
	}

	internal unsafe static void DestroySTU_1(STU_1* a)
	{
		wye((DEVICE*)(void*)a);
	}

	internal unsafe static void DestroyURG2(URG2* a)
	{
		wye((DEVICE*)(void*)a);
	}

	/// <summary>
	/// Same pattern as NewStringCopy with 208 bytes from AllocListMemory and yac as the builder; a
	/// failed yac frees the block through FreeListMemory. The copy is returned viewed as a
	/// ListElement.
	/// </summary>
	internal unsafe static ListElement* NewTaskCopy(Task_t* a)
	{
		Task_t* ptr = (Task_t*)AllocListMemory(208uL);
		Task_t* result = null;
		bool flag = false;
		try
		{
			if (ptr != null)
			{
				result = yac(ptr, a);
				flag = true;
			}
			else
			{
				result = null;
				flag = true;
			}
		}
		finally
		{
			if (!flag)
			{
				___CxxCallUnwindDelDtor(&FreeListMemory, ptr);
			}
		}
		return (ListElement*)(void*)result;
	}

	internal unsafe static void Tem104WriteParam(TEM104* a, sbyte* Address, sbyte* Name, ParamValue_t* Param)
	{
	}

	internal unsafe static void Tem106WriteParam(TEM106* a, sbyte* Address, sbyte* Name, ParamValue_t* Param)
	{
	}

	internal unsafe static void TeplоconWriteParam(TEPLOCON* a, sbyte* Address, sbyte* Name, ParamValue_t* Param)
	{
	}

	internal unsafe static void delete(void* A_0, void* A_1, ag.__clr_placement_new_t A_2)
	{
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool TmkCheckDeviceId(TMK* a, sbyte* devID)
	{
		return false;
	}

	internal unsafe static void DestroyTMK20(TMK20* a)
	{
		yfd((TMK*)(void*)a);
	}

	internal unsafe static void DestroyTMK30(TMK30* a)
	{
		yfd((TMK*)(void*)a);
	}

	internal unsafe static void DestroyTMK120(TMK120* a)
	{
		yfd((TMK*)(void*)a);
	}

	internal unsafe static void DestroyTMK130(TMK130* a)
	{
		yfd((TMK*)(void*)a);
	}

	internal unsafe static void DeleteRecord20(Record20* a)
	{
		ygi(a);
		delete((void*)*(long*)a, 24uL);
	}

	internal unsafe static void delete(void* A_0, void* A_1, aj.__clr_placement_new_t A_2)
	{
	}

	/// <summary>
	/// True for type values 1 and 6 to 14; false for every other value.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsIntegralParamType(PARAM_TYPE type)
	{
		switch ((int)type - 1)
		{
		case 0:
		case 5:
		case 6:
		case 7:
		case 8:
		case 9:
		case 10:
		case 11:
		case 12:
		case 13:
			return true;
		default:
			return false;
		}
	}

	/// <summary>
	/// Byte size by type value: 1, 3, 5, 6 take 1; 7, 8 take 2; 9, 10, 13 take 4; 16 takes 6; 11,
	/// 12, 14, 19 take 8; everything else 0. For example type 11 is integral and takes 8 bytes.
	/// </summary>
	internal static byte DataSizeByParamType(PARAM_TYPE type)
	{
		switch ((int)type - 1)
		{
		case 0:
		case 2:
		case 4:
		case 5:
			return 1;
		case 6:
		case 7:
			return 2;
		case 8:
		case 9:
		case 12:
			return 4;
		case 10:
		case 11:
		case 13:
		case 18:
			return 8;
		case 15:
			return 6;
		default:
			return 0;
		}
	}

	internal static float power(float @base, int index)
	{
		float num = 1f;
		if (index > 0)
		{
			int num2 = 0;
			if (index >= 8)
			{
				// Blocks of eight: ((index - 8) >> 3) + 1 equals index / 8 for index 8 and up, so
				// 19 gives 2 blocks (16 steps) and 3 single steps remain.
				uint num3 = (uint)((index - 8 >> 3) + 1);
				num2 = (int)(num3 * 8);
				do
				{
					num = (float)((double)(float)((double)(float)((double)(float)((double)(float)((double)(float)((double)(float)((double)(float)((double)num * (double)@base) * (double)@base) * (double)@base) * (double)@base) * (double)@base) * (double)@base) * (double)@base) * (double)@base);
					num3--;
				}
				while (num3 != 0);
			}
			if (num2 < index)
			{
				int num4 = index - num2;
				do
				{
					num = (float)((double)num * (double)@base);
					num4--;
				}
				while (num4 != 0);
			}
		}
		else if (index < 0)
		{
			int num5 = 0;
			int num6 = -index;
			if (num6 >= 8)
			{
				uint num7 = (uint)((num6 - 8 >> 3) + 1);
				num5 = (int)(num7 * 8);
				do
				{
					num = (float)((double)(float)((double)(float)((double)(float)((double)(float)((double)(float)((double)(float)((double)(float)((double)num / (double)@base) / (double)@base) / (double)@base) / (double)@base) / (double)@base) / (double)@base) / (double)@base) / (double)@base);
					num7--;
				}
				while (num7 != 0);
			}
			if (num5 < num6)
			{
				int num8 = num6 - num5;
				do
				{
					num = (float)((double)num / (double)@base);
					num8--;
				}
				while (num8 != 0);
			}
		}
		return num;
	}

	/// <summary>
	/// Double-precision twin of power with the same block and remainder scheme; no rounding to
	/// float between steps.
	/// </summary>
	internal static double powerd(double @base, int index)
	{
		double num = 1.0;
		if (index > 0)
		{
			int num2 = 0;
			if (index >= 8)
			{
				uint num3 = (uint)((index - 8 >> 3) + 1);
				num2 = (int)(num3 * 8);
				do
				{
					num = num * @base * @base * @base * @base * @base * @base * @base * @base;
					num3--;
				}
				while (num3 != 0);
			}
			if (num2 < index)
			{
				int num4 = index - num2;
				do
				{
					num *= @base;
					num4--;
				}
				while (num4 != 0);
			}
		}
		else if (index < 0)
		{
			int num5 = 0;
			int num6 = -index;
			if (num6 >= 8)
			{
				uint num7 = (uint)((num6 - 8 >> 3) + 1);
				num5 = (int)(num7 * 8);
				do
				{
					num = num / @base / @base / @base / @base / @base / @base / @base / @base;
					num7--;
				}
				while (num7 != 0);
			}
			if (num5 < num6)
			{
				int num8 = num6 - num5;
				do
				{
					num /= @base;
					num8--;
				}
				while (num8 != 0);
			}
		}
		return num;
	}

	/// <summary>
	/// Reads the high nibble as tens and the low as units: 0x45 gives 45. A nibble above 9 is not
	/// rejected, so 0x1F gives 25.
	/// </summary>
	internal static byte BCDtoHEX(byte data)
	{
		return (byte)((data >> 4) * 10 + (data & 0xF));
	}

	/// <summary>
	/// Inverse of BCDtoHEX for 0 to 99: 45 gives 0x45. Above 99 the tens nibble exceeds 9, so 123
	/// gives 0xC3.
	/// </summary>
	internal static byte HEXtoBCD(byte data)
	{
		return (byte)(data / 10 * 16 + data % 10);
	}

	/// <summary>
	/// Packs each decimal digit of data into its own nibble, units lowest. Trace for 1234: units 4,
	/// then 3 at weight 16 (52), 2 at weight 256 (564), 1 at weight 4096 (4660 = 0x1234). Ten
	/// digits need 40 bits, so any uint fits.
	/// </summary>
	internal static ulong INTtoBCD(uint data)
	{
		ulong num = 16uL;
		uint num2 = data / 10;
		ulong num3 = data - num2 * 10;
		uint num4 = num2;
		if (num4 != 0)
		{
			do
			{
				num2 = num4 / 10;
				// num is the weight of the next nibble: 16, 256, 4096 and so on.
				num3 = (num4 - num2 * 10) * num + num3;
				num *= 16;
				num4 = num2;
			}
			while (num4 != 0);
		}
		return num3;
	}

	/// <summary>
	/// Moves all digits of val behind the decimal point by dividing by the smallest power of ten
	/// strictly above it: 25 gives 0.25, 10 gives 0.1, 7 gives 0.7, and 0 gives 0.
	/// </summary>
	internal static double FractionFromU32(uint val)
	{
		if (val == 0)
		{
			return 0.0;
		}
		ulong num = 10uL;
		if (num <= val)
		{
			do
			{
				num *= 10;
			}
			while (num <= val);
		}
		return (double)val / (double)num;
	}

	/// <summary>
	/// (byte)(c + 191) &lt;= 5 holds only for 'A'..'F', (byte)(c + 159) &lt;= 5 only for 'a'..'f',
	/// and (byte)(c + 208) &lt;= 9 only for '0'..'9'. Any other character gives -1, unlike
	/// EK88_GetIntValue, which gives 0.
	/// </summary>
	internal static sbyte HexCharToValue(sbyte c)
	{
		if ((byte)(c + 191) <= 5u)
		{
			return (sbyte)(c - 55);
		}
		if ((byte)(c + 159) <= 5u)
		{
			return (sbyte)(c - 87);
		}
		if ((byte)(c + 208) <= 9u)
		{
			return (sbyte)(c - 48);
		}
		return -1;
	}

	/// <summary>
	/// Moves dt forward one unit of the archive type: an hour, day, month or half hour. Any other
	/// TypeArhive leaves dt unchanged.
	/// </summary>
	internal unsafe static void DateTimeAdd(osalTime_RTC_s* dt, TypeArhive type_arch)
	{
		switch (type_arch)
		{
		case TypeArhive.HOUR:
			DateTimeAddHour(dt, 1);
			break;
		case TypeArhive.DAY:
			DateTimeAddDay(dt, 1);
			break;
		case TypeArhive.MONTH:
			DateTimeAddMonth(dt, 1);
			break;
		case TypeArhive.HALFHOUR:
			DateTimeAddHalfHour(dt, 1);
			break;
		}
	}

	/// <summary>
	/// N == 0 returns at once; otherwise DateTimeAdd runs exactly N times, so N 3 with DAY moves dt
	/// three days. An archive type DateTimeAdd ignores leaves dt unchanged.
	/// </summary>
	internal unsafe static void DateTimeAddN(osalTime_RTC_s* dt, uint N, TypeArhive type_arch)
	{
		if (N == 0)
		{
			return;
		}
		do
		{
			N--;
			DateTimeAdd(dt, type_arch);
		}
		while (N != 0);
	}

	/// <summary>
	/// Decrements the 16-bit value at offset 0 of the structure, with no check for wrap below 0.
	/// </summary>
	internal unsafe static void DateTimeDecYear(osalTime_RTC_s* dt)
	{
		*(short*)dt = (short)(*(ushort*)dt - 1);
	}

	internal unsafe static void DateTimeDecMinute(osalTime_RTC_s* dt)
	{
		DateTimeDecMinutes(dt, 1);
	}

	/// <summary>
	/// Backward counterpart of DateTimeAddN: DateTimeDec runs exactly N times, none when N is 0.
	/// </summary>
	internal unsafe static void DateTimeDecN(osalTime_RTC_s* dt, uint N, TypeArhive type_arch)
	{
		if (N == 0)
		{
			return;
		}
		do
		{
			N--;
			DateTimeDec(dt, type_arch);
		}
		while (N != 0);
	}

	/// <summary>
	/// Difference of the two DateTimeToJd values in units of type_arch; positive when dt1 comes
	/// later.
	/// </summary>
	internal unsafe static int DateTimeToJdDx(osalTime_RTC_s* dt1, osalTime_RTC_s* dt2, TypeArhive type_arch)
	{
		return DateTimeToJd(dt1, type_arch) - DateTimeToJd(dt2, type_arch);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool Trm201GetTime(TRM201* a, sbyte* Address, osalTime_RTC_s* Time)
	{
		return false;
	}

	/// <summary>
	/// FreeObjectMemory, FreeListMemory, FreeBufferMemory and FreeNodeMemory each skip null and
	/// otherwise call osalMemFree; AllocListMemory, AllocBufferMemory and AllocNodeMemory each call
	/// osalMemAllocClear with a count of 1 and the given size.
	/// </summary>
	internal unsafe static void FreeObjectMemory(void* p)
	{
		if (p != null)
		{
			osalMemFree(p);
		}
	}

	internal unsafe static void* AllocListMemory(ulong size)
	{
		return osalMemAllocClear(1uL, size);
	}

	internal unsafe static void FreeListMemory(void* p)
	{
		if (p != null)
		{
			osalMemFree(p);
		}
	}

	internal unsafe static void* AllocBufferMemory(ulong size)
	{
		return osalMemAllocClear(1uL, size);
	}

	internal unsafe static void FreeBufferMemory(void* p)
	{
		if (p != null)
		{
			osalMemFree(p);
		}
	}

	internal unsafe static void* AllocNodeMemory(ulong size)
	{
		return osalMemAllocClear(1uL, size);
	}

	internal unsafe static void FreeNodeMemory(void* p)
	{
		if (p != null)
		{
			osalMemFree(p);
		}
	}

	internal unsafe static void delete(void* A_0, void* A_1, ac.__clr_placement_new_t A_2)
	{
	}

	internal unsafe static void DeleteRecord23(Record23* a)
	{
		ykn(a);
		delete((void*)*(long*)a);
	}

	internal unsafe static void DeleteRecord22(Record22* a)
	{
		ykm(a);
		delete((void*)*(long*)a);
	}

	internal unsafe static void Vkg3WriteParam(VKG3* a, sbyte* Address, sbyte* Name, ParamValue_t* Param)
	{
	}

	internal unsafe static void delete(void* A_0, void* A_1, at.__clr_placement_new_t A_2)
	{
	}

	/// <summary>
	/// Same pattern as NewTaskCopy with 80 bytes and ymz as the builder; the block is freed through
	/// FreeListMemory only when ymz throws.
	/// </summary>
	internal unsafe static aData* NewDataCopy(aData* a)
	{
		aData* ptr = (aData*)AllocListMemory(80uL);
		aData* result = null;
		bool flag = false;
		try
		{
			if (ptr != null)
			{
				result = ymz(ptr, a);
				flag = true;
			}
			else
			{
				result = null;
				flag = true;
			}
		}
		finally
		{
			if (!flag)
			{
				___CxxCallUnwindDelDtor(&FreeListMemory, ptr);
			}
		}
		return result;
	}

	internal unsafe static void DeleteRecord26(Record26* a)
	{
		ypd(a);
		delete((void*)*(long*)a);
	}

	internal unsafe static void DeleteRecord24(Record24* a)
	{
		ypb(a);
		delete((void*)*(long*)a);
	}

	internal unsafe static void DestroyVTE1(VTE1* a)
	{
		wye((DEVICE*)(void*)a);
	}

	internal unsafe static void DestroyVTE1_P150M(VTE1_P150M* a)
	{
		wye((DEVICE*)(void*)a);
	}

	internal unsafe static void DestroyVTE1_P140M(VTE1_P140M* a)
	{
		wye((DEVICE*)(void*)a);
	}

	internal unsafe static void DestroyVTE1_P140(VTE1_P140* a)
	{
		wye((DEVICE*)(void*)a);
	}

	internal unsafe static void DestroyVTE2_P140MP150M(VTE2_P140MP150M* a)
	{
		wye((DEVICE*)(void*)a);
	}

	internal unsafe static void Tcpb023WriteParam(VZLJOT_TCPB023* a, sbyte* Address, sbyte* Name, ParamValue_t* Param)
	{
	}

	internal unsafe static void Tcpb026WriteParam(VZLJOT_TCPB026* a, sbyte* Address, sbyte* Name, ParamValue_t* Param)
	{
	}

	internal unsafe static void TcpbxxxWriteParam(VZLJOT_TCPBxxx* a, sbyte* Address, sbyte* Name, ParamValue_t* Param)
	{
	}

	internal unsafe static void DestroyOWEN(OWEN* a)
	{
		wye((DEVICE*)(void*)a);
	}

	internal unsafe static void DestroyTRM32(TRM32* a)
	{
		wye((DEVICE*)(void*)a);
	}

	internal unsafe static void DestroyTRM232M(TRM232M* a)
	{
		wye((DEVICE*)(void*)a);
	}

	internal unsafe static void DestroyVSE(VSE* a)
	{
		wye((DEVICE*)(void*)a);
	}

	internal unsafe static void DestroyStream01(Stream01* a)
	{
		wye((DEVICE*)(void*)a);
	}

	/// <summary>
	/// Throws ModuleLoadExceptionHandlerException carrying both the original load failure and the
	/// exception raised while cleaning up. nestedException is null when cleanup threw something
	/// that is not a System.Exception.
	/// </summary>
	internal static void ThrowNestedLoadFailure(System.Exception innerException, System.Exception nestedException)
	{
		throw new ModuleLoadExceptionHandlerException("A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n", innerException, nestedException);
	}

	/// <summary>
	/// Both overloads throw ModuleLoadException with the stored message; InitializeLanguageSupport
	/// passes the text last set by SetLoadErrorMessage.
	/// </summary>
	internal static void ThrowModuleLoadFailure(string errorMessage)
	{
		throw new ModuleLoadException(errorMessage);
	}

	internal static void ThrowModuleLoadFailure(string errorMessage, System.Exception innerException)
	{
		throw new ModuleLoadException(errorMessage, innerException);
	}

	/// <summary>
	/// Adds the handler to ModuleUninitializer._ModuleUninitializer; InitializeUninitializer
	/// registers OnDomainUnload this way.
	/// </summary>
	internal static void RegisterUnloadHandler(System.EventHandler handler)
	{
		ModuleUninitializer._ModuleUninitializer.AddHandler(handler);
	}

	/// <summary>
	/// (uint)(num - 0) &lt;= 1 holds only for reasons 0 and 1, which return false; every other
	/// reason returns true.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool __scrt_is_safe_for_managed_code()
	{
		uint num = __scrt_native_dllmain_reason;
		if ((uint)(num - 0) <= 1u)
		{
			return false;
		}
		return true;
	}

	[SecuritySafeCritical]
	internal unsafe static int DefaultDomainCallback(void* cookie)
	{
		GC.KeepAlive(2147483647);
		return 0;
	}

	/// <summary>
	/// True when yui() holds and tqi is clear, or when yuj() holds, tqo is clear and the native
	/// startup state compares equal to 0. OnProcessExit clears both tqi and tqo, so afterwards the
	/// answer hangs on yui() and yuj().
	/// </summary>
	[SecuritySafeCritical]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool NeedsNativeInitialization()
	{
		return (yui() && !tqi) || (yuj() && !tqo && (int)__scrt_current_native_startup_state == 0);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsManagedCodeSafe()
	{
		return tqg;
	}

	/// <summary>
	/// These Clear* and Reset* methods return the shared fields to their starting values;
	/// ClearInitFlag resets ShutdownStarted, which re-arms the once-only path in OnDomainUnload.
	/// </summary>
	internal static void ClearUnloadHandlerCount()
	{
		UnloadHandlerCount = 0;
	}

	internal static void ClearInitFlag()
	{
		ShutdownStarted = 0;
	}

	internal static void ClearNativeStateFlag()
	{
		NativeStateLoaded = false;
	}

	internal static void ResetStartupProgress()
	{
		StartupProgress = Progress.Initial;
	}

	internal static void ResetInitProgress()
	{
		InitProgress = Progress.Initial;
	}

	internal static void ResetExitProgress()
	{
		ExitProgress = Progress.Initial;
	}

	internal static void ResetUnloadProgress()
	{
		UnloadProgress = Progress.Initial;
	}

	/// <summary>
	/// Sets the load-error text before running yum, so if yum throws, the ModuleLoadException
	/// raised in InitializeLanguageSupport names this step.
	/// </summary>
	[SecuritySafeCritical]
	internal unsafe static void InitializeDefaultAppDomain(LanguageSupport* a)
	{
		SetLoadErrorMessage((AddressInfo*)(void*)a, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
		yum();
	}

	/// <summary>
	/// Sets its own load-error text first, then registers OnDomainUnload through
	/// RegisterUnloadHandler.
	/// </summary>
	[SecurityCritical]
	[System.Diagnostics.DebuggerStepThrough]
	internal unsafe static void InitializeUninitializer(LanguageSupport* a)
	{
		SetLoadErrorMessage((AddressInfo*)(void*)a, "The C++ module failed to load during registration for the unload events.\n");
		RegisterUnloadHandler(OnDomainUnload);
	}

	[SecurityCritical]
	internal static void RunAppExitCallback()
	{
		_app_exit_callback();
	}

	/// <summary>
	/// Runs _exit_callback, then clears tqi. Only while tql is set does it call the C runtime's
	/// _cexit and mark native startup uninitialized, clearing tql so a second call skips that part;
	/// tqo is cleared every time. Returns 0.
	/// </summary>
	[SecurityCritical]
	internal unsafe static int OnProcessExit(void* cookie)
	{
		_exit_callback();
		tqi = false;
		if (tql)
		{
			_cexit();
			__scrt_current_native_startup_state = __scrt_native_startup_state.uninitialized;
			tql = false;
		}
		tqo = false;
		return 0;
	}

	/// <summary>
	/// Runs once per arming of ShutdownStarted and only while UnloadHandlerCount is non-zero.
	/// </summary>
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[PrePrepareMethod]
	[SecurityCritical]
	internal static void OnDomainUnload(object A_0, System.EventArgs A_1)
	{
		// Interlocked.Exchange returns the old value, so only the first caller to see 0 goes on;
		// later or concurrent calls do nothing.
		if (UnloadHandlerCount != 0 && Interlocked.Exchange(ref ShutdownStarted, 1) == 0)
		{
			int value = Interlocked.Decrement(ref tqj);
			// Whether the decrement reached 0 is captured before RunAppExitCallback, so yvd runs
			// after the exit callbacks and only for the last reference: tqj 1 becomes 0 and yvd
			// runs, 2 becomes 1 and it does not.
			bool num = value == 0;
			RunAppExitCallback();
			if (num)
			{
				yvd();
			}
		}
	}

	/// <summary>
	/// Undoes the increment of tqj made in InitializeLanguageSupport, with the same decrement, exit
	/// callback and yvd order as OnDomainUnload. Any failure here is rethrown by
	/// ThrowNestedLoadFailure together with the original innerException.
	/// </summary>
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[System.Diagnostics.DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static void CleanupOnLoadFailure(LanguageSupport* a, System.Exception innerException)
	{
		try
		{
			int value = Interlocked.Decrement(ref tqj);
			bool num = value == 0;
			RunAppExitCallback();
			if (num)
			{
				yvd();
			}
		}
		catch (System.Exception innerException2)
		{
			ThrowNestedLoadFailure(innerException, innerException2);
		}
		catch
		{
			ThrowNestedLoadFailure(innerException, null);
		}
	}

	/// <summary>
	/// Allocates the GCHandle slot that SetLoadErrorMessage and GetLoadErrorMessage use;
	/// FreeLanguageSupportHandle below releases it.
	/// </summary>
	[SecurityCritical]
	internal unsafe static LanguageSupport* AllocLanguageSupportHandle(LanguageSupport* a)
	{
		AllocLoadErrorHandle((AddressInfo*)(void*)a);
		return a;
	}

	[SecurityCritical]
	internal unsafe static void FreeLanguageSupportHandle(LanguageSupport* a)
	{
		FreeLoadErrorHandle((AddressInfo*)(void*)a);
	}

	/// <summary>
	/// Loads the module: sets a generic error text, increments tqj and runs yva. On any failure it
	/// undoes the increment if one happened and throws ModuleLoadException with whatever error text
	/// is current at that moment.
	/// </summary>
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[System.Diagnostics.DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static void InitializeLanguageSupport(LanguageSupport* a)
	{
		bool flag = false;
		// PrepareConstrainedRegions before the try makes the runtime prepare the catch and finally
		// code in advance, so it can still run under resource pressure.
		RuntimeHelpers.PrepareConstrainedRegions();
		try
		{
			SetLoadErrorMessage((AddressInfo*)(void*)a, "The C++ module failed to load.\n");
			RuntimeHelpers.PrepareConstrainedRegions();
			try
			{
			}
			finally
			{
				// The increment sits in a finally so a thread abort cannot split it from setting
				// flag; flag then tells the catch blocks whether tqj needs the matching decrement.
				Interlocked.Increment(ref tqj);
				flag = true;
			}
			// Later steps that call SetLoadErrorMessage on the same handle replace the generic
			// text, so the message thrown below names the last step that set one.
			yva(a);
		}
		catch (System.Exception innerException2)
		{
			if (flag)
			{
				CleanupOnLoadFailure(a, innerException2);
			}
			// If cleanup itself fails, ThrowNestedLoadFailure throws first and this throw is never
			// reached.
			ThrowModuleLoadFailure(GetLoadErrorMessage((AddressInfo*)(void*)a), innerException2);
		}
		catch
		{
			if (flag)
			{
				CleanupOnLoadFailure(a, null);
			}
			ThrowModuleLoadFailure(GetLoadErrorMessage((AddressInfo*)(void*)a), null);
		}
	}

	/// <summary>
	/// Reads the message through the handle in the first eight bytes; the cast throws
	/// InvalidCastException if the target is not a string.
	/// </summary>
	[SecuritySafeCritical]
	internal unsafe static string GetLoadErrorMessage(AddressInfo* a)
	{
		nint target = new System.IntPtr(*(long*)a);
		GCHandle gCHandle = (GCHandle)target;
		object target2 = gCHandle.Target;
		return (string)target2;
	}

	/// <summary>
	/// Replaces the handle's target in place and returns the same pointer; needs
	/// AllocLoadErrorHandle first.
	/// </summary>
	[System.Diagnostics.DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static AddressInfo* SetLoadErrorMessage(AddressInfo* a, string t)
	{
		nint target = new System.IntPtr(*(long*)a);
		GCHandle gCHandle = (GCHandle)target;
		gCHandle.Target = t;
		return a;
	}

	/// <summary>
	/// Frees the handle and zeroes the slot; a later Get or Set would convert IntPtr.Zero, which
	/// throws InvalidOperationException.
	/// </summary>
	[SecurityCritical]
	[System.Diagnostics.DebuggerStepThrough]
	internal unsafe static void FreeLoadErrorHandle(AddressInfo* a)
	{
		nint target = new System.IntPtr(*(long*)a);
		GCHandle gCHandle = (GCHandle)target;
		gCHandle.Free();
		*(long*)a = 0L;
	}

	/// <summary>
	/// Same allocation as AllocByteArrayHandle: a normal handle with null target written over the
	/// slot.
	/// </summary>
	[System.Diagnostics.DebuggerStepThrough]
	[SecuritySafeCritical]
	internal unsafe static AddressInfo* AllocLoadErrorHandle(AddressInfo* a)
	{
		System.IntPtr value = (nint)GCHandle.Alloc(null);
		*(long*)a = (long)value.ToPointer();
		return a;
	}

	/// <summary>
	/// Returns the stored handle boxed as a GCHandle value, not the object it points to; with no
	/// handle the result is null.
	/// </summary>
	[SecurityCritical]
	[System.Diagnostics.DebuggerStepThrough]
	internal unsafe static System.ValueType GetThreadDataValue()
	{
		if (ThreadDataHandle != null)
		{
			nint value = new System.IntPtr(ThreadDataHandle);
			return (System.ValueType)GCHandle.FromIntPtr(value);
		}
		return null;
	}

	/// <summary>
	/// Clears ThreadDataHandle first, so a reader never sees the old handle once yvp has been given
	/// the new value.
	/// </summary>
	[SecurityCritical]
	[System.Diagnostics.DebuggerStepThrough]
	internal unsafe static void SetThreadDataValue(object value)
	{
		ThreadDataHandle = null;
		yvp(value);
	}

	[SecurityCritical]
	[System.Diagnostics.DebuggerStepThrough]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool HasThreadData()
	{
		return yvq() != null;
	}

	/// <summary>
	/// When HasThreadData is false, stores a fresh object and restarts the depth at 0, so the depth
	/// is 1 after the outermost call; each nested call adds 1.
	/// </summary>
	[DebuggerStepThrough]
	[SecurityCritical]
	internal static void EnterThreadLock()
	{
		if (!HasThreadData())
		{
			SetThreadDataValue(new object());
			ThreadLockDepth = 0;
		}
		ThreadLockDepth++;
	}

	/// <summary>
	/// Every EnterThreadLock needs exactly one call here; the call that brings the depth to 0 runs
	/// yvr.
	/// </summary>
	[SecurityCritical]
	[System.Diagnostics.DebuggerStepThrough]
	internal static void ExitThreadLock()
	{
		ThreadLockDepth--;
		if (ThreadLockDepth == 0)
		{
			yvr();
		}
	}

	/// <summary>
	/// Monitor.Enter on the object from yvq(); UnlockThreadData must run on the same thread, since
	/// Monitor.Exit from another thread throws SynchronizationLockException.
	/// </summary>
	[SecurityCritical]
	[System.Diagnostics.DebuggerStepThrough]
	internal static void LockThreadData()
	{
		Monitor.Enter(yvq());
	}

	[SecurityCritical]
	[System.Diagnostics.DebuggerStepThrough]
	internal static void UnlockThreadData()
	{
		Monitor.Exit(yvq());
	}

	/// <summary>
	/// Locks only when thread data exists and reports whether it did, so TryUnlockThreadData can
	/// mirror the result.
	/// </summary>
	[DebuggerStepThrough]
	[SecurityCritical]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool TryLockThreadData()
	{
		bool result = false;
		if (HasThreadData())
		{
			LockThreadData();
			result = true;
		}
		return result;
	}

	[SecurityCritical]
	[System.Diagnostics.DebuggerStepThrough]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool TryUnlockThreadData()
	{
		bool result = false;
		if (HasThreadData())
		{
			UnlockThreadData();
			result = true;
		}
		return result;
	}

	/// <summary>
	/// Enters the thread lock and reports whether thread data exists afterwards; ReleaseThreadState
	/// is the matching exit.
	/// </summary>
	[DebuggerStepThrough]
	[SecurityCritical]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool AcquireThreadState()
	{
		EnterThreadLock();
		return HasThreadData();
	}

	[SecurityCritical]
	[System.Diagnostics.DebuggerStepThrough]
	internal static void ReleaseThreadState()
	{
		ExitThreadLock();
	}

	/// <summary>
	/// Returns 1 only when AcquireThreadState reports thread data. It then allocates 256 bytes of
	/// unmanaged memory, stores the encoded address as both tra and tre, as for the app-domain list
	/// below, and records 32 entries in trb, 256 / 8 for eight-byte function pointers.
	/// </summary>
	[System.Diagnostics.DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static int _initatexit_m()
	{
		bool num = true;
		int result = 0;
		if (AcquireThreadState() == num)
		{
			System.IntPtr intPtr = System.Runtime.InteropServices.Marshal.AllocHGlobal(256);
			tra = (delegate*<void>*)(void*)EncodePointer(intPtr.ToPointer());
			tre = tra;
			trb = 32uL;
			result = 1;
		}
		return result;
	}

	/// <summary>
	/// Same setup as _initatexit_m for the app-domain exit list, but it returns 1 whether or not
	/// AcquireThreadState succeeded.
	/// </summary>
	[SecurityCritical]
	[System.Diagnostics.DebuggerStepThrough]
	internal unsafe static int _initatexit_app_domain()
	{
		bool num = true;
		if (AcquireThreadState() == num)
		{
			System.IntPtr intPtr = System.Runtime.InteropServices.Marshal.AllocHGlobal(256);
			__onexitbegin_app_domain = (delegate*<void>*)(void*)EncodePointer(intPtr.ToPointer());
			__onexitend_app_domain = __onexitbegin_app_domain;
			__exit_list_size_app_domain = 32uL;
		}
		return 1;
	}

	/// <summary>
	/// Uses typeof(ThisModule) only to find the module that holds this code.
	/// </summary>
	[System.Diagnostics.DebuggerStepThrough]
	internal static System.ModuleHandle GetThisModuleHandle()
	{
		return typeof(ThisModule).Module.ModuleHandle;
	}

	/// <summary>
	/// Treats the pointer's numeric value as a metadata method token, narrowed to int, resolves it
	/// within this module and returns the compiled method's entry address. A value that is not a
	/// method token of this module makes ResolveMethodHandle throw.
	/// </summary>
	[SecurityCritical]
	[System.Diagnostics.DebuggerStepThrough]
	internal unsafe static delegate*<void*> ResolveMethodPointer(delegate*<void*> methodToken)
	{
		return (delegate*<void*>)(void*)GetThisModuleHandle().ResolveMethodHandle((int)(nint)methodToken).GetFunctionPointer();
	}
}
