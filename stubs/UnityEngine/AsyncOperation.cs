// Stand-in for the engine's AsyncOperation: work that the stand-ins finish at once.
using System;

namespace UnityEngine
{
	public class AsyncOperation : YieldInstruction
	{
		bool m_IsDone;
		Action<AsyncOperation> m_Completed;

		public bool isDone => m_IsDone;
		public float progress => m_IsDone ? 1f : 0f;

		internal void Complete()
		{
			m_IsDone = true;
			Action<AsyncOperation> handlers = m_Completed;
			m_Completed = null;
			handlers?.Invoke(this);
		}
	}
}
