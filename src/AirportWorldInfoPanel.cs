/*
 * Drives the info panel shown for an airport area. Start looks up the child controls by name,
 * wires their events, and builds the airline brand buttons and the policy list. OnSetTarget fills
 * the panel for the selected park, and UpdateBindings refreshes the live figures on each binding
 * pass. Changes to the ticket price, airline color, policies and area name are queued onto the
 * simulation thread with SimulationManager.AddAction. Follow-up UI work is sent back through
 * ThreadHelper.dispatcher. Per-park figures come from the park buffer at m_InstanceID.Park, while
 * ticket price and color are read and written at buffer element 0 whichever airport is shown.
 */
using System;
using System.Collections.Generic;
using ColossalFramework;
using ColossalFramework.DataBinding;
using ColossalFramework.Globalization;
using ColossalFramework.Plugins;
using ColossalFramework.UI;
using UnityEngine;
using System.Collections;
using ColossalFramework.Math;
using ColossalFramework.Threading;

/// <summary>
/// Shared airline state lives outside the targeted park. The name is in the static
/// DistrictPark.m_airlineName and the brand is in DistrictManager.Airline, so every airport panel
/// shows and edits the same airline.
/// </summary>
public class AirportWorldInfoPanel : WorldInfoPanel
{
    /// <summary>
    /// Key passed to Utils.GetOrderedEnumData to select which policies appear in this panel's list.
    /// The same key is used for building, coloring and tooltipping the list, so all three index the
    /// same ordered policy data.
    /// </summary>
    static readonly string AIRPORT_AREA_POLICYID = "AirportArea";

    /// <summary>
    /// Used for the progress label and bar while the value is below the next level's requirement;
    /// m_progressColorGood is used once it is reached.
    /// </summary>
    public Color32 m_progressColorNormal;

    public Color32 m_progressColorGood;

    /// <summary>
    /// Tint applied by ColorPolicyButton to a policy's buttons when that policy is set on the
    /// targeted park; the inactive color is used otherwise.
    /// </summary>
    public Color m_policyActiveColor;

    public Color m_policyInactiveColor;

    /// <summary>
    /// Used for the ticket-price attractiveness modifier when it is zero or negative; the negative
    /// color is used when the modifier is above zero.
    /// </summary>
    public Color m_positiveNumberColor;

    public Color m_negativeNumberColor;

    /// <summary>
    /// One button per airline brand, built once in Start. Each button carries its 1-based brand
    /// number in objectUserData.
    /// </summary>
    private UITemplateList<UIButton> m_airlineBrandButtons;
    /// <summary>
    /// One row per policy returned for AIRPORT_AREA_POLICYID. Row i matches entry i of that ordered
    /// policy data.
    /// </summary>
    private UITemplateList<UIPanel> m_PoliciesList;
    private UIComponent m_policiesTooltip;
    private UILabel m_attractivenessModifierLabel;
    private UILabel m_attractivenessScoreAirlineTab;
    private UILabel m_attractivenessModifierNumber;
    private UIRadialChart m_incomingOutgoingChart;
    private UILabel m_outgoingPassengers;
    private UILabel m_incomingPassengers;
    private UIRadialChart m_fullnessChart;
    private UILabel m_capacityUsed;
    private UILabel m_capacityNotUsed;
    private UILabel m_airlineTicketIncomeNumber;
    private UIButton m_tabAirline;
    private UILabel m_statFlights;
    private UILabel m_labelCustomization;
    private UILabel m_statExpenses;
    private UILabel m_statSize;
    private UIPanel m_tooltipSpriteColorMask;
    private UIPanel m_tooltipSprite;
    private UIButton m_dropDownButton;
    private UIPanel m_airlineBrandList;
    private UITabstrip m_tabstrip;
    private UICheckBox m_reqStand;
    private UICheckBox m_reqTerminal;
    private UICheckBox m_reqRunway;
    private UIPanel m_panelConstructionDone;
    private UIPanel m_panelUnderConstruction;

    private UITextField m_airlineName;
    private UIButton m_colorFieldButton;
    private UIColorField m_lineColor;
    private UILabel m_incomeNumber;
    private UILabel m_passengerLabel;
    private UISlider m_sliderTicketPrice;
    private UILabel m_labelTicketPrice;
    private UILabel m_levelLabel;
    private UILabel m_attractivenessLabel;
    private UILabel m_progressLabelAttractiveness;
    private UILabel m_progressLabelPassengerCount;
    private UIProgressBar m_barPassengerCount;
    private UIProgressBar m_barAttractiveness;

    private UITextField m_areaName;

    /// <summary>
    /// Finds the shared tooltip box by name on first use and caches it. Later reads return the
    /// cached component without searching the view again.
    /// </summary>
    private UIComponent policiesTooltip
    {
        get
        {
            if (this.m_policiesTooltip == null)
            {
                this.m_policiesTooltip = UIView.Find("FootballPoliciesTooltip");
            }
            return this.m_policiesTooltip;
        }
    }

