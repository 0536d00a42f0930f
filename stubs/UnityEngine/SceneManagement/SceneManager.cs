// Stand-in for the engine's SceneManager: a load records the scene's name, completes at once and fires sceneLoaded (no scene content exists).
using UnityEngine;
using System;

namespace UnityEngine.SceneManagement
{
	public static class SceneManager
	{
		static Scene s_active = new Scene(string.Empty);

		public static event Action<Scene, LoadSceneMode> sceneLoaded;

		public static Scene GetActiveScene() => s_active;

		public static void LoadScene(string sceneName)
		{
			LoadScene(sceneName, LoadSceneMode.Single);
		}

		public static void LoadScene(string sceneName, LoadSceneMode mode)
		{
			Load(sceneName, mode);
		}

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
				s_active = scene;
			}
			sceneLoaded?.Invoke(scene, mode);
		}
	}
}
