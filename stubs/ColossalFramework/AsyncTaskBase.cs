// Stand-in for the framework's base of long-running work that the UI can follow (name, progress, end).
using System.Collections;
using UnityEngine;

namespace ColossalFramework
{
	public abstract class AsyncTaskBase
	{
		protected AsyncTaskBase(string taskName)
		{
			name = taskName;
		}

		public string name { get; }

		public abstract bool completed { get; }

		public abstract bool failed { get; }

		public bool completedOrFailed => completed || failed;

		// From 0 to 1.
		public abstract float progress { get; }

		// A coroutine on owner that ends when the task has ended.
		public Coroutine WaitTaskCompleted(MonoBehaviour owner)
		{
			return owner.StartCoroutine(WaitRoutine());
		}

		private IEnumerator WaitRoutine()
		{
			while (!completedOrFailed)
			{
				yield return null;
			}
		}
	}
}
