/*
 * Dials a remote number over an AT-command modem on this serial port and carries data through the
 * call. SendArray is the entry point. When no call is up, it swaps in FindEndGSM, one try and a
 * 4000 ms wait, runs TryConnectGSM, then restores the saved settings; fGSMConnecting routes the
 * dialer's own SendArray calls straight to the base port. TryConnectGSM resets the modem, asks for
 * numeric replies without echo, dials up to twice and acts on the numeric result code. With
 * GSMConnect set, payloads pass to the base port, and an empty reply triggers an "AT" probe that
 * can clear the flag so the next send redials.
 */
using System;
using System.Collections;
using System.IO.Ports;
using System.Threading;
using Logging;

namespace SerialTepl
{
    /// <summary>
    /// Класс, реализующий перемещение по меню удаленного устройства GSM
    /// </summary>
    public class SerialGSM : SerialPort
    {
        /// <summary>
        /// Команда перезагрузки модема (возврат к профилю по умолчанию)
        /// </summary>
        private const string ResetModem = "ATZ";

        /// <summary>
        /// Команда для разрыва соединения
        /// </summary>
        private const string LineOff = "ATH0";

        /// <summary>
        /// Команда для перехода в командный режим
        /// </summary>
        private const string CommandON = "+++";

        /// <summary>
        /// Команда набора номера
        /// </summary>
        private const string ConnectNumbe = "ATD";

        /// <summary>
        /// Команда отключения отображения команд в ответе
        /// </summary>
        private const string EchoOFF = "ATE0";

        /// <summary>
        /// Команда отключения буквенного или цифрового кода ответа  (ответы "0", "1", "2", "3")   
        /// </summary>
        private const string AnswerNumbeON = "ATV0";

        /// <summary>
        /// Команда для переустановки сетевого оборудования
        /// </summary>
        private const string ResetNet = "AT+CFUN=1,1";

        /// <summary>
        /// Команда отключения контроля передачи RTS/CTS
        /// </summary>
        private const string OffFlowControl = @"AT\Q0";

        /// <summary>
        /// Команда запроса регистрации встевом оборудовании
        /// </summary>
        private const string GetNet = "AT+CREG?";
        /// <summary>
        /// Удачный ответ
        /// </summary>
        private const string OK = "OK";

        /// <summary>
        /// Сообщение о запуске сетевого оборудования
        /// </summary>
        private const string SYSSTART = "^SYSSTART";

        /// <summary>
        /// Сообщение положительного ответа о присутствии модема в сетевом оборудовании
        /// </summary>
        private const string CREG = "+CREG: 0,1";

        /// <summary>
        /// Символ окончания посылки
        /// </summary>
        private const byte BEnd = 0x0D;

        /// <summary>
        /// Статус соединения
        /// </summary>
        public bool GSMConnect = false;
        /// <summary>
        /// Соединение устанавливается
        /// </summary>
        private bool fGSMConnecting = false;
        /// <summary>
        /// Старый делегат определения конца ответа
        /// </summary>
        private FindEnd FindEndDevaice;

        /// <summary>
        /// Код завершения операции подключения
        /// </summary>
        private short resultTryConnect=0;

        /// <summary>
        /// Конфигурация порта
        /// </summary>
        private GSMInfo _gsminfo;

        /// <summary>
        /// Код завершения операции подключения
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public short ResultTryConnect
        {
            // Holds a Code value cast to short. TryConnectGSM starts each dial at
            // SomethingWentWrong and overwrites it on its failure paths, and Connect sets
            // InfoConnectIsBad.
            get { return resultTryConnect; }
        }

       /// <summary>
       /// Переводим строковую команду к массиву байт
       /// </summary>
       /// <param name="com">Команда</param>
       /// <returns>Массив байтов</returns>
        private static byte[]  GetByteCommand(string com)
        {
            // Appends CR LF to the ASCII text, so "ATZ" becomes the five bytes 41 54 5A 0D 0A. The
            // escape "+++" is sent elsewhere as raw bytes without this terminator.
            byte[] GSMBytes = System.Text.Encoding.ASCII.GetBytes(com);
            ArrayList myAL = new ArrayList(GSMBytes);
            myAL.Add((byte)0x0D);
            myAL.Add((byte)0x0A);
            GSMBytes = (byte[])myAL.ToArray(typeof(byte));
            return GSMBytes;
        }

