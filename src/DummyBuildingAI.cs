/// <summary>
/// A building that does nothing on its own: decoration, or a part placed with another building.
/// </summary>
public class DummyBuildingAI : BuildingAI
{
}
