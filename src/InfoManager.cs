/*
 * Tracks which map overlay view is requested and which is applied, and drives the UI panels,
 * coverage settings and rendering state for it. SetCurrentMode swaps the UI panel, records the
 * requested mode and configures CoverageManager. UpdateInfoMode later applies that request through
 * SetActualMode once CoverageManager is no longer waiting; SetActualMode pushes visibility flags
 * to other managers, sets shader colors and keywords, and raises EventInfoModeChanged. Three ulong
 * bitmasks, indexed by InfoMode value, hold the modes the game names, the modes usable with the
 * owned DLC, and the modes the player has opened; only the last is saved with the city.
 */
using System;
using ColossalFramework;
using ColossalFramework.Globalization;
using ColossalFramework.IO;
using ColossalFramework.Threading;
using UnityEngine;
using ColossalFramework.UI;

/// <summary>
/// Registered as a simulation manager. The explicit ISimulationManager members near the end only
/// forward to the base class, and the nested Data container persists m_visitedInfoViews.
/// </summary>
public class InfoManager : SimulationManagerBase<InfoManager, InfoProperties>, ISimulationManager {
    /// <summary>
    /// Each value is also a bit index in the ulong masks below and an index into
    /// m_properties.m_modeProperties. Values must therefore stay below 64, and renumbering one
    /// would change which saved m_visitedInfoViews bit it reads. The largest value here, Financial,
    /// is 39.
    /// </summary>
    public enum InfoMode {
        None = 0,
        [EnumPosition("Game", "Electricity", 0)]
        Electricity = 1,
        [EnumPosition("MapEditor", "Water", 0)]
        [EnumPosition("Game", "Water", 1)]
        Water = 2,
        [EnumPosition("Game", "Crime", 12)]
        CrimeRate = 3,
        [EnumPosition("Game", "Health", 5)]
        Health = 4,
        [EnumPosition("Game", "Happiness", 4)]
        Happiness = 5,
        [EnumPosition("Game", "Population", 14)]
        Density = 6,
        [EnumPosition("Game", "NoisePollution", 10)]
        NoisePollution = 7,
        [EnumPosition("MapEditor", "PublicTransport", 3)]
        [EnumPosition("Game", "PublicTransport", 13)]
        Transport = 8,
        [EnumPosition("Game", "Pollution", 9)]
        Pollution = 9,
        [EnumPosition("MapEditor", "Resources", 1)]
        [EnumPosition("Game", "Resources", 17)]
        NaturalResources = 10,
        [EnumPosition("Game", "LandValue", 16)]
        LandValue = 11,
        [EnumPosition("Game", "Districts", 18)]
        Districts = 12,
        [EnumPosition("Game", "OutsideConnections", 15)]
        Connections = 13,
        [EnumPosition("Game", "TrafficCongestion", 8)]
        Traffic = 14,
        [EnumPosition("MapEditor", "WindSpeed", 2)]
        [EnumPosition("Game", "WindSpeed", 7)]
        Wind = 15,
        [EnumPosition("Game", "Garbage", 2)]
        Garbage = 16,
        [EnumPosition("Game", "Level", 6)]
        BuildingLevel = 17,
        [EnumPosition("Game", "FireSafety", 11)]
        FireSafety = 18,
        [EnumPosition("Game", "Education", 3)]
        Education = 19,
        [EnumPosition("Game", "Entertainment", 19)]
        Entertainment = 20,
        [EnumPosition("MapEditor", "TerrainHeight", 4)]
        [EnumPosition("Game", "TerrainHeight", 20)]
        TerrainHeight = 21,
        [EnumPosition("Game", "Heating", 21)]
        Heating = 22,
        [EnumPosition("Game", "Maintenance", 22)]
        Maintenance = 23,
        [EnumPosition("Game", "Snow", 23)]
        Snow = 24,
        [EnumPosition("Game", "EscapeRoutes", 24)]
        EscapeRoutes = 25,
        [EnumPosition("Game", "Radio", 25)]
        Radio = 26,
        [EnumPosition("Game", "Destruction", 26)]
        Destruction = 27,
        [EnumPosition("Game", "DisasterDetection", 27)]
        DisasterDetection = 28,
        /// <summary>
        /// DisasterHazard and Underground carry no EnumPosition attribute, unlike the values around
        /// them.
        /// </summary>
        DisasterHazard = 29,
        [EnumPosition("AssetEditor", "TrafficRoutes", 1)]
        [EnumPosition("Game", "TrafficRoutes", 28)]
        TrafficRoutes = 30,
        Underground = 31,
        [EnumPosition("Game", "Tours", 30)]
        Tours = 32,
        [EnumPosition("Game", "ParkMaintenance", 31)]
        ParkMaintenance = 33,
        [EnumPosition("Game", "Tourism", 29)]
        Tourism = 34,
        [EnumPosition("Game", "Post", 33)]
        Post = 35,
        [EnumPosition("Game", "Industry", 32)]
        Industry = 36,
        [EnumPosition("MapEditor", "Fishing", 5)]
        [EnumPosition("Game", "Fishing", 34)]
        Fishing = 37,
        [EnumPosition("Game", "ServicePoints", 35)]
        ServicePoint = 38,
        [EnumPosition("Game", "Financial", 36)]
        Financial = 39,
    }

    /// <summary>
    /// Sub-mode names are grouped per InfoMode and many share a number, so a value only means
    /// something together with its mode. The code mostly compares against Default, WaterPower,
    /// WindPower and PipeWater, which act as plain 0, 1, 2 and 3 for every mode. For example,
    /// Education's HighSchool and Health's DeathCare both equal WaterPower.
    /// </summary>
    public enum SubInfoMode {
        None = -1,
        Default = 0, NormalPower = 0, NormalWater = 0,
        WaterPower = 1, FlowingWater = 1,
        WindPower = 2, GroundWater = 2,
        PipeWater = 3,
        HealthCare = 0, DeathCare = 1, ChildCare = 2, ElderCare = 3,
        ElementarySchool = 0, HighSchool = 1, University = 2, Campus = 3, LibraryEducation = 4,
        Import = 0, Export = 1,
        Monuments = 0, Beautification = 1, ParkAreas = 2, LibraryEntertainment = 3, SportArenas = 4,
        NormalTransport = 0, WaterTransport = 1,
        Police = 0, Prisons = 1,
        MaintenanceDepots = 0, RoadCondition = 1,
        SnowDumps = 0, RoadSnow = 1,
        DisasterDetection = 0, TsunamiDetection = 1, EarthquakeDetection = 2, MeteorDetection = 3, WeatherDetection = 4,
        /// <summary>
        /// Hazard values run from 0 to 6 and are used directly as shift counts by SetActualMode.
        /// </summary>
        FloodHazard = 0, LightningHazard = 1, MeteorHazard = 2, SinkholeHazard = 3, TornadoHazard = 4, EarthquakeHazard = 5, ForestFireHazard = 6,
        Paths = 0, JunctionSettings = 1, AdjustRoad = 2,
        UndergroundTunnels = 0, UndergroundPipes = 1,
        NormalGarbage = 0, FlowingGarbage = 1,
        Tourists = 0, Attractiveness = 1,
        Forestry = 0, Farming = 1, Ore = 2, Oil = 3,
        FishTypeAndPollution = 0, FishPollution = 1,
        /// <summary>
        /// AirportAreas has only the value 1, the same as WaterPower and WaterTransport, and that
        /// is what the Transport case tests.
        /// </summary>
        AirportAreas = 1,
        ServicePointTrafficRate = 0,
        FinancialStock = 0, FinancialBank = 1
    }

    public delegate void InfoModeChangedEventHandler(InfoMode mode, SubInfoMode subMode);

    /// <summary>
    /// Requested mode and sub-mode, written only by SetMode. ToggleModeUI reads the mode to know
    /// which panel to hide.
    /// </summary>
    private InfoMode m_currentMode;
    private SubInfoMode m_currentSubMode;
    /// <summary>
    /// Applied mode and sub-mode, written only by SetActualMode. UpdateInfoMode compares them with
    /// the requested pair to detect pending work.
    /// </summary>
    private InfoMode m_actualMode;
    private SubInfoMode m_actualSubMode;
    /// <summary>
    /// Looked up in InitializeProperties and cleared in DestroyProperties. It stays null when no
    /// object has the MainCamera tag, and SetActualMode then skips switching the view mode.
    /// </summary>
    private CameraController m_cameraController;
    /// <summary>
    /// Bit n is set once mode n has been applied. Data saves and loads it, and UpdateData clears it
    /// for new games.
    /// </summary>
    private ulong m_visitedInfoViews;
    /// <summary>
    /// Bits for modes that have a Game name. Awake computes it, and nothing shown changes it
    /// afterwards.
    /// </summary>
    private ulong m_gameInfoViews;
    /// <summary>
    /// The game modes minus those ruled out by missing DLC or the map environment, rebuilt in
    /// OnMetaDataReady. It drives IsInfoModeAvailable and the WellInformed achievement check.
    /// </summary>
    private ulong m_availableInfoViews;

