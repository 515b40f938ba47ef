/*
 * Opens a serial transit channel through a device reached over TCP. Connect connects the base TCP
 * client to the endpoint from a MindInfo, sends a text command carrying the serial settings and a
 * CRC, waits, and accepts the link only when the reply begins with "OK". Close sends a plain
 * transit-off command, consumes any reply and then closes the base connection. The CRC routine
 * builds the check code for the connect command and is also available to subclasses.
 */
using System;
using System.Text;
using System.Threading;
using System.Net.Sockets;
using Logging;

namespace SerialTepl
{
    public class SerialTCPMindClient : SerialTCPClient
    {
        private const string TRANSIT_OFF = "{0},TRANSIT_OFF{1}\n\n";

        /// <summary>
        /// Holds the settings from the last MindInfo passed to Connect; null until one has been
        /// given.
        /// </summary>
        private MindInfo mindInfo;

        #region Подсчет контрольной суммы

        /// <summary>
        /// Computes the CRC over buffer[index..index+count). The register starts at 0x40FF and each
        /// byte is XORed in. The register is then shifted right eight times, XORing 0xA001 whenever
        /// the bit shifted out was 1. The final GetBytes, Reverse and ToUInt16 swap the two bytes
        /// whatever the platform byte order, so a register of 0x1234 is returned as 0x3412.
        /// </summary>
        protected ushort crc16(byte[] buffer, int index, int count)
        {
            var c16bit = (ushort)0x40FF;
            for (int i = index; i < index + count; i++)
            {
                c16bit = (ushort)(c16bit ^ buffer[i]);
                for (int j = 0; j < 8; j++)
                {
                    bool hb = ((c16bit & 0x0001) == 0x0001);
                    // Integer division of the unsigned value by 2 is a one-bit right shift; bit 0
                    // was saved in hb just before.
                    c16bit /= 2;
                    if (hb)
                        c16bit = (ushort)(c16bit ^ 0xA001);
                }
            }
            byte[] tmp = BitConverter.GetBytes(c16bit);
            Array.Reverse(tmp);
            return BitConverter.ToUInt16(tmp, 0);
        }

        protected ushort crc16(byte[] buffer)
        {
            // Whole-array overload; the buffer must not be null because its Length is read.
            return crc16(buffer, 0, buffer.Length);
        }

        #endregion


        public override bool Connect(object ConInf)
        {
            Logger.AddMessage("[SerialTCPMindClient][Connect]++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++");
            // A reconnect of the base passes the plain TCP info back in; the stored MindInfo is
            // then used again, and the channel command is sent anew.
            mindInfo = ConInf as MindInfo ?? mindInfo;

            // With no settings stored, nothing is connected and the base is not touched.
            if (mindInfo == null)
            {
                return false;
            }

            MindInfo inf = mindInfo;
            // The data endpoint is always opened with the second argument false, whatever MindInfo
            // holds.
            TCPInfo tcpinfo = new TCPInfo(inf.IPEnd, false);
            if (!base.Connect(tcpinfo))
            {
                return false;
            }
            try
            {
                int speed = 0;
                // The baud rate is sent as an index from 300 → 1 up to 115200 → 10, and any other
                // rate leaves 0. The command then reads
                // "00000000,TRANZIT_ON=0;CAN;index;Databit;Flowcontrol;Stopbit-1". It is followed
                // by its CRC in uppercase hex without leading zeros, so 0x0ABC appends "ABC", and
                // ends with two newlines.
                switch (mindInfo.Speed)
                {
                    case 300: speed = 1;
                        break;
                    case 600: speed = 2;
                        break;
                    case 1200: speed = 3;
                        break;
                    case 2400: speed = 4;
                        break;
                    case 4800: speed = 5;
                        break;
                    case 9600: speed = 6;
                        break;
                    case 19200: speed = 7;
                        break;
                    case 38400: speed = 8;
                        break;
                    case 57600: speed = 9;
                        break;
                    case 115200: speed = 10;
                        break;
                }
                //формируем к команду без crc
                string str = String.Format("{0},TRANZIT_ON={1};{2};{3};{4};{5};{6}", "00000000", 0, mindInfo.CAN, speed, mindInfo.Databit, mindInfo.Flowcontrol, mindInfo.Stopbit - 1);
                //считаем код
                ushort code = crc16(Encoding.ASCII.GetBytes(str));
                //добавляем код
                str = String.Format("{0}{1}\n\n", str, code.ToString("X"));
                //получаем бинарные данные
                byte[] buff = Encoding.ASCII.GetBytes(str);
                //записываем с порт
                stream.Write(buff, 0, buff.Length);
                //порт должен подняться
                Thread.Sleep(3000);

                // After the 3 s pause a single read of up to 1024 bytes is made, so the whole
                // reply is expected to arrive in one piece.
                byte[] arr = new byte[1024];
                int nread = 0;
                try
                {
                    // An IOException here is ignored, which leaves nread at 0, so Connect returns
                    // false without logging.
                    nread = stream.Read(arr, 0, arr.Length);
                }
                catch (System.IO.IOException)
                {
                }
                catch (Exception excepion)
                {
                    Logger.AddMessage(excepion);
                }
                if (nread > 0)
                {
                    //поймали данные
                    byte[] buffer = new byte[nread];
                    for (int i = 0; i < nread; i++)
                    {
                        buffer[i] = arr[i];
                    }
                    string mes = Encoding.ASCII.GetString(buffer);

                    // Only a reply whose ASCII text begins with "OK" counts as success.
                    return mes.StartsWith("OK");
                }
                else
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                Logger.AddMessage(e);
                return false;
            }
        }

        /// <summary>
        /// Unlike the connect command, the transit-off command carries no prefix and no CRC. Errors
        /// while sending or reading are logged, and base.Close runs in every case.
        /// </summary>
        public override void Close()
        {
            try
            {
                //формируем к команду без crc
                string str = "TRANSIT_OFF\n\n";
                //получаем бинарные данные
                byte[] buff = Encoding.ASCII.GetBytes(str);
                //записываем с порт
                stream.Write(buff, 0, buff.Length);
                Thread.Sleep(3000);

                // Any reply is read and decoded, but it does not change what Close does.
                byte[] arr = new byte[1024];
                int nread = 0;
                try
                {
                    nread = stream.Read(arr, 0, arr.Length);
                }
                catch (System.IO.IOException)
                {
                }
                catch (Exception excepion)
                {
                    Logger.AddMessage(excepion);
                }
                if (nread > 0)
                {
                    //поймали данные
                    byte[] buffer = new byte[nread];
                    for (int i = 0; i < nread; i++)
                    {
                        buffer[i] = arr[i];
                    }
                    string mes = Encoding.ASCII.GetString(buffer);
                }
            }
            catch (Exception e)
            {
                Logger.AddMessage(e);
            }

            base.Close();
            Logger.AddMessage("[SerialTCPMindClient][Close]--------------------------------------------------------------------");
        }

        /// <summary>
        /// Reports success without storing or applying anything.
        /// </summary>
        public override bool SetConfig(object ConfigInfo)
        {
            return true;
        }

    }


}
