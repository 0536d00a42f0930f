using System;
using ColossalFramework;
using ColossalFramework.IO;
using ColossalFramework.Math;
using UnityEngine;

/// <summary>
/// Holds the disasters in a buffer and steps them through their stages; starts random ones as
/// often as the options allow, finds them by kind and place, and tells where people evacuate.
/// No properties object of its own is read, so the properties slot holds a plain MonoBehaviour.
/// </summary>
public class DisasterManager : SimulationManagerBase<DisasterManager, MonoBehaviour>, ISimulationManager
{
	private const int MAX_DISASTER_COUNT = 256;

	// Reach of a disaster of intensity 0; each point of intensity adds 4 units.
	private const float BASE_RADIUS = 200f;

	[NonSerialized]
	public Array16<DisasterData> m_disasters;

	// Random disasters a game year (65536 frames) brings on average, 0 for none.
	public float m_randomDisastersProbability;

	public bool m_disableFireSpread;

	public bool m_disableAutomaticFollow;

	public bool m_disableCameraShake;

	// The disaster the camera is asked to follow, 0 for none.
	[NonSerialized]
	private ushort m_followDisaster;

	// One bit per hazard sub-view shown.
	private int m_hazardMapVisible;

	public int HazardMapVisible
	{
		get
		{
			return m_hazardMapVisible;
		}
		set
		{
			m_hazardMapVisible = value;
		}
	}

	public class Data : IDataContainer
	{
		public void Serialize(DataSerializer s)
		{
			DisasterData[] disasters = Singleton<DisasterManager>.instance.m_disasters.m_buffer;
			for (int i = 1; i < disasters.Length; i++)
			{
				s.WriteUInt16((uint)disasters[i].m_flags);
				if (disasters[i].m_flags != DisasterData.Flags.None)
				{
					s.WriteUInt16(disasters[i].m_infoIndex);
					s.WriteVector3(disasters[i].m_targetPosition);
					s.WriteFloat(disasters[i].m_angle);
					s.WriteUInt8(disasters[i].m_intensity);
					s.WriteUInt32(disasters[i].m_startFrame);
					s.WriteUInt32(disasters[i].m_activationFrame);
					s.WriteUInt32(disasters[i].m_collapsedCount);
					s.WriteUInt32(disasters[i].m_destroyedRoadLength);
				}
			}
		}

