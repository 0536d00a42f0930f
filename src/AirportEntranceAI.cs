public class AirportEntranceAI : AirportBuildingAI
{
}
