/*
 * Shows a selected district's statistics, policies and building style in a world info panel, and
 * lets the player rename the district and pick its style. Start looks up the child controls and
 * creates one hidden entry per listed policy. OnSetTarget fills in the name, the style dropdown
 * and the policy list when a district becomes the target. UpdateBindings rereads the district's
 * record from the district manager's buffer and redraws the charts, counts, level bars and
 * specialization icons. Policy entries are matched to policies by position, so
 * CreatePoliciesTemplates, UpdatePolicies and OnLocaleChanged must skip the same policies in the
 * same order. Renames and style picks are written back to the district manager; a rename goes
 * through a simulation action that is awaited before the name field is refreshed.
 */
using System;
using System.Collections;
using ColossalFramework;
using ColossalFramework.Globalization;
using ColossalFramework.Plugins;
using ColossalFramework.Threading;
using ColossalFramework.UI;
using UnityEngine;

public class DistrictWorldInfoPanel : WorldInfoPanel
{
    /// <summary>
    /// Name of the UI template each policy list entry is made from; CreatePoliciesTemplates also
    /// clears earlier instances of it by this name.
    /// </summary>
    private static readonly string kPolicyEntryTemplate = "DistrictPolicyEntryTemplate";

    /// <summary>
    /// Every policy, in the order Utils returns them. The policy list's entries are created, shown
    /// and retitled by walking this array, so their positions in the list follow its order.
    /// </summary>
    private static readonly PositionData<DistrictPolicies.Policies>[] kPolicies =
        Utils.GetOrderedEnumData<DistrictPolicies.Policies>();

    /// <summary>
    /// The policies scanned by the industry specialization lookups. This list and the three below
    /// come from the same enum, each built with its own string argument; in every lookup, array
    /// order decides which set policy wins.
    /// </summary>
    private static readonly PositionData<DistrictPolicies.Policies>[] kIndustryPolicies =
        Utils.GetOrderedEnumData<DistrictPolicies.Policies>("Industry");

    private static readonly PositionData<DistrictPolicies.Policies>[] kCommercialPolicies =
        Utils.GetOrderedEnumData<DistrictPolicies.Policies>("Commercial");

    private static readonly PositionData<DistrictPolicies.Policies>[] kResidentialPolicies =
        Utils.GetOrderedEnumData<DistrictPolicies.Policies>("Residential");

    private static readonly PositionData<DistrictPolicies.Policies>[] kOfficePolicies =
        Utils.GetOrderedEnumData<DistrictPolicies.Policies>("Office");

    /// <summary>
    /// Panel that holds the content. UpdatePolicies copies its size onto this panel's component, so
    /// the outer panel grows or shrinks as the policy list is shown or hidden.
    /// </summary>
    private UIPanel m_wrapper = null;

    /// <summary>
    /// Colors UpdateLevel gives a level bar: the progress color for the level currently being
    /// reached, the complete color for levels already reached.
    /// </summary>
    public Color m_LevelProgressColor = Color.blue;
    public Color m_LevelCompleteColor = Color.green;
    /// <summary>
    /// Age group colors. Start applies each one to both colors of the matching age chart slice and
    /// to that group's legend label, so a slice and its number share a color.
    /// </summary>
    public Color32 m_ChildColor;
    public Color32 m_TeenColor;
    public Color32 m_YoungColor;
    public Color32 m_AdultColor;
    public Color32 m_SeniorColor;


    /// <summary>
    /// Its five slices are, in order, child, teen, young, adult and senior; UpdateBindings passes
    /// its values in the same order.
    /// </summary>
    private UIRadialChart m_ageChart = null;
    private UILabel m_childLegend;
    private UILabel m_teenLegend;
    private UILabel m_youngLegend;
    private UILabel m_adultLegend;
    private UILabel m_seniorLegend;

    /// <summary>
    /// Each specialization sprite is visible only while the district has a specialization policy of
    /// that zone type; its tooltip holds that policy's localized name.
    /// </summary>
    private UISprite m_specializationSprite = null;
    private UISprite m_commercialSpecializationSprite = null;
    private UISprite m_residentialSpecializationSprite = null;
    private UISprite m_officeSpecializationSprite = null;

    private UITextField m_districtName = null;
    private UIRadialChart m_zoneChart = null;

    private UISprite m_happinessIcon = null;
    private UILabel m_populationAmount = null;
    private UILabel m_averageLandValue = null;
    private UILabel m_householdsAmount = null;
    private UILabel m_workersAmount = null;
    private UILabel m_touristsAmount = null;
    /// <summary>
    /// Shown in place of the age chart when the district has no residential homes.
    /// </summary>
    private UILabel m_noResidents = null;


    /// <summary>
    /// Five bars per zone type, one for each possible level; UpdateLevel hides the bars beyond the
    /// zone's maximum level.
    /// </summary>
    private UIProgressBar[] m_residentialLevels = new UIProgressBar[5];
    private UIProgressBar[] m_commercialLevels = new UIProgressBar[5];
    private UIProgressBar[] m_industrialLevels = new UIProgressBar[5];
    private UIProgressBar[] m_officeLevels = new UIProgressBar[5];

    /// <summary>
    /// Containers of the level bars; UpdateLevel divides their width among the visible bars.
    /// </summary>
    private UIPanel m_residentialLevelProgress;
    private UIPanel m_commercialLevelProgress;
    private UIPanel m_industrialLevelProgress;
    private UIPanel m_officeLevelProgress;

    /// <summary>
    /// Marker over each zone thumbnail, made visible when the district has no homes or workplaces
    /// of that zone.
    /// </summary>
    private UISprite m_residentialNo;
    private UISprite m_commercialNo;
    private UISprite m_industrialNo;
    private UISprite m_officeNo;

    private UIButton m_policiesButton = null;
    private UIPanel m_policiesList = null;

    /// <summary>
    /// Building style picker. Index 0 is the default style and index k is
    /// DistrictManager.m_Styles[k-1]; OnSetTarget and OnStyleChanged both rely on this mapping.
    /// </summary>
    private UIDropDown m_style = null;

    /// <summary>
    /// Panel position recorded at the start of each UpdateBindings; the position-changed handler
    /// compares against it to tell a real move from a negligible one.
    /// </summary>
    private Vector3 m_prevPos = new Vector3();