    public InfoManager() {
    }

    /// <summary>
    /// Raised by SetActualMode after every overlay and keyword has been applied.
    /// </summary>
    public event InfoModeChangedEventHandler EventInfoModeChanged;

    /// <summary>
    /// Reports the applied mode. It can lag NextMode until UpdateInfoMode commits the request.
    /// </summary>
    public InfoMode CurrentMode {
        get {
            return m_actualMode;
        }
    }

    public SubInfoMode CurrentSubMode {
        get {
            return m_actualSubMode;
        }
    }

    /// <summary>
    /// Reports the mode last requested through SetMode, which may not be rendered yet.
    /// </summary>
    public InfoMode NextMode {
        get {
            return m_currentMode;
        }
    }

    public SubInfoMode NextSubMode {
        get {
            return m_currentSubMode;
        }
    }

    /// <summary>
    /// Public entry point for switching views. ToggleModeUI runs first because it compares against
    /// m_currentMode to hide the old panel, and SetMode then overwrites m_currentMode. The panel
    /// step runs even when nothing changed, so repeating the same mode re-shows its panel without
    /// touching coverage or the applied mode.
    /// </summary>
    public void SetCurrentMode(InfoMode mode, SubInfoMode subMode) {
        //Set UI
        ToggleModeUI(mode);
        if (m_currentMode != mode || m_currentSubMode != subMode) {
            SetMode(mode, subMode);
        }
    }

    /// <summary>
    /// Tests bit (int)mode of the availability mask; for example, Financial (39) tests 1UL &lt;&lt;
    /// 39. It returns false for every mode until OnMetaDataReady has run.
    /// </summary>
    public bool IsInfoModeAvailable(InfoMode mode) {
        return (m_availableInfoViews & (ulong)(1L << (int)mode)) != 0;
    }

    protected override void Awake() {
        base.Awake();
        m_gameInfoViews = 0L; //Actual basegame infomodes.
        // Sets bit n for every InfoMode value whose Name("Game") is non-empty; for example, Snow
        // (24) sets 1UL << 24. The mask is built once here and later copied into
        // m_availableInfoViews by OnMetaDataReady.
        foreach (InfoMode infoMode in Enum.GetValues(typeof(InfoMode))) {
            if (!String.IsNullOrEmpty(infoMode.Name("Game"))) {
                m_gameInfoViews |= (ulong)1L << (int)infoMode;
            }
        }
        // OnMetaDataReady fills m_availableInfoViews when metadata arrives. Until then that mask
        // is zero and IsInfoModeAvailable returns false for every mode.
        Singleton<LoadingManager>.instance.m_metaDataReady += OnMetaDataReady;
        Singleton<LoadingManager>.instance.m_levelLoaded += OnLevelLoaded;
    }

    void OnDestroy() {
        Singleton<LoadingManager>.instance.m_levelLoaded -= OnLevelLoaded;
    }

    /// <summary>
    /// Called repeatedly to commit a pending request. While the requested and applied pairs differ,
    /// SetActualMode runs only once CoverageManager.WaitingForIt() returns false. Until then
    /// CurrentMode keeps reporting the old mode, and the overlays stay as they were.
    /// </summary>
    public void UpdateInfoMode() {
        if (m_currentMode != m_actualMode || m_currentSubMode != m_actualSubMode) {
            if (!Singleton<CoverageManager>.instance.WaitingForIt()) {
                SetActualMode(m_currentMode, m_currentSubMode);
            }
        }
    }

    public override void InitializeProperties(InfoProperties properties) {
        base.InitializeProperties(properties);
        // FindGameObjectWithTag can return null; m_cameraController then stays null, and the null
        // checks in SetActualMode skip every view-mode call.
        GameObject cameraObject = GameObject.FindGameObjectWithTag("MainCamera");

        if (cameraObject != null) {
            m_cameraController = cameraObject.GetComponent<CameraController>();
        }

        // Both the requested and the applied mode are reset so UpdateInfoMode sees no pending
        // change after properties are set up; the open panel is hidden first, while
        // m_currentMode still names it.
        ToggleModeUI(InfoMode.None);
        SetMode(InfoMode.None, SubInfoMode.Default);
        SetActualMode(InfoMode.None, SubInfoMode.Default);
    }

    /// <summary>
    /// Clears the camera reference only when the properties being destroyed are the ones in use, so
    /// destroying a different properties instance leaves the cached controller in place.
    /// </summary>
    public override void DestroyProperties(InfoProperties properties) {
        if (m_properties == properties) {
            m_cameraController = null;
        }

        base.DestroyProperties(properties);
    }

    /// <summary>
    /// After a level loads, both the requested and the applied state go back to None.
    /// SetCurrentMode hides the previous panel and resets coverage, and SetActualMode clears the
    /// overlays at once instead of waiting for UpdateInfoMode.
    /// </summary>
    private void OnLevelLoaded(SimulationManager.UpdateMode mode) {
        SetCurrentMode(InfoMode.None, SubInfoMode.Default);
        SetActualMode(InfoMode.None, SubInfoMode.Default);
    }

    /// <summary>
    /// Rebuilds m_availableInfoViews from m_gameInfoViews each time metadata is ready, then clears
    /// the bits that the owned DLC or the map environment rule out. Each clear uses mask &amp;=
    /// ~(1UL &lt;&lt; n), which leaves every other bit unchanged.
    /// </summary>
    private void OnMetaDataReady() {
        bool snowfall = SteamHelper.IsDLCOwned(SteamHelper.DLC.SnowFallDLC);
        bool naturalDisasters = SteamHelper.IsDLCOwned(SteamHelper.DLC.NaturalDisastersDLC);
        bool eightBits = SteamHelper.IsDLCOwned(SteamHelper.DLC.ParksDLC);
        bool pigs = SteamHelper.IsDLCOwned(SteamHelper.DLC.IndustryDLC);
        bool moonLanding = SteamHelper.IsDLCOwned(SteamHelper.DLC.UrbanDLC);
        // Compared exactly with the string "Winter"; any other environment leaves snow false.
        bool snow = Singleton<SimulationManager>.instance.m_metaData.m_environment == "Winter";
        bool plazas = SteamHelper.IsDLCOwned(SteamHelper.DLC.PlazasAndPromenadesDLC);
        bool financial = SteamHelper.IsDLCOwned(SteamHelper.DLC.FinancialDistrictsDLC);

        m_availableInfoViews = m_gameInfoViews;

        // Snow needs both conditions. With SnowFallDLC owned on a non-winter map, only the Snow
        // bit is cleared, and Heating and Maintenance stay available.
        if (!snow || !snowfall) {
            m_availableInfoViews &= ~(ulong)(1L << (int)InfoMode.Snow);
        }
        if (!snowfall) {
            m_availableInfoViews &= ~(ulong)(1L << (int)InfoMode.Heating);
            m_availableInfoViews &= ~(ulong)(1L << (int)InfoMode.Maintenance);
        }

        // Only these four disaster modes are cleared here; DisasterHazard keeps whatever bit
        // m_gameInfoViews gave it.
        if (!naturalDisasters) {
            m_availableInfoViews &= ~(ulong)(1L << (int)InfoMode.EscapeRoutes);
            m_availableInfoViews &= ~(ulong)(1L << (int)InfoMode.Radio);
            m_availableInfoViews &= ~(ulong)(1L << (int)InfoMode.Destruction);
            m_availableInfoViews &= ~(ulong)(1L << (int)InfoMode.DisasterDetection);
        }

        // eightBits holds ParksDLC ownership, pigs holds IndustryDLC and moonLanding holds
        // UrbanDLC, as assigned above.
        if (!eightBits) {
            m_availableInfoViews &= ~(ulong)(1L << (int)InfoMode.Tours);
            m_availableInfoViews &= ~(ulong)(1L << (int)InfoMode.ParkMaintenance);
        }

        if (!pigs) {
            m_availableInfoViews &= ~(ulong)(1L << (int)InfoMode.Post);
            m_availableInfoViews &= ~(ulong)(1L << (int)InfoMode.Industry);
        }

        if (!moonLanding) {
            m_availableInfoViews &= ~(ulong)(1L << (int)InfoMode.Fishing);
        }

        if (!plazas) {
            m_availableInfoViews &= ~(ulong)(1L << (int)InfoMode.ServicePoint);
        }

        if (!financial) {
            m_availableInfoViews &= ~(ulong)(1L << (int)InfoMode.Financial);
        }
    }

