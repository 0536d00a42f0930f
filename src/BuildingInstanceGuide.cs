using ColossalFramework;
using ColossalFramework.IO;
using UnityEngine;

/// <summary>
/// A hint about one building. It stays bound to that building until the building is released or
/// rebuilt (Validate compares the build index), then another building may take it over.
/// </summary>
public class BuildingInstanceGuide : GuideTriggerBase
{
	public uint m_buildIndex;

	public ushort m_buildingID;

	public BuildingInstanceGuide()
	{
	}

	public void Activate(GuideInfo guideInfo, ushort buildingID)
	{
		if (m_buildingID != 0 && !Validate())
		{
			Deactivate();
		}
		if (m_buildingID != 0 && m_buildingID != buildingID)
		{
			return;
		}
		BuildingManager buildingManager = Singleton<BuildingManager>.instance;
		m_buildingID = buildingID;
		m_buildIndex = buildingManager.m_buildings.m_buffer[buildingID].m_buildIndex;
		if (CanActivate(guideInfo))
		{
			Vector3 position = buildingManager.m_buildings.m_buffer[buildingID].m_position;
			// A building out of view counts as an occurrence but does not show.
			if (Singleton<SimulationManager>.instance.m_simulationView.Intersect(position, -10f))
			{
				Activate(guideInfo, new BuildingInstanceActivationInfo(guideInfo, buildingID));
			}
		}
	}

	/// <summary>
	/// Ends the hint only if it is bound to this building; disable also stops it for good.
	/// </summary>
	public void Deactivate(ushort buildingID, bool disable)
	{
		if (m_buildingID == buildingID)
		{
			if (disable)
			{
				Disable();
			}
			else
			{
				Deactivate();
			}
		}
	}

	public override void Deactivate()
	{
		m_buildingID = 0;
		m_buildIndex = 0;
		base.Deactivate();
	}

	public override void Disable()
	{
		m_buildingID = 0;
		m_buildIndex = 0;
		base.Disable();
	}

	public override bool Validate()
	{
		if (m_buildingID == 0)
		{
			return false;
		}
		BuildingManager buildingManager = Singleton<BuildingManager>.instance;
		if (buildingManager.m_buildings.m_buffer[m_buildingID].m_flags == Building.Flags.None)
		{
			return false;
		}
		if (buildingManager.m_buildings.m_buffer[m_buildingID].m_buildIndex != m_buildIndex)
		{
			return false;
		}
		return base.Validate();
	}

	public override void Serialize(DataSerializer s)
	{
		base.Serialize(s);
		s.WriteUInt32(m_buildIndex);
		s.WriteUInt16(m_buildingID);
	}

	public override void Deserialize(DataSerializer s)
	{
		base.Deserialize(s);
		m_buildIndex = s.ReadUInt32();
		m_buildingID = (ushort)s.ReadUInt16();
	}

	public class BuildingInstanceActivationInfo : ActivationInfo
	{
		protected ushort m_buildingID;

		public BuildingInstanceActivationInfo(GuideInfo guideInfo, ushort buildingID) : base(guideInfo)
		{
			m_buildingID = buildingID;
		}

		public override string GetName()
		{
			BuildingInfo info = Singleton<BuildingManager>.instance.m_buildings.m_buffer[m_buildingID].Info;
			return StringUtils.SafeFormat(m_guideInfo.m_name, PrefabCollection<BuildingInfo>.PrefabName((uint)info.m_prefabDataIndex));
		}

		public override string GetIcon()
		{
			BuildingInfo info = Singleton<BuildingManager>.instance.m_buildings.m_buffer[m_buildingID].Info;
			return StringUtils.SafeFormat(m_guideInfo.m_icon, info.m_Thumbnail);
		}

		public override string FormatText(string pattern)
		{
			return StringUtils.SafeFormat(pattern, Singleton<BuildingManager>.instance.GetBuildingName(m_buildingID, InstanceID.Empty));
		}
	}
}