    protected override void Start()
    {
        base.Start();

        // Looks up controls by name; later code dereferences most of them without checks, so the
        // names must exist in the panel's hierarchy.
        this.m_wrapper = this.Find<UIPanel>("Wrapper");

        this.m_districtName = this.Find<UITextField>("DistrictName");
        // The rename takes effect only on submit, through OnRename and the SetName coroutine.
        this.m_districtName.eventTextSubmitted += OnRename;

        this.m_specializationSprite = this.Find<UISprite>("SpecializationSprite");
        this.m_commercialSpecializationSprite = this.Find<UISprite>("CommercialSpecializationSprite");
        this.m_residentialSpecializationSprite = this.Find<UISprite>("ResidentialSpecializationSprite");
        this.m_officeSpecializationSprite = this.Find<UISprite>("OfficeSpecializationSprite");

        this.m_policiesList = this.Find<UIPanel>("PoliciesList");
        this.m_policiesButton = this.Find<UIButton>("PoliciesButton");
        this.m_style = this.Find<UIDropDown>("StyleDropdown");
        if (this.m_style != null)
        {
            this.m_style.eventSelectedIndexChanged += OnStyleChanged;
        }

        // When the panel has moved more than 0.001 units from the position stored by the last
        // UpdateBindings, the style dropdown's popup is closed so an open list is not left behind
        // at the old place.
        this.component.eventPositionChanged += (UIComponent c, Vector2 v) =>
        {
            if (Vector3.Magnitude(this.component.position - this.m_prevPos) > 0.001f)
            {
                this.m_style.ClosePopup(true);
            }
        };

        this.m_happinessIcon = this.Find<UISprite>("Happiness");
        this.m_averageLandValue = this.Find<UILabel>("AverageLandValue");
        this.m_zoneChart = this.Find<UIRadialChart>("ZoneChart");

        this.m_ageChart = this.Find<UIRadialChart>("AgeChart");
        // Both the outer and the inner color of each slice get the group's color; slice index must
        // match the value order UpdateBindings passes to SetValues.
        UIRadialChart.SliceSettings child = this.m_ageChart.GetSlice(0);
        m_ageChart.GetSlice(0).outterColor = this.m_ChildColor;
        child.innerColor = this.m_ChildColor;

        UIRadialChart.SliceSettings teen = this.m_ageChart.GetSlice(1);
        m_ageChart.GetSlice(1).outterColor = this.m_TeenColor;
        teen.innerColor = this.m_TeenColor;

        UIRadialChart.SliceSettings young = this.m_ageChart.GetSlice(2);
        m_ageChart.GetSlice(2).outterColor = this.m_YoungColor;
        young.innerColor = this.m_YoungColor;

        UIRadialChart.SliceSettings adult = this.m_ageChart.GetSlice(3);
        m_ageChart.GetSlice(3).outterColor = this.m_AdultColor;
        adult.innerColor = this.m_AdultColor;

        UIRadialChart.SliceSettings senior = this.m_ageChart.GetSlice(4);
        m_ageChart.GetSlice(4).outterColor = this.m_SeniorColor;
        senior.innerColor = this.m_SeniorColor;

        this.m_childLegend = this.Find<UILabel>("ChildAmount");
        this.m_teenLegend = this.Find<UILabel>("TeenAmount");
        this.m_youngLegend = this.Find<UILabel>("YoungAmount");
        this.m_adultLegend = this.Find<UILabel>("AdultAmount");
        this.m_seniorLegend = this.Find<UILabel>("SeniorAmount");

        this.m_populationAmount = this.Find<UILabel>("PopulationAmount");
        this.m_householdsAmount = this.Find<UILabel>("HouseholdsAmount");
        this.m_workersAmount = this.Find<UILabel>("WorkersAmount");
        this.m_touristsAmount = this.Find<UILabel>("TouristsAmount");

        this.m_noResidents = this.Find<UILabel>("NoResidents");
        // Stays hidden until UpdateBindings finds a district with no residential homes.
        this.m_noResidents.Hide();

        this.m_childLegend.color = this.m_ChildColor;
        this.m_teenLegend.color = this.m_TeenColor;
        this.m_youngLegend.color = this.m_YoungColor;
        this.m_adultLegend.color = this.m_AdultColor;
        this.m_seniorLegend.color = this.m_SeniorColor;

        // Bars are looked up by the names Level1Bar to Level5Bar inside each zone's progress
        // panel, so index i holds the bar for level i+1. The same pattern repeats for the three
        // other zone types.
        this.m_residentialLevelProgress = this.Find<UIPanel>("ResidentialLevelProgress");
        for (int i = 0; i < 5; i++)
        {
            this.m_residentialLevels[i] =
                this.m_residentialLevelProgress.Find<UIProgressBar>("Level" + (i + 1).ToString() + "Bar");
        }

        this.m_commercialLevelProgress = this.Find<UIPanel>("CommercialLevelProgress");
        for (int i = 0; i < 5; i++)
        {
            this.m_commercialLevels[i] =
                this.m_commercialLevelProgress.Find<UIProgressBar>("Level" + (i + 1).ToString() + "Bar");
        }

        this.m_industrialLevelProgress = this.Find<UIPanel>("IndustrialLevelProgress");
        for (int i = 0; i < 5; i++)
        {
            this.m_industrialLevels[i] =
                this.m_industrialLevelProgress.Find<UIProgressBar>("Level" + (i + 1).ToString() + "Bar");
        }

        this.m_officeLevelProgress = this.Find<UIPanel>("OfficeLevelProgress");
        for (int i = 0; i < 5; i++)
        {
            this.m_officeLevels[i] = this.m_officeLevelProgress.Find<UIProgressBar>("Level" + (i + 1).ToString() + "Bar");
        }


        // Has to run after m_policiesList has been found, because every entry is attached to that
        // list.
        this.CreatePoliciesTemplates();

        // Each zone thumbnail has a child sprite of this name that UpdateBindings toggles when the
        // zone is absent.
        this.m_residentialNo = this.Find("ResidentialThumb").Find<UISprite>("NoNoNo");
        this.m_commercialNo = this.Find("CommercialThumb").Find<UISprite>("NoNoNo");
        this.m_industrialNo = this.Find("IndustrialThumb").Find<UISprite>("NoNoNo");
        this.m_officeNo = this.Find("OfficeThumb").Find<UISprite>("NoNoNo");

        // Any policy change makes OnPoliciesChanged refresh the list; OnDisable detaches this
        // handler again.
        if (Singleton<DistrictManager>.exists)
        {
            Singleton<DistrictManager>.instance.EventPoliciesChanged += OnPoliciesChanged;
        }
    }

