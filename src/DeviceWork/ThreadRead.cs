/*
 * Runs device exchanges for one DeviceBase as thread-start methods: reading current values,
 * writing them, a stepped time-correction write, reading archives and reading journals. Each
 * method works in place on a parameter array held in a field, then reports through a caller-set
 * handler, passing the device as sender and an EventReadArg that refers to that same array. A
 * thread abort is reported with IsAborted set and any other exception with ErrorCode 1. The
 * device, the arrays and the handler for the method being run must be set before it starts, since
 * none of them is checked for null.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Threading;
using DeviceTools;
using SerialTepl;

namespace DeviceWork
{
    public partial class ThreadRead
    {

        /// <summary>
        /// Источник обращение к устройству
        /// </summary>
        private DeviceBase device;

        /// <summary>
        /// Параметры для чтения
        /// </summary>
        private ParamVal[] par;

      /// <summary>
        /// Параметры для чтения
        /// </summary>
        private ParamValArh[] parArhiv;

      /// <summary>
        /// Параметры для чтения
        /// </summary>
        private JournalDataParamsArh[] parJournal;

        /// <summary>
        /// Поток для чтения
        /// </summary>
        private Thread m_Thread;

        /// <summary>
        /// Потоковый Метод
        /// </summary>
        private ThreadStart m_RunMethodPar;

        /// <summary>
        /// Потоковый Метод
        /// </summary>
        private ThreadStart m_RunMethodCor;

        /// <summary>
        /// Потоковый Метод
        /// </summary>
        private ThreadStart m_RunMethodArhiv;

        /// <summary>
        /// Потоковый Метод
        /// </summary>
        private ThreadStart m_RunMethodWriteCurrent;

        /// <summary>
        /// Потоковый Метод
        /// </summary>
        private ThreadStart m_RunMethoadReadJournal;

        /// <summary>
        ///  Событие каждого обновления параметров 
        /// </summary>
        private EventHandler readCurrEvent;

        /// <summary>
        ///  Событие каждого обновления параметров 
        /// </summary>
        private EventHandler writeCurrEvent;


        /// <summary>
        ///  Событие обновления архива/журнала
        /// </summary>
        private EventHandler readArhivEvent;

        /// <summary>
        ///  Событие обновления архива/журнала EventReadArg
        /// </summary>
        private EventHandler readJournalEvent;
        /// <summary>
        /// First timestamp RunMethodWriteCorrect writes into par[0].
        /// </summary>
        public DateTime StartTimeCorrect;
        /// <summary>
        /// Pause between correction writes in seconds; multiplied by 1000 for Thread.Sleep.
        /// </summary>
        public int TimeSleep;
        /// <summary>
        /// Step between correction timestamps: 0 one hour, 1 one day, 2 one month, any other value
        /// one hour.
        /// </summary>
        public int StepTime;
        /// <summary>
        /// Конструктор
        /// </summary>
        public ThreadRead()
        {
            this.m_RunMethodPar += new ThreadStart(this.RunMethodPar);
            this.m_RunMethodCor += new ThreadStart(this.RunMethodCor);
            this.m_RunMethodArhiv += new ThreadStart(this.RunMethodArhiv);
            this.m_RunMethodWriteCurrent += new ThreadStart(this.RunMethodWriteCorrect);
            this.m_RunMethoadReadJournal += new ThreadStart(this.RunMethodReadJournal);
        }


        /// <summary>
        /// Инициализация 
        /// </summary>
        /// <param name="ConnectSerial"></param>
        public void StartRead(IConnectorSerial ConnectSerial, ParamVal[] parvals, int model)
        {
            // The model is stored on the device because RunMethodPar chooses its grouped read when
            // Model is 424.
            device = DeviceInitializer.Init(model, ConnectSerial);
            device.Model = model;
            StartRead(ConnectSerial, parvals, device);

        }

        /// <summary>
        /// Завершение потока
        /// </summary>
        public void Stop()
        {
            if (m_Thread != null)
            {
                // Only a running or sleeping thread is aborted; one not yet started or already
                // finished is left as it is. The abort surfaces in the worker as
                // ThreadAbortException, whose catch block raises the handler with IsAborted true
                // before the runtime re-raises the abort.
                if (m_Thread.ThreadState == ThreadState.Running || m_Thread.ThreadState == ThreadState.WaitSleepJoin)
                {
                    this.m_Thread.Abort();
                }
            }

        }
        #region метод потока

        /// <summary>
        /// Поток отвечающий за оброботку текущих параметров
        /// </summary>
        private void RunMethodCor()
        {
            // Writes the values in par to the device; NewCurrPars returns one result per
            // parameter, whose Time and quality are copied back so the handler and
            // RunMethodWriteCorrect can see the outcome.
            EventReadArg arg = new EventReadArg();//Вычитанные текущие параметры 
            arg.resultcurrent = par;//Сохранить в событии
            try
            {
                var cors = device.NewCurrPars(par);
                arg.IsAborted = false;
                arg.ErrorCode = 0;
                if (arg != null)
                {
                    // cors[a] is paired with par[a] by position, so the result must be no longer
                    // than par.
                    for (int a = 0; a < cors.Length; a++)
                    {
                        par[a].val.Time = cors[a].Time;
                        par[a].val.Qualit = cors[a].Qualit;
                    }
                    writeCurrEvent(device, arg);
                }
            }
            catch (ThreadAbortException)
            {
                arg.IsAborted = true;
                writeCurrEvent(device, arg);//и вызывать его
            }
            catch (Exception ex)
            {
                // Any other failure is reported only as ErrorCode 1; the exception is neither
                // passed on nor logged here.
                arg.ErrorCode = 1;
                writeCurrEvent(device, arg);
            }

        }

        /// <summary>
        /// Writes a series of timestamps into par[0], starting at StartTimeCorrect and advancing by
        /// StepTime, each through RunMethodCor, so the write handler fires for every step. Example
        /// with StepTime 0, start 10:00 and now 12:30: it writes 10:00, 11:00 and 12:00, stops when
        /// 13:00 is not earlier than now, then writes the current time. The body runs at least once
        /// even if the start already lies in the future.
        /// </summary>
        private void RunMethodWriteCorrect()
        {
            var StartTime = this.StartTimeCorrect;
            do
            {
                par[0].val.Value = StartTime;
                RunMethodCor();
                // A result with any quality other than 192 ends the series early; the closing
                // write of the current time below still runs.
                if (par[0].val.Qualit != 192)//проверка на ошибку записи
                {
                    break;
                }
                Thread.Sleep(this.TimeSleep * 1000);
                switch (this.StepTime)
                {
                    case 0:
                        StartTime = StartTime.AddHours(1);
                        break;
                    case 1:
                        StartTime = StartTime.AddDays(1);
                        break;
                    case 2:
                        StartTime = StartTime.AddMonths(1);
                        break;
                    default:
                        StartTime = StartTime.AddHours(1);
                        break;
                }

            } while (StartTime < DateTime.Now);
            par[0].val.Value = DateTime.Now;
            RunMethodCor();
        }

        /// <summary>
        /// Поток отвечающий за оброботку текущих параметров
        /// </summary>
        private void RunMethodPar()
        {
            // Reads current values in place into par. For model 424 the parameters are read in up
            // to three groups, in order, and a bad first value in one group stops the rest; every
            // other model reads the whole array in one call.
            EventReadArg arg = new EventReadArg();//Вычитанные текущие параметры 
            arg.resultcurrent = par;//Сохранить в событии
            try
            {
                if (device.Model == 424)
                {

                    List<ParamVal> Curvals = new List<ParamVal>();
                    List<ParamVal> Infvals = new List<ParamVal>();
                    List<ParamVal> Otherparamvals = new List<ParamVal>();
                    //котегоризируем параметры
                    foreach (var param in par)
                    {
                        // The group comes from the part of NameP2 before the first dot: "T5.x"
                        // goes to Curvals, "T12.y" to Infvals, "P1.q" to Otherparamvals, while
                        // "Tx.z" starts with T but has no number, joins no group and is never
                        // read.
                        var splitres = param.NameP2.Split('.');
                        if (splitres[0].IndexOf("T") == 0)//параметр текущей информации
                        {
                            int numberparam = 0;
                            if (int.TryParse(splitres[0].Substring(1), out numberparam))
                            {
                                if (numberparam < 11)
                                {
                                    Curvals.Add(param);

                                }
                                else
                                {
                                    Infvals.Add(param);
                                }
                            }
                        }
                        else
                        {
                            Otherparamvals.Add(param);
                        }
                    }


                    device.GetCurrPars(Curvals.ToArray());

                    // Only the first current value is checked: quality 12 there gives every later
                    // parameter quality 12 and that value's time, without reading them.
                    if (Curvals.Count>0&&Curvals[0].val.Qualit == 12)
                    {
                        foreach (var par12 in Infvals)
                        {
                            par12.val = new ParametrValue() { Time = Curvals[0].val.Time, Qualit = 12 };
                        }
                        foreach (var par12 in Otherparamvals)
                        {
                            par12.val = new ParametrValue() { Time = Curvals[0].val.Time, Qualit = 12 };
                        }
                        // Jumps past the remaining reads to the empty label, after which the
                        // success event is raised as usual.
                        goto end;
                    }

                    device.GetCurrPars(Infvals.ToArray());

                    // Same rule for the second group: quality 12 on its first value skips reading
                    // the other parameters.
                    if (Infvals.Count > 0 && Infvals[0].val.Qualit == 12)
                    {

                        foreach (var par12 in Otherparamvals)
                        {
                            par12.val = new ParametrValue() { Time = Infvals[0].val.Time, Qualit = 12 };
                        }
                        goto end;
                    }

                    device.GetCurrPars(Otherparamvals.ToArray());
                end:;


                }
                else
                {
                    device.GetCurrPars(par);
                }



                arg.IsAborted = false;
                arg.ErrorCode = 0;
                if (arg != null)
                {
                    readCurrEvent(device, arg);
                }
            }
            catch (ThreadAbortException)
            {
                arg.IsAborted = true;
                readCurrEvent(device, arg);//и вызывать его
            }
            catch (Exception ex)
            {
                arg.ErrorCode = 1;
                readCurrEvent(device, arg);
            }

        }

        /// <summary>
        /// Поток отвечающий за оброботку архива
        /// </summary>
        private void RunMethodArhiv()
        {
            // After a first read of parArhiv, requests continuations for series whose last record
            // lies at least one archive period before the end date, and merges the answers in. The
            // archive kind, end date, NameP1 and NameP3 of every request come from parArhiv[0];
            // only NameP2 is taken per series.
            ParamValArh paArhiv;
            EventReadArg arg = new EventReadArg();//Вычитанные текущие параметры 
            arg.resultarhiv = parArhiv;//Сохранить в событии
            try
            {


                device.GetArhPars(parArhiv);
                bool isread = false;
                do
                {
                    isread = false;
                    // packs gets one entry per series, in order, even for series that need no
                    // continuation, so packs[i] pairs with parArhiv[i] in the merge below; skipped
                    // entries stay a default ParamValArh.
                    List<ParamValArh> packs = new List<ParamValArh>();
                    foreach (var ar in parArhiv)
                    {

                        paArhiv = new ParamValArh();
                        packs.Add(paArhiv);
                        var vals = ar.vals as ArrayList;
                        if (vals != null && vals.Count > 0)
                        {
                            // The last element of the series's list is taken as its newest record.
                            var paVal = (ParametrValue)vals[vals.Count - 1];
                            if (parArhiv[0].DateEnd > DateTime.Now)//при чтении для сервера, проверка врени для дат в будущем
                                                                   //записываем текущие даты
{
                                // The clamp changes parArhiv[0] itself, so it also applies to
                                // later series and passes.
                                parArhiv[0].DateEnd = DateTime.Now;
                            }
                            TimeSpan time = parArhiv[0].DateEnd - paVal.Time;
                            // A NameP3 that is not an integer throws here and is reported through
                            // the general catch with ErrorCode 1.
                            int np3arh = int.Parse(parArhiv[0].NameP3);
                            switch (np3arh)
                            {
                                case 1://часовое чтение
                                    // Example: end 12:00 and last record 10:00 give 2 hours, so a
                                    // continuation from 10:00:01 to 12:00 is requested; a last
                                    // record at 11:30 gives 0.5 hours and is skipped.
                                    if (time.TotalHours < 1)//определяем нужно ли догружать данные
                                    {
                                        continue;
                                    }
                                    isread = true
                                        ;
                                    paArhiv.DateStart = paVal.Time.AddSeconds(1);

                                    break;
                                case 2://суточный архив

                                    if (time.TotalDays < 1)//определяем нужно ли догружать данные
                                    {
                                        continue;
                                    }
                                    isread = true;
                                    paArhiv.DateStart = paVal.Time.AddSeconds(1);

                                    break;
                                case 3://месячный архив
                                    // The threshold is the day count of the end date's month, such
                                    // as 31 for an end date in March or 28 for one in a non-leap
                                    // February.
                                    if (time.TotalDays < System.DateTime.DaysInMonth(parArhiv[0].DateEnd.Year, parArhiv[0].DateEnd.Month))//определяем нужно ли догружать данные
                                    {
                                        continue;
                                    }
                                    isread = true;
                                    paArhiv.DateStart = paVal.Time.AddSeconds(1);

                                    break;

                                case 4://получасовой архив
                                    if (time.TotalMinutes < 30)//определяем нужно ли догружать данные
                                    {
                                        continue;
                                    }
                                    isread = true;
                                    paArhiv.DateStart = paVal.Time.AddSeconds(1);

                                    break;

                                // Unknown kinds never request a continuation.
                                default:
                                    continue;
                            }
                            paArhiv.DateEnd = parArhiv[0].DateEnd;
                            paArhiv.NameP1 = parArhiv[0].NameP1;
                            paArhiv.NameP2 = ar.NameP2;
                            paArhiv.NameP3 = parArhiv[0].NameP3;

                        }
                    }
                    // The loop keeps running while any series gains a reason to re-read; a pass
                    // that returns no newer record ends it.
                    if (isread)
                    {
                        device.GetArhPars(packs.ToArray());
                        bool newer = false;
                        for (int i = 0; i < packs.Count; i++)
                        {
                            // Every returned record is appended to the matching series, but only a
                            // pack whose last time is later than the series's previous last time,
                            // or one filling an empty series, counts as newer.
                            var packarh = packs[i].vals as ArrayList;
                            if (packarh != null)
                            {
                                var vals = (ArrayList)parArhiv[i].vals;
                                if (packarh.Count > 0 && (vals.Count == 0 || ((ParametrValue)packarh[packarh.Count - 1]).Time > ((ParametrValue)vals[vals.Count - 1]).Time))
                                {
                                    newer = true;
                                }
                                vals.AddRange(packarh);
                            }
                        }
                        isread = newer;
                    }


                } while (isread);
                arg.IsAborted = false;
                arg.ErrorCode = 0;
                if (arg != null)
                {
                    readArhivEvent(device, arg);
                }
            }
            catch (ThreadAbortException)
            {
                arg.IsAborted = true;
                readArhivEvent(device, arg);//и вызывать его
            }
            catch (Exception ex)
            {
                // Unlike the current-value methods, archive and journal failures are logged before
                // the event.
                Logging.Logger.Error(ex, "DeviceTools 423 PerformInit Error Log");
                arg.ErrorCode = 1;
                readArhivEvent(device, arg);
            }
        }


        /// <summary>
        /// Поток отвечающий за оброботку журнала
        /// </summary>
        private void RunMethodReadJournal()
        {
            // Reads each journal entry in array order, filling it in place; an exception stops the
            // remaining entries, while those already read keep their data in the array the event
            // refers to.
            EventReadArg arg = new EventReadArg();//Вычитанные текущие параметры 
            arg.resultjournals = parJournal;//Сохранить в событии
            try
            {
              //Проходим по всем параметрам и читаем данные журналов
              foreach (var journal in parJournal)
                {
                device.GetJournalData(journal);
                }

                arg.IsAborted = false;
                arg.ErrorCode = 0;
                if (arg != null)
                {
                    readJournalEvent(device, arg);
                }
            }
            catch (ThreadAbortException)
            {
                arg.IsAborted = true;
                readJournalEvent(device, arg);//и вызывать его
            }
            catch (Exception ex)
            {
            Logging.Logger.Error(ex, "DeviceTools 423 PerformInit Error Log");
            arg.ErrorCode = 1;
                readJournalEvent(device, arg);
            }
        }
        #endregion 
        #region свойства

        /// <summary>
        /// Событие при получении данных с вычищенными параметрами
        /// </summary>
        public EventHandler OnReadedCurrent
        {
            // A property over a plain delegate field rather than an event: assignment replaces any
            // earlier handler, and the workers call it without a null check.
            get { return readCurrEvent; }
            set { readCurrEvent = value; }
        }

        /// <summary>
        /// Событие при записи данных 
        /// </summary>
        public EventHandler OnWriteCurrent
        {
            // Raised by RunMethodCor, so during RunMethodWriteCorrect it fires for each written
            // timestamp and for the closing write.
            get { return writeCurrEvent; }
            set { writeCurrEvent = value; }
        }

        /// <summary>
        /// Событие при получении данных Архива
        /// </summary>
        public EventHandler OnReadArhiv
        {
            // Raised at the end of a RunMethodArhiv run, after all continuation passes have been
            // merged.
            get { return readArhivEvent; }
            set { readArhivEvent = value; }
        }
        /// <summary>
        /// Событие при чтении журнала
        /// </summary>
        public EventHandler OnReadJournal
        {
            // Raised at the end of RunMethodReadJournal, after every journal has been read or on
            // the first failure.
            get { return readJournalEvent; }
            set { readJournalEvent = value; }

        }
        #endregion
    }
}
