/// <summary>
/// A landfill: it takes garbage in; a landfill no truck serves is worth a hint.
/// </summary>
public class LandfillSiteAI : PlayerBuildingAI
{
	public override bool EnableNotUsedGuide()
	{
		return true;
	}
}
