/*
 * Wraps a single OSAL object, reachable through the static Instance, that reports memory state,
 * counts devices and passes block allocation and release numbers to subscribed delegates. Device
 * construction and destruction go through InternalCheckMemory, which refreshes the memory check
 * and then adjusts the device count while holding a monitor lock on the object. Disposing or
 * shutting down clears Instance and calls Module1.osalTerm, so later reads of Instance return
 * null.
 */
using Logging;
using System;
using System.Runtime.InteropServices;

namespace nDeviceCPPExtract
{
    public partial class OSAL : IDisposable
    {
        public class MemoryStateInfo
        {
            public ulong Size;
            public ulong Free;
            public string Description;
            public bool PrecentChanged = false;
            public override string ToString()
            {
                return Description;
            }
        }
        public class MemoryBlockInfo
        {
            public byte[] Data;
            public nuint Address;
        }
        public delegate void MemoryHookProc(int block);
        public MemoryHookProc AllocMemoryEvent;
        public MemoryHookProc FreeMemoryEvent;
        private void Lock()
        {
            System.Threading.Monitor.Enter(this);
        }
        private void Unlock()
        {
            System.Threading.Monitor.Exit(this);
        }
        /// <summary>
        /// Forces a full collection and waits for pending finalizers, and KeepAlive keeps this
        /// object reachable until both have finished.
        /// </summary>
        private void RunGC()
        {
            System.GC.Collect();
            System.GC.WaitForPendingFinalizers();
            System.GC.KeepAlive(this);
        }
        /// <summary>
        /// Evaluated on every read, so each access runs CheckMemory(false) again instead of
        /// returning a stored result.
        /// </summary>
        public MemoryStateInfo MemoryState => CheckMemory(false);
        public static OSAL Instance => instance;
        internal void InternalCheckMemory([MarshalAs(UnmanagedType.U1)] bool construct)
        {
            CheckMemory(true);
            System.Threading.Monitor.Enter(this);
            try
            {
                // The step is +1 for construction and -1 otherwise; cast to uint, -1 becomes
                // uint.MaxValue, and the wrapping addition then subtracts one from the count.
                int befor_val = 1;
                if (!construct)
                {
                    befor_val = -befor_val;
                }
                allocated_device_count += (uint)befor_val;
            }
            finally
            { System.Threading.Monitor.Exit(this); }
        }
        private void Shutdown()
        {
            instance = null;
            Module1.osalTerm();
            System.GC.KeepAlive(this);
        }

        internal void SafeCallAllocMemEvent(uint block)
        {
            if (AllocMemoryEvent == null)
                System.GC.KeepAlive(this);
            else { AllocMemoryEvent(unchecked((int)block)); System.GC.KeepAlive(this); }
        }
        internal void SafeCallFreeMemEvent(uint block)
        {
            if (FreeMemoryEvent == null)
                System.GC.KeepAlive(this);
            else { FreeMemoryEvent(unchecked((int)block)); System.GC.KeepAlive(this); }
        }

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                instance = null;
                Module1.osalTerm();
                System.GC.KeepAlive(this);
            }
        }
        private static OSAL instance;
        private byte mem_last_precent = 0;
        private bool mem_warn_outputed = false;
        private uint allocated_device_count = 0;

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
            System.GC.KeepAlive(this);
        }
    }
}
