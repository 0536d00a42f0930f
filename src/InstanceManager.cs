using System.Collections.Generic;
using ColossalFramework;
using ColossalFramework.IO;
using ColossalFramework.UI;
using UnityEngine;

/// <summary>
/// What belongs to an instance rather than to its buffer entry: the custom names players give
/// (buildings, roads, districts...) and the groups that tie instances to an owner (the buildings
/// a disaster hit); names and groups follow an instance that is changed into another and go when
/// it is released. No properties object of its own is read, so the properties slot holds a plain
/// MonoBehaviour.
/// </summary>
public class InstanceManager : SimulationManagerBase<InstanceManager, MonoBehaviour>, ISimulationManager
{
	/// <summary>
	/// Instances tied to one owner; the owner is in the group too.
	/// </summary>
	public class Group
	{
		public InstanceID m_ownerInstance;
	}

	/// <summary>
	/// A name laid out for drawing in the world: its size in the font that measured it.
	/// </summary>
	public class NameData
	{
		public Vector2 m_size;
	}

	private readonly Dictionary<InstanceID, string> m_names = new Dictionary<InstanceID, string>();

	private readonly Dictionary<InstanceID, Group> m_groups = new Dictionary<InstanceID, Group>();

	private readonly Dictionary<string, NameData> m_nameDataCache = new Dictionary<string, NameData>();

	public class Data : IDataContainer
	{
		public void Serialize(DataSerializer s)
		{
			InstanceManager instance = Singleton<InstanceManager>.instance;
			lock (instance.m_names)
			{
				s.WriteInt32(instance.m_names.Count);
				foreach (KeyValuePair<InstanceID, string> name in instance.m_names)
				{
					s.WriteUInt32(name.Key.RawData);
					s.WriteUniqueString(name.Value);
				}
			}
		}

		public void Deserialize(DataSerializer s)
		{
			InstanceManager instance = Singleton<InstanceManager>.instance;
			instance.ResetData();
			int count = s.ReadInt32();
			for (int i = 0; i < count; i++)
			{
				InstanceID id = InstanceID.Empty;
				id.RawData = s.ReadUInt32();
				instance.SetName(id, s.ReadUniqueString());
			}
		}

		public void AfterDeserialize(DataSerializer s)
		{
		}
	}

	/// <summary>
	/// Forgets every name and group (before a load or a new game).
	/// </summary>
	public void ResetData()
	{
		lock (m_names)
		{
			m_names.Clear();
		}
		lock (m_groups)
		{
			m_groups.Clear();
		}
	}

	/// <summary>
	/// Names the instance; a null or empty name removes its name.
	/// </summary>
	public void SetName(InstanceID id, string name)
	{
		lock (m_names)
		{
			if (string.IsNullOrEmpty(name))
			{
				m_names.Remove(id);
			}
			else
			{
				m_names[id] = name;
			}
		}
	}

	/// <summary>
	/// The instance's custom name, or null when it has none.
	/// </summary>
	public string GetName(InstanceID id)
	{
		lock (m_names)
		{
			return m_names.TryGetValue(id, out string name) ? name : null;
		}
	}

	public Group GetGroup(InstanceID id)
	{
		lock (m_groups)
		{
			return m_groups.TryGetValue(id, out Group group) ? group : null;
		}
	}

	/// <summary>
	/// Puts the instance in a group, or takes it out of its group with null.
	/// </summary>
	public void SetGroup(InstanceID id, Group group)
	{
		lock (m_groups)
		{
			if (group == null)
			{
				m_groups.Remove(id);
			}
			else
			{
				m_groups[id] = group;
			}
		}
	}

	/// <summary>
	/// Puts target in source's group; a source without a group first gets one of its own, with
	/// itself as the owner.
	/// </summary>
	public void CopyGroup(InstanceID source, InstanceID target)
	{
		Group group = GetGroup(source);
		if (group == null)
		{
			group = new Group();
			group.m_ownerInstance = source;
			SetGroup(source, group);
		}
		SetGroup(target, group);
	}

