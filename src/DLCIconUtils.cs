/*
 * Maps DLC enum values to sprite names through two tables, one for ownership icons and one for
 * purchase buttons. It also builds lists or counts over the DLCs that SteamHelper.DLCs yields for
 * the given expansion and modder-pack masks, with the radio mask set to None. GetIcons and
 * GetBuyIcons pass each yielded DLC through the matching table in enumeration order, while
 * CountIcons counts the same sequence without mapping. An empty string from either table means no
 * sprite name is mapped, and the list builders add such entries as they are.
 */
using System;
using System.Collections.Generic;

public static class DLCIconUtils
{
    /// <summary>
    /// Returns the icon sprite name for one DLC. None, NotAllowed, ModderPack15 and every value
    /// without a case return an empty string.
    /// </summary>
    public static string DLCToIcon(SteamHelper.DLC dlc)
    {
        // Each case assigns once and breaks, so the single return at the end covers every path.
        string result;
        switch (dlc)
        {
            // These two values share one empty result through stacked case labels.
            case SteamHelper.DLC.None:
            case SteamHelper.DLC.NotAllowed:
                result = string.Empty;
                break;
            case SteamHelper.DLC.DeluxeDLC:
                result = "DeluxeIcon";
                break;
            case SteamHelper.DLC.AfterDarkDLC:
                result = "ADIcon";
                break;
            case SteamHelper.DLC.SnowFallDLC:
                result = "WWIcon";
                break;
            case SteamHelper.DLC.NaturalDisastersDLC:
                result = "NaturalDisastersIcon";
                break;
            case SteamHelper.DLC.InMotionDLC:
                result = "MassTransitIcon";
                break;
            case SteamHelper.DLC.GreenCitiesDLC:
                result = "GreenCitiesIcon";
                break;
            case SteamHelper.DLC.ParksDLC:
                result = "ParkLifeIcon";
                break;
            case SteamHelper.DLC.IndustryDLC:
                result = "IndustriesIcon";
                break;
            case SteamHelper.DLC.CampusDLC:
                result = "CampusIcon";
                break;
            case SteamHelper.DLC.UrbanDLC:
                // The sprite name does not contain the enum member's name, so this table is the
                // only link between the two.
                result = "DonutIcon";
                break;
            case SteamHelper.DLC.AirportDLC:
                result = "AirportIcon";
                break;
            case SteamHelper.DLC.PlazasAndPromenadesDLC:
                result = "PlazasPromenadesIcon";
                break;
            case SteamHelper.DLC.FinancialDistrictsDLC:
                result = "FinancialDistrictsIcon";
                break;
            // Football and Football2345 map to separate sprites.
            case SteamHelper.DLC.Football:
                result = "MDIcon";
                break;
            case SteamHelper.DLC.Football2345:    
                result = "StadiumsDLCIcon";
                break;
            case SteamHelper.DLC.RadioStation1:
                result = "RadioIconRelaxationStation";
                break;
            case SteamHelper.DLC.RadioStation2:
                result = "RadioIconRockCity";
                break;
            case SteamHelper.DLC.MusicFestival:
                result = "ConcertsIcon";
                break;
            // Modder packs 1 to 14 each have a sprite, and several of them use the pack's number
            // in the name rather than a title.
            case SteamHelper.DLC.ModderPack1:
                result = "ArtDecoIcon";
                break;
            case SteamHelper.DLC.ModderPack2:
                result = "HighTechIcon";
                break;
            case SteamHelper.DLC.ModderPack3:
                result = "Modderpack3Icon";
                break;
            case SteamHelper.DLC.ModderPack4:
                result = "Modderpack4Icon";
                break;
            case SteamHelper.DLC.ModderPack5:
                result = "Modderpack5Icon";
                break;
            case SteamHelper.DLC.ModderPack6:
                result = "Modderpack6Icon";
                break;
            case SteamHelper.DLC.ModderPack7:
                result = "Modderpack7Icon";
                break;
            case SteamHelper.DLC.ModderPack8:
                result = "Modderpack8Icon";
                break;
            case SteamHelper.DLC.ModderPack9:
                result = "MapPackIcon";
                break;
            case SteamHelper.DLC.ModderPack10:
                result = "VehiclesOfTheWorldIcon";
                break;
            case SteamHelper.DLC.ModderPack11:
                result = "MidCenturyModernIcon";
                break;
            case SteamHelper.DLC.ModderPack12:
                result = "SeasideResortsIcon";
                break;
            case SteamHelper.DLC.ModderPack13:
                result = "ProjectSkyscrapersIcon";
                break;
            case SteamHelper.DLC.ModderPack14:
                result = "HeartOfKoreaIcon";
                break;
            // Listed explicitly but mapped to empty, which is the same result as default.
            case SteamHelper.DLC.ModderPack15:
                result = string.Empty;
                break;
            case SteamHelper.DLC.OrientalBuildings:
                result = "ChineseBuildingsIcon";
                break;
            case SteamHelper.DLC.Christmas:
                result = "RadioIconCarolsCandles_Candy";
                break;
            case SteamHelper.DLC.RadioStation3:
                result = "RadioIconAllThatJazz";
                break;
            case SteamHelper.DLC.RadioStation4:
                result = "RadioIconCountryRoad";
                break;
            case SteamHelper.DLC.RadioStation5:
                result = "RadioIconSyntheticDawn";
                break;
            case SteamHelper.DLC.RadioStation6:
                result = "RadioIconDeepFocus";
                break;
            case SteamHelper.DLC.RadioStation7:
                result = "RadioIconCampusRadio";
                break;
            case SteamHelper.DLC.RadioStation8:
                result = "RadioIconDowntownRadio";
                break;
            case SteamHelper.DLC.RadioStation9:
                result = "RadioIconCoastToCoast";
                break;
            // Names for stations 1 to 9 start with RadioIcon, while stations 10 to 18 put Icon at
            // the end, so a sprite name cannot be built from the enum name by one pattern.
            case SteamHelper.DLC.RadioStation10:
                result = "RadioHawkIcon";
                break;
            case SteamHelper.DLC.RadioStation11:
                result = "SunnyBreezeIcon";
                break;
            case SteamHelper.DLC.RadioStation12:
                result = "OnAirRadioIcon";
                break;
            case SteamHelper.DLC.RadioStation13:
                result = "CalmTheMindRadioIcon";
                break;
            case SteamHelper.DLC.RadioStation14:
                result = "ShorelineRadioIcon";
                break;
            case SteamHelper.DLC.RadioStation15:
                result = "ParadiseRadioIcon";
                break;
            case SteamHelper.DLC.RadioStation16:
                result = "SmoothFunkRadioIcon";
                break;
            case SteamHelper.DLC.RadioStation17:
                result = "KpopRadioIcon";
                break;
            case SteamHelper.DLC.RadioStation18:
                result = "RadioAfricaIcon";
                break;

            // Any enum value not named above falls here and yields an empty string.
            default:
                result = string.Empty;
                break;
        }
        return result;
    }

