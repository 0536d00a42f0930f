/*
 * Drives the info panel for a selected player service building. It reads the building's simulation
 * state, shows only the sections that fit the building's AI type, and sends the player's changes
 * back to the simulation. Start looks up the child controls by name and hooks their handlers.
 * OnSetTarget runs when the target changes: it caches the building's AI as several typed fields
 * and decides which sections and buttons are visible. UpdateBindings and Update then refresh
 * texts, buffers, worker charts and checkbox states from those cached fields. Every change to the
 * building is queued with SimulationManager.AddAction, and results that must reach the UI come
 * back through ThreadHelper.dispatcher.
 */
using ColossalFramework;
using ColossalFramework.Globalization;
using ColossalFramework.Threading;
using System.Collections;
using ColossalFramework.UI;
using UnityEngine;
using System.Collections.Generic;
using ColossalFramework.Plugins;
using ICities;
using static TransferManager;
using Expansion = ICities.Expansion;

public sealed class CityServiceWorldInfoPanel : BuildingWorldInfoPanel
{

    private UIButton m_openPedestrianAreaButton;

    private UILabel m_wonderEffectLabel;
    private UIPanel m_wonderEffectPanel;
    private UICheckBox m_wonderEffectCheckBox;

    private UIPanel m_right;
    private UIPanel m_mainBottom;

    private UIPanel m_wrapper;
    private UIPanel m_academicWorksLayout;

    private UIButton m_openMuseumCampusPanelButton;

    private UIPanel m_academicWorksPanel;
    private UIPanel m_totalWorksPanel;

    private UIButton m_BudgetButton;
    private UIButton m_EmptyButton;
    private UIButton m_MoveButton;
    private UIPanel m_ActionPanel;
    private UIButton m_RebuildButton;
    /// <summary>
    /// Cached lazily by the movingPanel property; stays null until that property is first read.
    /// </summary>
    private UIComponent m_MovingPanel;
    private UILabel m_Type;
    private UILabel m_Status;
    private UILabel m_Upkeep;
    private UISprite m_Thumbnail;
    private UILabel m_BuildingInfo;
    private UILabel m_BuildingDesc;
    private UISprite m_BuildingService;
    private UIPanel m_intercityTrainsPanel;
    private UIPanel m_Checkboxes;
    private UIPanel m_Parkbuttons;
    /// <summary>
    /// Bound to acceptsInterCityTrains, which is the inverse of the building's emptying flag, so
    /// unchecking this box starts emptying.
    /// </summary>
    private UICheckBox m_AcceptIntercityTrains;
    private UIButton m_ShowParkInfoButton;
    private UIButton m_ShowIndustryInfoButton;
    private UIButton m_ShowCampusInfoButton;
    private UIButton m_ShowAirportInfoButton;
    private UIButton m_LinesOverviewButton;
    private UIButton m_LevelUpButton;
    /// <summary>
    /// Mirrors whether the building's production rate is non-zero; Update re-syncs it from the
    /// simulation without firing OnOnOffChanged.
    /// </summary>
    UICheckBox m_OnOff;

    /// <summary>
    /// True from OnRelocateBuilding until the relocation ends, is cancelled, or Update finds the
    /// tool no longer relocating. While true, OnHide must unsubscribe RelocateCompleted.
    /// </summary>
    private bool m_IsRelocating = false;

    //TollBoothAI support
    private UIPanel m_TicketPriceSection;
    /// <summary>
    /// Set in OnSetTarget only when the building's AI is a TollBoothAI; otherwise null and the
    /// ticket price section is hidden. OnTicketPriceChanged dereferences it, so the slider must
    /// only be usable while the section shows.
    /// </summary>
    private TollBoothAI m_TollBoothAI;
    private UISlider m_TicketPriceSlider;
    private UILabel m_TicketPrice1;
    private UILabel m_TicketPrice2;

    //Variation support
    private UIPanel m_VariationPanel;
    private UIDropDown m_VariationDropdown;
    /// <summary>
    /// Null for non-industry buildings. OnVariationDropdownChanged uses it to fetch the variation
    /// list, and the dropdown is only shown when this list has more than one entry.
    /// </summary>
    private IndustryBuildingAI m_IndustryBuildingAI;
    private MainIndustryBuildingAI m_MainIndustryBuildingAI;
    private AuxiliaryBuildingAI m_AuxiliaryBuildingAI;

    // Workers
    private UIPanel m_workersTooltip;
    private UILabel m_workersInfoLabel;
    private UILabel m_UneducatedPlaces;
    private UILabel m_EducatedPlaces;
    private UILabel m_WellEducatedPlaces;
    private UILabel m_HighlyEducatedPlaces;
    private UILabel m_UneducatedWorkers;
    private UILabel m_EducatedWorkers;
    private UILabel m_WellEducatedWorkers;
    private UILabel m_HighlyEducatedWorkers;
    private UILabel m_OverWorkSituation;
    private UILabel m_JobsAvailLegend;
    private UIRadialChart m_WorkPlacesEducationChart;
    private UIRadialChart m_WorkersEducationChart;
    /// <summary>
    /// The four education colours are set on the prefab and applied in Start. Workplace slices and
    /// labels use them as they are, while worker slices and labels use them darkened by
    /// m_WorkersColorScalar.
    /// </summary>
    public Color32 m_UneducatedColor;
    public Color32 m_EducatedColor;
    public Color32 m_WellEducatedColor;
    public Color32 m_HighlyEducatedColor;
    /// <summary>
    /// Colour of the fifth worker-chart slice and of the free-jobs legend, both set once in Start.
    /// </summary>
    public Color32 m_UnoccupiedWorkplaceColor;
    /// <summary>
    /// Multiplies RGB (not alpha) of each education colour for the worker chart. At the default
    /// 0.5, a colour of (200,100,50,255) becomes (100,50,25,255).
    /// </summary>
    public float m_WorkersColorScalar = 0.5f;

    // Resource buffers
    private UIProgressBar m_inputBuffer;
    private UILabel m_inputLabel;
    private UIPanel m_inputSection;
    private UIProgressBar m_outputBuffer;
    private UILabel m_outputLabel;
    private UIPanel m_outputSection;
    private PlayerBuildingAI m_playerBuildingAI;
    private ExtractingFacilityAI m_extractingFacilityAI;
    private ProcessingFacilityAI m_processingFacilityAI;
    private FishingHarborAI m_fishingHarborAI;
    private FishFarmAI m_fishFarmAI;
    private WarehouseAI m_warehouseAI;
    private StockExchangeAI m_stockExchangeAI;

    // Input and Output for processing facilities
    private UISprite m_arrow1;
    private UISprite m_arrow2;
    private UISprite m_arrow3;
    private UISprite m_inputSprite;
    private UISprite m_outputSprite;
    private UIPanel m_inputOutputSection;

    //Academic works list for museums
    private UILabel m_academicWorksPanelTitle;
    private UIScrollablePanel m_academicWorksContainer;
    private UIScrollbar m_scrollbar;
    private UILabel m_totalAcademicWorksLabel;
    /// <summary>
    /// Template-driven list of academic work rows. Its item count is compared with the park's work
    /// count in UpdateBindings to decide when to rebuild the list.
    /// </summary>
    private UITemplateList<UIPanel> m_worksList;

    /// <summary>
    /// Park index used by the museum sections. It is written by GetAcademicWorks in OnSetTarget and
    /// by GetPark in UpdateBindings, and read by RefreshAcademicWorksList, UpdateAcademicWorksTitle
    /// and OpenMuseumParkInfoPanel. Zero means the museum has no park.
    /// </summary>
    private byte m_park;
    /// <summary>
    /// Campus type of the selected museum. It picks which works RefreshAcademicWorksList asks for
    /// and the campus name shown in the "no works" title.
    /// </summary>
    private DistrictPark.ParkType m_campusType;

    private UIButton m_buttonDeleteFishingRoute;

    //Smart Vehicle Selection
    private UIPanel m_VehicleSelectorContainer;
    /// <summary>
    /// Component fetched from its container in Start. UpdateBindings gives it the current building
    /// id and refreshes it every pass; OnSetTarget only toggles the container's visibility.
    /// </summary>
    private ServiceBuildingVehicleSelector m_VehicleSelector;

    //Smart Variation Selection
    private UIPanel m_VariationSelectorContainer;
    private VariationSelector m_VariationSelector;

    /// <summary>
    /// Set inside the simulation action queued by OnLevelUpClicked; the next Update sees it and
    /// reruns OnSetTarget so the panel reflects the upgraded building. OnSetTarget clears it first
    /// thing.
    /// </summary>
    private bool m_needResetTarget;

    //Init
    public UIComponent movingPanel
    {
        // First access finds the shared "MovingPanel" in the UI view, hooks its Close button to
        // cancel relocation, and hides it. Later reads return the cached instance, so the Close
        // handler is attached only once per panel instance.
        get
        {
            if (m_MovingPanel == null)
            {
                m_MovingPanel = UIView.Find("MovingPanel");
                UIButton uiButton = (UIButton)m_MovingPanel.Find<UIButton>("Close");
                uiButton.eventClick += OnMovingPanelCloseClicked;
                m_MovingPanel.Hide();
            }
            return m_MovingPanel;
        }
    }

