// Stand-in for the framework's worker queue: actions run in order on one background thread.
using System.Threading;

namespace ColossalFramework.Threading
{
	public class TaskDistributor : DispatcherBase
	{
		private readonly SemaphoreSlim m_signal = new SemaphoreSlim(0);

		private Thread m_worker;

		protected override void OnTaskAdded()
		{
			lock (m_lock)
			{
				if (m_worker == null)
				{
					m_worker = new Thread(Work);
					m_worker.IsBackground = true;
					m_worker.Name = "TaskDistributor";
					m_worker.Start();
				}
			}
			m_signal.Release();
		}

		private void Work()
		{
			while (true)
			{
				m_signal.Wait();
				Take()?.Execute();
			}
		}
	}
}
