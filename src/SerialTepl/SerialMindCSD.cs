/*
 * Opens a GSM data call through SerialGSM, then sends the remote device a text command, ending in
 * a hex CRC16, that switches it into transit mode with given serial settings. Close sends
 * "TRANSIT_OFF" while a call is up. MindCSDInfo is turned into a GSMInfo for the base class. In
 * Connect the command goes through SerialGSM.SendArray with FindEndMindCSD installed. Since no
 * call is up yet, that call dials first with its own reply settings, puts FindEndMindCSD back and
 * only then sends the command. A reply starting with "OK" makes Connect succeed.
 */
using System;
using Logging;

namespace SerialTepl
{
	public class SerialMindCSD : SerialGSM
    {
        /// <summary>
        /// Старый делегат определения конца ответа
        /// </summary>
        private FindEnd FindEndDevaice;

        /// <summary>
        /// Конфигурация порта
        /// </summary>
        private GSMInfo _gsminfo;
        /// <summary>
        /// _gsminfo and FindEndDevaice here are separate from SerialGSM's private fields of the
        /// same names. Dialing reads SerialGSM's copy, which base.Connect and base.SetConfig fill;
        /// Connect and SetConfig here hand this class's copy on to them.
        /// </summary>
        private MindCSDInfo _mindCsdInfo;

        /// <summary>
        /// Builds a new GSMInfo from the port and dial fields on each call; the CAN fields and
        /// PasswordMind stay only in _mindCsdInfo.
        /// </summary>
        private GSMInfo getGsmInfoFromMindCsdInfo(MindCSDInfo info)
        {
            return new GSMInfo(
                info.PortName,
                info.Speed,
                info.StopBit,
                info.Parity,
                info.Tel_Number,
                info.TimeOutAnswer,
                info.TimeOutAfter,
                info.MaxRepeat,
                info.DataBit);
        }

        /// <summary>
        /// Computes a bitwise reflected CRC16 with polynomial 0xA001 over count bytes from index,
        /// starting from 0x40BF. The last three steps swap the result's two bytes on a
        /// little-endian machine, so 0x1234 becomes 0x3412.
        /// </summary>
        protected ushort crc16(byte[] buffer, int index, int count)
        {
            ushort wCrc = 0x40BF;

            for (int i = index; i < index + count; i++)
            {
                wCrc ^= buffer[i];
                for (int j = 0; j < 8; j++)
                {
                    bool lsb = ((wCrc & 0x1) == 1);
                    wCrc >>= 1;
                    if (lsb) wCrc ^= 0xa001;
                }
            }
            byte[] wCrcB = System.BitConverter.GetBytes(wCrc);
            Array.Reverse(wCrcB);
            return System.BitConverter.ToUInt16(wCrcB, 0);
        }

        protected ushort crc16(byte[] buffer)
        {
            // Covers the whole buffer; a null buffer throws on buffer.Length.
            return crc16(buffer, 0, buffer.Length);
        }

