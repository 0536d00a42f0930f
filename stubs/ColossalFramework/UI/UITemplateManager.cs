// Stand-in for the UI toolkit's template manager: templates are the child GameObjects of a live manager,
// registered by their names; Get and GetAsGameObject hand out fresh copies and remember them per template.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ColossalFramework.UI
{
	public class UITemplateManager : MonoBehaviour
	{
		private static readonly List<UITemplateManager> s_Managers = new List<UITemplateManager>();
		private static readonly Dictionary<string, List<GameObject>> s_Instances = new Dictionary<string, List<GameObject>>();

		protected virtual void Awake()
		{
			s_Managers.Add(this);
		}

		protected virtual void OnDestroy()
		{
			s_Managers.Remove(this);
		}

		private static GameObject FindTemplate(string name)
		{
			foreach (UITemplateManager manager in s_Managers)
			{
				if (manager == null)
				{
					continue;
				}
				Transform t = manager.transform.Find(name);
				if (t != null)
				{
					return t.gameObject;
				}
			}
			throw new KeyNotFoundException("No UI template named " + name);
		}

		// The template itself, not a copy.
		public static UIComponent Peek(string name)
		{
			return FindTemplate(name).GetComponent<UIComponent>();
		}

		public static GameObject GetAsGameObject(string name)
		{
			GameObject copy = UnityEngine.Object.Instantiate(FindTemplate(name));
			copy.name = name;
			copy.SetActive(true);
			List<GameObject> list;
			if (!s_Instances.TryGetValue(name, out list))
			{
				list = new List<GameObject>();
				s_Instances[name] = list;
			}
			list.Add(copy);
			return copy;
		}

		public static T Get<T>(string name) where T : MonoBehaviour
		{
			return GetAsGameObject(name).GetComponent<T>();
		}

		public static void ClearInstances(string name)
		{
			ClearInstances(name, false);
		}

		// Detaches and destroys every copy made from the template; immediately when asked.
		public static void ClearInstances(string name, bool immediate)
		{
			List<GameObject> list;
			if (!s_Instances.TryGetValue(name, out list))
			{
				return;
			}
			s_Instances.Remove(name);
			foreach (GameObject go in list)
			{
				if (go == null)
				{
					continue;
				}
				go.transform.SetParent(null);
				if (immediate)
				{
					UnityEngine.Object.DestroyImmediate(go);
				}
				else
				{
					UnityEngine.Object.Destroy(go);
				}
			}
		}
	}
}
