/*
 * Holds the serial-port transport, a TFTP-based request wrapper over the UDP transport, and the
 * TCP connection settings. SerialPort opens a COM port through TinySerialPort, applies speed,
 * parity, stop and data bits from an RS232Info (converting radio settings first), and runs
 * request/response transactions: write, then read byte by byte until the FindE delegate reports
 * the end or a timeout, repeating up to MaxRepeat times. SerialTFTPVzliot wraps each request as a
 * hex-encoded TFTP read request and strips the reply header, delegating end detection to a
 * caller-set FindE. TCPInfo stores the endpoint and server flag with display attributes for
 * design-time editors.
 */
using System;
using Logging;
using System.IO.Ports;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using LocalizedTepl;
using System.Timers;
using System.Threading;
using Timer = System.Timers.Timer;
using System.ComponentModel;
using System.Xml.Serialization;

namespace SerialTepl
{
    #region Serial port class

    /// <summary>
    /// DTR, RTS, ToString, opening, closing, SetPort and SendToPort all lock on this, so a running
    /// transaction holds off reconfiguration and ToString until it ends.
    /// </summary>
    public class SerialPort : SerialPortBase, IConnectionStream, IConnectionCancel, System.IDisposable
    {
        protected readonly TinySerialPort innerPort;
        /// <summary>
        /// Initialized is raised by each open and cleared by the next SetPort, which then fixes
        /// OptoMode and the DTR/RTS levels; OptoMode afterward blocks the DTR and RTS setters.
        /// </summary>
        private struct Signals
        {
            public bool Initialized;
            public bool OptoMode;
        }
        private Signals signals;

        /// <summary>
        /// Receive buffer size for one transaction, 32768 bytes; reading stops when it fills.
        /// </summary>
        const int MaxByteIn = 0x8000;

        public SerialPort()
        {
            innerPort = new TinySerialPort
                {
                    RxTimeout = 30,
                    TxTimeout = 30
                };
            signals = new Signals();
        }

        /// <summary>
        /// Ignored while the port is closed or in opto mode, where the lines keep the fixed levels
        /// set by SetPort.
        /// </summary>
        public override bool DTR
        {
            set
            {
                lock ( this ) {
                    if ( !signals.OptoMode && Opened )
                        innerPort.SignalDTR = value;
                }
            }
        }

        public override bool RTS
        {
            set
            {
                lock ( this ) {
                    if ( !signals.OptoMode && Opened )
                        innerPort.SignalRTS = value;
                }
            }
        }

        public override string ToString()
        {
            lock ( this ) {
                return string.Format("COM Port: {0}", Opened ? innerPort.PortName : "closed");
            }
        }

        private bool Opened {
            get { return innerPort.Connected; }
        }

        public override bool Connected
        {
            get { return Opened; }
        }

        /// <summary>
        /// Scans WMI serial ports and returns the number of the first whose DeviceID is COM plus a
        /// number (COM7 gives 7) and whose lowercased Caption contains every given string; the
        /// match is case-sensitive, so arguments must be lowercase to hit. With no arguments the
        /// first COM port wins. Returns 0 when nothing matches or the query fails.
        /// </summary>
        public static Int32 FindPortByDriverName(params string[] mathches)
        {
            using ( var searcher = new System.Management.ManagementObjectSearcher("SELECT * FROM WIN32_SerialPort") ) {
                System.Management.ManagementObjectCollection ports;
                try {
                    ports = searcher.Get();
                }
                catch ( Exception e ) {
                    Logger.Warn(e, "Не удалось получить список доступных портов системы!");
                    return 0;
                }
                try {

                foreach ( var manObj in ports ) {
                    var deviceIDObject = manObj["DeviceID"];
                    if ( deviceIDObject == null )
                        continue;
                    int portNumber;
                    string portName = deviceIDObject.ToString();
                    if ( !portName.StartsWith("COM", StringComparison.InvariantCulture) ||
                        !Int32.TryParse(portName.Remove(0, 3), out portNumber) ) {
                        continue;
                    }
                    var captionObject = manObj["Caption"];
                    if ( captionObject == null ) {
                        continue;
                    }
                    string caption = captionObject.ToString().ToLowerInvariant();
                    bool all = true;
                    foreach ( var match in mathches )
                        if ( caption.IndexOf(match, StringComparison.InvariantCulture) < 0 ) {
                            all = false;
                            break;
                        }
                    if ( all )
                        return portNumber;
                }
                    
                }
                catch ( Exception e ) {
                    Logger.Warn(e, "Ошибка проверки доступных портов");
                    return 0;
                }
            }
            return 0;
        }

