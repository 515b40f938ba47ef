/*
 * Exports electricity archives to XML once a day on a background thread. The constructor checks
 * the target folders, the database node, the daily export time and a fallback start date, and
 * clears isWork on any fatal problem so that Start refuses to run. WorkSheduler checks every
 * minute whether the export time of day has passed while isFirstExport is set. If so, it asks the
 * database for the last exported date and writes files for each missing day up to yesterday. Each
 * day produces up to three documents in three folders, and each saved document records the date
 * back in the database.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using BDConfigTepl;
using Logging;
using TeplXmlExport;

namespace ReaderTepl
{
    /// <summary>
    /// Планировщик для экспорта почасовых архивов ТЭП-200 в формете XML
    /// </summary>
    public partial class ShedulerFor80020
    {
        /// <summary>
        /// время экспорта
        /// </summary>
        private readonly TimeSpan timeExport;
        /// <summary>
        /// дата актуальности экспорта
        /// </summary>
        private readonly DateTime dateExport;
        /// <summary>
        /// Каталог с XML-файлами, в который нужно генерить
        /// </summary>
        private readonly string ExportPath;
        /// <summary>
        /// Каталог с XML-файлами, в который нужно генерить (почасовые)
        /// </summary>
        private readonly string exportPathForHours;
        /// <summary>
        /// Каталог с XML-файлами, в который нужно генерить (для моделей Пульсар 3)
        /// </summary>
        private readonly string exportPath30020;
        /// <summary>
        /// подключение к БД
        /// </summary>
        private readonly BDNode BDNode;
        /// <summary>
        /// парсинг архива 0-Часовые, 1-Суточные, 2-Оперативные, 3-Реагирования
        /// </summary>
        private int typeArhiv;
        /// <summary>
        /// Поток, в котором будет работать Sheduler
        /// </summary>
        private Thread twork;
        /// <summary>
        /// Поектор эекспорта XML-документов
        /// </summary>
        private ElectroExporter exporter;

        /// <summary>
        /// XML-документ для записи данных экспорта
        /// </summary>
        private ElectroExporter.ElectroExportDocument hourXml;

        /// <summary>
        /// Arms the next run: set by the constructor when today's export time is still ahead and by
        /// the day-change checks in WorkSheduler, and cleared when a run starts.
        /// </summary>
        private bool isFirstExport;

        /// <summary>
        /// Cleared by a failed constructor check or a failed database setup; the worker loop runs
        /// only while it is true.
        /// </summary>
        private bool isWork = true;
        /// <summary>
        /// Start of the latest run; WorkSheduler compares its Day with the current day to re-arm
        /// isFirstExport.
        /// </summary>
        private DateTime lastExport = DateTime.Now;

        /// <summary>
        /// Конструктор, основной
        /// </summary>
        /// <param name="time">время генерации (когда и к какому времени актуально)</param>
        /// <param name="folder">каталог с XML-файлами часовых счетчиков</param>
        /// <param name="folder_hour">каталог с XML-файлами курсовых счетчиков</param>
        /// <param name="folder_star3">каталог с XML-файлами курсовых счетчиков</param>
        /// <param name="date">дата начала генерации данных</param>
        /// <param name="bdnode">подключение к БД</param>
        /// <param name="typeArhiv">0-Часовые, 0-Суточные, 0-Оперативные, 0-Реагирования</param>
        public ShedulerFor80020(string time,
            string folder,
            string folder_hour,
            string folder_star3,
            string date,
            BDNode bdnode,
            int typeArhiv)
        {
            // Passed unchanged to the first export in ExportXMLHour.
            this.typeArhiv = typeArhiv;
            ExportPath = folder;
            // Each folder gets a trailing backslash so that file names can be appended directly;
            // an empty folder only logs a warning here.
            if (string.IsNullOrEmpty(ExportPath))
            {
                Logger.Warn("Не определен путь к каталогу XML для экспорта почасовых архивов");
            }
            else if (!ExportPath.EndsWith("\\"))
            {
                ExportPath += "\\";
            }

            exportPathForHours = folder_hour;
            if (string.IsNullOrEmpty(exportPathForHours))
            {
                Logger.Warn("Не определен путь к каталогу XML для экспорта курсовых архивов");
            }
            else if (!exportPathForHours.EndsWith("\\"))
            {
                exportPathForHours += "\\";
            }

            // Equal folders, including both null or both empty, disable the scheduler, because the
            // first two documents of a day would be written to the same directory.
            if (ExportPath == exportPathForHours)
            {
                isWork = false;
                Logger.Error("Найдены одинаковые пути для построения приказов! Экспорт запрещён.");
                return;
            }

            exportPath30020 = folder_star3;
            if (string.IsNullOrEmpty(exportPath30020))
            {
                Logger.Warn("Не определен путь к каталогу XML для экспорта курсовых архивов для Пульсар 3");
            }
            else if (!exportPath30020.EndsWith("\\"))
            {
                exportPath30020 += "\\";
            }

            BDNode = bdnode;
            // Without a database node there is nothing to read from or to record into.
            if (BDNode == null)
            {
                isWork = false;
                Logger.AddMessage("Не определено подключение к БД для работы Sheduler-а XML-экспорта");
                return;
            }

            DateTime d1;
            // Only the time of day of the parsed value is kept. Example: "03:00" gives 03:00:00. A
            // start at 01:00 sets isFirstExport, so today's run happens after 03:00; a start at
            // 10:00 leaves the flag clear until the day changes.
            if (DateTime.TryParse(time, out d1) == true)
            {
                timeExport = d1 - new DateTime(d1.Year, d1.Month, d1.Day, 0, 0, 0, 0);
                DateTime d2 = DateTime.Now;
                TimeSpan timeNow = d2 - new DateTime(d2.Year, d2.Month, d2.Day, 0, 0, 0, 0);
                if (timeExport > timeNow)
                {
                    isFirstExport = true;
                }
            }
            else
            {
                isWork = false;
                Logger.AddMessage("Не верно определено время из A41_EXPORT - " + time);
                return;
            }

            // The fallback start date is parsed with a day.month.year pattern. It is used only
            // when the database reports a last export date later than today.
            if (DateTime.TryParse(date, new System.Globalization.DateTimeFormatInfo() { DateSeparator = ".", ShortDatePattern = "dd.MM.yyyy" }, System.Globalization.DateTimeStyles.None, out d1) == true)
                dateExport = d1;
            else
            {
                isWork = false;
                Logger.AddMessage("Не верно определено время из A41_EXPORT - " + date);
                return;
            }
        }

        /// <summary>
        /// Returns false if the constructor disabled the scheduler or the thread could not be
        /// started.
        /// </summary>
        public bool Start()
        {
            if (!isWork)
                return false;

            try
            {
                // Фоновый поток: не держит программу после остановки опроса.
                twork = new Thread(WorkSheduler) { IsBackground = true };
                twork.Start();
            }
            catch (Exception ex)
            {
                Logger.AddMessage(ex);
                return false;
            }

            return true;
        }

        private void WorkSheduler()
        {
            Logger.AddMessage("Новый поток Sheduler-а запущен.");

            // Connects the node if needed and builds the exporter on this thread; a failure sets
            // isWork to false, and the loop below is skipped.
            try
            {
                if (!BDNode.Connected)
                {
                    BDNode.ConnectToStarter();
                }
                exporter = new ElectroExporter(BDNode.bdconnect);
            }
            catch (Exception exp)
            {
                Logger.AddMessage(exp);
                isWork = false;
            }

            while (isWork)
            {
                DateTime dt = DateTime.Now;

                TimeSpan ts = dt - new DateTime(dt.Year, dt.Month, dt.Day, 0, 0, 0, 0);
                // Fires at the first minute check after the export time while the flag is armed;
                // lastExport and the flag are updated before the export runs.
                if (isFirstExport
                    && ts > timeExport)
                {
                    Logger.AddMessage("Время работы Sheduler-а =" + timeExport.ToString() + " и " + lastExport.ToString() + ". Подошло к " + dt.ToString());
                    Logger.AddMessage("Начинаем работу по экспорту почасовых архивов");
                    
                    lastExport = dt;
                    isFirstExport = false;
                    ExportXML_StartWork();
                }

                // Re-arms on a new day by comparing days of the month. From day 2 on, the current
                // day must be later than the last run's day; on day 1, the last run must fall on a
                // later day, which covers the month change. Example: a last run on the 31st and
                // now the 1st gives 1 < 31, so the flag is set.
                if (dt.Day > 1)
                {
                    if (dt.Day > lastExport.Day)
                    {
                        isFirstExport = true;
                    }
                }
                else
                {
                    if (dt.Day < lastExport.Day)
                    {
                        isFirstExport = true;
                    }
                }

                // One-minute poll, so an export starts about a minute after its time at most.
                Thread.Sleep(TimeSpan.FromMinutes(1));
            }

            Logger.AddMessage("Sheduler-а почасовых архивов прекратил работу.");
        }

        /// <summary>
        /// Exports every day after the last recorded one through yesterday; today itself is never
        /// exported. Example: a last recorded date three days ago yields two days, two days ago and
        /// yesterday. A last date of yesterday yields an empty range.
        /// </summary>
        private void ExportXML_StartWork()
        {
            DateTime lastDate;
            DateTime currentDate;
            DateTime time = DateTime.Now;
            currentDate = new DateTime(time.Year, time.Month, time.Day);

            lastDate = BDNode.bdconnect.GetLastExportedDate80020();
            Logger.AddMessage("Определены даты: " + lastDate.ToString() + " и " + currentDate.ToString());
            // Both values are dates at midnight, so a last date of today stops the run here.
            if (lastDate == currentDate)
            {
                Logger.AddMessage("Последние экспортируемые данные за сегодня уже есть, экспорт не нужен.");
                return;
            }

            DateTime startTime = lastDate.AddDays(1);
            // A recorded date after today is replaced by the configured start date.
            if (lastDate > currentDate)
            {
                startTime = dateExport;
                Logger.AddMessage("В A41_EXPORT был записан экспорт данных за сегодня, или даже за будущее. Выбираем стартовую дату из ключа.");
            }

            Logger.AddMessage("Начинаем работать по экспорту с даты - " + startTime.ToString() + " по " + currentDate.ToString());
            IEnumerable<DateTime> tempDates = ChangesForProccesing8020(startTime, currentDate.AddDays(-1));
            foreach (DateTime date in tempDates)
            {
                // Device number 1 is used for every day.
                ExportXMLHour((ushort)1, date);
            }
        }

        /// <summary>
        /// Makes three attempts, each in its own try, so a failure in one still lets the others
        /// run. The first builds the main document with typeArhiv, the second the
        /// exportPathForHours document with archive type 1, and the third the exportPath30020
        /// document with archive type 4. Each file is written indented in Windows-1251, and the day
        /// is then recorded for the device. All three reuse hourXml.
        /// </summary>
        private void ExportXMLHour(ushort devno, DateTime time)
        {
            try
            {
                hourXml = exporter.GetElectroExport(ElectroExporter.ElectroExportDocumentClass.ElectroStar80020,
                    time,
                    devno,
                    typeArhiv);

                if (hourXml != null && hourXml.Document != null)
                {
                    Logger.AddMessage(hourXml.Document.InnerXml);

                    using (System.Xml.XmlTextWriter XmlWrt = new System.Xml.XmlTextWriter(ExportPath + hourXml.FileName, Encoding.GetEncoding(1251)))
                    {
                        XmlWrt.Formatting = System.Xml.Formatting.Indented;
                        hourXml.Document.Save(XmlWrt);
                    }
                    // Runs only after the write; if saving throws, or there is no document, the
                    // day is not recorded and is exported again.
                    BDNode.bdconnect.InsertOrUpdateNumberForDate80020(time, devno);
                    Logger.AddMessage("Записан экспорт за " + time + " в " + ExportPath + hourXml.FileName);
                }
                else
                {
                    Logger.AddMessage("Ошибка! Отсутствует экспортируемый XML-документ на выходе функции экспорта!");
                }
            }
            catch (Exception ex)
            {
                Logger.AddMessage(ex);
            }

            try
            {
                // Compared with the empty string only; the constructor leaves an empty value
                // unchanged, so an empty folder skips this document.
                if (exportPathForHours != string.Empty)
                {
                    hourXml = exporter.GetElectroExport(ElectroExporter.ElectroExportDocumentClass.ElectroStar80022,
                        time,
                        devno,
                        1);

                    if (hourXml != null && hourXml.Document != null)
                    {
                        using (System.Xml.XmlTextWriter XmlWrt = new System.Xml.XmlTextWriter(exportPathForHours + hourXml.FileName, Encoding.GetEncoding(1251)))
                        {
                            XmlWrt.Formatting = System.Xml.Formatting.Indented;
                            hourXml.Document.Save(XmlWrt);
                        }
                        BDNode.bdconnect.InsertOrUpdateNumberForDate80020(time, devno);
                        Logger.AddMessage("Записан экспорт за " + time + " в " + exportPathForHours + hourXml.FileName);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.AddMessage(ex);
            }

            try
            {
                if (exportPath30020 != string.Empty)
                {
                    hourXml = exporter.GetElectroExport(ElectroExporter.ElectroExportDocumentClass.ElectroStar80004,
                        time,
                        devno,
                        4);

                    if (hourXml != null && hourXml.Document != null)
                    {
                        using (System.Xml.XmlTextWriter XmlWrt = new System.Xml.XmlTextWriter(exportPath30020 + hourXml.FileName, Encoding.GetEncoding(1251)))
                        {
                            XmlWrt.Formatting = System.Xml.Formatting.Indented;
                            hourXml.Document.Save(XmlWrt);
                        }
                        BDNode.bdconnect.InsertOrUpdateNumberForDate80020(time, devno);
                        Logger.AddMessage("Записан экспорт за " + time + " в " + exportPath30020 + hourXml.FileName);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.AddMessage(ex);
            }
        }

        /// <summary>
        /// Lazy sequence of dates from dateStart to dateEnd inclusive, one day apart; it is empty
        /// when dateStart is after dateEnd.
        /// </summary>
        private IEnumerable<DateTime> ChangesForProccesing8020(DateTime dateStart, DateTime dateEnd)
        {
            for (DateTime date = dateStart; date <= dateEnd; date = date.AddDays(1))
                yield return date;
        }
    }
}
