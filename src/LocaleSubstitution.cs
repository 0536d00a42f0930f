/*
 * Builds three fixed tables of localization substitution rules once, and returns the one that
 * matches the platform the game is running on. Each rule is a SubstitutionSetting that pairs a
 * source Locale.Key with a target Locale.Key. Both keys come from the private GetKey overloads,
 * which differ only in which of identifier, sub-key and index they fill in. The static constructor
 * fills all three arrays before any member of the class is first used, so SubstitutionRules only
 * ever reads tables that are already complete. SubstitutionRules picks a table from
 * PlatformService.platformType alone and returns null for every platform type other than Rail,
 * QQGame and Origin.
 */
using ColossalFramework;
using ColossalFramework.Globalization;
using ColossalFramework.PlatformServices;
using static ColossalFramework.Globalization.LocaleManager;
using Locale = ColossalFramework.Globalization.Locale;


/// <summary>
/// A static class with no instances: its only state is the three rule arrays below. They are
/// assigned once in the static constructor and handed out by reference from SubstitutionRules, so a
/// caller that writes into a returned array changes what every later caller receives.
/// </summary>
public static class LocaleSubstitution
{
	/// <summary>
	/// Rules returned when the platform type is Rail. Every source identifier in this table ends in
	/// _TGP, and each target is the matching key without that suffix, at times with a sub-key or an
	/// index.
	/// </summary>
	private static SubstitutionSetting[] tgpSubstitution;
	/// <summary>
	/// Rules returned when the platform type is QQGame. They are built exactly like the Rail table,
	/// but the source identifiers end in _QQ instead of _TGP.
	/// </summary>
	private static SubstitutionSetting[] qqSubstitution;
	/// <summary>
	/// Rules returned when the platform type is Origin. This table is shorter than the other two
	/// and mixes several kinds of source: _ORIGIN identifiers, a different index of the same
	/// identifier, and one _TGP identifier.
	/// </summary>
	private static SubstitutionSetting[] originSubstitution;

	/// <summary>
	/// Builds a key that names only an identifier. m_Key and m_Index are not assigned, so they keep
	/// whatever default the Key type gives them. Most plain rules, such as the one for
	/// WORKSHOP_TITLE, use this form on both sides.
	/// </summary>
	private static Locale.Key GetKey(string id)
	{
		return new Locale.Key()
		{
			m_Identifier = id
		};
	}

	/// <summary>
	/// Builds a key with an identifier and a named sub-key, leaving the index at its default. The
	/// per-DLC rules use this form: for example, GetKey("CONTENT_BUY", "DeluxeDLC") gives
	/// identifier CONTENT_BUY with m_Key DeluxeDLC. The "Message" and disclaimer targets use it as
	/// well.
	/// </summary>
	private static Locale.Key GetKey(string id, string key)
	{
		return new Locale.Key()
		{
			m_Identifier = id,
			m_Key = key
		};
	}

	/// <summary>
	/// Builds a key with an identifier and a numeric index, leaving m_Key unset. Overloads are
	/// chosen at compile time from the argument type. GetKey("LOADING_TIP_TITLE", 7) lands here and
	/// sets m_Index to 7, while GetKey("LOADING_TIP_TITLE", "7") would go to the sub-key overload
	/// instead and set m_Key.
	/// </summary>
	private static Locale.Key GetKey(string id, int index)
	{
		return new Locale.Key()
		{
			m_Identifier = id,
			m_Index = index
		};
	}
	
	private static Locale.Key GetKey(string id, string key, int index)
	{
		return new Locale.Key()
		{
			m_Identifier = id,
			m_Key = key,
			m_Index = index
		};
	}

	/// <summary>
	/// Returns one of the three prebuilt arrays, chosen by the current platform type. The arrays
	/// are not copied, so repeated calls on the same platform return the same array instance. A
	/// caller that holds on to the result keeps that table even if the platform type reported later
	/// changes.
	/// </summary>
	public static SubstitutionSetting[] SubstitutionRules(string codeString)
	{
		// platformType is read fresh on every call, and the branches are tested in order: Rail,
		// then QQGame, then Origin. Only the first match returns, and any value that matches none
		// of them falls through to the final else.
		if (PlatformService.platformType == PlatformType.Rail)
		{
			// Rail maps to the _TGP table. For example, a caller on Rail receives rules whose
			// first entry pairs LOADING_TIP_TITLE_TGP with index 7 of LOADING_TIP_TITLE.
			return tgpSubstitution;
		}
		else if (PlatformService.platformType == PlatformType.QQGame)
		{
			// QQGame maps to the _QQ table, which has the same targets in the same order as the
			// Rail table.
			return qqSubstitution;
		}
		else if (PlatformService.platformType == PlatformType.Origin)
		{
			// Origin maps to its own shorter table. That table has no _ORIGIN counterparts for the
			// workshop, cloud and news-feed entries found in the other two tables.
			return originSubstitution;
		}
		else
		{
			// Any other platform type gets null rather than an empty array. Callers must test for
			// null before looping over the result or reading its Length, or they will hit a
			// NullReferenceException.
			return null;
		}
	}

