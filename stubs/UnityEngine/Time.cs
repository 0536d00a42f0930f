// Stand-in for the engine's Time: game time advanced by EngineLoop.RunFrame, real time from a stopwatch.
using System.Diagnostics;

namespace UnityEngine
{
	public static class Time
	{
		static readonly Stopwatch s_clock = Stopwatch.StartNew();

		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; }
		internal static int frameCount { get; set; }

		// Longest game-time step of one frame, as the engine caps it.
		internal static float maximumDeltaTime { get; set; } = 0.3333333f;

		public static float realtimeSinceStartup => (float)s_clock.Elapsed.TotalSeconds;
	}
}