        /// <summary>
        /// Always closes first, so reconnecting reopens from scratch; marks Initialized, even if
        /// opening then fails, so the following SetPort reapplies opto mode and the DTR/RTS levels.
        /// </summary>
        private bool SafeConnect(string portName)
        {
            SafeClose();
            lock ( this ) {
                signals.Initialized = true;
                innerPort.PortName = portName;
                innerPort.Connected = true;
                if ( !innerPort.Connected ) {
                    Logger.Error(string.Format("Не удалось открыть порт {0}!", portName));
                    return false;
                }
                Logger.Info(string.Format("Порт {0} открыт!", portName));
            }
            
            return true;
        }

        /// <summary>
        /// Requests the close through the Connected setter under the lock; Close and Dispose both
        /// end here.
        /// </summary>
        protected bool SafeClose()
        {
            lock ( this ) {
                innerPort.Connected = false;
                if ( !Opened )
                    return false;
                Logger.Info(string.Format("Порт {0} закрыт!", innerPort.PortName));
            }
            
            return true;
        }

        public bool SetPort(int speed, bool oddControl, string stopBit, int dataBit)
        {
            return SetPort(speed, oddControl ? EParity.Odd : EParity.None, stopBit, dataBit, false);
        }

        /// <summary>
        /// Fails when the port is not open. Unknown parity values map to None; stopBit accepts
        /// "1.5" or "1,5" for one and a half and "2" for two, anything else means one. Line
        /// settings apply on every call, but optoMode only counts on the first call after opening:
        /// opto mode gives DTR low and RTS high, otherwise DTR high and RTS low. Any exception from
        /// the driver is logged and yields false.
        /// </summary>
        public bool SetPort(int speed, EParity parity, 
            string stopBit, int dataBit, bool optoMode)
        {
            lock ( this ) {
                if ( !Connected )
                    return false;
                TinySerialPort.ParityType portParity = TinySerialPort.ParityType.None;
                switch ( parity ) {
                    case EParity.Odd:
                        portParity = TinySerialPort.ParityType.Odd;
                        break;
                    case EParity.Even:
                        portParity = TinySerialPort.ParityType.Even;
                        break;
                    case EParity.Space:
                        portParity = TinySerialPort.ParityType.Space;
                        break;
                    case EParity.Mark:
                        portParity = TinySerialPort.ParityType.Mark;
                        break;
                }
                TinySerialPort.StopBitsType bit = TinySerialPort.StopBitsType.One;
                switch ( stopBit ) {
                    case "1.5":
                    case "1,5":
                        bit = TinySerialPort.StopBitsType.OnePointFive;
                        break;
                    case "2":
                        bit = TinySerialPort.StopBitsType.Two;
                        break;
                }

                try {
                    innerPort.Speed = speed;
                    innerPort.Parity = portParity;
                    innerPort.DataBits = dataBit;
                    innerPort.StopBits = bit;
                    if ( signals.Initialized ) {
                        signals.OptoMode = optoMode;
                        signals.Initialized = false;
                        innerPort.SignalDTR = !optoMode;
                        innerPort.SignalRTS = optoMode;
                    }
                }
                catch ( Exception e ) {
                    Logger.Warn(e, string.Format("Ошибка установки параметров порта: {0}, {1}, {2}, {3}", speed, dataBit, portParity, bit));
                    return false;
                }
            }
            return true;
        }

        public void Dispose()
        {
            SafeClose();
        }

        public override void Close()
        {
            SafeClose();
        }

        public override int TypeConnect
        {
            get { return 1; }
        }

        #region Read from serial port

