/// <summary>
/// A hint about no particular object: the guide's own name, icon and tag are shown as they are.
/// </summary>
public class GenericGuide : GuideTriggerBase
{
	public GenericGuide()
	{
	}

	public void Activate(GuideInfo guideInfo)
	{
		if (CanActivate(guideInfo))
		{
			Activate(guideInfo, new GenericActivationInfo(guideInfo));
		}
	}

	public class GenericActivationInfo : ActivationInfo
	{
		public GenericActivationInfo(GuideInfo guideInfo) : base(guideInfo)
		{
		}
	}
}
