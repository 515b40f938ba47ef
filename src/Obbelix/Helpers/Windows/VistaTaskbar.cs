/*
 * Drives the taskbar button progress indicator of one form through the shell's ITaskbarList3 COM
 * interface. State keeps the last state and ignores repeated sets. State and SetValue both do
 * nothing before NT 6.0, and both lazily create one static COM instance shared by all forms,
 * calling HrInit once before first use.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Obbelix.Helpers.Windows
{
	public sealed partial class VistaTaskbar
	{
		private static ITaskbarList3 taskbarInstance;

		private readonly Form form;

		private States state;

		public VistaTaskbar( Form form )
		{
			if ( form == null ) {
				throw new ArgumentNullException(  "form" );
			}

			this.form = form;
		}

		public States State
		{
			get { return state; }
			set
			{
				if ( state == value ) {
					return;
				}

				// The state is stored before the support check, so the getter returns the new
				// value even where nothing is shown.
				state = value;

				if ( !VistaSecurity.Supported ) {
					return;
				}

				if ( taskbarInstance == null ) {
					taskbarInstance = (ITaskbarList3) new TaskbarInstance();
					taskbarInstance.HrInit();
				}

				taskbarInstance.SetProgressState( form.Handle, state );
			}
		}

		public void SetValue( double progressValue, double progressMax )
		{
			// Negative input is rejected because both values are cast to UInt64 below.
			if ( progressMax < 0 || progressValue < 0 ) {
				throw new IndexOutOfRangeException();
			}

			if ( !VistaSecurity.Supported ) {
				return;
			}

			if ( taskbarInstance == null ) {
				taskbarInstance = (ITaskbarList3) new TaskbarInstance();
				taskbarInstance.HrInit();
			}

			// The casts truncate fractions; for example, 2.7 of 10 shows as 2 of 10.
			taskbarInstance.SetProgressValue( form.Handle, (UInt64) progressValue, (UInt64) progressMax );
		}

		#region Enums

		/// <summary>
		/// The values are the shell's progress flags, passed unchanged to SetProgressState.
		/// </summary>
		public enum States
		{
			/// <summary>
			/// Остановлен.
			/// </summary>
			NoProgress = 0,
			/// <summary>
			/// В процессе выполнения.
			/// </summary>
			Indeterminate = 0x1,
			/// <summary>
			/// Нормальное выполнение.
			/// </summary>
			Normal = 0x2,
			/// <summary>
			/// Ошибка.
			/// </summary>
			Error = 0x4,
			/// <summary>
			/// Приостановлен.
			/// </summary>
			Paused = 0x8
		}

		#endregion

		#region Nested type: ITaskbarList3

		/// <summary>
		/// Methods are declared in vtable order, including those inherited from ITaskbarList and
		/// ITaskbarList2, because COM calls go by slot position.
		/// </summary>
		[ComImport]
		[Guid( "ea1afb91-9e28-4b86-90e9-9e9f8a5eefaf" )]
		[InterfaceType( ComInterfaceType.InterfaceIsIUnknown )]
		private interface ITaskbarList3 
		{
			// ITaskbarList
			[PreserveSig]
			void HrInit();

			[PreserveSig]
			void AddTab( IntPtr hwnd );

			[PreserveSig]
			void DeleteTab( IntPtr hwnd );

			[PreserveSig]
			void ActivateTab( IntPtr hwnd );

			[PreserveSig]
			void SetActiveAlt( IntPtr hwnd );

			// ITaskbarList2
			[PreserveSig]
			void MarkFullscreenWindow( IntPtr hwnd, [MarshalAs( UnmanagedType.Bool )] bool fFullscreen );

			// ITaskbarList3
			[PreserveSig]
			void SetProgressValue( IntPtr hwnd, UInt64 ullCompleted, UInt64 ullTotal );

			[PreserveSig]
			void SetProgressState( IntPtr hwnd, States state );
		}

		#endregion
	}
}