    /// <summary>
    /// Hides the panel of the currently requested mode and shows the panel of the new one by
    /// UIView.library panel name. It does nothing while UIView.library is null. Modes without a
    /// case, such as None, Districts and Underground, hide and show nothing, so switching to None
    /// only hides.
    /// </summary>
    private void ToggleModeUI(InfoMode mode) {
        if (UIView.library != null) {
            // The hide step is skipped when the mode is unchanged, so a repeated call leaves the
            // panel up and runs Show again.
            if (m_currentMode != mode) {
                switch (m_currentMode) {
                    case InfoMode.Health:
                        UIView.library.Hide("HealthInfoViewPanel");
                        break;
                    case InfoMode.Connections:
                        UIView.library.Hide("OutsideConnectionsInfoViewPanel");
                        break;
                    case InfoMode.CrimeRate:
                        UIView.library.Hide("CrimeInfoViewPanel");
                        break;
                    case InfoMode.Density:
                        UIView.library.Hide("PopulationInfoViewPanel");
                        break;
                    case InfoMode.Water:
                        UIView.library.Hide("WaterInfoViewPanel");
                        break;
                    case InfoMode.Heating:
                        UIView.library.Hide("HeatingInfoViewPanel");
                        break;
                    case InfoMode.Pollution:
                        UIView.library.Hide("PollutionInfoViewPanel");
                        break;
                    case InfoMode.NoisePollution:
                        UIView.library.Hide("NoisePollutionInfoViewPanel");
                        break;
                    case InfoMode.Wind:
                        UIView.library.Hide("WindInfoViewPanel");
                        break;
                    case InfoMode.Traffic:
                        UIView.library.Hide("TrafficInfoViewPanel");
                        break;
                    case InfoMode.LandValue:
                        UIView.library.Hide("LandValueInfoViewPanel");
                        break;
                    case InfoMode.NaturalResources:
                        UIView.library.Hide("NaturalResourcesInfoViewPanel");
                        break;
                    case InfoMode.Transport:
                        UIView.library.Hide("PublicTransportInfoViewPanel");
                        break;
                    case InfoMode.Electricity:
                        UIView.library.Hide("ElectricityInfoViewPanel");
                        break;
                    case InfoMode.Happiness:
                        UIView.library.Hide("HappinessInfoViewPanel");
                        break;
                    case InfoMode.Education:
                        UIView.library.Hide("EducationInfoViewPanel");
                        break;
                    case InfoMode.Garbage:
                        UIView.library.Hide("GarbageInfoViewPanel");
                        break;
                    case InfoMode.FireSafety:
                        UIView.library.Hide("FireSafetyInfoViewPanel");
                        break;
                    case InfoMode.Entertainment:
                        UIView.library.Hide("EntertainmentInfoViewPanel");
                        break;
                    case InfoMode.BuildingLevel:
                        UIView.library.Hide("LevelsInfoViewPanel");
                        break;
                    case InfoMode.Maintenance:
                        UIView.library.Hide("RoadMaintenanceInfoViewPanel");
                        break;
                    case InfoMode.Snow:
                        UIView.library.Hide("RoadSnowInfoViewPanel");
                        break;
                    case InfoMode.EscapeRoutes:
                        UIView.library.Hide("EscapeRoutesInfoViewPanel");
                        break;
                    case InfoMode.Radio:
                        UIView.library.Hide("RadioInfoViewPanel");
                        break;
                    case InfoMode.Destruction:
                        UIView.library.Hide("DestructionInfoViewPanel");
                        break;
                    case InfoMode.DisasterDetection:
                        UIView.library.Hide("DisasterDetectionInfoViewPanel");
                        break;
                    case InfoMode.DisasterHazard:
                        UIView.library.Hide("DisasterRiskInfoViewPanel");
                        break;
                    case InfoMode.TerrainHeight:
                        UIView.library.Hide("TerrainHeightInfoViewPanel");
                        break;
                    case InfoMode.TrafficRoutes:
                        UIView.library.Hide("TrafficRoutesInfoViewPanel");
                        break;
                    case InfoMode.Tours:
                        UIView.library.Hide("ToursInfoViewPanel");
                        break;
                    case InfoMode.ParkMaintenance:
                        UIView.library.Hide("ParkMaintenanceInfoViewPanel");
                        break;
                    case InfoMode.Tourism:
                        UIView.library.Hide("TourismInfoViewPanel");
                        break;
                    case InfoMode.Industry:
                        UIView.library.Hide("IndustryInfoViewPanel");
                        break;
                    case InfoMode.Post:
                        UIView.library.Hide("PostInfoViewPanel");
                        break;
                    case InfoMode.Fishing:
                        UIView.library.Hide("FishingInfoViewPanel");
                        break;
                    case InfoMode.ServicePoint:
                        UIView.library.Hide("ServicePointInfoViewPanel");
                        break;
                    case InfoMode.Financial:
                        UIView.library.Hide("FinancialInfoViewPanel");
                        break;
                }
            }
            // Show is called even when the mode did not change. Each panel name here must match
            // the Hide case for the same mode above; otherwise a panel would stay visible after
            // switching away.
            switch (mode) {
                case InfoMode.Health:
                    UIView.library.Show("HealthInfoViewPanel", true, true);
                    break;
                case InfoMode.Connections:
                    UIView.library.Show("OutsideConnectionsInfoViewPanel", true, true);
                    break;
                case InfoMode.CrimeRate:
                    UIView.library.Show("CrimeInfoViewPanel", true, true);
                    break;
                case InfoMode.Density:
                    UIView.library.Show("PopulationInfoViewPanel", true, true);
                    break;
                case InfoMode.Water:
                    UIView.library.Show("WaterInfoViewPanel", true, true);
                    break;
                case InfoMode.Heating:
                    UIView.library.Show("HeatingInfoViewPanel", true, true);
                    break;
                case InfoMode.Pollution:
                    UIView.library.Show("PollutionInfoViewPanel", true, true);
                    break;
                case InfoMode.NoisePollution:
                    UIView.library.Show("NoisePollutionInfoViewPanel", true, true);
                    break;
                case InfoMode.Wind:
                    UIView.library.Show("WindInfoViewPanel", true, true);
                    break;
                case InfoMode.Traffic:
                    UIView.library.Show("TrafficInfoViewPanel", true, true);
                    break;
                case InfoMode.LandValue:
                    UIView.library.Show("LandValueInfoViewPanel", true, true);
                    break;
                case InfoMode.NaturalResources:
                    UIView.library.Show("NaturalResourcesInfoViewPanel", true, true);
                    break;
                case InfoMode.Transport:
                    UIView.library.Show("PublicTransportInfoViewPanel", true, true);
                    break;
                case InfoMode.Electricity:
                    UIView.library.Show("ElectricityInfoViewPanel", true, true);
                    break;
                case InfoMode.Happiness:
                    UIView.library.Show("HappinessInfoViewPanel", true, true);
                    break;
                case InfoMode.Education:
                    UIView.library.Show("EducationInfoViewPanel", true, true);
                    break;
                case InfoMode.Garbage:
                    UIView.library.Show("GarbageInfoViewPanel", true, true);
                    break;
                case InfoMode.Entertainment:
                    UIView.library.Show("EntertainmentInfoViewPanel", true, true);
                    break;
                case InfoMode.FireSafety:
                    UIView.library.Show("FireSafetyInfoViewPanel", true, true);
                    break;
                case InfoMode.BuildingLevel:
                    UIView.library.Show("LevelsInfoViewPanel", true, true);
                    break;
                case InfoMode.Maintenance:
                    UIView.library.Show("RoadMaintenanceInfoViewPanel", true, true);
                    break;
                case InfoMode.Snow:
                    UIView.library.Show("RoadSnowInfoViewPanel", true, true);
                    break;
                case InfoMode.EscapeRoutes:
                    UIView.library.Show("EscapeRoutesInfoViewPanel", true, true);
                    break;
                case InfoMode.Radio:
                    UIView.library.Show("RadioInfoViewPanel", true, true);
                    break;
                case InfoMode.Destruction:
                    UIView.library.Show("DestructionInfoViewPanel", true, true);
                    break;
                case InfoMode.DisasterDetection:
                    UIView.library.Show("DisasterDetectionInfoViewPanel", true, true);
                    break;
                case InfoMode.DisasterHazard:
                    UIView.library.Show("DisasterRiskInfoViewPanel", true, true);
                    break;
                case InfoMode.TerrainHeight:
                    UIView.library.Show("TerrainHeightInfoViewPanel", true, true);
                    break;
                case InfoMode.TrafficRoutes:
                    UIView.library.Show("TrafficRoutesInfoViewPanel", true, true);
                    break;
                case InfoMode.Tours:
                    UIView.library.Show("ToursInfoViewPanel", true, true);
                    break;
                case InfoMode.ParkMaintenance:
                    UIView.library.Show("ParkMaintenanceInfoViewPanel", true, true);
                    break;
                case InfoMode.Tourism:
                    UIView.library.Show("TourismInfoViewPanel", true, true);
                    break;
                case InfoMode.Industry:
                    UIView.library.Show("IndustryInfoViewPanel", true, true);
                    break;
                case InfoMode.Post:
                    UIView.library.Show("PostInfoViewPanel", true, true);
                    break;
                case InfoMode.Fishing:
                    UIView.library.Show("FishingInfoViewPanel", true, true);
                    break;
                case InfoMode.ServicePoint:
                    UIView.library.Show("ServicePointInfoViewPanel", true, true);
                    break;
                case InfoMode.Financial:
                    UIView.library.Show("FinancialInfoViewPanel", true, true);
                    break;
            }
        }
    }

