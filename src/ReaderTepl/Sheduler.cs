using System;
using System.Collections;
using Logging;

namespace ReaderTepl
{
    /// <summary>
    /// Планировщик для опроса устройств
    /// </summary>
    public sealed partial class Sheduler
    {
        /// <summary>
        /// Период опроса (из ResourcesManagerNoDB.A41P)
        /// </summary>
        private readonly int iPeriod;
        /// <summary>
        /// Последний раз производилось чтение
        /// </summary>
        private DateTime lastReadPeriod = DateTime.Now;
        /// <summary>
        /// Строка правил с ResourcesManagerNoDB.A41T
        /// </summary>
        private readonly string sTimes = string.Empty;
        /// <summary>
        /// Строка с правилами по таймуаутам с ResourcesManagerNoDB.A41P
        /// </summary>
        private readonly string sPeriod = string.Empty;
        /// <summary>
        /// Список правил опроса
        /// это класс внутренний
        /// </summary>
        private readonly ArrayList alTasks = new ArrayList();

        /// <summary>
        /// Конструктор, запрещен
        /// </summary>
        private Sheduler() { }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="readTimes">существовавшее ранее правило опроса</param>
        /// <param name="readPeriod">Интервал опроса в секундах</param>
        public Sheduler(string readTimes, string readPeriod)
            : this()
        {
            // A null period leaves iPeriod at 0 without a message, while an empty one is logged.
            // Math.Abs turns "-60" into 60. Text that does not parse gives 0, which turns
            // period-based polling off.
            if (readPeriod != null)
            {
                sPeriod = readPeriod;

                if (sPeriod.Length > 0)
                {
                    try
                    {
                        iPeriod = Math.Abs(int.Parse(sPeriod));
                    }
                    catch
                    {
                        iPeriod = 0;
                    }
                }
                else
                    Logger.AddMessage("[" + GetHashCode().ToString() + "] Не указан период опроса. Опрос по времени запрещен.");
            }

            if (readTimes != null)
            {
                sTimes = readTimes;
            }

            ParseReadTimes();
        }

        /// <summary>
        /// Доступ к интервалу опроса в векундах
        /// </summary>
        public int Period
        {
            get
            {
                return iPeriod;
            }
        }


        /// <summary>
        /// Количества правил по времени 
        /// </summary>
        public int TasksCount
        {
            get
            {
                return alTasks.Count;
            }
        }

        /// <summary>
        /// Признак того, что текущее время близко к отсечению чтения устройства и нужно уже начинать операции
        /// </summary>
        /// <returns>Признак того, что текущее время близко к отсечению чтения устройства и нужно уже начинать операции</returns>
        public bool IsWindow()
        {
            // With no time rules, every moment counts as inside a window.
            if (alTasks.Count > 0)
            {
                foreach (object tsk in alTasks)
                {
                    if (((TimeWindow)tsk).IsWindow())
                        return true;
                }
                return false;
            }
            else
                return true;
        }

