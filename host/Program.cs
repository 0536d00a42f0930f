// The start: does the engine's part (GameStart) and runs frames until the game quits or the frame count
// is reached; the simulation runs on the thread the game starts.
using System;
using UnityEngine;

internal static class Program
{
	private static int Main(string[] args)
	{
		GameStart.Start(args);
		int frame = 0;
		while (frame < GameStart.frames && !EngineLoop.quitRequested)
		{
			GameStart.RunFrame();
			frame++;
		}
		bool quit = EngineLoop.quitRequested;
		string summary = GameStart.SimulationSummary();
		Application.Quit();
		Console.WriteLine("Host: " + frame + " frames run" + (quit ? ", the game quit" : "") + "; " + summary);
		return 0;
	}
}
