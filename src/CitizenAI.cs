using System;
using ColossalFramework;

/// <summary>
/// Behaviour of one kind of person or animal.
/// </summary>
public class CitizenAI : PrefabAI
{
	[NonSerialized]
	public CitizenInfo m_info;

	/// <summary>
	/// What the instance is doing, as the info panel shows it, and what it is doing it with
	/// (target). A kind without activities reports its own title and no target.
	/// </summary>
	public virtual string GetLocalizedStatus(ushort instanceID, ref CitizenInstance data, out InstanceID target)
	{
		target = InstanceID.Empty;
		return ((object)m_info != null) ? m_info.GetLocalizedTitle() : string.Empty;
	}

	/// <summary>
	/// Animals (pets, wildlife) are not people: they visit, work and count for nobody.
	/// </summary>
	public virtual bool IsAnimal()
	{
		return false;
	}

	/// <summary>
	/// The building the instance comes from (0: none); it joins that building's chain of
	/// leaving instances.
	/// </summary>
	public virtual void SetSource(ushort instanceID, ref CitizenInstance data, ushort sourceBuilding)
	{
		LinkSource(instanceID, ref data, sourceBuilding);
	}

	/// <summary>
	/// The building the instance heads for (0: none); it joins that building's chain of
	/// arriving instances.
	/// </summary>
	public virtual void SetTarget(ushort instanceID, ref CitizenInstance data, ushort targetBuilding)
	{
		LinkTarget(instanceID, ref data, targetBuilding);
	}

	internal static void LinkSource(ushort instanceID, ref CitizenInstance data, ushort sourceBuilding)
	{
		Building[] buildings = Singleton<BuildingManager>.instance.m_buildings.m_buffer;
		CitizenInstance[] instances = Singleton<CitizenManager>.instance.m_instances.m_buffer;
		if (data.m_sourceBuilding != 0)
		{
			ushort prev = 0;
			ushort cur = buildings[data.m_sourceBuilding].m_sourceCitizens;
			int guard = 0;
			while (cur != 0)
			{
				if (cur == instanceID)
				{
					if (prev == 0)
					{
						buildings[data.m_sourceBuilding].m_sourceCitizens = data.m_nextSourceInstance;
					}
					else
					{
						instances[prev].m_nextSourceInstance = data.m_nextSourceInstance;
					}
					break;
				}
				prev = cur;
				cur = instances[cur].m_nextSourceInstance;
				if (++guard > CitizenManager.MAX_INSTANCE_COUNT)
				{
					CODebugBase<LogChannel>.Error(LogChannel.Core, "Invalid list detected!\n" + Environment.StackTrace);
					break;
				}
			}
			data.m_nextSourceInstance = 0;
		}
		data.m_sourceBuilding = sourceBuilding;
		if (sourceBuilding != 0)
		{
			data.m_nextSourceInstance = buildings[sourceBuilding].m_sourceCitizens;
			buildings[sourceBuilding].m_sourceCitizens = instanceID;
		}
	}

	internal static void LinkTarget(ushort instanceID, ref CitizenInstance data, ushort targetBuilding)
	{
		Building[] buildings = Singleton<BuildingManager>.instance.m_buildings.m_buffer;
		CitizenInstance[] instances = Singleton<CitizenManager>.instance.m_instances.m_buffer;
		if (data.m_targetBuilding != 0)
		{
			ushort prev = 0;
			ushort cur = buildings[data.m_targetBuilding].m_targetCitizens;
			int guard = 0;
			while (cur != 0)
			{
				if (cur == instanceID)
				{
					if (prev == 0)
					{
						buildings[data.m_targetBuilding].m_targetCitizens = data.m_nextTargetInstance;
					}
					else
					{
						instances[prev].m_nextTargetInstance = data.m_nextTargetInstance;
					}
					break;
				}
				prev = cur;
				cur = instances[cur].m_nextTargetInstance;
				if (++guard > CitizenManager.MAX_INSTANCE_COUNT)
				{
					CODebugBase<LogChannel>.Error(LogChannel.Core, "Invalid list detected!\n" + Environment.StackTrace);
					break;
				}
			}
			data.m_nextTargetInstance = 0;
		}
		data.m_targetBuilding = targetBuilding;
		if (targetBuilding != 0)
		{
			data.m_nextTargetInstance = buildings[targetBuilding].m_targetCitizens;
			buildings[targetBuilding].m_targetCitizens = instanceID;
		}
	}
}
