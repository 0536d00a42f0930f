// Stand-in for the engine's ScriptableObject: a data object made by CreateInstance (Awake and OnEnable run at once).
using System;
using System.Reflection;

namespace UnityEngine
{
	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

		public static ScriptableObject CreateInstance(Type type)
		{
			ScriptableObject so = CreateQuiet(type);
			so.Wake();
			return so;
		}

		internal static ScriptableObject CreateQuiet(Type type)
		{
			ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
			EngineLoop.Register(so);
			return so;
		}

		internal void Wake()
		{
			Call("Awake");
			Call("OnEnable");
		}

		internal override void DestroyNow()
		{
			if (m_Destroyed)
			{
				return;
			}
			Call("OnDisable");
			Call("OnDestroy");
			base.DestroyNow();
		}

		void Call(string message)
		{
			for (Type t = GetType(); t != null && t != typeof(ScriptableObject); t = t.BaseType)
			{
				MethodInfo m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				if (m != null)
				{
					try
					{
						m.Invoke(this, null);
					}
					catch (TargetInvocationException ex)
					{
						Debug.LogException(ex.InnerException ?? ex, this);
					}
					return;
				}
			}
		}
	}
}
