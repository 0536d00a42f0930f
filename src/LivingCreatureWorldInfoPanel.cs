/// <summary>
/// Info panel of a person or animal.
/// </summary>
public class LivingCreatureWorldInfoPanel : WorldInfoPanel
{
}
