namespace DeviceWork
{
    /// <summary>
    /// Модем Пульсар 4K (модель 228). TCPPulsarModem4kConnectRead записывает через него настройки
    /// COM-порта модема (NewCurrPar "ParamObject"/"COMSpeed", "DataBits", "Parity", "StopBits");
    /// протокол модема в исходниках отсутствует, поэтому запись отвечает QUALITY.INVALID_VALUE и
    /// настройка модема не выполняется.
    /// </summary>
    public class ModemPulsar4K : DeviceBase
    {
        public ModemPulsar4K()
        {
            Model = 228;
        }
    }
}
