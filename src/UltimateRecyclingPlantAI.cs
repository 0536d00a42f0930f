/// <summary>
/// Landfill site reported as a wonder whose not-used guide hook returns false.
/// </summary>
public class UltimateRecyclingPlantAI : LandfillSiteAI
{
    public override bool EnableNotUsedGuide()
    {
        return false;
    }

    public override bool IsWonder()
    {
        return true;
    }
}