        /// <summary>
        /// Переводим массив байт к строковой команде
        /// </summary>
        /// <param name="combyte">Массив байтов</param>
        /// <returns>Команда ввиде строки</returns>
        private string  GetStringCommand(byte[] combyte)
        {
            // Null yields an empty string, so the polling loops in TryConnectGSM see no match on a
            // missed reply.
            if (combyte==null)
                return string.Empty;
            ArrayList myAL = new ArrayList(combyte);
            // Works from the first CR (BEnd). A reply needs at least one, since with none indEnd
            // is -1 and the final GetString is given a negative count.
            int indEnd = myAL.IndexOf((byte)BEnd);
            // A reply that opens with CR, such as CR LF "1" CR LF, loses that CR and a following
            // LF when a second CR exists, leaving "1" CR LF with indEnd 1. With no second CR the
            // list is unchanged and the result is usually empty.
            if (indEnd == 0)
            {
                int indEnd2 = myAL.IndexOf((byte)BEnd,1);
                if (indEnd2 > 0)
                {
                    myAL.RemoveAt(0);
                    if (myAL.Count > 0)
                        if ((byte)myAL[0] == 0x0A)
                            myAL.RemoveAt(0);
                    combyte = (byte[])myAL.ToArray(typeof(byte));
                }
                indEnd = myAL.IndexOf((byte)BEnd);
            }
            int RazmStart = 0;
            // When more than two bytes follow the first CR and the text holds "AT", the first line
            // is taken as an echoed command and the next CR-terminated line is returned instead.
            // Trace "AT" CR LF "OK" CR LF: the first CR is at 2, and the next CR, searched from 4,
            // is at 6. Bytes 3 to 5 give LF "OK", so the leading LF stays in the result.
            if (combyte.Length - 2 > indEnd)
            {
                string strtmp = System.Text.Encoding.ASCII.GetString(combyte);
                if (strtmp.IndexOf("AT") >= 0)
                {
                    int indEnd2 = myAL.IndexOf((byte)BEnd, indEnd + 2);
                    if (indEnd2 > 0)
                    {
                        RazmStart = indEnd + 1;
                        indEnd = indEnd2;
                    }

                }
            }
            // Takes the bytes from RazmStart up to, but not including, the chosen CR, so "1" CR LF
            // gives "1".
            return System.Text.Encoding.ASCII.GetString(combyte, RazmStart, indEnd - RazmStart);
        }

        /// <summary>
        /// Проверяем ответ на положительный
        /// </summary>
        /// <param name="resivGSM">Полученный массив байтов</param>
        /// <returns>Признак положительного ответа или нет</returns>
        private bool AnswerIsOk(byte[] resivGSM)
        {
            if (resivGSM == null)
                return false;

            string strtmp = GetStringCommand(resivGSM);
            // Accepts "OK", any text containing the digit 0 (the numeric OK code after ATV0,
            // though "10" also matches), or "RDY". Anything else, including an empty extraction,
            // counts as a failure.
            if (strtmp.IndexOf(OK, 0) >= 0 || strtmp.IndexOf("0", 0) >= 0)
            {
                return true;
            }
            else if(strtmp.IndexOf("RDY", 0) >= 0)
            {
                return true;
            }
            else
                return false;

        }


