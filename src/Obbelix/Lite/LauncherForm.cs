/*
 * Loads launch settings from an XML file in the application's Data folder into the form, lets the
 * user edit them and writes them back. The constructor reads the database mode flags, the
 * connection parameters and the elevation option. It also sets the logging checkbox from which of
 * two config file names exists beside the executable. Save is shared by the launch and save
 * buttons: it validates the choices, stores them in the settings, creates the folder, writes the
 * file and then renames the logging file. Picking connection parameters shows an overlay panel
 * whose ready and cancel events hide it again, and a timer repeats the device scan every 500 ms to
 * refresh the status bar.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Obbelix.Helpers.Windows;
using PlatformTools;
using PlatformTools.Database;

namespace Obbelix.Lite
{
    public partial class LauncherForm : Form
    {
        /// <summary>
        /// Index 0 is the file name while logging is off and index 1 while it is on; GetNLogFile
        /// picks by that flag, so switching logging means renaming one name to the other.
        /// </summary>
        private readonly string[] FILE_NLOG = { "NLog.disabled", "NLog.config" };

        private readonly XmlSettings settings;
        /// <summary>
        /// Stays null until stored parameters are read or the user confirms the panel; Save refuses
        /// external mode while it is null.
        /// </summary>
        private ConnectionParameters externalInfo;

        public LauncherForm()
        {
            InitializeComponent();

            object[] pAttr = Assembly.GetExecutingAssembly().GetCustomAttributes(
                typeof(AssemblyProductAttribute), false);

            if (pAttr.Length > 0)
            {
                productNameLabel.Text = ((AssemblyProductAttribute)pAttr[0]).Product;
            }

            settings = new XmlSettings(true, AppPath + "Data\\settings.xml");

            LiteSharedTools.DatabaseState exState;
            externalInfo = LiteSharedTools.GetExternalDatabaseParams(settings, out exState);
            // Checking the local radio unchecks the external one, which is checked in the
            // designer, and its CheckedChanged handler then disables the external-only controls.
            useLoacalRadio.Checked = (exState & LiteSharedTools.DatabaseState.ExternalEnabled) != LiteSharedTools.DatabaseState.ExternalEnabled;
            executeScripts.Checked = ((exState & LiteSharedTools.DatabaseState.AutoAlterEnabled) == LiteSharedTools.DatabaseState.AutoAlterEnabled);

            if (externalInfo != null)
            {
                externalBaseNotice.Text = externalInfo.ToString();
            }

            // The clear button is usable only while the Logs folder exists.
            clearLog.Enabled = Directory.Exists(GetNLogPath());

            enableLogging.Checked = File.Exists(GetNLogFile(true));
            // If neither logging file exists, the checkbox is disabled and Save skips the rename,
            // because it tests Enabled first.
            enableLogging.Enabled = enableLogging.Checked || File.Exists(GetNLogFile(false));

            if (VistaSecurity.Supported)
            {
                VistaSecurity.SetButtonIconUAC(uacIconButton);
            }
            else
            {
                uacIconButton.Visible = false;
            }

            enableUAC.Checked = LiteSharedTools.GetShellElevate(settings);

            if (File.Exists(AppPath + @"\SenWork.dll"))
            {
                tsLicenseStatus.Text = @"Файл лицензии: присутствует";
                tsLicenseStatus.ForeColor = Color.Green;
            }
            // Runs one scan now so the status bar is correct before the first timer tick.
            CheckHasp();
        }

        private string GetNLogFile(bool enabled)
        {
            // For example, enabled = true gives AppPath + "NLog.config".
            string path = AppPath + FILE_NLOG[enabled ? 1 : 0];
            return path;
        }

        private string GetNLogPath()
        {
            return AppPath + @"Logs\";
        }

        private void ShowError(string format, params object[] args)
        {
            MessageBox.Show(string.Format(format, args), Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        private string AppPath { get { return AppDomain.CurrentDomain.BaseDirectory; } }

        private void CheckHasp()
        {
            try
            {
                // Walks every HID device; the first one matching both ids shows its product string
                // and its version in hexadecimal.
                foreach (HidDevice dv in HidDevice.GetDevices())
                {
                    if ((dv.Pid == 3) && (dv.Vid == 0x0529))
                    {
                        tsHaspStatus.Text = string.Format("{0} v{1}", dv.ProductString, dv.Version.ToString("X"));
                        tsHaspStatus.ForeColor = Color.Green;
                        // Returning here skips the last line, which would reset the colour to
                        // crimson.
                        return;
                    }
                }

                tsHaspStatus.Text = @"Ключ HASP не найден!";
            }
            catch (Win32Exception)
            {
                // A Win32Exception from enumeration shows an error text; both this path and the
                // no-device path fall through to the crimson colour.
                tsHaspStatus.Text = @"Ошибка определения!";
            }
            tsHaspStatus.ForeColor = Color.Crimson;
        }

        private bool Save()
        {
            if (useExtarnalRadio.Checked && externalInfo == null)
            {
                ShowError("Параметры подключения к внешней базще данных не выбранны!");
                return false;
            }

            // The flags are built fresh from the controls, so an unchecked option clears a bit
            // that was stored earlier.
            LiteSharedTools.DatabaseState exState = 0;

            if (useExtarnalRadio.Checked) exState |= LiteSharedTools.DatabaseState.ExternalEnabled;
            if (executeScripts.Checked) exState |= LiteSharedTools.DatabaseState.AutoAlterEnabled;

            // These calls only change the in-memory settings; nothing reaches disk until
            // settings.Save below succeeds.
            LiteSharedTools.SetShellElevate(settings, enableUAC.Checked);
            LiteSharedTools.SetExternalDatabaseParams(settings, exState, externalInfo);

            string dir = AppPath + @"Data\"; ;
            try
            {
                if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);
            }
            catch
            {
                ShowError("Нет доступа к папке данных!\r\nПуть: {0}", dir);
                return false;
            }

            try
            {
                settings.Save();
            }
            catch
            {
                ShowError("Нет доступа к файлу настроек!\r\nПуть: {0}", settings.FileName);
                return false;
            }

            // Renames only when the checkbox is usable and its state differs from the files; for
            // example, checked while NLog.disabled exists moves NLog.disabled to NLog.config. A
            // failure only warns, and Save still returns true.
            if (enableLogging.Enabled && enableLogging.Checked != File.Exists(GetNLogFile(true)))
            {
                try
                {
                    File.Move(GetNLogFile(!enableLogging.Checked), GetNLogFile(enableLogging.Checked));
                }
                catch
                {
                    ShowError("Предупреждение! Не удалось изменить параметр логирования, нет доступа к файлу!\r\nПуть: {0}", GetNLogFile(enableLogging.Checked));
                }
            }

            return true;
        }

        private void Buttons_Click(object sender, EventArgs e)
        {
            if (sender == exitButton)
            {
                Close();
            }
            else if (sender == useExtarnalRadio)
            {
                externalBaseNotice.Enabled = useExtarnalRadio.Checked;
                selectExternal.Enabled = useExtarnalRadio.Checked;
                executeScripts.Enabled = useExtarnalRadio.Checked;
            }
            else if (sender == launchButton)
            {
                // If Save fails, the form stays open so the user can correct the input.
                if (!Save()) return;

                Process.Start(AppPath + "IASKUE_lite.exe");

                // Closes by reusing the exit branch once the process has been started.
                Buttons_Click(exitButton, e);
            }
            else if (sender == saveButton)
            {
                if (!Save()) return;

                Buttons_Click(exitButton, e);
            }
            else if (sender == selectExternal)
            {
                // Loads the current parameters into the panel before showing the overlay, which is
                // docked to fill the form's client area.
                externalDatabasePanel.SetConnectionParams(externalInfo);
                externalDatabasePanel.Reset();

                externalDialogCarrier.Visible = true;
            }
            else if (sender == clearLog)
            {
                try { Directory.Delete(GetNLogPath(), true); }
                catch
                {
                    ShowError("Нет доступа к папке логов!\r\nПуть: {0}", GetNLogPath());
                    return;
                }

                // After a successful delete the folder is gone, so the button is disabled,
                // matching the rule in the constructor.
                clearLog.Enabled = false;
            }
            else if (sender == uacIconButton)
            {
                enableUAC.Checked = !enableUAC.Checked;
            }
        }

        private void externalDatabasePanel_RequestCanceled(object sender, EventArgs e)
        {
            externalDialogCarrier.Visible = false;
        }

        private void externalDatabasePanel_RequestReady(object sender, EventArgs e)
        {
            // Reuses the cancel handler to hide the overlay before reading the confirmed
            // parameters.
            externalDatabasePanel_RequestCanceled(sender, e);

            externalInfo = externalDatabasePanel.GetConnectionParams(null);
            externalBaseNotice.Text = externalInfo.ToString();
        }

        private void checkHaspTimer_Tick(object sender, EventArgs e)
        {
            CheckHasp();
        }
    }
}
