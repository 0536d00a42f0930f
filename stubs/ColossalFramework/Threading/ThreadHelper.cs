// Stand-in for the framework's thread hub: the main-thread dispatcher and the background task queue.
using System.Threading;
using UnityEngine;

namespace ColossalFramework.Threading
{
	public static class ThreadHelper
	{
		private static readonly Dispatcher sDispatcher = new Dispatcher();

		private static readonly TaskDistributor sTaskDistributor = new TaskDistributor();

		private static Thread sMainThread;

		private static DispatcherPump sPump;

		// The thread that first asks for the dispatcher is taken as the engine's main thread.
		public static Dispatcher dispatcher
		{
			get
			{
				if (sMainThread == null)
				{
					sMainThread = Thread.CurrentThread;
				}
				if (Thread.CurrentThread == sMainThread && sPump == null)
				{
					GameObject go = new GameObject("ThreadHelper");
					Object.DontDestroyOnLoad(go);
					sPump = go.AddComponent<DispatcherPump>();
					sPump.m_dispatcher = sDispatcher;
				}
				return sDispatcher;
			}
		}

		public static TaskDistributor taskDistributor => sTaskDistributor;
	}
}
