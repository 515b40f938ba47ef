/*
 * Settings for reaching a Mind TCP module and its transparent channel to the meter. Defaults are
 * loopback port 4001, channel 1, 9600 baud, 8 data bits, 1 stop bit and flow control 0.
 */
using System;
using System.ComponentModel;
using System.Net;

namespace SerialTepl
{
    /// <summary>
    /// Адрес TCP-модуля Mind и параметры его прозрачного канала к прибору.
    /// </summary>
    [Serializable]
    public class MindInfo
    {
        [Browsable(false)]
        public IPEndPoint IPEnd { get; set; } = new IPEndPoint(IPAddress.Loopback, 4001);

        [DisplayName("Канал")]
        public int CAN { get; set; } = 1;

        [DisplayName("Скорость")]
        public int Speed { get; set; } = 9600;

        [DisplayName("Биты данных")]
        public int Databit { get; set; } = 8;

        [DisplayName("Управление потоком")]
        public int Flowcontrol { get; set; }

        [DisplayName("Стоп биты")]
        public int Stopbit { get; set; } = 1;
    }
}