        /// <summary>
        /// Returns up to cnt bytes, shortened to what the port delivered within its timeout, e.g.
        /// cnt 10 with 4 received gives a 4-byte array.
        /// </summary>
        public override byte[] ReadBytes(int cnt)
        {
            byte[] buf = new byte[cnt];
            int rd = innerPort.Read(buf, 0, cnt);
            if ( rd < cnt )
                Array.Resize(ref buf, rd);
            return buf;
        }

        /// <summary>
        /// Always 0, so callers can't learn of pending bytes through this property.
        /// </summary>
        public override int CanRead
        {
            get { return 0; }
        }
        #endregion
        #region Send data

        /// <summary>
        /// Runs one transaction with retries: each attempt writes OutBytes, then reads one byte at
        /// a time, calling FindE with the sent and received text, until it returns 0, AfteTime
        /// milliseconds pass since the write, or the buffer fills. The first attempt that finds the
        /// end returns its bytes; otherwise the next attempt starts, up to MaxRepeat, while
        /// connected and not canceled. With useReadParam the port is switched to readParam 300 ms
        /// after writing and back to the write settings before each retry. A port or driver error
        /// yields null.
        /// </summary>
        private byte[] SendToPort(byte[] OutBytes, object readParam, bool useReadParam)
        {
            int readed;
            byte[] inBufs = new byte[MaxByteIn];
            // Приём данных в кодах ASCII
            StringBuilder sbIn = new StringBuilder();
            // Передаваемая урлуда в кодах ASCI
            StringBuilder sbOut = new StringBuilder(OutBytes.Length);
            foreach ( byte cByte in OutBytes )
                sbOut.Append(Convert.ToChar(cByte));
            lock ( this ) {

            // Captured before SetConfig(readParam) replaces rsInfo, so retries can restore the
            // write settings.
            RS232Info writeInfo = rsInfo;
            int repeat = 0;
            try {
                while ( Connected && repeat++ < MaxRepeat && !canceled ) {
                    readed = 0; // Кол-во байт считанных из порта
                    sbIn.Clear(); // Очистим приёмный буфер
                    if ( useReadParam && repeat > 1 ) SetConfig(writeInfo);
                    if ( OutBytes.Length > 0 )
                        // Сброс настроек порта если есть что передавать
                        if ( !innerPort.DiscartBuffers() )
                            return null; // Ошибка обращения к порту
                    LastTimeWrite = DateTime.Now; // Отметим время записи в порт
                    // Записываем передаваемые данные 
                    if ( !innerPort.WriteBuffer(OutBytes) )
                        return null;
                    // Мигнем светодиодом на время передачи
                    if (OutBytes.Length>0)  ChangePinState(Pin.TXD, PinState.Blink);
                    WriteBytesEvent(OutBytes);
                    if ( useReadParam ) {
                        Thread.Sleep(300);
                        SetConfig(readParam);
                    }
                    // finded turns true only when FindE returns 0; its other results keep reading.
                    // Read asks for one byte: 0 means none yet, 1 means one byte stored at readed,
                    // anything else is a port error ending the transaction with null.
                    bool finded = false;
                    // Приём данных в коде ASCI 
                    do {
                        // Ждём поступление новых байт в приёмный буфер
                        switch ( innerPort.Read(inBufs, readed, 1) ) { // 2ms
                            case 0: break;
                            case 1:
                                // Мигнем светодиодом считывании данных
                                if ( OutBytes.Length > 0 )
                                    ChangePinState(Pin.RXD, PinState.Blink);
                                sbIn.Append(Convert.ToChar(inBufs[readed]));
                                readed++;
                                break;
                            default:
                                return null;
                        }
                    
                        // Ожиданеие окончания выполнения транзакции;
                        if (canceled) 
                            break;

                        switch (FindE(sbOut.ToString(), sbIn.ToString()))
                        {
                            case  0: finded = true; break;
                            case  1: break;
                            case  2: break;
                        }
                        // FindE вернула  0 -> прочитали и нашли конец транзакции
                    }
                    // Example: if AfteTime were 500, a reply whose end FindE never recognizes is
                    // read until 500 ms after the write, then the attempt is repeated. readed <
                    // MaxByteIn keeps the next Read index inside inBufs.
                    while (Connected && !finded && 
                        DateTime.Now.Subtract(LastTimeWrite).TotalMilliseconds < AfteTime && 
                        readed < MaxByteIn);
                    // Копируем считанные байты в массив
                    byte[] buf = new byte[readed];
                    Array.Copy(inBufs, buf, readed);
                    // The BefoTime pause runs only when something arrived, before ReadBytesEvent
                    // sees the partial or full reply.
                    if ( readed > 0 ) {
                        Thread.Sleep(BefoTime);
                        ReadBytesEvent(buf);
                    }
                    if ( finded )
                        return buf;
                }
            }
            catch ( InvalidOperationException )
            {
                // Порт был закрыт
                SafeClose();
            }
            catch ( ThreadAbortException ) {
            }
            catch ( Exception e ) {
                Logger.Error(e, "Неопределенная ошибка при транзакции в последовательном порте");
            }
            }
            return null;
        }

