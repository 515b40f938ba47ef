using System;

namespace BDConfigTepl
{
    /// <summary>
    /// Виды заданий опроса ("Tepl"."Task_cnt".typ_task), те же номера, что у ReaderTepl.TaskType
    /// </summary>
    public enum TaskTypes
    {
        ReadCurrent,
        ReadCurrentPeriod,
        ReadHourArhLacking,
        ReadDayArhLacking,
        ReadMonthArhLacking,
        ReadHalfHourArhLacking,
        ReadVariantArhLacking,
        ReadJournal,
        WriteCurrent,
    }

    /// <summary>
    /// Задание опроса параметра ресурса ("Tepl"."Task_cnt")
    /// </summary>
    [Serializable]
    public class TaskItem
    {
        /// <summary>
        /// Task_id
        /// </summary>
        public int id { get; set; }

        /// <summary>
        /// Задания нет в базе
        /// </summary>
        public bool IsNew
        {
            get { return id <= 0; }
        }

        public bool Activ { get; set; }

        /// <summary>
        /// Период текущего опроса
        /// </summary>
        public int Period { get; set; }

        /// <summary>
        /// Начало архивного опроса (hours)
        /// </summary>
        public DateTime DateStart { get; set; }

        /// <summary>
        /// mask
        /// </summary>
        public int MagnetTestMask { get; set; }

        /// <summary>
        /// Задание запущено
        /// </summary>
        public bool Locked { get; set; }
    }

    /// <summary>
    /// Задания параметра ресурса по видам
    /// </summary>
    [Serializable]
    public class ParametrTasks
    {
        public TaskItems tsk { get; } = new TaskItems();
    }

    /// <summary>
    /// Задание каждого вида; вид - TaskTypes или ReaderTepl.TaskType (по номеру).
    /// Вида без записи в базе - новое пустое задание (IsNew)
    /// </summary>
    [Serializable]
    public class TaskItems
    {
        private readonly TaskItem[] items = new TaskItem[Enum.GetValues(typeof(TaskTypes)).Length];

        public TaskItems()
        {
            for (int i = 0; i < items.Length; i++)
                items[i] = new TaskItem();
        }

        public TaskItem this[Enum type]
        {
            get { return items[Convert.ToInt32(type)]; }
            set { items[Convert.ToInt32(type)] = value; }
        }
    }
}
