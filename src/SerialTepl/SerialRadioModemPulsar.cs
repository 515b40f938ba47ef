/*
 * Wraps a serial port whose far end is a radio modem that must dial a number before device traffic
 * can pass. Connect only opens the port and keeps the RadioModemPulsarInfo. The first SendArray
 * made while not dialled swaps in modem reply detection, one try and a 1000 ms wait, runs the
 * hang-up and dial sequence, then puts the caller's settings back. Calls made during dialling see
 * fRadioModemPulsarConnecting set and go straight to the base port. When device traffic gets no
 * reply, an "AT" probe that the modem answers marks the link as dropped, and SetConfig(null) hangs
 * up.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.IO.Ports;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SerialTepl
{
    public class SerialRadioModemPulsar : SerialPort
    {
        #region команды для работы с RadioModemPulsar

        private const string LineOff = "ATH0";
        private const string CommandON = "+++";
        private const string ConnectNumbe = "ATD";
        private const string OK = "OK";

        #endregion команды для работы с RadioModemPulsar

        /// <summary>
        /// Carriage return: appended to every command that GetByteCommand builds, and used to find
        /// where modem replies end.
        /// </summary>
        private const byte BEnd = 0x0d;

        /// <summary>
        /// True only after a dial reply parses as 49. It is cleared at the start of each dial, when
        /// the AT probe gets an answer, and after hang-up; SendArray dials whenever it is false.
        /// </summary>
        public bool RadioModemPulsarConnect = false;
        /// <summary>
        /// Set by SendArray for the length of a dial, so the nested SendArray calls in
        /// TryConnectRadioModemPulsar skip the dial logic and reach the base port.
        /// </summary>
        private bool fRadioModemPulsarConnecting = false;
        /// <summary>
        /// Holds the caller's FindE while the modem reply detector is swapped in, so it can be
        /// restored afterwards.
        /// </summary>
        private FindEnd FindEndDevaice;

        /// <summary>
        /// Set to -8 when a dial starts, and to 8 when the modem answers a dial with a number other
        /// than 49 or when Connect fails; nothing resets it on success.
        /// </summary>
        private short resultTryConnect;
        [Browsable(false)]
        public Int16 ResultTryConnect
        {
            get { return resultTryConnect; }
        }

        /// <summary>
        /// Connection settings, including ModemNumber, stored by Connect or SetConfig; dialling
        /// reads them, so one of those must run first.
        /// </summary>
        private RadioModemPulsarInfo _RadioModemPulsarinfo;

        /// <summary>
        /// Builds a command as ASCII bytes followed by a carriage return, e.g. "ATH0" becomes the
        /// five bytes 41 54 48 30 0D.
        /// </summary>
        private static byte[] GetByteCommand(string com)
        {
            byte[] B = Encoding.ASCII.GetBytes(com);
            var al = new ArrayList(B) {BEnd};
            B = (byte[]) al.ToArray(typeof (byte));
            return B;
        }

        /// <summary>
        /// Extracts a reply's text up to a carriage return and returns an empty string for null. A
        /// leading CR, plus an LF after it, is dropped when another CR follows. If the text
        /// contains "AT" it is treated as an echo, and the text between the first CR and the next
        /// one is returned instead: "ATD5\r49\r" has CRs at 4 and 7, so the result is "49".
        /// </summary>
        private string GetStringCommand(byte[] combyte)
        {
            // Ищем символ перевода строки  \r (0x0D)
            if (combyte != null)
            {
                var al = new ArrayList(combyte);
                int indxse = al.IndexOf(BEnd);
                // A reply that starts with CR, such as "\rOK\r", is stripped to "OK\r" so the
                // search below finds the real terminator.
                if (indxse == 0) //OK\r\r
                {
                    int ends = al.IndexOf(BEnd, 1);
                    if (ends > 0)
                    {
                        al.RemoveAt(0);
                        if (al.Count > 0)
                        {
                            if ((byte) al[0] == 0x0a)
                            {
                                al.RemoveAt(0); //OK\r\r\n\r\n
                            }
                        }
                        combyte = (byte[]) al.ToArray(typeof (byte));
                    }
                    indxse = al.IndexOf(BEnd);
                }

                Int32 first_index = 0;

                // The echo case is only tried when at least two bytes follow the first CR, the
                // least a second CR-ended line can take.
                if (combyte.Length - 2 > indxse)
                {
                    string val = Encoding.ASCII.GetString(combyte);
                    if (val.IndexOf("AT", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        int ends = al.IndexOf(BEnd, indxse + 2);
                        if (ends > 0)
                        {
                            first_index = indxse + 1;
                            indxse = ends;
                        }
                    }
                }

                return Encoding.ASCII.GetString(combyte, first_index, (indxse - first_index));
            }

            return string.Empty;
        }

        /// <summary>
        /// Counts a reply as success when its extracted text contains "OK" or the digit 0 anywhere,
        /// so "10" also passes.
        /// </summary>
        private bool AnswerIsOk(byte[] resivModem)
        {
            string result = GetStringCommand(resivModem);
            if ((result.IndexOf(OK, 0, StringComparison.OrdinalIgnoreCase) >= 0) ||
                (result.IndexOf("0", 0, StringComparison.OrdinalIgnoreCase) >= 0))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Brings the modem to a dialled link in two phases and returns RadioModemPulsarConnect. If
        /// not already linked, it sends "+++" (no CR) and then ATH0, for at most two rounds,
        /// stopping early on OK to both or on no reply to "+++". It then dials "ATD" plus
        /// ModemNumber up to two times. Each dial polls for a reply up to seven times, sending an
        /// empty array after a 1000 ms pause when nothing came back.
        /// </summary>
        private bool TryConnectRadioModemPulsar()
        {
            resultTryConnect = -8;
            byte[] BInt;
            byte[] receiveFromModem;
            string stringCommand;
            // установить соединение 
            if (RadioModemPulsarConnect == false)
            {
                FindE = FindEndRadioModemPulsar;
                for (int i = 0; i < 2; i++)
                {
                    BInt = Encoding.ASCII.GetBytes(CommandON);
                    receiveFromModem = SendArray(BInt);
                    if (receiveFromModem != null)
                    {
                        if (AnswerIsOk(receiveFromModem))
                        {
                            BInt = GetByteCommand(LineOff);
                            receiveFromModem = SendArray(BInt);
                            if ((receiveFromModem != null) && (AnswerIsOk(receiveFromModem)))
                            {
                                break;
                            }
                        }
                    }
                    else {
                        break;
                    }
                }
            }
            RadioModemPulsarConnect = false;
            string ATD = ConnectNumbe + _RadioModemPulsarinfo.ModemNumber;
            for (int b = 0; b < 2; b++)
            {
                BInt = GetByteCommand(ATD);
                receiveFromModem = SendArray(BInt);
                int provision = 0;
                do
                {
                    if (receiveFromModem != null)
                    {
                        stringCommand = GetStringCommand(receiveFromModem);
                        Int32 res;
                        try
                        {
                            try
                            {
                                // Non-numeric text ends this dial attempt through the break below;
                                // the outer loop may then dial once more.
                                res = Int32.Parse(stringCommand);
                            }
                            catch
                            {
                                RadioModemPulsarConnect = false;
                                break;
                            }
                            // 49 is the only answer that marks the link as up.
                            if (res == 49)
                            {
                                RadioModemPulsarConnect = true;

                                Logging.Logger.AddMessage("Соединились и выходим из do");
                                break;
                            }
                            // This branch and the fall-through below both set 8 and end the
                            // attempt, so every other number is handled alike.
                            if (res == 1)
                            {
                                if (b < 1)
                                {
                                    resultTryConnect = 8;
                                    break;
                                }
                            }
                            resultTryConnect = 8;
                            break;
                        }
                        catch (Exception ex)
                        {
                            Logging.Logger.AddMessage(ex);
                            Logging.Logger.AddMessage("receiveFromModem = " +
                                                      Encoding.ASCII.GetString(receiveFromModem));
                        }
                    }
                    else
                    {
                        // No reply yet: wait a second, then send an empty array and parse its
                        // reply on the next pass.
                        Thread.Sleep(1000);
                        BInt = new byte[] {};
                        receiveFromModem = SendArray(BInt);
                    }
                    provision++;
                } while ((provision != 7) && (!RadioModemPulsarConnect));
                if (RadioModemPulsarConnect)
                {
                    Logging.Logger.AddMessage("Соединились и выходим из for");
                    break;
                }
            }
            return RadioModemPulsarConnect;
        }

        /// <summary>
        /// Opens the underlying port through the base class and keeps ConInf as the modem settings;
        /// it does not dial. A ConInf that is not a RadioModemPulsarInfo closes the port again, and
        /// any failure sets ResultTryConnect to 8.
        /// </summary>
        public override bool Connect(object ConInf)
        {
            bool stat = base.Connect(ConInf);
            if (stat)
            {
                try
                {
                    _RadioModemPulsarinfo = (RadioModemPulsarInfo) ConInf;
                }
                catch
                {
                    stat = false;
                    SafeClose();
                }
            }
            if (!stat)
            {
                resultTryConnect = 8;
            }
            return stat;
        }

        /// <summary>
        /// Reply detector used as FindE during modem commands: returns 0 when the reply is complete
        /// and 1 to keep waiting. An empty reply waits. The first CR, skipping one at index 0, ends
        /// the reply, unless the text up to it equals the sent command (the echo), in which case a
        /// further CR is needed. After sending "ATH0\r", the reply "ATH0\r" waits and "ATH0\rOK\r"
        /// completes.
        /// </summary>
        private int FindEndRadioModemPulsar(string sbIn, string sbOut)
        {
            if (sbOut.Length > 0)
            {
                byte[] res = Encoding.ASCII.GetBytes(sbOut);
                var al = new ArrayList(res);
                int ends = al.IndexOf(BEnd, 0);
                if (ends == 0)
                {
                    ends = al.IndexOf(BEnd, 1);
                }
                if (ends > 0)
                {
                    string results = sbOut.Substring(0, ends + 1);
                    if (results == sbIn)
                    {
                        ends = al.IndexOf(BEnd, ends + 1);
                        if (ends > 0)
                        {
                            return 0;
                        }
                        else
                        {
                            return 1;
                        }
                    }
                    else
                    {
                        return 0;
                    }
                }
            }
            return 1;
        }


        public override byte[] SendArray(byte[] OutBytes)
        {
            // Nested calls from TryConnectRadioModemPulsar land here and talk to the modem
            // directly.
            if (fRadioModemPulsarConnecting)
            {
                return base.SendArray(OutBytes);
            }
            if (!(RadioModemPulsarConnect))
            {
                // Saves the caller's FindE, MaxRepeat and AfteTime and uses modem settings (one
                // try, 1000 ms) while dialling; all three are restored below even if dialling
                // throws.
                fRadioModemPulsarConnecting = true;
                FindEndDevaice = FindE;
                int maxRepeatDevaice = MaxRepeat;
                MaxRepeat = 1;
                int timeout = AfteTime;
                AfteTime = 1000;
                FindE = FindEndRadioModemPulsar;
                try
                {
                    RadioModemPulsarConnect = TryConnectRadioModemPulsar();
                }
                catch (Exception)
                {
                    RadioModemPulsarConnect = false;
                }
                FindE = FindEndDevaice;
                MaxRepeat = maxRepeatDevaice;
                AfteTime = timeout;
                fRadioModemPulsarConnecting = false;
            }
            if (RadioModemPulsarConnect)
            {
                // A null device reply may mean the radio link dropped. Probe the modem with "AT"
                // under modem settings; if it answers, clear the link flag so the next call dials
                // again. ret is still returned as null.
                byte[] ret = base.SendArray(OutBytes);
                if (ret == null)
                {
                    FindEndDevaice = FindE;
                    int maxRepeatDevaice = MaxRepeat;
                    MaxRepeat = 1;
                    FindE = FindEndRadioModemPulsar;
                    int timeout = AfteTime;
                    AfteTime = 1000;
                    byte[] BInt = null;
                    try
                    {
                        BInt = GetByteCommand("AT");
                        byte[] receiveFromModem = base.SendArray(BInt);
                        if (receiveFromModem != null)
                        {
                            RadioModemPulsarConnect = false;
                            Logging.Logger.AddMessage(
                                "RadioModemPulsar соединение оборвалось");
                        }
                        else
                        {
                        }
                    }
                    catch
                    {
                    }
                    FindE = FindEndDevaice;
                    MaxRepeat = maxRepeatDevaice;
                    AfteTime = timeout;
                }
                return ret;
            }
            return null;
        }

        /// <summary>
        /// Hangs up only when the port is open and a link was dialled. It waits 1000 ms, sends
        /// "+++", then ATH0; after OK it waits 3000 ms, otherwise it sends ATH0 once more.
        /// Exceptions are logged, and the link flag is cleared either way.
        /// </summary>
        private void DisconnectRadioModemPulsar()
        {
            fRadioModemPulsarConnecting = false;
            if (Connected)
            {
                if (RadioModemPulsarConnect)
                {
                    FindEndDevaice = FindE;
                    int maxRepeatDevaice = MaxRepeat;
                    FindE = FindEndRadioModemPulsar;
                    try
                    {
                        Thread.Sleep(1000);
                        byte[] Z = Encoding.ASCII.GetBytes(CommandON);
                        base.SendArray(Z);

                        Z = GetByteCommand(LineOff);
                        byte[] receiveFromModem = base.SendArray(Z);

                        if (receiveFromModem != null)
                        {
                            if (AnswerIsOk(receiveFromModem))
                            {
                                Thread.Sleep(3000);
                            }
                            else
                            {
                                base.SendArray(Z);
                            }
                        }
                        else
                        {
                            base.SendArray(Z);
                        }
                    }
                    catch (Exception ex)
                    {
                        Logging.Logger.AddMessage(ex);
                    }
                    FindE = FindEndDevaice;
                    MaxRepeat = maxRepeatDevaice;
                    RadioModemPulsarConnect = false;
                }
            }
        }

        /// <summary>
        /// A null ConfigInfo hangs up and then returns false. Only an object of exactly
        /// RadioModemPulsarInfo type is accepted: it becomes both the modem settings and rsInfo,
        /// and the port is reset to its speed, parity, stop bits and data bits. Any other type, or
        /// any exception, gives false.
        /// </summary>
        public override bool SetConfig(object ConfigInfo)
        {
            try
            {
                if (ConfigInfo == null)
                {
                    DisconnectRadioModemPulsar();
                }
                if ((ConfigInfo != null) && (ConfigInfo.GetType() == typeof (RadioModemPulsarInfo)))
                {
                    _RadioModemPulsarinfo = (RadioModemPulsarInfo) ConfigInfo;
                    rsInfo = (RS232Info) ConfigInfo;
                    bool stat = SetPort(rsInfo.Speed, rsInfo.Parity, rsInfo.StopBit, rsInfo.DataBits);
                    return stat;
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the stored modem settings, which stay null until Connect or SetConfig stores
        /// them.
        /// </summary>
        public override object GetConfig()
        {
            return _RadioModemPulsarinfo;
        }
    }
}
