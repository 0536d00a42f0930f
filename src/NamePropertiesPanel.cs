using ColossalFramework.Globalization;
using ColossalFramework.UI;

/// <summary>
/// The theme editor's names panel: the name lists a map theme may override with its own
/// locale (the lists street names are drawn from).
/// </summary>
public class NamePropertiesPanel : UICustomControl
{
	public static readonly Locale.Key[] kSupportedLocaleIDs = new Locale.Key[5]
	{
		new Locale.Key { m_Identifier = "NAME_MALE_FIRST" },
		new Locale.Key { m_Identifier = "NAME_MALE_LAST" },
		new Locale.Key { m_Identifier = "NAME_FEMALE_FIRST" },
		new Locale.Key { m_Identifier = "NAME_FEMALE_LAST" },
		new Locale.Key { m_Identifier = "DISTRICT_NAME" }
	};
}
