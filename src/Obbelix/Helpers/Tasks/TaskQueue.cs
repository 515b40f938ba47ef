/*
 * Lists tasks and tells each task that implements ITaskQueueFeature when it is added or removed.
 */
using System;
using System.Collections.Generic;

namespace Obbelix.Helpers.Tasks
{
	public class TaskProgressEventArgs : EventArgs
	{
	}

	/// <summary>
	/// Очередь задач.
	/// </summary>
	public class TaskQueue
	{
		private readonly List<ITask> tasks = new List<ITask>();

		public void Add( ITask task )
		{
			tasks.Add( task );
			( task as ITaskQueueFeature )?.QueueAdded( this );
		}

		public void Remove( ITask task )
		{
			// The task is notified only if it was in the list; Add does not check for duplicates,
			// and each Remove takes out one entry.
			if ( tasks.Remove( task ) ) {
				( task as ITaskQueueFeature )?.QueueRemoved( this );
			}
		}
	}
}
