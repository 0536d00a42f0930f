// Stand-in for the engine's Coroutine: a running IEnumerator, stepped by EngineLoop; nested IEnumerators run inline.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour m_Owner;
		readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
		internal object m_Waiting;
		internal float m_ResumeTime;
		internal int m_LastStepFrame = -1;
		internal bool m_Done;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			m_Owner = owner;
			m_Stack.Push(routine);
		}

		internal void Stop()
		{
			m_Done = true;
			m_Stack.Clear();
		}

		// Runs until the next yield; false once the routine has finished.
		internal bool Step()
		{
			m_LastStepFrame = Time.frameCount;
			m_Waiting = null;
			while (!m_Done && m_Stack.Count > 0)
			{
				IEnumerator top = m_Stack.Peek();
				bool more;
				try
				{
					more = top.MoveNext();
				}
				catch (System.Exception ex)
				{
					Debug.LogException(ex, m_Owner);
					Stop();
					return false;
				}
				if (m_Done)
				{
					return false;
				}
				if (!more)
				{
					m_Stack.Pop();
					continue;
				}
				object current = top.Current;
				if (current is IEnumerator nested)
				{
					m_Stack.Push(nested);
					continue;
				}
				m_Waiting = current;
				if (current is WaitForSeconds wait)
				{
					m_ResumeTime = Time.time + wait.m_Seconds;
				}
				return true;
			}
			m_Done = true;
			return false;
		}

		// True when what the routine waits on is over (called in the frame's update phase).
		internal bool ReadyInUpdate()
		{
			object w = m_Waiting;
			if (w is WaitForEndOfFrame)
			{
				return false;
			}
			if (w is WaitForSeconds)
			{
				return Time.time >= m_ResumeTime;
			}
			if (w is Coroutine other)
			{
				return other.m_Done;
			}
			if (w is AsyncOperation op)
			{
				return op.isDone;
			}
			return m_LastStepFrame != Time.frameCount;
		}
	}
}
