/// <summary>
/// Where mods may adjust the economy's costs. Costs are in hundredths. No economy extension is
/// loaded, so every cost passes through as the prefab computed it.
/// </summary>
public class EconomyWrapper
{
	public void OnGetConstructionCost(ref int cost, ItemClass.Service service, ItemClass.SubService subService, ItemClass.Level level)
	{
	}

	public void OnGetMaintenanceCost(ref int maintenance, ItemClass.Service service, ItemClass.SubService subService, ItemClass.Level level)
	{
	}
}
