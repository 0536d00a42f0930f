// Stand-in for the engine's player loop: the host (or a test) calls RunFrame to advance time and run scripts.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static class EngineLoop
	{
		sealed class PendingInvoke
		{
			public MonoBehaviour m_Target;
			public string m_Method;
			public float m_Time;
			public float m_Repeat;
		}

		static readonly object s_lock = new object();
		static readonly List<GameObject> s_gameObjects = new List<GameObject>();
		static readonly List<ScriptableObject> s_scriptableObjects = new List<ScriptableObject>();
		static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
		static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
		static readonly List<PendingInvoke> s_invokes = new List<PendingInvoke>();
		static readonly List<KeyValuePair<Object, float>> s_destroyQueue = new List<KeyValuePair<Object, float>>();
		static float s_lastRealTime = -1f;

		// Set by Application.Quit once no script cancelled the quit; the host stops running frames.
		public static bool quitRequested;

		// Runs one frame with a game-time step equal to the real time since the last frame (capped as the engine does).
		public static void RunFrame()
		{
			float now = Time.realtimeSinceStartup;
			float dt = s_lastRealTime < 0f ? 0.02f : now - s_lastRealTime;
			RunFrame(dt);
		}

		// Runs one frame with the given game-time step: Start, Update, coroutines, invokes, LateUpdate, end-of-frame, then destroys.
		public static void RunFrame(float deltaTime)
		{
			s_lastRealTime = Time.realtimeSinceStartup;
			Time.deltaTime = Math.Max(0f, Math.Min(deltaTime, Time.maximumDeltaTime));
			Time.time += Time.deltaTime;
			Time.frameCount++;

			// Scripts hear only Start, Update and LateUpdate in this loop, with no FixedUpdate or
			// OnGUI. Unity's player loop also runs FixedUpdate, with physics, on a fixed time step
			// before Update each frame.
			List<MonoBehaviour> behaviours = Snapshot(s_behaviours);
			foreach (MonoBehaviour b in behaviours)
			{
				if (!b.m_Started && b.m_EnabledState && !b.m_Destroyed)
				{
					b.m_Started = true;
					b.SendMessage("Start");
				}
			}
			foreach (MonoBehaviour b in behaviours)
			{
				if (b.m_Started && b.m_EnabledState && !b.m_Destroyed)
				{
					b.SendMessage("Update");
				}
			}
			RunCoroutines(false);
			RunInvokes();
			foreach (MonoBehaviour b in behaviours)
			{
				if (b.m_Started && b.m_EnabledState && !b.m_Destroyed)
				{
					b.SendMessage("LateUpdate");
				}
			}
			RunCoroutines(true);
			RunDestroys();
		}

		// Destroys every object that was not marked DontDestroyOnLoad (a single scene load does this).
		internal static void UnloadScene()
		{
			foreach (GameObject go in Snapshot(s_gameObjects))
			{
				if (!go.m_Destroyed && !go.m_DontDestroy && (object)go.transform.parent == null)
				{
					go.DestroyNow();
				}
			}
		}

		// Application.Quit: every live script hears OnApplicationQuit; true when none called Application.CancelQuit.
		internal static bool SendApplicationQuit()
		{
			Application.s_quitCancelled = false;
			foreach (MonoBehaviour b in Snapshot(s_behaviours))
			{
				if (!b.m_Destroyed && b.m_Awoken)
				{
					b.SendMessage("OnApplicationQuit");
				}
			}
			return !Application.s_quitCancelled;
		}

		static List<T> Snapshot<T>(List<T> list)
		{
			lock (s_lock)
			{
				return new List<T>(list);
			}
		}

		internal static void Register(Object obj)
		{
			lock (s_lock)
			{
				if (obj is GameObject go)
				{
					s_gameObjects.Add(go);
				}
				else if (obj is MonoBehaviour mb)
				{
					s_behaviours.Add(mb);
				}
				else if (obj is ScriptableObject so)
				{
					s_scriptableObjects.Add(so);
				}
			}
		}

		internal static void Unregister(Object obj)
		{
			lock (s_lock)
			{
				if (obj is GameObject go)
				{
					s_gameObjects.Remove(go);
				}
				else if (obj is MonoBehaviour mb)
				{
					s_behaviours.Remove(mb);
				}
				else if (obj is ScriptableObject so)
				{
					s_scriptableObjects.Remove(so);
				}
			}
		}

		internal static List<GameObject> GameObjects() => Snapshot(s_gameObjects);

		// Live objects of a type: components on active objects, game objects that are active, scriptable objects.
		internal static IEnumerable<Object> LiveObjects(Type type)
		{
			if (type == typeof(GameObject))
			{
				foreach (GameObject go in Snapshot(s_gameObjects))
				{
					if (go.activeInHierarchy)
					{
						yield return go;
					}
				}
				yield break;
			}
			if (typeof(Component).IsAssignableFrom(type) || type.IsAssignableFrom(typeof(Component)))
			{
				foreach (GameObject go in Snapshot(s_gameObjects))
				{
					if (!go.activeInHierarchy)
					{
						continue;
					}
					foreach (Component c in go.GetComponents(type))
					{
						yield return c;
					}
				}
			}
			if (typeof(ScriptableObject).IsAssignableFrom(type) || type.IsAssignableFrom(typeof(ScriptableObject)))
			{
				foreach (ScriptableObject so in Snapshot(s_scriptableObjects))
				{
					if (!so.m_Destroyed && type.IsInstanceOfType(so))
					{
						yield return so;
					}
				}
			}
		}

		internal static void QueueDestroy(Object obj, float when)
		{
			lock (s_lock)
			{
				s_destroyQueue.Add(new KeyValuePair<Object, float>(obj, when));
			}
		}

		static void RunDestroys()
		{
			List<Object> due = new List<Object>();
			lock (s_lock)
			{
				for (int i = 0; i < s_destroyQueue.Count; i++)
				{
					if (s_destroyQueue[i].Value <= Time.time)
					{
						due.Add(s_destroyQueue[i].Key);
						s_destroyQueue.RemoveAt(i--);
					}
				}
			}
			foreach (Object obj in due)
			{
				if (!obj.m_Destroyed)
				{
					obj.DestroyNow();
				}
			}
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			Coroutine c = new Coroutine(owner, routine);
			if (c.Step())
			{
				lock (s_lock)
				{
					s_coroutines.Add(c);
				}
			}
			return c;
		}

		internal static void StopCoroutines(MonoBehaviour owner)
		{
			foreach (Coroutine c in Snapshot(s_coroutines))
			{
				if (c.m_Owner == (object)owner)
				{
					c.Stop();
				}
			}
		}

		static void RunCoroutines(bool endOfFrame)
		{
			foreach (Coroutine c in Snapshot(s_coroutines))
			{
				if (c.m_Done || c.m_Owner.m_Destroyed || !c.m_Owner.gameObject.activeInHierarchy)
				{
					c.Stop();
				}
				else if (endOfFrame ? c.m_Waiting is WaitForEndOfFrame : c.ReadyInUpdate())
				{
					c.Step();
				}
			}
			lock (s_lock)
			{
				s_coroutines.RemoveAll(c => c.m_Done);
			}
		}

		internal static void AddInvoke(MonoBehaviour target, string method, float delay, float repeat)
		{
			lock (s_lock)
			{
				s_invokes.Add(new PendingInvoke { m_Target = target, m_Method = method, m_Time = Time.time + delay, m_Repeat = repeat });
			}
		}

		internal static void CancelInvokes(MonoBehaviour target, string method)
		{
			lock (s_lock)
			{
				s_invokes.RemoveAll(i => i.m_Target == (object)target && (method == null || i.m_Method == method));
			}
		}

		static void RunInvokes()
		{
			foreach (PendingInvoke inv in Snapshot(s_invokes))
			{
				if (inv.m_Target.m_Destroyed)
				{
					lock (s_lock)
					{
						s_invokes.Remove(inv);
					}
					continue;
				}
				if (inv.m_Time > Time.time || !inv.m_Target.gameObject.activeInHierarchy)
				{
					continue;
				}
				if (inv.m_Repeat > 0f)
				{
					inv.m_Time += inv.m_Repeat;
				}
				else
				{
					lock (s_lock)
					{
						s_invokes.Remove(inv);
					}
				}
				MethodInfo m = inv.m_Target.GetType().GetMethod(inv.m_Method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
				if (m == null)
				{
					Debug.LogError("Trying to Invoke method: " + inv.m_Target.GetType().Name + "." + inv.m_Method + " couldn't be called.");
					continue;
				}
				try
				{
					m.Invoke(inv.m_Target, null);
				}
				catch (TargetInvocationException ex)
				{
					Debug.LogException(ex.InnerException ?? ex, inv.m_Target);
				}
			}
		}
	}
}