    /// <summary>
    /// Looks up every child control by name and attaches the event handlers. The pedestrian, wonder
    /// and layout controls are found before base.Start and the rest after it. Any control missing
    /// from the layout would make the matching field null and the later dereference throw.
    /// </summary>
    protected override void Start()
    {
        m_openPedestrianAreaButton = Find<UIButton>("OpenPedestrianAreaButton");

        m_wonderEffectLabel = Find<UILabel>("WonderEffectLabel");
        m_wonderEffectPanel = Find<UIPanel>("WonderEffectPanel");
        m_wonderEffectCheckBox = Find<UICheckBox>("WonderEffectCheckBox");

        m_wonderEffectCheckBox.eventCheckChanged += OnWonderEffectCheckBoxCheckChanged;

        m_right = Find<UIPanel>("Right");
        m_mainBottom = Find<UIPanel>("MainBottom");

        base.Start();

        m_wrapper = Find<UIPanel>("Wrapper");

        m_academicWorksLayout = Find<UIPanel>("AcademicWorksLayout");
        m_academicWorksPanel = Find<UIPanel>("AcademicWorksPanel");
        m_totalWorksPanel = Find<UIPanel>("TotalWorksPanel");

        m_Type = Find<UILabel>("Type");
        m_Status = Find<UILabel>("Status");
        m_Upkeep = Find<UILabel>("Upkeep");

        m_Thumbnail = Find<UISprite>("Thumbnail");

        m_BuildingInfo = Find<UILabel>("Info");
        m_BuildingDesc = Find<UILabel>("Desc");

        m_BuildingService = Find<UISprite>("Service");

        m_BudgetButton = Find<UIButton>("Budget");
        m_EmptyButton = Find<UIButton>("SpecialAction");
        m_MoveButton = Find<UIButton>("RelocateAction");

        // The budget button stays disabled until the Economy feature is unlocked; UpdateBindings
        // and OnBudgetClicked check the same unlock again later.
        m_BudgetButton.isEnabled = ToolsModifierControl.IsUnlocked(UnlockManager.Feature.Economy);

        m_Checkboxes = Find<UIPanel>("Checkboxes");
        m_Parkbuttons = Find<UIPanel>("ParkButtons");

        m_ActionPanel = Find<UIPanel>("ActionPanel");
        m_RebuildButton = Find<UIButton>("RebuildButton");

        m_intercityTrainsPanel = Find<UIPanel>("IntercityTrainsPanel");
        m_AcceptIntercityTrains = Find<UICheckBox>("AcceptIntercityTrains");

        m_ShowParkInfoButton = Find<UIButton>("OpenParkPanelButton");
        m_ShowIndustryInfoButton = Find<UIButton>("OpenIndustryPanelButton");
        
        m_ShowCampusInfoButton = Find<UIButton>("OpenCampusPanelButton");

        m_ShowAirportInfoButton = Find<UIButton>("OpenAirportPanelButton");
        
        m_LinesOverviewButton = Find<UIButton>("LinesOverview");

        m_LevelUpButton = Find<UIButton>("LevelUpButton");

        m_openMuseumCampusPanelButton = Find<UIButton>("OpenMuseumCampusPanelButton");


        m_AcceptIntercityTrains.eventCheckChanged += OnAcceptsIntercityChanged;
        // These buttons start hidden; OnSetTarget turns them on only for buildings that qualify.
        m_RebuildButton.isVisible = false;

        m_ShowParkInfoButton.isVisible = false;
        m_ShowIndustryInfoButton.isVisible = false;
        m_openMuseumCampusPanelButton.isVisible = false;
        m_openPedestrianAreaButton.isVisible = false;

        m_OnOff = Find<UICheckBox>("On/Off");

        m_OnOff.eventCheckChanged += OnOnOffChanged;

        // Ticket Price Slider
        m_TicketPriceSection = Find<UIPanel>("TicketPriceSection");
        m_TicketPriceSlider = Find<UISlider>("SliderTicketPrice");
        // Moving the slider updates both price labels at once and queues the new toll for the
        // simulation.
        m_TicketPriceSlider.eventValueChanged += OnTicketPriceChanged;
        m_TicketPrice1 = Find<UILabel>("LabelTollPrice1");
        m_TicketPrice2 = Find<UILabel>("LabelTollPrice2");

        // Variations
        m_VariationPanel = Find<UIPanel>("VariationPanel");
        m_VariationDropdown = Find<UIDropDown>("DropdownVariation");
        m_VariationDropdown.eventSelectedIndexChanged += OnVariationDropdownChanged;

        // Workers
        m_workersTooltip = Find<UIPanel>("WorkersTooltip");
        m_workersTooltip.Hide();
        m_workersInfoLabel = Find<UILabel>("TotalWorkerInfo");
        m_OverWorkSituation = Find<UILabel>("OverWorkSituation");
        m_UneducatedPlaces = Find<UILabel>("UneducatedPlaces");
        m_UneducatedWorkers = Find<UILabel>("UneducatedWorkers");
        m_EducatedPlaces = Find<UILabel>("EducatedPlaces");
        m_EducatedWorkers = Find<UILabel>("EducatedWorkers");
        m_WellEducatedPlaces = Find<UILabel>("WellEducatedPlaces");
        m_WellEducatedWorkers = Find<UILabel>("WellEducatedWorkers");
        m_HighlyEducatedPlaces = Find<UILabel>("HighlyEducatedPlaces");
        m_HighlyEducatedWorkers = Find<UILabel>("HighlyEducatedWorkers");
        m_JobsAvailLegend = Find<UILabel>("JobsAvailAmount");
        // The legend text uses the same colour as the unoccupied slice so the two read as one key.
        m_JobsAvailLegend.color = m_UnoccupiedWorkplaceColor;
        m_WorkPlacesEducationChart = Find<UIRadialChart>("WorkPlacesEducationChart");
        m_WorkersEducationChart = Find<UIRadialChart>("WorkersEducationChart");

        // The index of each colour is the chart slice index: 0 uneducated, 1 educated, 2 well
        // educated, 3 highly educated. UpdateWorkers passes values to SetValues in this same
        // order.
        var chartColors = new Color[] { m_UneducatedColor, m_EducatedColor, m_WellEducatedColor, m_HighlyEducatedColor };

        // Both charts get the same four hues. The workplaces chart uses them as they are and the
        // workers chart uses the darker MultiplyColor version, so the two rings can be told apart.
        for (int slice = 0; slice < 4; slice++)
        {
            var workplacesSlice= m_WorkPlacesEducationChart.GetSlice(slice);
            var color = (Color32)chartColors[slice];
            m_WorkPlacesEducationChart.GetSlice(slice).outterColor = color;
            workplacesSlice.innerColor = color;

            var workersSlice = m_WorkersEducationChart.GetSlice(slice);
            color = MultiplyColor(chartColors[slice], m_WorkersColorScalar);
            m_WorkersEducationChart.GetSlice(slice).outterColor = color;
            workersSlice.innerColor = color;
        }

        // Only the workers chart has a fifth slice, for workplaces nobody fills; UpdateWorkers
        // supplies its percentage last.
        var unoccupied = m_WorkersEducationChart.GetSlice(4);
        var unoccupiedColor = m_UnoccupiedWorkplaceColor;
        m_WorkersEducationChart.GetSlice(4).outterColor = unoccupiedColor;
        unoccupied.innerColor = unoccupiedColor;
        


        // Labels are tinted to match their chart slices, with worker counts darkened the same way
        // as the worker slices.
        m_UneducatedPlaces.color = m_UneducatedColor;
        m_EducatedPlaces.color = m_EducatedColor;
        m_WellEducatedPlaces.color = m_WellEducatedColor;
        m_HighlyEducatedPlaces.color = m_HighlyEducatedColor;
        m_UneducatedWorkers.color = MultiplyColor(m_UneducatedColor, m_WorkersColorScalar);
        m_EducatedWorkers.color = MultiplyColor(m_EducatedColor, m_WorkersColorScalar);
        m_WellEducatedWorkers.color = MultiplyColor(m_WellEducatedColor, m_WorkersColorScalar);
        m_HighlyEducatedWorkers.color = MultiplyColor(m_HighlyEducatedColor, m_WorkersColorScalar);

        // Input/Output
        m_inputBuffer = Find<UIProgressBar>("InputBuffer");
        m_inputLabel = Find<UILabel>("StorageInputLabel");
        m_inputSection = Find<UIPanel>("InputSection");
        m_inputSprite = Find<UISprite>("ResourceIconInput");
        m_outputSprite = (UISprite)Find<UISprite>("ResourceIconOutput");
        m_outputBuffer = Find<UIProgressBar>("OutputBuffer");
        m_outputLabel = Find<UILabel>("StorageOutputLabel");
        m_outputSection = Find<UIPanel>("OutputSection");

        m_arrow1 = Find<UISprite>("Arrow1");
        m_arrow2 = Find<UISprite>("Arrow2");
        m_arrow3 = Find<UISprite>("Arrow3");
        m_inputOutputSection = Find<UIPanel>("InputOutputSection");

        m_academicWorksPanelTitle = Find<UILabel>("AcademicWorksPanelTitle");
        m_academicWorksContainer = Find<UIScrollablePanel>("AcademicWorksContainer");
        m_scrollbar = Find<UIScrollbar>("Scrollbar");
        m_totalAcademicWorksLabel = Find<UILabel>("TotalAcademicWorksLabel");

        // Rows are created from the "AcademicWorkTemplate" inside the scrollable container and
        // reused by SetItemCount in RefreshAcademicWorksList.
        m_worksList = new UITemplateList<UIPanel>(m_academicWorksContainer, "AcademicWorkTemplate");

        m_buttonDeleteFishingRoute = Find<UIButton>("DeleteFishingRouteButton");
        // SmartVehicleSelection
        m_VehicleSelectorContainer = Find<UIPanel>("VehicleSelectorContainer");
        // The selector scripts are components on their container panels, not separate UI children,
        // so they are fetched with GetComponent.
        m_VehicleSelector = m_VehicleSelectorContainer.GetComponent<ServiceBuildingVehicleSelector>();
        // SmartVariationSelection
        m_VariationSelectorContainer = Find<UIPanel>("BuildingVariationContainer");
        m_VariationSelector = m_VariationSelectorContainer.GetComponent<VariationSelector>();
    }

    //Variation support

    private void OnVariationDropdownChanged(UIComponent component, int value)
    {
        // Switches the industry building to the chosen variation. The swap, the name refresh and
        // storing the variation index happen inside one queued simulation action, after
        // GetVariations confirms a list exists.
        FastList<IndustryBuildingAI> fastList;
        if (m_IndustryBuildingAI.GetVariations(out fastList))
        {
			// The lambda reads m_VariationDropdown.selectedIndex when it runs on the simulation
			// side, while SetLastVariationIndex gets the value captured from the event.
			SimulationManager.instance.AddAction(() =>
			{
				if (Singleton<BuildingManager>.exists)
				{
					//Move to the selected variation
					Singleton<BuildingManager>.instance.UpdateBuildingInfo(
					   (ushort)this.m_InstanceID.Building,
					   fastList[m_VariationDropdown.selectedIndex].m_info);

					// The building's info has changed, so its default name may differ; the name
					// field is rewritten through the dispatcher rather than from the simulation
					// action.
					ThreadHelper.dispatcher.Dispatch(() =>
					{
						m_NameField.text = GetName();
					});

					// Read after UpdateBuildingInfo, so this is the AI of the new variation, and
					// the stored index goes to that AI.
					var ai = (IndustryBuildingAI)BuildingManager.instance.m_buildings.m_buffer[m_InstanceID.Building].Info.m_buildingAI;
					ai.SetLastVariationIndex(value);
				}
			});
		}
	}

    /// <summary>
    /// The slider works in hundredths of a money unit. A slider value of 250 shows 2.50 in the
    /// first label and 5.00 in the second, and queues SetTollPrice with the integer 250.
    /// OnSetTarget also calls this with a null component to fill the labels for a new target, which
    /// queues the same price again.
    /// </summary>
    private void OnTicketPriceChanged(UIComponent component, float value)
    {
        const float hundredthsPerUnit = 100;

        float ticketPrice = value / hundredthsPerUnit;

		m_TicketPrice1.text = ticketPrice.ToString(Settings.moneyFormat, LocaleManager.cultureInfo);
		m_TicketPrice2.text = (ticketPrice * 2).ToString(Settings.moneyFormat, LocaleManager.cultureInfo);

		SimulationManager.instance.AddAction(() =>
		{
			m_TollBoothAI.SetTollPrice(
			   (ushort)this.m_InstanceID.Building,
			   ref BuildingManager.instance.m_buildings.m_buffer[this.m_InstanceID.Building],
			   Mathf.RoundToInt(value));
		});
	}

    //End Variation

    //Toggle On Off
    void OnOnOffChanged(UIComponent comp, bool value) => this.isCityServiceEnabled = value;



    /// <summary>
    /// Setting acceptsInterCityTrains writes the inverse into isEmptying, so this checkbox shares
    /// the building's emptying flag with the Empty button.
    /// </summary>
    void OnAcceptsIntercityChanged(UIComponent comp, bool value)
    {
        this.acceptsInterCityTrains = value;
    }

