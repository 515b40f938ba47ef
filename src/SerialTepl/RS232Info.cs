using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace SerialTepl
{
    /// <summary>
    /// Параметры COM-порта: номер (3 открывает "COM3"), скорость, стоп-биты, чётность, биты данных
    /// и оптический режим (DTR низкий, RTS высокий).
    /// </summary>
    [Serializable]
    public class RS232Info
    {
        private int _port = 1;
        private int _speed = 9600;
        private string _stopBit = "1";
        private EParity _parity = EParity.None;
        private int _dataBits = 8;
        private bool _optoMode;

        public RS232Info()
        {
        }

        /// <summary>
        /// parity true - контроль нечётности, false - без контроля; биты данных 8.
        /// </summary>
        public RS232Info(int portnumbe, int speed, string stopbit, bool parity)
            : this(portnumbe, speed, stopbit, parity ? EParity.Odd : EParity.None, 8)
        {
        }

        /// <summary>
        /// parity - имя или номер значения EParity ("1" и "Odd" - нечётность).
        /// </summary>
        public RS232Info(int portnumbe, int speed, string stopbit, string parity, int databits)
            : this(portnumbe, speed, stopbit, (EParity)Enum.Parse(typeof(EParity), parity, true), databits)
        {
        }

        public RS232Info(int portnumbe, int speed, string stopbit, EParity parity, int databits)
        {
            _port = portnumbe;
            _speed = speed;
            _stopBit = stopbit;
            _parity = parity;
            _dataBits = databits;
        }

        [DisplayName("Номер порта")]
        public int PortName { get { return _port; } set { _port = value; } }

        [DisplayName("Скорость")]
        public int Speed { get { return _speed; } set { _speed = value; } }

        [DisplayName("Стоп биты")]
        public string StopBit { get { return _stopBit; } set { _stopBit = value; } }

        /// <summary>
        /// Чётность в виде флага, как её понимает SetPort(int, bool, ...): true - Odd.
        /// </summary>
        [Browsable(false)]
        [XmlIgnore]
        public bool Parity { get { return _parity != EParity.None; } set { _parity = value ? EParity.Odd : EParity.None; } }

        [DisplayName("Чётность")]
        public EParity Parity2 { get { return _parity; } set { _parity = value; } }

        [DisplayName("Биты данных")]
        public int DataBits { get { return _dataBits; } set { _dataBits = value; } }

        [Browsable(false)]
        public bool OptoMode { get { return _optoMode; } set { _optoMode = value; } }

        public void CopyTo(RS232Info dest)
        {
            dest.PortName = PortName;
            dest.Speed = Speed;
            dest.StopBit = StopBit;
            dest.Parity2 = Parity2;
            dest.DataBits = DataBits;
            dest.OptoMode = OptoMode;
        }
    }
}
