/*
 * Triggers a guide for a kind of network rather than one instance. Activate shows the hint once
 * the base timing check passes, provided the given prefab's data index is not -1. The activation
 * info fills the guide's name, icon, text and tag patterns with that prefab's name or thumbnail.
 */
using ColossalFramework;
using ColossalFramework.Globalization;

public class NetTypeGuide : GuideTriggerBase
{
    public NetTypeGuide()
    {
    }

    public void Activate(GuideInfo guideInfo, NetInfo netInfo)
    {
        if (CanActivate(guideInfo))
        {
            // CanActivate runs first, so the occurrence is counted even when this prefab is
            // skipped.
            if (netInfo.m_prefabDataIndex != -1)
            {
                ActivationInfo activationInfo = new NetTypeActivationInfo(guideInfo, netInfo);
                base.Activate(guideInfo, activationInfo);
            }
        }
    }

    public class NetTypeActivationInfo : ActivationInfo
    {

        protected NetInfo m_netInfo;

        public NetTypeActivationInfo(GuideInfo guideInfo, NetInfo netInfo) : base(guideInfo)
        {
            m_netInfo = netInfo;
        }

        public override string GetName()
        {
            return StringUtils.SafeFormat(m_guideInfo.m_name, PrefabCollection<NetInfo>.PrefabName((uint)m_netInfo.m_prefabDataIndex));
        }

        public override string GetIcon()
        {
            return StringUtils.SafeFormat(m_guideInfo.m_icon, m_netInfo.m_Thumbnail);
        }

        public override string FormatText(string pattern)
        {
            string prefabName = PrefabCollection<NetInfo>.PrefabName((uint)m_netInfo.m_prefabDataIndex);
            string label = Locale.Get("NET_TITLE", prefabName);
            return StringUtils.SafeFormat(pattern, label);
        }

        public override IUITag GetTag()
        {
            string tag = StringUtils.SafeFormat(m_guideInfo.m_tag, PrefabCollection<NetInfo>.PrefabName((uint)m_netInfo.m_prefabDataIndex));
            return MonoTutorialTag.Find(tag);
        }
    }
}
