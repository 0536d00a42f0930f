/// <summary>
/// A trade building that buys and sells with the world outside the city.
/// </summary>
public class InternationalTradeBuildingAI : PlayerBuildingAI
{
}
