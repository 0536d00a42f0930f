/*
 * Runs the info panel for a selected public transport line, or for a vehicle on one. Start looks
 * up the child controls by name and wires their events. OnSetTarget lays out stop buttons along a
 * vertical strip, scaled to the real distances between stops. UpdateBindings refreshes passenger
 * statistics, vehicle positions and stop counts on each call. Name, colour and day/night edits are
 * queued as SimulationManager actions, while the budget and ticket price sliders write straight
 * into the TransportManager line buffer. The line always comes from GetLineID, and the layout
 * fields set in OnSetTarget (m_UILineLength, m_UILineOffset, m_cachedLength) are read later by
 * UpdateBindings and its helpers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ColossalFramework;
using ColossalFramework.DataBinding;
using ColossalFramework.Globalization;
using ColossalFramework.UI;

public sealed class PublicTransportWorldInfoPanel : WorldInfoPanel
{
    /// <summary>
    /// Colours for the five age slices of the chart and their legend labels. Start copies them in
    /// once, so they must hold their values before Start runs.
    /// </summary>
    public Color32 m_ChildColor;

    public Color32 m_TeenColor;

    public Color32 m_YoungColor;

    public Color32 m_AdultColor;

    public Color32 m_SeniorColor;

    private UIRadialChart m_AgeChart;

    private UILabel m_ChildLegend;

    private UILabel m_TeenLegend;

    private UILabel m_YoungLegend;

    private UILabel m_AdultLegend;

    private UILabel m_SeniorLegend;

    private UISprite m_VehicleType;

    private UITextField m_NameField;

    private UIColorField m_ColorField;

    private UIButton m_ColorFieldButton;

    private UIPanel m_VehicleSelectorContainer;

    private PublicTransportLineVehicleSelector m_VehicleSelector;

    private UILabel m_vehicleLabel;

    private UILabel m_Passengers;

    private UILabel m_VehicleAmount;

    private UILabel m_Type;

    private UILabel m_TripSaved;

    private UICheckBox m_DayLine;

    private UICheckBox m_NightLine;

    private UICheckBox m_BothLine;

    /// <summary>
    /// Holds the last day/night change queued on the simulation. While it is still pending,
    /// UpdateBindings leaves the three checkboxes alone, so the click is not undone by line flags
    /// that have not changed yet.
    /// </summary>
    private AsyncTask m_LineOperation;

    private UISlider m_vehicleCountModifier;

    private UILabel m_vehicleCountModifierLabel;

    private UISprite m_stopsLineSprite;

    private UISprite m_lineEnd;

    private UIPanel m_stopsContainer;

    /// <summary>
    /// Pixel height of the drawn line strip. OnSetTarget computes it from the real line length and
    /// clamps it between kminUILineLength and kmaxUILineLength; UpdateVehicleButtons also uses it
    /// to turn vehicle progress into a position.
    /// </summary>
    private float m_UILineLength;

    /// <summary>
    /// Vertical shift that ShiftVerticalPosition adds to every stop and vehicle position before
    /// wrapping at the strip's end.
    /// </summary>
    private float m_UILineOffset;

    /// <summary>
    /// Set when UpdateVehicleButtons finds that the number of vehicle buttons differs from the
    /// number of vehicles on the line. The next update then rebuilds the buttons through
    /// RefreshVehicleButtons.
    /// </summary>
    private bool m_vehicleCountMismatch;

    /// <summary>
    /// One button per stop, in chain order from the line's first stop. Each button's objectUserData
    /// holds its stop node id.
    /// </summary>
    private UITemplateList<UIButton> m_stopButtons;

    /// <summary>
    /// One button per vehicle on the line. Each button's objectUserData holds the vehicle id.
    /// </summary>
    private UITemplateList<UIButton> m_vehicleButtons;

    /// <summary>
    /// X position of the stop buttons for the current line, taken from kstopsX or
    /// kstopsXForWalkingTours in OnSetTarget.
    /// </summary>
    private float m_actualStopsX;

    private UILabel m_stopsLabel;

    private UILabel m_vehiclesLabel;

    private UIPanel m_vehicleCountPanel;

    /// <summary>
    /// Static so that ResetScrollPosition can reach it without an instance. It is assigned in
    /// Start, so ResetScrollPosition needs Start to have run first.
    /// </summary>
    public static UIScrollablePanel m_scrollPanel;

    /// <summary>
    /// Scroll position remembered when the scroll panel gains focus and put back by
    /// ResetScrollPosition. Being static, it is shared by every instance.
    /// </summary>
    private static Vector2 m_cachedScrollPosition;

    private UILabel m_lineLengthLabel;

    private UIPanel m_ticketPriceSection;

    private UISlider m_ticketPriceSlider;

    private UILabel m_ticketPriceLabel;

    private UIPanel m_pullValuePanel;

    private UILabel m_pullValue;

    private UILabel m_warningTooLongText;

    private UISprite m_warningTooLongIcon;

    /// <summary>
    /// Total line length at the last layout. UpdateBindings compares it with the live value and
    /// reruns OnSetTarget when they differ.
    /// </summary>
    private float m_cachedLength;

    /// <summary>
    /// Locale key for the passenger label. OnSetTarget chooses it so that walking tours use their
    /// own wording.
    /// </summary>
    private string m_weeklyPassengersString;

    /// <summary>
    /// Layout constants in UI pixels: the stop and vehicle column x positions, the smallest gap
    /// between two stops, the extra container height for a vehicle button, the allowed strip length
    /// range, and the strip sprite position for normal lines and for walking tours.
    /// </summary>
    private readonly float kstopsX = 78f;
    private readonly float kstopsXForWalkingTours = 58f;
    private readonly float kvehiclesX = 49f;
    private readonly float kminStopDistance = 30f;
    private readonly float kvehicleButtonHeight = 35f;
    private readonly float kminUILineLength = 370f;
    private readonly float kmaxUILineLength = 2000f;
    private readonly Vector2 kLineSSpritePosition = new Vector2(90,20);
    private readonly Vector2 kLineSSpritePositionForWalkingTours = new Vector2(70, 20);

    /// <summary>
    /// Panel variants that change which sections show and where stops are drawn. GetLineType
    /// derives them from the line info's name.
    /// </summary>
    private enum LineType
    {
        Default,
        TouristBus,
        WalkingTour
    }
    
    /// <summary>
    /// Looks up each child control by name once and wires its handlers. The day, night and both
    /// checkboxes each queue the matching Set* coroutine on the simulation and keep its task in
    /// m_LineOperation. Only the name field is null-checked, so every other named child must exist
    /// in the panel layout.
    /// </summary>
    protected override void Start()
    {
        base.Start();
        UIComponent uicomponent = base.Find("ActivityPanel");
        this.m_DayLine = uicomponent.Find<UICheckBox>("Day");
        this.m_DayLine.eventClicked += delegate (UIComponent comp, UIMouseEventParameter c)
        {
            ushort lineID = this.GetLineID();
            if (SimulationManager.exists && lineID != 0)
            {
                this.m_LineOperation = SimulationManager.instance.AddAction(this.SetDayOnly(lineID));
            }
        };
        this.m_NightLine = uicomponent.Find<UICheckBox>("Night");
        this.m_NightLine.eventClicked += delegate (UIComponent comp, UIMouseEventParameter c)
        {
            ushort lineID = this.GetLineID();
            if (SimulationManager.exists && lineID != 0)
            {
                this.m_LineOperation = SimulationManager.instance.AddAction(this.SetNightOnly(lineID));
            }
        };
        this.m_BothLine = uicomponent.Find<UICheckBox>("Both");
        this.m_BothLine.eventClicked += delegate (UIComponent comp, UIMouseEventParameter c)
        {
            ushort lineID = this.GetLineID();
            if (SimulationManager.exists && lineID != 0)
            {
                this.m_LineOperation = SimulationManager.instance.AddAction(this.SetAllDay(lineID));
            }
        };
        this.m_NameField = base.Find<UITextField>("LineName");
        if (this.m_NameField != null)
        {
            this.m_NameField.eventTextSubmitted += this.OnRename;
        }
        this.m_VehicleType = base.Find<UISprite>("VehicleType");
        this.m_VehicleType.eventSpriteNameChanged += this.IconChanged;
        this.m_VehicleSelectorContainer = base.Find<UIPanel>("VehicleSelectorContainer");
        this.m_VehicleSelector = this.m_VehicleSelectorContainer.GetComponent<PublicTransportLineVehicleSelector>();
        this.m_ColorField = base.Find<UIColorField>("ColorField");
        this.m_ColorField.eventSelectedColorReleased += this.OnColorChanged;
        this.m_ColorFieldButton = this.m_ColorField.Find<UIButton>("Button");
        // The colour field's button is made non-interactive while the picker is open and
        // interactive again when it closes.
        this.m_ColorField.eventColorPickerOpen += delegate (UIColorField field, UIColorPicker picker, ref bool overridden)
        {
            this.m_ColorFieldButton.isInteractive = false;
        };
        this.m_ColorField.eventColorPickerClose += delegate (UIColorField field, UIColorPicker picker, ref bool overridden)
        {
            this.m_ColorFieldButton.isInteractive = true;
        };
        this.m_Passengers = base.Find<UILabel>("Passengers");
        this.m_VehicleAmount = base.Find<UILabel>("VehicleAmount");
        this.m_Type = base.Find<UILabel>("Type");
        this.m_TripSaved = base.Find<UILabel>("TripSaved");
        this.m_AgeChart = base.Find<UIRadialChart>("AgeChart");
        // Slices 0 to 4 must keep the order child, teen, young, adult, senior, which matches the
        // array UpdateBindings passes to SetValues.
        this.m_AgeChart.GetSlice(0).outterColor = this.m_ChildColor;
        this.m_AgeChart.GetSlice(0).innerColor = this.m_ChildColor;
        this.m_AgeChart.GetSlice(1).outterColor = this.m_TeenColor;
        this.m_AgeChart.GetSlice(1).innerColor = this.m_TeenColor;
        this.m_AgeChart.GetSlice(2).outterColor = this.m_YoungColor;
        this.m_AgeChart.GetSlice(2).innerColor = this.m_YoungColor;
        this.m_AgeChart.GetSlice(3).outterColor = this.m_AdultColor;
        this.m_AgeChart.GetSlice(3).innerColor = this.m_AdultColor;
        this.m_AgeChart.GetSlice(4).outterColor = this.m_SeniorColor;
        this.m_AgeChart.GetSlice(4).innerColor = this.m_SeniorColor;
        this.m_ChildLegend = base.Find<UILabel>("ChildAmount");
        this.m_TeenLegend = base.Find<UILabel>("TeenAmount");
        this.m_YoungLegend = base.Find<UILabel>("YoungAmount");
        this.m_AdultLegend = base.Find<UILabel>("AdultAmount");
        this.m_SeniorLegend = base.Find<UILabel>("SeniorAmount");
        this.m_ChildLegend.color = this.m_ChildColor;
        this.m_TeenLegend.color = this.m_TeenColor;
        this.m_YoungLegend.color = this.m_YoungColor;
        this.m_AdultLegend.color = this.m_AdultColor;
        this.m_SeniorLegend.color = this.m_SeniorColor;
        this.m_vehicleCountModifier = base.Find<UISlider>("SliderModifyVehicleCount");
        this.m_vehicleCountModifier.eventValueChanged += this.OnVehicleCountModifierChanged;
        this.m_vehicleCountModifierLabel = base.Find<UILabel>("VehicleCountPercent");
        this.m_stopsContainer = base.Find<UIPanel>("StopsPanel");
        // Both template lists create their buttons inside the same stops panel, so stop and
        // vehicle buttons share one coordinate space along the strip.
        this.m_stopButtons = new UITemplateList<UIButton>(this.m_stopsContainer, "StopButton");
        this.m_vehicleButtons = new UITemplateList<UIButton>(this.m_stopsContainer, "VehicleButton");
        this.m_stopsLineSprite = base.Find<UISprite>("StopsLineSprite");
        this.m_lineEnd = base.Find<UISprite>("LineEnd");
        this.m_stopsLabel = base.Find<UILabel>("StopsLabel");
        this.m_vehiclesLabel = base.Find<UILabel>("VehiclesLabel");
        this.m_vehicleCountPanel = base.Find<UIPanel>("PanelVehicleCount");
        m_scrollPanel = base.Find<UIScrollablePanel>("ScrollablePanel");
        m_scrollPanel.eventGotFocus += this.OnGotFocus;
        this.m_lineLengthLabel = base.Find<UILabel>("LineLengthLabel");
        this.m_ticketPriceSlider = base.Find<UISlider>("SliderTicketPrice");
        this.m_ticketPriceSlider.eventValueChanged += this.OnTicketPriceChanged;
        this.m_ticketPriceLabel = base.Find<UILabel>("LabelTicketPrice");
        this.m_ticketPriceSection = base.Find<UIPanel>("TicketPriceSection");
        this.m_pullValuePanel = base.Find<UIPanel>("WalkingTourPullValuePanel");
        this.m_pullValue = base.Find<UILabel>("PullValue");
        this.m_warningTooLongText = base.Find<UILabel>("WarningTooLongText");
        this.m_warningTooLongIcon = base.Find<UISprite>("WarningTooLongIcon");
        this.m_vehicleLabel = base.Find<UILabel>("VehicleLabel");
    }
    
    /// <summary>
    /// Stores the slider value as the ticket price of the line target; the ushort cast drops any
    /// fraction. The label shows the value divided by 100 in whole-money format, so 250 is stored
    /// as 250 and shown as 2.
    /// </summary>
    private void OnTicketPriceChanged(UIComponent component, float value)
    {
        Singleton<TransportManager>.instance.m_lines.m_buffer[(int)this.m_InstanceID.TransportLine].m_ticketPrice = (ushort)value;
        int value2 = Mathf.RoundToInt(value) / 100;
        this.m_ticketPriceLabel.text = value2.ToString(Settings.moneyFormatNoCents, LocaleManager.cultureInfo);
    }
    
    /// <summary>
    /// Remembers the scroll position at the moment the scroll panel takes focus, for
    /// ResetScrollPosition to restore.
    /// </summary>
    private void OnGotFocus(UIComponent component, UIFocusEventParameter eventParam)
    {
        PublicTransportWorldInfoPanel.m_cachedScrollPosition = m_scrollPanel.scrollPosition;
    }

    public static void ResetScrollPosition()
    {
        m_scrollPanel.scrollPosition = PublicTransportWorldInfoPanel.m_cachedScrollPosition;
    }

    /// <summary>
    /// Writes the slider value into the line's budget and shows it as a rounded percentage. For
    /// example, 104.6 is stored as 104 by the cast but formatted as 105 by RoundToInt.
    /// </summary>
    private void OnVehicleCountModifierChanged(UIComponent component, float value)
    {
        ushort lineID = this.GetLineID();
        Singleton<TransportManager>.instance.m_lines.m_buffer[(int)lineID].m_budget = (ushort)value;
        this.m_vehicleCountModifierLabel.text = LocaleFormatter.FormatPercentage(Mathf.RoundToInt(value));
    }
    
    /// <summary>
    /// Subscribes to line colour and name changes only while the panel is enabled. OnDisable
    /// removes the same two handlers, so the pair must stay in step.
    /// </summary>
    private void OnEnable()
    {
        Singleton<TransportManager>.instance.eventLineColorChanged += this.OnLineColorChanged;
        Singleton<TransportManager>.instance.eventLineNameChanged += this.OnLineNameChanged;
    }
    
    private void OnDisable()
    {
        Singleton<TransportManager>.instance.eventLineColorChanged -= this.OnLineColorChanged;
        Singleton<TransportManager>.instance.eventLineNameChanged -= this.OnLineNameChanged;
    }
    
    /// <summary>
    /// Changes to other lines are ignored, so the field is refreshed only when the changed line is
    /// the one shown.
    /// </summary>
    private void OnLineColorChanged(ushort id)
    {
        if (id == this.GetLineID())
        {
            this.m_ColorField.selectedColor = Singleton<TransportManager>.instance.GetLineColor(id);
        }
    }
    
    private void OnLineNameChanged(ushort id)
    {
        if (id == this.GetLineID())
        {
            this.m_NameField.text = Singleton<TransportManager>.instance.GetLineName(id);
        }
    }
    
    /// <summary>
    /// Resizes the vehicle icon to the sprite's pixel size whenever UpdateBindings changes the
    /// sprite name. A name not found in the atlas leaves the size unchanged.
    /// </summary>
    private void IconChanged(UIComponent comp, string text)
    {
        UITextureAtlas.SpriteInfo spriteInfo = this.m_VehicleType.atlas[text];
        if (spriteInfo != null)
        {
            this.m_VehicleType.size = spriteInfo.pixelSize;
        }
    }
    
    /// <summary>
    /// The rename runs as a coroutine because the change is queued on the simulation, and the field
    /// is refreshed only after that task ends.
    /// </summary>
    private void OnRename(UIComponent comp, string text)
    {
        base.StartCoroutine(this.RenameCoroutine(this.GetLineID(), text));
    }
    
    private void OnColorChanged(UIComponent comp, Color color)
    {
        base.StartCoroutine(this.ChangeColorCoroutine(this.GetLineID(), color));
    }
    
    /// <summary>
    /// Queues SetLineColor on the simulation, waits for the task, then reads back the colour the
    /// manager now holds. The line id is captured at the start and compared afterwards, so if the
    /// panel has moved to another line, the colour field is left untouched. Without a
    /// SimulationManager nothing happens.
    /// </summary>
    private IEnumerator ChangeColorCoroutine(ushort id, Color color)
    {
        if (SimulationManager.exists)
        {
            AsyncTask<bool> task = SimulationManager.instance.AddAction<bool>(Singleton<TransportManager>.instance.SetLineColor(id, color));
            yield return task.WaitTaskCompleted(this);
            if (this.GetLineID() == id)
            {
                this.m_ColorField.selectedColor = Singleton<TransportManager>.instance.GetLineColor(id);
            }
        }
        yield break;
    }
    
    /// <summary>
    /// Works the same way as ChangeColorCoroutine but for the name: it queues SetLineName, waits,
    /// then shows the stored name only if the panel still shows that line.
    /// </summary>
    private IEnumerator RenameCoroutine(ushort id, string newName)
    {
        if (SimulationManager.exists)
        {
            AsyncTask<bool> task = SimulationManager.instance.AddAction<bool>(Singleton<TransportManager>.instance.SetLineName(id, newName));
            yield return task.WaitTaskCompleted(this);
            if (this.GetLineID() == id)
            {
                this.m_NameField.text = Singleton<TransportManager>.instance.GetLineName(id);
            }
        }

        yield break;
    }
    
    /// <summary>
    /// Rebuilds the panel for the current line: name, colour, the sections shown for its line type,
    /// stop buttons spaced by real segment lengths, vehicle buttons, the budget slider and the
    /// incomplete-line notice. It then sets up the vehicle selector and calls UpdateBindings.
    /// UpdateBindings calls it again whenever the line's total length changes.
    /// </summary>
    protected override void OnSetTarget()
    {
        ushort num = this.GetLineID();
        if (num != 0)
        {
            this.m_NameField.text = Singleton<TransportManager>.instance.GetLineName(num);
            this.m_ColorField.selectedColor = Singleton<TransportManager>.instance.GetLineColor(num);
            this.m_VehicleSelector.lineID = num;
            LineType lineType = GetLineType(num);
            // Walking tours get their own passenger and tooltip keys. Only default lines show
            // trips saved, only tourist buses show the ticket price, and walking tours hide the
            // vehicle sections.
            this.m_weeklyPassengersString = lineType == LineType.WalkingTour ? "TRANSPORT_LINE_PASSENGERS_WALKINGTOUR" : "TRANSPORT_LINE_PASSENGERS";
            this.m_AgeChart.tooltipLocaleID = lineType == LineType.WalkingTour ? "PUBLICTRANSPORT_PASSENGERAGEGROUPS_TOOLTIP_WALKINGTOUR" : "PUBLICTRANSPORT_PASSENGERAGEGROUPS_TOOLTIP";
            this.m_TripSaved.isVisible = lineType == LineType.Default;
            this.m_vehiclesLabel.isVisible = lineType != LineType.WalkingTour;
            this.m_vehicleCountPanel.isVisible = lineType != LineType.WalkingTour;
            this.m_ticketPriceSection.isVisible = lineType == LineType.TouristBus;
            
            // Walking tours use the alternate positions, which move the stop label, the strip and
            // the stop buttons to smaller x values.
            if (lineType == LineType.WalkingTour)
            {
                this.m_stopsLabel.relativePosition = new Vector3(55, 12);
                this.m_stopsLineSprite.relativePosition = kLineSSpritePositionForWalkingTours;
                m_actualStopsX = kstopsXForWalkingTours;
            }
            else
            {
                this.m_stopsLabel.relativePosition = new Vector3(94, 12);
                this.m_stopsLineSprite.relativePosition = kLineSSpritePosition;
                m_actualStopsX = kstopsX;
            }
            m_pullValuePanel.isVisible = lineType == LineType.WalkingTour;
            
            if (lineType == LineType.TouristBus)
            {
                m_ticketPriceSlider.value = Singleton<TransportManager>.instance.m_lines.m_buffer[(int)base.m_InstanceID.TransportLine].m_ticketPrice;
            }
            NetManager instance = Singleton<NetManager>.instance;
            // array holds, for each stop, the length of the segment leaving it. num3 tracks the
            // shortest of these lengths and num4 their sum, which is the line length.
            int num2 = Singleton<TransportManager>.instance.m_lines.m_buffer[num].CountStops(num);
            float[] array = new float[num2];
            float num3 = float.MaxValue;
            float num4 = 0f;
            // SetItemCount produces exactly one button per counted stop.
            UIButton[] array2 = this.m_stopButtons.SetItemCount(num2);
            ushort stops = Singleton<TransportManager>.instance.m_lines.m_buffer[(int)num].m_stops;
            ushort stopNodeID = stops;
            int num5 = 0;
            // Walks the stop chain. For each stop it searches the node's eight segment slots for
            // the segment that starts at this stop, records that segment's length and moves to its
            // end node. The walk also ends when it runs out of buttons.
            while (stopNodeID != 0 && num5 < array2.Length)
            {
                array2[num5].objectUserData = stopNodeID;
                UILabel uilabel = array2[num5].Find<UILabel>("PassengerCount");
                if (uilabel != null)
                {
                    uilabel.isVisible = lineType != LineType.WalkingTour;
                }
                for (int i = 0; i < 8; i++)
                {
                    ushort segment = instance.m_nodes.m_buffer[(int)stopNodeID].GetSegment(i);
                    if (segment != 0 && instance.m_segments.m_buffer[(int)segment].m_startNode == stopNodeID)
                    {
                        stopNodeID = instance.m_segments.m_buffer[(int)segment].m_endNode;
                        float num6 = instance.m_segments.m_buffer[(int)segment].m_averageLength;
                        // A zero length would make the scale num7 infinite, so it is logged and
                        // replaced by 100.
                        if (num6 == 0f)
                        {
                            CODebugBase<LogChannel>.Error(LogChannel.Core, "Two transport line stops have zero distance");
                            num6 = 100f;
                        }
                        array[num5] = num6;
                        if (num6 < num3)
                        {
                            num3 = num6;
                        }
                        num4 += array[num5];
                        break;
                    }
                }
                // Exit rules by stop count. With three or more stops the walk ends on returning to
                // the first stop, so the last slot holds the closing segment. With two stops it
                // ends after the second stop's segment, and with one stop after the first segment.
                // The 32768 guard ends a chain that never closes.
                if (num2 > 2 && stopNodeID == stops) break;
                if (num2 == 2 && num5 > 0) break;
                if (num2 == 1) break;
                if (++num5 >= 32768)
                {
                    CODebugBase<LogChannel>.Error(LogChannel.Core, "Invalid list detected!\n" + Environment.StackTrace);
                    break;
                }
            }
            // Shows the total length in kilometres with one decimal; 2400 becomes 2.4.
            this.m_lineLengthLabel.text = StringUtils.SafeFormat(Locale.Get("LINEINFOPANEL_LINELENGTH"), (num4 / 1000f).ToString("F1", LocaleManager.cultureInfo));
            // The scale is chosen so that the shortest gap maps to kminStopDistance pixels, and is
            // then clamped. Stop lengths 200, 100 and 300 give num7 = 30 / 100 = 0.3 and a strip
            // of 180. That is raised to 370, making num7 = 370 / 600 ≈ 0.617.
            float num7 = this.kminStopDistance / num3;
            this.m_UILineLength = num7 * num4;
            if (this.m_UILineLength < this.kminUILineLength)
            {
                this.m_UILineLength = this.kminUILineLength;
                num7 = this.m_UILineLength / num4;
            }
            else if (this.m_UILineLength > this.kmaxUILineLength)
            {
                this.m_UILineLength = this.kmaxUILineLength;
                num7 = this.m_UILineLength / num4;
            }
            // With one or two stops, the offset is the last scaled segment minus kminStopDistance,
            // unless that is under 20. Otherwise, and always with three or more stops, it is half
            // the last scaled segment. In the three-stop example it is 0.617 × 300 / 2 ≈ 92.5. For
            // two stops 500 apart each way, num7 = 0.37 and the offset is 185 − 30 = 155.
            if(num2 <= 2) this.m_UILineOffset = num7 * array[array.Length - 1] - this.kminStopDistance;
            if(m_UILineOffset < 20f || num2 > 2) this.m_UILineOffset = num7 * array[array.Length - 1] / 2;
            // The container is made taller than the strip by kvehicleButtonHeight.
            this.m_stopsLineSprite.height = this.m_UILineLength;
            this.m_stopsContainer.height = this.m_UILineLength + this.kvehicleButtonHeight;
            // The end marker sits 7 pixels below the strip's length and 5 pixels left of the strip
            // sprite.
            Vector3 relativePosition = this.m_lineEnd.relativePosition;
            relativePosition.y = this.m_UILineLength + 7f;
            relativePosition.x = this.m_stopsLineSprite.relativePosition.x - 5f;
            this.m_lineEnd.relativePosition = relativePosition;
            // Each stop is placed at its cumulative scaled distance, shifted by the offset. In the
            // three-stop example the stops land at about 92.5, 215.8 and 277.5.
            float num8 = 0f;
            for (int j = 0; j < num2; j++)
            {
                Vector3 relativePosition2 = this.m_stopButtons.items[j].relativePosition;
                relativePosition2.x = m_actualStopsX; 
                relativePosition2.y = this.ShiftVerticalPosition(num8);
                this.m_stopButtons.items[j].relativePosition = relativePosition2;
                num8 += array[j] * num7;
            }
            // Rebuilds the vehicle buttons for this line. Their vertical positions are set later
            // by UpdateVehicleButtons, using the strip length just computed.
            this.RefreshVehicleButtons(num);
            this.m_vehicleCountModifier.value = Singleton<TransportManager>.instance.m_lines.m_buffer[(int)num].m_budget;
            // Incomplete lines hide the stop diagram and show the notice instead.
            if ((Singleton<TransportManager>.instance.m_lines.m_buffer[(int)num].m_flags & TransportLine.Flags.Complete) != TransportLine.Flags.None)
            {
                base.Find<UILabel>("LabelLineIncomplete").isVisible = false;
                this.m_stopsContainer.isVisible = true;
            }
            else
            {
                base.Find<UILabel>("LabelLineIncomplete").isVisible = true;
                this.m_stopsContainer.isVisible = false;
            }
        }
        // Recorded for the length comparison in UpdateBindings.
        this.m_cachedLength = Singleton<TransportManager>.instance.m_lines.m_buffer[(int)num].m_totalLength;
        UIComponent uicomponent = m_VehicleSelectorContainer;
        // The vehicle selector and its label are hidden for level 5 tour lines. The selector
        // buttons are enabled only when more than one compatible vehicle exists.
        var canEditVehicle = !(Singleton<TransportManager>.instance.m_lines.m_buffer[(int)num].Info.m_class.m_subService == ItemClass.SubService.PublicTransportTours && Singleton<TransportManager>.instance.m_lines.m_buffer[(int)num].Info.m_class.m_level == ItemClass.Level.Level5);
        m_vehicleLabel.isVisible = canEditVehicle;
        uicomponent.isVisible = canEditVehicle;
        UIButton vehicleSelector = m_VehicleSelectorContainer.Find<UIButton>("VehicleSelector");
        FastList<VehicleSelector.Item> updateVehicleSelector = Singleton<TransportManager>.instance.m_lines.m_buffer[(int)num].GetCompatibleVehiclesList(num, VehicleSelector.fastList);
        if (vehicleSelector != null)
            vehicleSelector.isEnabled = updateVehicleSelector.m_size > 1;
        UIButton theButton = m_VehicleSelectorContainer.Find<UIButton>("VehicleSprite");
        if (theButton != null)
            theButton.isEnabled = updateVehicleSelector.m_size > 1;

        this.UpdateBindings();
    }

    /// <summary>
    /// Classifies a line by exact match on its info name: one name gives the tourist bus variant,
    /// the other gives walking tours, and anything else is a default line.
    /// </summary>
    LineType GetLineType(ushort lineID)
    {
        string managerId = Singleton<TransportManager>.instance.m_lines.m_buffer[(int)lineID].Info.name;

        switch (managerId)
        {
            case "Sightseeing Bus":
                return LineType.TouristBus;
            case "Pedestrian":
                return LineType.WalkingTour;
            default: 
                return LineType.Default;
        }
    }
    
    /// <summary>
    /// Adds the offset and wraps any position past the strip's end (plus 5 pixels of slack) back
    /// toward the top. With a length of 370 and an offset of 155, y = 300 becomes 455. That exceeds
    /// 375, so it wraps to 85.
    /// </summary>
    private float ShiftVerticalPosition(float y)
    {
        y += this.m_UILineOffset;
        if (y > this.m_UILineLength + 5f)
        {
            y -= this.m_UILineLength;
        }
        return y;
    }
    
    /// <summary>
    /// Opens the economy panel on tab 1 and hides this panel, but only once the economy feature is
    /// unlocked.
    /// </summary>
    public void OnBudgetClicked()
    {
        if (ToolsModifierControl.IsUnlocked(UnlockManager.Feature.Economy))
        {
            ToolsModifierControl.mainToolbar.ShowEconomyPanel(1);
            WorldInfoPanel.Hide<PublicTransportWorldInfoPanel>();
        }
    }
    
    /// <summary>
    /// Sizes the vehicle button list to the line's vehicle count, then walks the line's vehicles
    /// through m_nextLineVehicle. For each one it sets the button's x position and stores the
    /// vehicle id in objectUserData. The 16384 guard ends a chain that never terminates.
    /// </summary>
    private void RefreshVehicleButtons(ushort lineID)
    {
        this.m_vehicleButtons.SetItemCount((int)Singleton<TransportManager>.instance.m_lines.m_buffer[(int)lineID].CountVehicles(lineID));
        VehicleManager instance = Singleton<VehicleManager>.instance;
        ushort num = Singleton<TransportManager>.instance.m_lines.m_buffer[(int)lineID].m_vehicles;
        int num2 = 0;
        while (num != 0)
        {
            Vector3 relativePosition = this.m_vehicleButtons.items[num2].relativePosition;
            relativePosition.x = this.kvehiclesX;
            this.m_vehicleButtons.items[num2].relativePosition = relativePosition;
            this.m_vehicleButtons.items[num2].objectUserData = (object)num;
            num = instance.m_vehicles.m_buffer[(int)num].m_nextLineVehicle;
            if (++num2 >= 16384)
            {
                CODebugBase<LogChannel>.Error(LogChannel.Core, "Invalid list detected!\n" + Environment.StackTrace);
                break;
            }
        }
    }
    
    /// <summary>
    /// Resolves the panel target to a line id. A line target is returned as is. A vehicle target is
    /// first mapped to its first vehicle, and that vehicle's m_transportLine is read. Any other
    /// target, or a vehicle whose first vehicle is 0, gives 0, which callers treat as no line.
    /// </summary>
    private ushort GetLineID()
    {
        if (base.m_InstanceID.Type == InstanceType.TransportLine)
        {
            return base.m_InstanceID.TransportLine;
        }
        if (base.m_InstanceID.Type == InstanceType.Vehicle)
        {
            ushort firstVehicle = Singleton<VehicleManager>.instance.m_vehicles.m_buffer[(int)base.m_InstanceID.Vehicle].GetFirstVehicle(base.m_InstanceID.Vehicle);
            if (firstVehicle != 0)
            {
                return Singleton<VehicleManager>.instance.m_vehicles.m_buffer[(int)firstVehicle].m_transportLine;
            }
        }
        return 0;
    }
    
    /// <summary>
    /// Maps a transport type to a toolbar sprite name. Airplane and helicopter share one icon, and
    /// unlisted types fall back to a generic icon.
    /// </summary>
    public static string GetVehicleTypeIcon(TransportInfo.TransportType type)
    {
        switch (type)
        {
            case TransportInfo.TransportType.Bus:
                return "SubBarPublicTransportBus";
            case TransportInfo.TransportType.Trolleybus:
                return "SubBarPublicTransportTrolleybus";
            case TransportInfo.TransportType.Tram:
                return "SubBarPublicTransportTram";
            case TransportInfo.TransportType.Metro:
                return "SubBarPublicTransportMetro";
            case TransportInfo.TransportType.Train:
                return "SubBarPublicTransportTrain";
            case TransportInfo.TransportType.Ship:
                return "SubBarPublicTransportShip";
            case TransportInfo.TransportType.Airplane:
            case TransportInfo.TransportType.Helicopter:
                return "SubBarPublicTransportPlane";
            case TransportInfo.TransportType.CableCar:
                return "SubBarPublicTransportCableCar";
            case TransportInfo.TransportType.Monorail:
                return "SubBarPublicTransportMonorail";
            case TransportInfo.TransportType.Taxi:
                return "SubBarPublicTransportTaxi";
        }
        return "ToolbarIconPublicTransportFocused";
    }
    
    /// <summary>
    /// Floors value / total to a whole percent and clamps it to 0..100; 3 of 7 gives 42.857,
    /// floored to 42.
    /// </summary>
    private static int GetPercentageValue(int value, int total)
    {
        float num = (float)value / (float)total;
        return Mathf.Clamp(Mathf.FloorToInt(num * 100f), 0, 100);
    }

    /// <summary>
    /// Runs as a simulation action and marks the line active by day only. The three Set* coroutines
    /// differ only in the two flags passed to SetActive.
    /// </summary>
    private IEnumerator SetDayOnly(ushort id)
    {
        if (TransportManager.exists)
        {
            TransportManager.instance.m_lines.m_buffer[(int)id].SetActive(true, false);
        }
        yield return 0;
        yield break;
    }
    
    private IEnumerator SetNightOnly(ushort id)
    {
        if (TransportManager.exists)
        {
            TransportManager.instance.m_lines.m_buffer[(int)id].SetActive(false, true);
        }
        yield return 0;
        yield break;
    }
    
    private IEnumerator SetAllDay(ushort id)
    {
        if (TransportManager.exists)
        {
            TransportManager.instance.m_lines.m_buffer[(int)id].SetActive(true, true);
        }
        yield return 0;
        yield break;
    }
    
    /// <summary>
    /// Refreshes the live parts of the panel for the resolved line: the vehicle selector, the
    /// activity checkboxes, the layout if the length changed, the icon, passenger and age
    /// statistics, the vehicle count, trips saved, the walking-tour pull value and warning, and the
    /// vehicle and stop buttons. Nothing is refreshed when no line resolves.
    /// </summary>
    protected override void UpdateBindings()
    {
        base.UpdateBindings();
        ushort num = this.GetLineID();
        if (num != 0)
        {
            TransportInfo transportInfo = TransportManager.instance.m_lines.m_buffer[(int)num].Info;
            this.m_VehicleSelector.lineID = num;
            this.m_VehicleSelector.Refresh();
            // The checkboxes mirror the line's active flags only while no queued activity change
            // is pending, so a click is not reverted on screen before the simulation applies it.
            if (this.m_LineOperation == null || this.m_LineOperation.completedOrFailed)
            {
                bool flag;
                bool flag2;
                TransportManager.instance.m_lines.m_buffer[(int)num].GetActive(out flag, out flag2);
                this.m_DayLine.isChecked = (flag && !flag2);
                this.m_NightLine.isChecked = (flag2 && !flag);
                this.m_BothLine.isChecked = (flag && flag2);
            }
            // A different total length means the layout built from segment lengths is out of date,
            // so OnSetTarget rebuilds it and records the new length.
            if (this.m_cachedLength != TransportManager.instance.m_lines.m_buffer[(int)num].m_totalLength)
            {
                this.OnSetTarget();
            }
            this.m_VehicleType.spriteName = GetVehicleTypeIcon(transportInfo.m_transportType);
            this.m_Type.text = Locale.Get("TRANSPORT_LINE", transportInfo.name);
            int touristPassengers = (int)Singleton<TransportManager>.instance.m_lines.m_buffer[(int)num].m_passengers.m_touristPassengers.m_averageCount;
            int residentPassengers = (int)Singleton<TransportManager>.instance.m_lines.m_buffer[(int)num].m_passengers.m_residentPassengers.m_averageCount;
            // num2 is residents plus tourists, and it is the denominator for every age share
            // below.
            int num2 = touristPassengers + residentPassengers;
            int childPassengers = (int)Singleton<TransportManager>.instance.m_lines.m_buffer[(int)num].m_passengers.m_childPassengers.m_averageCount;
            int teenPassengers = (int)Singleton<TransportManager>.instance.m_lines.m_buffer[(int)num].m_passengers.m_teenPassengers.m_averageCount;
            int youngPassengers = (int)Singleton<TransportManager>.instance.m_lines.m_buffer[(int)num].m_passengers.m_youngPassengers.m_averageCount;
            int adultPassengers = (int)Singleton<TransportManager>.instance.m_lines.m_buffer[(int)num].m_passengers.m_adultPassengers.m_averageCount;
            int seniorPassengers = (int)Singleton<TransportManager>.instance.m_lines.m_buffer[(int)num].m_passengers.m_seniorPassengers.m_averageCount;
            int num6 = (int)Singleton<TransportManager>.instance.m_lines.m_buffer[(int)num].m_passengers.m_carOwningPassengers.m_averageCount;
            int num7 = (int)Singleton<TransportManager>.instance.m_lines.m_buffer[(int)num].CountVehicles(num);
            int num8 = (int)Singleton<TransportManager>.instance.m_lines.m_buffer[(int)num].CalculateTargetVehicleCount();
            // Shows current / target, for example 3 / 5, or only the count when the target is 0.
            string text = (num8 > 0) ? (num7.ToString() + " / " + num8.ToString()) : num7.ToString();
            int num9 = PublicTransportWorldInfoPanel.GetPercentageValue(childPassengers, num2);
            int num10 = PublicTransportWorldInfoPanel.GetPercentageValue(teenPassengers, num2);
            int num11 = PublicTransportWorldInfoPanel.GetPercentageValue(youngPassengers, num2);
            int num12 = PublicTransportWorldInfoPanel.GetPercentageValue(adultPassengers, num2);
            int num13 = PublicTransportWorldInfoPanel.GetPercentageValue(seniorPassengers, num2);
            // Flooring can leave the shares short of 100, so the adult share takes the remainder.
            // Child 1, teen 2, young 2, adult 1 and senior 1 of 7 give 14, 28, 28, 14, 14, a sum
            // of 98, so adult becomes 16. A zero sum is left unchanged.
            int num14 = num9 + num10 + num11 + num12 + num13;
            if (num14 != 0 && num14 != 100)
            {
                num12 = 100 - num9 - num10 - num11 - num13;
            }
            this.m_AgeChart.SetValues(new int[]
            {
                num9,
                num10,
                num11,
                num12,
                num13
            });
            this.m_Passengers.text = LocaleFormatter.FormatGeneric(this.m_weeklyPassengersString, new object[]
            {
                residentPassengers,
                touristPassengers
            });
            this.m_VehicleAmount.text = LocaleFormatter.FormatGeneric("TRANSPORT_LINE_VEHICLECOUNT", new object[]
            {
                text
            });
            // num16 is a weighted passenger count by age. The young, adult and senior weights
            // blend a resident figure and a tourist figure by the passenger mix, rounded. With 3
            // residents and 1 tourist, the young weight is (45 + 20 + 2) / 4 = 16, adult is (60 +
            // 20 + 2) / 4 = 20 and senior is (30 + 20 + 2) / 4 = 13.
            int num15 = 0;
            int num16 = 0;
            if (residentPassengers + touristPassengers != 0)
            {
                num16 += childPassengers * 0;
                num16 += teenPassengers * 5;
                num16 += youngPassengers * ((15 * residentPassengers + 20 * touristPassengers + (residentPassengers + touristPassengers >> 1)) / (residentPassengers + touristPassengers));
                num16 += adultPassengers * ((20 * residentPassengers + 20 * touristPassengers + (residentPassengers + touristPassengers >> 1)) / (residentPassengers + touristPassengers));
                num16 += seniorPassengers * ((10 * residentPassengers + 20 * touristPassengers + (residentPassengers + touristPassengers >> 1)) / (residentPassengers + touristPassengers));
            }
            if (num16 != 0)
            {
                // num15 is car-owning passengers × 10000 / num16, rounded, then clamped to 0..100.
                // The long arithmetic keeps the product from overflowing an int. With 10 young and
                // 20 adult passengers in the mix above, num16 = 560, and 4 car owners give (40000
                // + 280) / 560 = 71.
                num15 = (int)(((long)num6 * 10000L + (long)(num16 >> 1)) / (long)num16);
                num15 = Mathf.Clamp(num15, 0, 100);
            }
            this.m_TripSaved.text = LocaleFormatter.FormatGeneric("TRANSPORT_LINE_TRIPSAVED", new object[]
            {
                num15
            });

            // Only walking tours show this panel. It shows the pull value and a warning taken from
            // the problem flags on the line's first stop node; the major-problem flag picks the
            // stronger text and icon.
            if (m_pullValuePanel.isVisible)
            {
                this.m_pullValue.text = StringUtils.SafeFormat(Locale.Get("PUBTRANSWORLDINFOPANEL_PULLVALUE"), Singleton<TransportManager>.instance.m_lines.m_buffer[(int)num].GetPullValue(num));

                ushort ticketStopId = Singleton<TransportManager>.instance.m_lines.m_buffer[(int)num].GetStop(0);

                if ((Singleton<NetManager>.instance.m_nodes.m_buffer[(int)ticketStopId].m_problems & Notification.Problem1.TooLong).IsNotNone)
                {
                    m_warningTooLongIcon.isVisible = true;
                    m_warningTooLongText.isVisible = true;

                    if ((Singleton<NetManager>.instance.m_nodes.m_buffer[(int)ticketStopId].m_problems & Notification.Problem1.MajorProblem).IsNotNone)
                    {
                        m_warningTooLongText.text = Locale.Get("PUBTRANSWORLDINFOPANEL_LINEWAYTOOLONG");
                        m_warningTooLongIcon.spriteName = "BuildingNotificationTooLongTour";
                    } else
                    {
                        m_warningTooLongText.text = Locale.Get("PUBTRANSWORLDINFOPANEL_LINETOOLONG");
                        m_warningTooLongIcon.spriteName = "BuildingNotificationVeryLongTour";
                    }
                }
                else
                {
                    m_warningTooLongIcon.isVisible = false;
                    m_warningTooLongText.isVisible = false;
                }
            }

            // These run last because they read m_UILineLength and m_UILineOffset, which the
            // OnSetTarget call above may have just recomputed.
            this.UpdateVehicleButtons(num);
            this.UpdateStopButtons(num);
        }
    }
    
    /// <summary>
    /// Moves each vehicle button to its progress along the strip and shows its load as
    /// current/capacity. If the chain has more vehicles than buttons, or fewer,
    /// m_vehicleCountMismatch is set, and the next call rebuilds the buttons first. A count change
    /// therefore takes two updates to appear. Progress of 1 out of 4 on a 400-pixel strip gives
    /// 100, before the offset shift.
    /// </summary>
    private void UpdateVehicleButtons(ushort lineID)
    {
        if (this.m_vehicleCountMismatch)
        {
            this.RefreshVehicleButtons(lineID);
            this.m_vehicleCountMismatch = false;
        }
        VehicleManager instance = Singleton<VehicleManager>.instance;
        ushort num = Singleton<TransportManager>.instance.m_lines.m_buffer[(int)lineID].m_vehicles;
        int num2 = 0;
        while (num != 0)
        {
            if (num2 > this.m_vehicleButtons.items.Count - 1)
            {
                this.m_vehicleCountMismatch = true;
                break;
            }
            VehicleInfo info = Singleton<VehicleManager>.instance.m_vehicles.m_buffer[(int)num].Info;
            float num3;
            float num4;
            // Only vehicles that report their progress are moved; the others keep their last
            // position.
            if (info.m_vehicleAI.GetProgressStatus(num, ref Singleton<VehicleManager>.instance.m_vehicles.m_buffer[(int)num], out num3, out num4))
            {
                float num5 = num3 / num4;
                float num6 = this.m_UILineLength * num5;
                Vector3 relativePosition = this.m_vehicleButtons.items[num2].relativePosition;
                relativePosition.y = this.ShiftVerticalPosition(num6);
                this.m_vehicleButtons.items[num2].relativePosition = relativePosition;
            }
            string text;
            int num7;
            int num8;
            info.m_vehicleAI.GetBufferStatus(num, ref Singleton<VehicleManager>.instance.m_vehicles.m_buffer[(int)num], out text, out num7, out num8);
            this.m_vehicleButtons.items[num2].Find<UILabel>("PassengerCount").text = num7.ToString() + "/" + num8.ToString();
            num = instance.m_vehicles.m_buffer[(int)num].m_nextLineVehicle;
            if (++num2 >= 16384)
            {
                CODebugBase<LogChannel>.Error(LogChannel.Core, "Invalid list detected!\n" + Environment.StackTrace);
                break;
            }
        }
        if (num2 < this.m_vehicleButtons.items.Count)
        {
            this.m_vehicleCountMismatch = true;
        }
    }
    
    /// <summary>
    /// Walks the stop chain from the first stop in step with the buttons, which OnSetTarget created
    /// in that same order, and writes the count CalculatePassengerCount returns for each stop.
    /// </summary>
    private void UpdateStopButtons(ushort lineID)
    {
        ushort nextStop = TransportManager.instance.m_lines.m_buffer[(int)lineID].m_stops;
        foreach (UIButton uibutton in this.m_stopButtons.items)
        {
            UILabel uilabel = uibutton.Find<UILabel>("PassengerCount");
            uilabel.text = TransportManager.instance.m_lines.m_buffer[(int)lineID].CalculatePassengerCount(nextStop).ToString();
            nextStop = TransportLine.GetNextStop(nextStop);
        }
    }
    
    /// <summary>
    /// Opens the lines overview and selects a tab chosen from the line's sub-service and level. It
    /// acts only when the target is a line itself, not a vehicle. Unlisted sub-services keep -1,
    /// and the overview opens without a tab being set.
    /// </summary>
    public void OnLinesOverviewClicked()
    {
        if (this.m_InstanceID.Type != InstanceType.TransportLine || this.m_InstanceID.TransportLine == 0)
        {
            return;
        }
        ushort transportLine = this.m_InstanceID.TransportLine;
        int panelToShow = -1;
        TransportInfo info = TransportManager.instance.m_lines.m_buffer[(int)transportLine].Info;
        if (info != null)
        {
            switch (info.m_class.m_subService)
            {
                case ItemClass.SubService.PublicTransportBus:
                    if (info.m_class.m_level == ItemClass.Level.Level3)
                    {
                        panelToShow = 10;
                    }
                    else
                    {
                        panelToShow = 0;
                    }
                    break;
                case ItemClass.SubService.PublicTransportMetro:
                    panelToShow = 3;
                    break;
                case ItemClass.SubService.PublicTransportTrain:
                    panelToShow = 4;
                    break;
                case ItemClass.SubService.PublicTransportShip:
                    panelToShow = 5;
                    break;
                case ItemClass.SubService.PublicTransportPlane:
                    panelToShow = 6;
                    break;
                case ItemClass.SubService.PublicTransportTram:
                    panelToShow = 2;
                    break;
                case ItemClass.SubService.PublicTransportMonorail:
                    panelToShow = 7;
                    break;
                case ItemClass.SubService.PublicTransportTrolleybus:
                    panelToShow = 1;
                    break;
                case ItemClass.SubService.PublicTransportTours:
                    if (info.m_class.m_level == ItemClass.Level.Level5)
                    {
                        panelToShow = 9;
                    }
                    else
                    {
                        panelToShow = 10;
                    }
                    break;
            }
        }
        PublicTransportDetailPanel publicTransportDetailPanel = UIView.library.Show<PublicTransportDetailPanel>("PublicTransportDetailPanel", true, true);
        if (panelToShow != -1)
        {
            publicTransportDetailPanel.SetActiveTab(panelToShow);
        }
    }
    
    /// <summary>
    /// Asks for confirmation first. On a result of 1, the line release is queued on the simulation
    /// and the panel closes at once, without waiting for that action. The id is captured before the
    /// dialog, so the deletion targets the line that was shown when the button was clicked.
    /// </summary>
    public void OnDeleteLine()
    {
        ushort id = this.GetLineID();
        if (id != 0)
        {
            ConfirmPanel.ShowModal("CONFIRM_LINEDELETE", delegate (UIComponent comp, int ret)
            {
                if (ret == 1)
                {
                    SimulationManager.instance.AddAction(delegate
                    {
                        TransportManager.instance.ReleaseLine(id);
                    });
                    this.OnCloseButton();
                }
            });
        }
    }
}
