using ColossalFramework;
using ColossalFramework.Globalization;
using ColossalFramework.UI;
using UnityEngine;

/// <summary>
/// Info panel of an industry area; its helpers show the stores of industry buildings.
/// </summary>
public class IndustryWorldInfoPanel : WorldInfoPanel
{
	private static IndustryWorldInfoPanel m_instance;

	public static IndustryWorldInfoPanel instance
	{
		get
		{
			if (m_instance == null)
			{
				m_instance = UIView.library.Get<IndustryWorldInfoPanel>("IndustryWorldInfoPanel");
			}
			return m_instance;
		}
	}

	/// <summary>
	/// The colour the transfer properties give the resource.
	/// </summary>
	public Color GetResourceColor(TransferManager.TransferReason resource)
	{
		TransferProperties properties = Singleton<TransferManager>.instance.m_properties;
		if (properties == null || properties.m_resourceColors == null || (int)resource < 0 || (int)resource >= properties.m_resourceColors.Length)
		{
			return Color.white;
		}
		return properties.m_resourceColors[(int)resource];
	}

	/// <summary>
	/// Icon sprite of the resource, the large one when asked.
	/// </summary>
	public static string ResourceSpriteName(TransferManager.TransferReason resource, bool large)
	{
		return "ResourceIcon" + resource.ToString() + (large ? "Large" : string.Empty);
	}

	/// <summary>
	/// amount / capacity from 0 to 1; 0 when there is no capacity.
	/// </summary>
	public static float SafelyNormalize(int amount, int capacity)
	{
		if (capacity <= 0)
		{
			return 0f;
		}
		return Mathf.Clamp01((float)amount / (float)capacity);
	}

	/// <summary>
	/// Stores count resources in thousandths of a unit; shown in whole units.
	/// </summary>
	public static string FormatResource(uint amount)
	{
		return ((amount + 500u) / 1000u).ToString("N0", LocaleManager.cultureInfo);
	}

	public static string FormatResourceWithUnit(uint amount, TransferManager.TransferReason resource)
	{
		return StringUtils.SafeFormat(Locale.Get("RESOURCE_UNIT", resource.ToString()), FormatResource(amount));
	}
}