    /// <summary>
    /// Runs as a simulation action: sets the production rate to 100 when enabled or 0 when
    /// disabled, then yields once. It does nothing if no BuildingManager exists.
    /// </summary>
    IEnumerator ToggleBuilding(ushort id, bool value)
    {
        if (Singleton<BuildingManager>.exists)
        {
            BuildingInfo info = Singleton<BuildingManager>.instance.m_buildings.m_buffer[(int)id].Info;
            info.m_buildingAI.SetProductionRate(id, ref Singleton<BuildingManager>.instance.m_buildings.m_buffer[(int)id], value ? (byte)100 : (byte)0);
        }
        yield return 0;
    }

    /// <summary>
    /// Simulation-side counterpart for emptying: passes the flag to the building AI's SetEmptying,
    /// then yields once.
    /// </summary>
    IEnumerator ToggleEmptying(ushort id, bool value)
    {
        if (Singleton<BuildingManager>.exists)
        {
            BuildingInfo info = Singleton<BuildingManager>.instance.m_buildings.m_buffer[(int)id].Info;
            info.m_buildingAI.SetEmptying(id, ref Singleton<BuildingManager>.instance.m_buildings.m_buffer[(int)id], value);
        }
        yield return 0;
    }

    /// <summary>
    /// Reads true when the building's production rate is non-zero. For building id 0, or before the
    /// BuildingManager exists, it reads false and the setter queues nothing. The setter only queues
    /// ToggleBuilding, so the getter can return the old value until the simulation has run it.
    /// </summary>
    public bool isCityServiceEnabled
    {
        get
        {
            if (Singleton<BuildingManager>.exists && m_InstanceID.Building != 0)
            {
                return BuildingManager.instance.m_buildings.m_buffer[(int)m_InstanceID.Building].m_productionRate != 0U;
            }
            return false;
        }
        set
        {
            if (Singleton<SimulationManager>.exists && m_InstanceID.Building != 0)
            {
                Singleton<SimulationManager>.instance.AddAction(ToggleBuilding(m_InstanceID.Building, value));
            }
        }
    }

    /// <summary>
    /// Emptying state is read from the Downgrading flag on the building. Like isCityServiceEnabled,
    /// the setter queues the change, so reading right after setting may still give the old state.
    /// </summary>
    public bool isEmptying
    {
        get
        {
            if (Singleton<BuildingManager>.exists && m_InstanceID.Building != 0)
            {
                return (BuildingManager.instance.m_buildings.m_buffer[(int)m_InstanceID.Building].m_flags & Building.Flags.Downgrading) != Building.Flags.None;
            }
            return false;
        }
        set
        {
            if (Singleton<SimulationManager>.exists && m_InstanceID.Building != 0)
            {
                Singleton<SimulationManager>.instance.AddAction(ToggleEmptying(m_InstanceID.Building, value));
            }
        }
    }

    /// <summary>
    /// No separate flag backs this property: accepting intercity trains means not emptying, and
    /// setting it false turns emptying on.
    /// </summary>
    public bool acceptsInterCityTrains
    {
        get
        {
            return !isEmptying;
        }
        set
        {
            isEmptying = !value;
        }
    }

    //Relocate

    private void OnMovingPanelCloseClicked(UIComponent comp, UIMouseEventParameter p)
    {
        // Cancelling from the moving panel ends relocation mode here; the BuildingTool's
        // CancelRelocate handles the building side.
        m_IsRelocating = false;
        ToolsModifierControl.GetTool<BuildingTool>().CancelRelocate();
    }

    /// <summary>
    /// Fades the panel's opacity from 1 to 0 and then hides it through the UI library by this
    /// type's name. At the same time it shows the moving panel with the building name formatted
    /// into the "BUILDING_MOVING" text. The camera target is cleared first so the view does not
    /// stay locked on the building while it is moved.
    /// </summary>
    private void TempHide()
    {
        ToolsModifierControl.cameraController.ClearTarget();
        ValueAnimator.Animate("Relocating", val => component.opacity = val, new AnimatedFloat(1f, 0f, 0.330000013f), () => UIView.library.Hide(GetType().Name));
        movingPanel.Find<UILabel>("MovingLabel").text = (string)LocaleFormatter.FormatGeneric("BUILDING_MOVING", new object[1] { buildingName });
        movingPanel.Show();
    }

    /// <summary>
    /// Reverses TempHide: hides the moving panel, reopens this panel at the given position for the
    /// given instance, and fades opacity back from 0 to 1.
    /// </summary>
    public void TempShow(Vector3 worldPosition, InstanceID instanceID)
    {
        movingPanel.Hide();
        WorldInfoPanel.Show<CityServiceWorldInfoPanel>(worldPosition, instanceID);
        ValueAnimator.Animate("Relocating", val => component.opacity = val, new AnimatedFloat(0f, 1f, 0.330000013f));
    }

    /// <summary>
    /// Per-frame work, in this order. First, a pending target reset from a level-up. Second,
    /// watching the relocation tool: the moving panel is shown if it has been closed while
    /// relocation is still active, and relocation mode is left if the target became invalid or the
    /// tool's m_relocate was cleared. Third, while visible, syncing the On/Off and intercity
    /// checkboxes to the simulation and refreshing the level-up button.
    /// </summary>
    private void Update()
    {
        if (m_needResetTarget)
        {
            OnSetTarget();
        }

        if (m_IsRelocating)
        {
            // The early return skips the checkbox sync for the frame in which the moving panel is
            // re-shown.
            if (ToolsModifierControl.GetCurrentTool<BuildingTool>() is BuildingTool buildingTool && IsValidTarget() && buildingTool.m_relocate != 0 && !movingPanel.isVisible)
            {
                movingPanel.Show();
                return;
            }
            else if (!IsValidTarget() || (ToolsModifierControl.GetCurrentTool<BuildingTool>() is BuildingTool buildingTool2 && buildingTool2.m_relocate == 0))
            {
                ToolsModifierControl.mainToolbar.ResetLastTool();
                movingPanel.Hide();
                m_IsRelocating = false;
            }
        }
        if (component.isVisible)
        {
            bool isCityServiceEnabled = this.isCityServiceEnabled;
            if (m_OnOff.isChecked != isCityServiceEnabled)
            {
                // The handler is detached while the box is set from the simulation value;
                // otherwise the change event would queue another write of the same value back to
                // the building.
                m_OnOff.eventCheckChanged -= OnOnOffChanged;
                m_OnOff.isChecked = isCityServiceEnabled;
                m_OnOff.eventCheckChanged += OnOnOffChanged;
            }

            bool acceptsInterCityTrains = this.acceptsInterCityTrains;
            if (m_AcceptIntercityTrains.isChecked != acceptsInterCityTrains)
            {
                m_AcceptIntercityTrains.eventCheckChanged -= OnAcceptsIntercityChanged;
                m_AcceptIntercityTrains.isChecked = acceptsInterCityTrains;
                m_AcceptIntercityTrains.eventCheckChanged += OnAcceptsIntercityChanged;
            }

            // Kept refreshed because the upgrade price and the canBeUpdated state can change while
            // the panel stays open.
            if(m_LevelUpButton.isVisible)
            {
                UpdateLevelUp();
            }
        }
    }

    /// <summary>
    /// Called by the BuildingTool when a relocation finishes. It unsubscribes itself so it runs
    /// once per relocation, and adopts the new instance id when one is given. If the target is
    /// still valid and the building tool is current, it returns to the default tool and reopens the
    /// panel. Otherwise it hides the moving panel and this panel.
    /// </summary>
    private void RelocateCompleted(InstanceID newID)
    {
        if (ToolsModifierControl.GetTool<BuildingTool>() != null)
        {
            ToolsModifierControl.GetTool<BuildingTool>().m_relocateCompleted -= RelocateCompleted;
        }
        m_IsRelocating = false;
        if (!newID.IsEmpty)
        {
            m_InstanceID = newID;
        }
        if (IsValidTarget())
        {
            BuildingTool tool = ToolsModifierControl.GetTool<BuildingTool>();
            if (tool == ToolsModifierControl.GetCurrentTool<BuildingTool>())
            {
                ToolsModifierControl.SetTool<DefaultTool>();
                // The panel is anchored above the building at 80% of its height; if no position is
                // found, the out value is passed on as returned.
                if (InstanceManager.GetPosition(m_InstanceID, out var position, out var _, out var size))
                {
                    position.y += size.y * 0.8f;
                }
                TempShow(position, m_InstanceID);
            }
        }
        else
        {
            movingPanel.Hide();
            BuildingTool tool = ToolsModifierControl.GetTool<BuildingTool>();
            if (tool == ToolsModifierControl.GetCurrentTool<BuildingTool>())
            {
                ToolsModifierControl.SetTool<DefaultTool>();
            }
            this.Hide();
        }
    }

    /// <summary>
    /// Drops the relocation callback only when a relocation is in progress, since that is the only
    /// time OnRelocateBuilding added it.
    /// </summary>
    protected override void OnHide()
    {
        if (m_IsRelocating && ToolsModifierControl.GetTool<BuildingTool>() != null)
        {
            ToolsModifierControl.GetTool<BuildingTool>().m_relocateCompleted -= RelocateCompleted;
        }
        movingPanel.Hide();
    }

