public class OfficeBuildingAI : PrivateBuildingAI
{
}