    /// <summary>
    /// Buy-button counterpart with different coverage. ModderPack7, ModderPack8, RadioStation10 and
    /// RadioStation11 map to empty here, and RadioStation16 to 18 have no case, so they reach
    /// default.
    /// </summary>
    public static string DLCToBuyIcon(SteamHelper.DLC dlc)
    {
        string result;
        switch (dlc)
        {
            // Same empty result for these two values as in DLCToIcon.
            case SteamHelper.DLC.None:
            case SteamHelper.DLC.NotAllowed:
                result = string.Empty;
                break;
            case SteamHelper.DLC.DeluxeDLC:
                result = "DeluxeBuyButton";
                break;
            case SteamHelper.DLC.AfterDarkDLC:
                result = "ADBuyButton";
                break;
            case SteamHelper.DLC.SnowFallDLC:
                result = "WWBuyButton";
                break;
            case SteamHelper.DLC.NaturalDisastersDLC:
                result = "NaturalDisastersBuyButton";
                break;
            case SteamHelper.DLC.InMotionDLC:
                result = "MassTransitBuyButton";
                break;
            case SteamHelper.DLC.GreenCitiesDLC:
                result = "GreenCitiesBuyButton";
                break;
            case SteamHelper.DLC.ParksDLC:
                result = "ParkLifeBuyButton";
                break;
            case SteamHelper.DLC.IndustryDLC:
                result = "IndustriesBuyButton";
                break;
            case SteamHelper.DLC.CampusDLC:
                result = "CampusBuyButton";
                break;
            case SteamHelper.DLC.UrbanDLC:
                result = "DonutBuyButton";
                break;
            case SteamHelper.DLC.AirportDLC:
                result = "AirportBuyButton";
                break;
            case SteamHelper.DLC.PlazasAndPromenadesDLC:
                result = "PlazasPromenadesBuyButton";
                break;
            case SteamHelper.DLC.FinancialDistrictsDLC:
                result = "FinancialDistrictsBuyButton";
                break;
            case SteamHelper.DLC.Football:
                result = "MDBuyButton";
                break;

            case SteamHelper.DLC.Football2345:
                result = "StadiumsDLCBuyButton";
                break;
            // Returns the same sprite name as this DLC's entry in DLCToIcon.
            case SteamHelper.DLC.RadioStation1:
                result = "RadioIconRelaxationStation";
                break;
            case SteamHelper.DLC.RadioStation2:
                result = "RockCityRadioBuyButton";
                break;
            case SteamHelper.DLC.MusicFestival:
                result = "ConcertsBuyButton";
                break;
            case SteamHelper.DLC.ModderPack1:
                result = "ArtDecoBuyButton";
                break;
            case SteamHelper.DLC.ModderPack2:
                result = "HighTechBuyButton";
                break;
            case SteamHelper.DLC.ModderPack3:
                result = "Modderpack3PackBuyButton";
                break;
            case SteamHelper.DLC.ModderPack4:
                result = "Modderpack4BuyButton";
                break;
            case SteamHelper.DLC.ModderPack5:
                result = "Modderpack5BuyButton";
                break;
            case SteamHelper.DLC.ModderPack6:
                result = "Modderpack6BuyButton";
                break;
            // Neither of these two packs has a buy sprite mapped, though both have icons.
            case SteamHelper.DLC.ModderPack7:
                result = string.Empty;
                break;
            case SteamHelper.DLC.ModderPack8:
                result = string.Empty;
                break;
            case SteamHelper.DLC.ModderPack9:
                result = "MapPackBuyButton";
                break;
            case SteamHelper.DLC.ModderPack10:
                result = "VehiclesOfTheWorldBuyButton";
                break;
            case SteamHelper.DLC.ModderPack11:
                result = "MidCenturyModernBuyButton";
                break;
            case SteamHelper.DLC.ModderPack12:
                result = "SeasideResortsBuyButton";
                break;
            case SteamHelper.DLC.ModderPack13:
                result = "ProjectSkyscrapersBuyButton";
                break;
            case SteamHelper.DLC.ModderPack14:
                result = "HeartOfKoreaBuyButton";
                break;
            case SteamHelper.DLC.ModderPack15:
                result = string.Empty;
                break;
            case SteamHelper.DLC.OrientalBuildings:
                result = "ChineseBuildingsBuyButton";
                break;
            case SteamHelper.DLC.Christmas:
                result = "CarolsCandles_CandyRadioBuyButton";
                break;
            case SteamHelper.DLC.RadioStation3:
                result = "AllThatJazzRadioBuyButton";
                break;
            case SteamHelper.DLC.RadioStation4:
                result = "CountryRoadRadioBuyButton";
                break;
            case SteamHelper.DLC.RadioStation5:
                result = "SyntheticDawnRadioBuyButton";
                break;
            case SteamHelper.DLC.RadioStation6:
                result = "DeepFocusBuyButton";
                break;
            case SteamHelper.DLC.RadioStation7:
                result = "CampusRadioBuyButton";
                break;
            case SteamHelper.DLC.RadioStation8:
                result = "DowntownRadioBuyButton";
                break;
            case SteamHelper.DLC.RadioStation9:
                result = "CoastToCoastBuyButton";
                break;
            // These two stations have icons but no buy sprite.
            case SteamHelper.DLC.RadioStation10:
                result = string.Empty;
                break;
            case SteamHelper.DLC.RadioStation11:
                result = string.Empty;
                break;
            case SteamHelper.DLC.RadioStation12:
                result = "OnAirRadioBuyButton";
                break;
            case SteamHelper.DLC.RadioStation13:
                result = "CalmTheMindRadioBuyButton";
                break;
            case SteamHelper.DLC.RadioStation14:
                result = "ShorelineRadioBuyButton";
                break;
            case SteamHelper.DLC.RadioStation15:
                result = "ParadiseRadioBuyButton";
                break;
            // Covers RadioStation16 to 18 and any other value without a case.
            default:
                result = string.Empty;
                break;
        }
        return result;
    }