        /// <summary>
        /// Набор номера
        /// </summary>
        /// <returns></returns>
        private bool TryConnectGSM()
        {
            // Stays SomethingWentWrong unless a failure path below picks a more specific code; a
            // successful dial leaves it unchanged.
            resultTryConnect = (short) Code.SomethingWentWrong;
            byte[] GSMByteCommand;
            byte[] resivGSM;
            if (!GSMConnect)
            {
                // Every exchange in this method ends its replies with FindEndGSM.
                FindE = new FindEnd(FindEndGSM);
                // Runs up to two rounds to get the modem into command mode. A round ends the loop
                // when ATZ is answered and ATE0 returns OK, when "+++" gets no reply at all, or
                // when "+++" and then ATH0 both return OK. Otherwise the round repeats once.
                for (int LoopReset = 0; LoopReset < 2; LoopReset++)
                {
                    // Для перезагрузки модема
                    GSMByteCommand = GetByteCommand(ResetModem);

                    // Each SendArray here reaches the base port directly, because SendArray set
                    // fGSMConnecting before calling this method.
                    resivGSM = SendArray(GSMByteCommand);
                    Thread.Sleep(1500);
                    if (resivGSM != null)
                    {
                        //Для отключения ответов AT
                        GSMByteCommand = GetByteCommand(AnswerNumbeON);
                        SendArray(GSMByteCommand);
                        Thread.Sleep(1500);
                        //Отключить команды в ответах  AT
                        GSMByteCommand = GetByteCommand(EchoOFF);
                        resivGSM = SendArray(GSMByteCommand);
                        if (AnswerIsOk(resivGSM))
                        {
                            break;
                        }
                    }
                    // Reached when ATZ got no reply or ATE0 failed, so a call may still be up.
                    // After a 1 s pause, "+++" is sent as raw bytes to leave data mode, and ATH0
                    // then hangs up.
                    Thread.Sleep(1000);
                    // Выход из режима данных
                    GSMByteCommand = System.Text.Encoding.ASCII.GetBytes(CommandON);
                    resivGSM = SendArray(GSMByteCommand);
                    if (resivGSM != null)
                    {
                        if (AnswerIsOk(resivGSM))
                        {
                            //Для разрыва связи если по какой либо причине соединение еще было. 
                            GSMByteCommand = GetByteCommand(LineOff);
                            resivGSM = SendArray(GSMByteCommand);
                            if (resivGSM != null && AnswerIsOk(resivGSM))
                            {
                                break;
                            }
                        }

                    }
                    else
                    {
                        break;
                    }



                }

            }
            // Cleared unconditionally, so the dial below always starts from the not-connected
            // state, whichever way the rounds above ended.
            GSMConnect = false;

            History.Info("[COM " + _gsminfo.PortName.ToString() + "] Подготовка модема к набору номера "
                + _gsminfo.Tel_Number);

            // Включение ответов AT
            GSMByteCommand = GetByteCommand(AnswerNumbeON);
            // Repeats the numeric-reply and no-echo setup after the reset rounds. Only an OK to
            // ATE0 lets dialing start; otherwise the final else branch reports ModemIsBad2.
            SendArray(GSMByteCommand);
            Thread.Sleep(500);
            //Отключить команды в ответах  AT
            GSMByteCommand = GetByteCommand(EchoOFF);
            resivGSM = SendArray(GSMByteCommand);
            if (AnswerIsOk(resivGSM))
            {
                string ConnectNumb = ConnectNumbe + _gsminfo.Tel_Number;
                // Allows at most two dial attempts. The second runs only if the first ended
                // without a connection and was followed by the hang-up in the else branch below.
                for (int LoopConn = 0; LoopConn < 2; LoopConn++)
                {
                    //Сам набор номера
                    GSMByteCommand = GetByteCommand(ConnectNumb);
                    resivGSM = SendArray(GSMByteCommand);
                    History.Info("[COM " + _gsminfo.PortName.ToString() + "] Набор номера " + _gsminfo.Tel_Number);
                    // Polls for a result up to 70 times. Each empty reply costs a 500 ms pause
                    // plus an empty write, on top of whatever time each SendArray spends.
                    int LoopTime = 0;

                    do
                    {
                        if (resivGSM != null)
                        {
                            string resstr = GetStringCommand(resivGSM);
                            try
                            {
                                int resint = -1;
                                try
                                {
                                    // A reply that is not a plain integer, such as leftover verbal
                                    // text, lands in the catch. There the modem is set up again,
                                    // "+++" and ATH0 are sent, ModemIsBad2 is recorded and the
                                    // poll loop ends.
                                    resint = Int32.Parse(resstr);
                                }
                                catch
                                {
                                    //Для отключения ответов AT
                                    GSMByteCommand = GetByteCommand(AnswerNumbeON);
                                    SendArray(GSMByteCommand);
                                    Thread.Sleep(500);
                                    //Отключить команды в ответах  AT
                                    GSMByteCommand = GetByteCommand(EchoOFF);
                                    resivGSM = SendArray(GSMByteCommand);
                                    Thread.Sleep(500);
                                    resultTryConnect = (short) Code.ModemIsBad2;
                                    Thread.Sleep(3000);
                                    GSMByteCommand = System.Text.Encoding.ASCII.GetBytes(CommandON);
                                    resivGSM = SendArray(GSMByteCommand);
                                    if (resivGSM != null)
                                    {
                                        GSMByteCommand = System.Text.Encoding.ASCII.GetBytes(LineOff);
                                        resivGSM = SendArray(GSMByteCommand);
                                    }
                                    GSMConnect = false;
                                    break;
                                }

                                // Code 1, or any code above 10, is taken as a connection; leaving
                                // both the do loop and the for loop depends on GSMConnect being
                                // set here.
                                if (resint > 10 || resint == 1)
                                {
                                    GSMConnect = true;
                                    Logger.AddMessage("Соединились и выходим из do");
                                    History.Info("[COM " + _gsminfo.PortName.ToString() + "] Установлено соединение с " + _gsminfo.Tel_Number);
                                    break;
                                }
                                else if (resint == 6 && LoopConn < 1) //Если занято и еще осталась попытка найдем номер
                                {
                                    // Handles code 6 on the first attempt only. The InfoSendBytes
                                    // hook gets the text "pause12000" (its exceptions are ignored)
                                    // and the result becomes NumberIsDisactive. After 12 s the
                                    // poll loop ends, so the for loop hangs up and dials once
                                    // more.
                                    byte[] bytesGSM = System.Text.Encoding.ASCII.GetBytes("pause12000");
                                    if (_InfoSendBytes != null)
                                    {
                                        try
                                        {
                                            _InfoSendBytes(bytesGSM);
                                        }
                                        catch
                                        {
                                        }
                                    }
                                    resultTryConnect = (short) Code.NumberIsDisactive;
                                    History.Warning("Не доступен номер " + _gsminfo.Tel_Number + ". Пауза перед следующим набором 12 сек.");
                                    Thread.Sleep(12000);
                                    break;
                                }
                                else if (resint == 3 ) //Если сетевое оборудование не доступно
                                {
                                    // Handles code 3 on either attempt. After reporting
                                    // "pause30000" and waiting 30 s, it switches off flow control
                                    // with AT\Q0 and restarts the network part with AT+CFUN=1,1.
                                    byte[] bytesGSM = System.Text.Encoding.ASCII.GetBytes("pause30000");
                                    if (_InfoSendBytes != null)
                                    {
                                        try
                                        {
                                            _InfoSendBytes(bytesGSM);
                                        }
                                        catch
                                        {
                                        }
                                    }
                                    resultTryConnect = (short) Code.NophoneoverGSMIsNoAnswer;
                                    History.Warning("[COM " + _gsminfo.PortName.ToString() + "] Не доступна сеть GSM при наборе " +
                                            _gsminfo.Tel_Number + ". Пауза перед следующим набором 30 сек.");
                                    Thread.Sleep(30000);
                                    // Отключить контроль потоком
                                    GSMByteCommand = GetByteCommand(OffFlowControl);
                                    resivGSM = SendArray(GSMByteCommand);
                                    Thread.Sleep(1000);
                                    //Для переинициализации сетевого оборудования
                                    GSMByteCommand = GetByteCommand(ResetNet);
                                    resivGSM = SendArray(GSMByteCommand);
                                    // If the restart is acknowledged, two polls follow. First come
                                    // up to 8 empty writes 500 ms apart until "^SYSSTART" or "Call
                                    // Ready" appears, then up to 30 AT+CREG? queries 1 s apart
                                    // until "+CREG: 0,1" appears. Neither poll fails the dial on
                                    // timeout; each simply stops.
                                    if (AnswerIsOk(resivGSM))
                                    {
                                        History.Warning("[COM " + _gsminfo.PortName.ToString() + "] Не доступна сеть GSM при наборе " +
                                            _gsminfo.Tel_Number + ". Начинаем переинициализацию сети GSM.");

                                        int LoopConn2=0;
                                        String strChek;
                                        do
                                        {
                                            Thread.Sleep(500);
                                            GSMByteCommand = new byte[0];
                                            resivGSM = SendArray(GSMByteCommand);
                                            strChek = GetStringCommand(resivGSM);
                                            if (strChek.IndexOf(SYSSTART) >= 0 || strChek.IndexOf("Call Ready") >= 0)
                                            {
                                                // Rewrites strChek to the constant, because the loop
                                                // condition compares whole strings and the reply may
                                                // carry more text around the match.
                                                strChek = SYSSTART;
                                            }
                                            LoopConn2 += 1;
                                        } while (LoopConn2 < 8 && strChek != SYSSTART);

                                        
                                        
                                        LoopConn2 = 0;
                                        do
                                        {
                                            Thread.Sleep(1000);
                                            GSMByteCommand = GetByteCommand(GetNet);
                                            resivGSM = SendArray(GSMByteCommand);
                                            strChek = GetStringCommand(resivGSM);
                                            if (strChek.IndexOf(CREG) >= 0)
                                            {
                                                strChek = CREG;
                                            }
                                            LoopConn2 += 1;
                                        } while (LoopConn2 <30 && strChek != CREG);
                                        Thread.Sleep(1000);
                                        History.Warning("[COM " + _gsminfo.PortName.ToString() + "] Не доступна сеть GSM при наборе " +
                                            _gsminfo.Tel_Number + ". Cеть GSM переинициализирована.");
                                    }
                                    else
                                    {
                                        Thread.Sleep(3000);
                                        resultTryConnect = (short) Code.ModemIsBad2;
                                        History.Warning("[COM " + _gsminfo.PortName.ToString() + "] Не доступна сеть GSM при наборе " +
                                            _gsminfo.Tel_Number + ". Локальный модем неисправен.");
                                    }
                                    // Leaves the poll loop with GSMConnect still false, so the for
                                    // loop hangs up and, on the first attempt, redials after the
                                    // network restart.
                                    break;
                                }

                                else
                                    resultTryConnect = (short) Code.ModemIsBad2;
                                // Covers any other parsed value, which the else above marks
                                // ModemIsBad2: anything up to 10 except 1 and 3, including 0 and
                                // code 6 on the second attempt. Every handled code ends the poll
                                // loop.
                                break;
                            }
                            catch (Exception ee2)
                            {
                                // An exception while handling a parsed code is logged with the raw
                                // reply, and the poll loop goes on for another counted pass.
                                Logger.AddMessage(ee2);
                                Logger.AddMessage("resivGSM = " + System.Text.Encoding.ASCII.GetString(resivGSM));
                            }
                        }
                        else
                        {
                            // Waits when no reply has arrived yet, then makes an empty write so
                            // the next pass can pick up a late result code.
                            Thread.Sleep(500);
                            GSMByteCommand = new byte[0];
                            resivGSM = SendArray(GSMByteCommand);
                        }
                        LoopTime += 1;
                    } while (LoopTime != 70 && !GSMConnect);
                    if (GSMConnect)
                    {
                        Logger.AddMessage("Соединились и выходим из for");
                        break;
                    }
                    else
                    {
                        // Sends "+++" and ATH0 after any attempt that ends without a connection,
                        // in case the modem did connect but its reply was not understood.
                        Logger.AddMessage("Возможно не поняли что модем подключился, откл. на всякий случай2.");
                        GSMByteCommand = System.Text.Encoding.ASCII.GetBytes(CommandON);
                        resivGSM = SendArray(GSMByteCommand);
                        GSMByteCommand = GetByteCommand(LineOff);
                        resivGSM = SendArray(GSMByteCommand);
                        GSMConnect = false;
                    }

                }
            }
            else
            {
                // ATE0 was not acknowledged, so no number is dialed and the result is ModemIsBad2.
                GSMConnect = false;
                resultTryConnect = (short) Code.ModemIsBad2;
                History.Warning("[COM " + _gsminfo.PortName.ToString() + "] Модем не удалось подготовить к набору номера "
                    + _gsminfo.Tel_Number +". Возможно он неисправен или не подключен.");
            }
            // SendArray stores this return value in GSMConnect.
            return GSMConnect;
        /*
        * При исходящем    
        * ATD (не  сработает)
        * Ответы    
        * OK — команда была исполнена
        * CONNECT
        * ERROR — ошибка выполнения команды
        * NO CARRIER — отсутствие соединения, или соединение прервано
        * BUSY — занят
        * NO DIALTONE — нет сигнала ответа станции
       */
        }

