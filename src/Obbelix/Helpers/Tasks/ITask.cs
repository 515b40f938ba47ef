namespace Obbelix.Helpers.Tasks
{
	/// <summary>
	/// The result that ITask.Executed receives when a task finishes.
	/// </summary>
	public enum TaskResult
	{
		Fail,
		Success,
		Canceled,
	}

	/// <summary>
	/// Handler for ITaskProgress.ProgressNotify. sender gives the current and maximum progress
	/// values.
	/// </summary>
	public delegate void TaskProgressEventHandler( ITaskProgress sender, TaskProgressEventArgs e );

	/// <summary>
	/// Интерфейс абстрактной задачи.
	/// </summary>
	public interface ITask
	{
		/// <summary>
		/// Запуск продолжения выполнения задачи.
		/// </summary>
		/// <returns>
		/// true выполнение не завершено - повторить заново.
		/// false завершение выполнения.
		/// </returns>
		bool Execute();

		/// <summary>
		/// Сообщить о окончании выполнения.
		/// </summary>
		/// <param name="result">Результат выполнения.</param>
		void Executed( TaskResult result );
	}

	/// <summary>
	/// Задача контролирующая кол-во выполнений.
	/// </summary>
	public interface ITaskRepeatFeature : ITask
	{
		/// <summary>
		/// Для обертывания с целью управления кол-вом выполнений.
		/// Если не реализовать то будет выполнено execute до первого результата false.
		/// </summary>
		/// <returns>Кол-во повторений, -1 без ограничений.</returns>
		int IsRepeat();
	}

	/// <summary>
	/// Задача сообщающая о своем прогрессе выполнения.
	/// </summary>
	public interface ITaskProgress
	{
		/// <summary>
		/// Максимальное значение прогресса.
		/// </summary>
		int ProgressMaximum { get; }

		/// <summary>
		/// Текущее значение прогресса.
		/// </summary>
		int ProgressCurrent { get; }

		/// <summary>
		/// Событие, возникающее при увеличении прогресса.
		/// </summary>
		event TaskProgressEventHandler ProgressNotify;
	}

	/// <summary>
	/// Задача, которая может обрабатывать добавление/удаление в очереди.
	/// </summary>
	public interface ITaskQueueFeature : ITask
	{
		/// <summary>
		/// Оповещение очереди о добавлении задачи.
		/// </summary>
		/// <param name="queue">Очередь.</param>
		void QueueAdded( TaskQueue queue );

		/// <summary>
		/// Оповещение очереди об удалении задачи.
		/// </summary>
		/// <param name="queue">Очередь.</param>
		void QueueRemoved( TaskQueue queue );
	}
}