    /// <summary>
    /// Subscribes to level loads, which colour the zone chart, and to locale changes, which retitle
    /// the policy tooltips; OnDisable removes both.
    /// </summary>
    private void OnEnable()
    {
        if (Singleton<LoadingManager>.exists)
        {
            Singleton<LoadingManager>.instance.m_levelLoaded += new LoadingManager.LevelLoadedHandler(this.OnLevelLoaded);
        }

        LocaleManager.eventLocaleChanged += OnLocaleChanged;
    }

    private void OnDisable()
    {
        if (Singleton<LoadingManager>.exists)
        {
            Singleton<LoadingManager>.instance.m_levelLoaded -= new LoadingManager.LevelLoadedHandler(this.OnLevelLoaded);
        }

        // Locale unsubscription is guarded by the locale manager still existing.
        if (SingletonLite<LocaleManager>.exists)
        {
            LocaleManager.eventLocaleChanged -= OnLocaleChanged;
        }

        if (Singleton<DistrictManager>.exists)
        {
            Singleton<DistrictManager>.instance.EventPoliciesChanged -= OnPoliciesChanged;
        }
    }

    /// <summary>
    /// Colours the zone chart's four slices, in the order residential, commercial, industrial,
    /// office, from entries of the ZoneManager's zone colour palette. This runs once a level has
    /// loaded; the slice order must match the value order UpdateBindings passes to the zone chart.
    /// </summary>
    void OnLevelLoaded(SimulationManager.UpdateMode mode)
    {
        UIRadialChart.SliceSettings residential = this.m_zoneChart.GetSlice(0);
        var col = (Color32) ZoneManager.instance.m_properties.m_zoneColors[2];
        m_zoneChart.GetSlice(0).outterColor = col;
        residential.innerColor = col;

        UIRadialChart.SliceSettings commercial = this.m_zoneChart.GetSlice(1);
        col = (Color32) ZoneManager.instance.m_properties.m_zoneColors[4];
        m_zoneChart.GetSlice(1).outterColor = col;
        commercial.innerColor = col;

        UIRadialChart.SliceSettings industrial = this.m_zoneChart.GetSlice(2);
        col = (Color32) ZoneManager.instance.m_properties.m_zoneColors[6];
        m_zoneChart.GetSlice(2).outterColor = col;
        industrial.innerColor = col;

        UIRadialChart.SliceSettings office = this.m_zoneChart.GetSlice(3);
        col = (Color32) ZoneManager.instance.m_properties.m_zoneColors[7];
        m_zoneChart.GetSlice(3).outterColor = col;
        office.innerColor = col;
    }

    /// <summary>
    /// Sets keepThisWorldInfoPanel whenever the district tool is not the current tool, then opens
    /// the policies panel for this panel's district.
    /// </summary>
    public void OnPoliciesClick()
    {
        if (ToolsModifierControl.GetTool<DistrictTool>() != ToolsModifierControl.GetCurrentTool<DistrictTool>())
        {
            ToolsModifierControl.keepThisWorldInfoPanel = true;
        }

        ToolsModifierControl.mainToolbar.ShowPoliciesPanel(this.m_InstanceID.District);
    }

    /// <summary>
    /// The changed policy itself is ignored; the whole list is rebuilt. UpdatePolicies is handed to
    /// ThreadHelper.dispatcher rather than run on whichever thread raised the event.
    /// </summary>
    void OnPoliciesChanged(DistrictPolicies.Policies policy)
    {
        ThreadHelper.dispatcher.Dispatch(UpdatePolicies);
    }

    /// <summary>
    /// Stores the dropdown index directly as the district's m_Style, so 0 selects the default style
    /// and k selects m_Styles[k-1], the same mapping OnSetTarget uses when it fills the list.
    /// </summary>
    void OnStyleChanged(UIComponent comp, int value)
    {
        var id = base.m_InstanceID.District;
        if (Singleton<DistrictManager>.exists)
        {
            Singleton<DistrictManager>.instance.m_districts.m_buffer[id].m_Style = (ushort) value;
        }
    }

    /// <summary>
    /// Runs as a coroutine so the panel can wait for the simulation to carry out the rename.
    /// </summary>
    void OnRename(UIComponent comp, string text)
    {
        StartCoroutine(SetName(text));
    }

    /// <summary>
    /// Queues the rename as a simulation action, waits for it, then refreshes the field from the
    /// district manager. Nothing happens if the simulation manager does not exist.
    /// </summary>
    IEnumerator SetName(string newName)
    {
        if (Singleton<SimulationManager>.exists)
        {
            ushort districtID = base.m_InstanceID.District;
            // Only a district target with a nonzero id is renamed; for any other target the field
            // is just reset to GetName's result.
            if (base.m_InstanceID.Type == InstanceType.District && districtID != 0)
            {
                var task = Singleton<SimulationManager>.instance.AddAction(Singleton<DistrictManager>.instance.SetDistrictName(districtID, newName));
                // Waits until the simulation has run the rename, so the name read back below is
                // the updated one.
                yield return task.WaitTaskCompleted(this);
                
            }
            // Reads the stored name back, so the field shows what the district manager holds
            // rather than the raw typed text.
            m_districtName.text = GetName();
        }
    }

    /// <summary>
    /// Returns the district's name, or an empty string when the target is not a district or its id
    /// is 0.
    /// </summary>
    private string GetName()
    {
        ushort districtID = base.m_InstanceID.District;
        if (base.m_InstanceID.Type == InstanceType.District && districtID != 0)
        {
            return Singleton<DistrictManager>.instance.GetDistrictName(districtID);
        }
        return string.Empty;
    }

    /// <summary>
    /// When the panel is hidden, the policies panel is pointed at district 0, the id GetName treats
    /// as no district.
    /// </summary>
    protected override void OnVisibilityChanged(UIComponent comp, bool isVisible)
    {
        base.OnVisibilityChanged(comp, isVisible);
        if (!isVisible)
        {
            if (ToolsModifierControl.policiesPanel != null)
            {
                ToolsModifierControl.policiesPanel.Set(0);
            }
        }
    }

