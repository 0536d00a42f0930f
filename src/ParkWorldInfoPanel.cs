/// <summary>
/// Info panel of a park area.
/// </summary>
public class ParkWorldInfoPanel : WorldInfoPanel
{
}