    /// <summary>
    /// Must run before OnSetTarget or UpdateBindings use any field, because every control reference
    /// is assigned here. A control missing from the prefab leaves its field null.
    /// </summary>
    protected override void Start()
    {
        base.Start();

        this.m_attractivenessModifierLabel = base.Find<UILabel>("AttractivenessModifierLabel");
        this.m_attractivenessScoreAirlineTab = base.Find<UILabel>("AttractivenessScoreAirlineTab");
        this.m_attractivenessModifierNumber = base.Find<UILabel>("AttractivenessModifier");
        this.m_incomingOutgoingChart = base.Find<UIRadialChart>("IncomingOutgoingChart");
        this.m_outgoingPassengers = base.Find<UILabel>("OutgoingPassengers");
        this.m_incomingPassengers = base.Find<UILabel>("IncomingPassengers");
        this.m_fullnessChart = base.Find<UIRadialChart>("FullnessChart");
        this.m_capacityUsed = base.Find<UILabel>("CapacityUsed");
        this.m_capacityNotUsed = base.Find<UILabel>("CapacityNotUsed");
        this.m_airlineTicketIncomeNumber = base.Find<UILabel>("AirlineTicketIncomeNumber");
        this.m_tabAirline = base.Find<UIButton>("TabAirline");
        this.m_statFlights = base.Find<UILabel>("StatFlights");
        this.m_labelCustomization = base.Find<UILabel>("LabelCustomization");
        this.m_statExpenses = base.Find<UILabel>("StatExpenses");
        this.m_statSize = base.Find<UILabel>("StatSize");
        this.m_tooltipSpriteColorMask = base.Find<UIPanel>("TooltipSpriteColorMask");
        this.m_tooltipSprite = base.Find<UIPanel>("TooltipSprite");
        this.m_dropDownButton = base.Find<UIButton>("DropDownButton");
        this.m_airlineBrandList = base.Find<UIPanel>("AirlineBrandList");
        this.m_tabstrip = base.Find<UITabstrip>("Tabstrip");
        this.m_reqStand = base.Find<UICheckBox>("ReqStand");
        this.m_reqTerminal = base.Find<UICheckBox>("ReqTerminal");
        this.m_reqRunway = base.Find<UICheckBox>("ReqRunway");

        
        this.m_panelConstructionDone = base.Find<UIPanel>("PanelConstructionDone");
        this.m_panelUnderConstruction = base.Find<UIPanel>("PanelUnderConstruction");

        this.m_airlineName = base.Find<UITextField>("AirlineName");
        this.m_colorFieldButton = base.Find<UIButton>("ColorFieldButton");
        this.m_lineColor = base.Find<UIColorField>("LineColor");
        this.m_incomeNumber = base.Find<UILabel>("IncomeNumber");
        this.m_passengerLabel = base.Find<UILabel>("PassengerLabel");
        this.m_sliderTicketPrice = base.Find<UISlider>("SliderTicketPrice");
        this.m_labelTicketPrice = base.Find<UILabel>("LabelTicketPrice");
        this.m_levelLabel = base.Find<UILabel>("LevelLabel");
        this.m_attractivenessLabel = base.Find<UILabel>("AttractivenessLabel");
        this.m_progressLabelAttractiveness = base.Find<UILabel>("ProgressLabelAttractiveness");
        this.m_progressLabelPassengerCount = base.Find<UILabel>("ProgressLabelPassengerCount");
        this.m_barPassengerCount = base.Find<UIProgressBar>("BarPassengerCount");
        this.m_barAttractiveness = base.Find<UIProgressBar>("BarAttractiveness");
        this.m_areaName = base.Find<UITextField>("AreaName");
        // Renaming goes through a coroutine, because the new name is applied on the simulation
        // thread and only read back once that task completes.
        this.m_areaName.eventTextSubmitted += new PropertyChangedEventHandler<string>(this.OnRename);

        this.m_sliderTicketPrice.eventValueChanged += OnTicketPriceChanged;

        this.m_airlineBrandButtons = new UITemplateList<UIButton>(this.m_airlineBrandList, "AirlineBrandButtonTemplate");
        // One button is made for every airline enum name except one, and the buttons are numbered
        // from 1. With five names, for example, buttons 1 to 4 are built with sprites
        // AirlineBrand1 to AirlineBrand4.
        int num = Enum.GetNames(typeof(District.Airline)).Length - 1;
        UIButton[] airlinebrandbuttons = this.m_airlineBrandButtons.SetItemCount(num);


        for (int i = 0; i < num; i++)
        {
            airlinebrandbuttons[i].normalBgSprite = "AirlineBrand" + (i + 1).ToString();
            // The stored number is the enum value. OnAirportBrandSelected casts it straight to
            // District.Airline, and ToggleBrandDropdown uses it as the sort order.
            airlinebrandbuttons[i].objectUserData = i + 1;
            airlinebrandbuttons[i].eventClicked += new MouseEventHandler(this.OnAirportBrandSelected);
        }

        // The dropdown opens on top of the button that toggles it, and stays hidden until
        // ToggleBrandDropdown shows it.
        this.m_airlineBrandList.absolutePosition = this.m_dropDownButton.absolutePosition;
        this.m_airlineBrandList.isVisible = false;


        // The slider works in whole currency units. The park stores the price multiplied by 100,
        // so the range 8 to 200 is kept as 800 to 20000, which fits in the ushort cast used in
        // OnTicketPriceChanged.
        this.m_sliderTicketPrice.minValue = 8f;
        this.m_sliderTicketPrice.maxValue = 200f;

        this.m_airlineName.eventTextSubmitted += new PropertyChangedEventHandler<string>(OnAirlineNameChanged);

        this.m_lineColor.eventSelectedColorChanged += new PropertyChangedEventHandler<Color>(this.OnColorChanged);

        this.m_lineColor.eventColorPickerClose += OnColorPickerClosed;
        // While the picker is open, the button beside it cannot be clicked. The close handler
        // below turns it back on, and it is registered in addition to OnColorPickerClosed, so both
        // run on close.
        this.m_lineColor.eventColorPickerOpen += delegate(UIColorField field, UIColorPicker picker, ref bool overridden)
        {
            this.m_colorFieldButton.isInteractive = false;
        };
        this.m_lineColor.eventColorPickerClose += delegate (UIColorField field, UIColorPicker picker, ref bool overridden)
        {
            this.m_colorFieldButton.isInteractive = true;
        };

        this.m_PoliciesList = new UITemplateList<UIPanel>(base.Find<UIPanel>("PoliciesPanel"), "AirportPolicyTemplate");
        
        
        // Order matters here: InitPolicies sizes the list and labels the rows before
        // RefreshPolicyList and RefreshPolicyTooltips index into those rows.
        this.InitPolicies();
        this.RefreshPolicyList();
        this.RefreshPolicyTooltips(AIRPORT_AREA_POLICYID, m_PoliciesList);

        this.m_tabstrip.selectedIndex = 0; // reset to first tab

        // Lets the brand dropdown close itself whenever the whole panel is hidden, so it is not
        // still open when the panel reappears.
        this.component.eventVisibilityChanged += new PropertyChangedEventHandler<bool>(OnVisChanged);
    }

