using ColossalFramework;
using ColossalFramework.Globalization;

/// <summary>
/// A hint about a kind of building (a prefab), e.g. one that has not been placed yet.
/// </summary>
public class BuildingTypeGuide : GuideTriggerBase
{
	public BuildingTypeGuide()
	{
	}

	/// <summary>
	/// The occurrence is counted before the prefab check, so a prefab outside the collection uses
	/// up occurrences without showing.
	/// </summary>
	public void Activate(GuideInfo guideInfo, BuildingInfo buildingInfo)
	{
		if (CanActivate(guideInfo) && buildingInfo != null && buildingInfo.m_prefabDataIndex != -1)
		{
			Activate(guideInfo, new BuildingTypeActivationInfo(guideInfo, buildingInfo));
		}
	}

	public class BuildingTypeActivationInfo : ActivationInfo
	{
		protected BuildingInfo m_buildingInfo;

		public BuildingTypeActivationInfo(GuideInfo guideInfo, BuildingInfo buildingInfo) : base(guideInfo)
		{
			m_buildingInfo = buildingInfo;
		}

		public override string GetName()
		{
			return StringUtils.SafeFormat(m_guideInfo.m_name, PrefabCollection<BuildingInfo>.PrefabName((uint)m_buildingInfo.m_prefabDataIndex));
		}

		public override string GetIcon()
		{
			return StringUtils.SafeFormat(m_guideInfo.m_icon, m_buildingInfo.m_Thumbnail);
		}

		public override string FormatText(string pattern)
		{
			string prefabName = PrefabCollection<BuildingInfo>.PrefabName((uint)m_buildingInfo.m_prefabDataIndex);
			return StringUtils.SafeFormat(pattern, Locale.Get("BUILDING_TITLE", prefabName));
		}

		/// <summary>
		/// The tag name is built per prefab, so each building points at its own build button.
		/// </summary>
		public override IUITag GetTag()
		{
			string tag = StringUtils.SafeFormat(m_guideInfo.m_tag, PrefabCollection<BuildingInfo>.PrefabName((uint)m_buildingInfo.m_prefabDataIndex));
			return MonoTutorialTag.Find(tag);
		}
	}
}