	/// <summary>
	/// The instance is gone: its name and group membership go with it.
	/// </summary>
	public void ReleaseInstance(InstanceID id)
	{
		SetName(id, null);
		SetGroup(id, null);
	}

	/// <summary>
	/// The instance continues as another one (a parked car driving off): its name and group move.
	/// </summary>
	public void ChangeInstance(InstanceID oldID, InstanceID newID)
	{
		string name = GetName(oldID);
		Group group = GetGroup(oldID);
		ReleaseInstance(oldID);
		if (name != null)
		{
			SetName(newID, name);
		}
		if (group != null)
		{
			if (group.m_ownerInstance.Equals(oldID))
			{
				group.m_ownerInstance = newID;
			}
			SetGroup(newID, group);
		}
	}

	/// <summary>
	/// The name measured in the font, or null for no name; with useCache, the same name in the
	/// same font is measured once.
	/// </summary>
	public NameData GetNameData(string name, UIFont font, bool useCache)
	{
		if (string.IsNullOrEmpty(name) || (object)font == null)
		{
			return null;
		}
		string key = font.size + ":" + name;
		if (useCache)
		{
			lock (m_nameDataCache)
			{
				if (m_nameDataCache.TryGetValue(key, out NameData cached))
				{
					return cached;
				}
			}
		}
		NameData data = new NameData();
		using (UIFontRenderer renderer = font.ObtainRenderer())
		{
			data.m_size = renderer.MeasureString(name);
		}
		if (useCache)
		{
			lock (m_nameDataCache)
			{
				m_nameDataCache[key] = data;
			}
		}
		return data;
	}

	/// <summary>
	/// Where the instance is: its position, rotation and size (buildings: lot width, height and
	/// length). False for kinds without a place or an instance that doesn't exist.
	/// </summary>
	public static bool GetPosition(InstanceID id, out Vector3 position, out Quaternion rotation, out Vector3 size)
	{
		position = Vector3.zero;
		rotation = Quaternion.identity;
		size = Vector3.zero;
		switch (id.Type)
		{
			case InstanceType.Building:
			{
				Building[] buildings = Singleton<BuildingManager>.instance.m_buildings.m_buffer;
				ushort building = id.Building;
				if (building == 0 || (buildings[building].m_flags & Building.Flags.Created) == 0)
				{
					return false;
				}
				position = buildings[building].m_position;
				rotation = buildings[building].Rotation;
				BuildingInfo info = buildings[building].Info;
				float height = ((object)info != null && info.m_generatedInfo != null) ? info.m_generatedInfo.m_size.y : 0f;
				size = new Vector3(buildings[building].Width * 8f, height, buildings[building].Length * 8f);
				return true;
			}
			case InstanceType.NetNode:
				if (id.NetNode == 0)
				{
					return false;
				}
				position = Singleton<NetManager>.instance.m_nodes.m_buffer[id.NetNode].m_position;
				return true;
			case InstanceType.NetSegment:
				if (id.NetSegment == 0)
				{
					return false;
				}
				position = Singleton<NetManager>.instance.m_segments.m_buffer[id.NetSegment].m_middlePosition;
				return true;
			case InstanceType.Tree:
			{
				TreeManager treeManager = Singleton<TreeManager>.instance;
				uint tree = id.Tree;
				if (tree == 0 || (treeManager.m_trees.m_buffer[tree].m_flags & TreeInstance.Flags.Created) == 0)
				{
					return false;
				}
				position = treeManager.m_trees.m_buffer[tree].Position;
				return true;
			}
			case InstanceType.Disaster:
			{
				ushort disaster = id.Disaster;
				DisasterManager disasterManager = Singleton<DisasterManager>.instance;
				if (disaster == 0 || (disasterManager.m_disasters.m_buffer[disaster].m_flags & DisasterData.Flags.Created) == 0)
				{
					return false;
				}
				position = disasterManager.m_disasters.m_buffer[disaster].m_targetPosition;
				return true;
			}
			default:
				return false;
		}
	}

	public override void GetData(FastList<IDataContainer> data)
	{
		base.GetData(data);
		data.Add(new Data());
	}
}