    private void OnVisChanged(UIComponent component, bool visible)
    {
        if(!visible) // close airline brands dropdown
        {
            m_airlineBrandList.isVisible = false;
        }
    }

    /// <summary>
    /// The Pops action is queued on the simulation thread and then dispatched again from there. It
    /// is recorded once per picker close, however many colors were tried while it was open.
    /// </summary>
    private void OnColorPickerClosed(UIColorField dropdown, UIColorPicker popup, ref bool overridden)
    {
        SimulationManager.instance.AddAction(() =>
        {
            ThreadHelper.dispatcher.Dispatch(() =>
            {
                PopsManager.instance.AirlineAction("color_change");
            });
            
        });

    }

    /// <summary>
    /// Writes the brand directly, without a simulation action, then redraws the button and tooltip
    /// sprites from the new value.
    /// </summary>
    private void OnAirportBrandSelected(UIComponent component, UIMouseEventParameter eventParam)
    {
        int index = (int)component.objectUserData;
        DistrictManager.instance.Airline = (District.Airline)index;
        this.m_airlineBrandList.isVisible = false;
        RefreshAirlineIdentity();

        PopsManager.instance.AirlineAction("logo_change"); // count for Pops stats and achievements
    }

    /// <summary>
    /// Shows or hides the brand dropdown.
    /// </summary>
    public void ToggleBrandDropdown()
    {
        this.m_airlineBrandList.isVisible = !this.m_airlineBrandList.isVisible; // toggle dropdown visibility

        if (m_airlineBrandList.isVisible) // dropdown on screen: set parameters to current active brand
        {
            // set order correctly, current brand first
            foreach (UIButton button in m_airlineBrandButtons.items)
            {
                // Each button is first given its brand number as z-order, which restores the
                // numeric order.
                button.zOrder = (int)(button.objectUserData);
            }
            // The current brand is then moved to z-order 0. The brand value is 1-based while the
            // item list is 0-based, so brand 3 is item 2. This relies on Airline being at least 1,
            // which OnSetTarget ensures when the airline is active.
            int index = (byte)DistrictManager.instance.Airline - 1;
            m_airlineBrandButtons.items[index].zOrder = 0;
        }
    }

