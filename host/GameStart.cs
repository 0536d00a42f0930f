// The engine's part of a run, shared by the program and the tests: it reads the host options, hands the
// rest of the command line to the game, creates the first scene's object with Starter on it and gives
// the player scene the object it holds (the tool controller). Scene loads are printed as they happen.
// Host options: --frames=N (default 600), --autoload (Starter.m_autoLoad), --intro (Starter.m_loadIntro),
// --environment=NAME, --loadmode=MODE (a SimulationManager.UpdateMode), --save=NAME (once the level has
// loaded, it is saved as NAME and loaded back, as a player would).
using System;
using System.Collections.Generic;
using ColossalFramework;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class GameStart
{
	public static int frames = 600;

	public static void Start(string[] args)
	{
		bool autoLoad = false;
		bool loadIntro = false;
		string environment = null;
		string loadMode = null;
		string saveName = null;
		List<string> gameArgs = new List<string>();
		foreach (string arg in args)
		{
			if (arg.StartsWith("--frames="))
			{
				frames = int.Parse(arg.Substring(9));
			}
			else if (arg == "--autoload")
			{
				autoLoad = true;
			}
			else if (arg == "--intro")
			{
				loadIntro = true;
			}
			else if (arg.StartsWith("--environment="))
			{
				environment = arg.Substring(14);
			}
			else if (arg.StartsWith("--loadmode="))
			{
				loadMode = arg.Substring(11);
			}
			else if (arg.StartsWith("--save="))
			{
				saveName = arg.Substring(7);
			}
			else
			{
				gameArgs.Add(arg);
			}
		}
		CommandLine.arguments = gameArgs.ToArray();
		GameObject scene = new GameObject("Starter");
		scene.SetActive(false);
		Starter starter = scene.AddComponent<Starter>();
		starter.m_autoLoad = autoLoad;
		starter.m_loadIntro = loadIntro;
		if (environment != null)
		{
			starter.m_environment = environment;
		}
		if (loadMode != null)
		{
			starter.m_loadMode = (SimulationManager.UpdateMode)Enum.Parse(typeof(SimulationManager.UpdateMode), loadMode);
		}
		string playerScene = starter.m_mainScene;
		SceneManager.sceneLoaded += delegate(Scene loaded, LoadSceneMode mode)
		{
			Console.WriteLine("Scene loaded: " + loaded.name + " (" + mode + ")");
			if (loaded.name == playerScene)
			{
				GameObject tools = new GameObject("Tool Controller");
				tools.tag = "GameController";
				tools.AddComponent<ToolController>();
			}
		};
		if (saveName != null)
		{
			GameObject saver = new GameObject("Save and load back");
			UnityEngine.Object.DontDestroyOnLoad(saver);
			SaveAndLoadBack save = saver.AddComponent<SaveAndLoadBack>();
			save.m_saveName = saveName;
			save.m_playerScene = playerScene;
			save.m_uiScene = starter.m_uiScene;
		}
		scene.SetActive(true);
	}

	/// <summary>
	/// Runs one frame at the engine's pace: vsync waits for the display (60 Hz) every vSyncCount
	/// refreshes; without vsync a target frame rate caps the frames; with neither, frames run at once.
	/// </summary>
	public static void RunFrame()
	{
		double seconds = 0.0;
		if (QualitySettings.vSyncCount > 0)
		{
			seconds = QualitySettings.vSyncCount / 60.0;
		}
		else if (Application.targetFrameRate > 0)
		{
			seconds = 1.0 / Application.targetFrameRate;
		}
		s_frameWatch.Restart();
		EngineLoop.RunFrame();
		double left = seconds - s_frameWatch.Elapsed.TotalSeconds;
		if (left > 0.0)
		{
			System.Threading.Thread.Sleep(TimeSpan.FromSeconds(left));
		}
	}

	private static readonly System.Diagnostics.Stopwatch s_frameWatch = new System.Diagnostics.Stopwatch();

	/// <summary>
	/// What the simulation has done so far, for the run's last line.
	/// </summary>
	public static string SimulationSummary()
	{
		if (!Singleton<SimulationManager>.exists)
		{
			return "no simulation";
		}
		SimulationManager simulation = Singleton<SimulationManager>.instance;
		int stepping = SimulationManager.GetManagers<ISimulationManager>().Count;
		return "simulation frame " + simulation.m_currentFrameIndex + ", tick " + simulation.m_currentTickIndex + ", game time " + simulation.m_currentGameTime.ToString("yyyy-MM-dd HH:mm") + ", " + stepping + " managers stepping";
	}
}
