/*
 * Sets up the fire department tool panel to take building prefabs of both the fire and disaster
 * services, with the fire tab numbered before the disaster tab.
 */
using UnityEngine;

public class FireDepartmentGroupPanel : GeneratedGroupPanel
{
    public FireDepartmentGroupPanel()
    {
    }

    public override ItemClass.Service service
    {
        get
        {
            return ItemClass.Service.FireDepartment;
        }
    }

    protected override bool IsServiceValid(PrefabInfo info)
    {
        ItemClass.Service service = info.GetService();

        // Replaces the base check instead of extending it: only these two services pass.
        return service == this.service || service == ItemClass.Service.Disaster;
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
            case "FireDepartmentFire":
                return 0;

            case "FireDepartmentDisaster":
                return 1;
        }

        return int.MaxValue;
    }
}
