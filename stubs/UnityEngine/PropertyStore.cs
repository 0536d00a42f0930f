// Stand-in for the engine's shader property storage: named shader values (colours, floats, vectors, matrices, textures) as a material or property block holds them.
using System.Collections.Generic;

namespace UnityEngine
{
	internal sealed class PropertyStore
	{
		readonly Dictionary<int, object> m_values = new Dictionary<int, object>();

		public void Set(int id, object value)
		{
			lock (m_values)
			{
				m_values[id] = value;
			}
		}

		public T Get<T>(int id)
		{
			lock (m_values)
			{
				return m_values.TryGetValue(id, out object v) && v is T t ? t : default(T);
			}
		}

		public bool Has(int id)
		{
			lock (m_values)
			{
				return m_values.ContainsKey(id);
			}
		}

		public void Clear()
		{
			lock (m_values)
			{
				m_values.Clear();
			}
		}

		public void CopyFrom(PropertyStore other)
		{
			lock (other.m_values)
			{
				foreach (KeyValuePair<int, object> kv in other.m_values)
				{
					Set(kv.Key, kv.Value is Vector4[] arr ? arr.Clone() : kv.Value);
				}
			}
		}
	}
}
