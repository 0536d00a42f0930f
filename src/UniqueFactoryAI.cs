/*
 * Processing facility limited to a single placement and tied to the building manager's
 * unique-factory not-used guide: each guide update activates that guide for this building's info,
 * and a successful placement disables it.
 */
using ColossalFramework;

public class UniqueFactoryAI : ProcessingFacilityAI
{
    public override void PlacementSucceeded()
    {
        BuildingTypeGuide guide = Singleton<BuildingManager>.instance.m_uniqueFactoryNotUsed;
        if (guide != null)
        {
            guide.Disable();
        }
    }

    public override void UpdateGuide(GuideController guideController)
    {
        BuildingTypeGuide guide = Singleton<BuildingManager>.instance.m_uniqueFactoryNotUsed;
        if (guide != null)
        {
            guide.Activate(guideController.m_uniqueFactoryNotUsed, m_info);
        }
        base.UpdateGuide(guideController);
    }

    public override bool CanBeBuiltOnlyOnce()
    {
        return true;
    }
}
