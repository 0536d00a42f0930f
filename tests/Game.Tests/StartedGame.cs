using System;
using System.Collections.Generic;
using System.Diagnostics;
using ColossalFramework;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The game started once per process through Starter, as host/ starts it (GameStart, --autoload), with a
// bad game option on the command line; Ensure runs frames until the new game has loaded. The log and
// the scene loads are kept for the tests. The simulation thread is stopped when the process ends.
public static class StartedGame
{
	public static readonly List<string> log = new List<string>();

	public static readonly List<string> scenes = new List<string>();

	private static readonly object s_lock = new object();

	private static bool s_started;

	public static LoadingManager loading => Singleton<LoadingManager>.instance;

	public static SimulationManager simulation => Singleton<SimulationManager>.instance;

	public static void Ensure()
	{
		lock (s_lock)
		{
			if (!s_started)
			{
				s_started = true;
				Application.logMessageReceived += delegate(string message, string stackTrace, LogType type)
				{
					lock (log)
					{
						log.Add(message);
					}
				};
				SceneManager.sceneLoaded += (scene, mode) => scenes.Add(scene.name);
				AppDomain.CurrentDomain.ProcessExit += (sender, e) => Stop();
				GameStart.Start(new string[] { "--autoload", "-limitfps=notanumber" });
			}
			Assert.True(RunUntil(() => loading.m_loadingComplete && !loading.m_currentlyLoading), "the new game did not load");
		}
	}

	/// <summary>
	/// Runs frames at the engine's pace until done() holds; false after the time is up.
	/// </summary>
	public static bool RunUntil(Func<bool> done, double seconds = 60.0)
	{
		Stopwatch watch = Stopwatch.StartNew();
		while (!done())
		{
			if (watch.Elapsed.TotalSeconds > seconds)
			{
				return false;
			}
			GameStart.RunFrame();
		}
		return true;
	}

	public static bool Logged(string text)
	{
		lock (log)
		{
			return log.Exists(line => line.Contains(text));
		}
	}

	private static void Stop()
	{
		if (Singleton<SimulationManager>.exists)
		{
			UnityEngine.Object.DestroyImmediate(Singleton<SimulationManager>.instance.gameObject);
		}
	}
}
