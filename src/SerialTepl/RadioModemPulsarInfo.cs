using System;
using System.ComponentModel;

namespace SerialTepl
{
    /// <summary>
    /// Параметры порта радиомодема Пульсар и номер удалённого модема, который набирается командой ATD.
    /// </summary>
    [Serializable]
    public class RadioModemPulsarInfo : RS232Info
    {
        [DisplayName("Номер модема")]
        public string ModemNumber { get; set; }
    }
}