		public void Deserialize(DataSerializer s)
		{
			DisasterManager instance = Singleton<DisasterManager>.instance;
			DisasterData[] disasters = instance.m_disasters.m_buffer;
			instance.m_disasters.ClearUnused();
			for (int i = 1; i < disasters.Length; i++)
			{
				disasters[i] = default(DisasterData);
				disasters[i].m_flags = (DisasterData.Flags)s.ReadUInt16();
				if (disasters[i].m_flags != DisasterData.Flags.None)
				{
					disasters[i].m_infoIndex = (ushort)s.ReadUInt16();
					disasters[i].m_targetPosition = s.ReadVector3();
					disasters[i].m_angle = s.ReadFloat();
					disasters[i].m_intensity = (byte)s.ReadUInt8();
					disasters[i].m_startFrame = s.ReadUInt32();
					disasters[i].m_activationFrame = s.ReadUInt32();
					disasters[i].m_collapsedCount = s.ReadUInt32();
					disasters[i].m_destroyedRoadLength = s.ReadUInt32();
				}
				else
				{
					instance.m_disasters.ReleaseItem((ushort)i);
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
		m_disasters = new Array16<DisasterData>(MAX_DISASTER_COUNT);
		m_disasters.CreateItem(out ushort _);
	}

	/// <summary>
	/// The first loaded disaster kind whose AI is a T, or null.
	/// </summary>
	public static DisasterInfo FindDisasterInfo<T>() where T : DisasterAI
	{
		int count = PrefabCollection<DisasterInfo>.LoadedCount();
		for (uint i = 0; i < count; i++)
		{
			DisasterInfo info = PrefabCollection<DisasterInfo>.GetLoaded(i);
			if ((object)info != null && info.m_disasterAI is T)
			{
				return info;
			}
		}
		return null;
	}

	public bool CreateDisaster(out ushort disaster, DisasterInfo info)
	{
		if ((object)info == null || !m_disasters.CreateItem(out disaster, ref Singleton<SimulationManager>.instance.m_randomizer))
		{
			disaster = 0;
			return false;
		}
		m_disasters.m_buffer[disaster] = default(DisasterData);
		m_disasters.m_buffer[disaster].m_flags = DisasterData.Flags.Created;
		m_disasters.m_buffer[disaster].Info = info;
		return true;
	}

	private void ReleaseDisaster(ushort disaster)
	{
		InstanceID id = InstanceID.Empty;
		id.Disaster = disaster;
		Singleton<InstanceManager>.instance.ReleaseInstance(id);
		if (m_followDisaster == disaster)
		{
			m_followDisaster = 0;
		}
		m_disasters.m_buffer[disaster] = default(DisasterData);
		m_disasters.ReleaseItem(disaster);
	}

	private static float GetRadius(ref DisasterData data)
	{
		return BASE_RADIUS + data.m_intensity * 4f;
	}

	/// <summary>
	/// The nearest unfinished disaster of kind T whose reach covers position, 0 for none.
	/// </summary>
	public ushort FindDisaster<T>(Vector3 position) where T : DisasterAI
	{
		ushort result = 0;
		float best = float.MaxValue;
		DisasterData[] disasters = m_disasters.m_buffer;
		for (int i = 1; i < disasters.Length; i++)
		{
			if ((disasters[i].m_flags & (DisasterData.Flags.Emerging | DisasterData.Flags.Active)) == 0)
			{
				continue;
			}
			DisasterInfo info = disasters[i].Info;
			if ((object)info == null || !(info.m_disasterAI is T))
			{
				continue;
			}
			float dx = disasters[i].m_targetPosition.x - position.x;
			float dz = disasters[i].m_targetPosition.z - position.z;
			float distance = Mathf.Sqrt(dx * dx + dz * dz);
			if (distance <= GetRadius(ref disasters[i]) && distance < best)
			{
				best = distance;
				result = (ushort)i;
			}
		}
		return result;
	}

	/// <summary>
	/// True where a detected disaster that hasn't ended reaches: people there leave their homes.
	/// </summary>
	public bool IsEvacuating(Vector3 position)
	{
		DisasterData[] disasters = m_disasters.m_buffer;
		for (int i = 1; i < disasters.Length; i++)
		{
			DisasterData.Flags flags = disasters[i].m_flags;
			if ((flags & DisasterData.Flags.Detected) == 0 || (flags & (DisasterData.Flags.Emerging | DisasterData.Flags.Active)) == 0)
			{
				continue;
			}
			float dx = disasters[i].m_targetPosition.x - position.x;
			float dz = disasters[i].m_targetPosition.z - position.z;
			float radius = GetRadius(ref disasters[i]);
			if (dx * dx + dz * dz <= radius * radius)
			{
				return true;
			}
		}
		return false;
	}

	public void DetectDisaster(ushort disaster, bool located)
	{
		m_disasters.m_buffer[disaster].m_flags |= DisasterData.Flags.Detected;
		if (located)
		{
			m_disasters.m_buffer[disaster].m_flags |= DisasterData.Flags.Located;
		}
	}

	public void FollowDisaster(ushort disaster)
	{
		if (!m_disableAutomaticFollow)
		{
			m_followDisaster = disaster;
		}
	}

	/// <summary>
	/// Starts a disaster of a kind that can start on its own, drawn among the loaded ones, at a
	/// random spot of the middle of the map with a random intensity.
	/// </summary>
	public void StartRandomDisaster()
	{
		ref Randomizer randomizer = ref Singleton<SimulationManager>.instance.m_randomizer;
		int count = PrefabCollection<DisasterInfo>.LoadedCount();
		int candidates = 0;
		for (uint i = 0; i < count; i++)
		{
			DisasterInfo candidate = PrefabCollection<DisasterInfo>.GetLoaded(i);
			if ((object)candidate != null && candidate.m_disasterAI != null && candidate.m_disasterAI.CanSelfTrigger())
			{
				candidates++;
			}
		}
		if (candidates == 0)
		{
			return;
		}
		int pick = randomizer.Int32((uint)candidates);
		DisasterInfo info = null;
		for (uint j = 0; j < count; j++)
		{
			DisasterInfo candidate = PrefabCollection<DisasterInfo>.GetLoaded(j);
			if ((object)candidate != null && candidate.m_disasterAI != null && candidate.m_disasterAI.CanSelfTrigger() && pick-- == 0)
			{
				info = candidate;
				break;
			}
		}
		if (CreateDisaster(out ushort disaster, info))
		{
			m_disasters.m_buffer[disaster].m_targetPosition = new Vector3(randomizer.Int32(-1920, 1920), 0f, randomizer.Int32(-1920, 1920));
			m_disasters.m_buffer[disaster].m_angle = randomizer.Int32(10000u) * 0.0006283185f;
			m_disasters.m_buffer[disaster].m_intensity = (byte)randomizer.Int32(10, 100);
			m_disasters.m_buffer[disaster].m_flags |= DisasterData.Flags.SelfTrigger;
			info.m_disasterAI.StartNow(disaster, ref m_disasters.m_buffer[disaster]);
		}
	}

	protected override void SimulationStepImpl(int subStep)
	{
		if (subStep == 0 || subStep == 1000)
		{
			return;
		}
		SimulationManager simulationManager = Singleton<SimulationManager>.instance;
		// A chance of probability / 65536 each frame: at probability 1, one disaster a year.
		if (m_randomDisastersProbability > 0f && simulationManager.m_randomizer.Int32(6553600u) < Mathf.RoundToInt(m_randomDisastersProbability * 100f))
		{
			StartRandomDisaster();
		}
		DisasterData[] disasters = m_disasters.m_buffer;
		for (int i = 1; i < disasters.Length; i++)
		{
			if ((disasters[i].m_flags & DisasterData.Flags.Created) == 0)
			{
				continue;
			}
			DisasterInfo info = disasters[i].Info;
			if ((object)info != null && info.m_disasterAI != null)
			{
				info.m_disasterAI.SimulationStep((ushort)i, ref disasters[i]);
			}
			if ((disasters[i].m_flags & DisasterData.Flags.Finished) != 0 || (object)info == null)
			{
				ReleaseDisaster((ushort)i);
			}
		}
	}

	public override void GetData(FastList<IDataContainer> data)
	{
		base.GetData(data);
		data.Add(new Data());
	}
}