        public override byte[] SendArray(byte[] OutBytes)
        {
            return SendToPort(OutBytes, null, false);
        }

        public override byte[] SendArray(byte[] OutBytes, Object readparam)
        {
            return SendToPort(OutBytes, readparam, true);
        }


        #endregion
        #region Соединение, конфигурация

        protected RS232Info rsInfo;

        /// <summary>
        /// Converts RadioUSBInfo or RadioLinkInfo settings to an RS232Info and accepts an RS232Info
        /// directly; anything else sets rsInfo to null and returns false. Clears the cancel flag,
        /// then opens "COM" plus PortName (PortName 3 opens COM3) and applies the line settings;
        /// the stored rsInfo stays set even when opening fails.
        /// </summary>
        public override bool Connect(Object ConInf)
        {
            // читаем информацию о конфигурации
            if ( ConInf is RadioUSBInfo ) {
                var info = ConInf as RadioUSBInfo;
                rsInfo = new RS232Info(
                    info.PortName, 
                    info.Speed, 
                    info.StopBit, 
                    info.Parity, 
                    info.DataBits);
            }
            else if ( ConInf is RadioLinkInfo ) {
                var info = ConInf as RadioLinkInfo;
                rsInfo = new RS232Info(
                    info.PortName, 
                    info.Speed, 
                    info.StopBit, 
                    info.Parity, 
                    info.DataBits);
            }
            else
                rsInfo = ConInf as RS232Info;
            if ( rsInfo == null )
                return false;
            lock ( this ) {
            canceled = false;
            return SafeConnect("COM" + rsInfo.PortName) &&
                SetPort(rsInfo.Speed, rsInfo.Parity2, rsInfo.StopBit, rsInfo.DataBits, rsInfo.OptoMode);
            }

        }

        /// <summary>
        /// Same conversion as Connect; the new settings replace rsInfo before SetPort runs, so they
        /// are kept even when SetPort fails, e.g. on a closed port. An unknown type returns false
        /// and leaves rsInfo unchanged.
        /// </summary>
        public override bool SetConfig(Object ConfigInfo)
        {
            RS232Info info;
            if ( ConfigInfo is RadioUSBInfo ) {
                var i = ConfigInfo as RadioUSBInfo;
                info = new RS232Info(
                    i.PortName, 
                    i.Speed, 
                    i.StopBit, 
                    i.Parity, 
                    i.DataBits);
            }
            else if ( ConfigInfo is RadioLinkInfo ) {
                var i = ConfigInfo as RadioLinkInfo;
                info = new RS232Info(
                    i.PortName, 
                    i.Speed, 
                    i.StopBit, 
                    i.Parity, 
                    i.DataBits);
            }
            else
                info = ConfigInfo as RS232Info;
            if ( info == null )
                return false;
            rsInfo = info;
            return SetPort(
                                rsInfo.Speed,
                                rsInfo.Parity2,
                                rsInfo.StopBit,
                                rsInfo.DataBits,
                                rsInfo.OptoMode);
        }

        public override object GetConfig()
        {
            return rsInfo;
        }

        #endregion


