/*
 * Triggers a guide for a city service. After the base timing check passes, any service except None
 * produces an activation, and the service's name fills its name, icon, text and tag patterns.
 */
using ColossalFramework;

public class ServiceTypeGuide : GuideTriggerBase
{
    public ServiceTypeGuide()
    {
    }

    public void Activate(GuideInfo guideInfo, ItemClass.Service service)
    {
        // CanActivate has already counted the occurrence, even if the service turns out to be
        // None.
        if (CanActivate(guideInfo))
        {
            if (service != ItemClass.Service.None)
            {
                ActivationInfo activationInfo = new ServiceTypeActivationInfo(guideInfo, service);
                base.Activate(guideInfo, activationInfo);
            }
        }
    }

    public class ServiceTypeActivationInfo : ActivationInfo
    {

        protected ItemClass.Service m_service;

        public ServiceTypeActivationInfo(GuideInfo guideInfo, ItemClass.Service service) : base(guideInfo)
        {
            m_service = service;
        }

        public override string GetName()
        {
            return StringUtils.SafeFormat(m_guideInfo.m_name, m_service.Name());
        }

        public override string GetIcon()
        {
            // For Garbage the icon pattern gets an "Old" prefix before the service name is
            // inserted; an icon pattern X becomes OldX.
            string serviceName = m_service == ItemClass.Service.Garbage ? "Old" + m_guideInfo.m_icon  : m_guideInfo.m_icon;
            return StringUtils.SafeFormat(serviceName, m_service.Name());
        }

        public override string FormatText(string pattern)
        {
            string label = m_service.Name();
            return StringUtils.SafeFormat(pattern, label);
        }

        public override IUITag GetTag()
        {
            string tag = StringUtils.SafeFormat(m_guideInfo.m_tag, m_service.Name());
            return MonoTutorialTag.Find(tag);
        }
    }
}
