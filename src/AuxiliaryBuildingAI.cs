/// <summary>
/// A helper building of an industry area (workers' housing, a storage yard...) that adds to its main building.
/// </summary>
public class AuxiliaryBuildingAI : PlayerBuildingAI
{
}