    /// <summary>
    /// Records the request and configures CoverageManager for it. Most modes make the neutral call
    /// with Service.None, Level.None and 300, the same call the default branch makes.
    /// Service-specific views instead pass a service, a sub-service and a level, with 500 or 2000.
    /// Sub-modes are compared by the shared numeric names, so WaterPower here means sub-mode 1 of
    /// whatever mode is active.
    /// </summary>
    private void SetMode(InfoMode mode, SubInfoMode subMode) {
        m_currentMode = mode;
        m_currentSubMode = subMode;

        switch (mode) {
            case InfoMode.Electricity:
                Singleton<CoverageManager>.instance.SetMode(ItemClass.Service.None, ItemClass.SubService.None, ItemClass.SubService.None, ItemClass.Level.None, 300f);
                break;
            case InfoMode.Water:
                Singleton<CoverageManager>.instance.SetMode(ItemClass.Service.None, ItemClass.SubService.None, ItemClass.SubService.None, ItemClass.Level.None, 300f);
                break;
            case InfoMode.CrimeRate:
                // Default (0, Police) selects PoliceDepartment with PoliceDepartmentBank as the
                // third argument. Any other sub-mode, such as Prisons (1), falls back to the
                // neutral call.
                if (subMode == SubInfoMode.Default) {
                    Singleton<CoverageManager>.instance.SetMode(ItemClass.Service.PoliceDepartment, ItemClass.SubService.None, ItemClass.SubService.PoliceDepartmentBank, ItemClass.Level.Level1, 500f);
                }
                else {
                    Singleton<CoverageManager>.instance.SetMode(ItemClass.Service.None, ItemClass.SubService.None, ItemClass.SubService.None, ItemClass.Level.None, 300f);
                }
                break;
            case InfoMode.Health:
                // WaterPower, PipeWater and WindPower stand for 1, 3 and 2 here. DeathCare (1)
                // maps to Level2, ElderCare (3) to Level5 and ChildCare (2) to Level4, while
                // HealthCare (0) and anything else map to Level1.
                if (subMode == SubInfoMode.WaterPower) {
                    Singleton<CoverageManager>.instance.SetMode(ItemClass.Service.HealthCare, ItemClass.SubService.None, ItemClass.SubService.None, ItemClass.Level.Level2, 500f);
                }
                else if (subMode == SubInfoMode.PipeWater) {
                    Singleton<CoverageManager>.instance.SetMode(ItemClass.Service.HealthCare, ItemClass.SubService.None, ItemClass.SubService.None, ItemClass.Level.Level5, 500f);
                }
                else if (subMode == SubInfoMode.WindPower) {
                    Singleton<CoverageManager>.instance.SetMode(ItemClass.Service.HealthCare, ItemClass.SubService.None, ItemClass.SubService.None, ItemClass.Level.Level4, 500f);
                }
                else {
                    Singleton<CoverageManager>.instance.SetMode(ItemClass.Service.HealthCare, ItemClass.SubService.None, ItemClass.SubService.None, ItemClass.Level.Level1, 500f);
                }
                break;
            case InfoMode.Connections:
                Singleton<CoverageManager>.instance.SetMode(ItemClass.Service.None, ItemClass.SubService.None, ItemClass.SubService.None, ItemClass.Level.None, 300f);
                break;
            case InfoMode.Happiness:
                Singleton<CoverageManager>.instance.SetMode(ItemClass.Service.None, ItemClass.SubService.None, ItemClass.SubService.None, ItemClass.Level.None, 300f);
                break;
            case InfoMode.Density:
                Singleton<CoverageManager>.instance.SetMode(ItemClass.Service.None, ItemClass.SubService.None, ItemClass.SubService.None, ItemClass.Level.None, 300f);
                break;
            case InfoMode.Pollution:
                Singleton<CoverageManager>.instance.SetMode(ItemClass.Service.None, ItemClass.SubService.None, ItemClass.SubService.None, ItemClass.Level.None, 300f);
                break;
            case InfoMode.NoisePollution:
                Singleton<CoverageManager>.instance.SetMode(ItemClass.Service.None, ItemClass.SubService.None, ItemClass.SubService.None, ItemClass.Level.None, 300f);
                break;
            case InfoMode.Transport:
                Singleton<CoverageManager>.instance.SetMode(ItemClass.Service.None, ItemClass.SubService.None, ItemClass.SubService.None, ItemClass.Level.None, 300f);
                break;
            case InfoMode.NaturalResources:
                Singleton<CoverageManager>.instance.SetMode(ItemClass.Service.None, ItemClass.SubService.None, ItemClass.SubService.None, ItemClass.Level.None, 300f);
                break;
            case InfoMode.LandValue:
                Singleton<CoverageManager>.instance.SetMode(ItemClass.Service.None, ItemClass.SubService.None, ItemClass.SubService.None, ItemClass.Level.None, 300f);
                break;
            case InfoMode.Districts:
                Singleton<CoverageManager>.instance.SetMode(ItemClass.Service.None, ItemClass.SubService.None, ItemClass.SubService.None, ItemClass.Level.None, 300f);
                break;
            case InfoMode.Wind:
                Singleton<CoverageManager>.instance.SetMode(ItemClass.Service.None, ItemClass.SubService.None, ItemClass.SubService.None, ItemClass.Level.None, 300f);
                break;
            case InfoMode.FireSafety:
                Singleton<CoverageManager>.instance.SetMode(ItemClass.Service.FireDepartment, ItemClass.SubService.None, ItemClass.SubService.None, ItemClass.Level.Level1, 500f);
                break;
            case InfoMode.Entertainment:
                Singleton<CoverageManager>.instance.SetMode(ItemClass.Service.None, ItemClass.SubService.None, ItemClass.SubService.None, ItemClass.Level.None, 300f, true);
                break;
            case InfoMode.Education:
                // HighSchool (1) maps to Level2, University (2) to Level3, ElementarySchool (0) to
                // Level1 and LibraryEducation (4) to Level4. Campus (3) falls to the else branch,
                // which also yields Level3.
                if (subMode == SubInfoMode.WaterPower) {
                    Singleton<CoverageManager>.instance.SetMode(ItemClass.Service.Education, ItemClass.SubService.None, ItemClass.SubService.None, ItemClass.Level.Level2, 500f, true);
                }
                else if (subMode == SubInfoMode.WindPower) {
                    Singleton<CoverageManager>.instance.SetMode(ItemClass.Service.Education, ItemClass.SubService.None, ItemClass.SubService.None, ItemClass.Level.Level3, 500f, true);
                }
                else if (subMode == SubInfoMode.Default) {
                    Singleton<CoverageManager>.instance.SetMode(ItemClass.Service.Education, ItemClass.SubService.None, ItemClass.SubService.None, ItemClass.Level.Level1, 500f, true);
                }
                else if (subMode == SubInfoMode.LibraryEducation) {
                    Singleton<CoverageManager>.instance.SetMode(ItemClass.Service.Education, ItemClass.SubService.None, ItemClass.SubService.None, ItemClass.Level.Level4, 500f, true);
                }
                else {
                    Singleton<CoverageManager>.instance.SetMode(ItemClass.Service.Education, ItemClass.SubService.None, ItemClass.SubService.None, ItemClass.Level.Level3, 500f, true);
                }
                break;
            case InfoMode.BuildingLevel:
                Singleton<CoverageManager>.instance.SetMode(ItemClass.Service.None, ItemClass.SubService.None, ItemClass.SubService.None, ItemClass.Level.None, 300f);
                break;
            case InfoMode.Traffic:
                Singleton<CoverageManager>.instance.SetMode(ItemClass.Service.None, ItemClass.SubService.None, ItemClass.SubService.None, ItemClass.Level.None, 300f);
                break;
            case InfoMode.Garbage:
                Singleton<CoverageManager>.instance.SetMode(ItemClass.Service.Garbage, ItemClass.SubService.None, ItemClass.SubService.None, ItemClass.Level.None, 2000f);
                break;
            case InfoMode.TerrainHeight:
                Singleton<CoverageManager>.instance.SetMode(ItemClass.Service.None, ItemClass.SubService.None, ItemClass.SubService.None, ItemClass.Level.None, 300f);
                break;
            case InfoMode.Heating:
                Singleton<CoverageManager>.instance.SetMode(ItemClass.Service.None, ItemClass.SubService.None, ItemClass.SubService.None, ItemClass.Level.None, 300f);
                break;
            case InfoMode.Maintenance:
                // Only Default (0, MaintenanceDepots) requests Road coverage at Level2;
                // RoadCondition (1) uses the neutral call. The Snow case below has the same shape,
                // with Level4.
                if (subMode == SubInfoMode.Default) {
                    Singleton<CoverageManager>.instance.SetMode(ItemClass.Service.Road, ItemClass.SubService.None, ItemClass.SubService.None, ItemClass.Level.Level2, 2000f);
                }
                else {
                    Singleton<CoverageManager>.instance.SetMode(ItemClass.Service.None, ItemClass.SubService.None, ItemClass.SubService.None, ItemClass.Level.None, 300f);
                }
                break;
            case InfoMode.Snow:
                if (subMode == SubInfoMode.Default) {
                    Singleton<CoverageManager>.instance.SetMode(ItemClass.Service.Road, ItemClass.SubService.None, ItemClass.SubService.None, ItemClass.Level.Level4, 2000f);
                }
                else {
                    Singleton<CoverageManager>.instance.SetMode(ItemClass.Service.None, ItemClass.SubService.None, ItemClass.SubService.None, ItemClass.Level.None, 300f);
                }
                break;
            case InfoMode.EscapeRoutes:
                Singleton<CoverageManager>.instance.SetMode(ItemClass.Service.Disaster, ItemClass.SubService.None, ItemClass.SubService.None, ItemClass.Level.Level4, 500f, true);
                break;
            case InfoMode.Radio:
                Singleton<CoverageManager>.instance.SetMode(ItemClass.Service.None, ItemClass.SubService.None, ItemClass.SubService.None, ItemClass.Level.None, 300f);
                break;
            case InfoMode.Destruction:
                Singleton<CoverageManager>.instance.SetMode(ItemClass.Service.Disaster, ItemClass.SubService.None, ItemClass.SubService.None, ItemClass.Level.Level2, 2000f);
                break;
            case InfoMode.DisasterDetection:
                Singleton<CoverageManager>.instance.SetMode(ItemClass.Service.None, ItemClass.SubService.None, ItemClass.SubService.None, ItemClass.Level.None, 300f);
                break;
            case InfoMode.DisasterHazard:
                Singleton<CoverageManager>.instance.SetMode(ItemClass.Service.None, ItemClass.SubService.None, ItemClass.SubService.None, ItemClass.Level.None, 300f);
                break;
            case InfoMode.TrafficRoutes:
                Singleton<CoverageManager>.instance.SetMode(ItemClass.Service.None, ItemClass.SubService.None, ItemClass.SubService.None, ItemClass.Level.None, 300f);
                break;
            case InfoMode.Underground:
                Singleton<CoverageManager>.instance.SetMode(ItemClass.Service.None, ItemClass.SubService.None, ItemClass.SubService.None, ItemClass.Level.None, 300f);
                break;
            case InfoMode.Tours:
                Singleton<CoverageManager>.instance.SetMode(ItemClass.Service.None, ItemClass.SubService.None, ItemClass.SubService.None, ItemClass.Level.None, 300f);
                break;
            case InfoMode.ParkMaintenance:
                Singleton<CoverageManager>.instance.SetMode(ItemClass.Service.Beautification, ItemClass.SubService.BeautificationParks, ItemClass.SubService.None, ItemClass.Level.Level2, 2000f);
                break;
            case InfoMode.Tourism:
                Singleton<CoverageManager>.instance.SetMode(ItemClass.Service.None, ItemClass.SubService.None, ItemClass.SubService.None, ItemClass.Level.None, 300f);
                break;
            case InfoMode.Post:
                Singleton<CoverageManager>.instance.SetMode(ItemClass.Service.PublicTransport, ItemClass.SubService.PublicTransportPost, ItemClass.SubService.None, ItemClass.Level.Level2, 500f);
                break;
            case InfoMode.Industry:
                Singleton<CoverageManager>.instance.SetMode(ItemClass.Service.None, ItemClass.SubService.None, ItemClass.SubService.None, ItemClass.Level.None, 300f);
                break;
            case InfoMode.Fishing:
                Singleton<CoverageManager>.instance.SetMode(ItemClass.Service.None, ItemClass.SubService.None, ItemClass.SubService.None, ItemClass.Level.None, 300f);
                break;
            case InfoMode.ServicePoint:
                Singleton<CoverageManager>.instance.SetMode(ItemClass.Service.ServicePoint, ItemClass.SubService.None, ItemClass.SubService.None, ItemClass.Level.None, 300f);
                break;
            case InfoMode.Financial:
                // Default (0) gives the neutral call, and WaterPower (1, FinancialBank) asks for
                // PoliceDepartment with the PoliceDepartmentBank sub-service. Any other sub-mode
                // makes no CoverageManager call, so the previous coverage setting stays.
                if (subMode == SubInfoMode.Default) {
                    Singleton<CoverageManager>.instance.SetMode(ItemClass.Service.None, ItemClass.SubService.None, ItemClass.SubService.None, ItemClass.Level.None, 300f);
                }
                else if (subMode == SubInfoMode.WaterPower) {
                    Singleton<CoverageManager>.instance.SetMode(ItemClass.Service.PoliceDepartment, ItemClass.SubService.PoliceDepartmentBank, ItemClass.SubService.None, ItemClass.Level.None, 500f);
                }
                break;
            // Covers None and every value without its own case; the request has already been
            // recorded above in either case.
            default:
                Singleton<CoverageManager>.instance.SetMode(ItemClass.Service.None, ItemClass.SubService.None, ItemClass.SubService.None, ItemClass.Level.None, 300f);
                break;
        }
    }

