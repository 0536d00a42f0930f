// Stand-in for the framework's task: an action run once on some thread, that can be polled or waited for.
using System;
using System.Threading;

namespace ColossalFramework.Threading
{
	public class Task
	{
		private readonly Action m_action;

		private readonly ManualResetEventSlim m_done = new ManualResetEventSlim(false);

		private int m_started;

		private Exception m_exception;

		public Task(Action action)
		{
			m_action = action ?? throw new ArgumentNullException(nameof(action));
		}

		// A task that has not started yet; Run starts it.
		public static Task Create(Action action)
		{
			return new Task(action);
		}

		public bool hasEnded => m_done.IsSet;

		// What the action threw, or null.
		public Exception exception => m_exception;

		// Starts the action on a background thread.
		public Task Run()
		{
			Thread thread = new Thread(Execute);
			thread.IsBackground = true;
			thread.Name = "Task";
			thread.Start();
			return this;
		}

		// Runs the action on the calling thread, once; a second call does nothing.
		internal void Execute()
		{
			if (Interlocked.Exchange(ref m_started, 1) != 0)
			{
				return;
			}
			try
			{
				m_action();
			}
			catch (Exception ex)
			{
				m_exception = ex;
				CODebugBase<InternalLogChannel>.Error(InternalLogChannel.Threading, "Task failed: " + ex);
			}
			finally
			{
				m_done.Set();
			}
		}

		public void Wait()
		{
			m_done.Wait();
		}
	}
}
