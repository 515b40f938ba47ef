using System;
using System.ComponentModel;

namespace SerialTepl
{
    /// <summary>
    /// Модем Пульсар 4K: TCP-соединение и параметры его последовательного порта, которые
    /// записываются в модем
    /// </summary>
    [Serializable]
    public class TCPPulsarModem4kInfo
    {
        [DisplayName("TCP")]
        public TCPInfo TCP { get; set; } = new TCPInfo();

        [DisplayName("Порт прибора")]
        public RS232Info RS232 { get; set; } = new RS232Info();
    }

    /// <summary>
    /// Сервер OPC UA: адрес и учетная запись
    /// </summary>
    [Serializable]
    public class OPCUAInfo
    {
        [DisplayName("Адрес")]
        public string URL { get; set; }

        [DisplayName("Пользователь")]
        public string Username { get; set; }

        [DisplayName("Пароль")]
        public string Password { get; set; }
    }
}
