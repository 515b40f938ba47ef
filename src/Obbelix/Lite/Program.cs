using System;
using System.Windows.Forms;
using PlatformTools;

namespace Obbelix.Lite
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // Runs once, before any form; constructing it again throws.
            new BelriniaApplication(BelriniaApplication.NATIVES_DISABLED);
            Application.Run(new LauncherForm());
        }
    }
}
