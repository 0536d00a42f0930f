// Stand-in for the framework's per-thread step timer (how long each simulation step of a manager takes).
using System.Diagnostics;

namespace ColossalFramework
{
	public class ThreadProfiler
	{
		private readonly Stopwatch m_watch = new Stopwatch();

		private long m_stepCount;

		private double m_totalMilliseconds;

		private double m_lastMilliseconds;

		public void BeginStep()
		{
			m_watch.Restart();
		}

		public void EndStep()
		{
			m_watch.Stop();
			m_lastMilliseconds = m_watch.Elapsed.TotalMilliseconds;
			m_totalMilliseconds += m_lastMilliseconds;
			m_stepCount++;
		}

		public double averageStepMilliseconds => m_stepCount == 0 ? 0.0 : m_totalMilliseconds / m_stepCount;
	}
}
