/*
 * Sets up the healthcare tool panel to list HealthCare buildings in two tabs, the default tab
 * first and then the modder-pack monument tab.
 */
using ColossalFramework.UI;

public class HealthcareGroupPanel : GeneratedGroupPanel
{
    public HealthcareGroupPanel()
    : base()
    {
    }

    public override ItemClass.Service service
    {
        get
        {
            return ItemClass.Service.HealthCare;
        }
    }

    public override GroupFilter groupFilter
    {
        get
        {
            return GroupFilter.Building;
        }
    }

    protected override int GetCategoryOrder(string name)
    {
        switch (name)
        {
            case "HealthcareDefault":
                return 0;

            case "MonumentModderPack":
                return 1;
        }

        // Other category names get int.MaxValue, which is larger than both listed values.
        return int.MaxValue;
    }
}
