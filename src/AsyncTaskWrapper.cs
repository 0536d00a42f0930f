using ColossalFramework;
using ColossalFramework.Threading;

/// <summary>
/// Follows a group of worker tasks as one task the UI can show: it ends when all have ended,
/// and has failed when any of them threw.
/// </summary>
public class AsyncTaskWrapper : AsyncTaskBase
{
	private readonly Task[] m_Tasks;

	public AsyncTaskWrapper(string taskName, Task[] tasks) : base(taskName)
	{
		m_Tasks = tasks ?? new Task[0];
	}

	public override bool completed
	{
		get
		{
			foreach (Task task in m_Tasks)
			{
				if (task != null && (!task.hasEnded || task.exception != null))
				{
					return false;
				}
			}
			return true;
		}
	}

	public override bool failed
	{
		get
		{
			foreach (Task task in m_Tasks)
			{
				if (task != null && task.hasEnded && task.exception != null)
				{
					return true;
				}
			}
			return false;
		}
	}

	public override float progress
	{
		get
		{
			if (m_Tasks.Length == 0)
			{
				return 1f;
			}
			int ended = 0;
			foreach (Task task in m_Tasks)
			{
				if (task == null || task.hasEnded)
				{
					ended++;
				}
			}
			return (float)ended / m_Tasks.Length;
		}
	}
}