    /// <summary>
    /// Prepares the panel for a new target district: points the policies panel at it, shows its
    /// name, rebuilds the style dropdown and refreshes the policy list. The per-frame figures are
    /// left to UpdateBindings.
    /// </summary>
    protected override void OnSetTarget()
    {
        ToolsModifierControl.policiesPanel.Set(base.m_InstanceID.District);
        this.m_districtName.text = GetName();

        // Only affects the label of the built-in European style below.
        bool isEurope = false;
        if (Singleton<SimulationManager>.exists && Singleton<SimulationManager>.instance.m_metaData != null)
        {
            isEurope = Singleton<SimulationManager>.instance.m_metaData.m_environment == "Europe";
        }

        if (Singleton<DistrictManager>.exists && Singleton<DistrictManager>.instance.m_Styles != null)
        {
            // With no styles at all, the dropdown shows a single disabled default entry with a
            // tooltip saying styles are missing.
            if (Singleton<DistrictManager>.instance.m_Styles.Length == 0)
            {
                m_style.items = new string[1];
                m_style.items[0] = Locale.Get("STYLES_DEFAULT");
                m_style.isEnabled = false;
                m_style.tooltip = Locale.Get("STYLES_MISSING_TOOLTIP");
            }
            else
            {
                // One extra slot for the default entry; for example, 3 styles give 4 items,
                // items[0] the default and items[1] to items[3] the styles in m_Styles order.
                string[] items = new string[1 + Singleton<DistrictManager>.instance.m_Styles.Length];
                items[0] = Locale.Get("STYLES_DEFAULT");
                for (ushort i = 0; i < Singleton<DistrictManager>.instance.m_Styles.Length; i++)
                {
                    var ds = Singleton<DistrictManager>.instance.m_Styles[i];
                    string name = ds.Name;
                    // Built-in styles with one of the known names get a localized label; every
                    // other style, built-in or not, keeps its own Name.
                    if (ds.BuiltIn)
                    {
                        if (ds.Name.Equals(DistrictStyle.kEuropeanStyleName))
                        {
                            // On maps whose environment is Europe the European built-in style is
                            // labelled as the normal style, elsewhere as the European one.
                            name = Locale.Get(isEurope ? "STYLES_NORMAL" : "STYLES_EUROPEAN");
                        }
                        else if (ds.Name.Equals(DistrictStyle.kEuropeanSuburbiaStyleName))
                        {
                            name = Locale.Get("STYLES_EUROPEANSUBURBIA");
                        }
                        else if (ds.Name.Equals(DistrictStyle.kModderPack5StyleName))
                        {
                            name = Locale.Get("STYLES_MODDERPACKFIVE");
                        }
                        else if (ds.Name.Equals(DistrictStyle.kModderPack11StyleName))
                        {
                            name = Locale.Get("STYLES_MODDERPACKELEVEN");
                        }
                        else if (ds.Name.Equals(DistrictStyle.kModderPack14StyleName))
                        {
                            name = Locale.Get("STYLES_MODDERPACKFOURTEEN");
                        }
                    }
                    items[1 + i] = name;
                }
                m_style.items = items;
                // The district's stored style value is used directly as the dropdown index,
                // matching the items built above.
                m_style.selectedIndex = Singleton<DistrictManager>.instance.m_districts.m_buffer[m_InstanceID.District].m_Style;
            }
        }

        // Brings the policy entries in line with the new district.
        UpdatePolicies();
    }

    /// <summary>
    /// Share of value in total as a whole percent, floored and clamped to 0..100; for example 1 of
    /// 3 gives 33.33, floored to 33. Flooring can leave a set of shares below 100, which
    /// UpdateBindings makes up.
    /// </summary>
    static int GetValue(int value, int total)
    {
        return Mathf.Clamp(Mathf.FloorToInt((float) value / (float) total * 100f), 0, 100);
    }

    /// <summary>
    /// Draws a zone's level as a row of bars. val is the district's level as a fraction, maxLevels
    /// the number of bars to show and exists whether the district has any buildings of that zone.
    /// </summary>
    void UpdateLevel(UIPanel panel, UIProgressBar[] bars, int maxLevels, float val, bool exists)
    {
        float width = panel.width;
        // Visible bars share the panel width; for example, width 200 and maxLevels 3 make bars 0
        // to 2 about 66.67 wide and hide bars 3 and 4.
        float cellInterval = width / maxLevels;
        for (int i = 0; i < 5; i++)
        {
            if (i < maxLevels)
            {
                bars[i].width = cellInterval;
                bars[i].Show();

                if (exists)
                {
                    // Trace for val 2.5: floor is 2, so bars 0 to 2 are full, bar 3 is the next
                    // one and shows 0.5, and bar 4 is empty. Bar 0 is full for any val from 0 up.
                    if (Mathf.FloorToInt(val) >= i)
                    {
                        bars[i].progressColor = m_LevelCompleteColor;
                        bars[i].value = 1f;
                    }
                    else if (Mathf.FloorToInt(val) + 1 == i)
                    {
                        bars[i].progressColor = m_LevelProgressColor;
                        // The bar just past the last full one shows the fractional part of val as
                        // progress.
                        bars[i].value = Mathf.Repeat(val, 1f);
                    }
                    else
                    {
                        bars[i].value = 0f;
                    }
                }
                else
                {
                    // When the zone has no buildings, every visible bar is shown empty.
                    bars[i].value = 0f;
                }
            }
            else
            {
                bars[i].Hide();
            }
        }
    }

