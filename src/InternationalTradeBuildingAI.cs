public class InternationalTradeBuildingAI : PlayerBuildingAI
{
}