    /// <summary>
    /// Runs whenever the panel gets a new target, and again after a level-up. It caches every typed
    /// view of the building's AI in fields that UpdateBindings and the handlers rely on. It then
    /// decides the visibility of each optional section. Nothing runs unless the target is a
    /// non-zero building id.
    /// </summary>
    protected override void OnSetTarget()
    {
        m_needResetTarget = false;

        base.OnSetTarget();

        if (m_InstanceID.Type == InstanceType.Building && m_InstanceID.Building != 0)
        {
            ushort buildingID = m_InstanceID.Building;
            // A copy of the building struct. It is used for reads and for the toll price query
            // here; any writes go through the manager's buffer instead.
            Building building = BuildingManager.instance.m_buildings.m_buffer[(int)buildingID];

            // Each cast yields null when the AI is not of that type, so several of these fields
            // can be non-null at once for AIs that derive from one another. Later checks rely on
            // that, for example the fish override after the industry branch.
            m_TollBoothAI = building.Info.GetAI() as TollBoothAI;
            m_playerBuildingAI = building.Info.GetAI() as PlayerBuildingAI;
            m_IndustryBuildingAI = building.Info.GetAI() as IndustryBuildingAI;
            m_MainIndustryBuildingAI = building.Info.GetAI() as MainIndustryBuildingAI;
            m_AuxiliaryBuildingAI = building.Info.GetAI() as AuxiliaryBuildingAI;
            m_extractingFacilityAI = m_IndustryBuildingAI as ExtractingFacilityAI;
            m_processingFacilityAI = m_IndustryBuildingAI as ProcessingFacilityAI;
            m_warehouseAI = building.Info.GetAI() as WarehouseAI;
            m_fishingHarborAI = building.Info.GetAI() as FishingHarborAI;
            m_fishFarmAI = building.Info.GetAI() as FishFarmAI;
            MuseumAI museumAI = building.Info.m_buildingAI as MuseumAI;
            HadronColliderAI hadronColliderAI = building.Info.m_buildingAI as HadronColliderAI;
            ServicePointAI pedAreaParkAI = building.Info.m_buildingAI as ServicePointAI;
            m_stockExchangeAI = building.Info.m_buildingAI as StockExchangeAI;

            // Park id 0 means the building lies in no park, so both tests are false there.
            byte parkId = DistrictManager.instance.GetPark(building.m_position);
            bool isPark = (parkId != 0 && DistrictManager.instance.m_parks.m_buffer[parkId].IsPark);
            bool isCampus = (parkId != 0 && DistrictManager.instance.m_parks.m_buffer[parkId].IsCampus);

            m_ShowParkInfoButton.isVisible = ((building.Info.m_class.m_service == ItemClass.Service.Beautification) && (building.Info.m_class.m_subService == ItemClass.SubService.BeautificationParks) && isPark);
            m_ShowCampusInfoButton.isVisible = ((building.Info.m_class.m_service == ItemClass.Service.PlayerEducation) && isCampus);

            // The slider is set before OnTicketPriceChanged is called by hand, so the labels match
            // even when setting the value does not raise the change event.
            m_TicketPriceSection.isVisible = (m_TollBoothAI != null);
            if (m_TollBoothAI != null)
            {
                m_TicketPriceSlider.value = m_TollBoothAI.GetTollPrice(buildingID, ref building);
                OnTicketPriceChanged(null, m_TollBoothAI.GetTollPrice(buildingID, ref building));
            }

            // Routes are not offered for circular buildings or for buildings placed on water; see
            // CanBuildingHaveRoutes.
            m_ShowHideRoutesButton.isVisible = CanBuildingHaveRoutes(buildingID);

            // The workers label is shown only when the AI reports at least one workplace.
            // UpdateBindings uses that visibility as the gate for UpdateWorkers, which keeps its
            // percentage division away from a zero total.
            int totalWorkPlaces = 0;
            m_VariationPanel.isVisible = false;
            if (m_playerBuildingAI != null)
            {
                int uneducated;
                int educated;
                int welleducated;
                int highlyeducated;
                m_playerBuildingAI.CountWorkPlaces(out uneducated, out educated, out welleducated, out highlyeducated);
                totalWorkPlaces = uneducated + educated + welleducated + highlyeducated;
            }
            m_workersInfoLabel.isVisible = totalWorkPlaces > 0;

            // A single variation gives nothing to choose, so the dropdown needs more than one
            // entry. Each entry uses the FIELDVARIATION locale string for the prefab name if one
            // exists, otherwise the prefab's title. The selected index stays -1 when the current
            // prefab name matches none of the entries.
            if ((m_IndustryBuildingAI != null) && m_IndustryBuildingAI.GetVariations(out var list) && (list.m_size > 1))
            {
                m_VariationPanel.isVisible = true;

                List<string> variationDropdownItems = new List<string>();
                int currentVariationDropdownIndex = -1;

                for (int i = 0; i < list.m_size; i++)
                {
                    var temp = Locale.Exists("FIELDVARIATION", list.m_buffer[i].m_info.name) ? Locale.Get("FIELDVARIATION", list.m_buffer[i].m_info.name) : list.m_buffer[i].m_info.GetUncheckedLocalizedTitle();
                    variationDropdownItems.Add(temp);

                    if (m_IndustryBuildingAI.m_info.name == list.m_buffer[i].m_info.name)
                    {
                        currentVariationDropdownIndex = i;
                    }
                }

                m_VariationDropdown.items = variationDropdownItems.ToArray();
                m_VariationDropdown.selectedIndex = currentVariationDropdownIndex;
            }

            // The input column is only for processing facilities, while the output column covers
            // processing, extracting, fishing harbor and fish farm. The whole input/output block
            // then follows the output column's visibility.
            m_inputOutputSection.isVisible = true;
            m_inputSection.isVisible = m_processingFacilityAI != null;
            m_outputSection.isVisible = ((m_processingFacilityAI != null) || (m_extractingFacilityAI != null) || (m_fishingHarborAI != null) || (m_fishFarmAI != null));
            m_inputOutputSection.isVisible = m_outputSection.isVisible;

            // Extracting facilities show only an output resource, so only Arrow3 gets a tooltip.
            // Processing facilities use one tooltip for all three arrows, naming their first input
            // and their output.
            if (m_extractingFacilityAI != null)
            {
                m_outputBuffer.progressColor = IndustryWorldInfoPanel.instance.GetResourceColor(m_extractingFacilityAI.m_outputResource);

                string resource = Locale.Get("WAREHOUSEPANEL_RESOURCE", m_extractingFacilityAI.m_outputResource.ToString());
                m_outputLabel.text = resource;
                m_arrow3.tooltip = StringUtils.SafeFormat(Locale.Get("INDUSTRYBUILDING_EXTRACTINGTOOLTIP"), resource);
                m_outputSprite.spriteName = IndustryWorldInfoPanel.ResourceSpriteName(m_extractingFacilityAI.m_outputResource, false);

                m_ShowIndustryInfoButton.isVisible = true;
            }
            else if (m_processingFacilityAI != null)
            {
                m_inputBuffer.progressColor = IndustryWorldInfoPanel.instance.GetResourceColor(m_processingFacilityAI.m_inputResource1);
                string resourceInput = Locale.Get("WAREHOUSEPANEL_RESOURCE", m_processingFacilityAI.m_inputResource1.ToString());
                m_inputLabel.text = resourceInput;

                m_outputBuffer.progressColor = IndustryWorldInfoPanel.instance.GetResourceColor(m_processingFacilityAI.m_outputResource);
                string resourceOutput = Locale.Get("WAREHOUSEPANEL_RESOURCE", m_processingFacilityAI.m_outputResource.ToString());
                m_outputLabel.text = resourceOutput;
                string tooltip = StringUtils.SafeFormat(Locale.Get("INUDSTRYBUILDING_PROCESSINGTOOLTIP"), resourceInput, resourceOutput);
                m_arrow1.tooltip = tooltip;
                m_arrow2.tooltip = tooltip;
                m_arrow3.tooltip = tooltip;
                m_inputSprite.spriteName = IndustryWorldInfoPanel.ResourceSpriteName(m_processingFacilityAI.m_inputResource1, false);
                m_outputSprite.spriteName = IndustryWorldInfoPanel.ResourceSpriteName(m_processingFacilityAI.m_outputResource, false);

                // Processing facilities flagged as fish factories do not get the industry area
                // button; the other branches show it for extractors and main or auxiliary industry
                // buildings and hide it for everything else.
                m_ShowIndustryInfoButton.isVisible = !m_processingFacilityAI.isFishFactory;
            }
            else if (m_MainIndustryBuildingAI != null || m_AuxiliaryBuildingAI != null)
            {
                m_ShowIndustryInfoButton.isVisible = true;
            }
            else
            {
                m_ShowIndustryInfoButton.isVisible = false;
            }


            if (pedAreaParkAI != null)
            {
                m_openPedestrianAreaButton.isVisible = true;
            }
            else
            {
                m_openPedestrianAreaButton.isVisible = false;
            }

            // Runs after the industry branch and overrides it for fish producers: the output
            // becomes fish with its own sprite, and the industry button is hidden even if a branch
            // above turned it on.
            if (m_fishingHarborAI != null || m_fishFarmAI != null)
            {
                m_outputBuffer.progressColor = IndustryWorldInfoPanel.instance.GetResourceColor(TransferManager.TransferReason.Fish);
                string resource = Locale.Get("WAREHOUSEPANEL_RESOURCE", "Fish");
                m_outputLabel.text = resource;
                m_arrow3.tooltip = StringUtils.SafeFormat(Locale.Get("INDUSTRYBUILDING_EXTRACTINGTOOLTIP"), resource);
                m_outputSprite.spriteName = "resourceIconFish";
                m_ShowIndustryInfoButton.isVisible = false;
            }

            if (m_fishingHarborAI != null)
            {
                UpdateDeleteFishingRouteButtonEnabledState();
            }

            //Museums and academic works
            bool isMuseum = museumAI != null;
            m_academicWorksPanel.isVisible = m_totalWorksPanel.isVisible = m_academicWorksPanelTitle.isVisible = isMuseum;
            m_openMuseumCampusPanelButton.isVisible = false;
            if (isMuseum)
            {
                m_ShowCampusInfoButton.isVisible = false;
                m_campusType = museumAI.m_campusType;
                int worksCount;
                // The list is rebuilt only when GetAcademicWorks returns true, but worksCount and
                // m_park are still used for the visibility checks and the title below either way.
                if (museumAI.GetAcademicWorks(out worksCount, out m_park))
                {
                    RefreshAcademicWorksList(worksCount);
                }

                bool museumHasPark = m_park != 0;
                bool hasWorks = worksCount != 0;
                m_openMuseumCampusPanelButton.isVisible = museumHasPark;
                m_academicWorksPanel.isVisible = m_totalWorksPanel.isVisible = hasWorks;
                UpdateAcademicWorksTitle(museumHasPark, hasWorks);
            }

            if (hadronColliderAI != null)
            {
                m_wonderEffectPanel.isVisible = true;
                m_wonderEffectLabel.text = Locale.Get("CITYSERVICE_WONDEREFFECTTOGGLE_LABEL");
                m_wonderEffectLabel.tooltip = Locale.Get("CITYSERVICE_WONDEREFFECTTOGGLE_TOOLTIP");
                m_wonderEffectCheckBox.tooltip = Locale.Get("CITYSERVICE_WONDEREFFECTTOGGLE_TOOLTIP");
                // A checked box means the wonder effect is disabled (the EffectDisabled flag is
                // set). Setting isChecked here fires OnWonderEffectCheckBoxCheckChanged, which
                // queues a write of the same flag value.
                m_wonderEffectCheckBox.isChecked = (BuildingManager.instance.m_buildings.m_buffer[(int)m_InstanceID.Building].m_flags2 & Building.Flags2.EffectDisabled) != Building.Flags2.None;
            }
            else
            {
                m_wonderEffectPanel.isVisible = false;
            }

            m_buttonDeleteFishingRoute.isVisible = m_fishingHarborAI != null;

            // Both selectors need a player building AI; vehicles depend on the specific building,
            // while variations are a per-AI check.
            bool canChange = ((m_playerBuildingAI != null) && (m_playerBuildingAI.CanChangeVehicle(buildingID)));
            m_VehicleSelectorContainer.isVisible = canChange;

            bool canChange2 = ((m_playerBuildingAI != null) && (m_playerBuildingAI.CanChangeVariation()));
            m_VariationSelectorContainer.isVisible = canChange2;

            //Airport Info
            PrefabAI ai = building.Info.GetAI();
            m_ShowAirportInfoButton.isVisible = false;

            // Gate, entrance, cargo and auxiliary airport buildings open their own airport area,
            // so the button shows only if the park at the building's position is an airport.
            // Airline headquarters open the first airport area, so the button shows whenever any
            // airport area exists. The two cases use different button labels.
            if (ai is AirportEntranceAI || ai is AirportAuxBuildingAI || ai is AirportCargoGateAI || ai is AirportGateAI)
            {
                var buildingpos = BuildingManager.instance.m_buildings.m_buffer[(int)m_InstanceID.Building].m_position;
                var buildingParkId = DistrictManager.instance.GetPark(buildingpos);

                if (buildingParkId != 0 && DistrictManager.instance.m_parks.m_buffer[buildingParkId].IsAirport)
                {
                    m_ShowAirportInfoButton.isVisible = true;
                    m_ShowAirportInfoButton.localeID = "CITYSERVICEPANEL_AIRPORTAREAINFO";
                }
            }
            else if (ai is AirlineHeadquartersAI)
            {
                if (DistrictManager.instance.GetFirstAirportArea() != 0)
                {
                    m_ShowAirportInfoButton.isVisible = true;
                    m_ShowAirportInfoButton.localeID = "CITYSERVICEPANEL_AIRLINEINFO";
                }
            }


            //Linesoverview
            m_LinesOverviewButton.isVisible = false;

            // Any depot AI offers the lines overview; OnLinesOverviewClicked picks the tab from
            // the building's sub-service.
            DepotAI depotAI = ai as DepotAI;
            if (depotAI != null)
            {
                m_LinesOverviewButton.isVisible = true;
            }

            //Level Up
            m_LevelUpButton.isVisible = m_stockExchangeAI != null;
            UpdateLevelUp();
        }

       
    }