    /// <summary>
    /// Lists icon names in enumeration order, capped at maxCount when it is 0 or more; -1 means no
    /// cap. With maxCount 2 and three DLCs yielded, only the first two names are added.
    /// </summary>
    public static List<string> GetIcons(SteamHelper.ExpansionBitMask expansionMask, SteamHelper.ModderPackBitMask modderPackMask, int maxCount = -1)
    {
        List<string> list = new List<string>();
        // Passes RadioBitMask.None, so only the caller's expansion and modder-pack masks select
        // what is enumerated.
        foreach (SteamHelper.DLC current in SteamHelper.DLCs(expansionMask, modderPackMask, SteamHelper.RadioBitMask.None))
        {
            // Once the cap is reached, later DLCs are skipped but enumeration continues, unlike
            // GetBuyIcons, which breaks at that point.
            if (maxCount < 0 || list.Count < maxCount)
            {
                // Enum ToString gives the member name, so a DLC whose name contains RadioStation
                // ends the whole loop instead of being skipped, and no entry after it is added.
                if (!current.ToString().Contains("RadioStation"))
                {
                    // Empty names from DLCToIcon are added too, so the list length also counts
                    // unmapped DLCs.
                    list.Add(DLCIconUtils.DLCToIcon(current));
                }
                else
                {
                    break;
                }
            }
        }
        return list;
    }