        /// <summary>
        /// Набор номера
        /// </summary>
        /// <returns></returns>
        public override bool Connect(object ConInf)
        {
            // Accepts only an exact MindCSDInfo; anything else, null included, returns false
            // before the port is touched.
            if (ConInf != null && ConInf.GetType() == typeof(MindCSDInfo))
            {
                _mindCsdInfo = (MindCSDInfo)ConInf;
            }
            else
            {
                return false;
            }
            _gsminfo = getGsmInfoFromMindCsdInfo((MindCSDInfo)ConInf);
            // Only opens the port; the call itself is dialed by the first SendArray below.
            bool result = base.Connect(_gsminfo);
            if (!result)
                return false;

            try
            {
                int investSpeedCan = 0;
                // Maps the CAN baud rate to a code from 1 to 10, so 9600 gives 6; any other rate
                // leaves 0.
                switch (_mindCsdInfo.SpeedCAN)
                {
                    case 300:
                        investSpeedCan = 1;
                        break;
                    case 600:
                        investSpeedCan = 2;
                        break;
                    case 1200:
                        investSpeedCan = 3;
                        break;
                    case 2400:
                        investSpeedCan = 4;
                        break;
                    case 4800:
                        investSpeedCan = 5;
                        break;
                    case 9600:
                        investSpeedCan = 6;
                        break;
                    case 19200:
                        investSpeedCan = 7;
                        break;
                    case 38400:
                        investSpeedCan = 8;
                        break;
                    case 57600:
                        investSpeedCan = 9;
                        break;
                    case 115200:
                        investSpeedCan = 10;
                        break;
                };

                // With CAN 1, rate 9600, 8 data bits and 1 stop bit, the text after the password
                // is ",TRANZIT_ON=0;1;6;8;0;0", since stop bits are sent minus one. The CRC of
                // this ASCII text is then appended in uppercase hex without leading zeros,
                // followed by two LFs.
                var txt =
                    String.Format(
                        "{0},TRANZIT_ON={1};{2};{3};{4};{5};{6}",
                        _mindCsdInfo.PasswordMind,
                        0,
                        _mindCsdInfo.CAN,
                        investSpeedCan,
                        _mindCsdInfo.DatabitCAN,
                        0,
                        (_mindCsdInfo.StopbitCAN - 1)
                        );
                var crc = crc16(System.Text.Encoding.ASCII.GetBytes(txt));
                txt = String.Format("{0}{1}\n\n", txt, crc.ToString("X"));

                byte[] GSMByteCommand = System.Text.Encoding.ASCII.GetBytes(txt);
                byte[] resivGSM = new byte[0];
                try
                {
                    // Sets FindEndMindCSD only for this exchange and restores it in finally. An
                    // ignored IOException leaves resivGSM empty, so Connect returns false.
                    FindEndDevaice = FindE;
                    FindE = new FindEnd(FindEndMindCSD);
                    resivGSM = base.SendArray(GSMByteCommand);
                }
                catch (System.IO.IOException)
                {
                }
                catch (Exception ex)
                {
                    Logger.AddMessage(ex);
                }
                finally
                {
                    FindE = FindEndDevaice;
                }
                if (resivGSM == null || resivGSM.Length == 0)
                    return false;
                String ans = System.Text.Encoding.ASCII.GetString(resivGSM);
                // Succeeds only if the reply text starts with "OK".
                result = ans.StartsWith("OK");
            }
            catch (Exception ex)
            {
                Logger.AddMessage(ex);
            }

            return result;
        }

        /// <summary>
        /// Синхронизация
        /// </summary>
        /// <param name="sbIn">Строка данных "sbIn"</param>
        /// <param name="sbOut">Буфер "sbOut"</param>
        /// <returns>0-больше байтов не ждем. 1- хотим еще получить в буфер "sbOut"</returns>
        private int FindEndMindCSD(string sbIn, string sbOut)
        {

            // Keeps reading until at least two characters have arrived and the buffer starts with
            // "OK"; any other reply is never reported complete here.
            if (sbOut.Length <= 1)
                return 1;
            return (sbOut.StartsWith("OK") ? 0 : 1);
        }

        public override void Close()
        {
            // Acts only while a call is up: "TRANSIT_OFF" and two LFs go through
            // SerialGSM.SendArray with the current FindE. Errors are logged or ignored, so
            // base.Close always runs.
            if (GSMConnect)
            {
                try
                {
                    byte[] GSMByteCommand = System.Text.Encoding.ASCII.GetBytes("TRANSIT_OFF\n\n");
                    byte[] resivGSM = new byte[0];
                    try
                    {
                        resivGSM = base.SendArray(GSMByteCommand);
                    }
                    catch (System.IO.IOException)
                    {
                    }
                    catch (Exception ex)
                    {
                        Logger.AddMessage(ex);
                    }
                    if (resivGSM != null && resivGSM.Length > 0)
                    {
                        string ans = System.Text.Encoding.ASCII.GetString(resivGSM);
                    }
                }
                catch (Exception ex)
                {
                    Logger.AddMessage(ex);
                }


            }
            base.Close();
        }

        /// <summary>
        /// Установка конфигурации порта   
        /// </summary>
        /// <param name="ConfigInfo">Конфигурация порта</param>
        /// <returns></returns>
        public override bool SetConfig(Object ConfigInfo)
        {
            try
            {
                // A null config hangs up through DisconnectGSM and returns false. An exact
                // MindCSDInfo is stored and converted, and the resulting GSMInfo configures the
                // port through SerialGSM.SetConfig.
                if (ConfigInfo == null)
                {
                    DisconnectGSM();
                }
                if (ConfigInfo != null && ConfigInfo.GetType() == typeof(MindCSDInfo))
                {
                    _mindCsdInfo = (MindCSDInfo)ConfigInfo;
                    _gsminfo = getGsmInfoFromMindCsdInfo((MindCSDInfo)ConfigInfo);

                    bool result = base.SetConfig(_gsminfo);
                    return result;
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Получение конфигурации порта 
        /// </summary>
        /// <returns></returns>
        public override Object GetConfig()
        {
            // Returns the MindCSDInfo rather than the derived GSMInfo, so the value can be passed
            // back to this class's SetConfig or Connect.
            return _mindCsdInfo;
        }
	}
}
