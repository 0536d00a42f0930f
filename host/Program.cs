// The start: does the engine's part. It creates the first scene's object with Starter on it, hands the
// command line to the game and runs frames until the game quits or the frame count is reached.
// Host options (the rest goes to the game): --frames=N (default 600), --autoload (Starter.m_autoLoad),
// --intro (Starter.m_loadIntro), --environment=NAME, --loadmode=MODE (a SimulationManager.UpdateMode).
using System;
using System.Collections.Generic;
using ColossalFramework;
using UnityEngine;

internal static class Program
{
	private static int Main(string[] args)
	{
		int frames = 600;
		bool autoLoad = false;
		bool loadIntro = false;
		string environment = null;
		string loadMode = null;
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
		scene.SetActive(true);
		int frame = 0;
		while (frame < frames && !EngineLoop.quitRequested)
		{
			EngineLoop.RunFrame();
			frame++;
		}
		Application.Quit();
		Console.WriteLine("Host: " + frame + " frames run" + (EngineLoop.quitRequested ? ", the game quit" : ""));
		return 0;
	}
}
