/*
 * Radio-channel settings: serial port parameters plus a TCP endpoint. CopyTo writes all of them
 * into an existing instance.
 */
using System;
using System.ComponentModel;

namespace SerialTepl
{
    /// <summary>
    /// Параметры радиоканала: COM-порт (режим RS232) или TCP-точка _tcp_info (режимы TCPClient и HttpLora).
    /// </summary>
    [Serializable]
    public class RadioLinkInfo
    {
        [DisplayName("Номер порта")]
        public int PortName { get; set; }

        [DisplayName("Скорость")]
        public int Speed { get; set; } = 9600;

        [DisplayName("Стоп биты")]
        public string StopBit { get; set; } = "1";

        [DisplayName("Чётность")]
        public EParity Parity { get; set; } = EParity.None;

        [DisplayName("Биты данных")]
        public int DataBits { get; set; } = 8;

        [Browsable(false)]
        public TCPInfo _tcp_info = new TCPInfo("127.0.0.1", 4001, false);

        public RadioLinkInfo()
        {
        }

        public void CopyTo(RadioLinkInfo dest)
        {
            dest.PortName = PortName;
            dest.Speed = Speed;
            dest.StopBit = StopBit;
            dest.Parity = Parity;
            dest.DataBits = DataBits;
            // A new TCPInfo is built from the source's address, port and server flag. Afterwards
            // the two objects hold separate endpoints, so changing one does not change the other.
            dest._tcp_info = new TCPInfo(_tcp_info.IPAdr, _tcp_info.nPort, _tcp_info.ServerMode);
        }
    }
}