    /// <summary>
    /// An empty submission falls back to the localized default name, so the stored airline name is
    /// never left empty from this path.
    /// </summary>
    private void OnAirlineNameChanged(UIComponent component, string value)
    {
        if(string.IsNullOrEmpty(value))
        {
            value = Locale.Get("AIRLINENAME_DEFAULT");
        }
        DistrictPark.m_airlineName = value;
        // The handler is detached while the field's text is set, so writing the cleaned value back
        // cannot re-enter this method, then it is attached again.
        m_airlineName.eventTextSubmitted -= OnAirlineNameChanged;
        m_airlineName.text = value;
        m_airlineName.eventTextSubmitted += OnAirlineNameChanged;
        RefreshAirlineName();
    }

    /// <summary>
    /// The selected color is written to element 0 of the park buffer on the simulation thread. The
    /// controls are recolored at once, without waiting for that write.
    /// </summary>
    private void OnColorChanged(UIComponent comp, Color color)
    {
        SimulationManager.instance.AddAction(() =>
            DistrictManager.instance.m_parks.m_buffer[0].m_varsityColor = color
        );
        RefreshColor(color);
    }

    /// <summary>
    /// Keeps the color field and the tinted brand mask in the tooltip showing the same color.
    /// </summary>
    private void RefreshColor(Color color)
    {
        m_lineColor.selectedColor = color;
        m_tooltipSpriteColorMask.color = color;
    }

    /// <summary>
    /// Subscribes to locale changes only while the panel is enabled, and OnDisable removes the
    /// subscription. This keeps the handler from piling up across enable cycles.
    /// </summary>
    private void OnEnable()
    {
        if (LocaleManager.exists)
            LocaleManager.eventLocaleChanged += new LocaleManager.LocaleChangedHandler(this.OnLocaleChanged);
    }

    private void OnDisable()
    {
        if (!LocaleManager.exists)
            return;
        LocaleManager.eventLocaleChanged -= new LocaleManager.LocaleChangedHandler(this.OnLocaleChanged);
    }

    /// <summary>
    /// Called when a park is selected. It chooses between the construction checklist and the full
    /// tabbed view from the park's isConstructionCompleted flag.
    /// </summary>
    protected override void OnSetTarget()
    {
        this.m_areaName.text = this.GetName();
        bool isUnderConstruction = DistrictManager.instance.m_parks.m_buffer[(int)m_InstanceID.Park].isConstructionCompleted == false;
        m_panelUnderConstruction.isVisible = isUnderConstruction;
        m_panelConstructionDone.isVisible = !isUnderConstruction;
        m_tabstrip.isEnabled = !isUnderConstruction;
        // While under construction the whole tabstrip is disabled and explains why in its tooltip;
        // the tooltip is cleared once construction is done.
        m_tabstrip.tooltipLocaleID = isUnderConstruction ? "AIRPORTPANEL_TABSTRIPDISABLED2" : String.Empty;

        if (isUnderConstruction)
        {
            m_reqTerminal.isChecked = DistrictManager.instance.m_parks.m_buffer[(int)m_InstanceID.Park].m_hasTerminal;
            m_reqStand.isChecked = DistrictManager.instance.m_parks.m_buffer[(int)m_InstanceID.Park].m_hasAircraftStand;
            m_reqRunway.isChecked = DistrictManager.instance.m_parks.m_buffer[(int)m_InstanceID.Park].m_hasRunway;
            m_tabstrip.selectedIndex = 0; // if tabstrip is disabled but shows the 'line customization' tab first on selecting an area, this line is needed to reset to the 'infoview' tab!!
        }
        else
        {
            // The airline tab and the tinted brand mask depend on whether the airline headquarters
            // is active. When it is not, the tab is disabled with a locked tooltip and the airline
            // controls are not refreshed.
            bool isAirlineActive = AirlineHeadquartersAI.isActive;
            m_tooltipSpriteColorMask.isVisible = isAirlineActive;

            if (isAirlineActive)
            {
                // The stored price is divided by 100 to get back the slider's unit, so a stored
                // 4000 shows as 40.
                m_sliderTicketPrice.value = DistrictManager.instance.m_parks.m_buffer[0].m_ticketPrice / 100;
                m_labelTicketPrice.text = FormatMoney(DistrictManager.instance.m_parks.m_buffer[0].m_ticketPrice / 100);
                // Both the name and the brand are given defaults before any refresh reads them. An
                // unset brand of 0 becomes Airline01, which would otherwise produce an
                // "AirlineBrand0" sprite name and a dropdown index of -1.
                if (string.IsNullOrEmpty(DistrictPark.m_airlineName))
                {
                    DistrictPark.m_airlineName = Locale.Get("AIRLINENAME_DEFAULT");
                }
                m_airlineName.text = DistrictPark.m_airlineName;
                if((byte)DistrictManager.instance.Airline == 0)
                {
                    DistrictManager.instance.Airline = District.Airline.Airline01;
                }
                RefreshAirlineIdentity();
                RefreshAirlineName();
                RefreshColor(DistrictManager.instance.m_parks.m_buffer[0].m_varsityColor);

                m_tabAirline.isEnabled = true;
                m_tabAirline.tooltip = String.Empty;
            }
            else
            {
                m_tabAirline.isEnabled = false;
                m_tabAirline.tooltip = Locale.Get("AIRPORTPANEL_AIRLINELOCKED");
            }

            // Policy colors are refreshed on each retarget because each park has its own policy
            // set.
            RefreshPolicyList();
        }
    }

