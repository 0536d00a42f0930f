/// <summary>
/// A warehouse of an industry area: it stores goods of one kind between producers and buyers.
/// </summary>
public class WarehouseAI : PlayerBuildingAI
{
}
