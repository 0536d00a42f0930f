public class WarehouseAI : PlayerBuildingAI
{
}