    /// <summary>
    /// Builds the sprite names from the brand number. Brand 2, for example, gives "AirlineBrand2"
    /// for the button and tooltip and "AirlineBrand2Mask" for the tinted overlay.
    /// </summary>
    private void RefreshAirlineIdentity()
    {
        var index = (int)DistrictManager.instance.Airline;
        m_dropDownButton.normalBgSprite = "AirlineBrand" + index.ToString();
        m_tooltipSprite.backgroundSprite = "AirlineBrand" + index.ToString();
        m_tooltipSpriteColorMask.backgroundSprite = "AirlineBrand" + index.ToString() + "Mask";
    }

    /// <summary>
    /// Runs repeatedly while the panel is shown. The requirement checkboxes are updated every time,
    /// but the statistics are only computed once the park level is above 0.
    /// </summary>
    protected override void UpdateBindings()
    {
        base.UpdateBindings();
        DistrictManager instance = DistrictManager.instance;

        bool isAirlineActive = AirlineHeadquartersAI.isActive;

        var objectiveLevel = (int)instance.m_parks.m_buffer[(int)m_InstanceID.Park].m_parkLevel;

        m_reqTerminal.isChecked = DistrictManager.instance.m_parks.m_buffer[(int)m_InstanceID.Park].m_hasTerminal;
        m_reqStand.isChecked = DistrictManager.instance.m_parks.m_buffer[(int)m_InstanceID.Park].m_hasAircraftStand;
        m_reqRunway.isChecked = DistrictManager.instance.m_parks.m_buffer[(int)m_InstanceID.Park].m_hasRunway;

        if (objectiveLevel > 0)
        {
            // The level is shown out of a fixed maximum of 3.
            this.m_levelLabel.text = LocaleFormatter.FormatGeneric("AIRPORTPANEL_LEVEL", objectiveLevel, 3);
            this.m_passengerLabel.text = LocaleFormatter.FormatGeneric("AIRPORTPANEL_WEEKLYPASSENGERS2", instance.m_parks.m_buffer[(int)m_InstanceID.Park].m_finalTouristCount);


            ushort attractiveness = instance.m_parks.m_buffer[(int)m_InstanceID.Park].CalculateFinalAttractiveness(true);

            this.m_attractivenessLabel.text = LocaleFormatter.FormatGeneric("AIRPORTPANEL_ATTRACTIVENESS", attractiveness);
            m_attractivenessScoreAirlineTab.text = attractiveness.ToString();

            // A positive modifier lowers attractiveness, so it is shown with a minus sign in the
            // negative color. For example, 5 shows as "-5", -3 shows as "+3" in the positive
            // color, and 0 shows as "0".
            int ticketPriceModifier = instance.m_parks.m_buffer[(int)m_InstanceID.Park].CalculateTicketPriceAttractivenessModifier();
            if (ticketPriceModifier > 0)
            {
                m_attractivenessModifierNumber.textColor = m_negativeNumberColor;
                m_attractivenessModifierLabel.textColor = m_negativeNumberColor;
                m_attractivenessModifierNumber.text = "-" + ticketPriceModifier.ToString();
            }
            else
            {
                m_attractivenessModifierNumber.textColor = m_positiveNumberColor;
                m_attractivenessModifierLabel.textColor = m_positiveNumberColor;
                string text = (-ticketPriceModifier).ToString();
                if (ticketPriceModifier < 0)
                {
                    text = "+" + text;
                }
                m_attractivenessModifierNumber.text = text;
            }



            // Levels above 2 are treated as 2, so the requirement table is read at indexes level-1
            // and level. Level 1 reads entries 0 and 1, while levels 2 and 3 both read entries 1
            // and 2.
            objectiveLevel = System.Math.Min(objectiveLevel, 2);
            DistrictParkProperties.AirportLevelInfo currentLevel = DistrictManager.instance.m_properties.m_parkProperties.m_airportLevelInfo[objectiveLevel - 1];
            DistrictParkProperties.AirportLevelInfo nextLevel = DistrictManager.instance.m_properties.m_parkProperties.m_airportLevelInfo[objectiveLevel];

            UpdateLevelProgressBar(
                "AIRPORTPANEL_PROGRESS_PASSENGERS",
                m_progressLabelPassengerCount,
                m_barPassengerCount,
                (uint)DistrictManager.instance.m_parks.m_buffer[(int)m_InstanceID.Park].totalPassengerCount,
                currentLevel.m_passengerCountRequirement,
                nextLevel.m_passengerCountRequirement
            );

            UpdateLevelProgressBar(
                "AIRPORTPANEL_PROGRESS_ATTRACTIVENESS",
                m_progressLabelAttractiveness,
                m_barAttractiveness,
                instance.m_parks.m_buffer[(int)m_InstanceID.Park].m_finalAttractivenessAccumulation,
                currentLevel.m_attractivenessRequirement,
                nextLevel.m_attractivenessRequirement
            );

            // The expense starts as the airport expense scaled by 0.0016. Active HotelDiscounts
            // and GreatMaintenance policies then each add their own amount.
            float expense = instance.GetAirportExpenses(m_InstanceID.Park) * 0.0016f;
            if ((instance.m_parks.m_buffer[(int)m_InstanceID.Park].m_parkPolicies & DistrictPolicies.Park.HotelDiscounts) != 0)
            {
                expense += instance.m_parks.m_buffer[(int)m_InstanceID.Park].m_finalTouristCount * 20;
            }

            if ((instance.m_parks.m_buffer[(int)m_InstanceID.Park].m_parkPolicies & DistrictPolicies.Park.GreatMaintenance) != 0)
            {
                // This uses integer arithmetic before conversion. For example, 250 cells gives 250
                // * 5 / 100 = 12.
                float constant = Mathf.RoundToInt(instance.m_parks.m_buffer[(int)this.m_InstanceID.Park].sizeInCells) * 5 / 100;
                expense += constant;
            }
            this.m_statExpenses.text = LocaleFormatter.FormatGeneric("AIRPORTPANEL_EXPENSES", expense.ToString(Settings.moneyFormatNoCents, LocaleManager.cultureInfo));

            // Ticket income is the tourist count times the airport ticket price, cast to uint and
            // then divided by 100. For example, 500 tourists at a price of 4000 gives 2,000,000 /
            // 100 = 20,000.
            var income = (uint)(instance.m_parks.m_buffer[(int)m_InstanceID.Park].m_finalTouristCount * instance.m_parks.m_buffer[(int)m_InstanceID.Park].GetAirportTicketPrice()) / 100;
            this.m_airlineTicketIncomeNumber.text = income.ToString(Settings.moneyFormatNoCents, LocaleManager.cultureInfo);

            // CarRentals adds 2 per tourist to the total income label only; the airline ticket
            // income label above has already been set without it.
            if ((instance.m_parks.m_buffer[(int)m_InstanceID.Park].m_parkPolicies & DistrictPolicies.Park.CarRentals) != 0)
            {
                uint more = instance.m_parks.m_buffer[(int)m_InstanceID.Park].m_finalTouristCount * 2u;
                income += more;
            }
            this.m_incomeNumber.text = income.ToString(Settings.moneyFormatNoCents, LocaleManager.cultureInfo);

            this.m_statSize.text = StringUtils.SafeFormat(Locale.Get("PARKINFOPANEL_SIZE"), (object)Mathf.RoundToInt(instance.m_parks.m_buffer[(int)m_InstanceID.Park].sizeInCells).ToString("N0", (IFormatProvider)LocaleManager.cultureInfo));

            var flightCount = instance.m_parks.m_buffer[(int)m_InstanceID.Park].CountActiveFlights(m_InstanceID.Park);
            this.m_statFlights.text = LocaleFormatter.FormatGeneric("AIRPORTPANEL_ACTIVEFLIGHTS", flightCount.ToString());

            // Both charts take a 0 to 1 fraction. Fullness splits into used and unused capacity,
            // and the passenger ratio splits into incoming and outgoing.
            var fullness = instance.m_parks.m_buffer[(int)m_InstanceID.Park].airplaneFullness;
            UpdateRadialChart(m_fullnessChart, m_capacityUsed, m_capacityNotUsed, fullness);

            var ratio = instance.m_parks.m_buffer[(int)m_InstanceID.Park].incomingPassengerRatio;
            UpdateRadialChart(m_incomingOutgoingChart, m_incomingPassengers, m_outgoingPassengers, ratio);
        }
    }