        /// <summary>
        /// Returns -1 when closed, otherwise the driver's count; parameters come in (count, offset)
        /// order but go to Read as (offset, count). Only the bytes actually read are copied out for
        /// ReadBytesEvent.
        /// </summary>
        public int ReadStream(byte[] dest, int count, int offset = 0) {
            int rd = Connected ? innerPort.Read(dest, offset, count) : -1;
            if ( rd > 0 ) {
                byte[] buf = new byte[rd];
                Array.Copy(dest, offset, buf, 0, rd);
                ReadBytesEvent(buf);
            }
            return rd;
        }

        /// <summary>
        /// Mirrors ReadStream for writing: -1 when closed, and the written bytes are reported
        /// through WriteBytesEvent.
        /// </summary>
        public int WriteStream(byte[] dest, int count, int offset = 0) {
            int rd = Connected ? innerPort.Write(dest, offset, count) : -1;
            if ( rd > 0 ) {
                byte[] buf = new byte[rd];
                Array.Copy(dest, offset, buf, 0, rd);
                WriteBytesEvent(buf);
            }
            return rd;
        }

        /// <summary>
        /// Checked between attempts and after every received byte in SendToPort; set through
        /// IConnectionCancel and cleared by Connect.
        /// </summary>
        private bool canceled;

        bool IConnectionCancel.Cancel
        {
            get { return canceled; }
            set { canceled = value; }
        }
    }
    #endregion

    #region TFTP

    /// <summary>
    /// The caller's FindE is kept here and called only from FindEndResponse, which the constructor
    /// registers with the base _FindE.
    /// </summary>
    public class SerialTFTPVzliot : SerialUDP 
    {
        private FindEnd FindEndDevice;
        /// <summary>
        /// Request bytes as one char each, set by SendArray and passed to FindEndDevice as the sent
        /// text.
        /// </summary>
        private string sw;
        public SerialTFTPVzliot()
        {
            // Регистрация ф-ии ответа на передачу кадра
            _FindE += new FindEnd(FindEndResponse);
        }
        // Преобразует массив байт для выполнения запроса
        private string PrepeaFileName(byte[] bs)
        {
            // Produces "=" followed by two uppercase hex digits per byte, e.g. {0x0A, 0xFF} gives
            // "=0AFF".
            string w = "=";
            // Проходим по всем входящим байтам
            foreach (byte b in bs)
            {
                string s = b.ToString("X");
                // Добавляем левый ноль, если надо
                if (s.Length == 1)
                {
                    s = "0" + s;
                }
                // Склеиваем строку со считанным кодом
                w += s;
            }
            // Выдаем строку
            return w;
        }
        // Ответ от устройства
        private int FindEndResponse(string sbOut, string sbIn)
        {
            // Reply text shorter than 5 chars still lacks the 4-char header plus data; after that
            // the header is cut off and the device-specific FindEndDevice decides.
            if (sbIn.Length < 5) // заголовок уже должен быть
            {
                return 1; // продолжаем чтение
            }
            string TransactionOut = sw; // Что отправил прибор
            string TransactionIn = sbIn.Substring(4); // Что он нам ответил
            return FindEndDevice(TransactionOut, TransactionIn);
        }
        private byte[] DecodeTFTP(byte[] bs)
        {
            List<byte> ch = new List<byte>();
            // Проходим по всём считанным байтам
            String s = "";
            for (int i = 0; i < bs.Length - 1; i++)
            {
                s = Convert.ToString(i, 16);
            }

            return ch.ToArray();
        }
        // Отправляет запрос на прибор
        public override byte[] SendArray(byte[] OutBytes) 
        {
            sw = "";
            for (int i = 0; i < OutBytes.Length; i++)
            {
                sw += Convert.ToChar(OutBytes[i]).ToString();
            }
            // Преобразовалие адреса в 16-ричный вид
            string RequestHex = PrepeaFileName(OutBytes);

            //Создаём пакет данных
            byte[] bGetValue = SerialTepl.tftp.TFTPUtils.CreateRequestPacket(SerialTepl.tftp.Opcodes.Read, RequestHex, SerialTepl.tftp.Modes.Octet);

            // Посылаем запрос на устройство
            byte[] bOut = base.SendArray(bGetValue);

            // анализируем ответ
            if (bOut != null)
            {
                // Длина принятых данных должна быть больше 4 байт
                if (bOut.Length > 4)
                {
                    // Выделяем массив данных для разбора
                    byte[] bRawIn = new byte[bOut.Length - 4];
                    // A TFTP data packet starts with a 2-byte opcode and a 2-byte block number,
                    // dropped here; a reply of 4 bytes or fewer gives null.
                    Array.Copy(bOut, 4, bRawIn, 0, bOut.Length - 4);
                    return bRawIn;
                }
                else
                {
                    return null;
                }
            }
            else return bOut;
        }

