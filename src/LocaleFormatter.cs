using ColossalFramework;
using ColossalFramework.Globalization;

/// <summary>
/// Builds display texts from locale entries.
/// </summary>
public static class LocaleFormatter
{
	public static string FormatGeneric(string id, params object[] args)
	{
		return StringUtils.SafeFormat(Locale.Get(id), args);
	}

	/// <summary>
	/// Cost given in cents, shown in whole money units; weekly costs get the week unit.
	/// </summary>
	public static string FormatCost(int cost, bool isPerWeek)
	{
		string text = ((float)cost / 100f).ToString(Settings.moneyFormatNoCents, LocaleManager.cultureInfo);
		if (isPerWeek)
		{
			text = text + " / " + Locale.Get("DATETIME_WEEK");
		}
		return text;
	}
}
