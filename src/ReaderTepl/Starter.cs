/*
 * Starts and stops a polling process over a database, and keeps its settings in one static
 * Settings struct that every Starter instance shares. The constructor fills that struct with
 * defaults, then overlays values read from an XML file next to the assembly; the file is written
 * with the defaults when it is absent, and it is saved again on Stop. Callers supply connection
 * info through one of the SetStartConfig overloads, then call Connect, Start and LoadTasks in that
 * order. Connect creates the reader and claims a starter slot in the database, and Start builds
 * the Tasker over that reader and, in auto-start mode, launches the export schedulers. LoadTasks
 * loads the polling tasks and starts them only in auto-start mode.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using DeviceWork;
using Logging;
using BDConfigTepl;

namespace ReaderTepl
{
    /// <summary>
    /// Класс для запуска опроса БД ТЭПЛ
    /// </summary>
    public class Starter

    {
        public Starter()
        {
            // Defaults go in first, so every field has a value even when the file read later fails
            // or leaves fields out.
            setDefaultSettings();
            LoadSettings();
        }

        /// <summary>
        /// Guards only the file read, the file write and the reset to defaults of the static
        /// settings; other code reads the struct without this lock.
        /// </summary>
        static readonly object m_Locker = new object();

        /// <summary>
        /// Имя файла с настройками
        /// </summary>
        public static string settingsFileName = "app.config";
        /// <summary>
        /// Null means "not yet resolved": LoadSettings fills it with the executing assembly's
        /// directory, and SaveSettings builds its path from it, so it must be set before
        /// SaveSettings is called on its own.
        /// </summary>
        public static string settingsLocation = null;
        // Настройки

        /// <summary>
        /// Основная структура с настройками
        /// </summary>
        public struct Settings
        {
            /// <summary>
            /// Each attribute gives a caption and a default for a settings editor; at runtime the
            /// values actually used come from setDefaultSettings and from the zero checks in
            /// LoadSettings.
            /// </summary>
            [EditorName("Таймаут повторной отправки пакетов в мс", ((long)120000))]
            public long UDPChannelTimeOutRecieve;
            [EditorName("Интервал проверки количества заданий в мс", ((int)600000))]
            public int GetCountTaskInterval;
            [EditorName("Глубина истории событий", ((int)256))]
            public int HistoryDeep;
            /// <summary>
            /// A zero here is replaced with 600000 by LoadSettings, so this setting cannot be set
            /// to zero through the file.
            /// </summary>
            [EditorName("Период опроса архивов УСПД в мс", ((uint)600000))]
            public uint UspdArhivLackingPeriod;
            [EditorName("Путь для выгрузки 80020", "")]
            public string PathFor80020;
            [EditorName("Путь для выгрузки часового 80020", "")]
            public string PathFor80020_hour;
            [EditorName("Путь для выгрузки 80020***", "")]
            public string PathFor80020_star3;
            [EditorName("Время выгрузки в формате чч:мм", "")]
            public string TimeFor80020;
            [EditorName("Дата с которой производить выгрузку в формате дд.мм.гггг", "")]
            public string DateFrom80020;


            [EditorName("Путь к каталогу для выгрузки показаний в XML", "")]
            public string PathForXMLCurrent;
            [EditorName("Время выгрузки показаний в XML в формате дд.чч:мм", "")]
            public string TimeForXMLCurrent;
            [EditorName("Дата с которой производить выгрузку показаний в XML в формате дд.мм.гггг", "25")]
            public string DateFromXMLCurrent;

            /// <summary>
            /// Start calls UpdateTimeDiffTable only when this is positive, so 0 or a negative value
            /// skips it.
            /// </summary>
            [EditorName("За сколько дней хранить историю расхождения времени, 0 - не хранить", ((int)0))]
            public int TimeDiffDayPeriod;

            /// <summary>
            /// When true, Start prunes old files in the Recorder folder and installs a new recorder
            /// on Emulator.Events.
            /// </summary>
            [EditorName("Определяет необходимо ли сохранять дамп для эмуляции", ((bool)false))]
            public bool UseDumpDevices;


            /// <summary>
            /// Passed unchanged to ShedulerFor80020; a 0 read from the file becomes 4.
            /// </summary>
            [EditorName("Тип архива для выгрузки 80020, 1 - часовой, 4 - получасовой", ((int)4))]
            public int TypeArhiv80020;


            /// <summary>
            /// 0 makes Connect refuse to start if any starter session is already counted; a nonzero
            /// id is refused only when that slot already reports an IP.
            /// </summary>
            [EditorName("Запуск соединений с указанным id", ((int)0))]
            public int starter_id;

            [EditorName("Таймаут перестроения кэша IoT в часах", ((int)24))]
            public int IoTcacheTimeout;
            
            [EditorName("Загрузка кэша IoT", ((bool)true))]
            public bool IoTcacheEnabled;
            
            /// <summary>
            /// Copied to Logger.IsLogDebug at the end of LoadSettings, so a change takes effect
            /// only on the next load; EnabledLog below works the same way.
            /// </summary>
            [EditorName("Вывод Debug сообщений в лог ", ((bool)true))]
            public bool IsDebugLog;
            [EditorName("Включение лога", ((bool)true))]
            public bool EnabledLog;
            [EditorName("Хост активации лицензии", "203.0.113.10")]
            public string LICENSEHOST;
            [EditorName("Порт активации лицензии", ((int)10001))]
            public int LICENSEPORT;
            [EditorName("Название отчёта = названию шаблона", ((bool)false))]
            public bool AutoReportName;
            [EditorName("Период опроса журнала событий в сек.", ((int)300))]
            public int PeriodJournal;
        }
        /// <summary>
        /// Класс для установки значений по умолчнию в окне настроек
        /// </summary>
        [AttributeUsage(AttributeTargets.Struct | AttributeTargets.Field)]
        public class EditorNameAttribute : Attribute
        {
            /// <summary>
            /// Backing fields for the two read-only properties below; the attribute stores the
            /// values and does nothing else with them.
            /// </summary>
            private string fieldName;
            private object defaultValueObj;
            /// <summary>
            /// Конструктор
            /// </summary>
            /// <param name="name">Подпись параметра</param>
            /// <param name="defaultValue">Значение по умолчанию</param>
            public EditorNameAttribute(string name, object defaultValue)
            {
                this.Name = name;
                // A null default throws, so every use of the attribute must pass a value; an empty
                // string is accepted.
                if (defaultValue == null)
                    throw (new Exception("System.NULL.Property"));
                this.DefaultValue = defaultValue;
            }
            /// <summary>
            /// Подпись параметра
            /// </summary>
            public string Name
            {
                get { return fieldName; }
                private set { fieldName = value; }
            }
            /// <summary>
            /// Значение по умолчанию
            /// </summary>
            public object DefaultValue
            {
                get { return defaultValueObj; }
                private set { defaultValueObj = value; }
            }
        }
        /// <summary>
        /// Класс для записи и чтения настроек приложения
        /// </summary>
        protected class SettingsManager
        {

            /// <summary>
            /// The private constructor prevents instances; callers use only the static methods.
            /// </summary>
            private SettingsManager() { }

            /// <summary>
            /// Записать структуру в XML
            /// </summary>
            /// <param name="o">Сохраняемая структура</param>
            /// <param name="file">Путь к файлу</param>
            public static void CreateSettings(object o, string file)
            {
                // Serializes the runtime type of o, so a struct passed here is boxed and written
                // with all of its public fields.
                System.Xml.Serialization.XmlSerializer xmlSer = new System.Xml.Serialization.XmlSerializer(o.GetType());
                // StreamWriter on a path creates the file or overwrites it, so each save replaces
                // the whole file.
                System.IO.StreamWriter stWr = new System.IO.StreamWriter(file);
                xmlSer.Serialize(stWr, o);
                stWr.Close();
            }
            /// <summary>
            /// Считать структуру из XML
            /// </summary>
            /// <param name="o">Считываемая структура</param>
            /// <param name="file">Путь к файлу</param>
            public static void ReadSettings(ref Settings o, string file)
            {
                System.Xml.Serialization.XmlSerializer xmlSer = new System.Xml.Serialization.XmlSerializer(typeof(Settings));
                // OpenOrCreate makes an empty file when none exists, and deserializing an empty
                // file throws; LoadSettings calls this only after File.Exists and catches the
                // exception.
                System.IO.FileStream fSt = new System.IO.FileStream(file, System.IO.FileMode.OpenOrCreate);
                // The whole struct is replaced, and any field absent from the XML takes the type
                // default (0, false or null). This is why LoadSettings restores the nonzero
                // defaults afterwards.
                o = (Settings)xmlSer.Deserialize(fSt);
                fSt.Close();
            }
            /// <summary>
            /// Считать список из XML
            /// </summary>
            public static void ReadSettings(ref System.Collections.ArrayList o, string file)
            {
                // Same pattern as the Settings overload, but for an untyped ArrayList.
                System.Xml.Serialization.XmlSerializer xmlSer = new System.Xml.Serialization.XmlSerializer(typeof(System.Collections.ArrayList));
                System.IO.FileStream fSt = new System.IO.FileStream(file, System.IO.FileMode.OpenOrCreate);
                o = (System.Collections.ArrayList)xmlSer.Deserialize(fSt);
                fSt.Close();
            }
        }
        /// <summary>
        /// Запуск опроса
        /// </summary>
        /// <returns>Возвращает true в случае успешного запуска, иначе возварщает false</returns>
        public bool Start()
        {
            try
            {
                if (settings.UseDumpDevices)
                {
                    // The path is built with a backslash separator, so it assumes Windows-style
                    // paths.
                    string path = AppDomain.CurrentDomain.BaseDirectory + @"\Recorder\";
                    try
                    {
                        if (!System.IO.Directory.Exists(path)) System.IO.Directory.CreateDirectory(path);

                        foreach (string serr in System.IO.Directory.GetFiles(path))
                        {
                            System.IO.FileInfo fi = new System.IO.FileInfo(serr);
                            // Deletes recordings last written more than 15 days ago: a file
                            // written 16 days ago is removed, and one written 14 days ago stays. A
                            // failed delete is ignored per file, so one locked file does not stop
                            // the pruning.
                            if (fi.LastWriteTime < System.DateTime.Now.Subtract(new TimeSpan(15, 0, 0, 0)))
                            {
                                try
                                {
                                    System.IO.File.Delete(serr);
                                }
                                catch { }
                            }
                        }
                        // The file name joins the folder, a timestamp down to ten-millionths of a
                        // second, and the process id, so separate runs and processes write
                        // different files. The predicate returns true for every config except
                        // those with HeliosId 6 or 500.
                        Emulator.Events = new DeviceWork.Emulator.Recorder(String.Format("{0}rec_{1}_{2}.cfg", path, DateTime.Now.ToString("dd_HH.mm.ss.fffffff"), Process.GetCurrentProcess().Id),
                            new DeviceWork.Emulator.Recorder.IgnoreDevice((DeviceWork.Serial.Config cfg) => { return cfg.HeliosId != 6 && cfg.HeliosId != 500; }));
                    }
                    catch (Exception e)
                    {
                        // Any failure in setting up the dump is only logged as a warning, and the
                        // start continues without it.
                        Logger.Warn(e, "Ошибка при загрузке архива дампа");
                    }
                }


                Thread.Sleep(100);
                // попытка создать таблицу с разностями времени
                if (settings.TimeDiffDayPeriod > 0) DirectRead.UpdateTimeDiffTable(settings.TimeDiffDayPeriod);
                // DirectRead is the reader that Connect creates, so Connect must run before Start;
                // LoadTasks and Stop depend on the _task assigned here.
                _task = new Tasker(DirectRead);

                // A StartInfo (from either SetStartConfig overload) takes the full path below. A
                // BDNode only starts the reader, with no device check and no schedulers.
                if (startInfo is StartInfo)
                {
                    NodeConfig ChildNode = DirectRead.LoadStruct();
                    // An empty device tree stops the start before the reader is started, and Start
                    // returns false.
                    if (ChildNode.ChildNod.Length == 0)
                    {
                        Logger.AddMessage("Нет ни одного устройства");
                        return false;
                    }
                    
                    if (DirectRead.Start())
                    {
                        // When AutoStart is false, the reader is started and Start still returns
                        // true, but no export schedulers are launched.
                        if ((startInfo as StartInfo).AutoStart)
                        {
                            // Запуск выгрузки файлов 80020
                            ShedulerFor80020 SchedulerFor80020 = new ShedulerFor80020(settings.TimeFor80020, settings.PathFor80020,
                                settings.PathFor80020_hour, settings.PathFor80020_star3, settings.DateFrom80020, DirectRead.DbNode, settings.TypeArhiv80020);
                            // A scheduler that fails to start is only logged; the other schedulers
                            // still start, and Start returns true.
                            if (!SchedulerFor80020.Start())
                                Logger.AddMessage("Не удалось запустить выгрузку файлов 80020");
                            // Запуск выгрузки XML файлов
                            AutoReportScheduler XMLSheduler = new AutoReportScheduler(DirectRead.DbNode);
                            if (!XMLSheduler.StartScheduler())
                                Logger.AddMessage("Не удалось запустить выгрузку XML файлов текущих значений");
                            //Запуск выгрузки XML файлов
                            SensorReportJob XMLSheduler_Archives = new SensorReportJob(DirectRead.DbNode);
                            if (!XMLSheduler_Archives.StartDaemon())
                                Logger.AddMessage("Не удалось запустить выгрузку XML файлов архивных значений");

                            return true;
                        }
                        else
                        {
                            Logger.AddMessage("Режим опроса не активный.");
                            return true;
                        }
                    }
                    else
                    {
                        Logger.AddMessage("При запуске опроса возникли ошибки.");
                        return false;
                    }
                }
                else
                {
                    // For a BDNode or any other startInfo, the result is whatever the reader's own
                    // Start returns.
                    return DirectRead.Start();
                }
            }
            catch (Exception e)
            {
                // Any exception, including one from the device load or the schedulers, is logged
                // and turned into false.
                Logger.AddMessage(e);
                return false;
            }
        }
        /// <summary>
        /// Запускает автозапуск всех заданий на опрос
        /// </summary>
        public void LoadTasks()
        {
            // Relies on Start having assigned _task.
            if (!_task.LoadAllTask())
            {
                Logger.AddMessage("При загрузке заданий возникли ошибки.");
            }
            else
            {
                Logger.AddMessage("Задания загружены");
                // Tasks are always loaded, but they are started only when startInfo is a StartInfo
                // with AutoStart true; a BDNode configuration never starts them.
                if (!(startInfo is StartInfo) || !(startInfo as StartInfo).AutoStart)
                {
                    Logger.AddMessage("Режим опроса не активный, задания не запущены.");
                }
                else if (_task.StartAllTasks())
                {
                    Logger.AddMessage("Задания запущены");
                }
                else
                {
                    Logger.AddMessage("Задания нестартанули");
                }

            }
        }

        /// <summary>
        /// Соединяется с БД и запускает обработку в выбранном классе
        /// </summary>
        /// <returns>true - если соединение удачное, инече false</returns>
        public bool Connect()
        {
            // Each call creates a new reader that replaces any previous one, and DirectRead then
            // returns it even if the connection fails.
            _reader = new DirectReador();
            if (_reader.Connect(startInfo))
            {
                _reader.Connection.clear_starter_id();
                if (settings.starter_id == 0) // требуемый поток не указан
                {
                    // With no slot given, any counted starter session blocks this start; the
                    // connection is left open on this path.
                    if (_reader.Connection.count_sesion_starter() > 0)
                    {
                        Logger.AddMessage("На объекте уже запущена выгрузка.");

                        return false;
                    }
                }
                else
                {
                    string ip = _reader.Connection.get_starter_ip(settings.starter_id); // проверка занятости
                    // A nonempty IP means the slot is taken, so the connection is closed and
                    // Connect returns false.
                    if (ip != String.Empty) // занято
                    {
                        Logger.AddMessage("Поток  " + settings.starter_id.ToString() + "  занят. IP : " + ip);
                        _reader.Connection.Close();
                        return false;
                    }
                }
                // запись в таблицу
                _reader.Connection.starter_id = settings.starter_id;
                _reader.Connection.set_pid_starter_id(_reader.Connection.starter_id);

                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Прекращает работу класса
        /// </summary>
        public void Stop()
        {
            // Saving runs outside the try, so an exception from the save propagates and the tasks
            // are not cancelled.
            SaveSettings();
            try
            {
                // Tasks are cancelled before the reader is closed, so no task is left running
                // against a closed reader.
                _task.CancelAllTask();

                DirectRead.Close();
            }
            catch (Exception e) { Logger.AddMessage(e); }
        }

        /// <summary>
        /// Ссылка на кодласс опроса ТЭПЛ
        /// </summary>
        public DirectReador DirectRead
        {
            get { return _reader; }
        }
        /// <summary>
        /// Ссылка на кодласс для работы с заданиями
        /// </summary>
        public Tasker task
        {
            get { return _task; }
        }
        /// <summary>
        /// Устанавливает инофрмацию для соединения
        /// </summary>
        /// <param name="_startInfo">Струкрутра инофрмацции</param>
        /// <returns>true - если модификация удачна, inave false</returns>
        public bool SetStartConfig(object _startInfo)
        {
            // Only a StartInfo or a BDNode is accepted; anything else, or null, returns false and
            // keeps the previous startInfo.
            if (_startInfo == null || !(_startInfo is StartInfo || _startInfo is BDConfigTepl.BDNode)) return false;
            startInfo = _startInfo;

            return true;
        }

        /// <summary>
        /// Устанавливает инофрмацию для соединения
        /// </summary>
        /// <param name="param">Параметры соединения</param>
        /// <returns>true - если модификация удачна, inave false</returns>
        public bool SetStartConfig(System.Collections.Specialized.StringDictionary param)
        {
            // Each parameter missing from the dictionary falls back to a built-in value; the keys
            // are looked up with their leading dash.
            StartInfo si = new StartInfo();

            if (param.ContainsKey("-DBName"))
            {
                si.bdInfo.ConnectBase.BDName = param["-DBName"];
            }
            else
            {
                si.bdInfo.ConnectBase.BDName = "TeplExchDB";
            }
            if (param.ContainsKey("-DBHost"))
            {
                si.bdInfo.ConnectBase.Host = param["-DBHost"];
            }
            else
            {
                si.bdInfo.ConnectBase.Host = "localhost";
            }
            if (param.ContainsKey("-DBPort"))
            {
                // int.Parse throws on a non-numeric port, and this method does not catch it.
                si.bdInfo.ConnectBase.Port = int.Parse(param["-DBPort"]);
            }
            else
            {
                si.bdInfo.ConnectBase.Port = 5432;
            }
            if (param.ContainsKey("-DBLoginAdm"))
            {
                si.bdInfo.ConnectBase.LoginAdmin = param["-DBLoginAdm"];
            }
            else
            {
                si.bdInfo.ConnectBase.LoginAdmin = "webtep";
            }
            if (param.ContainsKey("-DBPasswordAdm"))
            {
                si.bdInfo.ConnectBase.PasswordAdm = param["-DBPasswordAdm"];
            }
            else
            {
                si.bdInfo.ConnectBase.PasswordAdm = "123";
            }
            if (param.ContainsKey("-AutoStart"))
            {
                bool b;
                // A failed TryParse leaves b false, so an unparsable value such as "yes" turns
                // auto-start off, while an absent key turns it on.
                bool.TryParse(param["-AutoStart"], out b);
                si.AutoStart = b;
            }
            else
            {
                si.AutoStart = true;
            }
            // Replaces any earlier startInfo; this overload returns true whenever it does not
            // throw.
            startInfo = si;

            return true;
        }
        /// <summary>
        /// Устанавливет значения по умолчанию
        /// </summary>
        public static void setDefaultSettings()
        {
            // Writes to the static struct, so calling this from any instance resets the settings
            // for all of them; the constructor and the fallbacks in LoadSettings call it.
            settings.UDPChannelTimeOutRecieve = 120000;
            settings.GetCountTaskInterval = 600000;
            settings.HistoryDeep = 256;
            settings.UspdArhivLackingPeriod = 600000;
            settings.PathFor80020 = String.Empty;
            settings.PathFor80020_hour = String.Empty;
            settings.PathFor80020_star3 = String.Empty;
            settings.TimeFor80020 = String.Empty;
            settings.DateFrom80020 = String.Empty;
            settings.PathForXMLCurrent = String.Empty;
            settings.TimeForXMLCurrent = String.Empty;
            settings.DateFromXMLCurrent = "1.01.2018";

            settings.TimeDiffDayPeriod = 0;
            settings.UseDumpDevices = false;
            settings.TypeArhiv80020 = 4;

            settings.starter_id = 0;
            settings.IoTcacheTimeout = 24;
            settings.IoTcacheEnabled = true;
            settings.IsDebugLog = true;
            settings.EnabledLog = true;
            settings.LICENSEHOST = "203.0.113.10";
            settings.LICENSEPORT = 10001;
            settings.AutoReportName = false;
            settings.PeriodJournal = 300;

        }
        /// <summary>
        /// Загружает настойки из файла
        /// </summary>
        public static void LoadSettings()
        {
            // The location is resolved once and then reused by later loads and saves.
            if (settingsLocation == null) settingsLocation = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            if (System.IO.File.Exists(settingsLocation + @"\" + settingsFileName))
            {
                try
                {
                    lock (m_Locker)
                    {
                        SettingsManager.ReadSettings(ref settings, settingsLocation + @"\" + settingsFileName);
                    }

                    // The XML read leaves fields that are missing or 0 at zero; these six get
                    // their defaults back. For example, a file without HistoryDeep yields 256.
                    // Strings and booleans are not restored this way.
                    if (settings.UDPChannelTimeOutRecieve == 0) settings.UDPChannelTimeOutRecieve = 120000;
                    if (settings.GetCountTaskInterval == 0) settings.GetCountTaskInterval = 600000;
                    if (settings.HistoryDeep == 0) settings.HistoryDeep = 256;
                    if (settings.UspdArhivLackingPeriod == 0) settings.UspdArhivLackingPeriod = 600000;
                    if (settings.TypeArhiv80020 == 0) settings.TypeArhiv80020 = 4;
                    if (settings.IoTcacheTimeout == 0) settings.IoTcacheTimeout = 24;
                    
                }
                catch
                {
                    // Any read or parse error replaces every field with defaults but does not
                    // rewrite the file, so the same file is read again on the next load.
                    lock (m_Locker) { setDefaultSettings(); }
                }
            }
            else
            {
                lock (m_Locker) { setDefaultSettings(); }
                // On first run the defaults are written out, which creates the settings file.
                SaveSettings();
            }

            string debugInfo = string.Empty;
            // Collects every field as "name = value", one per line, for the log; the ?. makes a
            // null string print as empty instead of throwing.
            System.Reflection.FieldInfo[] fie = typeof(Settings).GetFields(System.Reflection.BindingFlags.NonPublic |
                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);
            for (int i = 0; i < fie.Length; i++)
                debugInfo += fie[i].Name + " = " + fie[i].GetValue(settings)?.ToString() + Environment.NewLine;
            // The log switches are applied before the Info call, so that call already honours
            // EnabledLog from the loaded file.
            Logging.Logger.IsLogDebug = settings.IsDebugLog;
            Logging.Logger.EnabledLog = settings.EnabledLog;
            Logger.Info("Загружены настройки:" + Environment.NewLine  + debugInfo);
            
        }
        /// <summary>
        /// Сохранение текущих настроек в файл
        /// </summary>
        public static void SaveSettings()
        {
            lock (m_Locker)
            {
                // Writes the entire current struct, overwriting the file.
                SettingsManager.CreateSettings(settings, settingsLocation + @"\" + settingsFileName);
            }
        }

        private DirectReador _reader;
        private Tasker _task;
        /// <summary>
        /// Holds a StartInfo, a BDNode, or null; it is public, so it can also be set without the
        /// checks in SetStartConfig.
        /// </summary>
        public object startInfo;
        /// <summary>
        /// Static and shared by every Starter, so constructing a new instance resets and reloads
        /// the settings that all other instances see.
        /// </summary>
        public static Settings settings; // структура настроек
    }
}
