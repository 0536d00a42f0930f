/// <summary>
/// The power house building of a dam.
/// </summary>
public class DamPowerHouseAI : PlayerBuildingAI
{
}
