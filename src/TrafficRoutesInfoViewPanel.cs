/*
 * Lets the player choose which kinds of traveller appear in the traffic routes view, and keeps the
 * tabstrip in step with InfoManager's sub-mode. The show* properties keep no state of their own:
 * each one reads or writes a flag on NetManager's PathVisualizer. Start turns every flag on. It
 * then finds the six checkboxes, ticks them to match, and wires each one to its flag. Each level
 * load sets the asset-editor flag, enables or disables two buttons, and colours each checkbox's
 * swatch from InfoManager's route colours.
 */
using ColossalFramework;
using ColossalFramework.Globalization;
using ColossalFramework.Threading;
using ColossalFramework.UI;
using UnityEngine;
 
public class TrafficRoutesInfoViewPanel : InfoViewPanel
{
	/// <summary>
	/// Set in OnLevelLoaded. While it is true, UpdatePanel holds the view on tab index 1.
	/// </summary>
	private bool m_isAssetEditor;

	private UICheckBox m_PedestrianCheckBox;

	private UICheckBox m_CyclistCheckBox;

	private UICheckBox m_PrivateVehicleCheckBox;

	private UICheckBox m_PublicTransportCheckBox;

	private UICheckBox m_TrucksCheckBox;

	private UICheckBox m_CityServiceCheckBox;

	/// <summary>
	/// Assigned in Start and exposed through the static instance property. It stays null until a
	/// panel has started.
	/// </summary>
	private static TrafficRoutesInfoViewPanel m_instance;


    /// <summary>
    /// Setting this writes straight to the shared PathVisualizer, so the change reaches every
    /// reader of that flag, not only this panel.
    /// </summary>
    public bool showPedestrians
    {
        get { return Singleton<NetManager>.instance.PathVisualizer.showPedestrians; }
        set { Singleton<NetManager>.instance.PathVisualizer.showPedestrians = value; }
    }


    public bool showCyclists
    {
        get { return Singleton<NetManager>.instance.PathVisualizer.showCyclists; }
        set { Singleton<NetManager>.instance.PathVisualizer.showCyclists = value; }
    }


    public bool showPrivateVehicles
    {
        get { return Singleton<NetManager>.instance.PathVisualizer.showPrivateVehicles; }
        set { Singleton<NetManager>.instance.PathVisualizer.showPrivateVehicles = value; }
    }


    public bool showPublicTransport
    {
        get { return Singleton<NetManager>.instance.PathVisualizer.showPublicTransport; }
        set { Singleton<NetManager>.instance.PathVisualizer.showPublicTransport = value; }
    }


    public bool showTrucks
    {
        get { return Singleton<NetManager>.instance.PathVisualizer.showTrucks; }
        set { Singleton<NetManager>.instance.PathVisualizer.showTrucks = value; }
    }


    public bool showCityServiceVehicles
    {
        get { return Singleton<NetManager>.instance.PathVisualizer.showCityServiceVehicles; }
        set { Singleton<NetManager>.instance.PathVisualizer.showCityServiceVehicles = value; }
    }


    protected override void Start()
    {
        base.Start();
        // Every flag is switched on here, and InitCheckBoxes ticks every box, so the visualizer
        // and the UI start out agreeing.
        showPedestrians = true;
        showCyclists = true;
        showPrivateVehicles = true;
        showPublicTransport = true;
        showCityServiceVehicles = true;
        showTrucks = true;
        this.m_Tabstrip.eventSelectedIndexChanged += delegate (UIComponent sender, int id)
        {
            if (Singleton<InfoManager>.exists)
            {
                // The override flag is raised only when the chosen tab differs from InfoManager's
                // pending sub-mode. When UpdatePanel sets the tab to match NextSubMode, the flag
                // stays unchanged.
                if (id != (int)Singleton<InfoManager>.instance.NextSubMode)
                {
                    ToolBase.OverrideInfoMode = true;
                }
                // The tab index is cast straight to SubInfoMode, so tab order must match the enum
                // values.
                Singleton<InfoManager>.instance.SetCurrentMode(Singleton<InfoManager>.instance.NextMode, (InfoManager.SubInfoMode)id);
            }
        };
        m_instance = this;
        InitCheckBoxes();
    }