        /// <summary>
        /// Признак того, что пора выполнять чтение устройства
        /// </summary>
        /// <returns>Признак того, что пора выполнять чтение устройства</returns>
        public bool IsTimeForRead()
        {
            // With neither rules nor a period, every call reports that a read is due.
            if (alTasks.Count == 0 && iPeriod <= 0)
                return true;

            // опрос по времени чтения
            bool fTimeRead = false;
            // Every window is asked, without stopping at the first hit. Because of the
            // short-circuit ||, TimeReed runs and restarts the period only when no window fired.
            foreach (TimeWindow tsk in alTasks)
            {
                if (tsk.IsTimeRead())
                    fTimeRead = true;
            }

            // опрос нужен: по времени чтения или по периоду
            if (fTimeRead || TimeReed())
            {
                Logger.AddMessage("[" + GetHashCode().ToString() + "]  Пора выполнять чтение устройства ");
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Все правила опроса обнуляются, так чтобы опрос устройства проходил по расписанию
        /// </summary>
        public void Reset_LastTimeRead()
        {
            // Pushes every window's last read far into the past, so each window is treated as not
            // yet read.
            foreach (TimeWindow rt in alTasks)
            {
                rt.Reset_LastTimeRead(new DateTime(2000, 1, 1));
            }
        }

        /// <summary>
        /// Разобрать строку правил опроса
        /// [10:00-20:00][22:20-23:22]
        /// 10:00-20:10мин
        /// </summary>
        private void ParseReadTimes()
        {
            // Rules are separated by ';'. Each is "start-end" with an optional "days." prefix
            // giving the delay. For example, "2.10:00-20:00" gives delay 2 and a window of
            // 10:00–20:00. Without an end the window runs to 23:59:59 today. A rule that fails to
            // parse is logged and skipped, and the rest are still added.
            if (sTimes == null)
                return;
            else if (sTimes.Length == 0)
                return;

            string[] parts = sTimes.Split(new char[] { ';' });
            foreach (string part in parts)
            {
                try
                {
                    if (part.Length > 0)
                    {
                        int delay = 0;

                        string part2;
                        if (part.Contains("."))
                        {
                            string[] dds = part.Split(new char[] { '.' });
                            int day = 0;
                            if (dds.Length == 2)
                                int.TryParse(dds[0], out day);
                            part2 = dds[1];
                            delay = day;
                        }
                        else
                            part2 = part;

                        string[] times = part2.Split(new char[] { '-' });

                        DateTime t1 = DateTime.Parse(times[0]);
                        DateTime t2;
                        if (times.Length == 2)
                            t2 = DateTime.Parse(times[1]);
                        else
                            t2 = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 23, 59, 59);

                        alTasks.Add(new TimeWindow(t1, t2, delay));
                    }
                }
                catch (Exception ex)
                {
                    Logger.AddMessage(ex);
                }
            }
        }

        /// <summary>
        /// Есть ли время опроса по таймеру
        /// </summary>
        /// <returns>Признак есть ли время опроса по таймеру</returns>
        private bool TimeReed()
        {
            // The first period counts from construction. With iPeriod = 600 it returns true once
            // more than 600000 ms have passed since the last hit, and the next period starts from
            // that moment.
            if (iPeriod > 0)
            {
                DateTime t = DateTime.Now;
                if (((TimeSpan)t.Subtract(lastReadPeriod)).TotalMilliseconds > iPeriod * 1000)
                {
                    lastReadPeriod = t;
                    Logger.AddMessage("[" + GetHashCode().ToString() + "] Истек интервал опроса " + iPeriod.ToString());
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Задание опроса, разобранное из правила
        /// </summary>
        private sealed partial class TimeWindow
        {
            /// <summary>
            /// Время начала
            /// </summary>
            private readonly TimeSpan ts1;
            /// <summary>
            /// Время конца
            /// </summary>
            private readonly TimeSpan ts2;
            /// <summary>
            /// Время опроса задержки в днях
            /// </summary>
            private readonly int iDelay;

            /// <summary>
            /// Признак того, что устройство опрошено
            /// </summary>
            private bool fRead;

            /// <summary>
            /// Конструктор
            /// </summary>
            /// <param name="ts">Время чтения</param>
            public TimeWindow(DateTime ts)
                : this(ts, ts, 0)
            {
                // Single-time form: the window runs from ts to the end of the day.
                ts2 = new TimeSpan(23, 59, 59);
            }

            /// <summary>
            /// Время последнего опроса устройства
            /// </summary>
            private DateTime lastReadDate = new DateTime(2000, 1, 1);

            /// <summary>
            /// Конструктор
            /// </summary>
            /// <param name="start">Время начала опроса</param>
            /// <param name="end">Время окончания опроса</param>
            /// <param name="delay">Задержка в днях</param>
            public TimeWindow(DateTime start, DateTime end, int delay)
            {
                iDelay = delay;

                // Only the time of day is kept; a start at 10:30 on any date gives ts1 = 10:30:00.
                DateTime startReedDevice = new DateTime(start.Year, start.Month, start.Day, 0, 0, 0, 0);
                DateTime endReedDevice = new DateTime(end.Year, end.Month, end.Day, 0, 0, 0, 0);

                ts1 = start - startReedDevice;
                ts2 = end - endReedDevice;

                // сразу обнуляем последний опрос
                Reset_LastTimeRead();

                Logger.AddMessage(string.Format("+++ Частный опрос {0}:{1} на {2} день откладки {3} ev = {4}",
                    ts1, end, iDelay, TimeReed(), fRead));
            }

            /// <summary>
            /// Текущее время внутри окна опроса
            /// </summary>
            public bool IsWindow()
            {
                TimeSpan now = DateTime.Now.TimeOfDay;
                return now >= ts1 && now <= ts2;
            }

            /// <summary>
            /// Пора читать в этом окне: время в окне, и с дня последнего чтения прошло не меньше
            /// дней задержки (не меньше одного)
            /// </summary>
            public bool TimeReed()
            {
                return IsWindow() && DateTime.Now.Date >= lastReadDate.Date.AddDays(Math.Max(1, iDelay));
            }

            /// <summary>
            /// Признак чтения в окне; при срабатывании окно отмечается прочитанным
            /// </summary>
            public bool IsTimeRead()
            {
                if (!TimeReed())
                    return false;
                lastReadDate = DateTime.Now;
                fRead = true;
                return true;
            }

            public void Reset_LastTimeRead()
            {
                Reset_LastTimeRead(new DateTime(2000, 1, 1));
            }

            public void Reset_LastTimeRead(DateTime date)
            {
                lastReadDate = date;
                fRead = false;
            }
        }
    }
}
