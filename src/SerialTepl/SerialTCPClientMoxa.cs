/*
 * Opens two TCP connections to a remote serial port. The inherited SerialTCPClient carries device
 * data, and the tcpClient field carries command packets that include the baud parameter. Connect
 * opens the command connection, then the data connection, then sends three command packets;
 * FindEndMoxa recognises their replies by each packet's first byte, and any failure closes both
 * connections. MoxaBaude turns a baud rate into the parameter byte these packets carry, and
 * SetConfig resends the setup with a new rate.
 */
using System;
using System.ComponentModel;
using System.Net.Sockets;
using System.Text;

namespace SerialTepl
{
    #region MoxaBaude

    /// <summary>
    /// Maps a serial speed to its parameter byte by a linear search of BaudeRate: GetBaude(9600)
    /// gives 6, and a speed not in the table, such as 14400, gives 19.
    /// </summary>
    public class MoxaBaude
    {
        public static byte GetBaude(Int32 speed)
        {
            foreach (Baude BaudeItem in BaudeRate)
            {
                if (BaudeItem.Speed == speed)
                    return BaudeItem.MoxaParam;
            }
            return 19;
        }

        #region массив Baude

        /// <summary>
        /// Public and writable, so any change to it affects every later GetBaude call.
        /// </summary>
        public static Baude[] BaudeRate = new Baude[]
        {
            new Baude(300, 0),
            new Baude(600, 1),
            new Baude(1200, 2),
            new Baude(2400, 3),
            new Baude(4800, 4),
            new Baude(7200, 5),
            new Baude(9600, 6),
            new Baude(19200, 7),
            new Baude(38400, 8),
            new Baude(57600, 9),
            new Baude(115200, 10),
            new Baude(230400, 11),
            new Baude(150, 14),
            new Baude(134, 15),
            new Baude(110, 16),
            new Baude(75, 17),
            new Baude(50, 18),
        };

        #endregion
    }
    #endregion

    #region SerialTCPClientMoxa

    public class SerialTCPClientMoxa : SerialTCPClient
    {
        /// <summary>
        /// Command connection, replaced on every Connect with one that uses FindEndMoxa.
        /// </summary>
        private SerialTCPClient tcpClient;
        /// <summary>
        /// RX and TX start set and the other line flags clear; the flag properties below store each
        /// one as 1 or 0.
        /// </summary>
        private byte fDTR = 0;
        private byte fRTS = 0;
        private byte fRX = 1;
        private byte fTX = 1;
        private byte fFlowCTS = 0;
        private byte fFlowRTS = 0;

        /// <summary>
        /// Creates a placeholder command client, so SetConfig and Close have an object to use
        /// before Connect runs.
        /// </summary>
        public SerialTCPClientMoxa()
        {
            tcpClient = new SerialTCPClient
            {
                MaxRepeat = 1,
                History = History
            };
        }

