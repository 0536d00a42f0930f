using ColossalFramework;
using ColossalFramework.Globalization;
using UnityEngine;

/// <summary>
/// Builds display texts from locale entries, and names the keys of the tooltip pairs
/// (TooltipHelper) that the tooltip boxes bind their fields to.
/// </summary>
public static class LocaleFormatter
{
	public const string Title = "Title";

	public const string Sprite = "Sprite";

	public const string Text = "Text";

	public const string Locked = "Locked";

	public const string LockedInfo = "LockedInfo";

	public const string UnlockDesc = "UnlockDesc";

	public const string UnlockPopulationProgressText = "UnlockPopulationProgressText";

	public const string UnlockPopulationTarget = "UnlockPopulationTarget";

	public const string UnlockPopulationCurrent = "UnlockPopulationCurrent";

	public const string Cost = "Cost";

	public const string Upkeep = "Upkeep";

	public const string IsUpkeepVisible = "IsUpkeepVisible";

	public const string Info1 = "Info1";

	public const string Info2 = "Info2";

	public const string Speed = "Speed";

	public const string Pollution = "Pollution";

	public const string NoisePollution = "NoisePollution";

	public const string Entertainment = "Entertainment";

	public const string Attractiveness = "Attractiveness";

	public static string FormatGeneric(string id, params object[] args)
	{
		return StringUtils.SafeFormat(Locale.Get(id), args);
	}

	/// <summary>
	/// Cost given in cents, shown in whole money units; a distance-based cost (networks) is per
	/// length unit.
	/// </summary>
	public static string FormatCost(int cost, bool isDistanceBased)
	{
		string text = ((float)cost / 100f).ToString(Settings.moneyFormatNoCents, LocaleManager.cultureInfo);
		if (isDistanceBased)
		{
			text = text + " / " + Locale.Get("DISTANCE_UNIT");
		}
		return text;
	}

	/// <summary>
	/// Weekly upkeep given in cents.
	/// </summary>
	public static string FormatUpkeep(int upkeep, bool isDistanceBased)
	{
		return FormatCost(upkeep, isDistanceBased) + " / " + Locale.Get("DATETIME_WEEK");
	}

	/// <summary>
	/// Cost per cubic unit of soil, given in cents.
	/// </summary>
	public static string FormatCubicCost(float cost)
	{
		return (cost / 100f).ToString(Settings.moneyFormat, LocaleManager.cultureInfo) + " / " + Locale.Get("VOLUME_UNIT");
	}

	public static string FormatPercentage(int percentage)
	{
		return percentage.ToString(LocaleManager.cultureInfo) + "%";
	}

	/// <summary>
	/// A value from 0 to 1 as a whole percentage.
	/// </summary>
	public static string FormatNormalizedValueToPercentage(float value)
	{
		return FormatPercentage(Mathf.RoundToInt(value * 100f));
	}
}