        /// <summary>
        /// Stores and returns the device end detector used by FindEndResponse rather than replacing
        /// the delegate registered in the constructor.
        /// </summary>
        public override FindEnd FindE
        {
            get { return FindEndDevice; }
            set { FindEndDevice = value; }

        }
    }

    #endregion
    
    #region Serial TCP

    /// <summary>
    /// XML serialization writes ServerMode, IPAdr and nPort and rebuilds the endpoint through the
    /// default constructor and those setters; binary serialization keeps only the server flag,
    /// since the endpoint field is excluded.
    /// </summary>
    [TypeConverter(typeof(ConvertorTCPnfo))]
    [Serializable]
    public class TCPInfo
    {
        [NonSerialized]
        System.Net.IPEndPoint _ipend;
        bool _ServerMode;
        /// <summary>
        /// Параметры TCP-подключения по умолчанию
        /// </summary>

        public TCPInfo()
        {
            _ipend = new System.Net.IPEndPoint(System.Net.IPAddress.Parse("127.0.0.1"), 1100);
            _ServerMode = true;
        }

        /// <summary>
        /// Параметры TCP-подключения
        /// </summary>
        /// <param name="ipend">Конечная точка(IP адрес, Порт)</param>
        public TCPInfo(System.Net.IPEndPoint ipend, bool servermod)
        {
            // Keeps the caller's IPEndPoint instance, so later IPAdr or nPort changes also alter
            // it.
            _ipend = ipend;
            _ServerMode = servermod;
        }

        public TCPInfo(string ipadr, int nport, bool servermod)
        {
            // IPAddress.Parse throws FormatException on a malformed address.
            _ipend = new System.Net.IPEndPoint(System.Net.IPAddress.Parse(ipadr), nport);
            _ServerMode = servermod;
        }
        #region Property

        [Browsable(false)] [XmlIgnore]
        public System.Net.IPEndPoint IPEnd { get { return _ipend; } set { _ipend = value; } }

        [DisplayName("Режим сервер")]
        [Browsable(false)]
        public bool ServerMode { get { return _ServerMode; } set { _ServerMode = value; } }

        [LocalizedDisplayName("IPAddres", typeof(TCPInfo))]
        [LocalizedCategory("TypeConnectCategory", typeof(TCPInfo))]
        public string IPAdr { get { return _ipend.Address.ToString(); } 
            // Invalid text is ignored and the address stays as it was; the existing endpoint is
            // changed in place.
            set { try { IPEnd.Address = System.Net.IPAddress.Parse(value); } catch { } } }
        
        /// <summary>
        /// IPEndPoint.Port rejects values outside 0 to 65535 with ArgumentOutOfRangeException.
        /// </summary>
        [LocalizedDisplayName("IPPort", typeof(TCPInfo))]
        [LocalizedCategory("TypeConnectCategory", typeof(TCPInfo))]
        public int nPort { get { return _ipend.Port; } set { _ipend.Port = value; } }
        #endregion

        /// <summary>
        /// Copies into dest's existing endpoint object rather than replacing it, so dest must
        /// already have one; the address is parsed back from its string form.
        /// </summary>
        public void CopyTo(TCPInfo dest) {
            dest.IPEnd.Address = System.Net.IPAddress.Parse(IPAdr);
            dest.nPort = nPort;
            dest.ServerMode = ServerMode;
        }

    }

    #endregion
}
