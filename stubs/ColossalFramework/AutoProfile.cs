// Stand-in for the framework's scoped timer: measures a using-block and logs how long it took.
using System;
using System.Diagnostics;

namespace ColossalFramework
{
	public sealed class AutoProfile : IDisposable
	{
		private readonly string m_name;

		private readonly Stopwatch m_watch;

		private AutoProfile(string name)
		{
			m_name = name;
			m_watch = Stopwatch.StartNew();
		}

		public static AutoProfile Start(string name)
		{
			return new AutoProfile(name);
		}

		public void Dispose()
		{
			m_watch.Stop();
			CODebugBase<InternalLogChannel>.Log(InternalLogChannel.BuildConfig, m_name + " took " + m_watch.Elapsed.TotalMilliseconds.ToString("F2") + " ms");
		}
	}
}
