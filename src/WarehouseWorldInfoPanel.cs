/// <summary>
/// Info panel of a warehouse.
/// </summary>
public class WarehouseWorldInfoPanel : BuildingWorldInfoPanel
{
}
