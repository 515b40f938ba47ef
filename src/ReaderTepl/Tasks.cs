/*
 * Task descriptors for the device reading machinery. TaskIdent carries a point id, an owner object
 * and a send callback. The TaskInfo subclasses each fix a task type and add what that request
 * needs: a date range, a polling period or a value to write. The two nested comparers order
 * archive tasks by date range and current-period tasks by period. Both take untyped objects and
 * return 0 instead of throwing when a cast or comparison fails.
 */
using System;
using System.Collections.Generic;
using DeviceWork;
using BDConfigTepl;
using System.Collections;

namespace ReaderTepl
{
    /// <summary>
    /// Point id, owner and callback are set once in the constructor through private setters, and
    /// only derived types may replace SendData. A point id of -1 is used when none is given.
    /// </summary>
    public class TaskIdent : ITaskIdent
    {
        public TaskIdent(int pointId = -1, object own = null, SendDataProc send = null)
        {
            SetIdPoint(pointId);
            SetOwnner(own);
            SendData = send;
        }

        private int _pointId;
        public int idPoint { get { return _pointId; } }
        private void SetIdPoint(int value) { _pointId = value; }

        private object _ownner;
        public object ownner { get { return _ownner; } }
        private void SetOwnner(object value) { _ownner = value; }

        private SendDataProc _SendData;
        public SendDataProc SendData
        {
            get { return _SendData; }
            protected set { _SendData = value; }
        }
    }

    // Набор данных для механизмов запросов данных с прибора
    public class TaskInfoJournal : TaskInfo
    {
        /// <summary>
        /// Always typed ReadJournal; a null dateEnd leaves the range open at the end.
        /// </summary>
        public TaskInfoJournal(int taskId, int pointId, SendDataProc sendProc, DateTime dateStart, DateTime? dateEnd)
            : base(taskId, pointId, sendProc, TaskType.ReadJournal)
        {
            DateStart = dateStart;
            DateEnd = dateEnd;
        }

        private DateTime _dateStart;
        public DateTime DateStart
        {
            get { return _dateStart; }
            set { _dateStart = value; }
        }

        private DateTime? _dateEnd;
        public DateTime? DateEnd
        {
            get { return _dateEnd; }
            set { _dateEnd = value; }
        }
    }

    public class TaskInfoAppendArchives : TaskInfo
    {
        public TaskInfoAppendArchives(int taskId, int pointId, DateTime dateStart, DateTime? dateEnd, SendDataProc sendProc, TaskType taskType, int sabotageMask,bool autoCancel,int oneday)
            : base(taskId, pointId, sendProc, taskType)
        {
            // DateInitial keeps the constructor's start even if DateStart is later changed through
            // its public setter.
            DateStart = _dateInitial = dateStart;
            DateEnd = dateEnd;
            // sabotageMask packs two values: the low byte is the sabotage type and the next byte
            // is the channel. For example, 0x0302 gives TestMagnet = (TypeSabotag)2 and
            // ChannelMagnetTest = 3, and bits above the lowest 16 are ignored.
            _SabotageChannel = sabotageMask;
            this.AutoCancel = autoCancel;
            _OneDayFlag = oneday;
        }


        private DateTime _dateStart;
        public DateTime DateStart
        {
            get { return _dateStart; }
            set { _dateStart = value; }
        }

        private DateTime _dateInitial;
        public DateTime DateInitial
        {
            get { return _dateInitial; }
        }

        private DateTime? _dateEnd;
        public DateTime? DateEnd
        {
            get { return _dateEnd; }
            set { _dateEnd = value; }
        }

        private int _OneDayFlag=0;
        public int OneDay
        {
            get { return _OneDayFlag; }
        }

        // Целевое значение магнита 
        private readonly int _SabotageChannel;
        public TypeSabotag TestMagnet { get { return (TypeSabotag)(_SabotageChannel & 0xFF); } }

        public byte ChannelMagnetTest { get { return (byte)((_SabotageChannel & 0xFF00) >> 8); } }  

        private bool _autoCancel;
        public bool AutoCancel
        {
            get { return _autoCancel; }
            private set { _autoCancel = value; }
        }

        // Сортировка заданий по дате
        internal sealed class DateEndComparer : IComparer
        {
            /// <summary>
            /// Open-ended tasks (DateEnd null) sort before bounded ones. Otherwise tasks are
            /// ordered by DateStart, and only two bounded tasks with equal starts fall back to
            /// DateEnd. Differences are truncated to whole seconds, so starts less than a second
            /// apart count as equal. Example: A starts at 10:00 with no end and B starts at 09:00
            /// and ends at 12:00, so A comes first (-1) despite its later start.
            /// </summary>
            public int Compare(object a, object b)
            {
                try
                {
                    TaskInfoAppendArchives taskA = (TaskInfoAppendArchives)a;
                    TaskInfoAppendArchives taskB = (TaskInfoAppendArchives)b;
                    bool endDateAIsEmpy = taskA.DateEnd == null;
                    if (endDateAIsEmpy != (taskB.DateEnd == null)) return endDateAIsEmpy ? -1 : 1;
                    int dsStart = (int)(taskA.DateStart - taskB.DateStart).TotalSeconds;
                    if ((dsStart != 0) || endDateAIsEmpy) return dsStart;
                    return (int)(taskA.DateEnd.Value - taskB.DateEnd.Value).TotalSeconds;
                }
                catch { }
                // Reached when a cast fails or an argument is null; the pair is then treated as
                // equal.
                return 0;
            }
        }

    }

    public class TaskInfoCurrentPeriod : TaskInfo
    {
        /// <summary>
        /// Period is fixed at construction and is the only key PeriodComparer uses.
        /// </summary>
        public TaskInfoCurrentPeriod(int taskId, int pointId, int period, SendDataProc sendProc)
            : base(taskId, pointId, sendProc, TaskType.ReadCurrentPeriod)
        {
            SetPeriod(period);
        }

        private int _Period;
        public int Period
        {
            get { return _Period; }
        }
        private void SetPeriod(int value) { _Period = value; }

        internal sealed class PeriodComparer : IComparer
        {
            /// <summary>
            /// Orders ascending by Period using plain subtraction, e.g. periods 5 and 60 give -55;
            /// a failed cast falls through to 0.
            /// </summary>
            public int Compare(object a, object b)
            {
                try
                {
                    TaskInfoCurrentPeriod taskA = (TaskInfoCurrentPeriod)a;
                    TaskInfoCurrentPeriod taskB = (TaskInfoCurrentPeriod)b;
                    return taskA.Period - taskB.Period;
                }
                catch { }
                return 0;
            }
        }

    }

    public class TaskInfoWriteCurrents : TaskInfo
    {
        /// <summary>
        /// Write tasks carry no task id (-1 is passed to the base) and are always typed
        /// WriteCurrent; the value to write cannot change after construction.
        /// </summary>
        public TaskInfoWriteCurrents(int pointId, SendDataProc sendProc, ParametrValue value)
            : base(-1, pointId, sendProc, TaskType.WriteCurrent)
        {
            SetValue(value);
        }
        private ParametrValue _Value;
        public ParametrValue Value
        {
            get { return _Value; }
        }
        private void SetValue(ParametrValue value) { _Value = value; }
    }
}
