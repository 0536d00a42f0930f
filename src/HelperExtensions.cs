/*
 * Extension methods that turn game enum wrappers into localized titles and sprite names, test flag
 * enums, copy textures into CPU-readable form, and shorten labels to fit. The localization helpers
 * are thin Locale.Get lookups keyed by a table id and the wrapped enum's name. The budget and name
 * variants choose that table id from which DLCs SteamHelper reports as owned. MakeReadable and
 * ToTexture2D work as a pair: the first renders any texture into a temporary RenderTexture and
 * hands it to the second, which reads the pixels back.
 */
using ColossalFramework;
using ColossalFramework.Globalization;
using ColossalFramework.UI;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// All extensions go in this class
/// </summary>
public static class HelperExtensions
{
    /// <summary>
    /// Looks up the zone's Name() in the ZONEDBUILDING_TITLE table, giving the building-type title
    /// for that zone.
    /// </summary>
    public static string GetLocalizedBuildingType(this ItemClass.Zone zone)
    {
        return Locale.Get("ZONEDBUILDING_TITLE", zone.Name());
    }

    /// <summary>
    /// The prefix "ToolbarIcon" is joined to customName when it is non-empty, otherwise to the
    /// service's enumName; an empty customName counts as absent, the same as null.
    /// </summary>
    public static string GetIconSpriteName(this PositionData<ItemClass.Service> service, string customName = null)
    {
        return "ToolbarIcon" + (string.IsNullOrEmpty(customName) ? service.enumName : customName);
    }

    /// <summary>
    /// Returns the localized version of the name for the city services budget.
    /// Unlike GetLocalizedText, this method handles the renaming of some tools depending on which DLCs are owned.
    /// </summary>
    /// <param name="service"></param>
    /// <returns></returns>
    public static string GetLocalizedNameBudget(this PositionData<ItemClass.Service> service)
    {
        // All five ownership checks run on every call, whichever case the switch takes; only the
        // matching case reads them.
        var snowDLCOwned = SteamHelper.IsDLCOwned(SteamHelper.DLC.SnowFallDLC);
        var naturalDisastersOwned = SteamHelper.IsDLCOwned(SteamHelper.DLC.NaturalDisastersDLC);
        var campusesDLCOwned = SteamHelper.IsDLCOwned(SteamHelper.DLC.CampusDLC);
        var generalDLC = SteamHelper.IsDLCOwned(SteamHelper.DLC.UrbanDLC);
        var industryDLC = SteamHelper.IsDLCOwned(SteamHelper.DLC.IndustryDLC);

        switch (service.enumValue)
        {
            // Roads use the BUDGET_TITLE table instead of MAIN_TOOL, whatever DLCs are owned.
            case ItemClass.Service.Road:
                return Locale.Get("BUDGET_TITLE", service.enumName);
            case ItemClass.Service.Water:
                return Locale.Get(snowDLCOwned ? "MAIN_TOOL_WW" : "MAIN_TOOL", service.enumName);
            case ItemClass.Service.Industrial:
                // Three outcomes: with both IndustryDLC and UrbanDLC owned the
                // INFO_INDUSTRY_PLAYER_AND_FISHING table is used, with UrbanDLC alone
                // INFO_FISHING_TITLE, and in every other case MAIN_TOOL, including when only
                // IndustryDLC is owned.
                return Locale.Get(industryDLC && generalDLC ? "INFO_INDUSTRY_PLAYER_AND_FISHING" : generalDLC ? "INFO_FISHING_TITLE" : "MAIN_TOOL", service.enumName);
                
            case ItemClass.Service.FireDepartment:
                return Locale.Get(naturalDisastersOwned ? "MAIN_TOOL_ND" : "MAIN_TOOL", service.enumName);
            case ItemClass.Service.Education:
                return Locale.Get(campusesDLCOwned ? "MAIN_TOOL_CAMPUS" : "MAIN_TOOL", service.enumName);
            // Every service without its own case falls back to the MAIN_TOOL table, as do the
            // cases above when their DLC is not owned.
            default:
                return Locale.Get("MAIN_TOOL", service.enumName);
        }
    }

