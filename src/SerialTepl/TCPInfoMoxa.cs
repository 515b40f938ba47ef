/*
 * Extends TCP connection settings with a second, command endpoint on the same host and a set of
 * serial line parameters. The command port defaults to 966 and lives in its own IPEndPoint. Its
 * address is copied from the data endpoint each time IPEndMoxa is read, so only the port differs
 * between the two endpoints. Speed, stop bits, parity and data bits are kept in an RS232Info and
 * exposed as plain properties for a property grid. The endpoint accessors are hidden from that
 * grid.
 */
using System;
using System.Net;

namespace SerialTepl
{
    /// <summary>
    /// Информация о конфигурации Moxa модулей
    /// </summary>
    [Serializable()]
    public class TCPInfoMoxa: TCPInfo
    {
        private IPEndPoint _ipendComand;
        private RS232Info _rs232;

        public TCPInfoMoxa()
        {
            // 966 is the default command port; the parameterized constructors then overwrite it
            // with their commandPort.
            _ipendComand = new IPEndPoint(IPEnd.Address, 966);
            _rs232 = new RS232Info();
        }

        public TCPInfoMoxa(int speed, string stopbit, EParity parity, int databits, IPEndPoint ipend, int commandPort, bool servermod)
            : base(ipend, servermod)
        {
            _ipendComand = new IPEndPoint(IPEnd.Address, 966);
            _rs232 = new RS232Info();
            _rs232.Speed = speed;
            _rs232.StopBit = stopbit;
            _rs232.Parity2 = parity;
            _rs232.DataBits = databits;
            // Going through nPortMoxa replaces the 966 set two lines above.
            nPortMoxa = commandPort;
        }

        public TCPInfoMoxa(int speed, string stopbit, EParity parity, int databits, string ipadr, int nport, int commandPort, bool servermod)
            : base(ipadr, nport, servermod)
        {
            _ipendComand = new IPEndPoint(IPEnd.Address, 966);
            _rs232 = new RS232Info();
            _rs232.Speed = speed;
            _rs232.StopBit = stopbit;
            _rs232.Parity2 = parity;
            _rs232.DataBits = databits;
            nPortMoxa = commandPort;
        }

        [System.ComponentModel.Browsable(false)]
        public IPEndPoint IPEndMoxa 
        {
            get 
            {
                // The address is synced on every read, so a changed data address carries over. The
                // same IPEndPoint instance is returned each time, so a caller that changes it
                // changes these settings.
                _ipendComand.Address = IPEnd.Address;
                return _ipendComand; 
            }
         }

        [System.ComponentModel.DisplayName("Порт команд")]
        public int nPortMoxa
        {
            get { return _ipendComand.Port; }
            set { _ipendComand.Port = value; }
        }

        [System.ComponentModel.Browsable(false)]
        public TCPInfo GetTCPInfoClient
        {
            // Builds a new TCPInfo on each call, always with the data port and the third argument
            // false.
            get { return new TCPInfo(IPAdr, nPort, false); }
        }

        [System.ComponentModel.Browsable(false)]
        public TCPInfo GetTCPInfoCommand
        {
            // Same host as the data endpoint but with the command port.
            get { return new TCPInfo(GetTCPInfoClient.IPAdr, nPortMoxa, false); }
        }

        [System.ComponentModel.DisplayName("Скорость")]
        public int Speed
        {
            // Values are passed straight to RS232Info with no checks here.
            get { return _rs232.Speed; }
            set { _rs232.Speed = value; }
        }

        [System.ComponentModel.DisplayName("Стоп биты")]
        public string StopBit
        {
            get { return _rs232.StopBit; }
            set { _rs232.StopBit = value; }
        }

        [System.ComponentModel.DisplayName("Чётность")]
        public EParity Parity
        {
            get { return _rs232.Parity2; }
            set { _rs232.Parity2 = value; }
        }

        [System.ComponentModel.DisplayName("Биты данных")]
        public int DataBits
        {
            get { return _rs232.DataBits; }
            set { _rs232.DataBits = value; }
        }
    }
}
