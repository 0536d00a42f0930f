/*
 * Lists the published map assets a new city can start from. It shows the chosen map's preview,
 * resources, transport connections and required add-on, and it starts the game once a city name is
 * set and that add-on is owned. Refresh fills the list from the package manager, prefixes built-in
 * add-on maps with an icon and greys them out when the add-on is missing;
 * GetRequiredDLCFromMapName applies the same name tables to a single selected map. Selection
 * changes rerun OnMapSelectionChanged, which refreshes every info widget and m_dlcNeeded. Starting
 * runs OnStartNewGame, an optional theme warning, CheckForDisasterActivation, then
 * StartNewGameRoutine; where a modal is shown, the next step runs only from its callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using ColossalFramework;
using ColossalFramework.Globalization;
using ColossalFramework.UI;
using ColossalFramework.Json;
using ColossalFramework.Packaging;
using ColossalFramework.Plugins;

/// <summary>
/// The static name tables below tie built-in maps to add-ons by exact, case-sensitive string match
/// against MapMetaData.mapName. They only count for maps that IsBuiltinMap accepts, so a user map
/// with the same name is never tagged or gated.
/// </summary>
public class NewGamePanel : LoadSavePanelBase<MapMetaData> {
    static readonly string[] kGCScenarioMaps = new string[] {
                "Eden Valley",
                "Garden Rivers",
                "Lavender Lake"
    };

    static readonly string[] kMTScenarioMaps = new string[] {
                "Arid Plains",
                "Regal Hills",
                "Seven Lakes"
    };

    static readonly string[] kNDScenarioMaps = new string[] {
                "Prussian Peaks",
                "By The Dam",
                "Floodland",
                "The Archipelago",
                "The Dust Bowl"
    };

    /// <summary>
    /// Both entries also appear in kNDScenarioMaps. Refresh leaves maps named here out of the list
    /// entirely, while GetRequiredDLCFromMapName still maps them to the disasters add-on.
    /// </summary>
    static readonly string[] kUnplayableNDScenarioMaps = new string[] {
                "By The Dam",
                "Floodland"
    };

    static readonly string[] kPEZMaps = new string[] {
                "Pine Rivers",
                "Honu Island",
                "Windfield",
                "Cavern Coast",
                "Mountain Meadows"
    };

    static readonly string[] kIBMaps = new string[] {
                "Green Peaks",
                "Marble Canyon",
                "Pearl Bay",
                "Twin Fjords",
                "Woodgarden"
    };

    static readonly string[] kCLMaps = new string[] {
                "Murky Coast",
                "Wolf Creek",
                "Roslyn Peninsula",
                "Northwood Hills",
                "Marin Bay"
    };

    static readonly string[] kDNMaps = new string[] {
                "Azure Gulf",
                "Crater Falls",
                "Desert Oasis",
                "Fisher Enclave",
                "Swamplands"
    };

    static readonly string[] kAirportMaps = new string[] {
				"Noyou Port",
				"Asanu Beach",
				"Hanami Bay"
	};

	static readonly string[] kCupcakeMaps = new string[] {

				"Cape Apple",
				"Coastal Gem",
				"Gondola Islands",
				"Oracle Lake",
                "Splitz Tributary"
	};

	static readonly string[] kPuddingMaps = new string[] {
				"Gray Waters",
				"Narrow Passage",
				"River Terrace",
				"Windblown Coast",
				"Wyvern Pass"
	};
    /// <summary>
    /// Supplies the per-environment name fragments GenerateMapName draws from; it must be assigned
    /// before the first selection, or GenerateMapName has no groups to search.
    /// </summary>
    public CityNameGroups m_CityNameGroups;
    /// <summary>
    /// Exponents applied to each resource ratio before it is shown. 1 keeps the bar linear; below 1
    /// lifts small amounts, for example 0.25 ^ 0.5 = 0.5 fills half the bar.
    /// </summary>
    public float m_OilExponent = 1f;
    public float m_OreExponent = 1f;
    public float m_ForestryExponent = 1f;
    public float m_FarmingExponent = 1f;
    public float m_WaterExponent = 1f;
    /// <summary>
    /// Duration and easing shared by all five resource bar animations, each of which starts from 0.
    /// </summary>
    public float m_InterpolationTime = 0.7f;
    public EasingType m_InterpolationEasingType = EasingType.BackEaseOut;
    /// <summary>
    /// True while the city name is still machine-made. It is set on show and cleared as soon as the
    /// name text changes, so a typed name is not overwritten by the next selection.
    /// </summary>
    public bool m_Virgin = false;
    /// <summary>
    /// Controls visited in this order by Tab and Shift+Tab in OnKeyDown; disabled entries are
    /// skipped.
    /// </summary>
    public UIComponent[] m_TabFocusList;
    UIListBox m_FileList;
    UITextureSprite m_SnapShot;
    UIButton m_StartButton;
    UILabel m_Theme;
    UIProgressBar m_OilResources;
    UIProgressBar m_OreResources;
    UIProgressBar m_ForestryResources;
    UIProgressBar m_FertilityResources;
    UIProgressBar m_WaterResources;
    UISprite m_OilNoResources;
    UISprite m_OreNoResources;
    UISprite m_ForestryNoResources;
    UISprite m_FertilityNoResources;
    UISprite m_WaterNoResources;
    UISprite m_Highway;
    UISprite m_NoHighway;
    UISprite m_InHighway;
    UISprite m_OutHighway;
    UISprite m_Train;
    UISprite m_NoTrain;
    UISprite m_InTrain;
    UISprite m_OutTrain;
    UISprite m_Ship;
    UISprite m_NoShip;
    UISprite m_InShip;
    UISprite m_OutShip;
    UISprite m_Plane;
    UISprite m_NoPlane;
    UISprite m_InPlane;
    UISprite m_OutPlane;
    UILabel m_BuildableArea;
	UITextField m_MapName;
	UILabel m_Author;
    UIPanel m_DLCNotOwnedPanel;
    UILabel m_DLCNotOwnedLabel;
    UISprite m_DLCNotOwnedSprite;
    /// <summary>
    /// Set by OnMapSelectionChanged when the selected map's add-on is not owned; it blocks IsValid
    /// and OnStartNewGame.
    /// </summary>
    bool m_dlcNeeded;

    /// <summary>
    /// Child lookups must all finish before Refresh at the end, because Refresh and the selection
    /// handler it can trigger use m_FileList, m_StartButton and the info widgets.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

		m_Author = Find<UILabel>("Author");
        m_FileList = Find<UIListBox>("MapList");
        // The list and the tabstrip share one handler, which ignores the event arguments and
        // always reads the list's own selectedIndex.
        m_FileList.eventSelectedIndexChanged += OnMapSelectionChanged;

        UITabstrip tabstrip = Find<UITabstrip>("TabstripNewGame");
        tabstrip.eventSelectedIndexChanged += OnMapSelectionChanged;
        
        m_StartButton = Find<UIButton>("Start");
        
		m_MapName = Find<UITextField>("MapName");
        // Any edit to the name marks it as user-owned and rechecks the Start button, since an
        // empty name makes IsValid false.
        m_MapName.eventTextChanged += delegate (UIComponent c, string t) {
            m_Virgin = false;
            m_StartButton.isEnabled = IsValid();
        };

        m_SnapShot = Find<UITextureSprite>("SnapShot");
        m_BuildableArea = Find<UILabel>("BuildableArea");
        m_Theme = Find<UILabel>("MapTheme");
        m_OilResources = Find<UIProgressBar>("ResourceBarOil");
        m_OreResources = Find<UIProgressBar>("ResourceBarOre");
        m_ForestryResources = Find<UIProgressBar>("ResourceBarForestry");
        m_FertilityResources = Find<UIProgressBar>("ResourceBarFarming");
        m_WaterResources = Find<UIProgressBar>("ResourceBarWater");
        // Each resource icon owns a child named NoNoNo, shown by OnMapSelectionChanged when that
        // resource amount is zero.
        m_OilNoResources = Find<UISprite>("ResourceOil").Find<UISprite>("NoNoNo");
        m_OreNoResources = Find<UISprite>("ResourceOre").Find<UISprite>("NoNoNo");
        m_ForestryNoResources = Find<UISprite>("ResourceForestry").Find<UISprite>("NoNoNo");
        m_FertilityNoResources = Find<UISprite>("ResourceFarming").Find<UISprite>("NoNoNo");
        m_WaterNoResources = Find<UISprite>("ResourceWater").Find<UISprite>("NoNoNo");

        // Each transport icon has three children: NoNoNo when there is no link in either
        // direction, and Incoming and Outgoing for each direction that has at least one link.
        m_Highway = Find<UISprite>("Highway");
        m_NoHighway = m_Highway.Find<UISprite>("NoNoNo");
        m_InHighway = m_Highway.Find<UISprite>("Incoming");
        m_OutHighway = m_Highway.Find<UISprite>("Outgoing");
        m_Train = Find<UISprite>("Train");
        m_NoTrain = m_Train.Find<UISprite>("NoNoNo");
        m_InTrain = m_Train.Find<UISprite>("Incoming");
        m_OutTrain = m_Train.Find<UISprite>("Outgoing");
        m_Ship = Find<UISprite>("Ship");
        m_NoShip = m_Ship.Find<UISprite>("NoNoNo");
        m_InShip = m_Ship.Find<UISprite>("Incoming");
        m_OutShip = m_Ship.Find<UISprite>("Outgoing");
        m_Plane = Find<UISprite>("Plane");
        m_NoPlane = m_Plane.Find<UISprite>("NoNoNo");
        m_InPlane = m_Plane.Find<UISprite>("Incoming");
        m_OutPlane = m_Plane.Find<UISprite>("Outgoing");

        m_ThemeOverridePanel = Find<UIPanel>("OverridePanel");
        m_Themes = new Dictionary<string, List<MapThemeMetaData>>();
        m_ThemeOverrideDropDown = Find<UIDropDown>("OverrideMapTheme");

        m_DLCNotOwnedPanel = Find<UIPanel>("PanelNotOwned");
        m_DLCNotOwnedLabel = Find<UILabel>("DLCNotOwnedLabel");
        m_DLCNotOwnedSprite = Find<UISprite>("DLCSprite");

        // Sorting is set before Refresh so the first listing is built in name order.
        SetSorting("PANEL_SORT_NAME");
        Refresh();
    }

	/// <summary>
	/// Builds a random city name for the environment. It picks one entry of the group's
	/// m_closeDistance, then uses that entry as the key to count and pick a localized pattern and a
	/// localized connection name. The name is inserted into the pattern, so with a pattern taking
	/// one argument and a name "X", the result is that pattern with "X" in it.
	/// UnityEngine.Random.Range with ints excludes the upper bound, so each index stays below its
	/// count.
	/// </summary>
	private string GenerateMapName(string environment)
	{
        CityNameGroups.Environment env = m_CityNameGroups.FindGroup(environment);

		string index1 = env.m_closeDistance[UnityEngine.Random.Range(0, env.m_closeDistance.Length)];
	    
        int nVariations = (int)Locale.Count("CONNECTIONS_PATTERN", index1);
		string pattern = Locale.Get("CONNECTIONS_PATTERN", index1, UnityEngine.Random.Range(0, nVariations));
		
        nVariations = (int)Locale.Count("CONNECTIONS_NAME", index1);
		string connectionName = Locale.Get("CONNECTIONS_NAME", index1, UnityEngine.Random.Range(0, nVariations));

		return StringUtils.SafeFormat (pattern, connectionName);
	}

    void OnMapSelectionChanged(UIComponent comp, int sel)
    {
        OnMapSelectionChanged();
    }

    /// <summary>
    /// Rebuilds every info widget from the map at m_FileList.selectedIndex. With no selection (-1),
    /// only the preview image is cleared, and the other widgets keep their last values.
    /// </summary>
    void OnMapSelectionChanged()
    {
        int index = m_FileList.selectedIndex;

        if (index > -1)
        {
            Package package = GetListingData(index).package;
            // The author line is hidden when the package has no author, instead of showing an
            // empty label.
            m_Author.isVisible = !string.IsNullOrEmpty(package.packageAuthor);
            if(m_Author.isVisible){
                m_Author.text = LocaleFormatter.FormatGeneric("PACKAGEAUTHOR",ResolveName(package.packageAuthor));
            }
            MapMetaData mapMetaData = GetListingMetaData(index);

            // The previous preview was instantiated from an asset for this panel, so it is
            // destroyed before replacement to free the texture.
            if (m_SnapShot.texture != null)
            {
                UnityEngine.Object.Destroy(m_SnapShot.texture);
            }

            if (mapMetaData.imageRef != null)
            {
                m_SnapShot.texture = mapMetaData.imageRef.Instantiate<Texture>();
                if (m_SnapShot.texture != null)
                {
                    // Clamp stops the preview from showing wrapped-around edge pixels when sampled
                    // at its borders.
                    m_SnapShot.texture.wrapMode = TextureWrapMode.Clamp;
                }
            }
            else
            {
                m_SnapShot.texture = null;
            }

            // Decides the Start gate: m_dlcNeeded is recomputed here for each selection, and
            // IsValid and OnStartNewGame read it.
            SteamHelper.DLC requiredDLC = GetRequiredDLCFromMapName(package, mapMetaData);
            bool hasDLC = SteamHelper.IsDLCOwned(requiredDLC);
            m_dlcNeeded = !hasDLC;
            m_DLCNotOwnedPanel.isVisible = !hasDLC;
            if(!hasDLC)
            {
                // The add-on's sprite and localized name come from the DLCPanelNew instance found
                // in the scene.
                DLCPanelNew dlcPanel = FindObjectOfType<DLCPanelNew>();
                m_DLCNotOwnedSprite.spriteName = dlcPanel.FindDLCName(requiredDLC);
                var dlcName = dlcPanel.FindLocalizedDLCName(requiredDLC);
                m_DLCNotOwnedSprite.tooltip = dlcName;
                m_DLCNotOwnedLabel.text = LocaleFormatter.FormatGeneric("NEWGAMEPANEL_DLCMISSING", dlcName);
            }

            // Only a name that is still machine-made is replaced with a new one for the selected
            // map's environment.
            if (m_Virgin)
            {
                m_MapName.text = GenerateMapName(mapMetaData.environment);
                // Setting the text above can raise eventTextChanged, whose handler from Awake
                // clears m_Virgin; this restores the flag so later selections still regenerate the
                // name.
                m_Virgin = true;
            }

            // Stops any bar animation still running from the previous selection, so its callback
            // cannot overwrite the bars set below.
            ValueAnimator.Cancel("NewGameOil");
            ValueAnimator.Cancel("NewGameOre");
            ValueAnimator.Cancel("NewGameForest");
            ValueAnimator.Cancel("NewGameFertility");
            ValueAnimator.Cancel("NewGameWater");

            m_Theme.text = GetThemeString(null, mapMetaData.environment, "NEWGAME_BASETHEME");

            // Stored so the theme override code and OnStartNewGame can look up themes for this
            // environment in m_Themes.
            m_SelectedEnvironment = mapMetaData.environment;
            if (m_ThemeOverridePanel != null)
            {
                RefreshOverrideThemes();
                this.SelectThemeOverride(mapMetaData.mapThemeRef);
                m_ThemeOverridePanel.Show();
            }

            // Bars are zeroed first so each one visibly grows from empty, matching the 0f start of
            // the animations below.
            m_OilResources.value = 0f;
            m_OreResources.value = 0f;
            m_ForestryResources.value = 0f;
            m_FertilityResources.value = 0f;
            m_WaterResources.value = 0f;

            // A zero amount shows the crossed-out overlay on the resource icon, apart from the bar
            // itself.
            m_OilNoResources.isVisible = (mapMetaData.oilAmount == 0);
            m_OreNoResources.isVisible = (mapMetaData.oreAmount == 0);
            m_FertilityNoResources.isVisible = (mapMetaData.fertileLandAmount == 0);
            m_ForestryNoResources.isVisible = (mapMetaData.forestAmount == 0);
            m_WaterNoResources.isVisible = (mapMetaData.waterAmount == 0);

            // Two-step format: the buildable area is first turned into a percentage string, which
            // is then placed into the area label text.
            m_BuildableArea.text = StringUtils.SafeFormat(Locale.Get("AREA_BUILDABLE"), StringUtils.SafeFormat(Locale.Get("VALUE_PERCENTAGE"), mapMetaData.buildableArea));

            float max = (float)mapMetaData.maxResourceAmount;
            float oil = 0f;
            float ore = 0f;
            float forest = 0f;
            float fertility = 0f;
            float water = 0f;

            // With a zero maximum every ratio would divide by zero, so all bars stay at 0.
            // Otherwise each value is (amount / max) ^ exponent; oil 300 of max 1200 with exponent
            // 1 gives 0.25.
            if (max > 0f)
            {
                oil = Mathf.Pow((float)mapMetaData.oilAmount / max, m_OilExponent);
                ore = Mathf.Pow((float)mapMetaData.oreAmount / max, m_OreExponent);
                forest = Mathf.Pow((float)mapMetaData.forestAmount / max, m_ForestryExponent);
                fertility = Mathf.Pow((float)mapMetaData.fertileLandAmount / max, m_FarmingExponent);
                water = Mathf.Pow((float)mapMetaData.waterAmount / max, m_WaterExponent);
            }

            // Each animation runs under a fixed key, which is what lets Cancel above and in
            // OnDestroy stop it.
            ValueAnimator.Animate("NewGameOil", delegate (float val)
            {
                m_OilResources.value = val;
            }, new AnimatedFloat(0f, oil, m_InterpolationTime, m_InterpolationEasingType));

            ValueAnimator.Animate("NewGameOre", delegate (float val)
            {
                m_OreResources.value = val;
            }, new AnimatedFloat(0f, ore, m_InterpolationTime, m_InterpolationEasingType));

            ValueAnimator.Animate("NewGameForest", delegate (float val)
            {
                m_ForestryResources.value = val;
            }, new AnimatedFloat(0f, forest, m_InterpolationTime, m_InterpolationEasingType));

            ValueAnimator.Animate("NewGameFertility", delegate (float val)
            {
                m_FertilityResources.value = val;
            }, new AnimatedFloat(0f, fertility, m_InterpolationTime, m_InterpolationEasingType));

            ValueAnimator.Animate("NewGameWater", delegate (float val)
            {
                m_WaterResources.value = val;
            }, new AnimatedFloat(0f, water, m_InterpolationTime, m_InterpolationEasingType));

            // For each transport type, the tooltip and NoNoNo overlay reflect whether any link
            // exists at all. The Incoming and Outgoing markers show independently, so a map with
            // only incoming rails shows the train icon with just the Incoming marker.
            bool noShip = ((mapMetaData.incomingShipPath == 0) && (mapMetaData.outgoingShipPath == 0));
            m_Ship.tooltip = noShip ? Locale.Get("AREA_NO_SHIPCONNECTION") : Locale.Get("AREA_YES_SHIPCONNECTION");
            m_NoShip.isVisible = noShip;
            m_InShip.isVisible = (mapMetaData.incomingShipPath > 0);
            m_OutShip.isVisible = (mapMetaData.outgoingShipPath > 0);

            bool noTrain = ((mapMetaData.incomingTrainTracks == 0) && (mapMetaData.outgoingTrainTracks == 0));
            m_Train.tooltip = noTrain ? Locale.Get("AREA_NO_TRAINCONNECTION") : Locale.Get("AREA_YES_TRAINCONNECTION");
            m_NoTrain.isVisible = noTrain;
            m_InTrain.isVisible = (mapMetaData.incomingTrainTracks > 0);
            m_OutTrain.isVisible = (mapMetaData.outgoingTrainTracks > 0);

            bool noPlane = ((mapMetaData.incomingPlanePath == 0) && (mapMetaData.outgoingPlanePath == 0));
            m_Plane.tooltip = noPlane ? Locale.Get("AREA_NO_PLANECONNECTION") : Locale.Get("AREA_YES_PLANECONNECTION");
            m_NoPlane.isVisible = noPlane;
            m_InPlane.isVisible = (mapMetaData.incomingPlanePath > 0);
            m_OutPlane.isVisible = (mapMetaData.outgoingPlanePath > 0);

            bool noRoad = ((mapMetaData.incomingRoads == 0) && (mapMetaData.outgoingRoads == 0));
            m_Highway.tooltip = noRoad ? Locale.Get("AREA_NO_HIGHWAYCONNECTION") : Locale.Get("AREA_YES_HIGHWAYCONNECTION");
            m_NoHighway.isVisible = noRoad;
            m_InHighway.isVisible = (mapMetaData.incomingRoads > 0);
            m_OutHighway.isVisible = (mapMetaData.outgoingRoads > 0);
        }
        else
        {
            m_SnapShot.texture = null;
        }
    }

    /// <summary>
    /// Cancels the bar animations so their callbacks do not run against this panel's widgets after
    /// it is destroyed.
    /// </summary>
    void OnDestroy()
    {
        ValueAnimator.Cancel("NewGameOil");
        ValueAnimator.Cancel("NewGameOre");
        ValueAnimator.Cancel("NewGameForest");
        ValueAnimator.Cancel("NewGameFertility");
        ValueAnimator.Cancel("NewGameWater");
    }

    /// <summary>
    /// A double click on a list entry starts the game; OnStartNewGame itself refuses when the
    /// add-on is missing.
    /// </summary>
    void OnItemDoubleClick(UIComponent comp, int sel)
    {
        if ((comp == m_FileList) && (sel != -1))
        {
            OnStartNewGame();
        }
    }

    /// <summary>
    /// Keeps the panel centred when the screen resolution changes.
    /// </summary>
    void OnResolutionChanged(UIComponent comp, Vector2 previousResolution, Vector2 currentResolution)
    {
        component.CenterToParent();
    }

    /// <summary>
    /// When the panel itself gains focus, focus moves on to the map list so arrow keys work at
    /// once.
    /// </summary>
    void OnEnterFocus(UIComponent comp, UIFocusEventParameter p)
    {
        if (p.gotFocus == component)
        {
            m_FileList.Focus();
        }
    }

    /// <summary>
    /// On show, the name is marked machine-made again and the list is rebuilt. On hide, the
    /// selection is reset to -1, so the next Refresh setting entry 0 is a real change and the info
    /// widgets are rebuilt.
    /// </summary>
    void OnVisibilityChanged(UIComponent comp, bool visible)
    {
        if (visible)
        {
            m_Virgin = true;

            Refresh();

            component.Focus();
        }
        else
        {
            m_FileList.selectedIndex = -1;
        }
    }

	/// <summary>
	/// Returns the add-on a built-in map needs, or None for user maps and for built-in maps
	/// matching no table. Checks run in order and the first match wins, so a built-in map named in
	/// kIBMaps returns IndustryDLC even if its environment is Winter. The Winter test looks at the
	/// environment, not the name, so it catches every built-in winter map not matched by the tables
	/// checked before it.
	/// </summary>
	public static SteamHelper.DLC GetRequiredDLCFromMapName(Package package, MapMetaData mmd)
	{
        if (mmd.IsBuiltinMap(package.packagePath))
		{
			string mapName = mmd.mapName;
            if (HasIBMapName(mapName))
                return SteamHelper.DLC.IndustryDLC;

            if (HasPezMapName(mapName))
                return SteamHelper.DLC.ParksDLC;

            if (HasNDScenarioMapName(mapName))
                return SteamHelper.DLC.NaturalDisastersDLC;

            if (HasMTScenarioMapName(mapName))
                return SteamHelper.DLC.InMotionDLC;

            if (HasGCScenarioMapName(mapName))
                return SteamHelper.DLC.GreenCitiesDLC;

            if (mmd.environment == "Winter")
                return SteamHelper.DLC.SnowFallDLC;

            if (HasCLMapName(mapName))
                return SteamHelper.DLC.CampusDLC;

            if (HasDNMapName(mapName))
                return SteamHelper.DLC.UrbanDLC;

            if (HasAirportMapName(mapName))
                return SteamHelper.DLC.AirportDLC;

            if (HasCupcakeMapName(mapName))
                return SteamHelper.DLC.PlazasAndPromenadesDLC;

            if (HasPuddingMapName(mapName))
                return SteamHelper.DLC.FinancialDistrictsDLC;

            if (HasCCPMapPackName(mapName))
                return SteamHelper.DLC.ModderPack9;

            if (HasCCPMapPack2Name(mapName))
                return SteamHelper.DLC.ModderPack15;
        }

		return SteamHelper.DLC.None;
	}

    /// <summary>
    /// Rebuilds the map list from scratch on every call. Add-on ownership is read once up front,
    /// and then each enabled map asset is instantiated and filtered.
    /// </summary>
    protected override void Refresh()
    {
        using (AutoProfile.Start("NewGamePanel.Refresh()"))
        {
            ClearListing();

            bool snowFallDLC = SteamHelper.IsDLCOwned(SteamHelper.DLC.SnowFallDLC);
            bool naturalDisastersDLC = SteamHelper.IsDLCOwned(SteamHelper.DLC.NaturalDisastersDLC);
            bool inMotionDLC = SteamHelper.IsDLCOwned(SteamHelper.DLC.InMotionDLC);
            bool greenCitiesDLC = SteamHelper.IsDLCOwned(SteamHelper.DLC.GreenCitiesDLC);
            bool parksDLC = SteamHelper.IsDLCOwned(SteamHelper.DLC.ParksDLC);
            bool industryDLC = SteamHelper.IsDLCOwned(SteamHelper.DLC.IndustryDLC);
            bool campusDLC = SteamHelper.IsDLCOwned(SteamHelper.DLC.CampusDLC);
            bool urbanDLC = SteamHelper.IsDLCOwned(SteamHelper.DLC.UrbanDLC);
            bool ccpp9DLC = SteamHelper.IsDLCOwned(SteamHelper.DLC.ModderPack9);
            bool ccpp12DLC = SteamHelper.IsDLCOwned(SteamHelper.DLC.ModderPack15);
            bool airportDLC = SteamHelper.IsDLCOwned(SteamHelper.DLC.AirportDLC);
            bool cupcakeDLC = SteamHelper.IsDLCOwned(SteamHelper.DLC.PlazasAndPromenadesDLC);
            bool puddingDLC = SteamHelper.IsDLCOwned(SteamHelper.DLC.FinancialDistrictsDLC);

            foreach (Package.Asset asset in PackageManager.FilterAssets(UserAssetType.MapMetaData))
            {
                // Null and disabled assets are skipped without a log entry.
                if (asset != null && asset.isEnabled)
                {
                    try
                    {
                        MapMetaData mapMetaData = asset.Instantiate<MapMetaData>();

                        // Unpublished maps are left out of the list.
                        if (mapMetaData.isPublished)
                        {
                            string mapName = mapMetaData.mapName;
                            // Every add-on flag below is ANDed with isBuiltin, so name tables
                            // never tag user maps.
                            bool isBuiltin = mapMetaData.IsBuiltinMap (asset.package.packagePath);
                            bool isIBMap = HasIBMapName(mapName) && isBuiltin;
                            bool isPEZMap = HasPezMapName(mapName) && isBuiltin;
                            bool isNDScenarioMap = HasNDScenarioMapName(mapName) && isBuiltin;
                            bool isMTScenarioMap = HasMTScenarioMapName(mapName) && isBuiltin;
                            bool isGCScenarioMap = HasGCScenarioMapName(mapName) && isBuiltin;
                            bool isSnowscapesMap = mapMetaData.environment == "Winter" && isBuiltin;
                            bool isGCCLMap = HasCLMapName(mapName) && isBuiltin;
                            bool isGCDNMap = HasDNMapName(mapName) && isBuiltin;
                            bool isCCPMapPack = HasCCPMapPackName(mapName) && isBuiltin;
                            bool isCCPMapPack2 = HasCCPMapPack2Name(mapName) && isBuiltin;
                            bool isAirportMap = HasAirportMapName(mapName) && isBuiltin;
                            bool isCupcakeMap = HasCupcakeMapName(mapName) && isBuiltin;
                            bool isPuddingMap = HasPuddingMapName(mapName) && isBuiltin;


                            if (!IsUnplayableNDScenarioMap(mapName))
                            {
                                // Localization changes only the displayed text; the add-on flags
                                // above were computed from the raw mapName.
                                if (Locale.Exists("MAPNAME", mapName))
                                {
                                    mapName = Locale.Get("MAPNAME", mapName);
                                }

                                // A map is listed but disabled when it belongs to any add-on the
                                // player lacks. GetRequiredDLCFromMapName makes the same kind of
                                // check again on selection to block Start.
                                bool disabled = (isIBMap && !industryDLC) ||
                                    (isPEZMap && !parksDLC) ||
                                    (isNDScenarioMap && !naturalDisastersDLC) ||
                                    (isMTScenarioMap && !inMotionDLC) ||
                                    (isGCScenarioMap && !greenCitiesDLC) ||
                                    (isSnowscapesMap && !snowFallDLC) ||
                                    (isGCCLMap && !campusDLC) ||
                                    (isGCDNMap && !urbanDLC) ||
                                    (isCCPMapPack && !ccpp9DLC) ||
                                    (isCCPMapPack2 && !ccpp12DLC) ||
                                    (isCupcakeMap && !cupcakeDLC) ||
                                    (isPuddingMap && !puddingDLC) ||
                                    (isAirportMap && !airportDLC);
                                if(disabled)
                                {
                                    // The color tag goes on before the icon prefixes, so the icon
                                    // stays in front of the coloured name.
                                    mapName = "<color #777777>" + mapName;
                                }

                                // Each matching table adds its own icon in front of the name; for
                                // a map matching two tables, the later icon ends up first.
                                if (isGCScenarioMap)
                                {
                                    mapName = "<sprite GreenCitiesIcon> " + mapName;
                                }
                                if (isNDScenarioMap)
                                {
                                    mapName = "<sprite NaturalDisastersIcon> " + mapName;
                                }
                                if (isMTScenarioMap)
                                {
                                    mapName = "<sprite MassTransitIcon> " + mapName;
                                }
                                if (isSnowscapesMap)
                                {
                                    mapName = "<sprite WWIcon> " + mapName;
                                }
                                if (isPEZMap)
                                {
                                    mapName = "<sprite ParkLifeIcon> " + mapName;
                                }
                                if (isIBMap)
                                {
                                    mapName = "<sprite IceBreakersIcon> " + mapName;
                                }
                                if (isGCCLMap)
                                {
                                    mapName = "<sprite CampusIcon> " + mapName;
                                }
                                if (isGCDNMap)
                                {
                                    mapName = "<sprite DonutIcon> " + mapName;
                                }
                                if (isCCPMapPack)
                                {
                                    mapName = "<sprite MapPackIcon> " + mapName;
                                }
                                if (isCCPMapPack2)
                                {
                                    mapName = "<sprite MapPack2Icon> " + mapName;
                                }
                                if (isAirportMap)
                                {
                                    mapName = "<sprite AirportIcon> " + mapName;
                                }
                                if (isCupcakeMap)
                                {
                                    mapName = "<sprite PlazasPromenadesIcon> " + mapName;
                                }
                                if (isPuddingMap)
                                {
                                    mapName = "<sprite FinancialDistrictsIcon> " + mapName;
                                }
                                
                                // The date is left at default because new-game entries have none
                                // to sort by.
                                AddToListing(mapName, default(DateTime), asset, mapMetaData, false, disabled);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // A map that fails to instantiate is logged and skipped, so one broken
                        // asset does not stop the rest of the list from loading.
                        CODebugBase<LogChannel>.Error(LogChannel.Serialization, "'" + asset.name + "' failed to load.\n" + e.ToString());
                    }
                }
            }

            // Selecting entry 0 when the list is not empty can raise the selection event, which
            // fills the info panel and sets m_dlcNeeded before IsValid reads it below.
            m_FileList.items = GetListingItems();

            if (m_FileList.items.Length > 0)
            {
                m_FileList.selectedIndex = 0;
            }

            m_StartButton.isEnabled = IsValid();

            this.RebuildThemeDictionary();
        }
    }

    /// <summary>
    /// Exact match against the kCLMaps table; the Has...MapName helpers below work the same way,
    /// each over its own table.
    /// </summary>
    public static bool HasCLMapName(string mapName) {
        foreach (string rhs in kCLMaps) {
            if (rhs == mapName) {
                return true;
            }
        }
        return false;
    }

    public static bool HasDNMapName(string mapName) {
        foreach (string rhs in kDNMaps) {
            if (rhs == mapName) {
                return true;
            }
        }
        return false;
    }

    public static bool HasAirportMapName(string mapName) {
        foreach (string rhs in kAirportMaps) {
            if (rhs == mapName) {
                return true;
            }
        }
        return false;
    }

    public static bool HasCupcakeMapName(string mapName) {
        foreach (string rhs in kCupcakeMaps) {
            if (rhs == mapName) {
                return true;
            }
        }
        return false;
    }

    public static bool HasPuddingMapName(string mapName) {
        foreach (string rhs in kPuddingMaps) {
            if (rhs == mapName) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// The two map-pack checks match by name prefix rather than a table, so any built-in map whose
    /// name begins with the prefix counts.
    /// </summary>
    public static bool HasCCPMapPackName(string mapName) {
        return mapName.StartsWith("CCP Map ");
    }

    public static bool HasCCPMapPack2Name(string mapName) {
        return mapName.StartsWith("CCMP2 ");
    }

    public static bool HasPezMapName(string mapName) {
        foreach (string pezName in kPEZMaps) {
            if (pezName == mapName) {
                return true;
            }
        }
        return false;
    }

    public static bool HasIBMapName(string mapName) {
        foreach (string ibMapName in kIBMaps) {
            if (ibMapName == mapName) {
                return true;
            }
        }
        return false;
    }

    public static bool HasGCScenarioMapName(string mapName) {
        foreach (string str in kGCScenarioMaps) {
            if (str == mapName) {
                return true;
            }
        }
        return false;
    }

    public static bool HasMTScenarioMapName(string mapName) {
        foreach (string str in kMTScenarioMaps) {
            if (str == mapName) {
                return true;
            }
        }
        return false;
    }

    public static bool HasNDScenarioMapName(string mapName) {
        foreach (string str in kNDScenarioMaps) {
            if (str == mapName) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// True for the entries that Refresh drops from the list completely.
    /// </summary>
    public static bool IsUnplayableNDScenarioMap(string mapName) {
        foreach (string str in kUnplayableNDScenarioMaps) {
            if (str == mapName) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Start is allowed only with at least one listed map, a non-empty city name, and the selected
    /// map's add-on owned.
    /// </summary>
    public bool IsValid()
    {
        return (m_FileList.items.Length > 0) && (m_MapName.text != string.Empty) && !m_dlcNeeded;
    }

    /// <summary>
    /// Reports a promotion event with the add-on's telemetry name, its numeric enum value and the
    /// 1-based list position, then requests the purchase for the same add-on.
    /// </summary>
    public void OnBuyNotOwnedDLC()
    {
        var mapMetaData = GetListingMetaData(m_FileList.selectedIndex);
        var package = GetListingData(m_FileList.selectedIndex).package;
        var dlc = GetRequiredDLCFromMapName(package, mapMetaData);
        var dlcId = ((int)dlc).ToString();
        Singleton<PopsManager>.instance.PromotionAction("choose_map_buy_dlc", PopsTelemetryEventFormatting.GetDlcName(dlc), dlcId, (m_FileList.selectedIndex + 1).ToString());

        EpicSDK.instance.PurchaseDLC(dlc);
    }

    public void OnStartNewGame()
    {
        // This is the single gate for Start, double click and Return while the add-on is missing
        // or nothing is selected.
        if (m_dlcNeeded || m_FileList.selectedIndex < 0)
        {
            return;
        }

        // Theme changes below are written onto the listing's metadata object, which
        // StartNewGameRoutine reads back for the same index.
        MapMetaData mapMetaData = this.GetListingMetaData(this.m_FileList.selectedIndex);

        if (m_ThemeOverrideDropDown != null && m_Themes != null)
        {
            // Dropdown index 0 means no override, so index n maps to theme n-1 of this
            // environment. The Count check keeps that in range: with 2 themes, index 2 selects
            // theme 1 and index 3 is refused.
            if (m_ThemeOverrideDropDown.items.Length > 0 && m_ThemeOverrideDropDown.selectedIndex > 0 && !String.IsNullOrEmpty(m_SelectedEnvironment) && m_Themes.ContainsKey(m_SelectedEnvironment) && m_Themes[m_SelectedEnvironment].Count >= m_ThemeOverrideDropDown.selectedIndex)
            {
                mapMetaData.mapThemeRef = m_Themes[m_SelectedEnvironment][m_ThemeOverrideDropDown.selectedIndex - 1].mapThemeRef;
            }
            else if (m_ThemeOverrideDropDown.selectedIndex == 0)
            {
                mapMetaData.mapThemeRef = null;
            }
        }

        // When the warning shows, the game continues only if the modal returns 1; any other answer
        // leaves the panel open.
        if (showMissingThemeWarning)
        {
            ConfirmPanel.ShowModal("CONFIRM_MAPTHEME_MISSING", delegate (UIComponent comp, int ret)
            {
                if (ret == 1)
                {
                    CheckForDisasterActivation();
                }
            });
        }
        else
        {
            CheckForDisasterActivation();
        }
    }

    /// <summary>
    /// Asks once about random disasters, only for owners of the disasters add-on who have not
    /// answered yet.
    /// </summary>
    private void CheckForDisasterActivation()
    {
        var hasSetDisastersOnOff = new SavedBool(Settings.hasSetDisastersOnOff, Settings.gameSettingsFile, false);
        if (!hasSetDisastersOnOff.value && SteamHelper.IsDLCOwned(SteamHelper.DLC.NaturalDisastersDLC))
        {
            ConfirmPanel.ShowModal("TEXTFORRANDOMDISASTERS", delegate (UIComponent c, int r)
            {
                // Answer 1 enables and 0 disables random disasters, and either one is remembered
                // so the question is not asked again. Any other result starts nothing.
                if (r == 0 || r == 1)
                {
                    hasSetDisastersOnOff.value = true;
                    var randomDisastersEnabled = new SavedBool(Settings.randomDisastersEnabled, Settings.gameSettingsFile, DefaultSettings.randomDisastersEnabled, true);
                    randomDisastersEnabled.value = (r == 1 ? true : false);
                    StartNewGameRoutine();
                }
            });
        }
        else
        {
            StartNewGameRoutine();
        }
    }

    /// <summary>
    /// Builds the simulation settings for a fresh city from the panel's state: the typed name, a
    /// new random instance id, the invert-traffic checkbox, and the current time as both start and
    /// current date.
    /// </summary>
    private void StartNewGameRoutine()
    {
        SimulationMetaData ngs = new SimulationMetaData
        {
            m_CityName = this.m_MapName.text,
            m_gameInstanceIdentifier = Guid.NewGuid().ToString(),
            m_invertTraffic = this.Find<UICheckBox>("InvertTraffic").isChecked ? SimulationMetaData.MetaBool.True : SimulationMetaData.MetaBool.False,
            m_disableAchievements = SimulationMetaData.MetaBool.False,
            m_startingDateTime = System.DateTime.Now,
            m_currentDateTime = System.DateTime.Now,
            m_newGameAppVersion = 201450512u,
            m_updateMode = SimulationManager.UpdateMode.NewGameFromMap
        };
        MapMetaData mapMetaData = this.GetListingMetaData(this.m_FileList.selectedIndex);
        ngs.m_MapName = mapMetaData.mapName;
        // The theme is looked up by name; if no asset is found, the game starts without a theme
        // set in m_MapThemeMetaData.
        if (mapMetaData.mapThemeRef != null)
        {
            Package.Asset selectedTheme = PackageManager.FindAssetByName(mapMetaData.mapThemeRef, UserAssetType.MapThemeMetaData);
            if (selectedTheme != null)
            {
                ngs.m_MapThemeMetaData = selectedTheme.Instantiate<MapThemeMetaData>();
                ngs.m_MapThemeMetaData.SetSelfRef(selectedTheme);
            }
        }
        // Loads the selected map package into the game scene, then hides this panel.
        Singleton<LoadingManager>.instance.LoadLevel(this.GetListingData(this.m_FileList.selectedIndex), "Game", "InGame", ngs, false);
        UIView.library.Hide(this.GetType().Name, 1);
    }

    /// <summary>
    /// Escape closes, Tab cycles focus, and Return starts; each handled key is marked used so other
    /// handlers skip it.
    /// </summary>
    public void OnKeyDown(UIComponent comp, UIKeyEventParameter p)
    {
        if (!p.used)
        {
            if (p.keycode == KeyCode.Escape)
            {
                this.OnClosed();
                p.Use();
                return;
            }
            if (p.keycode == KeyCode.Tab)
            {
                UIComponent activeComponent = UIView.activeComponent;
                // Tab works only when the focused control is in m_TabFocusList; otherwise focus
                // stays put, but the key is still consumed.
                int num = Array.IndexOf<UIComponent>(this.m_TabFocusList, activeComponent);
                if (num != -1 && this.m_TabFocusList.Length > 0)
                {
                    int num2 = 0;
                    // Steps through the list until an enabled control is found. num2 caps the
                    // steps at the list length, so if every control is disabled the loop still
                    // ends and focuses the last one visited.
                    while (true)
                    {
                        if (p.shift)
                        {
                            // Moves one entry back. C# % keeps the sign, so -1 is lifted by adding
                            // the length: from 0 with 4 entries the result is 3.
                            num = (num-- - 1) % this.m_TabFocusList.Length;
                            if (num < 0)
                            {
                                num += this.m_TabFocusList.Length;
                            }
                        }
                        else
                        {
                            num = (num + 1) % this.m_TabFocusList.Length;
                        }
                        num2++;
                        if (this.m_TabFocusList[num].isEnabled || num2 >= this.m_TabFocusList.Length)
                        {
                            break;
                        }
                    }
                    this.m_TabFocusList[num].Focus();
                }
                p.Use();
                return;
            }

            // Return goes through the same gate as the Start button and double click.
            if (p.keycode == KeyCode.Return)
            {
                this.OnStartNewGame();
                p.Use();
            }
        }
    }
}