    /// <summary>
    /// Picks the budget title for transport sub-services from two ownership checks; sub-services
    /// other than plane, ship and bus skip the switch and read MAIN_TOOL below.
    /// </summary>
    public static string GetLocalizedNameBudget(this PositionData<ItemClass.SubService> service)
    {
        var hasGeneralDLC = SteamHelper.IsDLCOwned(SteamHelper.DLC.UrbanDLC);
        var hasInMotionDLC = SteamHelper.IsDLCOwned(SteamHelper.DLC.InMotionDLC);

        switch (service.enumValue)
        {
            // Planes have four variants: both DLCs give BUDGET_MT_D_TITLE, InMotionDLC alone
            // BUDGET_MT_TITLE, UrbanDLC alone BUDGET_D_TITLE, neither MAIN_TOOL. Ships depend only
            // on InMotionDLC and buses only on UrbanDLC.
            case ItemClass.SubService.PublicTransportPlane:
                return hasInMotionDLC && hasGeneralDLC ? Locale.Get("BUDGET_MT_D_TITLE", service.enumName) :
                       hasInMotionDLC ? Locale.Get("BUDGET_MT_TITLE", service.enumName) :
                       hasGeneralDLC ? Locale.Get("BUDGET_D_TITLE", service.enumName) :
                       Locale.Get("MAIN_TOOL", service.enumName);
            case ItemClass.SubService.PublicTransportShip:
                return Locale.Get(hasInMotionDLC ? "BUDGET_MT_TITLE" : "MAIN_TOOL", service.enumName);
            case ItemClass.SubService.PublicTransportBus:
                return Locale.Get(hasGeneralDLC ? "BUDGET_D_TITLE" : "MAIN_TOOL", service.enumName);
        }

        return Locale.Get("MAIN_TOOL", service.enumName);
    }

    /// <summary>
    /// Returns the localized version of the name regardless of which DLCs are owned
    /// </summary>
    /// <param name="service"></param>
    /// <returns></returns>
    public static string GetLocalizedName(this PositionData<ItemClass.Service> service)
    {
        // Uses the same DLC-dependent tables as GetLocalizedNameBudget for water, fire and
        // education, but has no Road or Industrial case, so those two always read MAIN_TOOL here.
        if (service.enumValue == ItemClass.Service.Water && SteamHelper.IsDLCOwned(SteamHelper.DLC.SnowFallDLC))
        {
            return Locale.Get("MAIN_TOOL_WW", service.enumName);
        }
        if (service.enumValue == ItemClass.Service.FireDepartment && SteamHelper.IsDLCOwned(SteamHelper.DLC.NaturalDisastersDLC))
        {
            return Locale.Get("MAIN_TOOL_ND", service.enumName);
        }
        if (service.enumValue == ItemClass.Service.Education && SteamHelper.IsDLCOwned(SteamHelper.DLC.CampusDLC))
        {
            return Locale.Get("MAIN_TOOL_CAMPUS", service.enumName);
        }
        return Locale.Get("MAIN_TOOL", service.enumName);
    }

    /// <summary>
    /// Sub-services are not checked against DLC ownership here; every one reads MAIN_TOOL.
    /// </summary>
    public static string GetLocalizedName(this PositionData<ItemClass.SubService> service)
    {
        return Locale.Get("MAIN_TOOL", service.enumName);
    }

    /// <summary>
    /// Transport sub-service icons share the "SubBarPublicTransport" prefix followed by the enum
    /// name; unlike the service variant there is no override parameter.
    /// </summary>
    public static string GetIconSpriteName(this PositionData<ItemClass.SubService> service)
    {
        return "SubBarPublicTransport" + service.enumName;
    }

    /// <summary>
    /// Features, policy types and policies below all follow one pattern: the enum name is the key
    /// into a single fixed locale table.
    /// </summary>
    public static string GetLocalizedName(this PositionData<UnlockManager.Feature> feature)
    {
        return Locale.Get("FEATURES", feature.enumName);
    }

    public static string GetLocalizedName(this PositionData<DistrictPolicies.Types> type)
    {
        return Locale.Get("POLICIES", type.enumName);
    }

    public static string GetLocalizedName(this PositionData<DistrictPolicies.Policies> type)
    {
        return Locale.Get("POLICIES", type.enumName);
    }

    /// <summary>
    /// Zones have separate title and description tables, ZONING_TITLE and ZONING_DESC, keyed by the
    /// same enum name.
    /// </summary>
    public static string GetLocalizedName(this PositionData<ItemClass.Zone> type)
    {
        return Locale.Get("ZONING_TITLE", type.enumName);
    }