	/// <summary>
	/// Runs once, before the first access to any static member, so all keys for every platform are
	/// built up front, even though a call only ever returns one table. If anything in here throws,
	/// the runtime reports a TypeInitializationException, and later uses of the class fail as well.
	/// </summary>
	static LocaleSubstitution ()
	{
		// Rail table. The first two rules point at index 7 of the loading-tip identifiers. The
		// next group maps each _TGP identifier to its plain form, sometimes with the sub-key
		// "Message" or "agreedModsDisclaimer" on the target only. The CONTENT_BUY_TGP rules keep
		// the same sub-key on both sides. Nothing is shared between the three tables, so a new DLC
		// sub-key must be added separately to each table that should cover it.
		tgpSubstitution = new[]
		{
			new SubstitutionSetting()
			{
				// Traced through the overloads: the source has identifier LOADING_TIP_TITLE_TGP,
				// with sub-key and index left at their defaults. The target has identifier
				// LOADING_TIP_TITLE with m_Index 7 and m_Key left unset. The next rule does the
				// same for LOADING_TIP_TEXT.
				source = GetKey("LOADING_TIP_TITLE_TGP"),
				target = GetKey("LOADING_TIP_TITLE",7)
			},

			new SubstitutionSetting()
			{
				source = GetKey("LOADING_TIP_TEXT_TGP"),
				target = GetKey("LOADING_TIP_TEXT",7)
			},

			new SubstitutionSetting()
			{
				source = GetKey("WORKSHOP_WORKSHOP_TGP"),
				target = GetKey("WORKSHOP_WORKSHOP")
			},

			new SubstitutionSetting()
			{
				source = GetKey("CONTENTMANAGER_ACHIEVEMENTS_TGP"),
				target = GetKey("CONTENTMANAGER_ACHIEVEMENTS")
			},

			new SubstitutionSetting()
			{
				source = GetKey("WORKSHOP_PUBLISHMOD_TGP"),
				target = GetKey("WORKSHOP_PUBLISHMOD")
			},

			new SubstitutionSetting()
			{
				source = GetKey("WORKSHOP_PUBLISHSAVE_TGP"),
				target = GetKey("WORKSHOP_PUBLISHSAVE")
			},

			new SubstitutionSetting()
			{
				source = GetKey("WORKSHOP_PUBLISHMAP_TGP"),
				target = GetKey("WORKSHOP_PUBLISHMAP")
			},

			new SubstitutionSetting()
			{
				source = GetKey("WORKSHOP_PUBLISHASSET_TGP"),
				target = GetKey("WORKSHOP_PUBLISHASSET")
			},

			new SubstitutionSetting()
			{
				source = GetKey("CONTENTMANAGER_STEAMWORKSHOP_TGP"),
				target = GetKey("CONTENTMANAGER_STEAMWORKSHOP")
			},

			new SubstitutionSetting()
			{
				source = GetKey("SAVEMAP_USECLOUD_TGP"),
				target = GetKey("SAVEMAP_USECLOUD")
			},

			new SubstitutionSetting()
			{
				source = GetKey("SAVEGAME_CLOUDUNSUPPORTED_TGP"),
				target = GetKey("SAVEGAME_CLOUDUNSUPPORTED")
			},

			new SubstitutionSetting()
			{
				source = GetKey("CONTENT_CONFIRM_WORKSHOPDELETE_TGP"),
				target = GetKey("CONTENT_CONFIRM_WORKSHOPDELETE", "Message")
			},

			new SubstitutionSetting()
			{
				source = GetKey("CONTENT_MAPPUBLISHED_UPDATE_TGP"),
				target = GetKey("CONTENT_MAPPUBLISHED_UPDATE")
			},

			new SubstitutionSetting()
			{
				source = GetKey("CONTENT_MAPPUBLISHED_TGP"),
				target = GetKey("CONTENT_MAPPUBLISHED")
			},

			new SubstitutionSetting()
			{
				source = GetKey("CONTENT_VIEW_TGP"),
				target = GetKey("CONTENT_VIEW")
			},

			new SubstitutionSetting()
			{
				source = GetKey("WORKSHOP_TITLE_TGP"),
				target = GetKey("WORKSHOP_TITLE")
			},

			new SubstitutionSetting()
			{
				source = GetKey("WORKSHOP_DESC_TGP"),
				target = GetKey("WORKSHOP_DESC")
			},

			new SubstitutionSetting()
			{
				source = GetKey("CONTENTMANAGER_USINGCLOUD_TGP"),
				target = GetKey("CONTENTMANAGER_USINGCLOUD")
			},

			new SubstitutionSetting()
			{
				source = GetKey("CONTENT_AD_BUY_TGP"),
				target = GetKey("CONTENT_AD_BUY")
			},

			new SubstitutionSetting()
			{
				source = GetKey("LOADPANEL_ACHSTATUS_WORKSHOP_TGP"),
				target = GetKey("LOADPANEL_ACHSTATUS_WORKSHOP")
			},

			new SubstitutionSetting()
			{
				source = GetKey("CONFIRM_UNSUBSCRIBEALL_TGP"),
				target = GetKey("CONFIRM_UNSUBSCRIBEALL", "Message")
			},

			new SubstitutionSetting()
			{
				source = GetKey("CONTENTMANAGER_SUBS_TGP"),
				target = GetKey("CONTENTMANAGER_SUBS")
			},

			new SubstitutionSetting()
			{
				source = GetKey("WORKSHOP_PUBLISHSTYLE_TGP"),
				target = GetKey("WORKSHOP_PUBLISHSTYLE")
			},

			new SubstitutionSetting()
			{
				source = GetKey("DISCLAIMER_MESSAGE_TGP"),
				target = GetKey("DISCLAIMER_MESSAGE", "agreedModsDisclaimer")
			},

			new SubstitutionSetting()
			{
				source = GetKey("CONTENT_SF_BUY_TGP"),
				target = GetKey("CONTENT_SF_BUY")
			},

			new SubstitutionSetting()
			{
				source = GetKey("NEWMAP_UNPUBLISHED_THEME_TGP"),
				target = GetKey("NEWMAP_UNPUBLISHED_THEME", "Message")
			},

			new SubstitutionSetting()
			{
				source = GetKey("CONTENT_ND_BUY_TGP"),
				target = GetKey("CONTENT_ND_BUY")
			},

			new SubstitutionSetting()
			{
				source = GetKey("NEWSFEED_ERROR_TGP"),
				target = GetKey("NEWSFEED_ERROR")
			},

			new SubstitutionSetting()
			{
				source = GetKey("CONTENT_BUY_TGP", "DeluxeDLC"),
				target = GetKey("CONTENT_BUY", "DeluxeDLC")
			},

			new SubstitutionSetting()
			{
				source = GetKey("CONTENT_BUY_TGP", "AfterDarkDLC"),
				target = GetKey("CONTENT_BUY", "AfterDarkDLC")
			},
			
			new SubstitutionSetting()
			{
				source = GetKey("CONTENT_BUY_TGP", "SnowFallDLC"),
				target = GetKey("CONTENT_BUY", "SnowFallDLC")
			},

			new SubstitutionSetting()
			{
				source = GetKey("CONTENT_BUY_TGP", "NaturalDisastersDLC"),
				target = GetKey("CONTENT_BUY", "NaturalDisastersDLC")
			},

			new SubstitutionSetting()
			{
				source = GetKey("CONTENT_BUY_TGP", "InMotionDLC"),
				target = GetKey("CONTENT_BUY", "InMotionDLC")
			},

			new SubstitutionSetting()
			{
				source = GetKey("CONTENT_BUY_TGP", "GreenCitiesDLC"),
				target = GetKey("CONTENT_BUY", "GreenCitiesDLC")
			},

			new SubstitutionSetting()
			{
				source = GetKey("CONTENT_BUY_TGP", "Football"),
				target = GetKey("CONTENT_BUY", "Football")
			},

			new SubstitutionSetting()
			{
				source = GetKey("CONTENT_BUY_TGP", "Football2345"),
				target = GetKey("CONTENT_BUY", "Football2345")
			},

			new SubstitutionSetting()
			{
				source = GetKey("CONTENT_BUY_TGP", "RadioStation1"),
				target = GetKey("CONTENT_BUY", "RadioStation1")
			},

			new SubstitutionSetting()
			{
				source = GetKey("CONTENT_BUY_TGP", "OrientalBuildings"),
				target = GetKey("CONTENT_BUY", "OrientalBuildings")
			},

			new SubstitutionSetting()
			{
				source = GetKey("CONTENT_BUY_TGP", "RadioStation2"),
				target = GetKey("CONTENT_BUY", "RadioStation2")
			},

			new SubstitutionSetting()
			{
				source = GetKey("CONTENT_BUY_TGP", "MusicFestival"),
				target = GetKey("CONTENT_BUY", "MusicFestival")
			},

			new SubstitutionSetting()
			{
				source = GetKey("CONTENT_BUY_TGP", "ModderPack1"),
				target = GetKey("CONTENT_BUY", "ModderPack1")
			},

			new SubstitutionSetting()
			{
				source = GetKey("CONTENT_BUY_TGP", "ModderPack2"),
				target = GetKey("CONTENT_BUY", "ModderPack2")
			},

			new SubstitutionSetting()
			{
				source = GetKey("CONTENT_BUY_TGP", "ModderPack3"),
				target = GetKey("CONTENT_BUY", "ModderPack3")
			},

			new SubstitutionSetting()
			{
				source = GetKey("CONTENT_BUY_TGP", "Christmas"),
				target = GetKey("CONTENT_BUY", "Christmas")
			},

			new SubstitutionSetting()
			{
				source = GetKey("CONTENT_BUY_TGP", "RadioStation3"),
				target = GetKey("CONTENT_BUY", "RadioStation3")
			},

			new SubstitutionSetting()
			{
				source = GetKey("CONTENT_BUY_TGP", "ParksDLC"),
				target = GetKey("CONTENT_BUY", "ParksDLC")
			},

			new SubstitutionSetting()
			{
				source = GetKey("CONTENT_BUY_TGP", "RadioStation4"),
				target = GetKey("CONTENT_BUY", "RadioStation4")
			},

			new SubstitutionSetting()
			{
				source = GetKey("CONTENT_BUY_TGP", "IndustryDLC"),
				target = GetKey("CONTENT_BUY", "IndustryDLC")
			},

			new SubstitutionSetting()
			{
				source = GetKey("CONTENT_BUY_TGP", "RadioStation5"),
				target = GetKey("CONTENT_BUY", "RadioStation5")
			},

			new SubstitutionSetting()
			{
				source = GetKey("CONTENT_BUY_TGP", "ModderPack4"),
				target = GetKey("CONTENT_BUY", "ModderPack4")
			},

			new SubstitutionSetting()

			{
				source = GetKey("CONTENT_BUY_TGP", "CampusDLC"),
				target = GetKey("CONTENT_BUY", "CampusDLC")
			},

			new SubstitutionSetting()
			{
				source = GetKey("CONTENT_BUY_TGP", "UrbanDLC"),
				target = GetKey("CONTENT_BUY", "UrbanDLC")
			},

			new SubstitutionSetting()

			{
				source = GetKey("CONTENT_BUY_TGP", "RadioStation6"),
				target = GetKey("CONTENT_BUY", "RadioStation6")
			},

			new SubstitutionSetting()
			{
				source = GetKey("CONTENT_BUY_TGP", "RadioStation7"),
				target = GetKey("CONTENT_BUY", "RadioStation7")
			},

			new SubstitutionSetting()
			{
				source = GetKey("CONTENT_BUY_TGP", "ModderPack5"),
				target = GetKey("CONTENT_BUY", "ModderPack5")
			},

			new SubstitutionSetting()
			{
				source = GetKey("CONTENT_BUY_TGP", "ModderPack6"),
				target = GetKey("CONTENT_BUY", "ModderPack6")
			},

			new SubstitutionSetting()
			{
				source = GetKey("CONTENT_BUY_TGP", "RadioStation8"),
				target = GetKey("CONTENT_BUY", "RadioStation8")
			},

			new SubstitutionSetting()
			{
				source = GetKey("CONTENT_BUY_TGP", "RadioStation9"),
				target = GetKey("CONTENT_BUY", "RadioStation9")
			},
		};

		// QQGame table. It matches the Rail table entry for entry, with the same target keys in
		// the same order and the same sub-keys on CONTENT_BUY. The only difference is the _QQ
		// suffix on each source identifier. Any change to one of these two tables has to be made
		// by hand in the other to keep them aligned.
		qqSubstitution = new[]
		{
			new SubstitutionSetting()
			{
				// The source is identifier LOADING_TIP_TITLE_QQ alone, and the target is index 7
				// of LOADING_TIP_TITLE, built through the (string, int) overload.
				source = GetKey("LOADING_TIP_TITLE_QQ"),
				target = GetKey("LOADING_TIP_TITLE",7)
			},

			new SubstitutionSetting()
			{
				source = GetKey("LOADING_TIP_TEXT_QQ"),
				target = GetKey("LOADING_TIP_TEXT",7)
			},

			new SubstitutionSetting()
			{
				source = GetKey("WORKSHOP_WORKSHOP_QQ"),
				target = GetKey("WORKSHOP_WORKSHOP")
			},

			new SubstitutionSetting()
			{
				source = GetKey("CONTENTMANAGER_ACHIEVEMENTS_QQ"),
				target = GetKey("CONTENTMANAGER_ACHIEVEMENTS")
			},

			new SubstitutionSetting()
			{
				source = GetKey("WORKSHOP_PUBLISHMOD_QQ"),
				target = GetKey("WORKSHOP_PUBLISHMOD")
			},

			new SubstitutionSetting()
			{
				source = GetKey("WORKSHOP_PUBLISHSAVE_QQ"),
				target = GetKey("WORKSHOP_PUBLISHSAVE")
			},

			new SubstitutionSetting()
			{
				source = GetKey("WORKSHOP_PUBLISHMAP_QQ"),
				target = GetKey("WORKSHOP_PUBLISHMAP")
			},

			new SubstitutionSetting()
			{
				source = GetKey("WORKSHOP_PUBLISHASSET_QQ"),
				target = GetKey("WORKSHOP_PUBLISHASSET")
			},

			new SubstitutionSetting()
			{
				source = GetKey("CONTENTMANAGER_STEAMWORKSHOP_QQ"),
				target = GetKey("CONTENTMANAGER_STEAMWORKSHOP")
			},

			new SubstitutionSetting()
			{
				source = GetKey("SAVEMAP_USECLOUD_QQ"),
				target = GetKey("SAVEMAP_USECLOUD")
			},

			new SubstitutionSetting()
			{
				source = GetKey("SAVEGAME_CLOUDUNSUPPORTED_QQ"),
				target = GetKey("SAVEGAME_CLOUDUNSUPPORTED")
			},

			new SubstitutionSetting()
			{
				source = GetKey("CONTENT_CONFIRM_WORKSHOPDELETE_QQ"),
				target = GetKey("CONTENT_CONFIRM_WORKSHOPDELETE", "Message")
			},

			new SubstitutionSetting()
			{
				source = GetKey("CONTENT_MAPPUBLISHED_UPDATE_QQ"),
				target = GetKey("CONTENT_MAPPUBLISHED_UPDATE")
			},

			new SubstitutionSetting()
			{
				source = GetKey("CONTENT_MAPPUBLISHED_QQ"),
				target = GetKey("CONTENT_MAPPUBLISHED")
			},

			new SubstitutionSetting()
			{
				source = GetKey("CONTENT_VIEW_QQ"),
				target = GetKey("CONTENT_VIEW")
			},

			new SubstitutionSetting()
			{
				source = GetKey("WORKSHOP_TITLE_QQ"),
				target = GetKey("WORKSHOP_TITLE")
			},

			new SubstitutionSetting()
			{
				source = GetKey("WORKSHOP_DESC_QQ"),
				target = GetKey("WORKSHOP_DESC")
			},

			new SubstitutionSetting()
			{
				source = GetKey("CONTENTMANAGER_USINGCLOUD_QQ"),
				target = GetKey("CONTENTMANAGER_USINGCLOUD")
			},

			new SubstitutionSetting()
			{
				source = GetKey("CONTENT_AD_BUY_QQ"),
				target = GetKey("CONTENT_AD_BUY")
			},

			new SubstitutionSetting()
			{
				source = GetKey("LOADPANEL_ACHSTATUS_WORKSHOP_QQ"),
				target = GetKey("LOADPANEL_ACHSTATUS_WORKSHOP")
			},

			new SubstitutionSetting()
			{
				source = GetKey("CONFIRM_UNSUBSCRIBEALL_QQ"),
				target = GetKey("CONFIRM_UNSUBSCRIBEALL", "Message")
			},

			new SubstitutionSetting()
			{
				source = GetKey("CONTENTMANAGER_SUBS_QQ"),
				target = GetKey("CONTENTMANAGER_SUBS")
			},

			new SubstitutionSetting()
			{
				source = GetKey("WORKSHOP_PUBLISHSTYLE_QQ"),
				target = GetKey("WORKSHOP_PUBLISHSTYLE")
			},

			new SubstitutionSetting()
			{
				source = GetKey("DISCLAIMER_MESSAGE_QQ"),
				target = GetKey("DISCLAIMER_MESSAGE", "agreedModsDisclaimer")
			},

			new SubstitutionSetting()
			{
				source = GetKey("CONTENT_SF_BUY_QQ"),
				target = GetKey("CONTENT_SF_BUY")
			},

			new SubstitutionSetting()
			{
				source = GetKey("NEWMAP_UNPUBLISHED_THEME_QQ"),
				target = GetKey("NEWMAP_UNPUBLISHED_THEME", "Message")
			},

			new SubstitutionSetting()
			{
				source = GetKey("CONTENT_ND_BUY_QQ"),
				target = GetKey("CONTENT_ND_BUY")
			},

			new SubstitutionSetting()
			{
				source = GetKey("NEWSFEED_ERROR_QQ"),
				target = GetKey("NEWSFEED_ERROR")
			},

			new SubstitutionSetting()
			{
				source = GetKey("CONTENT_BUY_QQ", "DeluxeDLC"),
				target = GetKey("CONTENT_BUY", "DeluxeDLC")
			},

			new SubstitutionSetting()
			{
				source = GetKey("CONTENT_BUY_QQ", "AfterDarkDLC"),
				target = GetKey("CONTENT_BUY", "AfterDarkDLC")
			},

			new SubstitutionSetting()
			{
				source = GetKey("CONTENT_BUY_QQ", "SnowFallDLC"),
				target = GetKey("CONTENT_BUY", "SnowFallDLC")
			},

			new SubstitutionSetting()
			{
				source = GetKey("CONTENT_BUY_QQ", "NaturalDisastersDLC"),
				target = GetKey("CONTENT_BUY", "NaturalDisastersDLC")
			},

			new SubstitutionSetting()
			{
				source = GetKey("CONTENT_BUY_QQ", "InMotionDLC"),
				target = GetKey("CONTENT_BUY", "InMotionDLC")
			},

			new SubstitutionSetting()
			{
				source = GetKey("CONTENT_BUY_QQ", "GreenCitiesDLC"),
				target = GetKey("CONTENT_BUY", "GreenCitiesDLC")
			},

			new SubstitutionSetting()
			{
				source = GetKey("CONTENT_BUY_QQ", "Football"),
				target = GetKey("CONTENT_BUY", "Football")
			},

			new SubstitutionSetting()
			{
				source = GetKey("CONTENT_BUY_QQ", "Football2345"),
				target = GetKey("CONTENT_BUY", "Football2345")
			},

			new SubstitutionSetting()
			{
				source = GetKey("CONTENT_BUY_QQ", "RadioStation1"),
				target = GetKey("CONTENT_BUY", "RadioStation1")
			},

			new SubstitutionSetting()
			{
				source = GetKey("CONTENT_BUY_QQ", "OrientalBuildings"),
				target = GetKey("CONTENT_BUY", "OrientalBuildings")
			},

			new SubstitutionSetting()
			{
				source = GetKey("CONTENT_BUY_QQ", "RadioStation2"),
				target = GetKey("CONTENT_BUY", "RadioStation2")
			},

			new SubstitutionSetting()
			{
				source = GetKey("CONTENT_BUY_QQ", "MusicFestival"),
				target = GetKey("CONTENT_BUY", "MusicFestival")
			},

			new SubstitutionSetting()
			{
				source = GetKey("CONTENT_BUY_QQ", "ModderPack1"),
				target = GetKey("CONTENT_BUY", "ModderPack1")
			},

			new SubstitutionSetting()
			{
				source = GetKey("CONTENT_BUY_QQ", "ModderPack2"),
				target = GetKey("CONTENT_BUY", "ModderPack2")
			},

			new SubstitutionSetting()
			{
				source = GetKey("CONTENT_BUY_QQ", "ModderPack3"),
				target = GetKey("CONTENT_BUY", "ModderPack3")
			},

			new SubstitutionSetting()
			{
				source = GetKey("CONTENT_BUY_QQ", "Christmas"),
				target = GetKey("CONTENT_BUY", "Christmas")
			},

			new SubstitutionSetting()
			{
				source = GetKey("CONTENT_BUY_QQ", "RadioStation3"),
				target = GetKey("CONTENT_BUY", "RadioStation3")
			},

			new SubstitutionSetting()
			{
				source = GetKey("CONTENT_BUY_QQ", "ParksDLC"),
				target = GetKey("CONTENT_BUY", "ParksDLC")
			},

			new SubstitutionSetting()
			{
				source = GetKey("CONTENT_BUY_QQ", "RadioStation4"),
				target = GetKey("CONTENT_BUY", "RadioStation4")
			},

			new SubstitutionSetting()
			{
				source = GetKey("CONTENT_BUY_QQ", "IndustryDLC"),
				target = GetKey("CONTENT_BUY", "IndustryDLC")
			},

			new SubstitutionSetting()
			{
				source = GetKey("CONTENT_BUY_QQ", "RadioStation5"),
				target = GetKey("CONTENT_BUY", "RadioStation5")
			},

			new SubstitutionSetting()
			{
				source = GetKey("CONTENT_BUY_QQ", "ModderPack4"),
				target = GetKey("CONTENT_BUY", "ModderPack4")
			},

			new SubstitutionSetting()
			{
				source = GetKey("CONTENT_BUY_QQ", "CampusDLC"),
				target = GetKey("CONTENT_BUY", "CampusDLC")
			},

			new SubstitutionSetting()
			{
				source = GetKey("CONTENT_BUY_QQ", "UrbanDLC"),
				target = GetKey("CONTENT_BUY", "UrbanDLC")
			},

			new SubstitutionSetting()
			{
				source = GetKey("CONTENT_BUY_QQ", "RadioStation6"),
				target = GetKey("CONTENT_BUY", "RadioStation6")
			},

			new SubstitutionSetting()
			{
				source = GetKey("CONTENT_BUY_QQ", "RadioStation7"),
				target = GetKey("CONTENT_BUY", "RadioStation7")
			},

			new SubstitutionSetting()
			{
				source = GetKey("CONTENT_BUY_QQ", "ModderPack5"),
				target = GetKey("CONTENT_BUY", "ModderPack5")
			},

			new SubstitutionSetting()
			{
				source = GetKey("CONTENT_BUY_QQ", "ModderPack6"),
				target = GetKey("CONTENT_BUY", "ModderPack6")
			},

			new SubstitutionSetting()
			{
				source = GetKey("CONTENT_BUY_QQ", "RadioStation8"),
				target = GetKey("CONTENT_BUY", "RadioStation8")
			},

			new SubstitutionSetting()
			{
				source = GetKey("CONTENT_BUY_QQ", "RadioStation9"),
				target = GetKey("CONTENT_BUY", "RadioStation9")
			},
		};

		// Origin table. Unlike the other two, it covers only the loading tips, achievements, the
		// mods disclaimer and the CONTENT_BUY sub-keys. Its UrbanDLC rule comes after
		// RadioStation7 rather than after CampusDLC. It holds two disclaimer rules. One takes
		// DISCLAIMER_MESSAGE_TGP as its source and uses the literal sub-key "agreedModsDisclaimer"
		// on the target. The other uses DISCLAIMER_MESSAGE_ORIGIN, and its sub-key on both sides
		// is whatever Settings.agreedModsDisclaimer holds when the static constructor runs.
		originSubstitution = new[]

		{
			new SubstitutionSetting()
			{
				// Source and target share the identifier LOADING_TIP_TITLE and differ only in
				// index, 6 against 7, both set through the (string, int) overload with m_Key
				// unset. The next rule does the same for LOADING_TIP_TEXT, so on Origin no
				// separate platform identifier is used for the loading tips.
				source = GetKey("LOADING_TIP_TITLE", 6),
				target = GetKey("LOADING_TIP_TITLE", 7)
				
			},

			new SubstitutionSetting()
			{
				source = GetKey("LOADING_TIP_TEXT", 6),
				target = GetKey("LOADING_TIP_TEXT", 7)
			},

			new SubstitutionSetting()
			{
				source = GetKey("CONTENTMANAGER_ACHIEVEMENTS_ORIGIN"),
				target = GetKey("CONTENTMANAGER_ACHIEVEMENTS")
			},

			new SubstitutionSetting()
			{
				source = GetKey("DISCLAIMER_MESSAGE_TGP"),
				target = GetKey("DISCLAIMER_MESSAGE", "agreedModsDisclaimer")
			},

			new SubstitutionSetting()
			{
				source = GetKey("CONTENT_BUY_ORIGIN", "DeluxeDLC"),
				target = GetKey("CONTENT_BUY", "DeluxeDLC")
			},

			new SubstitutionSetting()
			{
				source = GetKey("CONTENT_BUY_ORIGIN", "AfterDarkDLC"),
				target = GetKey("CONTENT_BUY", "AfterDarkDLC")
			},

			new SubstitutionSetting()
			{
				source = GetKey("CONTENT_BUY_ORIGIN", "SnowFallDLC"),
				target = GetKey("CONTENT_BUY", "SnowFallDLC")
			},

			new SubstitutionSetting()
			{
				source = GetKey("CONTENT_BUY_ORIGIN", "NaturalDisastersDLC"),
				target = GetKey("CONTENT_BUY", "NaturalDisastersDLC")
			},

			new SubstitutionSetting()
			{
				source = GetKey("CONTENT_BUY_ORIGIN", "InMotionDLC"),
				target = GetKey("CONTENT_BUY", "InMotionDLC")
			},

			new SubstitutionSetting()
			{
				source = GetKey("CONTENT_BUY_ORIGIN", "GreenCitiesDLC"),
				target = GetKey("CONTENT_BUY", "GreenCitiesDLC")
			},

			new SubstitutionSetting()
			{
				source = GetKey("CONTENT_BUY_ORIGIN", "Football"),
				target = GetKey("CONTENT_BUY", "Football")
			},

			new SubstitutionSetting()
			{
				source = GetKey("CONTENT_BUY_ORIGIN", "Football2345"),
				target = GetKey("CONTENT_BUY", "Football2345")
			},

			new SubstitutionSetting()
			{
				source = GetKey("CONTENT_BUY_ORIGIN", "RadioStation1"),
				target = GetKey("CONTENT_BUY", "RadioStation1")
			},

			new SubstitutionSetting()
			{
				source = GetKey("CONTENT_BUY_ORIGIN", "OrientalBuildings"),
				target = GetKey("CONTENT_BUY", "OrientalBuildings")
			},

			new SubstitutionSetting()
			{
				source = GetKey("CONTENT_BUY_ORIGIN", "RadioStation2"),
				target = GetKey("CONTENT_BUY", "RadioStation2")
			},

			new SubstitutionSetting()
			{
				source = GetKey("CONTENT_BUY_ORIGIN", "MusicFestival"),
				target = GetKey("CONTENT_BUY", "MusicFestival")
			},

			new SubstitutionSetting()
			{
				source = GetKey("CONTENT_BUY_ORIGIN", "ModderPack1"),
				target = GetKey("CONTENT_BUY", "ModderPack1")
			},

			new SubstitutionSetting()
			{
				source = GetKey("CONTENT_BUY_ORIGIN", "ModderPack2"),
				target = GetKey("CONTENT_BUY", "ModderPack2")
			},

			new SubstitutionSetting()
			{
				source = GetKey("CONTENT_BUY_ORIGIN", "ModderPack3"),
				target = GetKey("CONTENT_BUY", "ModderPack3")
			},

			new SubstitutionSetting()
			{
				source = GetKey("CONTENT_BUY_ORIGIN", "Christmas"),
				target = GetKey("CONTENT_BUY", "Christmas")
			},

			new SubstitutionSetting()
			{
				source = GetKey("CONTENT_BUY_ORIGIN", "RadioStation3"),
				target = GetKey("CONTENT_BUY", "RadioStation3")
			},

			new SubstitutionSetting()
			{
				source = GetKey("CONTENT_BUY_ORIGIN", "ParksDLC"),
				target = GetKey("CONTENT_BUY", "ParksDLC")
			},

			new SubstitutionSetting()
			{
				source = GetKey("CONTENT_BUY_ORIGIN", "RadioStation4"),
				target = GetKey("CONTENT_BUY", "RadioStation4")
			},

			new SubstitutionSetting()
			{
				source = GetKey("DISCLAIMER_MESSAGE_ORIGIN", Settings.agreedModsDisclaimer),
				target = GetKey("DISCLAIMER_MESSAGE", Settings.agreedModsDisclaimer)
			},

			new SubstitutionSetting()
			{
				source = GetKey("CONTENT_BUY_ORIGIN", "IndustryDLC"),
				target = GetKey("CONTENT_BUY", "IndustryDLC")
			},

			new SubstitutionSetting()
			{
				source = GetKey("CONTENT_BUY_ORIGIN", "RadioStation5"),
				target = GetKey("CONTENT_BUY", "RadioStation5")
			},

			new SubstitutionSetting()
			{
				source = GetKey("CONTENT_BUY_ORIGIN", "ModderPack4"),
				target = GetKey("CONTENT_BUY", "ModderPack4")
			},

			new SubstitutionSetting()
			{
				source = GetKey("CONTENT_BUY_ORIGIN", "CampusDLC"),
				target = GetKey("CONTENT_BUY", "CampusDLC")
			},

			new SubstitutionSetting()
			{
				source = GetKey("CONTENT_BUY_ORIGIN", "RadioStation6"),
				target = GetKey("CONTENT_BUY", "RadioStation6")
			},

			new SubstitutionSetting()
			{
				source = GetKey("CONTENT_BUY_ORIGIN", "RadioStation7"),
				target = GetKey("CONTENT_BUY", "RadioStation7")
			},

			new SubstitutionSetting()
			{
				source = GetKey("CONTENT_BUY_ORIGIN", "UrbanDLC"),
				target = GetKey("CONTENT_BUY", "UrbanDLC")
			},

			new SubstitutionSetting()
			{
				source = GetKey("CONTENT_BUY_ORIGIN", "ModderPack5"),
				target = GetKey("CONTENT_BUY", "ModderPack5")
			},

			new SubstitutionSetting()
			{
				source = GetKey("CONTENT_BUY_ORIGIN", "ModderPack6"),
				target = GetKey("CONTENT_BUY", "ModderPack6")
			},

			new SubstitutionSetting()
			{
				source = GetKey("CONTENT_BUY_ORIGIN", "RadioStation8"),
				target = GetKey("CONTENT_BUY", "RadioStation8")
			},

			new SubstitutionSetting()
			{
				source = GetKey("CONTENT_BUY_ORIGIN", "RadioStation9"),
				target = GetKey("CONTENT_BUY", "RadioStation9")
			},
		};
	}
}
