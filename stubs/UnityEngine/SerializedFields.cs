// Stand-in for the engine's serialization rule: which fields are serialized (used by Instantiate and JsonUtility).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class SerializedFields
	{
		static readonly Dictionary<Type, FieldInfo[]> s_cache = new Dictionary<Type, FieldInfo[]>();

		// Public or [SerializeField] instance fields, not [NonSerialized], not readonly, of a serializable type; base fields first.
		public static FieldInfo[] Of(Type type)
		{
			lock (s_cache)
			{
				if (s_cache.TryGetValue(type, out FieldInfo[] fields))
				{
					return fields;
				}
				List<Type> chain = new List<Type>();
				for (Type t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component)
					&& t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
				{
					chain.Insert(0, t);
				}
				List<FieldInfo> list = new List<FieldInfo>();
				foreach (Type t in chain)
				{
					foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						if (f.IsInitOnly || f.IsNotSerialized || f.FieldType.IsPointer)
						{
							continue;
						}
						if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null)
						{
							continue;
						}
						if (IsSerializableType(f.FieldType))
						{
							list.Add(f);
						}
					}
				}
				fields = list.ToArray();
				s_cache[type] = fields;
				return fields;
			}
		}

		public static bool IsSerializableType(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
			{
				return true;
			}
			// Nested arrays and lists (int[][], List<int[]>) count as serializable here; Unity
			// does not serialize an array or list whose elements are arrays or lists.
			if (t.IsArray)
			{
				return t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType());
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				return IsSerializableType(t.GetGenericArguments()[0]);
			}
			if (t.IsGenericType || t.IsAbstract || t.IsInterface || typeof(Delegate).IsAssignableFrom(t))
			{
				return false;
			}
			return t.IsSerializable;
		}
	}
}
