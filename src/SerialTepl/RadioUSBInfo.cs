/*
 * Serial settings of a USB radio module. Defaults are 9600 baud, one stop bit, no parity, 8 data
 * bits and PortName 0.
 */
using System;
using System.ComponentModel;

namespace SerialTepl
{
    /// <summary>
    /// Параметры USB-радиомодуля. PortName 0 и меньше - порт ищется по имени драйвера.
    /// </summary>
    [Serializable]
    public class RadioUSBInfo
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

        public RadioUSBInfo()
        {
        }

        /// <summary>
        /// Copies the five settings one by one into an existing instance. All of them are value
        /// types or strings, so the two instances share nothing that later edits could change.
        /// </summary>
        public void CopyTo(RadioUSBInfo dest)
        {
            dest.PortName = PortName;
            dest.Speed = Speed;
            dest.StopBit = StopBit;
            dest.Parity = Parity;
            dest.DataBits = DataBits;
        }
    }
}
