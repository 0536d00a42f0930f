using System;
using System.Collections.Generic;
using ColossalFramework;
using ColossalFramework.IO;

/// <summary>
/// The loaded prefabs of one kind. Each prefab name gets a data index, kept for the whole run so
/// that saved indices stay valid; the loaded list holds the prefabs actually loaded. Saves refer
/// to prefabs by name: a serialize session writes the names it used, and a deserialize session
/// maps them back to this run's indices, reserving an index for a name not loaded yet so the
/// prefab takes it when it loads.
/// </summary>
public static class PrefabCollection<T> where T : PrefabInfo
{
	private static readonly List<T> m_prefabs = new List<T>();

	private static readonly List<string> m_names = new List<string>();

	private static readonly Dictionary<string, int> m_indexByName = new Dictionary<string, int>();

	private static readonly List<T> m_loaded = new List<T>();

	/// <summary>
	/// Names each loaded prefab replaces (older names saves may still use).
	/// </summary>
	private static readonly Dictionary<T, string[]> m_replaces = new Dictionary<T, string[]>();

	/// <summary>
	/// Indices a loaded save asked for as important; BindPrefabs reports the ones left unbound.
	/// </summary>
	private static readonly HashSet<int> m_important = new HashSet<int>();

	private static List<uint> m_serializeIndices;

	private static List<uint> m_deserializeIndices;

