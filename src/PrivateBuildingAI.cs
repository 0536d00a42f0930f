public class PrivateBuildingAI : CommonBuildingAI
{
}
