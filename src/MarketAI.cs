/// <summary>
/// A market: it sells the goods of a park or industry area to visitors.
/// </summary>
public class MarketAI : PlayerBuildingAI
{
}
