/// <summary>
/// A power pole: the building a power line stands on at its nodes.
/// </summary>
public class PowerPoleAI : PlayerBuildingAI
{
}
