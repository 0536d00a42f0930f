// Stand-in for the engine's Object: names, destroying (== null afterwards), cloning and finding live objects.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Object
	{
		static int s_nextInstanceID = 1;

		string m_Name = string.Empty;
		int m_InstanceID = s_nextInstanceID++;
		internal bool m_Destroyed;
		internal bool m_DontDestroy;

		public virtual string name
		{
			get => m_Name;
			set => m_Name = value ?? string.Empty;
		}

		internal int GetInstanceID() => m_InstanceID;

		// Destroys at the end of the current (or next) frame, as the engine does.
		public static void Destroy(Object obj)
		{
			Destroy(obj, 0f);
		}

		public static void Destroy(Object obj, float t)
		{
			if ((object)obj == null || obj.m_Destroyed)
			{
				return;
			}
			EngineLoop.QueueDestroy(obj, Time.time + t);
		}

		public static void DestroyImmediate(Object obj)
		{
			if ((object)obj == null || obj.m_Destroyed)
			{
				return;
			}
			obj.DestroyNow();
		}

		// Overridden by GameObject and Component to tear down what hangs on them.
		internal virtual void DestroyNow()
		{
			m_Destroyed = true;
			EngineLoop.Unregister(this);
		}

		// Copy of a data object (mesh, material, texture...): fields copied, a new identity; overrides copy their arrays.
		internal virtual Object CloneData()
		{
			Object copy = (Object)MemberwiseClone();
			copy.m_InstanceID = s_nextInstanceID++;
			copy.m_Destroyed = false;
			copy.m_DontDestroy = false;
			return copy;
		}

		public static void DontDestroyOnLoad(Object target)
		{
			if ((object)target == null)
			{
				return;
			}
			if (target is Component c)
			{
				target = c.gameObject;
			}
			if (target is GameObject go)
			{
				// For a child object this stub marks its root, and the child, to be kept; the
				// engine warns that only root objects or components on them can be kept, and keeps
				// nothing.
				go.transform.root.gameObject.m_DontDestroy = true;
			}
			target.m_DontDestroy = true;
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			if ((object)original == null || original.m_Destroyed)
			{
				throw new ArgumentException("The Object you want to instantiate is null.");
			}
			return (T)ObjectCloner.Clone(original);
		}

		public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));

		public static Object FindObjectOfType(Type type)
		{
			foreach (Object obj in EngineLoop.LiveObjects(type))
			{
				return obj;
			}
			return null;
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			List<T> list = new List<T>();
			foreach (Object obj in EngineLoop.LiveObjects(typeof(T)))
			{
				list.Add((T)obj);
			}
			return list.ToArray();
		}

		static bool IsNull(Object o) => (object)o == null || o.m_Destroyed;

		public static bool operator ==(Object x, Object y)
		{
			bool xNull = IsNull(x);
			bool yNull = IsNull(y);
			if (xNull || yNull)
			{
				return xNull && yNull;
			}
			return ReferenceEquals(x, y);
		}

		public static bool operator !=(Object x, Object y) => !(x == y);

		public static implicit operator bool(Object exists) => !IsNull(exists);

		public override bool Equals(object other)
		{
			if (other is Object o)
			{
				return this == o;
			}
			return other == null && m_Destroyed;
		}

		public override int GetHashCode() => m_InstanceID;

		public override string ToString() => name + " (" + GetType().FullName + ")";
	}
}
