/*
 * Exchanges request and response datagrams with one remote endpoint taken from a TCPInfo. Connect
 * only creates the UdpClient and sets the connected flag. SendArray sends the request, gathers
 * incoming datagrams until _FindE reports a complete reply or the wait time runs out, and repeats
 * this up to MaxRepeat times. Nothing is read outside SendArray: CanRead is always 0 and ReadBytes
 * returns null. A failed send or an unexpected error clears the connected flag, which Connected
 * exposes.
 */
using System;
using System.Collections.Generic;
using Logging;
using System.Net.Sockets;
using System.Net;

namespace SerialTepl
{
    /// <summary>
    /// UDP обмен
    /// </summary>
    public class SerialUDP : SerialPortBase
    {
        /// <summary>
        /// Created by Connect and released by Close; it has no remote host of its own, and its
        /// local port is bound implicitly by the first Send.
        /// </summary>
        private UdpClient udp;
        private TCPInfo info;
        /// <summary>
        /// Set only by Connect; cleared by Close and by SendArray when a send or the exchange
        /// fails.
        /// </summary>
        private bool fConnect = false;
        public SerialUDP()
        {
        }

        #region SerialPortInterface Members

        public override bool Connect(object ConInf)
        {
            try
            {
                info = ConInf as TCPInfo;
                if (info == null)
                {
                    return false;
                }
                
                // Reconnecting disposes the previous client first, so only one socket is held.
                if (fConnect) Close();

                // The destination is passed on every Send, so a later SetConfig changes where
                // requests go without reconnecting.
                udp = new UdpClient();
                fConnect =true;
                return true;

            }
            catch
            {
                return false;
            }
        }

        public override bool SetConfig(object ConfigInfo)
        {
            try
            {
                // A wrong argument type overwrites info with null and returns false. The next
                // SendArray then throws in Send, which is logged as a transmit error and clears
                // the connection.
                info = ConfigInfo as TCPInfo;
                if (info == null)
                {
                    return false;
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        public override object GetConfig()
        {
            return info;
        }

        public override int TypeConnect
        {
            get { return 13; }
        }

        public override int CanRead
        {
            get { return 0; } // не шлют ничего, во истину демоны
        }

        public override byte[] ReadBytes(int cnt)
        {
            return null;
        }
        /// <summary>
        /// Послать запрос и получить ответ
        /// </summary>
        /// <param name="OutBytes">Запрос</param>
        /// <returns>Ответ</returns>
        public override byte[] SendArray(byte[] OutBytes)
        {
            byte[] Result = new byte[0];
            int repret = 0;
            bool fres = false;
            string sender = "";
            string ser = "";
            byte[] InBytes = new byte[1024];
            IPEndPoint rep = new IPEndPoint(IPAddress.Any, 0);
            if (fConnect)
            {
                // часть байт
                for (int i = 0; i < OutBytes.Length; i++)
                {
                    // Each byte maps to one char in the range 0–255, so _FindE sees the raw
                    // request bytes as text.
                    sender += Convert.ToChar(OutBytes[i]);
                }
                try
                {
                    udp.Client.ReceiveTimeout = AfteTime;
                    bool soe;
                    do
                    {
                        soe = false;
                        LastTimeWrite = DateTime.Now;
                        try
                        {
                            // The BefoTime pause comes before every attempt, retries included.
                            System.Threading.Thread.Sleep(BefoTime);
                            udp.Send(OutBytes, OutBytes.Length, info.IPAdr, info.nPort);
                            if (OutBytes.Length > 0) ChangePinState(Pin.TXD, PinState.Blink);
                        }
                        catch (Exception Er)
                        {
                            Logger.AddMessage("Ошибка передачи UDP : " + Er.Message);
                            soe = true;
                        }
                        // WriteBytesEvent fires even when the send threw.
                        WriteBytesEvent(OutBytes);
                        // repret counts attempts, not replies: with MaxRepeat 3 the request goes
                        // out at most three times.
                        repret++; //на маждый запрос не больше MaxRepeat ответов!!!
                        // если была передача сообщения то ждем ответа
                        if (!soe) // Начало блока обработки ответшного сообщения
                        {
                            ser = "";
                            try
                            {
                                IPEndPoint l = (IPEndPoint)udp.Client.LocalEndPoint;
                                udp.Client.ReceiveTimeout = AfteTime;
                                DateTime iii = DateTime.Now;
                                List<byte> obyt = new System.Collections.Generic.List<byte>();
                                // A reply may arrive split over several datagrams. They are
                                // appended to obyt, and the whole text is checked again after each
                                // one. The loop ends on NoError, or once AfteTime ms have passed
                                // since the first Receive.
                                do
                                {
                                    // Datagrams are accepted from any sender. Because
                                    // ReceiveTimeout is AfteTime, a silent peer makes Receive
                                    // throw after that time.
                                    InBytes = udp.Receive(ref rep);
                                    obyt.AddRange(InBytes);
                                    // часть байт
                                    ser = "";
                                    foreach (byte b in obyt.ToArray())
                                    {
                                        ser += Convert.ToChar(b);
                                    }
                                    if (InBytes != null && InBytes.Length > 0) ChangePinState(Pin.RXD, PinState.Blink);

                                    fres = _FindE(sender, ser) == ErrorFindEnd.NoError;

                                } while (!fres && (new TimeSpan(DateTime.Now.Ticks - iii.Ticks)).TotalMilliseconds < AfteTime);
                                InBytes = obyt.ToArray();
                            }
                            catch (Exception E)
                            {
                                string s = E.Message;
                                // Any receive exception, including that timeout, discards what
                                // obyt had gathered and leaves an empty reply for this attempt.
                                InBytes = new byte[0];
                            }
                            ser = "";
                            foreach (byte b in InBytes)
                            {
                                ser += Convert.ToChar(b);
                            }
                            // Checked again here because the catch path skips the check inside the
                            // loop.
                            fres = _FindE(sender, ser) == ErrorFindEnd.NoError;
                            // Whatever arrived is reported through ReadBytesEvent, whether
                            // complete or not.
                            if (ser.Length > 0)
                            {
                                byte[] by = new byte[ser.Length];
                                for (int i = 0; i < ser.Length; i++)
                                {
                                    by[i] = Convert.ToByte(ser[i]);
                                }
                                ReadBytesEvent(by);
                            }
                        }
                    } while (repret < MaxRepeat && !fres); // Конец блока обработки ответного сообщения
                    // On success the whole gathered buffer is returned, which may span several
                    // datagrams.
                    if (fres) // обработали норм ответ
                    {
                        return InBytes;
                    }
                    else
                    {
                        // soe reflects only the last attempt. A reply timeout alone returns null
                        // but leaves the link marked connected.
                        if (soe) // ошибка передачи сообщения - повторные попытки не имеют смысла
                        {
                            fConnect = false;
                        }
                        return null;
                    }
                }
                catch (Exception E)
                {
                    Logger.AddMessage(E);
                    fConnect = false; // соединение разорвано ?
                    return null;
                }
            }
            else return null;
        }

        public override void Close()
        {

            // The flag is cleared before the socket is shut down, so a second call does nothing.
            if (fConnect)
            {
                fConnect = false;
                udp.Client.Shutdown(SocketShutdown.Both);
                udp.Close();
            }
        }

        public override bool Connected
        {
            get { return fConnect; }
        }

        #endregion
    }
}
