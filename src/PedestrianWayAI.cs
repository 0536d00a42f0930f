/// <summary>
/// The AI of footpaths.
/// </summary>
public class PedestrianWayAI : PlayerNetAI
{
}
