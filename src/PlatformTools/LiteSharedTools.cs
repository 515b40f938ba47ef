/*
 * Reads and writes the external-database and shell-elevation entries of an XmlSettings store under
 * fixed keys, formatting numbers with invariant culture. The state is stored as the integer value
 * of the DatabaseState flags, and each connection field has its own string key. The presence of
 * the host key alone decides whether saved parameters exist.
 */
using System;
using System.Globalization;
using PlatformTools.Database;

namespace PlatformTools
{
    /// <summary>
    /// Общие для лаунчера и основной программы ключи файла настроек Data\settings.xml.
    /// </summary>
    public static class LiteSharedTools
    {
        /// <summary>
        /// The values combine as flags: 3 means the external database is used and automatic alter
        /// is enabled.
        /// </summary>
        [Flags]
        public enum DatabaseState
        {
            ExternalEnabled = 1,
            AutoAlterEnabled = 2
        }

        private const string KEY_STATE = "ExternalDatabase.State";
        private const string KEY_HOST = "ExternalDatabase.Host";
        private const string KEY_PORT = "ExternalDatabase.Port";
        private const string KEY_LOGIN = "ExternalDatabase.Login";
        private const string KEY_PASSWORD = "ExternalDatabase.Password";
        private const string KEY_DATABASE = "ExternalDatabase.Database";
        private const string KEY_SHELL_ELEVATE = "ShellElevate";

        /// <returns>Сохраненные параметры внешней базы или null, если их нет</returns>
        public static ConnectionParameters GetExternalDatabaseParams(XmlSettings settings, out DatabaseState state)
        {
            int value;
            // A missing or non-numeric state gives 0, meaning no flag is set; any integer is cast
            // unchecked, so unknown bits pass through.
            state = int.TryParse(settings[KEY_STATE], NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? (DatabaseState)value : 0;

            // SetExternalDatabaseParams writes "" rather than null for a null Host, so saved
            // parameters are still found here.
            if (settings[KEY_HOST] == null) return null;

            int port;
            // A missing or invalid port leaves port at 0.
            int.TryParse(settings[KEY_PORT], NumberStyles.Integer, CultureInfo.InvariantCulture, out port);

            return new ConnectionParameters
            {
                Host = settings[KEY_HOST],
                Port = port,
                Login = settings[KEY_LOGIN],
                Password = settings[KEY_PASSWORD],
                Database = settings[KEY_DATABASE]
            };
        }

        public static void SetExternalDatabaseParams(XmlSettings settings, DatabaseState state, ConnectionParameters parameters)
        {
            settings[KEY_STATE] = ((int)state).ToString(CultureInfo.InvariantCulture);
            // With null parameters every connection key is removed, since XmlSettings deletes a
            // key on null, so a later Get returns null; the state is still written.
            settings[KEY_HOST] = parameters == null ? null : parameters.Host ?? "";
            settings[KEY_PORT] = parameters == null ? null : parameters.Port.ToString(CultureInfo.InvariantCulture);
            settings[KEY_LOGIN] = parameters == null ? null : parameters.Login;
            settings[KEY_PASSWORD] = parameters == null ? null : parameters.Password;
            settings[KEY_DATABASE] = parameters == null ? null : parameters.Database;
        }

        public static bool GetShellElevate(XmlSettings settings)
        {
            // Only the exact text "True" counts, which is what bool.ToString writes in
            // SetShellElevate; a missing key gives false.
            return settings[KEY_SHELL_ELEVATE] == bool.TrueString;
        }

        public static void SetShellElevate(XmlSettings settings, bool elevate)
        {
            settings[KEY_SHELL_ELEVATE] = elevate.ToString();
        }
    }
}
