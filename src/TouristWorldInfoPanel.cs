/// <summary>
/// Info panel of a tourist.
/// </summary>
public class TouristWorldInfoPanel : LivingCreatureWorldInfoPanel
{
}