    private void InitCheckBoxes()
    {
        this.m_PedestrianCheckBox = base.Find<UICheckBox>("CheckboxPedestrians");
        this.m_CyclistCheckBox = base.Find<UICheckBox>("CheckboxCyclists");
        this.m_PrivateVehicleCheckBox = base.Find<UICheckBox>("CheckboxPirateVehicles");
        this.m_PublicTransportCheckBox = base.Find<UICheckBox>("CheckboxPublicTransport");
        this.m_TrucksCheckBox = base.Find<UICheckBox>("CheckboxTrucks");
        this.m_CityServiceCheckBox = base.Find<UICheckBox>("CheckboxCityServiceVehicles");
        // The cyclist checkbox is hidden unless SteamHelper.IsDLCOwned reports the DLC as owned.
        // Its flag was still set to true in Start.
        this.m_CyclistCheckBox.isVisible = SteamHelper.IsDLCOwned(SteamHelper.DLC.AfterDarkDLC);

        // The boxes are ticked before the handlers are attached, so ticking them does not call
        // back into the show* setters.
        m_PedestrianCheckBox.isChecked = true;
        m_CyclistCheckBox.isChecked = true;
        m_PrivateVehicleCheckBox.isChecked = true;
        m_PublicTransportCheckBox.isChecked = true;
        m_TrucksCheckBox.isChecked = true;
        m_CityServiceCheckBox.isChecked = true;

        this.m_PedestrianCheckBox.eventCheckChanged += this.OnPedestrianCheck;
        this.m_CyclistCheckBox.eventCheckChanged += this.OnCyclistCheck;
        this.m_PrivateVehicleCheckBox.eventCheckChanged += this.OnPrivateVehicleCheck;
        this.m_PublicTransportCheckBox.eventCheckChanged += this.OnPublicTransportCheck;
        this.m_TrucksCheckBox.eventCheckChanged += this.OnTrucksCheck;
        this.m_CityServiceCheckBox.eventCheckChanged += this.OnCityServiceCheck;
    }

    private void OnPedestrianCheck(UIComponent comp, bool value)
    {
        this.showPedestrians = value;
    }

    private void OnCyclistCheck(UIComponent comp, bool value)
    {
        this.showCyclists = value;
    }

    private void OnPrivateVehicleCheck(UIComponent comp, bool value)
    {
        this.showPrivateVehicles = value;
    }

    private void OnPublicTransportCheck(UIComponent comp, bool value)
    {
        this.showPublicTransport = value;
    }

    private void OnTrucksCheck(UIComponent comp, bool value)
    {
        this.showTrucks = value;
    }

    private void OnCityServiceCheck(UIComponent comp, bool value)
    {
        this.showCityServiceVehicles = value;
    }

    protected override void UpdatePanel()
    {
        if (Singleton<InfoManager>.exists)
        {
            // Runs on every update and sets the tab from InfoManager. This is how mode changes
            // made elsewhere reach the tabstrip.
            this.m_Tabstrip.selectedIndex = (int)Singleton<InfoManager>.instance.NextSubMode;
            if (this.m_isAssetEditor && this.m_Tabstrip.selectedIndex != 1)
            {
                // In the asset editor, any tab other than index 1 switches the mode back to
                // TrafficRoutes with SubInfoMode.WaterPower.
                Singleton<InfoManager>.instance.SetCurrentMode(InfoManager.InfoMode.TrafficRoutes, InfoManager.SubInfoMode.WaterPower);
            }
        }
    }

    public static TrafficRoutesInfoViewPanel instance
    {
        get
        {
            return TrafficRoutesInfoViewPanel.m_instance;
        }
    }

    /// <summary>
    /// Subscribes while enabled and unsubscribes in OnDisable, so a disabled panel gets no
    /// level-loaded calls.
    /// </summary>
    private void OnEnable()
    {
        Singleton<LoadingManager>.instance.m_levelLoaded += this.OnLevelLoaded;
    }

    private void OnDisable()
    {
        Singleton<LoadingManager>.instance.m_levelLoaded -= this.OnLevelLoaded;
    }

    protected override void OnLevelLoaded(SimulationManager.UpdateMode updateMode)
    {
        base.OnLevelLoaded(updateMode);
        // Only the NewAsset and LoadAsset modes count as the asset editor. Every other update mode
        // enables both buttons.
        this.m_isAssetEditor = (updateMode == SimulationManager.UpdateMode.NewAsset || updateMode == SimulationManager.UpdateMode.LoadAsset);
        base.Find<UIButton>("Routes").isEnabled = !this.m_isAssetEditor;
        base.Find<UIButton>("AdjustRoadFeature").isEnabled = !this.m_isAssetEditor;
        // Needs the checkbox fields filled by InitCheckBoxes in Start. Swatches take
        // m_routeColors[0] to [5] in order: pedestrians, cyclists, private vehicles, public
        // transport, trucks, city service.
        m_PedestrianCheckBox.Find<UISprite>("Color").color = Singleton<InfoManager>.instance.m_properties.m_routeColors[0];
        m_CyclistCheckBox.Find<UISprite>("Color").color = Singleton<InfoManager>.instance.m_properties.m_routeColors[1];
        m_PrivateVehicleCheckBox.Find<UISprite>("Color").color = Singleton<InfoManager>.instance.m_properties.m_routeColors[2];
        m_PublicTransportCheckBox.Find<UISprite>("Color").color = Singleton<InfoManager>.instance.m_properties.m_routeColors[3];
        m_TrucksCheckBox.Find<UISprite>("Color").color = Singleton<InfoManager>.instance.m_properties.m_routeColors[4];
        m_CityServiceCheckBox.Find<UISprite>("Color").color = Singleton<InfoManager>.instance.m_properties.m_routeColors[5];
    }
}
