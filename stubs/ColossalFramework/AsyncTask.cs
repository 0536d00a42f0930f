// Stand-in for the framework's queued action: a coroutine-style step list run to its end by whoever executes it (the simulation thread).
using System;
using System.Collections;
using System.Collections.Generic;

namespace ColossalFramework
{
	public class AsyncTask : AsyncTaskBase
	{
		private readonly IEnumerator m_action;

		private volatile bool m_completed;

		private volatile bool m_failed;

		private int m_steps;

		public AsyncTask(IEnumerator action, string taskName) : base(taskName)
		{
			m_action = action;
		}

		public override bool completed => m_completed;

		public override bool failed => m_failed;

		// Unknown length: grows towards 1 with each step, 1 once ended.
		public override float progress => completedOrFailed ? 1f : 1f - 1f / (1f + m_steps * 0.1f);

		// Runs every step on the calling thread; an exception marks the task failed.
		public void Execute()
		{
			try
			{
				while (m_action != null && m_action.MoveNext())
				{
					m_steps++;
					OnStep(m_action.Current);
				}
				m_completed = true;
			}
			catch (Exception ex)
			{
				m_failed = true;
				UnityEngine.Debug.LogException(ex);
			}
		}

		protected virtual void OnStep(object current)
		{
		}
	}

	// A queued action whose steps yield values; the last one is the result.
	public class AsyncTask<T> : AsyncTask
	{
		private T m_result;

		public AsyncTask(IEnumerator<T> action, string taskName) : base(action, taskName)
		{
		}

		public T returnValue => m_result;

		protected override void OnStep(object current)
		{
			if (current is T value)
			{
				m_result = value;
			}
		}
	}
}
