// Stand-in for the engine's GameObject: a named, activatable holder of components with a Transform.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_Components = new List<Component>();
		readonly Transform m_Transform;
		bool m_ActiveSelf = true;
		string m_Tag = "Untagged";

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name)
		{
			this.name = name;
			m_Transform = new Transform();
			m_Transform.Attach(this);
			m_Components.Add(m_Transform);
			EngineLoop.Register(this);
		}

		public GameObject(string name, params Type[] components) : this(name)
		{
			foreach (Type t in components)
			{
				AddComponent(t);
			}
		}

		public Transform transform => m_Transform;

		/// <summary>
		/// Any int is stored as the layer here, while the engine accepts only layers 0 to 31.
		/// </summary>
		public int layer { get; set; }

		public string tag
		{
			get => m_Tag;
			// Any string is accepted as a tag in this stub, with null turned into "Untagged",
			// unlike the engine, which throws for a tag not defined in the project.
			set => m_Tag = value ?? "Untagged";
		}

		public bool activeSelf => m_ActiveSelf;

		public bool activeInHierarchy
		{
			get
			{
				if (m_Destroyed || !m_ActiveSelf)
				{
					return false;
				}
				Transform parent = m_Transform.parent;
				return (object)parent == null || parent.gameObject.activeInHierarchy;
			}
		}

		public void SetActive(bool value)
		{
			if (m_ActiveSelf == value || m_Destroyed)
			{
				return;
			}
			List<MonoBehaviour> before = Behaviours(true);
			m_ActiveSelf = value;
			foreach (MonoBehaviour b in before)
			{
				b.RefreshActivation();
			}
		}

		internal void SetActiveQuiet(bool value)
		{
			m_ActiveSelf = value;
		}

		// Behaviours on this object and its descendants (all of them when includeInactive).
		internal List<MonoBehaviour> Behaviours(bool includeInactive)
		{
			List<MonoBehaviour> list = new List<MonoBehaviour>();
			CollectInChildren(typeof(MonoBehaviour), includeInactive, list);
			return list;
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

		public Component AddComponent(Type componentType)
		{
			if (componentType == null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
			{
				throw new ArgumentException("AddComponent: " + componentType + " is not a component type.");
			}
			if (componentType == typeof(Transform))
			{
				return null;
			}
			Component c = (Component)Activator.CreateInstance(componentType, true);
			c.Attach(this);
			m_Components.Add(c);
			EngineLoop.Register(c);
			if (c is MonoBehaviour mb)
			{
				mb.RefreshActivation();
			}
			return c;
		}

		// Adds without Awake; the cloner wakes the whole copy once its fields are set.
		internal Component AddComponentQuiet(Type componentType)
		{
			Component c = (Component)Activator.CreateInstance(componentType, true);
			c.Attach(this);
			m_Components.Add(c);
			EngineLoop.Register(c);
			return c;
		}

		public T GetComponent<T>()
		{
			foreach (Component c in m_Components)
			{
				if (c is T t && !c.m_Destroyed)
				{
					return t;
				}
			}
			return default(T);
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in m_Components)
			{
				if (type.IsInstanceOfType(c) && !c.m_Destroyed)
				{
					return c;
				}
			}
			return null;
		}

		public T[] GetComponents<T>()
		{
			List<T> list = new List<T>();
			foreach (Component c in m_Components)
			{
				if (c is T t && !c.m_Destroyed)
				{
					list.Add(t);
				}
			}
			return list.ToArray();
		}

		public Component[] GetComponents(Type type)
		{
			List<Component> list = new List<Component>();
			foreach (Component c in m_Components)
			{
				if (type.IsInstanceOfType(c) && !c.m_Destroyed)
				{
					list.Add(c);
				}
			}
			return list.ToArray();
		}

		public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			List<Component> list = new List<Component>();
			CollectInChildren(typeof(T), includeInactive, list);
			return list.Count > 0 ? (T)(object)list[0] : default(T);
		}

		public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<T> list = new List<T>();
			CollectInChildren(typeof(T), includeInactive, list);
			return list.ToArray();
		}

		public T GetComponentInParent<T>()
		{
			for (Transform t = m_Transform; (object)t != null; t = t.parent)
			{
				if (!t.gameObject.activeInHierarchy)
				{
					continue;
				}
				T found = t.gameObject.GetComponent<T>();
				if (found != null)
				{
					return found;
				}
			}
			return default(T);
		}

		void CollectInChildren<T>(Type type, bool includeInactive, List<T> into)
		{
			if (m_Destroyed || (!includeInactive && !activeInHierarchy))
			{
				return;
			}
			foreach (Component c in m_Components)
			{
				if (type.IsInstanceOfType(c) && !c.m_Destroyed)
				{
					into.Add((T)(object)c);
				}
			}
			for (int i = 0; i < m_Transform.childCount; i++)
			{
				m_Transform.GetChild(i).gameObject.CollectInChildren(type, includeInactive, into);
			}
		}

		// Finds an active object by name, or by a "a/b/c" path from a root object.
		public static GameObject Find(string name)
		{
			if (string.IsNullOrEmpty(name))
			{
				return null;
			}
			string trimmed = name.TrimStart('/');
			int slash = trimmed.IndexOf('/');
			foreach (GameObject go in EngineLoop.GameObjects())
			{
				if (!go.activeInHierarchy)
				{
					continue;
				}
				if (slash < 0)
				{
					if (go.name == trimmed)
					{
						return go;
					}
				}
				else if ((object)go.m_Transform.parent == null && go.name == trimmed.Substring(0, slash))
				{
					Transform t = go.m_Transform.Find(trimmed.Substring(slash + 1));
					if ((object)t != null && t.gameObject.activeInHierarchy)
					{
						return t.gameObject;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// A tag that is not defined gives null in this stub, unlike the engine, which throws.
		/// </summary>
		public static GameObject FindGameObjectWithTag(string tag)
		{
			foreach (GameObject go in EngineLoop.GameObjects())
			{
				if (go.activeInHierarchy && go.m_Tag == tag)
				{
					return go;
				}
			}
			return null;
		}

		internal override void DestroyNow()
		{
			if (m_Destroyed)
			{
				return;
			}
			for (int i = m_Transform.childCount - 1; i >= 0; i--)
			{
				m_Transform.GetChild(i).gameObject.DestroyNow();
			}
			for (int i = m_Components.Count - 1; i >= 0; i--)
			{
				if (!(m_Components[i] is Transform))
				{
					m_Components[i].DestroyNow();
				}
			}
			m_Transform.Detach();
			m_Transform.m_Destroyed = true;
			base.DestroyNow();
		}
	}
}
