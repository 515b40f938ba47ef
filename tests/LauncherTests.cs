/*
 * Drives the settings launcher window by reflection: it opens the real form, reads its private
 * controls by field name and invokes its private event handlers directly with a chosen sender
 * instead of simulating input. The launcher reads and writes Data\settings.xml, NLog.config or
 * NLog.disabled and the Logs folder beside the test binaries, so Cleanup deletes all of them
 * before and after every test. ClosingMessageBoxes runs an action while a timer closes each modal
 * window it opens and counts them. The last test calls the settings helpers directly on missing,
 * broken and unwritable files.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Obbelix.Lite;
using PlatformTools;
using PlatformTools.Database;
using Xunit;

namespace Obbelix.Tests
{
    /// <summary>
    /// Лаунчер работает с файлами в своей папке (папка тестов), поэтому все его тесты в одном классе.
    /// </summary>
    public class LauncherTests : IDisposable
    {
        private static readonly string Base = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>
        /// Static field initializers run before this body, so Base and SettingsFile keep the value
        /// read before the slash is added; Path.Combine does not need it.
        /// </summary>
        static LauncherTests()
        {
            // Исполнитель тестов задаёт папку домена без завершающего разделителя, а лаунчер, как и
            // при обычном запуске exe, дописывает к ней имена файлов ("Data\\settings.xml").
            var setup = (AppDomainSetup)typeof(AppDomain).GetProperty("SetupInformationNoCopy", BindingFlags.NonPublic | BindingFlags.Instance)
                .GetValue(AppDomain.CurrentDomain);
            if (!setup.ApplicationBase.EndsWith("/")) setup.ApplicationBase += "/";
        }
        private static readonly string SettingsFile = Path.Combine(Base, "Data", "settings.xml");

        public LauncherTests()
        {
            // Cleanup runs on both sides of each test so a failing test leaves no files for the
            // next one.
            Cleanup();
        }

        public void Dispose()
        {
            Cleanup();
        }

        private static void Cleanup()
        {
            if (File.Exists(SettingsFile)) File.Delete(SettingsFile);
            // Recursive, because ClearLog_DeletesLogsFolder creates a nested folder with a file in
            // it.
            if (Directory.Exists(Path.Combine(Base, "Logs"))) Directory.Delete(Path.Combine(Base, "Logs"), true);
            // A logging file left behind would change the logging check box state in the next
            // test.
            foreach (var f in new[] { "NLog.config", "NLog.disabled" })
                if (File.Exists(Path.Combine(Base, f))) File.Delete(Path.Combine(Base, f));
        }

        private static LauncherForm Open()
        {
            var form = new LauncherForm();
            form.Show();
            // Show runs the form's load handling; DoEvents then processes queued messages so the
            // controls hold their initial state before a test reads them.
            Application.DoEvents();
            return form;
        }

        private static T Field<T>(Form form, string name)
        {
            // GetField returns null for an unknown name, so a renamed field fails here with
            // NullReferenceException.
            return (T)typeof(LauncherForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        private static void Call(Form form, string method, object sender)
        {
            // Handlers get EventArgs.Empty; calling them directly also ignores the control's
            // Enabled state.
            typeof(LauncherForm).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new[] { sender, EventArgs.Empty });
        }

        private static void Click(Form form, string button)
        {
            // All buttons share one handler that tells them apart by sender, so the button field
            // itself is passed.
            Call(form, "Buttons_Click", Field<object>(form, button));
        }

        /// <summary>
        /// Выполняет действие, закрывая модальные окна (MessageBox); возвращает их число.
        /// </summary>
        private static int ClosingMessageBoxes(Action action)
        {
            int count = 0;
            // A Windows Forms timer ticks on the UI thread, and the ticks still fire while a modal
            // window runs its own message loop, so they can close it.
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms)
                {
                    // Closing changes OpenForms, so the loop stops after one window; any further
                    // window is closed on a later tick.
                    if (f.Modal) { count++; f.Close(); break; }
                }
            };
            timer.Start();
            // finally stops the timer even when the action throws, so it cannot close windows of
            // the next test.
            try { action(); }
            finally { timer.Stop(); timer.Dispose(); }
            return count;
        }

        [Fact]
        public void Window_ShowsDefaultsAndLicenceChecksStayNotFound()
        {
            // NLog.disabled without NLog.config should show logging switched off but still
            // switchable.
            File.WriteAllText(Path.Combine(Base, "NLog.disabled"), "<nlog/>");
            using (var form = Open())
            {
                Assert.False(string.IsNullOrEmpty(Field<Label>(form, "productNameLabel").Text));
                Assert.True(Field<RadioButton>(form, "useLoacalRadio").Checked);
                Assert.False(Field<Button>(form, "selectExternal").Enabled);
                Assert.False(Field<CheckBox>(form, "enableLogging").Checked);
                Assert.True(Field<CheckBox>(form, "enableLogging").Enabled);
                // Cleanup removed Logs, so there is nothing to clear.
                Assert.False(Field<Button>(form, "clearLog").Enabled);
                Assert.False(Field<Button>(form, "uacIconButton").Visible);
                Assert.Equal("Файл лицензии: не нейден", Field<ToolStripStatusLabel>(form, "tsLicenseStatus").Text);
                Assert.Equal("Ключ HASP не найден!", Field<ToolStripStatusLabel>(form, "tsHaspStatus").Text);
                // A tick of the key check timer must keep the not-found status when no key is
                // present.
                Call(form, "checkHaspTimer_Tick", form);
                Assert.Equal("Ключ HASP не найден!", Field<ToolStripStatusLabel>(form, "tsHaspStatus").Text);
            }
        }

        [Fact]
        public void SelectPanel_OkTakesParametersCancelKeepsOld()
        {
            using (var form = Open())
            {
                var panel = Field<SelectDatabasePanel>(form, "externalDatabasePanel");
                var carrier = Field<Panel>(form, "externalDialogCarrier");
                // The external option is not selected here, but the direct call passes the
                // disabled button anyway.
                Click(form, "selectExternal");
                Assert.True(carrier.Visible);

                panel.Host = "localhost"; panel.Port = 5432; panel.Login = "webtep"; panel.Database = "TeplExchDB";
                Call(form, "externalDatabasePanel_RequestReady", panel);
                Assert.False(carrier.Visible);
                var text = Field<TextBox>(form, "externalBaseNotice").Text;
                // The notice has the form login@host:port/database and contains no password.
                Assert.Equal("webtep@localhost:5432/TeplExchDB", text);

                // Reopening shows the accepted values; Cancel must discard the host typed
                // afterwards and leave the notice unchanged.
                Click(form, "selectExternal");
                Assert.Equal("localhost", panel.Host);
                panel.Host = "other";
                Call(form, "externalDatabasePanel_RequestCanceled", panel);
                Assert.False(carrier.Visible);
                Assert.Equal(text, Field<TextBox>(form, "externalBaseNotice").Text);
            }
        }

        [Fact]
        public void Save_WritesSettingsThatTheNextStartShows()
        {
            // Starting with NLog.config lets the test see it replaced by NLog.disabled once
            // logging is turned off.
            File.WriteAllText(Path.Combine(Base, "NLog.config"), "<nlog/>");
            using (var form = Open())
            {
                Field<RadioButton>(form, "useExtarnalRadio").Checked = true;
                Click(form, "selectExternal");
                var panel = Field<SelectDatabasePanel>(form, "externalDatabasePanel");
                panel.Host = "127.0.0.1"; panel.Port = 5433; panel.Login = "u"; panel.Password = "p"; panel.Database = "db";
                Call(form, "externalDatabasePanel_RequestReady", panel);
                Field<CheckBox>(form, "executeScripts").Checked = true;
                Field<CheckBox>(form, "enableUAC").Checked = true;
                Field<CheckBox>(form, "enableLogging").Checked = false;
                // Saving with complete parameters must raise no modal window.
                Assert.Equal(0, ClosingMessageBoxes(() => Click(form, "saveButton")));
            }
            Assert.True(File.Exists(SettingsFile));
            Assert.True(File.Exists(Path.Combine(Base, "NLog.disabled")));
            Assert.False(File.Exists(Path.Combine(Base, "NLog.config")));

            // A second form reads the file written by the first.
            using (var form = Open())
            {
                Assert.True(Field<RadioButton>(form, "useExtarnalRadio").Checked);
                Assert.True(Field<CheckBox>(form, "executeScripts").Checked);
                Assert.True(Field<CheckBox>(form, "enableUAC").Checked);
                Assert.False(Field<CheckBox>(form, "enableLogging").Checked);
                Assert.Equal("u@127.0.0.1:5433/db", Field<TextBox>(form, "externalBaseNotice").Text);
            }

            LiteSharedTools.DatabaseState state;
            // The password is not in the notice, so it is checked through the settings reader. The
            // expected state holds exactly the external and auto-alter flags, so the UAC choice is
            // not part of it.
            var read = LiteSharedTools.GetExternalDatabaseParams(new XmlSettings(true, SettingsFile), out state);
            Assert.Equal("p", read.Password);
            Assert.Equal(LiteSharedTools.DatabaseState.ExternalEnabled | LiteSharedTools.DatabaseState.AutoAlterEnabled, state);
        }

        [Fact]
        public void Save_ExternalWithoutParametersShowsErrorAndWritesNothing()
        {
            using (var form = Open())
            {
                Field<RadioButton>(form, "useExtarnalRadio").Checked = true;
                // External chosen without parameters: exactly one modal window, the form stays
                // open, and no settings file is written.
                Assert.Equal(1, ClosingMessageBoxes(() => Click(form, "saveButton")));
                Assert.False(form.IsDisposed);
            }
            Assert.False(File.Exists(SettingsFile));
        }

        [Fact]
        public void ClearLog_DeletesLogsFolder()
        {
            Directory.CreateDirectory(Path.Combine(Base, "Logs", "old"));
            File.WriteAllText(Path.Combine(Base, "Logs", "old", "1.log"), "x");
            using (var form = Open())
            {
                // The button is enabled only because a Logs folder exists at startup.
                Assert.True(Field<Button>(form, "clearLog").Enabled);
                Click(form, "clearLog");
                Assert.False(Field<Button>(form, "clearLog").Enabled);
            }
            Assert.False(Directory.Exists(Path.Combine(Base, "Logs")));
        }

        [Fact]
        public void Settings_MissingOrBrokenFileIsEmptyAndUnwritablePathThrows()
        {
            // The "none" folder does not exist, so reads find nothing and Save cannot create the
            // file.
            var missing = new XmlSettings(true, Path.Combine(Base, "Data", "none", "settings.xml"));
            LiteSharedTools.DatabaseState state;
            Assert.Null(LiteSharedTools.GetExternalDatabaseParams(missing, out state));
            Assert.Equal((LiteSharedTools.DatabaseState)0, state);
            Assert.False(LiteSharedTools.GetShellElevate(missing));
            Assert.ThrowsAny<Exception>(() => missing.Save());

            Directory.CreateDirectory(Path.Combine(Base, "Data"));
            // With truncated XML, reading a key gives null instead of throwing.
            File.WriteAllText(SettingsFile, "<settings><item key=");
            Assert.Null(new XmlSettings(true, SettingsFile)["ShellElevate"]);

            var local = new XmlSettings(false, SettingsFile);
            // Setting parameters and then clearing them with state 0 and null must leave nothing
            // for Get to return.
            LiteSharedTools.SetExternalDatabaseParams(local, LiteSharedTools.DatabaseState.AutoAlterEnabled, new ConnectionParameters { Host = "h" });
            LiteSharedTools.SetExternalDatabaseParams(local, 0, null);
            Assert.Null(LiteSharedTools.GetExternalDatabaseParams(local, out state));
        }
    }
}
