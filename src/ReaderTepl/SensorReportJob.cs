using BDConfigTepl;

namespace ReaderTepl
{
    /// <summary>
    /// Выгрузка показаний в XML по настройкам Starter (PathForXMLCurrent, TimeForXMLCurrent,
    /// DateFromXMLCurrent)
    /// </summary>
    public class SensorReportJob
    {
        private readonly BDNode bdNode;
        private ShedulerForXMLCurrent sheduler;

        public SensorReportJob(BDNode bdNode)
        {
            this.bdNode = bdNode;
        }

        /// <summary>
        /// Запуск планировщика выгрузки
        /// </summary>
        public bool StartDaemon()
        {
            sheduler = new ShedulerForXMLCurrent(Starter.settings.TimeForXMLCurrent, Starter.settings.PathForXMLCurrent,
                Starter.settings.DateFromXMLCurrent, bdNode);
            return sheduler.Start();
        }
    }
}
