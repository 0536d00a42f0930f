/*
 * Triggers a guide for a zone type. After the base timing check passes, any zone other than None,
 * Unzoned and Distant produces an activation. Its name, icon and tag patterns get the zone's enum
 * name, and its text gets the localized zoning title.
 */
using ColossalFramework;
using ColossalFramework.Globalization;

public class ZoneTypeGuide : GuideTriggerBase
{
    public ZoneTypeGuide()
    {
    }

    public void Activate(GuideInfo guideInfo, ItemClass.Zone zone)
    {
        if (CanActivate(guideInfo))
        {
            // CanActivate has already counted this occurrence, so a rejected zone still advances
            // an occurrence-count delay.
            if ((zone != ItemClass.Zone.None) && (zone != ItemClass.Zone.Unzoned) && (zone != ItemClass.Zone.Distant))
            {
                ActivationInfo activationInfo = new ZoneTypeActivationInfo(guideInfo, zone);
                base.Activate(guideInfo, activationInfo);
            }
        }
    }

    public class ZoneTypeActivationInfo : ActivationInfo
    {

        protected ItemClass.Zone m_zone;

        public ZoneTypeActivationInfo(GuideInfo guideInfo, ItemClass.Zone zone) : base(guideInfo)
        {
            m_zone = zone;
        }

        public override string GetName()
        {
            return StringUtils.SafeFormat(m_guideInfo.m_name, m_zone.ToString());
        }

        public override string GetIcon()
        {
            return StringUtils.SafeFormat(m_guideInfo.m_icon, m_zone.ToString());
        }

        public override string FormatText(string pattern)
        {
            // The zone's enum name is the key passed with ZONING_TITLE to Locale.Get.
            string label = Locale.Get("ZONING_TITLE", m_zone.ToString());
            return StringUtils.SafeFormat(pattern, label);
        }

        public override IUITag GetTag()
        {
            string tag = StringUtils.SafeFormat(m_guideInfo.m_tag, m_zone.ToString());
            return MonoTutorialTag.Find(tag);
        }
    }
}
