/*
 * Serializable NIDD_SCEF settings: the port packets are received on and a connection prefix.
 */
using System;
using System.ComponentModel;
namespace SerialTepl
{
    [Serializable]
    public class NIDD_SCEF_Info
    {
        [DisplayName("Порт")]
        [Description("Порт приёма пакетов NIDD_SCEF")]
        public int Port { get; set; }

        [DisplayName("Префикс")]
        [Description("Префикс подключения")]
        public string Prefix { get; set; }

    }
}