    /// <summary>
    /// The button is disabled at once, then the route check runs as a simulation action and the
    /// result is sent back through the dispatcher to re-enable it. Until that action runs, or when
    /// no fishing harbor is cached, the button stays disabled.
    /// </summary>
    public void UpdateDeleteFishingRouteButtonEnabledState()
    {
        m_buttonDeleteFishingRoute.isEnabled = false;
        SimulationManager.instance.AddAction(() =>
        {

            if (m_fishingHarborAI != null && m_InstanceID.Building != 0)
            {
                bool enable = m_fishingHarborAI.HasFishingRouteSegments(m_InstanceID.Building, ref BuildingManager.instance.m_buildings.m_buffer[m_InstanceID.Building]);
                ThreadHelper.dispatcher.Dispatch(() => m_buttonDeleteFishingRoute.isEnabled = enable);
            }
        });
    }

    public void DisableDeleteFishingRouteButton()
    {
        m_buttonDeleteFishingRoute.isEnabled = false;
    }

    /// <summary>
    /// Deletes only after confirmation: the modal callback receives 1 when the player accepts, and
    /// any other value leaves the route alone.
    /// </summary>
    public void OnDeleteFishingRoute()
    {
        ConfirmPanel.ShowModal("FISHINGHARBOR_DELETEROUTE_MESSAGE", (comp, ret) =>
        {
            if (ret == 1)
            {
                DeleteFishingRoute();
            }
        });
    }

    /// <summary>
    /// The bulldoze tool is fetched before queuing and captured by the lambda. The deletion is
    /// skipped if either it or the cached harbor AI is null when the action runs.
    /// </summary>
    private void DeleteFishingRoute()
    {
        BulldozeTool bulldozeTool = ToolsModifierControl.GetTool<BulldozeTool>();

        SimulationManager.instance.AddAction(() =>
        {
            if (m_fishingHarborAI != null && bulldozeTool != null)
            {
                m_fishingHarborAI.DeleteFishingRoute(m_InstanceID.Building, ref BuildingManager.instance.m_buildings.m_buffer[(int)m_InstanceID.Building], bulldozeTool);
            }
        });
    }

    //Event handlers

    private void OnWonderEffectCheckBoxCheckChanged(UIComponent component, bool value)
    {
        // Only hadron collider buildings react. Checking sets EffectDisabled and unchecking clears
        // it, each as a queued simulation action on the current target's buffer entry.
        ushort buildingID = m_InstanceID.Building;
        Building building = BuildingManager.instance.m_buildings.m_buffer[(int)buildingID];

        HadronColliderAI hadronColliderAI = building.Info.m_buildingAI as HadronColliderAI;
        if (hadronColliderAI != null)
        {
            if (value)
            {
                SimulationManager.instance.AddAction(() =>
                {
                    BuildingManager.instance.m_buildings.m_buffer[(int)m_InstanceID.Building].m_flags2 |= Building.Flags2.EffectDisabled;
                });
            }
            else
            {
                SimulationManager.instance.AddAction(() =>
                {
                    BuildingManager.instance.m_buildings.m_buffer[(int)m_InstanceID.Building].m_flags2 &= ~Building.Flags2.EffectDisabled;
                });
            }
        }
    }

    /// <summary>
    /// Opens the public transport detail panel and picks a tab from the depot's sub-service. Bus
    /// depots at Level3 go to tab 10 and other bus levels to tab 0. Tours at Level5 go to tab 9 and
    /// other tour levels to tab 10. Sub-services not listed leave the index at -1, so the panel
    /// opens without changing its tab.
    /// </summary>
    public void OnLinesOverviewClicked()
    {
        if (m_InstanceID.Type == InstanceType.Building && m_InstanceID.Building != 0)
        {
            ushort buildingID = m_InstanceID.Building;
            BuildingInfo info = BuildingManager.instance.m_buildings.m_buffer[(int)buildingID].Info;
            int tabIndex = -1;

            if (info != null)
            {
                switch (info.m_class.m_subService)
                {
                    case ItemClass.SubService.PublicTransportBus:
                        {
                            ItemClass.Level level = info.m_class.m_level;
                            if (level != ItemClass.Level.Level3)
                            {
                                tabIndex = 0;
                            }
                            else
                            {
                                tabIndex = 10;
                            }
                        }
                        break;
                    case ItemClass.SubService.PublicTransportMetro:
                        tabIndex = 3;
                        break;
                    case ItemClass.SubService.PublicTransportTrain:
                        tabIndex = 4;
                        break;
                    case ItemClass.SubService.PublicTransportShip:
                        tabIndex = 5;
                        break;
                    case ItemClass.SubService.PublicTransportPlane:
                        tabIndex = 6;
                        break;
                    case ItemClass.SubService.PublicTransportTram:
                        tabIndex = 2;
                        break;
                    case ItemClass.SubService.PublicTransportMonorail:
                        tabIndex = 7;
                        break;
                    case ItemClass.SubService.PublicTransportTrolleybus:
                        tabIndex = 1;
                        break;
                    case ItemClass.SubService.PublicTransportTours:
                        {
                            ItemClass.Level level = info.m_class.m_level;
                            if (level != ItemClass.Level.Level5)
                            {
                                tabIndex = 10;
                            }
                            else
                            {
                                tabIndex = 9;
                            }
                        }
                        break;
                }
            }

            PublicTransportDetailPanel detailPanel = UIView.library.Show<PublicTransportDetailPanel>("PublicTransportDetailPanel", true, true);
            if (tabIndex != -1)
            {
                detailPanel.SetActiveTab(tabIndex);
            }
        }
    }

    /// <summary>
    /// The level-up runs as a queued simulation action, and only when the stock exchange AI says it
    /// can be updated at click time. The same action sets m_needResetTarget so Update rebuilds the
    /// panel for the upgraded building.
    /// </summary>
    public void OnLevelUpClicked()
    {
        if (m_stockExchangeAI != null && m_stockExchangeAI.canBeUpdated)
        {
            SimulationManager.instance.AddAction(() =>
            {
                m_stockExchangeAI.LevelUp(m_InstanceID.Building);
                m_needResetTarget = true;
            });
        }
    }

    /// <summary>
    /// When the AI has no upgrade target, the button's text and enabled state are left as they
    /// were.
    /// </summary>
    private void UpdateLevelUp()
    {
        if(m_stockExchangeAI != null && m_stockExchangeAI.m_upgradeTarget) 
        {
            m_LevelUpButton.text = StringUtils.SafeFormat(Locale.Get("CITYWORLDINFO_GETLEVELUP"), m_stockExchangeAI.m_upgradePrice);
            m_LevelUpButton.isEnabled = m_stockExchangeAI.canBeUpdated;
        }
    }

