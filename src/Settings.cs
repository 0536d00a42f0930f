/// <summary>
/// Names of the settings files and of the settings kept in them.
/// </summary>
public static class Settings
{
	public const string gameSettingsFile = "gameSettings";

	public const string inputSettingsFile = "inputSettings";

	public const string debugOuput = "DebugOutput";

	public const string latestSeenWhatsNewPanelVersion = "LatestSeenWhatsNewPanelVersion";

	public const string latestSeenWhatsNewPanelDLCBitmask = "LatestSeenWhatsNewPanelDLCBitmask";

	public const string agreedModsDisclaimer = "AgreedModsDisclaimer";

	/// <summary>
	/// Number format for money shown without cents.
	/// </summary>
	public const string moneyFormatNoCents = "N0";
}
