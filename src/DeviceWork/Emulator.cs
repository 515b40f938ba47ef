using System;
using System.IO;
using System.Linq;
using System.Threading;
using SerialTepl;

namespace DeviceWork
{
    namespace Serial
    {
        /// <summary>
        /// Описание соединения, трафик которого может записать Emulator.Recorder: HeliosId - тип
        /// соединения (IConnectorSerial.TypeConnect), Settings - его конфигурация.
        /// </summary>
        public class Config
        {
            public int HeliosId;
            public object Settings;
        }
    }

    /// <summary>
    /// Точки, через которые опрос обращается к приборам: порт перед созданием драйвера, наборы
    /// запрашиваемых параметров, паузы нативных драйверов. По умолчанию (Events) всё проходит без
    /// изменений; Starter может заменить Events на Recorder, чтобы писать обмен с приборами в дамп.
    /// </summary>
    public class Emulator
    {
        public static Emulator Events { get; set; } = new Emulator();

        public virtual IConnectorSerial FilterSerial(IConnectorSerial serial)
        {
            return serial;
        }

        public virtual void ArhPars(ParamValArh[] pars)
        {
        }

        public virtual void CurrPars(ParamVal[] pars)
        {
        }

        public virtual void Sleep(int ms)
        {
            Thread.Sleep(ms);
        }

        /// <summary>
        /// Пишет в файл каждый запрос и ответ портов, прошедших через FilterSerial (кроме
        /// соединений, которые отсеивает ignore) и запрашиваемые параметры: строка на событие,
        /// "время;событие;данные", байты в hex.
        /// </summary>
        public class Recorder : Emulator
        {
            public delegate bool IgnoreDevice(Serial.Config cfg);

            private readonly string fileName;
            private readonly IgnoreDevice ignore;
            private readonly System.Collections.Generic.HashSet<IConnectorSerial> hooked = new System.Collections.Generic.HashSet<IConnectorSerial>();

            public Recorder(string fileName, IgnoreDevice ignore)
            {
                this.fileName = fileName;
                this.ignore = ignore;
                Write("START", Path.GetFileName(fileName));
            }

            private void Write(string what, string data)
            {
                lock (this)
                    File.AppendAllText(fileName, string.Format("{0:yyyy-MM-dd HH:mm:ss.fff};{1};{2}{3}", DateTime.Now, what, data, Environment.NewLine));
            }

            private static string Hex(byte[] bs) => bs == null ? "null" : BitConverter.ToString(bs).Replace("-", "");

            /// <summary>
            /// Порт остаётся тем же объектом (драйверы проверяют его тип); к его мониторам
            /// InfoSendBytes/InfoGetBytes один раз добавляется запись в дамп.
            /// </summary>
            public override IConnectorSerial FilterSerial(IConnectorSerial serial)
            {
                if (serial == null || ignore != null && ignore(new Serial.Config { HeliosId = serial.TypeConnect, Settings = serial.GetConfig() }))
                    return serial;
                lock (hooked)
                {
                    if (hooked.Add(serial))
                    {
                        Write("PORT", serial.GetType().Name + " " + serial.GetConfig());
                        serial.InfoSendBytes += bs => Write("TX", Hex(bs));
                        serial.InfoGetBytes += bs => Write("RX", Hex(bs));
                    }
                }
                return serial;
            }

            public override void ArhPars(ParamValArh[] pars)
            {
                Write("ARH", string.Join(" ", pars.Select(p => p.NameP1 + "/" + p.NameP2 + "/" + p.NameP3 + "[" + p.DateStart + "-" + p.DateEnd + "]")));
            }

            public override void CurrPars(ParamVal[] pars)
            {
                Write("CUR", string.Join(" ", pars.Select(p => p.NameP1 + "/" + p.NameP2)));
            }
        }
    }
}
