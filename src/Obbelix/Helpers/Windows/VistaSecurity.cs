/*
 * Windows UAC helpers: a check for NT 6.0 or later, a shield icon on a button, a test of whether
 * the current identity is in the built-in Administrators role, and a relaunch of the executable
 * elevated through the shell's runas verb. IsAdmin turns the listed security exceptions into
 * false.
 */
using System;
using System.Security.Principal;
using System.Diagnostics;
using System.Windows.Forms;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Obbelix.Helpers.Windows
{
	public static class VistaSecurity
	{
		public static bool Supported
		{
			// Windows NT 6.0 and above covers the systems with UAC and taskbar progress.
			get { return Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version >= new Version( 6, 0 ); }
		}

		private const int BCM_SETSHIELD = 0x160C;

		[DllImport( "user32.dll" )]
		private static extern IntPtr SendMessage( IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam );

		/// <summary>
		/// Shows the UAC shield on a button with FlatStyle.System.
		/// </summary>
		public static void SetButtonIconUAC( Button button )
		{
			// A wParam of zero and an lParam of one turn the shield on; reading Handle creates the
			// button's window if it does not exist yet.
			SendMessage( button.Handle, BCM_SETSHIELD, IntPtr.Zero, new IntPtr( 1 ) );
		}

		public static bool IsAdmin()
		{
			try {
				var id = WindowsIdentity.GetCurrent();
				var p = new WindowsPrincipal( id );
				return p.IsInRole( WindowsBuiltInRole.Administrator );
			} catch ( UnauthorizedAccessException ) {
			} catch ( System.Security.SecurityException )
			{ }

			return false;
		}

		public static bool RestartElevated()
		{
			var startInfo = new ProcessStartInfo();
			startInfo.UseShellExecute = true;
			startInfo.WorkingDirectory = Environment.CurrentDirectory;
			startInfo.FileName = Application.ExecutablePath;
			startInfo.Verb = "runas";

			try {
				Process.Start( startInfo );
			} catch ( Win32Exception ) {
				// Win32Exception covers a failed start, such as the user declining the elevation
				// prompt; the current instance keeps running.
				return false;
			}

			// The elevated instance has been started, so this one exits.
			Application.Exit();
			return true;
		}
	}
}
