using System;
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
    public partial class ShedulerForXMLCurrent
    {
        /// <summary>
        /// время экспорта
        /// </summary>
        private readonly TimeSpan timeExport;
        /// <summary>
        /// день месяца, в который нужно генерить
        /// </summary>
        private readonly int day;
        /// <summary>
        /// дата актуальности экспорта
        /// </summary>
        private readonly DateTime dateExport;
        /// <summary>
        /// Каталог с XML-файлами, в который нужно генерить
        /// </summary>
        private readonly string folder;
        /// <summary>
        /// подключение к БД
        /// </summary>
        private readonly BDNode BDNode;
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
        private ElectroExporter.ElectroExportDocument xmlDoc;

        /// <summary>
        /// Armed when the current-state export is due on the configured day of the month.
        /// </summary>
        private bool isFirstExport;

        private bool isWork = true;
        private DateTime lastExport = DateTime.Now;

        /// <summary>
        /// Конструктор, основной
        /// </summary>
        /// <param name="time">время генерации (когда и к какому времени актуально)</param>
        /// <param name="folder">каталог с XML-файлами часовых счетчиков</param>
        /// <param name="date">дата начала генерации данных</param>
        /// <param name="bdnode">подключение к БД</param>
        public ShedulerForXMLCurrent(string time,
            string folder,
            string date,
            BDNode bdnode)
        {
            this.folder = folder;
            if (string.IsNullOrEmpty(this.folder))
            {
                isWork = false;
                Logger.AddMessage("Не определен путь к каталогу XML для экспорта архивов");
                return;
            }
            else if (!this.folder.EndsWith(@"\"))
            {
                this.folder += @"\";
            }

            BDNode = bdnode;
            if (BDNode == null)
            {
                isWork = false;
                Logger.AddMessage("Не определено подключение к БД для работы Sheduler-а XML-экспорта");
                return;
            }

            DateTime d1;
            // time has the form "day.time"; "5.08:30" means the 5th day of the month at 08:30. If
            // the form does not match, timeExport stays zero.
            if (time.Length > 0 && time.Contains("."))
            {
                string[] oo = time.Split(new char[] { '.' });
                if (oo.Length == 2
                    && int.TryParse(oo[0], out day)
                    && DateTime.TryParse(oo[1], out d1))
                {
                    timeExport = d1 - new DateTime(d1.Year, d1.Month, d1.Day, 0, 0, 0, 0);
                    DateTime d2 = DateTime.Now;
                    TimeSpan timeNow = d2 - new DateTime(d2.Year, d2.Month, d2.Day, 0, 0, 0, 0);
                    // Armed at start only when today is that day and the time has already passed,
                    // so a restart later that day still exports.
                    if (timeExport < timeNow
                        && d2.Day == day)
                    {
                        isFirstExport = true;
                    }
                }
            }

            if (!isWork)
            {
                Logger.AddMessage("Не верно определено время из A41_EXPORT - " + time);
                return;
            }

            // The start date is read as dd.MM.yyyy.
            if (DateTime.TryParse(date, new System.Globalization.DateTimeFormatInfo() { DateSeparator = ".", ShortDatePattern = "dd.MM.yyyy" }, System.Globalization.DateTimeStyles.None, out d1) == true)
                dateExport = d1;
            else
            {
                isWork = false;
                Logger.AddMessage("Не верно определено время из A41_EXPORT - " + date);
            }
        }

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

        /// <summary>
        /// The connection and exporter are created on the worker thread. On failure isWork is
        /// cleared and the loop does not run.
        /// </summary>
        private void WorkSheduler()
        {
            Logger.AddMessage("Новый поток Sheduler-а XML-экспорта запущен.");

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
                if (isFirstExport
                    && ts > timeExport)
                {
                    Logger.AddMessage("Время работы Sheduler-а =" + timeExport.ToString() + " и " + lastExport.ToString() + ". Подошло к " + dt.ToString());
                    Logger.AddMessage("Начинаем работу по экспорту XML");
                    
                    lastExport = dt;
                    isFirstExport = false;
                    ExportXMLCurrent_StartWork();
                }

                // On the configured day the flag is set until that day's export has run.
                if (dt.Day == day && lastExport < dt.Date + timeExport)
                    isFirstExport = true;

                // Checks every 10 minutes on the configured day and every 30 minutes otherwise.
                if (dt.Day == day)
                {
                    Thread.Sleep(TimeSpan.FromMinutes(10));
                }
                else
                {
                    Thread.Sleep(TimeSpan.FromMinutes(30));
                }
            }

            Logger.AddMessage("Sheduler-а XML-экспорта прекратил работу.");
        }

        /// <summary>
        /// формирование XML-документа за текущую дату
        /// </summary>
        private void ExportXMLCurrent_StartWork()
        {
            // Always today's date and device 1.
            DateTime currentDate;
            DateTime time = DateTime.Now;
            currentDate = new DateTime(time.Year, time.Month, time.Day);

            ExportXMLCurrent((ushort)1, currentDate);
        }

        /// <summary>
        /// формирование XML-документа для данных за определённый месяц и записи его по указанному пути
        /// </summary>
        /// <param name="devno">номер устройства - всегда 1</param>
        /// <param name="time">дата за какой месяц нужно сформировать документ</param>
        private void ExportXMLCurrent(ushort devno, DateTime time)
        {
            // Archive type 2 is fixed. The file goes to folder in code page 1251 and is logged
            // only when a document was produced. Errors are logged and swallowed, so the loop
            // keeps running.
            try
            {
                xmlDoc = exporter.GetElectroExport(ElectroExporter.ElectroExportDocumentClass.CurrentStar,
                     time,
                     devno,
                     2);

                if (xmlDoc != null && xmlDoc.Document != null)
                {
                    using (System.Xml.XmlTextWriter XmlWrt = new System.Xml.XmlTextWriter(folder + xmlDoc.FileName, Encoding.GetEncoding(1251)))
                    {
                        XmlWrt.Formatting = System.Xml.Formatting.Indented;
                        xmlDoc.Document.Save(XmlWrt);
                    }
                    Logger.AddMessage("Записан экспорт за " + time + " в " + folder + xmlDoc.FileName);
                }
            }
            catch (Exception ex)
            {
                Logger.AddMessage(ex);
            }
        }
    }
}