        /// <summary>
        /// Stores the GSMInfo and opens the port through the base class but does not dial; dialing
        /// happens on the first SendArray. A null or non-GSMInfo argument fails inside the try and
        /// gives InfoConnectIsBad, as does a false result from base.Connect.
        /// </summary>
        public override bool Connect(object ConInf)
        {
            try
            {
                _gsminfo = (GSMInfo)ConInf;
                _gsminfo.OptoMode = true;
            }
            catch
            {
                resultTryConnect = (short) Code.InfoConnectIsBad;
                return false;
            }
            bool result = base.Connect(ConInf);
            if (!result)
                resultTryConnect = (short) Code.InfoConnectIsBad;
            return result;

            
        }

        /// <summary>
        /// Функция выдает 0 если последний симол не перевод коменда.
        /// </summary>
        /// <param name="sbIn">Строка данных "sbIn"</param>
        /// <param name="sbOut">Буфер "sbOut"</param>
        /// <returns>0-больше байтов не ждем. 1- хотим еще получить в буфер "sbOut"</returns>
        private int FindEndGSM(string sbIn, string sbOut)
        {
            // Returns 0 once the buffer holds a complete reply line; an empty buffer, or one
            // without CR, keeps reading. Trace CR LF "0" CR LF: the CR at 0 is skipped and the
            // next CR is at 3. The prefix CR LF "0" CR differs from sbIn, so 0 is returned.
            if (sbOut.Length > 0)
            {
                byte[] bytesGSM = System.Text.Encoding.ASCII.GetBytes(sbOut);
                ArrayList myAL = new ArrayList(bytesGSM);
                int indEnd = myAL.IndexOf((byte)BEnd, 0);
                // A reply that opens with CR is measured to its second CR instead.
                if (indEnd == 0)
                {
                    indEnd = myAL.IndexOf((byte)BEnd, 1);
                }
                if (indEnd > 0)
                {
                    string strt = sbOut.Substring(0, indEnd + 1);
                    // When the first line equals sbIn, it is treated as an echo of what was sent,
                    // and a further CR must follow before 0 is returned.
                    if (strt == sbIn)
                    {
                        indEnd = myAL.IndexOf((byte)BEnd, indEnd + 1);
                        if (indEnd > 0)
                        {
                            return 0;
                        }
                        return 1;
                    }
                    return 0;
                }
            }
            return 1;
        }

