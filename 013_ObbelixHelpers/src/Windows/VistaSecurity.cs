using System;
using System.Security.Principal;
using System.Diagnostics;
using System.Windows.Forms;
using System.ComponentModel;

namespace Obbelix.Helpers.Windows
{
	internal static class VistaSecurity
	{
		public static bool Supported
		{
			// Version 6.0 and above covers the systems with UAC and taskbar progress.
			get { return Environment.OSVersion.Version >= new Version( 6, 0 ); }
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

			// If the identity cannot be read, the user is treated as not an administrator.
			return false;
		}

		public static bool RestartElevated()
		{
			var startInfo = new ProcessStartInfo();
			startInfo.UseShellExecute = true;
			startInfo.WorkingDirectory = Environment.CurrentDirectory;
			startInfo.FileName = Application.ExecutablePath;
			// "runas" with UseShellExecute shows the UAC prompt. If the user declines,
			// Win32Exception is thrown, false is returned and this instance keeps running.
			startInfo.Verb = "runas";

			try {
				Process.Start( startInfo );
			} catch ( Win32Exception ) {
				return false;
			}

			// Exits only after the elevated copy has been launched.
			Application.Exit();
			return true;
		}
	}
}