    /// <summary>
    /// Applies a mode: it records the mode as actual, computes a fixed set of overlay flags, pushes
    /// every flag to its manager, toggles shader keywords and then raises EventInfoModeChanged.
    /// Each local starts off or empty, and only the active mode's case turns some on, so every call
    /// fully overwrites what the previous mode enabled. A new overlay must be reset here, set in a
    /// case and pushed below.
    /// </summary>
    private void SetActualMode(InfoMode mode, SubInfoMode subMode) {
        m_actualMode = mode;
        m_actualSubMode = subMode;
        ImmaterialResourceManager.Resource resourceVisible = ImmaterialResourceManager.Resource.None;
        int disasterVisible = 0;
        bool showElectricity = false;
        bool showWater = false;
        bool heatingEnable = false;
        bool showWaterPollution = false;
        bool flowingWater = false;
        bool flowingWaterPollution = false;
        bool showDistricts = false;
        bool lightTerrain = false;
        bool showParks = false;
        DistrictPark.ParkGroup parkMask = DistrictPark.ParkGroup.None;
        int lineMask = 0;
        bool tunnelView = false;
        int naturalMask = 0;
        bool showRenewable = false;
        bool showRenewableB = false;
        bool showFireSafety = false;
        bool transparentWater = false;
        bool showDirections = false;
        bool showPaths = false;
        bool showPathsB = false;
        bool fishStocks = false;

        // The refresh runs before any color or keyword changes and is skipped when no
        // DayNightProperties instance exists.
        DayNightProperties properties = DayNightProperties.instance;

        if (properties != null) {
            properties.Refresh();
        }

        // None returns the camera to the normal view, sets all four info colors to the neutral
        // color and swaps INFOMODE_ON for INFOMODE_OFF; every flag keeps its default. None never
        // sets a visited bit.
        if (mode == InfoMode.None) {
            if (m_cameraController != null) {
                m_cameraController.SetViewMode(CameraController.ViewMode.Normal);
            }

            if (m_properties != null) {
                Shader.SetGlobalColor("_InfoCurrentColor", m_properties.m_neutralColor.linear);
                Shader.SetGlobalColor("_InfoCurrentColorB", m_properties.m_neutralColor.linear);
                Shader.SetGlobalColor("_InfoTargetColor", m_properties.m_neutralColor.linear);
                Shader.SetGlobalColor("_InfoNegativeColor", m_properties.m_neutralColor.linear);
            }

            Shader.EnableKeyword("INFOMODE_OFF");
            Shader.DisableKeyword("INFOMODE_ON");
        }
        else {
            if (m_cameraController != null) {
                m_cameraController.SetViewMode(CameraController.ViewMode.Info);
            }

            // Colors come from m_modeProperties indexed by the enum value, so that array needs an
            // entry at every InfoMode value that can be applied; for example, Financial reads
            // index 39.
            if (m_properties != null) {
                Shader.SetGlobalColor("_InfoCurrentColor", m_properties.m_modeProperties[(int)mode].m_activeColor.linear);
                Shader.SetGlobalColor("_InfoCurrentColorB", m_properties.m_modeProperties[(int)mode].m_activeColorB.linear);
                Shader.SetGlobalColor("_InfoTargetColor", m_properties.m_modeProperties[(int)mode].m_targetColor.linear);
                Shader.SetGlobalColor("_InfoNegativeColor", m_properties.m_modeProperties[(int)mode].m_negativeColor.linear);
            }

            // Marks the mode as visited. The achievement check runs only the first time a mode's
            // bit is added, and it passes when every available bit is also visited. For example,
            // with available bits 1 and 2 and only bit 1 visited, applying mode 2 covers both, so
            // the test passes unless the save's metadata disables achievements. Visited bits
            // outside the available mask do not affect the test.
            ulong versions = m_visitedInfoViews | (ulong)(1L << (int)mode);

            if (m_visitedInfoViews != versions) {
                m_visitedInfoViews = versions;

                if ((versions & m_availableInfoViews) == m_availableInfoViews && Singleton<SimulationManager>.instance.m_metaData.m_disableAchievements != SimulationMetaData.MetaBool.True) {
                    SteamHelper.UnlockAchievement("WellInformed");
                }
            }

            Shader.EnableKeyword("INFOMODE_ON");
            Shader.DisableKeyword("INFOMODE_OFF");

            // Empty cases such as CrimeRate or Health apply only the mode colors, with coverage
            // already set by SetMode, and leave every overlay flag off.
            switch (mode) {
                case InfoMode.Electricity:
                    showElectricity = true;

                    // Sub-mode 1 (WaterPower) turns on flowing water and topography. Sub-mode 2
                    // (WindPower) adds the wind overlay, which together with showElectricity
                    // enables all three electricity keywords below.
                    if (subMode == SubInfoMode.WaterPower) {
                        flowingWater = true;
                        lightTerrain = true;
                    }
                    else if (subMode == SubInfoMode.WindPower) {
                        showRenewable = true;
                    }

                    break;
                // Water always shows the water map and water pollution. Default (0) adds flowing
                // water, 1 adds flowing water plus flowing pollution, and 2 (GroundWater) sets
                // showRenewableB, which selects INFOMODE_GROUNDWATER below.
                case InfoMode.Water:
                    showWater = true;
                    showWaterPollution = true;

                    if (subMode == SubInfoMode.WaterPower) {
                        flowingWater = true;
                        flowingWaterPollution = true;
                    }
                    else if (subMode == SubInfoMode.WindPower) {
                        showRenewableB = true;
                    }
                    else if (subMode == SubInfoMode.Default) {
                        flowingWater = true;
                    }

                    break;
                case InfoMode.CrimeRate:
                    break;
                case InfoMode.Health:
                    break;
                case InfoMode.Connections:
                    break;
                case InfoMode.Happiness:
                    break;
                case InfoMode.Density:
                    break;
                case InfoMode.Pollution:
                    // Pollution makes the water map visible through showWaterPollution but leaves
                    // showWater off, so showRenewableB selects INFOMODE_POLLUTION below.
                    // flowingWaterPollution is set without flowingWater, so both flowing-water
                    // keywords end up disabled.
                    showWaterPollution = true;
                    showRenewableB = true;
                    flowingWaterPollution = true;
                    break;
                case InfoMode.NoisePollution:
                    resourceVisible = ImmaterialResourceManager.Resource.NoisePollution;
                    break;
                case InfoMode.Transport:
                    // The lineMask values are handed to TransportManager.LinesVisible as given.
                    // Any non-zero value also enables INFOMODE_TRANSPORT below.
                    lineMask = -35969;

                    tunnelView = true;
                    showDirections = true;

                    if (subMode == SubInfoMode.WaterPower) {
                        flowingWater = true;
                    }

                    // With sub-mode 1 and AirportDLC owned, the airport park group is also shown;
                    // without the DLC, sub-mode 1 only adds flowing water.
                    if (SteamHelper.IsDLCOwned(SteamHelper.DLC.AirportDLC) && subMode == SubInfoMode.WaterPower) {
                        showParks = true;
                        parkMask = DistrictPark.ParkGroup.Airport;
                    }
                    break;
                case InfoMode.NaturalResources:
                    // 15 sets all four bits tested below, so every component of
                    // _NaturalResourceMask becomes 1.
                    naturalMask = 15;
                    break;
                case InfoMode.LandValue:
                    resourceVisible = ImmaterialResourceManager.Resource.LandValue;
                    break;
                case InfoMode.Districts:
                    showDistricts = true;
                    break;
                case InfoMode.Wind:
                    showRenewable = true;
                    break;
                case InfoMode.FireSafety:
                    // FireSafety sets both a resource and showFireSafety. The keyword logic below
                    // lets INFOMODE_FIRE_SAFETY win and turns INFOMODE_IMMATERIAL off.
                    resourceVisible = ImmaterialResourceManager.Resource.FirewatchCoverage;
                    showFireSafety = true;
                    break;
                case InfoMode.Entertainment:
                    // Sub-modes 0, 2 and 4 (Monuments, ParkAreas, SportArenas) show ParkLife park
                    // areas; 1 and 3 leave parks hidden.
                    if (subMode == SubInfoMode.Default || subMode == SubInfoMode.WindPower || subMode == SubInfoMode.LibraryEducation) {
                        showParks = true;
                        parkMask = DistrictPark.ParkGroup.ParkLife;
                    }
                    break;
                case InfoMode.Education:
                    // Sub-modes 3 (Campus) and 2 (University) show campus areas, and only when
                    // CampusDLC is owned.
                    if (subMode == SubInfoMode.PipeWater || subMode == SubInfoMode.WindPower) {
                        if (SteamHelper.IsDLCOwned(SteamHelper.DLC.CampusDLC)) {
                            showParks = true;
                            parkMask = DistrictPark.ParkGroup.Campus;
                        }
                    }
                    break;
                case InfoMode.BuildingLevel:
                    break;
                case InfoMode.Traffic:
                    tunnelView = true;
                    showDirections = true;
                    break;
                case InfoMode.Garbage:
                    if (subMode == SubInfoMode.WaterPower) {
                        flowingWater = true;
                        flowingWaterPollution = true;
                    }
                    break;
                case InfoMode.TerrainHeight:
                    lightTerrain = true;
                    transparentWater = true;
                    break;
                case InfoMode.Heating:
                    heatingEnable = true;
                    break;
                case InfoMode.EscapeRoutes:
                    lineMask = 128;
                    tunnelView = true;
                    showDirections = true;
                    break;
                case InfoMode.Radio:
                    resourceVisible = ImmaterialResourceManager.Resource.RadioCoverage;
                    break;
                case InfoMode.Destruction:
                    break;
                case InfoMode.DisasterDetection:
                    // Default (0) shows flowing water and earthquake coverage, 1 shows only
                    // flowing water, and 2 shows only earthquake coverage; other sub-modes show
                    // neither.
                    if (subMode == SubInfoMode.Default) {
                        flowingWater = true;
                        resourceVisible = ImmaterialResourceManager.Resource.EarthquakeCoverage;
                    }
                    else if (subMode == SubInfoMode.WaterPower) {
                        flowingWater = true;
                    }
                    else if (subMode == SubInfoMode.WindPower) {
                        resourceVisible = ImmaterialResourceManager.Resource.EarthquakeCoverage;
                    }
                    break;
                case InfoMode.DisasterHazard:
                    // Each hazard sub-mode becomes one bit: FloodHazard (0) gives 1 and
                    // ForestFireHazard (6) gives 64. C# masks an int shift count to five bits, so
                    // None (-1) yields 1 << 31, which is still non-zero and enables the hazard
                    // keyword.
                    disasterVisible = 1 << (int)subMode;
                    break;
                case InfoMode.TrafficRoutes:
                    // Tunnels are visible for every sub-mode. Default shows the path visualizer
                    // paths, 1 shows direction arrows and 2 shows the NetAdjust path.
                    tunnelView = true;

                    if (subMode == SubInfoMode.Default) {
                        showPaths = true;
                    }
                    else if (subMode == SubInfoMode.WaterPower) {
                        showDirections = true;
                    }
                    else if (subMode == SubInfoMode.WindPower) {
                        showPathsB = true;
                    }
                    break;
                case InfoMode.Underground:
                    // Default (0, UndergroundTunnels) shows tunnels. Sub-mode 1 sets
                    // showWaterPollution, which makes the water map visible below.
                    if (subMode == SubInfoMode.Default) {
                        tunnelView = true;
                    }
                    else if (subMode == SubInfoMode.WaterPower) {
                        showWaterPollution = true;
                    }
                    break;
                case InfoMode.Tours:
                    resourceVisible = ImmaterialResourceManager.Resource.Attractiveness;
                    lineMask = 3072;
                    tunnelView = true;
                    showDirections = true;
                    break;
                case InfoMode.Tourism:
                    break;
                case InfoMode.Post:
                    break;
                case InfoMode.Industry:
                    // Each sub-mode maps to a single bit: 1 (Farming) gives 1, 0 (Forestry) 2, 2
                    // (Ore) 4 and 3 (Oil) 8, and each bit lights one component of
                    // _NaturalResourceMask. Industry park areas are shown for every sub-mode.
                    if (subMode == SubInfoMode.WaterPower) {
                        naturalMask = 1;
                    }
                    else if (subMode == SubInfoMode.Default) {
                        naturalMask = 2;
                    }
                    else if (subMode == SubInfoMode.WindPower) {
                        naturalMask = 4;
                    }
                    else if (subMode == SubInfoMode.PipeWater) {
                        naturalMask = 8;
                    }

                    showParks = true;
                    parkMask = DistrictPark.ParkGroup.Industry;
                    break;
                case InfoMode.Fishing:
                    // Default shows fish stocks, and 1 shows flowing water with pollution. The
                    // same line mask is set for every sub-mode.
                    if (subMode == SubInfoMode.Default) {
                        fishStocks = true;
                    }
                    else if (subMode == SubInfoMode.WaterPower) {
                        flowingWater = true;
                        flowingWaterPollution = true;
                    }

                    lineMask = 32768;
                    break;
                case InfoMode.ServicePoint:
                    // Pedestrian zone areas are shown only when PlazasAndPromenadesDLC is owned.
                    if (SteamHelper.IsDLCOwned(SteamHelper.DLC.PlazasAndPromenadesDLC)) {
                        showParks = true;
                        parkMask = DistrictPark.ParkGroup.PedestrianZone;
                    }
                    break;
                case InfoMode.Financial:
                    // TaxBonus is shown only for Default with FinancialDistrictsDLC owned.
                    // Sub-mode 1 (FinancialBank) leaves every flag off here.
                    if (SteamHelper.IsDLCOwned(SteamHelper.DLC.FinancialDistrictsDLC) && subMode == SubInfoMode.Default) {
                        resourceVisible = ImmaterialResourceManager.Resource.TaxBonus;
                    }
                    break;
            }
        }

        // Pushes every computed flag, defaults included, to its manager, so overlays from the
        // previous mode are switched off. The water map is visible when either showWater or
        // showWaterPollution is set. The building, segment and node color updates come after all
        // the setters.
        Singleton<ImmaterialResourceManager>.instance.ResourceMapVisible = resourceVisible;
        Singleton<DisasterManager>.instance.HazardMapVisible = disasterVisible;
        Singleton<ElectricityManager>.instance.ElectricityMapVisible = showElectricity;
        Singleton<WaterManager>.instance.WaterMapVisible = showWater || showWaterPollution;
        Singleton<WaterManager>.instance.HeatingMapVisible = heatingEnable;
        Singleton<DistrictManager>.instance.DistrictsInfoVisible = showDistricts;
        Singleton<DistrictManager>.instance.ParksInfoVisible = showParks;
        Singleton<DistrictManager>.instance.ParkGroupsInfoVisible = parkMask;
        Singleton<TransportManager>.instance.TunnelsVisibleInfo = tunnelView;
        Singleton<TransportManager>.instance.LinesVisible = lineMask;
        Singleton<WeatherManager>.instance.WindMapVisible = showRenewable;
        Singleton<TerrainManager>.instance.RenderTopographyInfo = lightTerrain;
        Singleton<TerrainManager>.instance.TransparentWater = transparentWater;
        Singleton<NetManager>.instance.RenderDirectionArrowsInfo = showDirections;
        Singleton<NetManager>.instance.PathVisualizer.PathsVisible = showPaths;
        Singleton<NetManager>.instance.NetAdjust.PathVisible = showPathsB;
        Singleton<BuildingManager>.instance.UpdateBuildingColors();
        Singleton<NetManager>.instance.UpdateSegmentColors();
        Singleton<NetManager>.instance.UpdateNodeColors();

        // Keywords are set in groups, and each branch sets every keyword of its group, so none is
        // left over from an earlier mode. Electricity with sub-mode 2 enables ELECTRICITY,
        // WINDPOWER and WIND, while the Wind mode alone enables only WIND.
        if (showElectricity && showRenewable) {
            Shader.EnableKeyword("INFOMODE_ELECTRICITY");
            Shader.EnableKeyword("INFOMODE_WINDPOWER");
            Shader.EnableKeyword("INFOMODE_WIND");
        }
        else if (showElectricity) {
            Shader.EnableKeyword("INFOMODE_ELECTRICITY");
            Shader.DisableKeyword("INFOMODE_WINDPOWER");
            Shader.DisableKeyword("INFOMODE_WIND");
        }
        else if (showRenewable) {
            Shader.DisableKeyword("INFOMODE_ELECTRICITY");
            Shader.DisableKeyword("INFOMODE_WINDPOWER");
            Shader.EnableKeyword("INFOMODE_WIND");
        }
        else {
            Shader.DisableKeyword("INFOMODE_ELECTRICITY");
            Shader.DisableKeyword("INFOMODE_WINDPOWER");
            Shader.DisableKeyword("INFOMODE_WIND");
        }

        // Water power needs both flags, which only Electricity with sub-mode 1 sets; flowing water
        // from Water or Garbage alone leaves it off.
        if (showElectricity && flowingWater) {
            Shader.EnableKeyword("INFOMODE_WATERPOWER");
        }
        else {
            Shader.DisableKeyword("INFOMODE_WATERPOWER");
        }

        // Heating enables INFOMODE_WATER through heatingEnable even though showWater is off.
        // GROUNDWATER needs both showWater and showRenewableB, which only Water with sub-mode 2
        // provides.
        if (showWater && showRenewableB) {
            Shader.EnableKeyword("INFOMODE_WATER");
            Shader.EnableKeyword("INFOMODE_GROUNDWATER");
            Shader.DisableKeyword("INFOMODE_POLLUTION");
        }
        else if (showWater || heatingEnable) {
            Shader.EnableKeyword("INFOMODE_WATER");
            Shader.DisableKeyword("INFOMODE_GROUNDWATER");
            Shader.DisableKeyword("INFOMODE_POLLUTION");
        }
        else if (showRenewableB) {
            Shader.DisableKeyword("INFOMODE_WATER");
            Shader.DisableKeyword("INFOMODE_GROUNDWATER");
            Shader.EnableKeyword("INFOMODE_POLLUTION");
        }
        else {
            Shader.DisableKeyword("INFOMODE_WATER");
            Shader.DisableKeyword("INFOMODE_GROUNDWATER");
            Shader.DisableKeyword("INFOMODE_POLLUTION");
        }

        // INFOMODE_FLOWING_WATER_POLLUTION is only enabled together with INFOMODE_FLOWING_WATER;
        // pollution without flowing water disables both.
        if (flowingWater && flowingWaterPollution) {
            Shader.EnableKeyword("INFOMODE_FLOWING_WATER_POLLUTION");
            Shader.EnableKeyword("INFOMODE_FLOWING_WATER");
        }
        else if (flowingWater) {
            Shader.DisableKeyword("INFOMODE_FLOWING_WATER_POLLUTION");
            Shader.EnableKeyword("INFOMODE_FLOWING_WATER");
        }
        else {
            Shader.DisableKeyword("INFOMODE_FLOWING_WATER_POLLUTION");
            Shader.DisableKeyword("INFOMODE_FLOWING_WATER");
        }

        // Fire safety takes precedence, so a mode setting both a resource and showFireSafety never
        // gets INFOMODE_IMMATERIAL.
        if (showFireSafety) {
            Shader.EnableKeyword("INFOMODE_FIRE_SAFETY");
            Shader.DisableKeyword("INFOMODE_IMMATERIAL");
        }
        else if (resourceVisible != ImmaterialResourceManager.Resource.None) {
            Shader.DisableKeyword("INFOMODE_FIRE_SAFETY");
            Shader.EnableKeyword("INFOMODE_IMMATERIAL");
        }
        else {
            Shader.DisableKeyword("INFOMODE_FIRE_SAFETY");
            Shader.DisableKeyword("INFOMODE_IMMATERIAL");
        }

        if (showDistricts) {
            Shader.EnableKeyword("INFOMODE_DISTRICTS");
        }
        else {
            Shader.DisableKeyword("INFOMODE_DISTRICTS");
        }

        // Any non-zero line mask, negative ones included, enables the transport keyword.
        if (lineMask != 0) {
            Shader.EnableKeyword("INFOMODE_TRANSPORT");
        }
        else {
            Shader.DisableKeyword("INFOMODE_TRANSPORT");
        }

        // Each of the four mask bits becomes one 0 or 1 component; for example, naturalMask 4
        // gives (0, 0, 1, 0). The vector is written only when a mask is set, so the global keeps
        // its last value while the keyword is off.
        if (naturalMask != 0) {
            Shader.EnableKeyword("INFOMODE_NATURAL");
            Vector4 vector;
            vector.x = (naturalMask & 1) != 0 ? 1f : 0f;
            vector.y = (naturalMask & 2) != 0 ? 1f : 0f;
            vector.z = (naturalMask & 4) != 0 ? 1f : 0f;
            vector.w = (naturalMask & 8) != 0 ? 1f : 0f;
            Shader.SetGlobalVector("_NaturalResourceMask", vector);
        }
        else {
            Shader.DisableKeyword("INFOMODE_NATURAL");
        }

        // The airport terrain keyword tests only sub-mode 1 with lightTerrain set, so both
        // TerrainHeight and Electricity with sub-mode 1 enable it.
        if (lightTerrain) {
            Shader.EnableKeyword("INFOMODE_TERRAIN");

            if (subMode == SubInfoMode.WaterPower) {
                Shader.EnableKeyword("INFOMODE_AIRPORT_TERRAIN");
            }
            else {
                Shader.DisableKeyword("INFOMODE_AIRPORT_TERRAIN");
            }
        }
        else {
            Shader.DisableKeyword("INFOMODE_AIRPORT_TERRAIN");
            Shader.DisableKeyword("INFOMODE_TERRAIN");
        }

        if (disasterVisible != 0) {
            Shader.EnableKeyword("INFOMODE_DISASTER_HAZARD");
        }
        else {
            Shader.DisableKeyword("INFOMODE_DISASTER_HAZARD");
        }

        if (fishStocks) {
            Shader.EnableKeyword("INFOMODE_FISH");
        }
        else {
            Shader.DisableKeyword("INFOMODE_FISH");
        }

        // Raised last, after every manager and keyword reflects the new mode. Handlers receive the
        // applied pair, which equals CurrentMode and CurrentSubMode.
        if (EventInfoModeChanged != null) {
            EventInfoModeChanged(m_actualMode, m_actualSubMode);
        }
    }

