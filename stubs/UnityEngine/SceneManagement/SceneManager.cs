// Stand-in for the engine's SceneManager: a load completes at once and fires sceneLoaded with the scene's name (no scene content exists).
using UnityEngine;
using System;

namespace UnityEngine.SceneManagement
{
	public static class SceneManager
	{
		public static event Action<Scene, LoadSceneMode> sceneLoaded;

		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
		{
			AsyncOperation op = new AsyncOperation();
			Load(sceneName, mode);
			op.Complete();
			return op;
		}

		// A single load replaces the scene: objects not kept by DontDestroyOnLoad go.
		static void Load(string sceneName, LoadSceneMode mode)
		{
			Scene scene = new Scene(sceneName);
			if (mode == LoadSceneMode.Single)
			{
				EngineLoop.UnloadScene();
			}
			sceneLoaded?.Invoke(scene, mode);
		}
	}
}
