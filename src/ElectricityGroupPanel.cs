/*
 * Limits the electricity tool panel to building prefabs and gives its default tab a lower position
 * number than its modder-pack monument tab.
 */
using ColossalFramework.UI;
using UnityEngine;

public class ElectricityGroupPanel : GeneratedGroupPanel
{
    public ElectricityGroupPanel()
    {
    }

    public override ItemClass.Service service
    {
        get
        {
            return ItemClass.Service.Electricity;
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
            case "ElectricityDefault":
                return 0;

            case "MonumentModderPack":
                return 1;
        }

        // Any other category name gets int.MaxValue, which is larger than both listed values.
        return int.MaxValue;
    }
}
