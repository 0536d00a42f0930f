public class DummyBuildingAI : BuildingAI
{
}