    /// <summary>
    /// Creates one hidden list entry per policy that passes the filters, in kPolicies order.
    /// UpdatePolicies and OnLocaleChanged find each policy's entry by counting the same filtered
    /// policies, so all three filter sets must stay identical.
    /// </summary>
    private void CreatePoliciesTemplates()
    {
        // Drops any instances of the entry template made before, so the list starts without old
        // entries.
        UITemplateManager.ClearInstances(kPolicyEntryTemplate);

        for (int i = 0; i < kPolicies.Length; ++i)
        {
            // Policies that are not loaded get no entry.
            if (!Singleton<DistrictManager>.instance.IsPolicyLoaded(kPolicies[i].enumValue))
            {
                continue;
            }
            // Skips every policy whose numeric value is below 32, since shifting right by 5 leaves
            // zero only for those.
            if (((uint) kPolicies[i].enumValue >> 5) == 0)
            {
                continue;
            }
            // These advertising-type policies get no entry in the list.
            if (kPolicies[i].enumValue == DistrictPolicies.Policies.AmusementParkAd ||
                kPolicies[i].enumValue == DistrictPolicies.Policies.CityParkAd ||
                kPolicies[i].enumValue == DistrictPolicies.Policies.NatureReserveAd ||
                kPolicies[i].enumValue == DistrictPolicies.Policies.ZooAd ||
                kPolicies[i].enumValue == DistrictPolicies.Policies.Team01Ad ||
                kPolicies[i].enumValue == DistrictPolicies.Policies.Team02Ad ||
                kPolicies[i].enumValue == DistrictPolicies.Policies.Team03Ad ||
                kPolicies[i].enumValue == DistrictPolicies.Policies.Team04Ad ||
                kPolicies[i].enumValue == DistrictPolicies.Policies.Team05Ad ||
                kPolicies[i].enumValue == DistrictPolicies.Policies.Team06Ad ||
                kPolicies[i].enumValue == DistrictPolicies.Policies.Team07Ad ||
                kPolicies[i].enumValue == DistrictPolicies.Policies.SponsorAd)
            {
                continue;
            }
            // Entries are attached in the order the policies pass the filters, and that order is
            // the index UpdatePolicies and OnLocaleChanged use.
            var policyComponent =
                this.m_policiesList.AttachUIComponent(UITemplateManager.GetAsGameObject(kPolicyEntryTemplate)) as
                    UILabel;

            // The icon sprite name and the tooltip both come from the policy's enum name, and the
            // entry is named after it.
            policyComponent.Find<UISprite>("Sprite").spriteName = "IconPolicy" + kPolicies[i].enumName;
            policyComponent.name = kPolicies[i].enumName;
            policyComponent.tooltip = Locale.Get("POLICIES", kPolicies[i].enumName);
            // Entries start hidden; UpdatePolicies shows the ones set for the current district.
            policyComponent.Hide();
        }
    }

    /// <summary>
    /// Shows the entries whose policy is set for the target district, hides the list if none are
    /// set, and resizes the panel to its wrapper.
    /// </summary>
    private void UpdatePolicies()
    {
        // count is the index of the current policy's entry in the list; visibleCount counts the
        // policies that are set.
        int count = 0;
        int visibleCount = 0;
        for (int i = 0; i < kPolicies.Length; ++i)
        {
            if (!Singleton<DistrictManager>.instance.IsPolicyLoaded(kPolicies[i].enumValue)) continue;
            if (((uint) kPolicies[i].enumValue >> 5) == 0) continue;

            if (kPolicies[i].enumValue == DistrictPolicies.Policies.AmusementParkAd ||
                kPolicies[i].enumValue == DistrictPolicies.Policies.CityParkAd ||
                kPolicies[i].enumValue == DistrictPolicies.Policies.NatureReserveAd ||
                kPolicies[i].enumValue == DistrictPolicies.Policies.ZooAd ||
                kPolicies[i].enumValue == DistrictPolicies.Policies.Team01Ad ||
                kPolicies[i].enumValue == DistrictPolicies.Policies.Team02Ad ||
                kPolicies[i].enumValue == DistrictPolicies.Policies.Team03Ad ||
                kPolicies[i].enumValue == DistrictPolicies.Policies.Team04Ad ||
                kPolicies[i].enumValue == DistrictPolicies.Policies.Team05Ad ||
                kPolicies[i].enumValue == DistrictPolicies.Policies.Team06Ad ||
                kPolicies[i].enumValue == DistrictPolicies.Policies.Team07Ad ||
                kPolicies[i].enumValue == DistrictPolicies.Policies.SponsorAd)
            {
                continue;
            }
            bool set = Singleton<DistrictManager>.instance.IsDistrictPolicySet(kPolicies[i].enumValue, m_InstanceID.District);
            // Relies on components[count] being the entry CreatePoliciesTemplates made for this
            // policy; another child in the list or a change in the filters would show or hide the
            // wrong entries.
            this.m_policiesList.components[count].isVisible = set;
            if (set)
            {
                visibleCount++;
            }
            count++;
        }
        // autoLayout is switched off for the visibility change and back on afterwards, so the list
        // lays out its entries again once the change is made.
        this.m_policiesList.autoLayout = false;
        this.m_policiesList.isVisible = visibleCount > 0;
        this.m_policiesList.autoLayout = true;

        // Makes the outer panel follow the wrapper's size after the policy list has been shown or
        // hidden.
        this.component.size = m_wrapper.size;
    }

    /// <summary>
    /// Retitles every policy entry in the new language, walking the policies with the same filters
    /// and counter so each tooltip lands on its own entry.
    /// </summary>
    void OnLocaleChanged()
    {
        int count = 0;
        for (int i = 0; i < kPolicies.Length; ++i)
        {
            if (!Singleton<DistrictManager>.instance.IsPolicyLoaded(kPolicies[i].enumValue))
            {
                continue;
            }
            if (((uint) kPolicies[i].enumValue >> 5) == 0)
            {
                continue;
            }
            if (kPolicies[i].enumValue == DistrictPolicies.Policies.AmusementParkAd ||
                kPolicies[i].enumValue == DistrictPolicies.Policies.CityParkAd ||
                kPolicies[i].enumValue == DistrictPolicies.Policies.NatureReserveAd ||
                kPolicies[i].enumValue == DistrictPolicies.Policies.ZooAd ||
                kPolicies[i].enumValue == DistrictPolicies.Policies.Team01Ad ||
                kPolicies[i].enumValue == DistrictPolicies.Policies.Team02Ad ||
                kPolicies[i].enumValue == DistrictPolicies.Policies.Team03Ad ||
                kPolicies[i].enumValue == DistrictPolicies.Policies.Team04Ad ||
                kPolicies[i].enumValue == DistrictPolicies.Policies.Team05Ad ||
                kPolicies[i].enumValue == DistrictPolicies.Policies.Team06Ad ||
                kPolicies[i].enumValue == DistrictPolicies.Policies.Team07Ad ||
                kPolicies[i].enumValue == DistrictPolicies.Policies.SponsorAd)
            {
                continue;
            }
            this.m_policiesList.components[count].tooltip = Locale.Get("POLICIES", kPolicies[i].enumName);
            count++;
        }
    }

