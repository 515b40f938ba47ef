/*
 * Builds a TCP connection for Pulsar 4K modems by handing the base class two static callbacks: one
 * picks the TCP settings out of a config object, the other writes the config's RS232 settings
 * (speed, data bits, parity, stop bits) to the modem. The set callback wraps the sender port in a
 * temporary ModemPulsar4K and writes the four values one by one. For the duration of the writes it
 * swaps the port's FindE handler for the device's own, and a finally block puts the original back.
 */
using System;
using Logging;
using SerialTepl;
using DeviceWork;
using System.Threading;


namespace ReaderTepl
{
    /// <summary>
    /// Реализация подключения TCP как физического компонента
    /// </summary>
    public class TCPPulsarModem4kConnectRead : TCPConnectRead
    {
        /// <summary>
        /// Конструктор TCP подключения для модемов Пульсар моделей 
        /// </summary>
        /// <param name="ServerMode">Режим сервера</param>
        public TCPPulsarModem4kConnectRead(bool ServerMode, DirectReador reader)
            : base(ServerMode, reader, new SerialTCP.SetConfigEvent(DoSetConfig), new SerialTCP.GetConfigEvent(DoGetConfig))
        {

        }

        /// <summary>
        /// Получение конфигурации подключения по подключению и конфигу
        /// </summary>
        /// <param name="Sender">Объект, от которого отновится конфигурация</param>
        /// <param name="Config">Конфигурация</param>
        /// <returns>конфиг соединения TCP</returns>
        private static TCPInfo DoGetConfig(SerialTCP Sender, object Config)
        {

            // With no config the callback returns null, so the caller gets no TCP settings.
            if (Config == null)
            {
                return null;
            }
            else
            {
                // A Pulsar config wraps its TCP settings in the TCP property, so that inner object
                // is returned rather than the wrapper.
                if (Config is TCPPulsarModem4kInfo)
                {
                    return (Config as TCPPulsarModem4kInfo).TCP;
                }
                else if (Config is TCPInfo)
                {
                    return (Config as TCPInfo);
                }
                else
                {
                    // Any other config type also yields null.
                    return null;
                }
            }
        }

        /// <summary>
        /// Установка конфигурации подключения
        /// </summary>
        /// <param name="Sender">Объект, которому устанавливается конфигурация</param>
        /// <param name="Config">Конфигурация</param>
        /// <returns>Флаг установки конфигурации</returns>
        private static bool DoSetConfig(SerialTCP Sender, object Config)
        {
            Logger.Debug("Начало установки конфигурации подключения");
            if (Config == null)
                Logger.Debug("Внимание!!! Нет конфигурации");
            else
                Logger.Debug("Тип конфигурации " + Config.GetType().FullName);

            // Only a TCPPulsarModem4kInfo carries RS232 settings, so a plain TCPInfo or null
            // returns false before the port is touched.
            if (Config == null || !(Config is TCPPulsarModem4kInfo))
            {
                return false;
            }
            else
            {
                ParamVal[] listpar;
                int i;
                TCPPulsarModem4kInfo TCP = Config as TCPPulsarModem4kInfo;
                Logger.Debug(string.Format("Скорость = {0}; Кол-во бит данных ={1}; Четность ={2}, Кол-во стоп битов = {3}"
                    , TCP.RS232.Speed, TCP.RS232.DataBits, TCP.RS232.Parity2.ToString(), TCP.RS232.StopBit));
                ModemPulsar4K NewDevice = new ModemPulsar4K();
                NewDevice.Model = 228;
                NewDevice.ComPort = Sender;
                // The port's current FindE is saved here so the finally block can restore it after
                // the device's handler has been used for the writes.
                var FindE = NewDevice.ComPort.FindE;
                try
                {
                    NewDevice.ComPort.FindE = NewDevice.FindE;
                    int par = 0;

                    // Parity is sent to the modem as a code: None→1, Even→2, Odd→3. Any other
                    // value returns false before anything is written, and the finally block still
                    // restores FindE.
                    switch (TCP.RS232.Parity2)
                    {
                        case EParity.None:
                            par = 1;
                            break;

                        case EParity.Even:
                            par = 2;
                            break;

                        case EParity.Odd:
                            par = 3;
                            break;

                        default:
                            Logger.Error("Четность не определена!!");
                            return false;
                    }

                    // The parameters are written in this order. The speed is written first, and
                    // its timing sets the pause used for every later write.
                    listpar = new ParamVal[4];
                    listpar[0] = new ParamVal { NameP1 = "ParamObject", NameP2 = "COMSpeed", val = new ParametrValue { Value = TCP.RS232.Speed.ToString() } };
                    listpar[1] = new ParamVal { NameP1 = "ParamObject", NameP2 = "DataBits", val = new ParametrValue { Value = TCP.RS232.DataBits.ToString() } };
                    listpar[2] = new ParamVal { NameP1 = "ParamObject", NameP2 = "Parity", val = new ParametrValue { Value = par.ToString() } };
                    listpar[3] = new ParamVal { NameP1 = "ParamObject", NameP2 = "StopBits", val = new ParametrValue { Value = TCP.RS232.StopBit.ToString() } };

                    int befo = 0;
                    for (i = 0; i < listpar.Length; i++)
                    {
                        try
                        {
                            listpar[i].val.Time = DateTime.Now;
                            var ret = NewDevice.NewCurrPar(listpar[i].NameP1, listpar[i].NameP2, string.Empty, string.Empty, string.Empty, listpar[i].val.Value);
                            // Quality 192 is the only result accepted. Any other code stops at
                            // that parameter, and values already written stay on the modem.
                            if (ret.Qualit != 192)
                            {
                                Logger.Error(string.Format("Ошибка записи параметра {0} решьим кодом {1}", listpar[i].NameP2, ret.Qualit));
                                return false;

                            }
                            else
                            {
                                // The pause is computed only once, after the first write: (elapsed
                                // ms − BefoTime) / 6. For example, 700 ms elapsed with a BefoTime
                                // of 100 gives 600 / 6 = 100 ms.
                                if (i == 0)
                                    befo = (int)(DateTime.Now.Subtract(listpar[i].val.Time).TotalMilliseconds - NewDevice.ComPort.BefoTime) / 6;

                                // If the first write is faster than BefoTime the result is
                                // negative, and any negative pause throws here; the catch
                                // then treats that as a failed write.
                                if (befo < 0)
                                    throw new ArgumentOutOfRangeException("befo");
                                // The same pause follows every write, the last one included.
                                Thread.Sleep(befo);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Catches failures from NewCurrPar and from the negative-pause throw,
                            // and reports both as a failed setup.
                            Logger.Error(ex, "Ошибка записи параметра");
                            return false;
                        }

                    }

                    Logger.Debug("Конец установки конфигурации подключения");
                    return true;
                }
                finally
                {
                    // Runs on every exit path, including the early returns, so the sender never
                    // keeps the temporary device's FindE.
                    NewDevice.ComPort.FindE = FindE;
                }
            }
        }
    }
}