    /// <summary>
    /// Clears visited views only for games started from a map or a scenario; other update modes
    /// keep what Data loaded.
    /// </summary>
    public override void UpdateData(SimulationManager.UpdateMode mode) {
        Singleton<LoadingManager>.instance.m_loadingProfilerSimulation.BeginLoading("InfoManager.UpdateData");
        base.UpdateData(mode);

        if (mode == SimulationManager.UpdateMode.NewGameFromMap || mode == SimulationManager.UpdateMode.NewGameFromScenario) {
            m_visitedInfoViews = 0L;
        }

        Singleton<LoadingManager>.instance.m_loadingProfilerSimulation.EndLoading();
    }

    /// <summary>
    /// Adds a fresh Data container. It holds no state of its own and reads and writes the
    /// singleton's fields during serialization.
    /// </summary>
    public override void GetData(FastList<IDataContainer> data) {
        base.GetData(data);
        data.Add(new Data());
    }

    /// <summary>
    /// These explicit interface members forward to the base class methods of the same names.
    /// </summary>
    string ISimulationManager.GetName() {
        return GetName();
    }

    ThreadProfiler ISimulationManager.GetSimulationProfiler() {
        return GetSimulationProfiler();
    }

    void ISimulationManager.SimulationStep(int subStep) {
        SimulationStep(subStep);
    }

