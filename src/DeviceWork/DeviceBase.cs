using System;
using SerialTepl;

namespace DeviceWork
{
    /// <summary>
    /// Основа драйвера прибора. Драйвер получает порт (ComPort), по которому обменивается с
    /// прибором, и переопределяет чтение текущих значений, архивов и журналов. Всё, что драйвер
    /// не переопределил, прибором не поддерживается: значения приходят с качеством
    /// QUALITY.INVALID_VALUE, журналов нет.
    /// </summary>
    public class DeviceBase : IDisposable
    {
        /// <summary>
        /// Сведения о приборе, которые можно запросить через GetInfo.
        /// </summary>
        public enum DeviceInfo
        {
            Name,
            SerialNumber,
            Version
        }

        private IConnectorSerial comPort;
        private int model;
        private TimeSpan internalTimeOffset;

        public virtual IConnectorSerial ComPort
        {
            get { return comPort; }
            set { comPort = value; }
        }

        /// <summary>
        /// Код типа прибора (как в DeviceInitializer.Init).
        /// </summary>
        public virtual int Model
        {
            get { return model; }
            set { model = value; }
        }

        /// <summary>
        /// Время прибора, по последнему чтению или записи часов. Хранится как сдвиг от часов
        /// компьютера, поэтому идёт вместе с ними.
        /// </summary>
        public DateTime InternalTime
        {
            get { return DateTime.Now.Add(internalTimeOffset); }
            set { internalTimeOffset = value - DateTime.Now; }
        }

        /// <summary>
        /// Насколько часы прибора впереди часов компьютера (отрицательно - отстают).
        /// </summary>
        public TimeSpan InternalTimeOffset
        {
            get { return internalTimeOffset; }
        }

        /// <summary>
        /// Код качества последней операции записи (192 - успешно).
        /// </summary>
        public int DeviceError { get; set; }

        protected static ParametrValue NotSupported()
        {
            return new ParametrValue { Time = DateTime.Now, Qualit = QUALITY.INVALID_VALUE };
        }

        /// <summary>
        /// Определение конца ответа прибора: 0 - ответ полный, 1 - читать дальше, 2 - ошибка
        /// (контрольная сумма). Без протокола полным считается любой непустой ответ.
        /// </summary>
        public virtual int FindE(string sbIn, string sbOut)
        {
            return string.IsNullOrEmpty(sbOut) ? 1 : 0;
        }

        public virtual ParametrValue GetCurrPar(string NameP1, string NameP2, string NameP3, string NameP4, string NameP5)
        {
            return NotSupported();
        }

        /// <summary>
        /// Текущие значения: каждое читается через GetCurrPar и кладётся в val.
        /// </summary>
        public virtual void GetCurrPars(ParamVal[] PVs)
        {
            foreach (ParamVal pv in PVs)
                pv.val = GetCurrPar(pv.NameP1, pv.NameP2, pv.NameP3, pv.NameP4, pv.NameP5);
        }

        /// <summary>
        /// Запись параметра (часы "Write.Clock", настройки); Qualit 192 - записано.
        /// </summary>
        public virtual ParametrValue NewCurrPar(string NameP1, string NameP2, string NameP3, string NameP4, string NameP5, object NewValue)
        {
            return NotSupported();
        }

        /// <summary>
        /// Запись значений val каждого параметра через NewCurrPar; результаты в том же порядке.
        /// </summary>
        public virtual ParametrValue[] NewCurrPars(ParamVal[] PVs)
        {
            var ret = new ParametrValue[PVs.Length];
            for (int i = 0; i < PVs.Length; i++)
                ret[i] = NewCurrPar(PVs[i].NameP1, PVs[i].NameP2, PVs[i].NameP3, PVs[i].NameP4, PVs[i].NameP5, PVs[i].val?.Value);
            return ret;
        }

        /// <summary>
        /// Архивы: в vals каждого запроса кладётся ArrayList значений ParametrValue или одно
        /// ParametrValue с кодом ошибки.
        /// </summary>
        public virtual void GetArhPars(ParamValArh[] PVs)
        {
            foreach (ParamValArh pv in PVs)
                pv.vals = NotSupported();
        }

        /// <summary>
        /// Журнал JID с TimeStart: записи в PVE, итог в result.
        /// </summary>
        public virtual void GetJournalData(JournalDataParamsArh resultjournals)
        {
            resultjournals.PVE = new ParamValueEvent[0];
            resultjournals.PVE_Size = 0;
            resultjournals.result.Qualit = QUALITY.INVALID_VALUE;
            resultjournals.result.ReadedEvents = 0;
            resultjournals.result.RemainedEvents = 0;
        }

        /// <summary>
        /// Число журналов прибора; журналы нумеруются с 1.
        /// </summary>
        public virtual int GetJournalMaxID()
        {
            return 0;
        }

        public virtual string GetJournalDescr(int JID)
        {
            return string.Empty;
        }

        public virtual string GetJournalEventText(int JID, ParamValueEvent PVE)
        {
            return string.Empty;
        }

        public virtual string GetInfo(DeviceInfo di)
        {
            return di == DeviceInfo.Name ? GetType().Name : string.Empty;
        }

        /// <summary>
        /// Разбор пакета, присланного прибором без запроса (радио, TCP-сервер).
        /// </summary>
        public virtual ParametrsValuesRecieved ParsePacket(ref byte[] bs)
        {
            return new ParametrsValuesRecieved { ParsingError = true };
        }

        /// <summary>
        /// Значение ячейки отчёта "значение с ошибкой": код ошибки прибора как текст.
        /// </summary>
        public static object RenderError(object value)
        {
            if (value == null || Convert.IsDBNull(value))
                return "-";
            return "Ошибка " + value;
        }

        public virtual void Dispose()
        {
        }
    }
}
