/*
 * A WinForms panel with editors for host, port, login, password and database name, laid out in
 * fixed rows above OK and Cancel buttons. Callers fill it with SetConnectionParams, wait for
 * RequestReady or RequestCanceled, and read the values back with GetConnectionParams. The panel
 * neither validates nor stores anything itself. Its properties map directly to the editor
 * controls, so reading them always gives what is currently typed.
 */
using System;
using System.Windows.Forms;
using PlatformTools.Database;

namespace PlatformTools
{
    /// <summary>
    /// Панель ввода параметров подключения к внешнему серверу базы данных.
    /// </summary>
    public class SelectDatabasePanel : UserControl
    {
        private readonly TextBox hostBox = new TextBox();
        private readonly NumericUpDown portBox = new NumericUpDown();
        private readonly TextBox loginBox = new TextBox();
        private readonly TextBox passwordBox = new TextBox();
        private readonly TextBox databaseBox = new TextBox();
        private readonly Button okButton = new Button();
        private readonly Button cancelButton = new Button();

        /// <summary>
        /// Нажата кнопка "OK": параметры можно забрать через GetConnectionParams.
        /// </summary>
        public event EventHandler RequestReady;

        /// <summary>
        /// Нажата кнопка "Отмена".
        /// </summary>
        public event EventHandler RequestCanceled;

        public SelectDatabasePanel()
        {
            // The range 0–65535 covers every TCP port; assigning Port outside it makes
            // NumericUpDown throw ArgumentOutOfRangeException.
            portBox.Minimum = 0;
            portBox.Maximum = 65535;
            passwordBox.UseSystemPasswordChar = true;

            AddRow(0, "Сервер:", hostBox);
            AddRow(1, "Порт:", portBox);
            AddRow(2, "Пользователь:", loginBox);
            AddRow(3, "Пароль:", passwordBox);
            AddRow(4, "База данных:", databaseBox);

            okButton.Text = "OK";
            okButton.SetBounds(80, 150, 75, 23);
            // Each event is raised only when it has subscribers; the panel does not close or hide
            // itself.
            okButton.Click += (s, e) => { if (RequestReady != null) RequestReady(this, EventArgs.Empty); };
            cancelButton.Text = "Отмена";
            cancelButton.SetBounds(160, 150, 75, 23);
            cancelButton.Click += (s, e) => { if (RequestCanceled != null) RequestCanceled(this, EventArgs.Empty); };
            Controls.Add(okButton);
            Controls.Add(cancelButton);

            // Sized to fit its content: the editors and the Cancel button end at x = 235, and the
            // buttons end at y = 150 + 23 = 173.
            Size = new System.Drawing.Size(240, 180);
        }

        private void AddRow(int row, string caption, Control editor)
        {
            Label label = new Label();
            label.Text = caption;
            // Rows are 28 pixels apart, and labels sit 3 pixels below their editors; the row 4
            // editor spans y = 117 to 137, above the buttons at 150.
            label.SetBounds(5, 8 + row * 28, 85, 20);
            editor.SetBounds(95, 5 + row * 28, 140, 20);
            Controls.Add(label);
            Controls.Add(editor);
        }

        public bool CancelVisible
        {
            get { return cancelButton.Visible; }
            set { cancelButton.Visible = value; }
        }

        public string Host
        {
            get { return hostBox.Text; }
            set { hostBox.Text = value; }
        }

        public int Port
        {
            // The value is a decimal bounded to 0–65535, so the cast to int cannot overflow.
            get { return (int)portBox.Value; }
            set { portBox.Value = value; }
        }

        public string Login
        {
            get { return loginBox.Text; }
            set { loginBox.Text = value; }
        }

        public string Password
        {
            get { return passwordBox.Text; }
            set { passwordBox.Text = value; }
        }

        public string Database
        {
            get { return databaseBox.Text; }
            set { databaseBox.Text = value; }
        }

        /// <summary>
        /// Заполняет поля; null оставляет поля как есть.
        /// </summary>
        public void SetConnectionParams(ConnectionParameters parameters)
        {
            if (parameters == null) return;

            Host = parameters.Host;
            // Goes through the NumericUpDown range check, so a stored port that is negative or
            // above 65535 throws here.
            Port = parameters.Port;
            Login = parameters.Login;
            Password = parameters.Password;
            Database = parameters.Database;
        }

        /// <summary>
        /// Возвращает панель к началу ввода.
        /// </summary>
        public void Reset()
        {
            // Moves focus to the host box so typing starts there; the values already entered are
            // kept.
            hostBox.Select();
        }

        /// <param name="target">Объект для заполнения или null для нового</param>
        public ConnectionParameters GetConnectionParams(ConnectionParameters target)
        {
            // Filling the given object lets a caller update existing parameters in place.
            ConnectionParameters result = target ?? new ConnectionParameters();

            result.Host = Host;
            result.Port = Port;
            result.Login = Login;
            result.Password = Password;
            result.Database = Database;

            return result;
        }
    }
}