        /// <summary>
        /// Закрываем порт
        /// </summary>
        public void ClosePort()
        {
            // Closes through the base class's SafeClose without calling DisconnectGSM first.
            SafeClose();
        }

        /// <summary>
        /// Обработка конверта
        /// </summary>
        /// <param name="OutBytes">Массив байтов</param>
        /// <returns>Массив байтов</returns>
        public override byte[] SendArray(byte[] OutBytes)
        {
            // While TryConnectGSM runs, its own exchanges go straight to the base port, which
            // keeps this method from starting another dial from inside the dialer.
            if (fGSMConnecting)
                return base.SendArray(OutBytes);
            if (!GSMConnect)
            {
                // Saves FindE, MaxRepeat and AfteTime before dialing and restores them afterwards,
                // so the device's own settings are back in force for the payload below. An
                // exception while dialing is caught and counts as not connected.
                fGSMConnecting = true;
                FindEndDevaice = FindE;
                int saveMa = MaxRepeat;
                MaxRepeat = 1;
                int saveAf = AfteTime;
                AfteTime = 4000;
                FindE = new FindEnd(FindEndGSM);
                try
                {
                    GSMConnect = TryConnectGSM();

                }

                catch (Exception)
                {
                    GSMConnect = false;
                }
                FindE = FindEndDevaice;
                MaxRepeat = saveMa;
                AfteTime = saveAf;
                fGSMConnecting = false;
            }

            if (GSMConnect)
            {
                byte[] resivGSM = base.SendArray(OutBytes);

                // Handles a payload that got no reply by sending a single "AT" probe with one try,
                // a 1000 ms wait and FindEndGSM. Any reply to the probe clears GSMConnect, so the
                // next SendArray dials again. Probe errors are swallowed, the settings are
                // restored either way, and the null reply is still returned.
                if (resivGSM == null)
                {
                    FindEndDevaice = FindE;
                    int saveMa = MaxRepeat;
                    MaxRepeat = 1;
                    FindE = new FindEnd(FindEndGSM);
                    int saveAf = AfteTime;
                    AfteTime = 1000;

                    try
                    {
                        byte[] GSMByteCommand = GetByteCommand("AT");
                        byte[] resivGSM2 = base.SendArray(GSMByteCommand);
                        if (resivGSM2 != null)
                        {
                            GSMConnect = false;
                            Logger.AddMessage("GSM соединение оборвалось");
                            
                        }
                    }
                    catch{}
                    FindE = FindEndDevaice;
                    MaxRepeat = saveMa;
                    AfteTime = saveAf;
                }


                return resivGSM;
            }
            else
                return null;
        }


