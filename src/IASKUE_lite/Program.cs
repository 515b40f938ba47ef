using System;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using Logging;
using Mono.Unix;
using Mono.Unix.Native;
using Npgsql;
using Obbelix.Helpers.Windows;
using PlatformTools;
using ReaderDataProvider;
using ReaderTepl;

namespace IASKUE_lite
{
    /// <summary>
    /// Основная программа: опрос базы, настроенной лаунчером (Data\settings.xml)
    /// </summary>
    static class Program
    {
        /// <summary>
        /// Ключи запуска Starter.SetStartConfig в виде ключ=значение
        /// </summary>
        private static readonly string[] StartKeys = { "-DBName", "-DBHost", "-DBPort", "-DBLoginAdm", "-DBPasswordAdm", "-AutoStart" };

        private sealed class StartArgs : BelriniaStartArgs
        {
            public StartArgs(string[] args) : base(args) { }

            public string Get(string key) { return this[key]; }
        }

        static int Main(string[] args)
        {
            // Закрытие терминала (SIGHUP) ловится с самого начала: и в ходе запуска оно опрос не останавливает
            var hangup = new UnixSignal(Signum.SIGHUP);
            string appPath = AppDomain.CurrentDomain.BaseDirectory;
            var settings = new XmlSettings(true, appPath + "Data\\settings.xml");
            if (LiteSharedTools.GetShellElevate(settings) && VistaSecurity.Supported && !VistaSecurity.IsAdmin() && VistaSecurity.RestartElevated())
                return 0;

            // Внешняя база из настроек лаунчера, иначе встроенные значения Starter; ключи запуска - поверх
            var keys = new StringDictionary();
            var external = LiteSharedTools.GetExternalDatabaseParams(settings, out var state);
            if ((state & LiteSharedTools.DatabaseState.ExternalEnabled) != 0 && external != null)
            {
                keys["-DBHost"] = external.Host;
                keys["-DBPort"] = external.Port.ToString(CultureInfo.InvariantCulture);
                keys["-DBLoginAdm"] = external.Login;
                keys["-DBPasswordAdm"] = external.Password;
                keys["-DBName"] = external.Database;
            }
            var startArgs = new StartArgs(args);
            foreach (var key in StartKeys)
                if (startArgs.Get(key) != null)
                    keys[key] = startArgs.Get(key);

            var starter = new Starter();
            starter.SetStartConfig(keys);
            if ((state & LiteSharedTools.DatabaseState.AutoAlterEnabled) != 0)
                AlterStructure((StartInfo)starter.startInfo, appPath + "Data\\tepl.sql", appPath + "Data\\reports.sql", appPath + "Data\\configrep.sql");

            if (!starter.Connect())
            {
                Logger.AddMessage("Нет подключения к базе опроса, опрос не запущен.");
                Console.Error.WriteLine("Нет подключения к базе опроса, опрос не запущен.");
                return 1;
            }
            if (!starter.Start())
            {
                Console.Error.WriteLine("Опрос не запущен.");
                starter.Stop();
                return 2;
            }
            starter.LoadTasks();

            var remoting = starter.DirectRead.DbNode.Starter;
            if (remoting != null && remoting.remotingPort > 0)
            {
                try
                {
                    DataProviderServer.StartServer(starter.DirectRead, remoting.remotingHost, remoting.remotingPort);
                }
                catch (Exception e)
                {
                    // Например, порт занят: опрос продолжается без сервера Remoting
                    Logger.Error(e, "Сервер Remoting не запущен");
                }
            }
            // Терминал может быть уже закрыт (запись дает IOException): сообщение пропускается, опрос продолжается
            void Print(string text) { try { Console.WriteLine(text); } catch (IOException) { } }
            Print("Опрос запущен. Остановка - Ctrl+C или сигнал SIGTERM (kill).");

            // Работа до SIGINT (Ctrl+C) или SIGTERM. Сигналы ловятся без консоли: запущенная лаунчером программа
            // не зависит от ввода и терминала, закрытие терминала (SIGHUP) опрос не останавливает
            var signals = new[] { new UnixSignal(Signum.SIGINT), new UnixSignal(Signum.SIGTERM), hangup };
            while (UnixSignal.WaitAny(signals) == 2) { }

            DataProviderServer.StopServer();
            starter.Stop();
            Print("Опрос остановлен.");
            return 0;
        }

        /// <summary>
        /// Обновление структуры: схема "Tepl" создается из поставляемых скриптов (опрос, отчеты, шаблоны), если ее в базе нет
        /// </summary>
        private static void AlterStructure(StartInfo startInfo, params string[] scripts)
        {
            var cb = startInfo.bdInfo.ConnectBase;
            try
            {
                using (var connection = new NpgsqlConnection(new NpgsqlConnectionStringBuilder
                {
                    Host = cb.Host, Port = cb.Port, Username = cb.LoginAdmin, Password = cb.PasswordAdm, Database = cb.BDName
                }.ConnectionString))
                {
                    connection.Open();
                    if (new NpgsqlCommand("SELECT to_regnamespace('\"Tepl\"') IS NULL", connection).ExecuteScalar() is true)
                    {
                        foreach (var script in scripts)
                            new NpgsqlCommand(File.ReadAllText(script), connection).ExecuteNonQuery();
                        Logger.AddMessage("Структура базы создана из " + string.Join(", ", scripts));
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error(e, "Не удалось обновить структуру базы");
            }
        }
    }
}