    /// <summary>
    /// Save container for the visited-views mask. It reaches the manager through
    /// Singleton&lt;InfoManager&gt;.instance, so that singleton must exist whenever data is
    /// serialized or loaded.
    /// </summary>
    public class Data : IDataContainer {
        public void Serialize(DataSerializer s) {
            Singleton<LoadingManager>.instance.m_loadingProfilerSimulation.BeginSerialize(s, "InfoManager");
            InfoManager instance = Singleton<InfoManager>.instance;
            // Always writes all 64 bits.
            s.WriteULong64(instance.m_visitedInfoViews);
            Singleton<LoadingManager>.instance.m_loadingProfilerSimulation.EndSerialize(s, "InfoManager");
        }

        public void Deserialize(DataSerializer s) {
            Singleton<LoadingManager>.instance.m_loadingProfilerSimulation.BeginDeserialize(s, "InfoManager");
            InfoManager instance = Singleton<InfoManager>.instance;

            // Saves at or above this serializer version store 64 bits, and older ones store 32. An
            // older save fills only the low bits, so modes from Tours (32) upward load as
            // unvisited.
            if (s.version >= 110003u) {
                instance.m_visitedInfoViews = s.ReadULong64();
            }
            else {
                instance.m_visitedInfoViews = s.ReadUInt32();
            }

            Singleton<LoadingManager>.instance.m_loadingProfilerSimulation.EndDeserialize(s, "InfoManager");
        }

        /// <summary>
        /// Only opens and closes a profiler section; no state is adjusted after loading.
        /// </summary>
        public void AfterDeserialize(DataSerializer s) {
            Singleton<LoadingManager>.instance.m_loadingProfilerSimulation.BeginAfterDeserialize(s, "InfoManager");
            Singleton<LoadingManager>.instance.m_loadingProfilerSimulation.EndAfterDeserialize(s, "InfoManager");
        }
    }
}
