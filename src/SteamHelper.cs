using System;
using System.Collections.Generic;

/// <summary>
/// Store add-ons: their ids, the masks that group them, and ownership. Nothing is owned unless a
/// test marks it so; no store is asked.
/// </summary>
public static class SteamHelper
{
	public enum DLC
	{
		None = 0,
		NotAllowed,
		DeluxeDLC,
		AfterDarkDLC,
		SnowFallDLC,
		NaturalDisastersDLC,
		InMotionDLC,
		GreenCitiesDLC,
		ParksDLC,
		IndustryDLC,
		CampusDLC,
		UrbanDLC,
		AirportDLC,
		PlazasAndPromenadesDLC,
		FinancialDistrictsDLC,
		Football,
		Football2345,
		Football2,
		Football3,
		Football4,
		Football5,
		MusicFestival,
		OrientalBuildings,
		Christmas,
		ModderPack1,
		ModderPack2,
		ModderPack3,
		ModderPack4,
		ModderPack5,
		ModderPack6,
		ModderPack7,
		ModderPack8,
		ModderPack9,
		ModderPack10,
		ModderPack11,
		ModderPack12,
		ModderPack13,
		ModderPack14,
		ModderPack15,
		RadioStation1,
		RadioStation2,
		RadioStation3,
		RadioStation4,
		RadioStation5,
		RadioStation6,
		RadioStation7,
		RadioStation8,
		RadioStation9,
		RadioStation10,
		RadioStation11,
		RadioStation12,
		RadioStation13,
		RadioStation14,
		RadioStation15,
		RadioStation16,
		RadioStation17,
		RadioStation18
	}

	/// <summary>
	/// Bit n stands for s_expansions[n].
	/// </summary>
	[Flags]
	public enum ExpansionBitMask
	{
		None = 0,
		AfterDark = 1 << 0,
		SnowFall = 1 << 1,
		NaturalDisasters = 1 << 2,
		InMotion = 1 << 3,
		GreenCities = 1 << 4,
		Parks = 1 << 5,
		Industry = 1 << 6,
		Campus = 1 << 7,
		SunsetHarbor = 1 << 8,
		Airport = 1 << 9,
		PlazasAndPromenades = 1 << 10,
		FinancialDistricts = 1 << 11
	}

	/// <summary>
	/// Bit n stands for ModderPack(n + 1).
	/// </summary>
	[Flags]
	public enum ModderPackBitMask
	{
		None = 0,
		Pack1 = 1 << 0,
		Pack2 = 1 << 1,
		Pack3 = 1 << 2,
		Pack4 = 1 << 3,
		Pack5 = 1 << 4,
		Pack6 = 1 << 5,
		Pack7 = 1 << 6,
		Pack8 = 1 << 7,
		Pack9 = 1 << 8,
		Pack10 = 1 << 9,
		Pack11 = 1 << 10,
		Pack12 = 1 << 11,
		Pack13 = 1 << 12,
		Pack14 = 1 << 13,
		Pack15 = 1 << 14
	}

	/// <summary>
	/// Bit n stands for RadioStation(n + 1).
	/// </summary>
	[Flags]
	public enum RadioBitMask
	{
		None = 0,
		Station1 = 1 << 0,
		Station2 = 1 << 1,
		Station3 = 1 << 2,
		Station4 = 1 << 3,
		Station5 = 1 << 4,
		Station6 = 1 << 5,
		Station7 = 1 << 6,
		Station8 = 1 << 7,
		Station9 = 1 << 8,
		Station10 = 1 << 9,
		Station11 = 1 << 10,
		Station12 = 1 << 11,
		Station13 = 1 << 12,
		Station14 = 1 << 13,
		Station15 = 1 << 14,
		Station16 = 1 << 15,
		Station17 = 1 << 16,
		Station18 = 1 << 17
	}

	/// <summary>
	/// The old single mask over add-ons, kept so old assets load; each member is named after the
	/// DLC value it stands for. ConvertOldBitMaskToExpansion maps it to ExpansionBitMask.
	/// </summary>
	[Flags]
	public enum DLC_BitMask
	{
		None = 0,
		DeluxeDLC = 1 << 0,
		AfterDarkDLC = 1 << 1,
		SnowFallDLC = 1 << 2,
		Football = 1 << 3,
		NaturalDisastersDLC = 1 << 4,
		InMotionDLC = 1 << 5,
		GreenCitiesDLC = 1 << 6,
		ParksDLC = 1 << 7,
		IndustryDLC = 1 << 8,
		CampusDLC = 1 << 9
	}

	/// <summary>
	/// Continuation of DLC_BitMask for the add-ons that came after it was full.
	/// </summary>
	[Flags]
	public enum DLC_BitMask2
	{
		None = 0,
		UrbanDLC = 1 << 0,
		AirportDLC = 1 << 1,
		PlazasAndPromenadesDLC = 1 << 2,
		FinancialDistrictsDLC = 1 << 3
	}

	private static readonly DLC[] s_expansions = new DLC[]
	{
		DLC.AfterDarkDLC,
		DLC.SnowFallDLC,
		DLC.NaturalDisastersDLC,
		DLC.InMotionDLC,
		DLC.GreenCitiesDLC,
		DLC.ParksDLC,
		DLC.IndustryDLC,
		DLC.CampusDLC,
		DLC.UrbanDLC,
		DLC.AirportDLC,
		DLC.PlazasAndPromenadesDLC,
		DLC.FinancialDistrictsDLC
	};

