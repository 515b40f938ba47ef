/*
 * Holds what is needed to reach a database server; LiteSharedTools stores these values and
 * SelectDatabasePanel edits them.
 */
namespace PlatformTools.Database
{
    /// <summary>
    /// Параметры подключения к серверу базы данных.
    /// </summary>
    public sealed class ConnectionParameters
    {
        public string Host { get; set; }
        public int Port { get; set; }
        public string Login { get; set; }
        public string Password { get; set; }
        public string Database { get; set; }

        public override string ToString()
        {
            // Omits the password, e.g. "admin@server:5432/base".
            return string.Format("{0}@{1}:{2}/{3}", Login, Host, Port, Database);
        }
    }
}
