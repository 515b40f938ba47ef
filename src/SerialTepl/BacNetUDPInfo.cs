/*
 * Serializable BacNetUDP settings: the device IP address, left empty to accept the first device
 * answering, and the UDP port.
 */
using System;
using System.ComponentModel;

namespace SerialTepl
{
    [Serializable]
    public class BacNetUDPInfo
    {
        [DisplayName("IP Устройства")]
        [Description("IP адрес устройства BacNet")]
        public string IpАdr { get; set; }

        [DisplayName("Порт")]
        [Description("Порт поиска устройства BacNet")]
        public int port { get; set; }
    }
}