    /// <summary>
    /// Circular buildings and buildings with OnWater placement cannot have routes; every other
    /// building can.
    /// </summary>
    private bool CanBuildingHaveRoutes(ushort id)
    {
        if (BuildingManager.instance.m_buildings.m_buffer[(int)id].Info.m_circular)
        {
            return false;
        }
        if (BuildingManager.instance.m_buildings.m_buffer[(int)id].Info.m_placementMode == BuildingInfo.PlacementMode.OnWater)
        {
            return false;
        }
        return true;
    }
    /// <summary>
    /// Refreshes everything that can change while the same building stays selected: status texts,
    /// the service icon, the action buttons, workers, resource buffers, museum works and the
    /// selectors. At the end it sizes the panel to its wrapper and hides the button and checkbox
    /// rows when none of their children are visible. It reads the typed AI fields cached by
    /// OnSetTarget, so it relies on OnSetTarget having run for the current target.
    /// </summary>
    protected override void UpdateBindings()
    {
        base.UpdateBindings();

        if (Singleton<BuildingManager>.exists && m_InstanceID.Type == InstanceType.Building && m_InstanceID.Building != 0)
        {
            ushort buildingID = m_InstanceID.Building;
            var buildingManager = BuildingManager.instance;
            Building building = buildingManager.m_buildings.m_buffer[(int)buildingID];
            BuildingInfo info = building.Info;
            BuildingAI ai = info.m_buildingAI;

            if (ai is TransportStationAI transportStationAI)
            {
                TransportInfo lineType = transportStationAI.GetTransportLineInfo();
                TransportInfo secondaryLineType = transportStationAI.GetSecondaryTransportLineInfo();
                // The intercity checkbox applies only to transport stations whose primary or
                // secondary line type is a train.
                m_intercityTrainsPanel.isVisible = ((lineType != null && lineType.m_class.m_subService == ItemClass.SubService.PublicTransportTrain) ||
                                                    (secondaryLineType != null && secondaryLineType.m_class.m_subService == ItemClass.SubService.PublicTransportTrain));
            }
            else
            {
                m_intercityTrainsPanel.isVisible = false;
            }

            m_Type.text = Singleton<BuildingManager>.instance.GetDefaultBuildingName(buildingID, InstanceID.Empty);
            m_Status.text = ai.GetLocalizedStatus(buildingID, ref buildingManager.m_buildings.m_buffer[m_InstanceID.Building]);
            m_Upkeep.text = LocaleFormatter.FormatUpkeep(ai.GetResourceRate(buildingID, ref buildingManager.m_buildings.m_buffer[buildingID], EconomyManager.Resource.Maintenance), false);

            m_Thumbnail.atlas = info.m_Atlas;
            m_Thumbnail.spriteName = info.m_Thumbnail;
            // The thumbnail is resized to its sprite's pixel size only when the atlas has that
            // sprite; otherwise it keeps its previous size.
            if (m_Thumbnail.atlas != null && !string.IsNullOrEmpty(m_Thumbnail.spriteName))
            {
                UITextureAtlas.SpriteInfo spriteInfo = m_Thumbnail.atlas[m_Thumbnail.spriteName];
                if (spriteInfo != null)
                {
                    m_Thumbnail.size = spriteInfo.pixelSize;
                }
            }

            m_BuildingDesc.text = info.GetLocalizedDescriptionShort();
            m_BuildingInfo.text = ai.GetLocalizedStats(buildingID, ref buildingManager.m_buildings.m_buffer[buildingID]);
            // An empty stats string hides the info label instead of leaving a blank gap.
            m_BuildingInfo.isVisible = (m_BuildingInfo.text != string.Empty);
            // Disaster buildings borrow the fire department icon. Education and varsity sports
            // share the education icon. Police uses a combined police-and-banks icon and locale
            // key when the FinancialDistrictsDLC ownership check passes. Extractor, processor and
            // warehouse sprites then replace the icon while the tooltip keeps the service name.
            // Fishing buildings get their own sprite, split between fish producers and the rest.
            ItemClass.Service service = info.GetService();
            if (service == ItemClass.Service.Disaster)
            {
                service = ItemClass.Service.FireDepartment;
            }
            if (service != ItemClass.Service.None)
            {
                string serviceName = Utils.GetNameByValue(service, "Game");
                string atlasName = "ToolbarIcon" + serviceName;
                string locale = "MAIN_TOOL";

                if (service == ItemClass.Service.PlayerEducation || service == ItemClass.Service.VarsitySports)
                {
                    serviceName = "Education";
                    atlasName = "ToolbarIconEducation";
                }
                else if (service == ItemClass.Service.PoliceDepartment && SteamHelper.IsDLCOwned(SteamHelper.DLC.FinancialDistrictsDLC))
                {
                    atlasName = "ToolbarIconPoliceAndBanks";
                    locale = "MAIN_TOOL_PU";
                }

                if (m_extractingFacilityAI != null)
                {
                    atlasName = "UIFilterExtractorBuildings";
                }
                else if (m_processingFacilityAI != null)
                {
                    atlasName = "UIFilterProcessingBuildings";
                }
                else if (m_warehouseAI != null)
                {
                    atlasName = "SubBarIndustryWarehouses";
                }

                if (service == ItemClass.Service.Fishing)
                {
                    if (m_fishFarmAI != null || m_fishingHarborAI != null)
                    {
                        atlasName = "UIFilterFishingExtractorBuildings";
                    }
                    else
                    {
                        atlasName = "InfoIconFishing";
                    }
                }

                m_BuildingService.spriteName = atlasName;
                m_BuildingService.tooltip = Locale.Get(locale, serviceName);
            }
            m_BuildingService.isVisible = (service != ItemClass.Service.None);
            // With a null AI both the Empty and Move buttons fall back to hidden or disabled.
            // Visibility asks whether this kind of building can ever be emptied, while the enabled
            // state asks about this building right now.
            m_EmptyButton.isVisible = ai?.CanBeEmptied() ?? false;
            m_EmptyButton.isEnabled = ai?.CanBeEmptied(buildingID, ref buildingManager.m_buildings.m_buffer[buildingID]) ?? false;
            m_MoveButton.isEnabled = ai?.CanBeRelocated(buildingID, ref buildingManager.m_buildings.m_buffer[buildingID]) ?? false;
            SetSpecialActionButtonImages();
            // A collapsed building hides the normal actions and disables the variation dropdown.
            // Its rebuild button is shown only when the NaturalDisasters expansion is available.
            // The tooltip shows either the disaster-service message or the relocation cost, using
            // the same levelUpProgress test as CanRebuild, so whenever rebuilding is blocked by
            // that test the tooltip says why. A burning building also hides the actions and locks
            // the dropdown.
            if ((building.m_flags & Building.Flags.Collapsed) != 0)
            {
                m_RebuildButton.tooltip = IsDisasterServiceRequired() ? Locale.Get("CITYSERVICE_TOOLTIP_DISASTERSERVICEREQUIRED") : LocaleFormatter.FormatCost(ai.GetRelocationCost(), false);
                m_RebuildButton.isVisible = LoadingManager.instance.SupportsExpansion(Expansion.NaturalDisasters);
                m_RebuildButton.isEnabled = CanRebuild();
                m_ActionPanel.isVisible = false;
                m_VariationDropdown.isEnabled = false;
                m_VariationDropdown.tooltip = Locale.Get("VARIATIONBUILDING_COLLAPSED_TOOLTIP");
            }
            else if (building.m_fireIntensity > 0)
            {
                m_ActionPanel.isVisible = false;
                m_VariationDropdown.isEnabled = false;
                m_VariationDropdown.tooltip = Locale.Get("VARIATIONBUILDING_ONFIRE_TOOLTIP");
            }
            else
            {
                m_RebuildButton.isVisible = false;
                m_ActionPanel.isVisible = true;
                m_VariationDropdown.isEnabled = true;
                m_VariationDropdown.tooltip = string.Empty;
            }

            // Gated on the label that OnSetTarget shows only when the building has workplaces.
            if ((m_workersInfoLabel.isVisible) && (m_playerBuildingAI != null))
            {
                UpdateWorkers(buildingID, ref buildingManager.m_buildings.m_buffer[buildingID]);
            }

            // resource buffers
            if (m_extractingFacilityAI != null)
            {
                int rawOutputBuffer = BuildingManager.instance.m_buildings.m_buffer[(int)m_InstanceID.Building].m_customBuffer1;
                int outputBufferSize = m_extractingFacilityAI.GetOutputBufferSize(m_InstanceID.Building, ref BuildingManager.instance.m_buildings.m_buffer[(int)m_InstanceID.Building]);
                m_outputBuffer.value = IndustryWorldInfoPanel.SafelyNormalize(rawOutputBuffer, outputBufferSize);
                m_outputSection.tooltip = StringUtils.SafeFormat(Locale.Get("INDUSTRYPANEL_BUFFERTOOLTIP"),
                    IndustryWorldInfoPanel.FormatResource((uint)rawOutputBuffer),
                    IndustryWorldInfoPanel.FormatResourceWithUnit((uint)outputBufferSize, m_extractingFacilityAI.m_outputResource));
            }

            if (m_processingFacilityAI != null)
            {
                int rawInputBuffer = BuildingManager.instance.m_buildings.m_buffer[(int)m_InstanceID.Building].m_customBuffer2;
                int inputBufferSize = m_processingFacilityAI.GetInputBufferSize1(m_InstanceID.Building, ref BuildingManager.instance.m_buildings.m_buffer[(int)m_InstanceID.Building]);
                m_inputBuffer.value = IndustryWorldInfoPanel.SafelyNormalize(rawInputBuffer, inputBufferSize);
                m_inputSection.tooltip = StringUtils.SafeFormat(Locale.Get("INDUSTRYPANEL_BUFFERTOOLTIP"),
                    IndustryWorldInfoPanel.FormatResource((uint)rawInputBuffer),
                    IndustryWorldInfoPanel.FormatResourceWithUnit((uint)inputBufferSize, m_processingFacilityAI.m_inputResource1));

                int rawOutputBuffer = BuildingManager.instance.m_buildings.m_buffer[(int)m_InstanceID.Building].m_customBuffer1;
                int outputBufferSize = m_processingFacilityAI.GetOutputBufferSize(m_InstanceID.Building, ref BuildingManager.instance.m_buildings.m_buffer[(int)m_InstanceID.Building]);
                m_outputBuffer.value = IndustryWorldInfoPanel.SafelyNormalize(rawOutputBuffer, outputBufferSize);
                m_outputSection.tooltip = StringUtils.SafeFormat(Locale.Get("INDUSTRYPANEL_BUFFERTOOLTIP"),
                    IndustryWorldInfoPanel.FormatResource((uint)rawOutputBuffer),
                    IndustryWorldInfoPanel.FormatResourceWithUnit((uint)outputBufferSize, m_processingFacilityAI.m_outputResource));
            }

            // Fish farms and fishing harbors keep fish in m_customBuffer2 in units of 100, so the
            // raw value is scaled first: a stored 35 becomes 3500 before being compared with the
            // storage size. The harbor's size is a fixed field, while the farm asks its AI.
            if (m_fishFarmAI != null)
            {
                int rawOutputBuffer = BuildingManager.instance.m_buildings.m_buffer[(int)m_InstanceID.Building].m_customBuffer2 * 100;
                int outputBufferSize = m_fishFarmAI.GetStorageBufferSize(m_InstanceID.Building, ref BuildingManager.instance.m_buildings.m_buffer[m_InstanceID.Building]);
                m_outputBuffer.value = IndustryWorldInfoPanel.SafelyNormalize(rawOutputBuffer, outputBufferSize);
                m_outputSection.tooltip = StringUtils.SafeFormat(Locale.Get("INDUSTRYPANEL_BUFFERTOOLTIP"),
                    IndustryWorldInfoPanel.FormatResource((uint)rawOutputBuffer),
                    IndustryWorldInfoPanel.FormatResourceWithUnit((uint)outputBufferSize, m_fishFarmAI.m_outputResource));
            }
            else if (m_fishingHarborAI != null)
            {
                int rawOutputBuffer = BuildingManager.instance.m_buildings.m_buffer[(int)m_InstanceID.Building].m_customBuffer2 * 100;
                int outputBufferSize = m_fishingHarborAI.m_storageBufferSize;
                m_outputBuffer.value = IndustryWorldInfoPanel.SafelyNormalize(rawOutputBuffer, outputBufferSize);
                m_outputSection.tooltip = StringUtils.SafeFormat(Locale.Get("INDUSTRYPANEL_BUFFERTOOLTIP"),
                    IndustryWorldInfoPanel.FormatResource((uint)rawOutputBuffer),
                    IndustryWorldInfoPanel.FormatResourceWithUnit((uint)outputBufferSize, m_fishingHarborAI.m_outputResource));
            }

            //Museums and academic works
            MuseumAI museumAI = ai as MuseumAI;
            if (museumAI != null)
            {
                // The park is re-read every pass, and the list is rebuilt only when the park's
                // work count differs from the rows on screen, so a steady count costs nothing.
                m_park = museumAI.GetPark();

                int works = DistrictManager.instance.m_parks.m_buffer[m_park].m_academicWorksData.m_worksCount;
                if (works != m_worksList.items.Count)
                {
                    RefreshAcademicWorksList(works);

                    bool museumHasPark = m_park != 0;
                    bool hasWorks = works != 0;
                    m_academicWorksPanel.isVisible = hasWorks;
                    UpdateAcademicWorksTitle(museumHasPark, hasWorks);
                }

                // Centres the works layout by padding its left side with half the spare width; a
                // wrapper 654 wide gives (654 - 454) / 2 = 100.
                int width = (int)(m_wrapper.width - 454f) / 2;
                m_academicWorksLayout.autoLayoutPadding = new RectOffset(width, 0, 0, 0);
            }

            m_VehicleSelector.buildingId = buildingID;
            m_VehicleSelector.Refresh();

            m_VariationSelector.buildingId = buildingID;
            m_VariationSelector.Refresh();

            // set width
            component.size = m_wrapper.size;
            m_mainBottom.width = m_wrapper.width;
            m_BuildingInfo.width = m_right.width;
        }

        // Runs even when no building is targeted, so the budget button always follows the Economy
        // unlock.
        m_BudgetButton.isEnabled = ToolsModifierControl.IsUnlocked(UnlockManager.Feature.Economy);

        // isVisibleSelf is used instead of isVisible so each child's own flag counts, whatever the
        // state of the row that contains it.
        m_Parkbuttons.isVisible = m_LinesOverviewButton.isVisibleSelf ||
                                    m_ShowCampusInfoButton.isVisibleSelf ||
                                    m_ShowAirportInfoButton.isVisibleSelf ||
                                    m_ShowIndustryInfoButton.isVisibleSelf ||
                                    m_ShowParkInfoButton.isVisibleSelf ||
                                    m_buttonDeleteFishingRoute.isVisibleSelf ||
                                    m_openMuseumCampusPanelButton.isVisibleSelf ||
                                    m_VehicleSelectorContainer.isVisibleSelf ||
                                    m_VariationSelectorContainer.isVisibleSelf ||
                                    m_openPedestrianAreaButton.isVisibleSelf ||
                                    m_LevelUpButton.isVisibleSelf;

        m_Checkboxes.isVisible = m_intercityTrainsPanel.isVisibleSelf || m_wonderEffectPanel.isVisibleSelf;

        // The checkbox row takes 21 units of height when the button row is shown and 42 when it is
        // not.
        m_Checkboxes.height = m_Parkbuttons.isVisible ? 21 : 42;
    }