    /// <summary>
    /// Slice 0 ends and slice 1 starts at the same point, so together they always cover the full
    /// circle. The labels are whole percentages that add up to 100; for example, 0.634 shows as 63
    /// and 37.
    /// </summary>
    private void UpdateRadialChart(UIRadialChart chart, UILabel label1, UILabel label2, float normalizedValue)
    {
        chart.GetSlice(0).endValue = normalizedValue;
        chart.GetSlice(1).startValue = normalizedValue;

        var value = Mathf.RoundToInt(normalizedValue * 100);
        var otherValue = 100 - value;
        label1.text = value.ToString();
        label2.text = otherValue.ToString();
    }

    /// <summary>
    /// Reaching the slider's maximum unlocks an achievement, and the label updates at once. The
    /// stored price changes later, on the simulation thread, as the slider value times 100.
    /// </summary>
    private void OnTicketPriceChanged(UIComponent component, float value)
    {
        if(value == m_sliderTicketPrice.maxValue)
        {
            SteamHelper.UnlockAchievement("HighCostCarrier");
        }
        m_labelTicketPrice.text = FormatMoney(value);
        SimulationManager.instance.AddAction(() =>
        {
            DistrictManager.instance.m_parks.m_buffer[0].m_ticketPrice = (ushort)(value * 100);
        });
    }