	private static readonly DLC[] s_stadiums = new DLC[]
	{
		DLC.Football,
		DLC.Football2345,
		DLC.Football2,
		DLC.Football3,
		DLC.Football4,
		DLC.Football5
	};

	private static readonly HashSet<DLC> s_owned = new HashSet<DLC>();

	/// <summary>
	/// Achievements unlocked in this run (kept in memory; no platform is asked).
	/// </summary>
	private static readonly HashSet<string> s_achieved = new HashSet<string>();

	/// <summary>
	/// Every add-on the list names is in the catalogue; None and NotAllowed are not add-ons.
	/// </summary>
	public static bool IsDLCAvailable(DLC dlc)
	{
		return dlc != DLC.None && dlc != DLC.NotAllowed && Enum.IsDefined(typeof(DLC), dlc);
	}

	public static bool IsSomeStadiumDLCOwned()
	{
		for (int i = 0; i < s_stadiums.Length; i++)
		{
			if (IsDLCOwned(s_stadiums[i]))
			{
				return true;
			}
		}
		return false;
	}

	public static bool IsAppOwned(uint appID)
	{
		return false;
	}

	public static bool IsAchieved(string achievement)
	{
		lock (s_achieved)
		{
			return s_achieved.Contains(achievement);
		}
	}

	public static void UnlockAchievement(string achievement)
	{
		if (string.IsNullOrEmpty(achievement))
		{
			return;
		}
		lock (s_achieved)
		{
			s_achieved.Add(achievement);
		}
	}

	// None is what content that needs no add-on asks for, so it is always met.
	public static bool IsDLCOwned(DLC dlc)
	{
		lock (s_owned)
		{
			return dlc == DLC.None || s_owned.Contains(dlc);
		}
	}

	/// <summary>
	/// For tests only: nothing in the game or its start calls this.
	/// </summary>
	public static void SetDLCOwned(DLC dlc, bool owned)
	{
		lock (s_owned)
		{
			if (owned)
			{
				s_owned.Add(dlc);
			}
			else
			{
				s_owned.Remove(dlc);
			}
		}
	}

	public static ExpansionBitMask GetOwnedExpansionMask()
	{
		ExpansionBitMask mask = ExpansionBitMask.None;
		for (int i = 0; i < s_expansions.Length; i++)
		{
			if (IsDLCOwned(s_expansions[i]))
			{
				mask |= (ExpansionBitMask)(1 << i);
			}
		}
		return mask;
	}

	public static ModderPackBitMask GetOwnedModderPackMask()
	{
		ModderPackBitMask mask = ModderPackBitMask.None;
		for (int i = 0; i < 15; i++)
		{
			if (IsDLCOwned(DLC.ModderPack1 + i))
			{
				mask |= (ModderPackBitMask)(1 << i);
			}
		}
		return mask;
	}

	public static RadioBitMask GetOwnedRadioMask()
	{
		RadioBitMask mask = RadioBitMask.None;
		for (int i = 0; i < 18; i++)
		{
			if (IsDLCOwned(DLC.RadioStation1 + i))
			{
				mask |= (RadioBitMask)(1 << i);
			}
		}
		return mask;
	}

	/// <summary>
	/// Yields the add-ons in the masks: expansions first, then modder packs, then radio stations,
	/// each group in bit order.
	/// </summary>
	public static IEnumerable<DLC> DLCs(ExpansionBitMask expansionMask, ModderPackBitMask modderPackMask, RadioBitMask radioMask)
	{
		for (int i = 0; i < s_expansions.Length; i++)
		{
			if (((int)expansionMask & (1 << i)) != 0)
			{
				yield return s_expansions[i];
			}
		}
		for (int j = 0; j < 15; j++)
		{
			if (((int)modderPackMask & (1 << j)) != 0)
			{
				yield return DLC.ModderPack1 + j;
			}
		}
		for (int k = 0; k < 18; k++)
		{
			if (((int)radioMask & (1 << k)) != 0)
			{
				yield return DLC.RadioStation1 + k;
			}
		}
	}

	/// <summary>
	/// Each old bit names its DLC; the expansions among them give the new bits, the rest (content
	/// packs) have no expansion bit and are dropped.
	/// </summary>
	public static ExpansionBitMask ConvertOldBitMaskToExpansion(DLC_BitMask mask, DLC_BitMask2 mask2)
	{
		ExpansionBitMask result = ExpansionBitMask.None;
		for (int bit = 0; bit < 32; bit++)
		{
			if (((int)mask & (1 << bit)) != 0)
			{
				result |= ToExpansion(((DLC_BitMask)(1 << bit)).ToString());
			}
			if (((int)mask2 & (1 << bit)) != 0)
			{
				result |= ToExpansion(((DLC_BitMask2)(1 << bit)).ToString());
			}
		}
		return result;
	}

	private static ExpansionBitMask ToExpansion(string dlcName)
	{
		DLC dlc;
		if (Enum.TryParse(dlcName, out dlc))
		{
			int index = Array.IndexOf(s_expansions, dlc);
			if (index >= 0)
			{
				return (ExpansionBitMask)(1 << index);
			}
		}
		return ExpansionBitMask.None;
	}
}