	private static int m_deserializePosition;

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
				if ((object)prefabs[i] != null)
				{
					Add(prefabs[i], (replaces != null && i < replaces.Length) ? replaces[i] : null);
				}
			}
		}
		for (int j = 0; j < prefabs.Length; j++)
		{
			Initialize(prefabs[j]);
		}
	}

	/// <summary>
	/// Adds one prefab; replace names (comma-separated) the loaded prefabs it takes the place of.
	/// </summary>
	public static void InitializePrefabs(string collection, T prefab, string replace)
	{
		if ((object)prefab == null)
		{
			return;
		}
		lock (m_prefabs)
		{
			Add(prefab, replace);
		}
		Initialize(prefab);
	}

	/// <summary>
	/// Takes the prefabs of one collection out of the loaded list; their data indices stay
	/// reserved for their names.
	/// </summary>
	public static void DestroyPrefabs(string collection, T[] prefabs, string[] replaces)
	{
		if (prefabs == null)
		{
			return;
		}
		for (int i = 0; i < prefabs.Length; i++)
		{
			Remove(prefabs[i]);
		}
	}

	/// <summary>
	/// Takes every loaded prefab out (level unload); names and indices stay for the run.
	/// </summary>
	public static void DestroyAll()
	{
		T[] loaded;
		lock (m_prefabs)
		{
			loaded = m_loaded.ToArray();
		}
		for (int i = 0; i < loaded.Length; i++)
		{
			Remove(loaded[i]);
		}
	}

	/// <summary>
	/// Binds the indices that saves reserved for names no loaded prefab carries to the loaded
	/// prefab that replaces that name; important ones left unbound are reported.
	/// </summary>
	public static void BindPrefabs()
	{
		List<string> missing = new List<string>();
		lock (m_prefabs)
		{
			for (int i = 0; i < m_prefabs.Count; i++)
			{
				if ((object)m_prefabs[i] != null)
				{
					continue;
				}
				T replacement = FindReplacement(m_names[i]);
				if ((object)replacement != null)
				{
					m_prefabs[i] = replacement;
				}
				else if (m_important.Contains(i))
				{
					missing.Add(m_names[i]);
				}
			}
			m_important.Clear();
		}
		for (int j = 0; j < missing.Count; j++)
		{
			CODebugBase<LogChannel>.Warn(LogChannel.Serialization, typeof(T).Name + " missing: " + missing[j]);
		}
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

	/// <summary>
	/// The name that owns a data index, loaded or not; null for an unknown index.
	/// </summary>
	public static string PrefabName(uint index)
	{
		lock (m_prefabs)
		{
			return index < (uint)m_names.Count ? m_names[(int)index] : null;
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

	public static T FindLoaded(string name)
	{
		lock (m_prefabs)
		{
			for (int i = 0; i < m_loaded.Count; i++)
			{
				if ((object)m_loaded[i] != null && m_loaded[i].name == name)
				{
					return m_loaded[i];
				}
			}
			return null;
		}
	}

	public static bool LoadedExists(string name)
	{
		return (object)FindLoaded(name) != null;
	}

	/// <summary>
	/// Starts collecting the prefab references one save block writes.
	/// </summary>
	public static void BeginSerialize(DataSerializer s)
	{
		m_serializeIndices = new List<uint>();
	}

	public static void Serialize(uint index)
	{
		m_serializeIndices.Add(index);
	}

	/// <summary>
	/// Writes the names the block used, then each reference as a position in that name table.
	/// </summary>
	public static void EndSerialize(DataSerializer s)
	{
		List<uint> indices = m_serializeIndices ?? new List<uint>();
		m_serializeIndices = null;
		List<string> table = new List<string>();
		Dictionary<uint, int> positions = new Dictionary<uint, int>();
		int[] references = new int[indices.Count];
		for (int i = 0; i < indices.Count; i++)
		{
			int position;
			if (!positions.TryGetValue(indices[i], out position))
			{
				position = table.Count;
				positions[indices[i]] = position;
				table.Add(PrefabName(indices[i]) ?? string.Empty);
			}
			references[i] = position;
		}
		s.WriteInt32(table.Count);
		for (int j = 0; j < table.Count; j++)
		{
			s.WriteUniqueString(table[j]);
		}
		s.WriteInt32(references.Length);
		for (int k = 0; k < references.Length; k++)
		{
			s.WriteInt32(references[k]);
		}
	}

	/// <summary>
	/// Reads one block's name table and references, mapping each name to this run's index.
	/// </summary>
	public static void BeginDeserialize(DataSerializer s)
	{
		int count = s.ReadInt32();
		uint[] table = new uint[count];
		lock (m_prefabs)
		{
			for (int i = 0; i < count; i++)
			{
				table[i] = (uint)Reserve(s.ReadUniqueString());
			}
		}
		int referenceCount = s.ReadInt32();
		m_deserializeIndices = new List<uint>(referenceCount);
		for (int j = 0; j < referenceCount; j++)
		{
			m_deserializeIndices.Add(table[s.ReadInt32()]);
		}
		m_deserializePosition = 0;
	}

	/// <summary>
	/// The next reference of the block; an important one missing at BindPrefabs is reported.
	/// </summary>
	public static uint Deserialize(bool important)
	{
		if (m_deserializeIndices == null || m_deserializePosition >= m_deserializeIndices.Count)
		{
			throw new InvalidOperationException(typeof(T).Name + ": more prefab references read than the save holds");
		}
		uint index = m_deserializeIndices[m_deserializePosition++];
		if (important)
		{
			lock (m_prefabs)
			{
				m_important.Add((int)index);
			}
		}
		return index;
	}

	public static void EndDeserialize(DataSerializer s)
	{
		m_deserializeIndices = null;
		m_deserializePosition = 0;
	}

	private static void Add(T prefab, string replace)
	{
		string[] replaced = string.IsNullOrEmpty(replace) ? null : replace.Split(',');
		if (replaced != null)
		{
			for (int r = 0; r < replaced.Length; r++)
			{
				replaced[r] = replaced[r].Trim();
			}
			m_replaces[prefab] = replaced;
		}
		int index = IndexOf(prefab.name);
		if (index < 0 && replaced != null)
		{
			for (int i = 0; i < replaced.Length && index < 0; i++)
			{
				index = IndexOf(replaced[i]);
			}
		}
		if (index < 0)
		{
			index = Reserve(prefab.name);
		}
		T previous = m_prefabs[index];
		if ((object)previous != null && previous != prefab)
		{
			m_loaded.Remove(previous);
			m_replaces.Remove(previous);
		}
		m_prefabs[index] = prefab;
		prefab.m_prefabDataIndex = index;
		if (!m_loaded.Contains(prefab))
		{
			m_loaded.Add(prefab);
		}
	}

	private static void Initialize(T prefab)
	{
		if ((object)prefab != null && !prefab.m_prefabInitialized)
		{
			prefab.InitializePrefab();
			prefab.m_prefabInitialized = true;
		}
	}

	private static void Remove(T prefab)
	{
		if ((object)prefab == null)
		{
			return;
		}
		lock (m_prefabs)
		{
			if (!m_loaded.Remove(prefab))
			{
				return;
			}
			m_replaces.Remove(prefab);
			for (int i = 0; i < m_prefabs.Count; i++)
			{
				if (m_prefabs[i] == prefab)
				{
					m_prefabs[i] = null;
				}
			}
		}
		if (prefab.m_prefabInitialized)
		{
			prefab.DestroyPrefab();
			prefab.m_prefabInitialized = false;
		}
		prefab.m_prefabDataIndex = -1;
	}

	private static int IndexOf(string name)
	{
		int index;
		return m_indexByName.TryGetValue(name, out index) ? index : -1;
	}

	/// <summary>
	/// The index of the name, created (with no prefab yet) when the name is new.
	/// </summary>
	private static int Reserve(string name)
	{
		int index = IndexOf(name);
		if (index < 0)
		{
			index = m_names.Count;
			m_names.Add(name);
			m_prefabs.Add(null);
			m_indexByName[name] = index;
		}
		return index;
	}

	private static T FindReplacement(string name)
	{
		foreach (KeyValuePair<T, string[]> pair in m_replaces)
		{
			if (Array.IndexOf(pair.Value, name) >= 0)
			{
				return pair.Key;
			}
		}
		return null;
	}
}