    public static string GetLocalizedDescription(this PositionData<ItemClass.Zone> type)
    {
        return Locale.Get("ZONING_DESC", type.enumName);
    }

    /// <summary>
    /// True only when every bit of flag is also set in filter: with filter 0b0110, flag 0b0010
    /// gives true and flag 0b0011 gives false. A zero flag always gives true. The two overloads
    /// below apply the same test to their enums.
    /// </summary>
    public static bool IsFlagSet(this GeneratedScrollPanel.AssetFilter filter, GeneratedScrollPanel.AssetFilter flag)
    {
        return (filter & flag) == flag;
    }

    public static bool IsFlagSet(this GeneratedGroupPanel.GroupFilter filter, GeneratedGroupPanel.GroupFilter flag)
    {
        return (filter & flag) == flag;
    }

    public static bool IsFlagSet(this ItemClass.Availability filter, ItemClass.Availability flag)
    {
        return (filter & flag) == flag;
    }

    /// <summary>
    /// Converts any texture into a version that supports GetPixels.
    /// </summary>
    /// <param name="texture"></param>
    /// <returns></returns>
    public static Texture2D MakeReadable(this Texture texture)
    {
        // The temporary target matches the source size and has no depth buffer; GetTemporary can
        // return a pooled texture, so it has to be released once the pixels are copied out.
        RenderTexture tmp = RenderTexture.GetTemporary(texture.width, texture.height, 0);

        // Blit draws the source into the render target on the GPU, which works even when the
        // source texture itself cannot be read by GetPixels.
        Graphics.Blit(texture, tmp);

        // The copy is taken before the release below, because a released temporary texture can be
        // handed out again by the pool.
        Texture2D read = tmp.ToTexture2D();

        RenderTexture.ReleaseTemporary(tmp);

        // The returned Texture2D is a new object owned by the caller, who should destroy it when
        // done, as IsTextureNullOrTransparent does.
        return read;
    }

    /// <summary>
    /// This converts a RenderTexture into a Texture2D - might be a little slow
    /// operation when converting a lot of materials
    /// </summary>
    /// <param name="rt"></param>
    /// <returns></returns>
    public static Texture2D ToTexture2D(this RenderTexture rt)
    {
        // ReadPixels copies from whichever RenderTexture is active, so rt is made active for the
        // read and the previous one is restored afterwards to leave other rendering untouched.
        RenderTexture prev = RenderTexture.active;
        RenderTexture.active = rt;

        //create a new texture that is readable, copy the contents of the rendertexture to it
        Texture2D read = new Texture2D(rt.width, rt.height);
        // Reads the whole rt area into the new texture starting at its corner; Apply then uploads
        // the CPU-side pixels so the texture also draws correctly.
        read.ReadPixels(new Rect(0, 0, rt.width, rt.height), 0, 0);
        read.Apply();

        RenderTexture.active = prev;

        return read;
    }

    /// <summary>
    /// Adds each glyph's width, converted from pixels to UI units, onto the left and right padding,
    /// and at the first glyph that pushes the sum past label.width it cuts the text and appends an
    /// ellipsis. Example: width 100, padding 5 and 5, glyphs 20 units each; at index 4 the sum
    /// reaches 110, so the text becomes its first 2 characters plus "...". Text that already fits
    /// is left unchanged.
    /// </summary>
    public static void FitString(this UILabel label, bool enableTooltip = false)
    {
        using (var fontRenderer = label.ObtainRenderer())
        {
            var pixelsToUnits = label.GetUIView().PixelsToUnits();
            var charWidths = fontRenderer.GetCharacterWidths(label.text);
            float width = label.padding.left + label.padding.right;
            for (int i = 0; i < charWidths.Length; i++)
            {
                width += charWidths[i] / pixelsToUnits;
                if (width > label.width)
                {
                    // The tooltip is given the full text only when truncation happens and
                    // enableTooltip is set; otherwise it is not touched.
                    if (enableTooltip)
                    {
                        label.tooltip = label.text;
                    }

                    // Cuts two characters before the one that overflowed to make room for the
                    // ellipsis; an overflow at index 0 or 1 leaves only the ellipsis.
                    label.text = label.text.Substring(0, Mathf.Max(0, i - 2)) + "...";
                    // Stops after the first overflow; the appended ellipsis itself is not
                    // measured.
                    break;
                }
            }
        }
    }
}