    /// <summary>
    /// Formats a whole-unit amount with the game's no-cents money format in the current locale
    /// culture.
    /// </summary>
    private string FormatMoney(float money)
    {
        return money.ToString(Settings.moneyFormatNoCents, LocaleManager.cultureInfo);
    }

    /// <summary>
    /// Park index 0 is treated as no park, so an empty name is returned for it and for targets that
    /// are not parks.
    /// </summary>
    private string GetName()
    {
        if (this.m_InstanceID.Type == InstanceType.Park && (int)this.m_InstanceID.Park != 0)
            return DistrictManager.instance.GetParkName(this.m_InstanceID.Park);
        return string.Empty;
    }

    private void OnRename(UIComponent comp, string text)
    {
        this.StartCoroutine(this.SetName(text));
    }

    /// <summary>
    /// If the simulation manager does not exist, nothing is renamed and the field is left as typed.
    /// </summary>
    private IEnumerator SetName(string newName)
    {
        if (Singleton<SimulationManager>.exists)
        {
            if (this.m_InstanceID.Type == InstanceType.Park && (int)this.m_InstanceID.Park != 0)
            {
                // The coroutine waits for the rename task to complete. The field is then reloaded
                // from the stored name, so it shows the name the simulation actually kept.
                AsyncTask<bool> task = Singleton<SimulationManager>.instance.AddAction<bool>(DistrictManager.instance.SetParkName(this.m_InstanceID.Park, newName));
                yield return (object)task.WaitTaskCompleted(this);
            }
            this.m_areaName.text = this.GetName();
        }
    }

    /// <summary>
    /// Runs SetTemplateListValues again so policy labels use the new language. Its
    /// detach-then-attach step keeps click handlers from doubling on the reused rows.
    /// </summary>
    private void OnLocaleChanged()
    {
        InitPolicies();
    }

    private void RefreshAirlineName()
    {
        m_labelCustomization.text = LocaleFormatter.FormatGeneric("AIRPORTPANEL_AIRLINECUSTOMIZATION", DistrictPark.m_airlineName);
    }

    /// <summary>
    /// Maps a value onto the span between the current and next level requirements. For example,
    /// with min 100 and max 300, a value of 200 gives 0.5, a value of 100 or less gives 0, and 300
    /// or more gives a full bar in the good color.
    /// </summary>
    private void UpdateLevelProgressBar(string localeID, UILabel label, UIProgressBar progressBar, uint value, uint min, uint max)
    {
        if (value > min)
        {
            if (value < max)
            {
                label.textColor = m_progressColorNormal;
                progressBar.progressColor = m_progressColorNormal;

                // This branch only runs when min < value < max, so both unsigned subtractions stay
                // positive and the divisor is never zero.
                uint a = value - min;
                uint b = max - min;
                progressBar.value = (float)a / (float)b;

            }
            else
            {
                label.textColor = m_progressColorGood;
                progressBar.progressColor = m_progressColorGood;
                progressBar.value = 1f;
            }
        }
        else
        {
            label.textColor = m_progressColorNormal;
            progressBar.progressColor = m_progressColorNormal;
            progressBar.value = 0f;
        }

        // The label always shows the raw value against the next requirement, whichever branch was
        // taken.
        label.text = LocaleFormatter.FormatGeneric(localeID, value, max);
    }

    private void InitPolicies()
    {
        SetTemplateListValues(AIRPORT_AREA_POLICYID, m_PoliciesList);
    }

    private void RefreshPolicyList()
    {
        RefreshPolicies(AIRPORT_AREA_POLICYID, m_PoliciesList);
    }

    /// <summary>
    /// Reads each policy's set state from the targeted park and tints both of the row's buttons to
    /// match, then re-applies the tooltips.
    /// </summary>
    private void RefreshPolicies(string policyIdentifier, UITemplateList<UIPanel> templateList)
    {
        var policyEnumValues = Utils.GetOrderedEnumData<DistrictPolicies.Policies>(policyIdentifier);
        for (int i = 0; i < templateList.items.Count; i++)
        {
            var template = templateList.items[i];
            var button1 = template.Find<UIButton>("PolicyButton");
            var button2 = template.Find<UIButton>("PolicySpriteButton");
            // Row i is matched to policy i by position. This relies on the list having been sized
            // from the same ordered data in SetTemplateListValues.
            var enumValue = policyEnumValues[i].enumValue;
            this.ColorPolicyButton(button1, !Singleton<DistrictManager>.instance.IsParkPolicySet(enumValue, m_InstanceID.Park) ? m_policyInactiveColor : m_policyActiveColor);
            this.ColorPolicyButton(button2, !Singleton<DistrictManager>.instance.IsParkPolicySet(enumValue, m_InstanceID.Park) ? m_policyInactiveColor : m_policyActiveColor);
        }
        RefreshPolicyTooltips(policyIdentifier, templateList);
    }

