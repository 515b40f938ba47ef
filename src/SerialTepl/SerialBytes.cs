/*
 * Declares the contracts for a byte-level connection. IConnectorSerial covers connecting and
 * closing, getting and setting configuration, sending a byte array and getting a reply array,
 * reading buffered bytes, DTR/RTS control, timing and retry settings, and callbacks that receive
 * sent and received bytes. IConnectionCancel and IConnectionStream are separate optional
 * capabilities, and IPinStateNotifier reports RXD and TXD pin states through a delegate.
 */
using ReaderTepl;
using System.ComponentModel;
using System.IO.Ports;

namespace SerialTepl
{
    public delegate int FindEnd(string sbIn, string sbOut);

    /// <summary>
    /// Numbered exactly like System.IO.Ports.Parity (None 0 through Space 4), so a cast between the
    /// two keeps the meaning.
    /// </summary>
    public enum EParity
    {
        None = 0,
        Odd = 1,
        Even = 2,
        Mark = 3,
        Space = 4
    }

    public delegate void SerialBytes(byte[] bs);

    public interface IConnectorSerial
    {
        bool Connect(object ConInf);

        bool Connected { get; }

        void Close();

        int BefoTime { get; set; }

        int AfteTime { get; set; }

        int MaxRepeat { get; set; }

        /// <summary>
        /// Установка конфигурации порта и возможно записи в файл
        /// </summary>
        bool SetConfig(object ConfigInfo);

        /// <summary>
        /// Получение конфигурации в зависимости от типа
        /// </summary>
        object GetConfig();

        SerialBytes InfoSendBytes { get; set; }

        SerialBytes InfoGetBytes { get; set; }

        FindEnd FindE { get; set; }

        byte[] SendArray(byte[] OutBytes);

        int CanRead { get; }

        byte[] ReadBytes(int cnt);

        int TypeConnect { get; }

        byte[] SendArray(byte[] OutBytes,  object readparam);

        bool DTR { set; }

        bool RTS { set; }

        /// <summary>
        /// Подключение записи событий, обмена, отладки
        /// </summary>
        EventsHistory History { get; set; }
    }

    public interface IConnectionCancel
    {
        bool Cancel { get; set; }
    }

    public interface IConnectionStream
    {
        /// <summary>
        /// Takes count before offset, the reverse of Stream.Read(buffer, offset, count), so
        /// arguments must not be passed in Stream order.
        /// </summary>
        int ReadStream(byte[] dest, int count, int offset);

        int WriteStream(byte[] dest, int count, int offset);
    }

    public enum PinState
    {
        Unknown = 0,

        Free = 1,

        Blink = 2,  

        Up = 3,
    }

    public enum Pin
    {
        Unknown = 0,

        RXD = 1,

        TXD = 2,
    }

    /// <summary>
    /// RS232 is 0 here but 1 in EnTypeConnect, so an integer from one enum must not be cast to the
    /// other.
    /// </summary>
    public enum enRadioLinkMode
    {
        [Description("RS232/USB")]
        RS232 = 0x00,

        [Description("TCP Client")]
        TCPClient = 0x01,

        [Description("TCP Lora")]
        HttpLora = 0x02
    };








    #region Interface

    public delegate void PinStateChangedDelegate(IPinStateNotifier sender, Pin pin, PinState state);

    public interface IPinStateNotifier
    {
        PinStateChangedDelegate PinStateChanged { get; set; }
        PinState QueryPinState(Pin pin);
        Pin[] SuppotredPins { get; }
    }

    #endregion

}
