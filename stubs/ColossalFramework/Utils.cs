// Stand-in for the framework's enum ordering helpers, read from EnumPosition attributes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace ColossalFramework
{
	public static class Utils
	{
		private static readonly Dictionary<(Type, string), object> sCache = new Dictionary<(Type, string), object>();

		// The members carrying an EnumPosition of that identifier (none: the attributes without one), by position.
		public static PositionData<T>[] GetOrderedEnumData<T>(string identifier = null) where T : struct, Enum
		{
			lock (sCache)
			{
				if (sCache.TryGetValue((typeof(T), identifier), out object cached))
				{
					return (PositionData<T>[])((PositionData<T>[])cached).Clone();
				}
			}
			List<KeyValuePair<int, PositionData<T>>> found = new List<KeyValuePair<int, PositionData<T>>>();
			foreach (FieldInfo field in typeof(T).GetFields(BindingFlags.Public | BindingFlags.Static))
			{
				foreach (EnumPositionAttribute attribute in field.GetCustomAttributes(typeof(EnumPositionAttribute), false))
				{
					if (attribute.identifier == identifier)
					{
						PositionData<T> data = default(PositionData<T>);
						data.enumValue = (T)field.GetValue(null);
						data.enumName = attribute.name ?? field.Name;
						found.Add(new KeyValuePair<int, PositionData<T>>(attribute.position, data));
						break;
					}
				}
			}
			// OrderBy is stable: equal positions keep declaration order.
			PositionData<T>[] sorted = found.OrderBy(pair => pair.Key).Select(pair => pair.Value).ToArray();
			lock (sCache)
			{
				sCache[(typeof(T), identifier)] = sorted;
			}
			return (PositionData<T>[])sorted.Clone();
		}

		// The place of value in that ordering, or -1.
		public static int GetEnumIndexByValue<T>(T value, string identifier) where T : struct, Enum
		{
			PositionData<T>[] data = GetOrderedEnumData<T>(identifier);
			for (int i = 0; i < data.Length; i++)
			{
				if (EqualityComparer<T>.Default.Equals(data[i].enumValue, value))
				{
					return i;
				}
			}
			return -1;
		}

		// The name value has in that ordering, or null.
		public static string GetNameByValue<T>(T value, string identifier) where T : struct, Enum
		{
			PositionData<T>[] data = GetOrderedEnumData<T>(identifier);
			for (int i = 0; i < data.Length; i++)
			{
				if (EqualityComparer<T>.Default.Equals(data[i].enumValue, value))
				{
					return data[i].enumName;
				}
			}
			return null;
		}
	}
}
