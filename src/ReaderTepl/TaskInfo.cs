/*
 * Holds one task's id, type, cancellation handle and status flags, and builds a TaskIdent from the
 * point id, this object and the send callback; TaskComparer sorts tasks so that those of equal
 * type end up adjacent.
 */
using System;
using System.Timers;
using BDConfigTepl;
using DeviceWork;
using Logging;
using Pulsar.LoraRpc;
using Pulsar.USPD;
using UspdController;

namespace ReaderTepl
{
    public class TaskInfo
    {
        public TaskInfo(int taskId, int pointId, SendDataProc sendProc, TaskType taskType)
        {
            Id = taskId;
            Type = taskType;
            LastQualitGood = true;
            // Id and Type are assigned first, so TaskIdent already sees them when it receives
            // this.
            TaskIdnt = new TaskIdent(pointId, this, sendProc);
        }

        public int Id { get; private set; }
        public TaskType Type { get; private set; }
        public ICancelEx Cancel { get; set; }
        public ITaskIdent TaskIdnt { get; private set; }
        public bool LastQualitGood { get; set; }
        public bool Canceled { get; set; }

        /// <summary>
        /// Группировка заданий по типу
        /// </summary>
        internal sealed class TaskComparer : System.Collections.IComparer
        {
            public int Compare(object a, object b)
            {
                // Orders by the difference of the Type values; any argument that is not a TaskInfo
                // makes the cast throw.
                return ((TaskInfo)a).Type - ((TaskInfo)b).Type;
            }
        }
    }
}