    /// <summary>
    /// Three titles: with a park and works, the title prefix plus the park name; with a park but no
    /// works, the "no works to display" text; without a park, the "no" text followed by the campus
    /// area name built from m_campusType.
    /// </summary>
    private void UpdateAcademicWorksTitle(bool hasPark, bool hasWorks)
    {
        string text = string.Empty;
        string str = string.Empty;
        if (hasPark && hasWorks)
        {
            text = Locale.Get("MUSEUMPANEL_ACADEMICWORKSPANEL_TITLEPREFIX");
            str = " " + DistrictManager.instance.GetParkName(m_park);
        }
        else if (hasPark)
        {
            text = Locale.Get("MUSEUMPANEL_ACADEMICWORKS_NOWORKSTODISPLAY");
        }
        else
        {
            string campusStringName = System.Enum.GetName(typeof(DistrictPark.ParkType), m_campusType);
            string text2 = "CampusArea" + campusStringName;

            text = Locale.Get("MUSEUMPANEL_ACADEMICWORKS_NO");
            str = " " + Locale.Get("MAIN_CATEGORY", text2);
        }
        m_academicWorksPanelTitle.text = text + str;
    }

    /// <summary>
    /// Asks AcademicWorksData for the works of the current park and campus type as three parallel
    /// lists, then fills one template row per name. The index i keeps thumbnails, names and
    /// descriptions aligned. Each row's sprite is "AWIcon" plus the thumbnail key, and its tooltip
    /// is the name, a blank line and the description.
    /// </summary>
    private void RefreshAcademicWorksList(int worksCount)
    {
        List<string> thumbnails = new List<string>();
        List<string> names = new List<string>();
        List<string> descriptions = new List<string>();
        AcademicWorksData.GetAllAvailableAcademicWorks(ref DistrictManager.instance.m_parks.m_buffer[m_park].m_academicWorksData, m_campusType, thumbnails, names, descriptions);

        int i = 0;
        foreach (var item in m_worksList.SetItemCount(names.Count))
        {
            UISprite Thumbnail = (UISprite)item.Find<UISprite>("WorkThumbnail");
            UILabel Name = (UILabel)item.Find<UILabel>("WorkName");

            Thumbnail.spriteName = "AWIcon" + thumbnails[i];
            Name.text = names[i];

            string desc = names[i] + System.Environment.NewLine + System.Environment.NewLine + descriptions[i];
            item.tooltip = desc;
            Name.tooltip = desc;
            Thumbnail.tooltip = desc;
            i++;
        }

        // The total label is built from the passed worksCount, not from the number of rows filled
        // above.
        string total = (string)LocaleFormatter.FormatGeneric("CAMPUSPANEL_TOTALWORKS", new object[1] { worksCount });
        total += " / 48";
        m_totalAcademicWorksLabel.text = total;
        // Height grows by 70 per work after the first, capped at 210 extra: 0 or 1 works give 100,
        // 3 works give 240, and 4 or more give 310. The scrollbar gets the same height.
        m_academicWorksContainer.height = m_scrollbar.height = 100f + Mathf.Clamp((float)70 * (worksCount - 1), 0f, 210f);
    }

    /// <summary>
    /// Both the tooltip and the icon follow the current emptying state, so the button always offers
    /// the opposite action.
    /// </summary>
    public void SetSpecialActionButtonImages()
    {
        m_EmptyButton.tooltipLocaleID = isEmptying ? "CITYSERVICE_STOPEMPTY" : "CITYSERVICE_EMPTY";
        m_EmptyButton.normalFgSprite = isEmptying ? "StopEmptyingIcon" : "EmptyIcon";
    }

    /// <summary>
    /// Opens the economy panel and hides this panel, only once the Economy feature is unlocked.
    /// </summary>
    public void OnBudgetClicked()
    {
        if (ToolsModifierControl.IsUnlocked(UnlockManager.Feature.Economy))
        {
            ToolsModifierControl.mainToolbar.ShowEconomyPanel(1);
            Hide<CityServiceWorldInfoPanel>();
        }
    }

    /// <summary>
    /// Toggles emptying; because the setter only queues the change, the icon swaps when
    /// UpdateBindings next reads the flag.
    /// </summary>
    public void OnSpecialActionClicked()
    {
        isEmptying = !isEmptying;
    }

    /// <summary>
    /// Starts moving the building. RelocateCompleted is subscribed first so the tool can report the
    /// result. keepThisWorldInfoPanel is set so switching tools does not close this panel. The
    /// BuildingTool is told which building to move, with no prefab. Then the panel fades out and
    /// the moving panel appears.
    /// </summary>
    public void OnRelocateBuilding()
    {
        if (ToolsModifierControl.GetTool<BuildingTool>() != null)
        {
            ToolsModifierControl.GetTool<BuildingTool>().m_relocateCompleted += RelocateCompleted;
        }
        ToolsModifierControl.keepThisWorldInfoPanel = true;
        BuildingTool tool = ToolsModifierControl.SetTool<BuildingTool>();
        tool.m_prefab = null;
        tool.m_relocate = m_InstanceID.Building;
        m_IsRelocating = true;
        TempHide();
    }

    /// <summary>
    /// The whole rebuild runs as one simulation action and rechecks the Collapsed flag there, so a
    /// building that changed state before the action ran is left alone. The relocation cost is
    /// fetched from the construction budget, and the main building is relocated onto its own
    /// position and angle. Any sub-buildings are then created fresh.
    /// </summary>
    public void OnRebuildClicked()
    {
        ushort buildingID = m_InstanceID.Building;

        if (buildingID != 0)
        {
            SimulationManager.instance.AddAction(() =>
            {
                var buildingManager = BuildingManager.instance;
                BuildingInfo info = buildingManager.m_buildings.m_buffer[(int)buildingID].Info;
                if ((info != null) && ((buildingManager.m_buildings.m_buffer[(int)buildingID].m_flags & Building.Flags.Collapsed) != Building.Flags.None))
                {
                    int cost = info.m_buildingAI.GetRelocationCost();
                    Singleton<EconomyManager>.instance.FetchResource(EconomyManager.Resource.Construction, cost, info.m_class);

                    Vector3 position = buildingManager.m_buildings.m_buffer[(int)buildingID].m_position;
                    float angle = buildingManager.m_buildings.m_buffer[(int)buildingID].m_angle;
                    bool fixedHeight = info.m_fixedHeight;
                    RebuildBuilding(info, position, angle, buildingID, fixedHeight);

                    if (info.m_subBuildings != null && info.m_subBuildings.Length != 0)
                    {
                        Matrix4x4 matrix4x = default(Matrix4x4);
                        // The parent's angle is in radians; 57.29578 converts it to degrees for
                        // Quaternion.AngleAxis, and the rotation is about Vector3.down to match
                        // the building's angle direction.
                        matrix4x.SetTRS(position, Quaternion.AngleAxis(angle * 57.29578f, Vector3.down), Vector3.one);
                        for (int i = 0; i < info.m_subBuildings.Length; i++)
                        {
                            BuildingInfo subInfo = info.m_subBuildings[i].m_buildingInfo;
                            Vector3 subPosition = matrix4x.MultiplyPoint(info.m_subBuildings[i].m_position);
                            // Sub-building angles are stored in degrees and converted to radians
                            // before adding the parent's angle, since RebuildBuilding takes
                            // radians.
                            float subAngle = info.m_subBuildings[i].m_angle * ((float)System.Math.PI / 180f) + angle;
                            bool subFixedHeight = info.m_subBuildings[i].m_fixedHeight;
                            ushort subBuilding = RebuildBuilding(subInfo, subPosition, subAngle, 0, subFixedHeight);

                            // buildingID advances to each new sub-building, so the links form a
                            // chain (main to first sub, first sub to second) rather than all
                            // pointing to the main building. Sub-buildings are marked Untouchable.
                            // A failed creation leaves the chain at its previous link.
                            if (buildingID != 0 && subBuilding != 0)
                            {
                                buildingManager.m_buildings.m_buffer[(int)buildingID].m_subBuilding = subBuilding;
                                buildingManager.m_buildings.m_buffer[(int)subBuilding].m_parentBuilding = buildingID;
                                buildingManager.m_buildings.m_buffer[(int)subBuilding].m_flags |= Building.Flags.Untouchable;
                                buildingID = subBuilding;
                            }
                        }
                    }
                }
            });
        }
    }

    // Rebuilds or recreates the building at the given place
    private ushort RebuildBuilding(BuildingInfo info, Vector3 position, float angle, ushort buildingID, bool fixedHeight)
    {
        ushort newBuilding = 0;
        bool buildingCreated = false;

        if (buildingID != 0)
        {
            // relocate
            Singleton<BuildingManager>.instance.RelocateBuilding(buildingID, position, angle);
            newBuilding = buildingID;
            buildingCreated = true;
        }
        else if (Singleton<BuildingManager>.instance.CreateBuilding(out newBuilding, ref Singleton<SimulationManager>.instance.m_randomizer, info, position, angle, 0, Singleton<SimulationManager>.instance.m_currentBuildIndex))
        {
            if (fixedHeight)
            {
                BuildingManager.instance.m_buildings.m_buffer[newBuilding].m_flags |= Building.Flags.FixedHeight;
            }
            SimulationManager.instance.m_currentBuildIndex++;
            buildingCreated = true;
        }

        if (buildingCreated)
        {
            int serviceIndex = ItemClass.GetPublicServiceIndex(info.m_class.m_service);
            if (serviceIndex != -1)
            {
                BuildingManager.instance.m_buildingDestroyed2.Disable();
                GuideManager.instance.m_serviceNotUsed[serviceIndex].Disable();
                GuideManager.instance.m_serviceNeeded[serviceIndex].Deactivate();
                CoverageManager.instance.CoverageUpdated(info.m_class.m_service, info.m_class.m_subService, info.m_class.m_level);
            }
            BuildingTool.DispatchPlacementEffect(info, 0, position, angle, info.m_cellWidth, info.m_cellLength, false, false);
        }

        return newBuilding;
    }


