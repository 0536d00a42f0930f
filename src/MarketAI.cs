public class MarketAI : PlayerBuildingAI
{
}
