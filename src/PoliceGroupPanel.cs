/*
 * Sets up the police tool panel to list PoliceDepartment buildings in default, bank and
 * modder-pack monument tabs, and passes tab switches to GameMainToolbar's SetAdvisorSubFocus.
 */
using ColossalFramework.UI;
using UnityEngine;

public sealed class PoliceGroupPanel : GeneratedGroupPanel
{
    public PoliceGroupPanel()
    {
    }

    public override ItemClass.Service service
    {
        get
        {
            return ItemClass.Service.PoliceDepartment;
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
            case "PoliceDefault":
                return 0;

            case "PoliceBank":
                return 1;

            case "MonumentModderPack":
                return 2;
        }

        // Unlisted names get int.MaxValue, which is larger than every listed value.
        return int.MaxValue;
    }

    protected override void OnTabIndexChangedImpl(ColossalFramework.UI.UIComponent comp, int value)
    {
        // The forward is skipped when no toolbar instance exists.
        if (GameMainToolbar.instance != null)
        {
            GameMainToolbar.instance.SetAdvisorSubFocus(comp, value, false);
        }
    }
}
