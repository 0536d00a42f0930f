/*
 * Drives the info panel for a pedestrian-zone park. Awake builds one row per unlockable building
 * from the serialized categories. Start then looks up the child widgets by name, builds the policy
 * buttons and wires the rename field. Each UpdateBindings call reads the target park's entry in
 * the district manager's park buffer, selected by m_InstanceID.Park, and refreshes the stats,
 * charts and unlockable rows. Policy toggles and renames are queued onto the simulation manager,
 * and their results are read back into the UI afterwards.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ColossalFramework;
using ColossalFramework.DataBinding;
using ColossalFramework.Globalization;
using ColossalFramework.Threading;
using ColossalFramework.UI;
using UnityEngine;

public class PedestrianZoneWorldInfoPanel : WorldInfoPanel
{
	public Color32 m_progressColorNormal;

	public Color32 m_progressColorGood;

	/// <summary>
	/// Applied by RefreshPolicies to both buttons of a policy row when the park has that policy
	/// set; m_policyInactiveColor is used otherwise.
	/// </summary>
	public Color m_policyActiveColor;

	public Color m_policyInactiveColor;

	public Color m_positiveNumberColor;

	public Color m_negativeNumberColor;

	/// <summary>
	/// Used as the far end of the happiness gradient material in Initialize, with InfoManager's
	/// neutral color at the other end.
	/// </summary>
	public Color m_happinessColor;

	public Color m_entertainmentColor;

	/// <summary>
	/// Holds one template panel per policy returned by GetOrderedEnumData for
	/// kPedestrianZonePolicyID. Row i pairs with entry i of that array, because RefreshPolicies and
	/// RefreshPolicyTooltips index the enum data by row position.
	/// </summary>
	private UITemplateList<UIPanel> m_PoliciesList;

	/// <summary>
	/// Cached by the policiesTooltip property on first lookup.
	/// </summary>
	private UIComponent m_policiesTooltip;

	/// <summary>
	/// Makes Initialize run only once, on the first UpdateBindings call rather than in Start.
	/// </summary>
	private bool m_initialized;

	private UITextureSprite m_happinessGradient;

	private UITextureSprite m_entertainmentGradient;

	private UITabstrip m_tabstrip;

	private UIButton m_tabPolicies;

	private UIButton m_tabProgression;

	private UIPanel m_panelNotFunctional;

	private UIPanel m_panelFunctional;

	private UILabel m_labelTourists;

	private UIPanel m_panelLandValueBonus;

	private UILabel m_labelZoneFocusGoal;

	private UILabel m_squaresCommercialPercent;

	private UILabel m_squaresResidentialPercent;

	private UILabel m_squaresOfficePercent;

	private UILabel m_squaresNeededProgressText;

	private UIProgressBar m_squaresNeededProgress;

	private UIPanel m_panelFocusContent;

	private UIPanel m_panelNotEnoughSquares;

	private UIRadialChart m_focusPieChart;

	private UIPanel m_landValueBonusContainer;

	private UIRadialChart m_garbageChart;

	private UIRadialChart m_cargoChart;

	private UILabel m_garbageNumber;

	private UILabel m_garbagePercentage;

	private UILabel m_cargoNumber;

	private UILabel m_cargoPercentage;

	private UISprite m_landValueBonusFG;

	private UISprite m_iconEntertainment;

	private UISprite m_iconHappiness;

	private UISlider m_happinessBar;

	private UISlider m_entertainmentBar;

	private UILabel m_labelFocus;

	private UILabel m_labelSquaresWorkplaces;

	private UILabel m_labelSquaresCommercial;

	private UILabel m_labelSquaresResidential;

	private UILabel m_labelEntertainment;

	private UILabel m_labelSize;

	private UILabel m_labelMaintenance;

	private UILabel m_labelLandValueBonus;

	private UILabel m_labelHappiness;

	private UITextField m_areaName;

	/// <summary>
	/// Read in Awake by CreateUnlockableList and flattened, in category order, into
	/// m_buildingPanels and m_buildingInfos.
	/// </summary>
	public PedZoneUnlockableCategory[] m_unlockableCategories;

	/// <summary>
	/// Parallel to m_buildingInfos: slot i of each array describes the same building row. Both
	/// arrays are sized by CountUnlockables before any row is spawned.
	/// </summary>
	private UIPanel[] m_buildingPanels;

	private BuildingInfo[] m_buildingInfos;

	/// <summary>
	/// Next free slot in the two unlockable arrays while rows are being spawned. It is reset to 0
	/// at the start of CreateUnlockableList.
	/// </summary>
	private int m_index;

	private static readonly string kPedestrianZonePolicyID = "PedestrianZone";

	/// <summary>
	/// Indexed by the integer value of a Citizen.Happiness level, so the entry order must follow
	/// that enum's order starting at 0.
	/// </summary>
	private static readonly string[] sEntertainmentLevels = new string[5] { "VeryBoring", "Boring", "Fun", "VeryFun", "ExtremelyFun" };

	/// <summary>
	/// Looks the tooltip component up by name on first access and keeps it. If the lookup returns
	/// null, it is repeated on the next access.
	/// </summary>
	private UIComponent policiesTooltip
	{
		get
		{
			if (m_policiesTooltip == null)
			{
				m_policiesTooltip = UIView.Find("FootballPoliciesTooltip");
			}
			return m_policiesTooltip;
		}
	}

	/// <summary>
	/// Awake runs before Start, so the unlockable arrays already exist when the first
	/// UpdateBindings calls UpdateUnlockables.
	/// </summary>
	private void Awake()
	{
		CreateUnlockableList();
	}

	protected override void Start()
	{
		base.Start();
		m_happinessGradient = Find<UITextureSprite>("HappinessGradient");
		m_entertainmentGradient = Find<UITextureSprite>("EntertainmentGradient");
		m_tabstrip = Find<UITabstrip>("Tabstrip");
		m_tabPolicies = Find<UIButton>("TabPolicies");
		m_tabProgression = Find<UIButton>("TabProgression");
		m_panelNotFunctional = Find<UIPanel>("PanelNotFunctional");
		m_panelFunctional = Find<UIPanel>("PanelFunctional");
		m_labelTourists = Find<UILabel>("LabelTourists");
		m_panelLandValueBonus = Find<UIPanel>("PanelLandValueBonus");
		m_labelZoneFocusGoal = Find<UILabel>("LabelZoneFocusGoal");
		m_squaresCommercialPercent = Find<UILabel>("SquaresCommercialPercent");
		m_squaresResidentialPercent = Find<UILabel>("SquaresResidentialPercent");
		m_squaresOfficePercent = Find<UILabel>("SquaresOfficePercent");
		m_squaresNeededProgressText = Find<UILabel>("SquaresNeededProgressText");
		m_squaresNeededProgress = Find<UIProgressBar>("SquaresNeededProgress");
		m_panelFocusContent = Find<UIPanel>("PanelFocusContent");
		m_panelNotEnoughSquares = Find<UIPanel>("PanelNotEnoughSquares");
		m_focusPieChart = Find<UIRadialChart>("FocusPieChart");
		m_landValueBonusContainer = Find<UIPanel>("LandValueBonusContainer");
		m_garbageChart = Find<UIRadialChart>("GarbageChart");
		m_cargoChart = Find<UIRadialChart>("CargoChart");
		m_garbageNumber = Find<UILabel>("GarbageNumber");
		m_garbagePercentage = Find<UILabel>("GarbagePercentage");
		m_cargoNumber = Find<UILabel>("CargoNumber");
		m_cargoPercentage = Find<UILabel>("CargoPercentage");
		m_landValueBonusFG = Find<UISprite>("LandValueBonusFG");
		m_iconEntertainment = Find<UISprite>("IconEntertainment");
		m_iconHappiness = Find<UISprite>("IconHappiness");
		m_happinessBar = Find<UISlider>("HappinessBar");
		m_entertainmentBar = Find<UISlider>("EntertainmentBar");
		m_labelFocus = Find<UILabel>("LabelFocus");
		m_labelSquaresWorkplaces = Find<UILabel>("LabelSquaresWorkplaces");
		m_labelSquaresCommercial = Find<UILabel>("LabelSquaresCommercial");
		m_labelSquaresResidential = Find<UILabel>("LabelSquaresResidential");
		m_labelEntertainment = Find<UILabel>("LabelEntertainment");
		m_labelSize = Find<UILabel>("LabelSize");
		m_labelMaintenance = Find<UILabel>("LabelMaintenance");
		m_labelLandValueBonus = Find<UILabel>("LabelLandValueBonus");
		m_labelHappiness = Find<UILabel>("LabelHappiness");
		m_areaName = Find<UITextField>("AreaName");
		// The bar fills as the park's total zoned squares approach the minimum needed before a
		// zone focus is assigned.
		m_squaresNeededProgress.minValue = 0f;
		m_squaresNeededProgress.maxValue = DistrictPark.BALANCING_MINIMUMZONESQUARESFORFOCUS;
		m_areaName.eventTextSubmitted += OnRename;
		// Each policy row is instantiated from the named template inside PoliciesPanel.
		m_PoliciesList = new UITemplateList<UIPanel>(Find<UIPanel>("PoliciesPanel"), "AirportPolicyTemplate");
		// The rows must exist before RefreshPolicyList colors them, because the refresh walks only
		// the existing items.
		InitPolicies();
		RefreshPolicyList();
		RefreshPolicyTooltips(kPedestrianZonePolicyID, m_PoliciesList);
	}

	/// <summary>
	/// Locale changes relabel the policy rows only while the panel is enabled; OnDisable removes
	/// the same handler.
	/// </summary>
	private void OnEnable()
	{
		if (SingletonLite<LocaleManager>.exists)
		{
			LocaleManager.eventLocaleChanged += OnLocaleChanged;
		}
	}

	private void OnDisable()
	{
		if (SingletonLite<LocaleManager>.exists)
		{
			LocaleManager.eventLocaleChanged -= OnLocaleChanged;
		}
	}

	/// <summary>
	/// Runs when the panel is pointed at a different instance. It reloads the name field and
	/// recolors the policy buttons for the new park.
	/// </summary>
	protected override void OnSetTarget()
	{
		DistrictManager instance = Singleton<DistrictManager>.instance;
		m_areaName.text = GetName();
		RefreshPolicyList();
	}

	/// <summary>
	/// For example, a level whose integer value is 2 yields "EntertainmentIconFun".
	/// </summary>
	internal static string GetEntertainmentString(Citizen.Happiness entertainmentLevel)
	{
		return "EntertainmentIcon" + sEntertainmentLevels[(int)entertainmentLevel];
	}

	protected override void UpdateBindings()
	{
		base.UpdateBindings();
		DistrictManager instance = Singleton<DistrictManager>.instance;
		bool isFunctioning = instance.m_parks.m_buffer[m_InstanceID.Park].isFunctioning;
		m_panelFunctional.isVisible = isFunctioning;
		m_panelNotFunctional.isVisible = !isFunctioning;
		// The tooltip stays empty while the park functions. Otherwise it carries the explanation
		// shown on both disabled tabs.
		string tooltip = (isFunctioning ? string.Empty : Locale.Get("PEDINFOPANEL_NOTFUNCTIONAL_TEXT"));
		m_tabPolicies.isEnabled = isFunctioning;
		m_tabProgression.isEnabled = isFunctioning;
		m_tabPolicies.tooltip = tooltip;
		m_tabProgression.tooltip = tooltip;
		// Resets the tabstrip to its first tab whenever the park isn't functioning.
		if (!isFunctioning)
		{
			m_tabstrip.selectedIndex = 0;
		}
		if (isFunctioning)
		{
			float normalizedAverageHappiness = instance.m_parks.m_buffer[m_InstanceID.Park].normalizedAverageHappiness;
			// Scales the 0..1 value to an integer percent, for example 0.734 becomes 73. That same
			// integer drives the bar and picks the icon through Citizen.GetHappinessLevel.
			int num = Mathf.RoundToInt(normalizedAverageHappiness * 100f);
			m_labelHappiness.text = LocaleFormatter.FormatGeneric("PEDINFOPANEL_HAPPINESS", LocaleFormatter.FormatNormalizedValueToPercentage(normalizedAverageHappiness));
			m_happinessBar.value = num;
			m_iconHappiness.spriteName = ToolsModifierControl.GetHappinessString(Citizen.GetHappinessLevel(num));
			// The bar and icon use the normalized entertainment value scaled to 0..100, while the
			// label shows the raw entertainmentPerCell figure.
			int num2 = Mathf.RoundToInt(instance.m_parks.m_buffer[m_InstanceID.Park].normalizedEntertainmentPerCell * 100f);
			m_labelEntertainment.text = LocaleFormatter.FormatGeneric("PEDINFOPANEL_AVGENTERTAINMENT", instance.m_parks.m_buffer[m_InstanceID.Park].entertainmentPerCell.ToString());
			m_entertainmentBar.value = num2;
			m_iconEntertainment.spriteName = GetEntertainmentString(Citizen.GetHappinessLevel(num2));
			string text = LocaleFormatter.FormatGeneric("PEDINFOPANEL_LANDVALUEBONUS", FormatMoney(instance.m_parks.m_buffer[m_InstanceID.Park].landValueBonus));
			m_labelLandValueBonus.tooltip = text;
			m_landValueBonusContainer.tooltip = text;
			m_panelLandValueBonus.tooltip = text;
			m_landValueBonusFG.fillAmount = instance.m_parks.m_buffer[m_InstanceID.Park].normalizedLandValueBonus;
			DistrictPark.ZoneFocus zoneFocus = instance.m_parks.m_buffer[m_InstanceID.Park].m_zoneFocus;
			// Industrial and office squares are summed into a single workplaces count, and num3 is
			// the total of all three categories.
			uint zonedSquares = instance.m_parks.m_buffer[m_InstanceID.Park].m_residentialData.m_zonedSquares;
			uint zonedSquares2 = instance.m_parks.m_buffer[m_InstanceID.Park].m_commercialData.m_zonedSquares;
			uint zonedSquares3 = instance.m_parks.m_buffer[m_InstanceID.Park].m_industrialData.m_zonedSquares + instance.m_parks.m_buffer[m_InstanceID.Park].m_officeData.m_zonedSquares;
			uint num3 = zonedSquares + zonedSquares2 + zonedSquares3;
			// Below the limit, the panel shows progress instead of a focus. For example, 120 zoned
			// squares read "120 / " followed by the minimum constant.
			if (zoneFocus == DistrictPark.ZoneFocus.LessThanLimit)
			{
				m_labelFocus.text = Locale.Get("PEDINFOPANEL_ZONEFOCUSNONE");
				m_panelNotEnoughSquares.isVisible = true;
				m_panelFocusContent.isVisible = false;
				m_squaresNeededProgress.value = num3;
				m_squaresNeededProgressText.text = num3.ToString() + " / " + DistrictPark.BALANCING_MINIMUMZONESQUARESFORFOCUS.ToString();
			}
			else
			{
				m_labelFocus.text = StringUtils.SafeFormat(Locale.Get("PEDINFOPANEL_ZONEFOCUS"), Locale.Get("ZONEFOCUS", zoneFocus.ToString()));
				m_panelNotEnoughSquares.isVisible = false;
				m_panelFocusContent.isVisible = true;
				// Each share is rounded on its own, so the three numbers need not add up to
				// exactly 100. For example, 1, 1 and 1 squares give 33, 33 and 33.
				uint num4 = (uint)Mathf.RoundToInt((float)zonedSquares * 100f / (float)num3);
				uint num5 = (uint)Mathf.RoundToInt((float)zonedSquares2 * 100f / (float)num3);
				uint num6 = (uint)Mathf.RoundToInt((float)zonedSquares3 * 100f / (float)num3);
				m_squaresResidentialPercent.text = num4.ToString();
				m_squaresCommercialPercent.text = num5.ToString();
				m_squaresOfficePercent.text = num6.ToString();
				// num7 is where the residential slice ends, and num8 is where the commercial slice
				// ends, as cumulative fractions. For example, shares of 50, 30 and 20 give 0.5 and
				// 0.8.
				float num7 = (float)num4 / 100f;
				float num8 = num7 + (float)num5 / 100f;
				// These checks pin the boundaries when a category is empty. With no workplaces,
				// the commercial slice always reaches 1 whatever the rounding gave.
				if (zonedSquares == 0)
				{
					num7 = 0f;
				}
				if (zonedSquares2 == 0)
				{
					num7 = num8;
				}
				if (zonedSquares3 == 0)
				{
					num8 = 1f;
				}
				m_focusPieChart.GetSlice(0).endValue = num7;
				m_focusPieChart.GetSlice(1).startValue = num7;
				m_focusPieChart.GetSlice(1).endValue = num8;
				m_focusPieChart.GetSlice(2).startValue = num8;
				// Only reached when a focus exists, so GetZoneFocusGoalString sees a real focus
				// value.
				m_labelZoneFocusGoal.text = GetZoneFocusGoalString();
			}
			m_labelSquaresResidential.text = LocaleFormatter.FormatGeneric("PEDINFOPANEL_SQUARES_RES", zonedSquares.ToString());
			m_labelSquaresCommercial.text = LocaleFormatter.FormatGeneric("PEDINFOPANEL_SQUARES_COM", zonedSquares2.ToString());
			m_labelSquaresWorkplaces.text = LocaleFormatter.FormatGeneric("PEDINFOPANEL_SQUARES_WORK", zonedSquares3.ToString());
			// Each chart gets the trucks in use, the total capacity and the normalized share; see
			// RefreshPieChart.
			uint cargoTruckTrafficRate = instance.m_parks.m_buffer[m_InstanceID.Park].cargoTruckTrafficRate;
			uint totalCargoTruckCapacity = instance.m_parks.m_buffer[m_InstanceID.Park].totalCargoTruckCapacity;
			float normalizedCargoTruckCapacity = instance.m_parks.m_buffer[m_InstanceID.Park].normalizedCargoTruckCapacity;
			RefreshPieChart(m_cargoChart, m_cargoNumber, m_cargoPercentage, "PEDINFOPANEL_CARGO", cargoTruckTrafficRate, totalCargoTruckCapacity, normalizedCargoTruckCapacity);
			uint garbageTruckTrafficRate = instance.m_parks.m_buffer[m_InstanceID.Park].garbageTruckTrafficRate;
			uint totalGarbageTruckCapacity = instance.m_parks.m_buffer[m_InstanceID.Park].totalGarbageTruckCapacity;
			float normalizedGarbageTruckCapacity = instance.m_parks.m_buffer[m_InstanceID.Park].normalizedGarbageTruckCapacity;
			RefreshPieChart(m_garbageChart, m_garbageNumber, m_garbagePercentage, "PEDINFOPANEL_GARBAGE", garbageTruckTrafficRate, totalGarbageTruckCapacity, normalizedGarbageTruckCapacity);
		}
		// Tourists, size and maintenance are refreshed even while the park isn't functioning.
		m_labelTourists.text = StringUtils.SafeFormat(Locale.Get("PEDINFOPANEL_WEEKLYTOURISTS"), instance.m_parks.m_buffer[m_InstanceID.Park].weeklyTouristCount.ToString());
		m_labelSize.text = StringUtils.SafeFormat(Locale.Get("PARKINFOPANEL_SIZE"), Mathf.RoundToInt(instance.m_parks.m_buffer[m_InstanceID.Park].sizeInCells).ToString("N0", LocaleManager.cultureInfo));
		// Uses integer arithmetic that truncates, for example a cost of 250 gives 250*16/100 = 40.
		m_labelMaintenance.text = LocaleFormatter.FormatGeneric("PEDINFOPANEL_MAINTENANCE", FormatMoney(instance.m_parks.m_buffer[m_InstanceID.Park].pedestrianZoneMaintenanceCost * 16 / 100));
		// Milestone progress is refreshed on every binding update, not just once when the rows are
		// created.
		UpdateUnlockables();
		// Deferred to here, so the gradient materials are colored only after Start has found the
		// gradient sprites.
		if (!m_initialized)
		{
			Initialize();
		}
	}

	private void Initialize()
	{
		m_happinessGradient.renderMaterial.SetColor("_ColorA", Singleton<InfoManager>.instance.m_properties.m_neutralColor);
		m_happinessGradient.renderMaterial.SetColor("_ColorB", m_happinessColor);
		m_entertainmentGradient.renderMaterial.SetColor("_ColorA", Singleton<InfoManager>.instance.m_properties.m_neutralColor);
		m_entertainmentGradient.renderMaterial.SetColor("_ColorB", m_entertainmentColor);
		m_initialized = true;
	}

	/// <summary>
	/// Office and Industrial focus both report the worker count. Any other focus value returns an
	/// empty string.
	/// </summary>
	private string GetZoneFocusGoalString()
	{
		DistrictManager instance = Singleton<DistrictManager>.instance;
		switch (instance.m_parks.m_buffer[m_InstanceID.Park].m_zoneFocus)
		{
		case DistrictPark.ZoneFocus.Residential:
			return LocaleFormatter.FormatGeneric("PEDINFOPANEL_TOTALRESIDENTS", instance.m_parks.m_buffer[m_InstanceID.Park].totalResidentCount.ToString());
		case DistrictPark.ZoneFocus.Commercial:
			return LocaleFormatter.FormatGeneric("PEDINFOPANEL_WEEKLYGOODS", instance.m_parks.m_buffer[m_InstanceID.Park].weeklyGoodsSold.ToString());
		case DistrictPark.ZoneFocus.Office:
		case DistrictPark.ZoneFocus.Industrial:
			return LocaleFormatter.FormatGeneric("PEDINFOPANEL_TOTALWORKERS", instance.m_parks.m_buffer[m_InstanceID.Park].totalWorkerCount.ToString());
		default:
			return string.Empty;
		}
	}

	/// <summary>
	/// Slice 0 covers the unused part and slice 1 the used part, for example 0.25 in use puts the
	/// boundary at 0.75. With zero capacity the chart is hidden, but both labels are still written.
	/// </summary>
	private static void RefreshPieChart(UIRadialChart chart, UILabel label, UILabel percentLabel, string labelLocaleID, uint labelNumberInUse, uint labelNumberMax, float normalizedPercent)
	{
		chart.GetSlice(0).endValue = 1f - normalizedPercent;
		chart.GetSlice(1).startValue = 1f - normalizedPercent;
		label.text = LocaleFormatter.FormatGeneric(labelLocaleID, labelNumberInUse, labelNumberMax);
		percentLabel.text = LocaleFormatter.FormatNormalizedValueToPercentage(normalizedPercent);
		chart.isVisible = labelNumberMax != 0;
	}

	/// <summary>
	/// Formats with the game's no-cents money pattern and the current locale's culture.
	/// </summary>
	private string FormatMoney(int money)
	{
		return money.ToString(Settings.moneyFormatNoCents, LocaleManager.cultureInfo);
	}

	/// <summary>
	/// Returns an empty string when the target isn't a park or is park 0.
	/// </summary>
	private string GetName()
	{
		if (m_InstanceID.Type == InstanceType.Park && m_InstanceID.Park != 0)
		{
			return Singleton<DistrictManager>.instance.GetParkName(m_InstanceID.Park);
		}
		return string.Empty;
	}

	/// <summary>
	/// Runs as a coroutine so the rename can wait on the simulation task before reading the name
	/// back.
	/// </summary>
	private void OnRename(UIComponent comp, string text)
	{
		StartCoroutine(SetName(text));
	}

	/// <summary>
	/// Queues the rename on the simulation manager and waits for it to complete. It then reloads
	/// the field, so it shows the name the district manager holds. Without a simulation manager,
	/// the field keeps the typed text.
	/// </summary>
	private IEnumerator SetName(string newName)
	{
		if (Singleton<SimulationManager>.exists)
		{
			if (m_InstanceID.Type == InstanceType.Park && m_InstanceID.Park != 0)
			{
				AsyncTask<bool> task = Singleton<SimulationManager>.instance.AddAction(Singleton<DistrictManager>.instance.SetParkName(m_InstanceID.Park, newName));
				yield return task.WaitTaskCompleted(this);
			}
			m_areaName.text = GetName();
		}
		yield break;
	}

	private void OnLocaleChanged()
	{
		InitPolicies();
	}

	/// <summary>
	/// Calls SetTemplateListValues, which resizes the list to the policy count and rewrites every
	/// label and sprite; it runs from Start and on each locale change.
	/// </summary>
	private void InitPolicies()
	{
		SetTemplateListValues(kPedestrianZonePolicyID, m_PoliciesList);
	}

	private void RefreshPolicyList()
	{
		RefreshPolicies(kPedestrianZonePolicyID, m_PoliciesList);
	}

	/// <summary>
	/// Recolors both buttons of each row from the park's current policy flags. It then reapplies
	/// the tooltips.
	/// </summary>
	private void RefreshPolicies(string policyIdentifier, UITemplateList<UIPanel> templateList)
	{
		PositionData<DistrictPolicies.Policies>[] orderedEnumData = Utils.GetOrderedEnumData<DistrictPolicies.Policies>(policyIdentifier);
		for (int i = 0; i < templateList.items.Count; i++)
		{
			UIPanel uIPanel = templateList.items[i];
			UIButton uIButton = uIPanel.Find<UIButton>("PolicyButton");
			UIButton uIButton2 = uIPanel.Find<UIButton>("PolicySpriteButton");
			DistrictPolicies.Policies enumValue = orderedEnumData[i].enumValue;
			ColorPolicyButton(uIButton, (Singleton<DistrictManager>.instance.IsParkPolicySet(enumValue, m_InstanceID.Park) ? m_policyActiveColor : m_policyInactiveColor));
			ColorPolicyButton(uIButton2, (Singleton<DistrictManager>.instance.IsParkPolicySet(enumValue, m_InstanceID.Park) ? m_policyActiveColor : m_policyInactiveColor));
		}
		RefreshPolicyTooltips(policyIdentifier, templateList);
	}

	/// <summary>
	/// Tooltips are assigned only when an UnlockManager exists. Both buttons of a row share the
	/// cached tooltip box and the same title and detail text.
	/// </summary>
	private void RefreshPolicyTooltips(string policyIdentifier, UITemplateList<UIPanel> templateList)
	{
		PositionData<DistrictPolicies.Policies>[] orderedEnumData = Utils.GetOrderedEnumData<DistrictPolicies.Policies>(policyIdentifier);
		for (int i = 0; i < templateList.items.Count; i++)
		{
			UIButton uIButton = templateList.items[i].Find<UIButton>("PolicyButton");
			UIButton uIButton2 = templateList.items[i].Find<UIButton>("PolicySpriteButtonForeground");
			DistrictPolicies.Policies enumValue = orderedEnumData[i].enumValue;
			if (Singleton<UnlockManager>.exists)
			{
				UIComponent value = (uIButton2.tooltipBox = (uIButton.tooltipBox = policiesTooltip));
				UIButton obj = uIButton;
				string tooltip = (uIButton2.tooltip = TooltipHelper.Format("title", Locale.Get("POLICIES", orderedEnumData[i].enumName), "text", Locale.Get("POLICIES_DETAIL", orderedEnumData[i].enumName)));
				obj.tooltip = tooltip;
			}
		}
	}

	/// <summary>
	/// Sprite names are built from the enum name: name X gives "IconPolicyX" and its "Disabled",
	/// "Hovered" and "Pressed" variants.
	/// </summary>
	private void SetTemplateListValues(string policyIdentifier, UITemplateList<UIPanel> templateList)
	{
		PositionData<DistrictPolicies.Policies>[] orderedEnumData = Utils.GetOrderedEnumData<DistrictPolicies.Policies>(policyIdentifier);
		templateList.SetItemCount(orderedEnumData.Length);
		for (int i = 0; i < templateList.items.Count; i++)
		{
			string enumName = orderedEnumData[i].enumName;
			UILabel uILabel = templateList.items[i].Find<UILabel>("PolicyName");
			UIButton uIButton = templateList.items[i].Find<UIButton>("PolicySpriteButtonForeground");
			UIButton button = templateList.items[i].Find<UIButton>("PolicyButton");
			uILabel.text = Locale.Get("POLICIES", enumName);
			uIButton.normalFgSprite = "IconPolicy" + enumName;
			uIButton.disabledFgSprite = "IconPolicy" + enumName + "Disabled";
			uIButton.hoveredFgSprite = "IconPolicy" + enumName + "Hovered";
			uIButton.pressedFgSprite = "IconPolicy" + enumName + "Pressed";
			// The stored enum value is how OnPolicyClicked knows which policy a clicked button
			// stands for.
			uIButton.objectUserData = orderedEnumData[i].enumValue;
			button.objectUserData = orderedEnumData[i].enumValue;
			// Removing the handler before adding it keeps one subscription per button, even though
			// this method runs again on every locale change.
			uIButton.eventClick -= OnPolicyButtonClick;
			uIButton.eventClick += OnPolicyButtonClick;
			button.eventClick -= OnPolicyButtonClick;
			button.eventClick += OnPolicyButtonClick;
		}
	}

	private void OnPolicyButtonClick(UIComponent c, UIMouseEventParameter e)
	{
		OnPolicyClicked(c, kPedestrianZonePolicyID);
	}

	/// <summary>
	/// Gives every state the same color, so hovering, pressing or focusing a button doesn't hide
	/// whether its policy is active.
	/// </summary>
	private void ColorPolicyButton(UIButton b, Color c)
	{
		b.color = c;
		b.focusedColor = c;
		b.hoveredColor = c;
		b.pressedColor = c;
	}

	/// <summary>
	/// Unboxes the policy value stored in objectUserData by SetTemplateListValues.
	/// </summary>
	private void OnPolicyClicked(UIComponent comp, string policyIdentifier)
	{
		DistrictPolicies.Policies policy = (DistrictPolicies.Policies)(object)comp.objectUserData;
		TogglePolicy(policy);
	}

	/// <summary>
	/// The check and the set or unset both run inside one simulation action. The recolor is then
	/// sent back through ThreadHelper's dispatcher, because it touches UI components.
	/// </summary>
	protected void TogglePolicy(DistrictPolicies.Policies policy)
	{
		Singleton<SimulationManager>.instance.AddAction(delegate
		{
			if (Singleton<DistrictManager>.instance.IsParkPolicySet(policy, m_InstanceID.Park))
			{
				Singleton<DistrictManager>.instance.UnsetParkPolicy(policy, m_InstanceID.Park);
			}
			else
			{
				Singleton<DistrictManager>.instance.SetParkPolicy(policy, m_InstanceID.Park);
			}
			ThreadHelper.dispatcher.Dispatch(delegate
			{
				RefreshPolicyList();
			});
		});
	}

	/// <summary>
	/// Sizes both arrays first, then spawns rows in category order. Title rows are attached to the
	/// layout but not stored in the arrays.
	/// </summary>
	private void CreateUnlockableList()
	{
		UIScrollablePanel layoutPanel = Find<UIScrollablePanel>("UnlockablesLayoutPanel");
		int num = CountUnlockables();
		m_buildingPanels = new UIPanel[num];
		m_buildingInfos = new BuildingInfo[num];
		m_index = 0;
		for (int i = 0; i < m_unlockableCategories.Length; i++)
		{
			SpawnCategory(layoutPanel, m_unlockableCategories[i]);
		}
	}

	/// <summary>
	/// Sums the building counts of all categories, for example categories of 3 and 2 give 5.
	/// </summary>
	private int CountUnlockables()
	{
		int num = 0;
		for (int i = 0; i < m_unlockableCategories.Length; i++)
		{
			num += m_unlockableCategories[i].m_unlockables.Length;
		}
		return num;
	}

	/// <summary>
	/// Returns the buildings in the same category order used for m_buildingInfos.
	/// </summary>
	public List<BuildingInfo> GetAllUnlockables()
	{
		List<BuildingInfo> list = new List<BuildingInfo>();
		for (int i = 0; i < m_unlockableCategories.Length; i++)
		{
			for (int j = 0; j < m_unlockableCategories[i].m_unlockables.Length; j++)
			{
				list.Add(m_unlockableCategories[i].m_unlockables[j].m_building);
			}
		}
		return list;
	}

	/// <summary>
	/// The title row is attached before its buildings, so each heading appears above its own rows
	/// in the layout panel.
	/// </summary>
	private void SpawnCategory(UIScrollablePanel layoutPanel, PedZoneUnlockableCategory category)
	{
		UIPanel uIPanel = UITemplateManager.Get<UIPanel>("PedZoneTitleTemplate");
		layoutPanel.AttachUIComponent(uIPanel.gameObject);
		uIPanel.Find<UILabel>("CategoryTitle").text = Locale.Get(category.m_titleLocaleID);
		for (int i = 0; i < category.m_unlockables.Length; i++)
		{
			SpawnUnlockable(layoutPanel, category.m_unlockables[i]);
		}
	}

	/// <summary>
	/// The thumbnail starts with the "Disabled" suffix, and the bar range comes from the milestone.
	/// A building without a statistic milestone is logged but still stored, and UpdateUnlockable
	/// then leaves its row unchanged.
	/// </summary>
	private void SpawnUnlockable(UIScrollablePanel layoutPanel, PedZoneUnlockable unlockable)
	{
		UIPanel uIPanel = UITemplateManager.Get<UIPanel>("PedZoneUnlockableTemplate");
		BuildingInfo building = unlockable.m_building;
		uIPanel.objectUserData = building;
		layoutPanel.AttachUIComponent(uIPanel.gameObject);
		uIPanel.Find<UILabel>("BuildingTitle").text = building.GetLocalizedTitle();
		UISprite uISprite = uIPanel.Find<UISprite>("BuildingThumbnail");
		uISprite.atlas = building.m_Atlas;
		uISprite.spriteName = building.m_Thumbnail + "Disabled";
		StatisticMilestone statisticMilestone = GetStatisticMilestone(building);
		if (statisticMilestone != null)
		{
			uIPanel.Find<UILabel>("UnlockingText").text = statisticMilestone.GetLocalizedLongDescription();
			MilestoneInfo.ProgressInfo localizedProgress = statisticMilestone.GetLocalizedProgress();
			UIProgressBar uIProgressBar = uIPanel.Find<UIProgressBar>("UnlockingMilestoneProgress");
			uIProgressBar.isVisible = !statisticMilestone.IsPassed();
			uIProgressBar.minValue = localizedProgress.m_min;
			uIProgressBar.maxValue = localizedProgress.m_max;
			uIPanel.Find<UISprite>("Done").isVisible = statisticMilestone.IsPassed();
		}
		else
		{
			Debug.LogError("Unlockable bulding without Statistic Milestone unlock requirement: " + building.name);
		}
		m_buildingPanels[m_index] = uIPanel;
		m_buildingInfos[m_index] = building;
		m_index++;
	}

	private void UpdateUnlockables()
	{
		for (int i = 0; i < m_buildingPanels.Length; i++)
		{
			UpdateUnlockable(m_buildingPanels[i], m_buildingInfos[i]);
		}
	}

	/// <summary>
	/// A passed milestone shows the Done sprite, hides the bar and uses the plain thumbnail.
	/// Otherwise the bar text and value are updated and the "Disabled" thumbnail is kept.
	/// </summary>
	private void UpdateUnlockable(UIPanel panel, BuildingInfo buildingInfo)
	{
		StatisticMilestone statisticMilestone = GetStatisticMilestone(buildingInfo);
		if (statisticMilestone != null)
		{
			bool flag = statisticMilestone.IsPassed();
			panel.Find<UISprite>("Done").isVisible = flag;
			UIProgressBar uIProgressBar = panel.Find<UIProgressBar>("UnlockingMilestoneProgress");
			uIProgressBar.isVisible = !flag;
			if (!flag)
			{
				MilestoneInfo.ProgressInfo localizedProgress = statisticMilestone.GetLocalizedProgress();
				uIProgressBar.Find<UILabel>("UnlockingMilestoneProgressText").text = localizedProgress.m_progress;
				uIProgressBar.value = localizedProgress.m_current;
			}
			string text = buildingInfo.m_Thumbnail;
			if (!flag)
			{
				text += "Disabled";
			}
			panel.Find<UISprite>("BuildingThumbnail").spriteName = text;
		}
	}

	/// <summary>
	/// Returns the milestone itself when it is a StatisticMilestone, or the first
	/// StatisticMilestone among a CombinedMilestone's required entries. Anything else gives null.
	/// </summary>
	private StatisticMilestone GetStatisticMilestone(BuildingInfo info)
	{
		MilestoneInfo unlockMilestone = info.GetUnlockMilestone();
		if (unlockMilestone is StatisticMilestone)
		{
			return (StatisticMilestone)unlockMilestone;
		}
		if (unlockMilestone is CombinedMilestone)
		{
			CombinedMilestone combinedMilestone = (CombinedMilestone)unlockMilestone;
			for (int i = 0; i < combinedMilestone.m_requirePassed.Length; i++)
			{
				if (combinedMilestone.m_requirePassed[i] is StatisticMilestone)
				{
					return (StatisticMilestone)combinedMilestone.m_requirePassed[i];
				}
			}
		}
		return null;
	}
}
