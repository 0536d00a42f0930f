// Stand-in for the framework's dispatcher: a queue of actions that some thread runs in order.
using System;
using System.Collections.Generic;

namespace ColossalFramework.Threading
{
	public abstract class DispatcherBase
	{
		private readonly Queue<Task> m_queue = new Queue<Task>();

		protected readonly object m_lock = new object();

		public Task Dispatch(Action action)
		{
			Task task = new Task(action);
			lock (m_lock)
			{
				m_queue.Enqueue(task);
			}
			OnTaskAdded();
			return task;
		}

		protected virtual void OnTaskAdded()
		{
		}

		// Runs every task queued so far; tasks added while running wait for the next call.
		protected void ProcessTasks()
		{
			Task[] tasks;
			lock (m_lock)
			{
				tasks = m_queue.ToArray();
				m_queue.Clear();
			}
			foreach (Task task in tasks)
			{
				task.Execute();
			}
		}

		// Takes one task, or null when the queue is empty.
		protected Task Take()
		{
			lock (m_lock)
			{
				return m_queue.Count > 0 ? m_queue.Dequeue() : null;
			}
		}
	}
}
