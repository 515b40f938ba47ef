using System;
using System.Collections.Generic;

namespace ReaderTepl
{
    /// <summary>
    /// История событий соединения: последние deep записей (время, уровень, текст).
    /// Пишут в неё коннекторы SerialTepl и потоки опроса ReaderTepl.
    /// </summary>
    public class EventsHistory
    {
        public class HistoryEvent
        {
            public DateTime Time;
            public HistoryEventType Type;
            public string Message;

            public override string ToString()
            {
                return string.Format("{0:dd.MM.yyyy HH:mm:ss} [{1}] {2}", Time, Type, Message);
            }
        }

        private readonly Queue<HistoryEvent> events = new Queue<HistoryEvent>();
        private readonly int deep;

        /// <param name="deep">Сколько последних записей хранить</param>
        public EventsHistory(int deep)
        {
            this.deep = deep;
        }

        /// <summary>
        /// Записи от старых к новым.
        /// </summary>
        public HistoryEvent[] Events
        {
            get { lock (events) return events.ToArray(); }
        }

        public void Add(HistoryEventType type, string message)
        {
            lock (events)
            {
                events.Enqueue(new HistoryEvent { Time = DateTime.Now, Type = type, Message = message });
                while (events.Count > Math.Max(deep, 0))
                    events.Dequeue();
            }
        }

        /// <summary>
        /// Готовый текст записи (уровень Info).
        /// </summary>
        public void Add(string message)
        {
            Add(HistoryEventType.Info, message);
        }

        public void Debug(string message) { Add(HistoryEventType.Debug, message); }

        public void Info(string message) { Add(HistoryEventType.Info, message); }

        public void Warning(string message) { Add(HistoryEventType.Warning, message); }

        public void Error(string message) { Add(HistoryEventType.Error, message); }
    }
}