        /// <summary>
        /// Отдельный метод отключения.
        /// </summary>
        protected void DisconnectGSM()
        {
            // Clears fGSMConnecting so later SendArray calls take the normal path. Nothing is sent
            // unless the port reports Connected and a call is up.
            fGSMConnecting = false;
            if(Connected)
            {
                if (GSMConnect)
                {

                    // Saves only FindE and MaxRepeat, and MaxRepeat is not changed in between;
                    // FindEndGSM ends each reply.
                    FindEndDevaice = FindE;
                    int saveMa = MaxRepeat;
                    FindE = new FindEnd(FindEndGSM);
                    try
                    {
                        byte[] resivGSM;
                        byte[] comGSM;

                        History.Info("[COM " + _gsminfo.PortName.ToString() + "] Разрываем соединение с номером  "
                                                            + _gsminfo.Tel_Number);
                        // After a 1 s pause, "+++" is sent raw to reach command mode, then ATH0.
                        // An OK is followed by a 3 s wait; a missing or non-OK answer gets one
                        // more ATH0 without checking.
                        Thread.Sleep(1000);

                        comGSM = System.Text.Encoding.ASCII.GetBytes(CommandON);
                        base.SendArray(comGSM);

                        comGSM = GetByteCommand(LineOff);
                        resivGSM = base.SendArray(comGSM);
                        if (resivGSM != null)
                        {
                            if (AnswerIsOk(resivGSM))
                            {
                                Thread.Sleep(3000);
                                History.Info("[COM " + _gsminfo.PortName.ToString() + "] Соединение с номером  "
                                    + _gsminfo.Tel_Number + " разорвано");
                            }
                            else
                            {
                                base.SendArray(comGSM);
                            }
                        }
                        else
                        {
                            base.SendArray(comGSM);
                        }
                    }
                    catch (Exception ee)
                    {
                        Logger.AddMessage(ee);
                    }

                    // Clears GSMConnect even if hanging up failed, so the next SendArray redials.
                    FindE = FindEndDevaice;
                    MaxRepeat = saveMa;
                    GSMConnect = false;
                }
            }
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
                // A null config means tear down: any call is hung up and false is returned.
                if (ConfigInfo == null)
                {
                    DisconnectGSM();
                }
                // Requires exactly GSMInfo; a subclass or any other type gives false. The same
                // object is stored as _gsminfo and as rsInfo, whose speed, parity, stop bits and
                // data bits configure the port.
                if (ConfigInfo != null && ConfigInfo.GetType() == typeof(GSMInfo))
                {
                    _gsminfo = (GSMInfo)ConfigInfo;
                    rsInfo = (RS232Info)ConfigInfo;

                    bool result = base.SetPort(rsInfo.Speed, rsInfo.Parity, rsInfo.StopBit, rsInfo.DataBits);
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
            // Returns null until Connect or SetConfig has stored a GSMInfo.
            return _gsminfo;
        }

	}
}
