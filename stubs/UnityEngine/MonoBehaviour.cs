// Stand-in for the engine's MonoBehaviour: script messages found by reflection, coroutines and invokes run by EngineLoop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		static readonly Dictionary<(Type, string), MethodInfo> s_messages = new Dictionary<(Type, string), MethodInfo>();

		internal bool m_Awoken;
		internal bool m_EnabledState;
		internal bool m_Started;

		public static void print(object message)
		{
			Debug.Log(message);
		}

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (routine == null)
			{
				throw new NullReferenceException("routine is null");
			}
			if (m_Destroyed || !gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
				return null;
			}
			return EngineLoop.StartCoroutine(this, routine);
		}

		public void StopCoroutine(Coroutine routine)
		{
			if (routine != null)
			{
				routine.Stop();
			}
		}

		public void StopAllCoroutines()
		{
			EngineLoop.StopCoroutines(this);
		}

		public void Invoke(string methodName, float time)
		{
			EngineLoop.AddInvoke(this, methodName, time, -1f);
		}

		public void InvokeRepeating(string methodName, float time, float repeatRate)
		{
			EngineLoop.AddInvoke(this, methodName, time, repeatRate);
		}

		public void CancelInvoke()
		{
			EngineLoop.CancelInvokes(this, null);
		}

		// Awake when the object first becomes active, then OnEnable/OnDisable as the active-and-enabled state changes.
		internal void RefreshActivation()
		{
			if (m_Destroyed || (object)gameObject == null)
			{
				return;
			}
			bool active = gameObject.activeInHierarchy;
			if (active && !m_Awoken)
			{
				m_Awoken = true;
				SendMessage("Awake");
				if (m_Destroyed)
				{
					return;
				}
			}
			bool should = active && enabled && m_Awoken && !m_Destroyed;
			if (should && !m_EnabledState)
			{
				m_EnabledState = true;
				SendMessage("OnEnable");
			}
			else if (!should && m_EnabledState)
			{
				m_EnabledState = false;
				SendMessage("OnDisable");
			}
			if (!gameObject.activeInHierarchy)
			{
				EngineLoop.StopCoroutines(this);
			}
		}

		internal override void OnEnabledChanged()
		{
			RefreshActivation();
		}

		internal override void OnDestroying()
		{
			if (m_EnabledState)
			{
				m_EnabledState = false;
				SendMessage("OnDisable");
			}
			EngineLoop.StopCoroutines(this);
			EngineLoop.CancelInvokes(this, null);
			if (m_Awoken)
			{
				SendMessage("OnDestroy");
			}
		}

		// Calls a parameterless script message if the script declares it; an exception is logged, not thrown, as the engine does.
		internal void SendMessage(string message)
		{
			MethodInfo method = FindMessage(GetType(), message);
			if (method == null)
			{
				return;
			}
			try
			{
				object result = method.Invoke(this, null);
				if (result is IEnumerator routine && (message == "Start") && !m_Destroyed && gameObject.activeInHierarchy)
				{
					EngineLoop.StartCoroutine(this, routine);
				}
			}
			catch (TargetInvocationException ex)
			{
				Debug.LogException(ex.InnerException ?? ex, this);
			}
		}

		internal static MethodInfo FindMessage(Type type, string message)
		{
			lock (s_messages)
			{
				if (s_messages.TryGetValue((type, message), out MethodInfo cached))
				{
					return cached;
				}
				MethodInfo found = null;
				for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				{
					found = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
					if (found != null)
					{
						break;
					}
				}
				s_messages[(type, message)] = found;
				return found;
			}
		}
	}
}
