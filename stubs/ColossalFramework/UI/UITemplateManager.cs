// Stand-in for the UI toolkit's template manager: templates are the child GameObjects of a live manager,
// registered by their names; Get and GetAsGameObject hand out fresh copies and remember them per template
// (null for a name no manager holds).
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
			return null;
		}

		// The template itself, not a copy.
		public static UIComponent Peek(string name)
		{
			GameObject template = FindTemplate(name);
			return template != null ? template.GetComponent<UIComponent>() : null;
		}

		public static GameObject GetAsGameObject(string name)
		{
			GameObject template = FindTemplate(name);
			if (template == null)
			{
				return null;
			}
			GameObject copy = UnityEngine.Object.Instantiate(template);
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
			GameObject copy = GetAsGameObject(name);
			return copy != null ? copy.GetComponent<T>() : null;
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