    /// <summary>
    /// Tooltips are only assigned when the unlock manager exists. Both the text button and the icon
    /// button share the same cached tooltip box and the same localized title and detail text.
    /// </summary>
    private void RefreshPolicyTooltips(string policyIdentifier, UITemplateList<UIPanel> templateList)
    {
        var policies = Utils.GetOrderedEnumData<DistrictPolicies.Policies>(policyIdentifier);
        for (int i = 0; i < templateList.items.Count; i++)
        {
            var button1 = templateList.items[i].Find<UIButton>("PolicyButton");
            var button2 = templateList.items[i].Find<UIButton>("PolicySpriteButtonForeground");

            var enumValue = policies[i].enumValue;

            if (Singleton<UnlockManager>.exists)
            {
                button2.tooltipBox = button1.tooltipBox = this.policiesTooltip;

                var tooltipText = TooltipHelper.Format(
                    "title", Locale.Get("POLICIES", policies[i].enumName),
                    "text", Locale.Get("POLICIES_DETAIL", policies[i].enumName)
                    );
                button2.tooltip = tooltipText;
                button1.tooltip = tooltipText;
            }
        }
    }

    /// <summary>
    /// Sizes the list to the number of policies for the key, then labels each row and builds its
    /// four icon sprite names from the enum name.
    /// </summary>
    private void SetTemplateListValues(string policyIdentifier, UITemplateList<UIPanel> templateList)
    {
        var policyEnumValues = Utils.GetOrderedEnumData<DistrictPolicies.Policies>(policyIdentifier);
        // Each call resizes the list and then attaches click handlers. On a locale change this
        // method runs again, so handlers are detached first to keep one per reused item.
        templateList.SetItemCount(policyEnumValues.Length);
        for (int i = 0; i < templateList.items.Count; i++)
        {
            string title = policyEnumValues[i].enumName;

            var label = templateList.items[i].Find<UILabel>("PolicyName");
            var button = templateList.items[i].Find<UIButton>("PolicySpriteButtonForeground");
            var button2 = templateList.items[i].Find<UIButton>("PolicyButton");
            label.text = Locale.Get("POLICIES", title);
            // For example, a policy named X uses "IconPolicyX", "IconPolicyXDisabled",
            // "IconPolicyXHovered" and "IconPolicyXPressed".
            button.normalFgSprite = "IconPolicy" + title;
            button.disabledFgSprite = "IconPolicy" + title + "Disabled";
            button.hoveredFgSprite = "IconPolicy" + title + "Hovered";
            button.pressedFgSprite = "IconPolicy" + title + "Pressed";
            // Both buttons carry the policy enum value, which OnPolicyClicked reads back to know
            // which policy to toggle.
            button.objectUserData = policyEnumValues[i].enumValue;
            button2.objectUserData = policyEnumValues[i].enumValue;

            button.eventClick -= this.OnPolicyButtonClick;
            button.eventClick += this.OnPolicyButtonClick;
            button2.eventClick -= this.OnPolicyButtonClick;
            button2.eventClick += this.OnPolicyButtonClick;
        }
    }

    private void OnPolicyButtonClick(UIComponent c, UIMouseEventParameter e)
    {
        this.OnPolicyClicked(c, AIRPORT_AREA_POLICYID);
    }

    /// <summary>
    /// All four visual states get the same color, so hovering or pressing does not hide whether the
    /// policy is active.
    /// </summary>
    private void ColorPolicyButton(UIButton b, Color c)
    {
        b.color = c;
        b.focusedColor = c;
        b.hoveredColor = c;
        b.pressedColor = c;
    }

    private void OnPolicyClicked(UIComponent comp, string policyIdentifier)
    {
        DistrictPolicies.Policies enumValue = (DistrictPolicies.Policies)comp.objectUserData;
        this.TogglePolicy(enumValue);
    }

    /// <summary>
    /// The check and the change happen together inside one simulation action, so the toggle works
    /// from the policy state at the moment the action runs. The list is then redrawn through the
    /// dispatcher.
    /// </summary>
    protected void TogglePolicy(DistrictPolicies.Policies policy)
    {
        SimulationManager.instance.AddAction(() =>
        {
            if (DistrictManager.instance.IsParkPolicySet(policy, m_InstanceID.Park))
            {
                DistrictManager.instance.UnsetParkPolicy(policy, m_InstanceID.Park);
            }
            else
            {
                DistrictManager.instance.SetParkPolicy(policy, m_InstanceID.Park);
            }

            ThreadHelper.dispatcher.Dispatch(() =>
            {
                RefreshPolicyList();
            });
        });
    }
}
