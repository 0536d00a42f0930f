// Stand-in for the framework's MonoBehaviour singleton (finds or creates the live component; one it creates outlives scene loads).
using UnityEngine;

namespace ColossalFramework
{
	public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
	{
		private static T sInstance;

		public static T instance
		{
			get
			{
				if (sInstance == null)
				{
					sInstance = Object.FindObjectOfType<T>();
					if (sInstance == null)
					{
						GameObject go = new GameObject(typeof(T).Name);
						Object.DontDestroyOnLoad(go);
						sInstance = go.AddComponent<T>();
					}
				}
				return sInstance;
			}
		}

		public static bool exists
		{
			get
			{
				if (sInstance == null)
				{
					sInstance = Object.FindObjectOfType<T>();
				}
				return sInstance != null;
			}
		}

		public static void Ensure()
		{
			T ensured = instance;
			if (ensured != null)
			{
				Object.DontDestroyOnLoad(ensured.gameObject);
			}
		}
	}
}
