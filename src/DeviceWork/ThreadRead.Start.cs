using System.Threading;
using SerialTepl;

namespace DeviceWork
{
    public partial class ThreadRead
    {
        private void Start(IConnectorSerial ConnectSerial, DeviceBase dev, ThreadStart method)
        {
            Stop();
            device = dev;
            device.ComPort = ConnectSerial;
            m_Thread = new Thread(method) { IsBackground = true, Name = "ThreadRead" };
            m_Thread.Start();
        }

        /// <summary>
        /// Чтение текущих параметров в отдельном потоке; итог - событие OnReadedCurrent.
        /// </summary>
        public void StartRead(IConnectorSerial ConnectSerial, ParamVal[] parvals, DeviceBase dev)
        {
            par = parvals;
            Start(ConnectSerial, dev, m_RunMethodPar);
        }

        /// <summary>
        /// Запись значений parvals в прибор; итог - событие OnWriteCurrent.
        /// </summary>
        public void StartWrite(IConnectorSerial ConnectSerial, ParamVal[] parvals, DeviceBase dev)
        {
            par = parvals;
            Start(ConnectSerial, dev, m_RunMethodCor);
        }

        /// <summary>
        /// Пошаговая коррекция часов от StartTimeCorrect (шаг StepTime, пауза TimeSleep с).
        /// </summary>
        public void StartWriteCorrect(IConnectorSerial ConnectSerial, ParamVal[] parvals, DeviceBase dev)
        {
            par = parvals;
            Start(ConnectSerial, dev, m_RunMethodWriteCurrent);
        }

        /// <summary>
        /// Чтение архивов; итог - событие OnReadArhiv.
        /// </summary>
        public void StartReadArhiv(IConnectorSerial ConnectSerial, ParamValArh[] parvals, DeviceBase dev)
        {
            parArhiv = parvals;
            Start(ConnectSerial, dev, m_RunMethodArhiv);
        }

        /// <summary>
        /// Чтение журналов; итог - событие OnReadJournal.
        /// </summary>
        public void StartReadJournal(IConnectorSerial ConnectSerial, JournalDataParamsArh[] parvals, DeviceBase dev)
        {
            parJournal = parvals;
            Start(ConnectSerial, dev, m_RunMethoadReadJournal);
        }
    }
}