    /// <summary>
    /// Same walk as GetIcons but through DLCToBuyIcon and without the name check. Reaching maxCount
    /// breaks out at once.
    /// </summary>
    public static List<string> GetBuyIcons(SteamHelper.ExpansionBitMask expansionMask, SteamHelper.ModderPackBitMask modderPackMask, int maxCount = -1)
    {
        List<string> list = new List<string>();
        foreach (SteamHelper.DLC current in SteamHelper.DLCs(expansionMask, modderPackMask, SteamHelper.RadioBitMask.None))
        {
            if (maxCount < 0 || list.Count < maxCount)
            {
                list.Add(DLCIconUtils.DLCToBuyIcon(current));
            }
            else
            {
                break;
            }
        }
        return list;
    }

    /// <summary>
    /// Counts yielded DLCs, stopping at terminateAt when it is 0 or more. With five DLCs,
    /// terminateAt 3 returns 3 and -1 returns 5. It applies no RadioStation stop and counts DLCs
    /// with empty names, so it can exceed GetIcons(...).Count for the same masks.
    /// </summary>
    public static int CountIcons(SteamHelper.ExpansionBitMask expansionMask, SteamHelper.ModderPackBitMask modderPackMask, int terminateAt = -1)
    {
        int num = 0;
        foreach (SteamHelper.DLC current in SteamHelper.DLCs(expansionMask, modderPackMask, SteamHelper.RadioBitMask.None))
        {
            // With terminateAt 0, the first DLC already fails this test, so the result is 0.
            if (terminateAt < 0 || num < terminateAt)
            {
                num++;
            }
            else
            {
                break;
            }
        }
        return num;
    }
}