    /// <summary>
    /// Returns the localized name of the first loaded industry policy, in kIndustryPolicies order,
    /// that is set for the district, and puts "IconPolicy" plus its enum name in spriteName. With
    /// none set it returns the no-specialization text and leaves spriteName empty, which
    /// UpdateBindings uses to hide the icon.
    /// </summary>
    private string GetIndustrySpecialization(out string spriteName)
    {
        spriteName = string.Empty;
        for (int i = 0; i < kIndustryPolicies.Length; ++i)
        {
            if (!Singleton<DistrictManager>.instance.IsPolicyLoaded(kIndustryPolicies[i].enumValue))
            {
                continue;
            }
            if (Singleton<DistrictManager>.instance.IsDistrictPolicySet(kIndustryPolicies[i].enumValue, m_InstanceID.District))
            {
                spriteName = "IconPolicy" + kIndustryPolicies[i].enumName;
                return Locale.Get("POLICIES", kIndustryPolicies[i].enumName);
            }
        }
        return Locale.Get("NO_SPECIALIZATION");
    }

    /// <summary>
    /// True when any loaded industry policy is set for the district; UpdateBindings then limits the
    /// industrial level bars to one.
    /// </summary>
    private bool HasIndustrySpecialization()
    {
        for (int i = 0; i < kIndustryPolicies.Length; ++i)
        {
            if (!Singleton<DistrictManager>.instance.IsPolicyLoaded(kIndustryPolicies[i].enumValue))
            {
                continue;
            }
            if (Singleton<DistrictManager>.instance.IsDistrictPolicySet(kIndustryPolicies[i].enumValue, m_InstanceID.District))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Same lookup as GetIndustrySpecialization over kCommercialPolicies: first set policy wins,
    /// and an empty spriteName means no specialization.
    /// </summary>
    private string GetCommercialSpecialization(out string spriteName)
    {
        spriteName = string.Empty;
        for (int i = 0; i < kCommercialPolicies.Length; ++i)
        {
            if (!Singleton<DistrictManager>.instance.IsPolicyLoaded(kCommercialPolicies[i].enumValue))
            {
                continue;
            }
            if (Singleton<DistrictManager>.instance.IsDistrictPolicySet(kCommercialPolicies[i].enumValue, m_InstanceID.District))
            {
                spriteName = "IconPolicy" + kCommercialPolicies[i].enumName;
                return Locale.Get("POLICIES", kCommercialPolicies[i].enumName);
            }
        }
        return Locale.Get("NO_SPECIALIZATION");
    }

    /// <summary>
    /// True when any loaded commercial policy is set; used to limit the commercial bars to one
    /// unless the wall-to-wall policy takes precedence.
    /// </summary>
    private bool HasCommercialSpecialization()
    {
        for (int i = 0; i < kCommercialPolicies.Length; ++i)
        {
            if (!Singleton<DistrictManager>.instance.IsPolicyLoaded(kCommercialPolicies[i].enumValue))
            {
                continue;
            }
            if (Singleton<DistrictManager>.instance.IsDistrictPolicySet(kCommercialPolicies[i].enumValue, m_InstanceID.District))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Same lookup over kResidentialPolicies; it only feeds the residential specialization icon and
    /// tooltip.
    /// </summary>
    private string GetResidentialSpecialization(out string spriteName)
    {
        spriteName = string.Empty;
        for (int i = 0; i < kResidentialPolicies.Length; ++i)
        {
            if (!Singleton<DistrictManager>.instance.IsPolicyLoaded(kResidentialPolicies[i].enumValue))
            {
                continue;
            }
            if (Singleton<DistrictManager>.instance.IsDistrictPolicySet(kResidentialPolicies[i].enumValue, m_InstanceID.District))
            {
                spriteName = "IconPolicy" + kResidentialPolicies[i].enumName;
                return Locale.Get("POLICIES", kResidentialPolicies[i].enumName);
            }
        }
        return Locale.Get("NO_SPECIALIZATION");
    }

    /// <summary>
    /// True when any loaded residential policy is set for the district.
    /// </summary>
    private bool HasResidentialSpecialization()
    {
        for (int i = 0; i < kResidentialPolicies.Length; ++i)
        {
            if (!Singleton<DistrictManager>.instance.IsPolicyLoaded(kResidentialPolicies[i].enumValue))
            {
                continue;
            }
            if (Singleton<DistrictManager>.instance.IsDistrictPolicySet(kResidentialPolicies[i].enumValue, m_InstanceID.District))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Same lookup over kOfficePolicies: first set policy wins, and an empty spriteName means no
    /// specialization.
    /// </summary>
    private string GetOfficeSpecialization(out string spriteName)
    {
        spriteName = string.Empty;
        for (int i = 0; i < kOfficePolicies.Length; ++i)
        {
            if (!Singleton<DistrictManager>.instance.IsPolicyLoaded(kOfficePolicies[i].enumValue))
            {
                continue;
            }
            if (Singleton<DistrictManager>.instance.IsDistrictPolicySet(kOfficePolicies[i].enumValue, m_InstanceID.District))
            {
                spriteName = "IconPolicy" + kOfficePolicies[i].enumName;
                return Locale.Get("POLICIES", kOfficePolicies[i].enumName);
            }
        }
        return Locale.Get("NO_SPECIALIZATION");
    }

    /// <summary>
    /// True when any loaded office policy is set; used to limit the office bars to one unless
    /// wall-to-wall or financial is set.
    /// </summary>
    private bool HasOfficeSpecialization()
    {
        for (int i = 0; i < kOfficePolicies.Length; ++i)
        {
            if (!Singleton<DistrictManager>.instance.IsPolicyLoaded(kOfficePolicies[i].enumValue))
            {
                continue;
            }
            if (Singleton<DistrictManager>.instance.IsDistrictPolicySet(kOfficePolicies[i].enumValue, m_InstanceID.District))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Redraws all district figures from the district manager's buffer for the target district;
    /// nothing is updated unless the manager exists and the target is a district.
    /// </summary>
    protected override void UpdateBindings()
    {
        // The position is stored before anything else so the position-changed handler can compare
        // later moves against it.
        this.m_prevPos = this.component.position;
        base.UpdateBindings();

        if (Singleton<DistrictManager>.exists && m_InstanceID.Type == InstanceType.District)
        {
            var districtID = m_InstanceID.District;

            // Happiness
            string happinessSprite =
                ToolsModifierControl.GetHappinessString(
                    Citizen.GetHappinessLevel(Singleton<DistrictManager>.instance.m_districts.m_buffer[districtID]
                        .m_finalHappiness));
            this.m_happinessIcon.spriteName = happinessSprite;

            // Demographics
            int childPopulation = (int) Singleton<DistrictManager>.instance.m_districts.m_buffer[districtID].m_childData.m_finalCount;
            int teenPopulation = (int) Singleton<DistrictManager>.instance.m_districts.m_buffer[districtID].m_teenData.m_finalCount;
            int youngPopulation = (int) Singleton<DistrictManager>.instance.m_districts.m_buffer[districtID].m_youngData.m_finalCount;
            int adultPopulation = (int) Singleton<DistrictManager>.instance.m_districts.m_buffer[districtID].m_adultData.m_finalCount;
            int seniorPopulation = (int) Singleton<DistrictManager>.instance.m_districts.m_buffer[districtID].m_seniorData.m_finalCount;
            this.m_childLegend.text = childPopulation.ToString();
            this.m_teenLegend.text = teenPopulation.ToString();
            this.m_youngLegend.text = youngPopulation.ToString();
            this.m_adultLegend.text = adultPopulation.ToString();
            this.m_seniorLegend.text = seniorPopulation.ToString();

            // Population
            int curPopulation = (int) Singleton<DistrictManager>.instance.m_districts.m_buffer[districtID].m_populationData.m_finalCount;
            // Households show living residents against homes, and workers show living workers in
            // commercial, industrial, office and player buildings against their combined jobs;
            // tourists add up three average counts.
            int residents = (int) Singleton<DistrictManager>.instance.m_districts.m_buffer[districtID].m_residentialData.m_finalAliveCount;
            int homes = (int) Singleton<DistrictManager>.instance.m_districts.m_buffer[districtID].m_residentialData.m_finalHomeOrWorkCount;
            int currentWorkers = (int)
                                 (Singleton<DistrictManager>.instance.m_districts.m_buffer[districtID]
                                     .m_commercialData.m_finalAliveCount +
                                  Singleton<DistrictManager>.instance.m_districts.m_buffer[districtID]
                                      .m_industrialData.m_finalAliveCount +
                                  Singleton<DistrictManager>.instance.m_districts.m_buffer[districtID]
                                      .m_officeData.m_finalAliveCount +
                                  Singleton<DistrictManager>.instance.m_districts.m_buffer[districtID]
                                      .m_playerData.m_finalAliveCount);
            int jobs = (int)
                       (Singleton<DistrictManager>.instance.m_districts.m_buffer[districtID].m_commercialData
                           .m_finalHomeOrWorkCount +
                        Singleton<DistrictManager>.instance.m_districts.m_buffer[districtID].m_industrialData
                            .m_finalHomeOrWorkCount +
                        Singleton<DistrictManager>.instance.m_districts.m_buffer[districtID].m_officeData
                            .m_finalHomeOrWorkCount +
                        Singleton<DistrictManager>.instance.m_districts.m_buffer[districtID].m_playerData
                            .m_finalHomeOrWorkCount);
            int tourists = (int)
                           (Singleton<DistrictManager>.instance.m_districts.m_buffer[districtID].m_tourist1Data
                               .m_averageCount +
                            Singleton<DistrictManager>.instance.m_districts.m_buffer[districtID].m_tourist2Data
                                .m_averageCount +
                            Singleton<DistrictManager>.instance.m_districts.m_buffer[districtID].m_tourist3Data
                                .m_averageCount);
            this.m_populationAmount.text = curPopulation.ToString();
            this.m_householdsAmount.text = LocaleFormatter.FormatGeneric("DISTRICT_COUNTFORMAT", residents, homes);
            this.m_workersAmount.text = LocaleFormatter.FormatGeneric("DISTRICT_COUNTFORMAT", currentWorkers, jobs);
            this.m_touristsAmount.text = tourists.ToString();


            // Demographics bar chart
            int children = GetValue(childPopulation, curPopulation);
            int teens = GetValue(teenPopulation, curPopulation);
            int youngs = GetValue(youngPopulation, curPopulation);
            int adults = GetValue(adultPopulation, curPopulation);
            int seniors = GetValue(seniorPopulation, curPopulation);

            int total = children + teens + youngs + adults + seniors;
            // Flooring can leave the sum short of 100, and adults take up the difference; for
            // example, three groups with one person each out of 3 give 33 each, sum 99, so adults
            // become 1. A sum of 0 is left alone.
            if (total != 0 && total != 100)
            {
                adults = 100 - (children + teens + youngs + seniors);
            }

            m_ageChart.SetValues(new int[] {children, teens, youngs, adults, seniors});

            // Zone chart
            int residentialBuildings = (int) Singleton<DistrictManager>.instance.m_districts.m_buffer[districtID].m_residentialData.m_finalHomeOrWorkCount;
            int commercialBuildings = (int) Singleton<DistrictManager>.instance.m_districts.m_buffer[districtID].m_commercialData.m_finalHomeOrWorkCount;
            int industrialBuildings = (int) Singleton<DistrictManager>.instance.m_districts.m_buffer[districtID].m_industrialData.m_finalHomeOrWorkCount;
            int officeBuildings = (int) Singleton<DistrictManager>.instance.m_districts.m_buffer[districtID].m_officeData.m_finalHomeOrWorkCount;
            int zones = residentialBuildings + commercialBuildings + industrialBuildings + officeBuildings;

            int residential = GetValue(residentialBuildings, zones);
            int commercial = GetValue(commercialBuildings, zones);
            int industrial = GetValue(industrialBuildings, zones);
            int office = GetValue(officeBuildings, zones);

            total = residential + commercial + industrial + office;
            // The zone that is strictly the largest absorbs the rounding gap; for example, 2
            // residential and 1 commercial out of 3 give 66 and 33, so residential becomes 67. If
            // two zones tie for largest, no share is adjusted.
            if (total != 0 && total != 100)
            {
                if (residential > commercial && residential > industrial && residential > office)
                {
                    residential = 100 - (commercial + industrial + office);
                }
                else if (commercial > residential && commercial > industrial && commercial > office)
                {
                    commercial = 100 - (residential + industrial + office);
                }
                else if (industrial > commercial && industrial > residential && industrial > office)
                {
                    industrial = 100 - (commercial + residential + office);
                }
                else if (office > commercial && office > industrial && office > residential)
                {
                    office = 100 - (commercial + industrial + residential);
                }
            }

            m_zoneChart.SetValues(new int[] { residential , commercial, industrial, office});

            // Levels
            var noResidents = Singleton<DistrictManager>.instance.m_districts.m_buffer[districtID].m_residentialData
                                  .m_finalHomeOrWorkCount == 0;
            m_noResidents.isVisible = noResidents;
            m_ageChart.isVisible = !noResidents;
            m_residentialNo.isVisible = noResidents;

            var noCommercial = Singleton<DistrictManager>.instance.m_districts.m_buffer[districtID].m_commercialData
                                   .m_finalHomeOrWorkCount == 0;
            m_commercialNo.isVisible = noCommercial;

            var noIndustrial = Singleton<DistrictManager>.instance.m_districts.m_buffer[districtID].m_industrialData.m_finalHomeOrWorkCount == 0;
            m_industrialNo.isVisible = noIndustrial;

            var noOffice = Singleton<DistrictManager>.instance.m_districts.m_buffer[districtID].m_officeData.m_finalHomeOrWorkCount == 0;
            m_officeNo.isVisible = noOffice;

            // Stored level divided by 50 gives the fractional level UpdateLevel expects; for
            // example 125 becomes 2.5, three full bars and a half one.
            float val = (float) Singleton<DistrictManager>.instance.m_districts.m_buffer[districtID].m_residentialData.m_finalLevel / 50f;
            this.UpdateLevel(this.m_residentialLevelProgress, this.m_residentialLevels,
                ZonedBuildingWorldInfoPanel.GetMaxLevel(ItemClass.Zone.ResidentialLow), val, !noResidents);

            val = (float) Singleton<DistrictManager>.instance.m_districts.m_buffer[districtID].m_commercialData.m_finalLevel / 50f;
            // The wall-to-wall policy takes the maximum level of that sub-service; otherwise a
            // commercial specialization allows a single level, and the plain zone maximum applies
            // in the remaining case.
            if (Singleton<DistrictManager>.instance.m_districts.m_buffer[districtID].IsPolicySet(DistrictPolicies.Policies.CommercialWallToWall))
            {
                this.UpdateLevel(this.m_commercialLevelProgress, this.m_commercialLevels,
                    ZonedBuildingWorldInfoPanel.GetMaxLevel(ItemClass.Zone.CommercialLow, ItemClass.Service.Commercial,
                        ItemClass.SubService.CommercialWallToWall), val, !noCommercial);
            }
            else
            {
                this.UpdateLevel(this.m_commercialLevelProgress, this.m_commercialLevels,
                    this.HasCommercialSpecialization() ? 1 : ZonedBuildingWorldInfoPanel.GetMaxLevel(ItemClass.Zone.CommercialLow), val, !noCommercial);
            }


            // A set industry specialization limits the industrial bars to one level; otherwise the
            // industrial zone's maximum applies.
            val = (float) Singleton<DistrictManager>.instance.m_districts.m_buffer[districtID].m_industrialData.m_finalLevel / 50f;
            this.UpdateLevel(this.m_industrialLevelProgress, this.m_industrialLevels,
                this.HasIndustrySpecialization() ? 1 : ZonedBuildingWorldInfoPanel.GetMaxLevel(ItemClass.Zone.Industrial), val, !noIndustrial);

            val = (float) Singleton<DistrictManager>.instance.m_districts.m_buffer[districtID].m_officeData.m_finalLevel / 50f;
            // Office checks wall-to-wall first, then financial, each with its own sub-service
            // maximum; only then does a specialization limit the bars to one, else the zone
            // maximum applies.
            if (Singleton<DistrictManager>.instance.m_districts.m_buffer[districtID].IsPolicySet(DistrictPolicies.Policies.OfficeWallToWall))
            {
                this.UpdateLevel(this.m_officeLevelProgress, this.m_officeLevels,
                    ZonedBuildingWorldInfoPanel.GetMaxLevel(ItemClass.Zone.Office, ItemClass.Service.Office, ItemClass.SubService.OfficeWallToWall), val, !noOffice);
            }
            else if (Singleton<DistrictManager>.instance.m_districts.m_buffer[districtID].IsPolicySet(DistrictPolicies.Policies.Financial))
            {
                this.UpdateLevel(this.m_officeLevelProgress, this.m_officeLevels,
                    ZonedBuildingWorldInfoPanel.GetMaxLevel(ItemClass.Zone.Office, ItemClass.Service.Office, ItemClass.SubService.OfficeFinancial), val, !noOffice);
            }
            else
            {
                this.UpdateLevel(this.m_officeLevelProgress, this.m_officeLevels,
                    this.HasOfficeSpecialization() ? 1 : ZonedBuildingWorldInfoPanel.GetMaxLevel(ItemClass.Zone.Office), val, !noOffice);
            }
            // Formats the localized land value text with the district's land value and the
            // currency text.
            this.m_averageLandValue.text = StringUtils.SafeFormat(Locale.Get("DISTRICT_LANDVALUE_AVERAGE"),
                Singleton<DistrictManager>.instance.m_districts.m_buffer[districtID].GetLandValue(),
                Locale.Get("MONEY_CURRENCY"));

            // The policies button works only while the policies feature is unlocked.
            this.m_policiesButton.isEnabled =
                ToolsModifierControl.IsUnlocked(UnlockManager.Feature.Policies);
            // Reused for all four specialization lookups; an empty result hides that icon.
            string spriteName;
            this.m_specializationSprite.tooltip = this.GetIndustrySpecialization(out spriteName);
            this.m_specializationSprite.spriteName = spriteName;
            this.m_specializationSprite.isVisible = !string.IsNullOrEmpty(spriteName);

            this.m_commercialSpecializationSprite.tooltip = this.GetCommercialSpecialization(out spriteName);
            this.m_commercialSpecializationSprite.spriteName = spriteName;
            this.m_commercialSpecializationSprite.isVisible = !string.IsNullOrEmpty(spriteName);

            this.m_residentialSpecializationSprite.tooltip = this.GetResidentialSpecialization(out spriteName);
            this.m_residentialSpecializationSprite.spriteName = spriteName;
            this.m_residentialSpecializationSprite.isVisible = !string.IsNullOrEmpty(spriteName);

            this.m_officeSpecializationSprite.tooltip = this.GetOfficeSpecialization(out spriteName);
            this.m_officeSpecializationSprite.spriteName = spriteName;
            this.m_officeSpecializationSprite.isVisible = !string.IsNullOrEmpty(spriteName);
        }
    }
}
