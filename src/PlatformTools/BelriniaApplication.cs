/*
 * Sets the current thread and the Windows Forms application to the ru-RU culture, registers one
 * process-wide instance, and turns on visual styles on Windows NT 5.1 and later. The instance has
 * to be created before any form, as Program does before Application.Run, because
 * SetCompatibleTextRenderingDefault fails once a window exists.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;

namespace PlatformTools
{
    /// <summary>
    /// Класс одиночка для библиотеки/дллки Windows.Forms
    /// </summary>
    public sealed class BelriniaApplication
    {
        public const string NATIVES_DEFAULT = "";
        public const string NATIVES_DISABLED = null;
        static BelriniaApplication instance;

        /// <param name="nativesRelativePath">Путь к директории неуправляемго(Win32) кода</param>
        public BelriniaApplication(string nativesRelativePath)
        {
            string CULTURE_CODE = "ru-RU";

            Thread.CurrentThread.CurrentCulture = new CultureInfo(CULTURE_CODE);
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(CULTURE_CODE);
            Application.CurrentCulture = new CultureInfo(CULTURE_CODE);

            // The culture is set before this check, so a second construction still changes the
            // culture before it throws.
            if (instance != null)
            {
                throw new InvalidOperationException("Application already initialized!");
            }

            instance = this;
            Application.SetCompatibleTextRenderingDefault(false);

            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                // For example, version 5.0 fails, 5.1 passes on the minor number and 6.x passes on
                // Major > 5.
                if (Environment.OSVersion.Version.Major > 5
                    || Environment.OSVersion.Version.Major == 5 && Environment.OSVersion.Version.Minor >= 1)
                {
                    Application.EnableVisualStyles();
                }
            }
        }
    }
}