    /// <summary>
    /// Rebuilding needs two things: m_levelUpProgress equal to 255, and the construction budget
    /// able to pay the full relocation cost. PeekResource must return the whole cost; a partial
    /// amount counts as not affordable.
    /// </summary>
    public bool CanRebuild()
    {
        ushort buildingID = m_InstanceID.Building;
        if (buildingID != 0 && BuildingManager.instance.m_buildings.m_buffer[buildingID].m_levelUpProgress == 255)
        {
            BuildingInfo info = BuildingManager.instance.m_buildings.m_buffer[buildingID].Info;
            if (info != null)
            {
                int cost = info.m_buildingAI.GetRelocationCost();
                if (Singleton<EconomyManager>.instance.PeekResource(EconomyManager.Resource.Construction, cost) == cost)
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// The opposite of CanRebuild's first test: any m_levelUpProgress other than 255 means the
    /// disaster service message is shown instead of the cost.
    /// </summary>
    private bool IsDisasterServiceRequired()
    {
        ushort buildingID = m_InstanceID.Building;
        if (buildingID != 0)
        {
            return BuildingManager.instance.m_buildings.m_buffer[buildingID].m_levelUpProgress != byte.MaxValue;
        }
        return false;
    }

    //Button: Open Park
    public void OpenParkInfoPanel()
    {
        ushort buildingID = m_InstanceID.Building;
        Vector3 position = BuildingManager.instance.m_buildings.m_buffer[(int)buildingID].m_position;

        InstanceID id = new InstanceID();
        id.Park = DistrictManager.instance.GetPark(position);
        WorldInfoPanel.Show<ParkWorldInfoPanel>(position, id);

        //Hide self
        OnCloseButton();
    }

    //Button: Open Industry Area
    public void OpenIndustryInfoPanel()
    {
        ushort buildingID = m_InstanceID.Building;
        Vector3 position = BuildingManager.instance.m_buildings.m_buffer[(int)buildingID].m_position;

        InstanceID id = new InstanceID();
        id.Park = DistrictManager.instance.GetPark(position);
        WorldInfoPanel.Show<IndustryWorldInfoPanel>(position, id);

        //Hide self
        OnCloseButton();
    }


    //Button: Open pedestrian area
    public void OpenPedAreaInfoPanel()
    {
        ushort buildingID = m_InstanceID.Building;
        Vector3 position = BuildingManager.instance.m_buildings.m_buffer[(int)buildingID].m_position;

        InstanceID id = new InstanceID();
        id.Park = DistrictManager.instance.GetPark(position);
        WorldInfoPanel.Show<PedestrianZoneWorldInfoPanel>(position, id);

        //Hide self
        OnCloseButton();
    }


    //Button: Open Campus Info
    public void OpenCampusInfoPanel()
    {
        ushort buildingID = m_InstanceID.Building;
        Vector3 position = BuildingManager.instance.m_buildings.m_buffer[(int)buildingID].m_position;

        InstanceID id = new InstanceID();
        id.Park = DistrictManager.instance.GetPark(position);
        WorldInfoPanel.Show<CampusWorldInfoPanel>(position, id);

        //Hide self
        OnCloseButton();
    }

    //Button: Open Airport Info
    public void OpenAirportInfoPanel()
    {
        var buildingID = m_InstanceID.Building;
        PrefabAI ai = BuildingManager.instance.m_buildings.m_buffer[(int)buildingID].Info.GetAI();

        InstanceID id = new InstanceID();

        if (ai is AirlineHeadquartersAI)
        {
            id.Park = (byte)DistrictManager.instance.GetFirstAirportArea();
            Vector3 posFirstArea = DistrictManager.instance.m_parks.m_buffer[id.Park].m_nameLocation;

            WorldInfoPanel.Show<AirportWorldInfoPanel>(posFirstArea, id);
            UIPanel panel = UIView.library.Get<UIPanel>("AirportWorldInfoPanel");

            //Select the Airlines tab
            UITabstrip tabstrip = panel.Find<UITabstrip>("Tabstrip");
            tabstrip.selectedIndex = 2;
        }
        else
        {
            Vector3 position = BuildingManager.instance.m_buildings.m_buffer[(int)buildingID].m_position;
            id.Park = DistrictManager.instance.GetPark(position);

            WorldInfoPanel.Show<AirportWorldInfoPanel>(position, id);
        }

        //Hide self
        OnCloseButton();
    }

    /// <summary>
    /// Uses m_park set by the museum code instead of the park at the building's position, since a
    /// museum's campus need not contain the museum.
    /// </summary>
    public void OpenMuseumParkInfoPanel()
    {
        ushort buildingID = m_InstanceID.Building;
        Vector3 position = BuildingManager.instance.m_buildings.m_buffer[(int)buildingID].m_position;

        InstanceID id = new InstanceID();
        id.Park = m_park;
        WorldInfoPanel.Show<CampusWorldInfoPanel>(position, id);

        //Hide self
        OnCloseButton();
    }

    //Updates worker info
    private void UpdateWorkers(ushort buildingID, ref Building building)
    {
        if (CitizenManager.exists && m_playerBuildingAI != null)
        {
            int uneducatedCount;
            int education1Count;
            int education2Count;
            int education3Count;
            m_playerBuildingAI.CountWorkPlaces(out uneducatedCount, out education1Count, out education2Count, out education3Count);
            var citizenManager = CitizenManager.instance;

            uint citizenUnit = building.m_citizenUnits;
            int unitCounter = 0;
            int workers = 0;
            int buildingWorkPlaces = 0;
            int uneducated = 0;
            int education1 = 0;
            int education2 = 0;
            int education3 = 0;
            buildingWorkPlaces = uneducatedCount + education1Count + education2Count + education3Count;
            while (citizenUnit != 0u)
            {
                uint nextUnit = citizenManager.m_units.m_buffer[citizenUnit].m_nextUnit;
                if ((citizenManager.m_units.m_buffer[citizenUnit].m_flags & CitizenUnit.Flags.Work) != 0)
                {
                    for (int i = 0; i < 5; i++)
                    {
                        uint citizen = citizenManager.m_units.m_buffer[citizenUnit].GetCitizen(i);
                        if (citizen != 0u && !citizenManager.m_citizens.m_buffer[citizen].Dead && (citizenManager.m_citizens.m_buffer[citizen].m_flags & Citizen.Flags.MovingIn) == Citizen.Flags.None)
                        {
                            workers++;
                            switch (citizenManager.m_citizens.m_buffer[citizen].EducationLevel)
                            {
                                case Citizen.Education.Uneducated:
                                    uneducated++;
                                    break;
                                case Citizen.Education.OneSchool:
                                    education1++;
                                    break;
                                case Citizen.Education.TwoSchools:
                                    education2++;
                                    break;
                                case Citizen.Education.ThreeSchools:
                                    education3++;
                                    break;
                            }
                        }
                    }
                }
                citizenUnit = nextUnit;
                // Stops the walk with a logged error once more than 524288 units have been
                // visited, so a looped list cannot hang the panel.
                if (++unitCounter > 524288)
                {
                    CODebugBase<LogChannel>.Error(LogChannel.Core, "Invalid list detected!\n" + System.Environment.StackTrace);
                    break;
                }
            }

            // A worker counts as over-educated when their level has more workers than places and
            // there are spare places at lower levels to spill into. Example: places 10/5/3/2 and
            // workers 4/8/3/0 give 6 spare uneducated places. The 3 extra educated workers all
            // fit, so 3 are over-educated, and the spare count becomes 6 + (5 - 8) = 3 for the
            // next level.
            int overEducated = 0;
            int placeForUneducated = uneducatedCount - uneducated; // first check if uneducated don't fill their workplaces
            if (education1 > education1Count)
            {
                overEducated += Mathf.Max(0, Mathf.Min(placeForUneducated, education1 - education1Count));
            }

            placeForUneducated += education1Count - education1;
            if (education2 > education2Count)
            {
                overEducated += Mathf.Max(0, Mathf.Min(placeForUneducated, education2 - education2Count));
            }

            placeForUneducated += education2Count - education2;
            if (education3 > education3Count)
            {
                overEducated += Mathf.Max(0, Mathf.Min(placeForUneducated, education3 - education3Count));
            }
            // Picks the singular locale text for exactly one over-educated worker, and hides the
            // line when there are none.
            string baseLocaleText = Locale.Get(overEducated == 1 ? "ZONEDBUILDING_OVEREDUCATEDWORKER" : "ZONEDBUILDING_OVEREDUCATEDWORKERS");
            m_OverWorkSituation.text = StringUtils.SafeFormat(baseLocaleText, overEducated);
            m_OverWorkSituation.isVisible = (overEducated > 0);

            m_UneducatedPlaces.text = uneducatedCount.ToString();
            m_EducatedPlaces.text = education1Count.ToString();
            m_WellEducatedPlaces.text = education2Count.ToString();
            m_HighlyEducatedPlaces.text = education3Count.ToString();
            m_UneducatedWorkers.text = uneducated.ToString();
            m_EducatedWorkers.text = education1.ToString();
            m_WellEducatedWorkers.text = education2.ToString();
            m_HighlyEducatedWorkers.text = education3.ToString();
            // Free jobs are workplaces minus workers, clamped at 0 so more workers than places
            // never shows a negative number.
            m_JobsAvailLegend.text = Mathf.Max(0, buildingWorkPlaces - (uneducated + education1 + education2 + education3)).ToString();

            int uneducatedPercent = GetValue(uneducatedCount, buildingWorkPlaces);
            int educated1Percent = GetValue(education1Count, buildingWorkPlaces);
            int educated2Percent = GetValue(education2Count, buildingWorkPlaces);
            int educated3Percent = GetValue(education3Count, buildingWorkPlaces);
            // Floored percentages can add up to less than 100. When they do, and the total is not
            // 0, the uneducated slice takes the remainder: places 1/1/1/0 of 3 give 33/33/33/0,
            // and uneducated becomes 34.
            int totalPercent = uneducatedPercent + educated1Percent + educated2Percent + educated3Percent;
            if ((totalPercent != 0) && (totalPercent != 100))
            {
                uneducatedPercent = 100 - educated1Percent - educated2Percent - educated3Percent;
            }

            m_WorkPlacesEducationChart.SetValues(uneducatedPercent, educated1Percent, educated2Percent, educated3Percent);

            int uneducatedWorkerPercent = GetValue(uneducated, buildingWorkPlaces);
            int educated1WorkerPercent = GetValue(education1, buildingWorkPlaces);
            int educated2WorkerPercent = GetValue(education2, buildingWorkPlaces);
            int educated3WorkerPercent = GetValue(education3, buildingWorkPlaces);
            int unoccupiedWorkerPercent = 0;
            int currentWorkersPercent = uneducatedWorkerPercent + educated1WorkerPercent + educated2WorkerPercent + educated3WorkerPercent;

            // The worker slices are percentages of all workplaces, so whatever they leave below
            // 100 goes to the unoccupied slice. This includes rounding remainders.
            unoccupiedWorkerPercent = 100 - currentWorkersPercent;
            m_WorkersEducationChart.SetValues(uneducatedWorkerPercent, educated1WorkerPercent, educated2WorkerPercent, educated3WorkerPercent, unoccupiedWorkerPercent);

            m_workersInfoLabel.text = StringUtils.SafeFormat(Locale.Get("ZONEDBUILDING_WORKERS"), new object[] { workers, buildingWorkPlaces });
        }
    }

    //utility for UpdateWorkers()
    private static int GetValue(int value, int total)
    {
        float perc = (float)value / (float)total;
        return Mathf.Clamp(Mathf.FloorToInt(perc * 100), 0, 100);
    }

    //Utility for UpdateWorkers() and coloring. RGBA values CAN NOT be negative. Default scalar to use with m_WorkersColorScalar.
    private Color32 MultiplyColor(Color col, float scalar)
    {
        Color newCol = col * scalar;
        newCol.a = col.a;
        return (Color32)newCol;
    }
}