        /// <summary>
        /// Opens the command connection, then the data connection, closing the command one if the
        /// data connection fails. It then sends three command packets with MaxRepeat 1 and a 5000
        /// ms wait; a null reply to any of them closes both connections and returns false. ConInf
        /// must be a TCPInfoMoxa or the cast throws.
        /// </summary>
        public override bool Connect(object ConInf)
        {

            tcpClient = new SerialTCPClient
            {
                FindE = FindEndMoxa,
                History = History
            };
            bool s;
            if (tcpClient.Connect(((TCPInfoMoxa) ConInf).GetTCPInfoCommand))
            {
                s = base.Connect(((TCPInfoMoxa) ConInf).GetTCPInfoClient);
                if (!s)
                {
                    tcpClient.Close();
                    return false;
                }
                // First packet: byte 1 holds the total length minus the two leading bytes, byte 2
                // the baud parameter, then come fixed bytes and the machine name at one byte per
                // character. A name "PC1" gives 13 bytes, with byte 1 = 11.
                byte[] Message = new byte[10 + Environment.MachineName.Length];
                Message[0] = 0x2c;
                Message[1] = ((byte) (Message.Length - 2));
                Message[2] = MoxaBaude.GetBaude(((TCPInfoMoxa) ConInf).Speed);
                Message[3] = 0x03;
                Message[4] = 0x00;
                Message[5] = 0x00;
                Message[6] = 0x00;
                Message[7] = 0x00;
                Message[8] = 0x00;
                Message[9] = 0x00;
                for (Int32 k = 10; k < Message.Length; k++)
                    Message[k] = ((byte) Environment.MachineName[k - 10]);
                tcpClient.MaxRepeat = 1;
                Int32 timeout = tcpClient.AfteTime;
                tcpClient.AfteTime = 5000;
                Message = tcpClient.SendArray(Message);
                if (Message == null)
                {
                    Close();
                    return false;
                }
                Message = new byte[] {0x30, 0x01, 0x10};
                Message = tcpClient.SendArray(Message);
                if (Message == null)
                {
                    Close();
                    return false;
                }
                Message = new byte[] {0x18, 0x02, 0x00, 0x00};
                Message = tcpClient.SendArray(Message);
                if (Message == null)
                {
                    Close();
                    return false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Judges a reply complete by the first sent byte: 0x2c needs exactly 9 reply bytes, while
        /// 0x10, 0x18 and 0x30 need "OK" at reply positions 1 and 2. Any other case, an empty
        /// reply, or an exception such as one from an empty request returns 1 to keep waiting.
        /// </summary>
        public Int32 FindEndMoxa(String sbIn, String sbOut)
        {
            try
            {
                byte[] resOut = Encoding.ASCII.GetBytes(sbOut);
                byte[] resIn = Encoding.ASCII.GetBytes(sbIn);
                if (resOut.Length != 0)
                {
                    switch (resIn[0])
                    {
                        case 0x2c:
                            if (resOut.Length == 9)
                            {
                                return 0;
                            }
                            break;
                        case 0x10:
                        case 0x18:
                        case 0x30:
                            if (resOut.Length >= 3)
                            {
                                if ((resOut[1] == 'O') && (resOut[2] == 'K'))
                                {
                                    return 0;
                                }
                            }
                            break;
                    }
                }
                return 1;
            }
            catch
            {
                return 1;
            }
        }

        /// <summary>
        /// Resends the two fixed packets, then a 0x10 packet with the new baud parameter. Replies
        /// are not checked, so it returns true whenever the command connection is up and ConfigInfo
        /// is not null.
        /// </summary>
        public override bool SetConfig(object ConfigInfo)
        {
            if (tcpClient.Connected && ConfigInfo != null)
            {
                byte[] Message = new byte[] {0x30, 0x01, 0x10};
                Message = tcpClient.SendArray(Message);
                Message = new byte[] {0x18, 0x02, 0x00, 0x00};
                Message = tcpClient.SendArray(Message);
                Message = new byte[] {0x10, 0x02, MoxaBaude.GetBaude(((TCPInfoMoxa) ConfigInfo).Speed), 0x03};
                Message = tcpClient.SendArray(Message);
                return true;
            }
            return false;
        }

        [Browsable(false)]
        public Boolean DTR
        {
            get { return (fDTR == 1); }
            set { fDTR = (value == true) ? (byte) 1 : (byte) 0; }
        }

        [Browsable(false)]
        public Boolean RTS
        {
            get { return (fRTS == 1); }
            set { fRTS = (value == true) ? (byte) 1 : (byte) 0; }
        }

        [Browsable(false)]
        public Boolean RX
        {
            get { return (fRX == 1); }
            set { fRX = (value == true) ? (byte) 1 : (byte) 0; }
        }

        [Browsable(false)]
        public Boolean TX
        {
            get { return (fTX == 1); }
            set { fTX = (value == true) ? (byte) 1 : (byte) 0; }
        }

        [Browsable(false)]
        public Boolean FCTS
        {
            get { return (fFlowCTS == 1); }
            set { fFlowCTS = (value == true) ? (byte) 1 : (byte) 0; }
        }

        [Browsable(false)]
        public Boolean FRTS
        {
            get { return (fFlowRTS == 1); }
            set { fFlowRTS = (value == true) ? (byte) 1 : (byte) 0; }
        }

        /// <summary>
        /// Closes the data connection, then the command connection if it is still open.
        /// </summary>
        public override void Close()
        {
            if (tcpClient != null)
            {
                base.Close();
                if (tcpClient.Connected)
                {
                    tcpClient.Close();
                }
            }
        }
    }

    #endregion
}
