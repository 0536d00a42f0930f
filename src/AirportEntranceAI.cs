/// <summary>
/// The terminal of an airport area: its main building, where passengers enter.
/// </summary>
public class AirportEntranceAI : AirportBuildingAI
{
}
