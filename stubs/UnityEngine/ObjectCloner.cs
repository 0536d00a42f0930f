// The engine's Instantiate: copies an object (a whole hierarchy for game objects), remapping references inside the copy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class ObjectCloner
	{
		public static Object Clone(Object original)
		{
			if (original is Component comp)
			{
				GameObject copy = CloneGameObject(comp.gameObject, out Dictionary<Object, Object> map);
				return map[comp];
			}
			if (original is GameObject go)
			{
				return CloneGameObject(go, out _);
			}
			if (original is ScriptableObject so)
			{
				ScriptableObject copy = ScriptableObject.CreateQuiet(so.GetType());
				Dictionary<Object, Object> map = new Dictionary<Object, Object> { { so, copy } };
				CopyFields(so, copy, map);
				copy.name = so.name + "(Clone)";
				copy.Wake();
				return copy;
			}
			Object data = original.CloneData();
			data.name = original.name + "(Clone)";
			return data;
		}

		static GameObject CloneGameObject(GameObject original, out Dictionary<Object, Object> map)
		{
			map = new Dictionary<Object, Object>();
			List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
			GameObject root = Build(original, null, map, pairs);
			root.name = original.name + "(Clone)";
			foreach (KeyValuePair<Component, Component> p in pairs)
			{
				CopyFields(p.Key, p.Value, map);
				if (p.Key is Behaviour b)
				{
					((Behaviour)p.Value).SetEnabledQuiet(b.enabled);
				}
			}
			foreach (MonoBehaviour mb in root.Behaviours(true))
			{
				mb.RefreshActivation();
			}
			return root;
		}

		static GameObject Build(GameObject source, Transform parent, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs)
		{
			GameObject copy = new GameObject(source.name);
			copy.SetActiveQuiet(source.activeSelf);
			copy.tag = source.tag;
			copy.layer = source.layer;
			map[source] = copy;
			map[source.transform] = copy.transform;
			if ((object)parent != null)
			{
				copy.transform.SetParent(parent, false);
			}
			copy.transform.localPosition = source.transform.localPosition;
			copy.transform.localRotation = source.transform.localRotation;
			copy.transform.localScale = source.transform.localScale;
			foreach (Component c in source.m_Components.ToArray())
			{
				if (c is Transform || c.m_Destroyed)
				{
					continue;
				}
				Component nc = copy.AddComponentQuiet(c.GetType());
				map[c] = nc;
				pairs.Add(new KeyValuePair<Component, Component>(c, nc));
			}
			for (int i = 0; i < source.transform.childCount; i++)
			{
				Build(source.transform.GetChild(i).gameObject, copy.transform, map, pairs);
			}
			return copy;
		}

		internal static void CopyFields(object from, object to, Dictionary<Object, Object> map)
		{
			foreach (FieldInfo f in SerializedFields.Of(from.GetType()))
			{
				f.SetValue(to, CopyValue(f.GetValue(from), map, 0));
			}
		}

		static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
		{
			// A null stays null in the copy; the engine's serializer instead gives a null field of
			// a serializable class type a new default instance.
			if (value == null)
			{
				return null;
			}
			if (value is Object o)
			{
				return map.TryGetValue(o, out Object mapped) ? mapped : o;
			}
			Type t = value.GetType();
			if (t.IsPrimitive || t.IsEnum || value is string)
			{
				return value;
			}
			if (depth > 10)
			{
				return null;
			}
			if (value is Array array)
			{
				Array copy = Array.CreateInstance(t.GetElementType(), array.Length);
				for (int i = 0; i < array.Length; i++)
				{
					copy.SetValue(CopyValue(array.GetValue(i), map, depth + 1), i);
				}
				return copy;
			}
			if (value is IList list && t.IsGenericType)
			{
				IList copy = (IList)Activator.CreateInstance(t);
				foreach (object item in list)
				{
					copy.Add(CopyValue(item, map, depth + 1));
				}
				return copy;
			}
			// A struct is returned as it stands, so Object references inside it still point into
			// the original; the engine serializes a serializable struct's fields and remaps such
			// references to the copy.
			if (t.IsValueType)
			{
				return value;
			}
			object obj = Activator.CreateInstance(t, true);
			foreach (FieldInfo f in SerializedFields.Of(t))
			{
				f.SetValue(obj, CopyValue(f.GetValue(value), map, depth + 1));
			}
			return obj;
		}
	}
}
