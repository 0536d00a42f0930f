public class ResidentialBuildingAI : PrivateBuildingAI
{
}
