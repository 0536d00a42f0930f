/// <summary>
/// The zoning page of the main toolbar.
/// </summary>
public sealed class ZoningPanel : GeneratedScrollPanel
{
	public override ItemClass.Service service
	{
		get
		{
			return ItemClass.Service.None;
		}
	}

	// The toolbar's zoning tab is usable once zoning is unlocked.
	public static bool IsZoningPossible()
	{
		return ToolsModifierControl.IsUnlocked(UnlockManager.Feature.Zoning);
	}
}
