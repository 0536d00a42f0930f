using System;
using System.Collections.Generic;

/// <summary>
/// The loaded prefabs of one kind. Each prefab name gets a data index, kept for the whole run so
/// that saved indices stay valid; the loaded list holds the prefabs actually loaded.
/// </summary>
public static class PrefabCollection<T> where T : PrefabInfo
{
	private static readonly List<T> m_prefabs = new List<T>();

	private static readonly List<string> m_names = new List<string>();

	private static readonly Dictionary<string, int> m_indexByName = new Dictionary<string, int>();

	private static readonly List<T> m_loaded = new List<T>();

	/// <summary>
	/// Adds the prefabs of one collection: each takes the data index of its name (or of the first
	/// name it replaces, given as a comma-separated list), then is initialized.
	/// </summary>
	public static void InitializePrefabs(string collection, T[] prefabs, string[] replaces)
	{
		if (prefabs == null)
		{
			return;
		}
		lock (m_prefabs)
		{
			for (int i = 0; i < prefabs.Length; i++)
			{
				T prefab = prefabs[i];
				if ((object)prefab == null)
				{
					continue;
				}
				int index = IndexOf(prefab.name);
				if (index < 0 && replaces != null && i < replaces.Length && !string.IsNullOrEmpty(replaces[i]))
				{
					foreach (string replaced in replaces[i].Split(','))
					{
						index = IndexOf(replaced.Trim());
						if (index >= 0)
						{
							break;
						}
					}
				}
				if (index < 0)
				{
					index = m_names.Count;
					m_names.Add(prefab.name);
					m_prefabs.Add(null);
					m_indexByName[prefab.name] = index;
				}
				m_prefabs[index] = prefab;
				prefab.m_prefabDataIndex = index;
				if (!m_loaded.Contains(prefab))
				{
					m_loaded.Add(prefab);
				}
			}
		}
		for (int j = 0; j < prefabs.Length; j++)
		{
			if ((object)prefabs[j] != null && !prefabs[j].m_prefabInitialized)
			{
				prefabs[j].InitializePrefab();
				prefabs[j].m_prefabInitialized = true;
			}
		}
	}

	private static int IndexOf(string name)
	{
		int index;
		return m_indexByName.TryGetValue(name, out index) ? index : -1;
	}

	public static int PrefabCount()
	{
		lock (m_prefabs)
		{
			return m_prefabs.Count;
		}
	}

	/// <summary>
	/// The prefab with that data index, or null when the index is unknown or its prefab is not
	/// loaded.
	/// </summary>
	public static T GetPrefab(uint index)
	{
		lock (m_prefabs)
		{
			return index < (uint)m_prefabs.Count ? m_prefabs[(int)index] : null;
		}
	}

	public static int LoadedCount()
	{
		lock (m_prefabs)
		{
			return m_loaded.Count;
		}
	}

	public static T GetLoaded(uint index)
	{
		lock (m_prefabs)
		{
			return index < (uint)m_loaded.Count ? m_loaded[(int)index] : null;
		}
	}
}
