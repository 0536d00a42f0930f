using System;
using System.Collections.Generic;
using ColossalFramework;
using ColossalFramework.IO;
using ColossalFramework.Math;
using UnityEngine;

/// <summary>
/// Holds the props placed on the map in a buffer with the 270 × 270 grid of 64-unit cells that
/// finds them by position; tests for overlaps, keeps props on the ground, and picks random props
/// of a service among the loaded ones. No properties object of its own is read, so the properties
/// slot holds a plain MonoBehaviour.
/// </summary>
public class PropManager : SimulationManagerBase<PropManager, MonoBehaviour>, ISimulationManager
{
	private const int MAX_PROP_COUNT = 65536;

	private const int PROPGRID_RESOLUTION = 270;

	private const float PROPGRID_CELL_SIZE = 64f;

	[NonSerialized]
	public Array16<PropInstance> m_props;

	/// <summary>
	/// Heads of the prop lists of each grid cell, linked through PropInstance.m_nextGridProp.
	/// </summary>
	[NonSerialized]
	public ushort[] m_propGrid;

	// Loaded props by service, built again when the number of loaded props changes.
	private Dictionary<ItemClass.Service, List<PropInfo>> m_servicePropCache = new Dictionary<ItemClass.Service, List<PropInfo>>();

	private int m_cachedLoadedCount = -1;

	public class Data : IDataContainer
	{
		public void Serialize(DataSerializer s)
		{
			PropInstance[] props = Singleton<PropManager>.instance.m_props.m_buffer;
			EncodedArray.UShort flags = EncodedArray.UShort.BeginWrite(s);
			for (int i = 1; i < props.Length; i++)
			{
				flags.Write((ushort)props[i].m_flags);
			}
			flags.EndWrite();
			for (int j = 1; j < props.Length; j++)
			{
				if (props[j].m_flags != PropInstance.Flags.None)
				{
					s.WriteUInt16(props[j].m_infoIndex);
					s.WriteVector3(props[j].Position);
					s.WriteFloat(props[j].m_angle);
				}
			}
		}

		public void Deserialize(DataSerializer s)
		{
			PropManager instance = Singleton<PropManager>.instance;
			PropInstance[] props = instance.m_props.m_buffer;
			Array.Clear(instance.m_propGrid, 0, instance.m_propGrid.Length);
			instance.m_props.ClearUnused();
			EncodedArray.UShort flags = EncodedArray.UShort.BeginRead(s);
			for (int i = 1; i < props.Length; i++)
			{
				props[i] = default(PropInstance);
				props[i].m_flags = (PropInstance.Flags)flags.Read();
			}
			flags.EndRead();
			for (int j = 1; j < props.Length; j++)
			{
				if (props[j].m_flags != PropInstance.Flags.None)
				{
					props[j].m_infoIndex = (ushort)s.ReadUInt16();
					props[j].Position = s.ReadVector3();
					props[j].m_angle = s.ReadFloat();
					int cell = GetCell(props[j].Position.z) * PROPGRID_RESOLUTION + GetCell(props[j].Position.x);
					props[j].m_nextGridProp = instance.m_propGrid[cell];
					instance.m_propGrid[cell] = (ushort)j;
				}
				else
				{
					instance.m_props.ReleaseItem((ushort)j);
				}
			}
		}

		public void AfterDeserialize(DataSerializer s)
		{
		}
	}

	protected override void Awake()
	{
		base.Awake();
		m_props = new Array16<PropInstance>(MAX_PROP_COUNT);
		m_propGrid = new ushort[PROPGRID_RESOLUTION * PROPGRID_RESOLUTION];
		m_props.CreateItem(out ushort _);
	}

	private static int GetCell(float position)
	{
		return Mathf.Clamp((int)(position / PROPGRID_CELL_SIZE + PROPGRID_RESOLUTION * 0.5f), 0, PROPGRID_RESOLUTION - 1);
	}

	/// <summary>
	/// A loaded prop of the service drawn with r, or null when none is loaded.
	/// </summary>
	public PropInfo GetRandomPropInfo(ref Randomizer r, ItemClass.Service service)
	{
		List<PropInfo> props;
		lock (m_servicePropCache)
		{
			int loaded = PrefabCollection<PropInfo>.LoadedCount();
			if (loaded != m_cachedLoadedCount)
			{
				m_servicePropCache.Clear();
				m_cachedLoadedCount = loaded;
			}
			if (!m_servicePropCache.TryGetValue(service, out props))
			{
				props = new List<PropInfo>();
				for (uint i = 0; i < loaded; i++)
				{
					PropInfo prop = PrefabCollection<PropInfo>.GetLoaded(i);
					if ((object)prop != null && prop.m_class != null && prop.m_class.m_service == service)
					{
						props.Add(prop);
					}
				}
				m_servicePropCache[service] = props;
			}
		}
		if (props.Count == 0)
		{
			return null;
		}
		return props[r.Int32((uint)props.Count)];
	}

	/// <summary>
	/// True when a prop other than ignoreProp, not blocked, stands inside the quad with its base
	/// within minY to maxY. Props on the ground don't collide with underground things.
	/// </summary>
	public bool OverlapQuad(Quad2 quad, float minY, float maxY, ItemClass.CollisionType collisionType, int layer, ushort ignoreProp)
	{
		if (collisionType == ItemClass.CollisionType.Underground)
		{
			return false;
		}
		Vector2 min = quad.Min();
		Vector2 max = quad.Max();
		for (int z = GetCell(min.y); z <= GetCell(max.y); z++)
		{
			for (int x = GetCell(min.x); x <= GetCell(max.x); x++)
			{
				ushort prop = m_propGrid[z * PROPGRID_RESOLUTION + x];
				int guard = 0;
				while (prop != 0)
				{
					if (prop != ignoreProp && !m_props.m_buffer[prop].Blocked)
					{
						Vector3 position = m_props.m_buffer[prop].Position;
						if (quad.Intersect(new Vector2(position.x, position.z)) && position.y >= minY && position.y <= maxY)
						{
							return true;
						}
					}
					prop = m_props.m_buffer[prop].m_nextGridProp;
					if (++guard >= MAX_PROP_COUNT)
					{
						CODebugBase<LogChannel>.Error(LogChannel.Core, "Invalid list detected!\n" + Environment.StackTrace);
						break;
					}
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Puts the props of the area back on the ground after it changed there; props with a fixed
	/// height stay where they are.
	/// </summary>
	public void UpdateProps(float minX, float minZ, float maxX, float maxZ)
	{
		TerrainManager terrainManager = Singleton<TerrainManager>.instance;
		for (int z = GetCell(minZ); z <= GetCell(maxZ); z++)
		{
			for (int x = GetCell(minX); x <= GetCell(maxX); x++)
			{
				ushort prop = m_propGrid[z * PROPGRID_RESOLUTION + x];
				int guard = 0;
				while (prop != 0 && ++guard < MAX_PROP_COUNT)
				{
					Vector3 position = m_props.m_buffer[prop].Position;
					if (!m_props.m_buffer[prop].FixedHeight && position.x >= minX && position.x <= maxX && position.z >= minZ && position.z <= maxZ)
					{
						position.y = terrainManager.SampleDetailHeight(position);
						m_props.m_buffer[prop].Position = position;
					}
					prop = m_props.m_buffer[prop].m_nextGridProp;
				}
			}
		}
	}

	public override void GetData(FastList<IDataContainer> data)
	{
		base.GetData(data);
		data.Add(new Data());
	}
}
