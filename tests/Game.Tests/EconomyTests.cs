/*
 * Each test builds a small level in the running game: a properties object with unlock milestones,
 * an investment collection of prefabs, and sometimes the economy panel and its dialogs, all
 * assembled from text specs. LoadLevel runs engine frames so the collection registers, then asks
 * the economy manager to create the investments. NextDay, Settle, RunUntil and Run then push the
 * simulation, the simulation thread, the frame loop or a coroutine forward before the assertions
 * read the managers' buffers and the panels' labels. The constructor snapshots the root objects
 * and the city figures the tests change, and Dispose puts those figures back and destroys every
 * root created since. Tests must not run in parallel, because all of them share the same
 * singletons.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using ColossalFramework;
using ColossalFramework.UI;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// The investment milestone, the economy panel, and the investments. Each test lays out
// what a level would hold (properties, prefab collections, panels) and destroys it afterwards.
public class EconomyTests : IDisposable
{
	/// <summary>
	/// Roots that existed before the test; Dispose destroys every other root, so this must be
	/// filled before anything is created.
	/// </summary>
	private readonly HashSet<GameObject> m_before = new HashSet<GameObject>();

	/// <summary>
	/// Taken in the constructor and released as the last step of Dispose, after the sweep.
	/// </summary>
	private readonly HeldSimulation m_held;

	/// <summary>
	/// Restored in Dispose only after the frame that runs the main-thread work, so that frame still
	/// sees an incomplete load.
	/// </summary>
	private readonly bool m_wasComplete;

	// The city figures the tests set in the running game's managers, put back afterwards.
	private readonly District m_city;

	/// <summary>
	/// A cloned copy; Dispose copies it back element by element into the manager's own array, so
	/// code holding that array keeps the same instance.
	/// </summary>
	private readonly TransportPassengerData[] m_passengers;

	private readonly int m_vehicleCount;

	private readonly uint m_trafficFlow;

	/// <summary>
	/// Each snapshot is taken before the test body changes anything, so Dispose returns the game to
	/// the state this test found.
	/// </summary>
	public EconomyTests()
	{
		foreach (Transform t in Object.FindObjectsOfType<Transform>())
		{
			m_before.Add(t.root.gameObject);
		}
		m_held = new HeldSimulation();
		LoadingManager loading = Singleton<LoadingManager>.instance;
		m_wasComplete = loading.m_loadingComplete;
		// The panel's late setup waits for a completed load and looks up rows these tests don't build.
		loading.m_loadingComplete = false;
		m_city = Singleton<DistrictManager>.instance.m_districts.m_buffer[0];
		m_passengers = (TransportPassengerData[])Singleton<TransportManager>.instance.m_passengers.Clone();
		m_vehicleCount = Singleton<VehicleManager>.instance.m_vehicleCount;
		m_trafficFlow = Singleton<VehicleManager>.instance.m_lastTrafficFlow;
	}

	public void Dispose()
	{
		Singleton<DistrictManager>.instance.m_districts.m_buffer[0] = m_city;
		m_passengers.CopyTo(Singleton<TransportManager>.instance.m_passengers, 0);
		Singleton<VehicleManager>.instance.m_vehicleCount = m_vehicleCount;
		Singleton<VehicleManager>.instance.m_lastTrafficFlow = m_trafficFlow;
		// Two tests turn the add-on on; turning it off here keeps the investments tab hidden for
		// the next test, as the panel test expects.
		SteamHelper.SetDLCOwned(SteamHelper.DLC.FinancialDistrictsDLC, false);
		// What the test's simulation handed to the main thread runs before its objects go.
		EngineLoop.RunFrame(0.02f);
		Singleton<LoadingManager>.instance.m_loadingComplete = m_wasComplete;
		// Teardown may wake a manager again (a collection tells the loading manager it goes), so
		// sweep until nothing new is left.
		bool swept = true;
		// At most five passes. A pass that destroys nothing ends the loop, and any pass that
		// destroys something forces another look for roots woken by that teardown.
		for (int pass = 0; swept && pass < 5; pass++)
		{
			swept = false;
			foreach (Transform t in Object.FindObjectsOfType<Transform>())
			{
				// FindObjectsOfType gathered the transforms before any destruction. Destroying a
				// root also destroys its children, whose transforms are still in the array and now
				// compare equal to null, so they are skipped.
				GameObject root = t != null ? t.root.gameObject : null;
				// Roots named ThreadHelper are kept even when new.
				if (root != null && !m_before.Contains(root) && root.name != "ThreadHelper")
				{
					Object.DestroyImmediate(root);
					swept = true;
				}
			}
		}
		m_held.Dispose();
	}

	// ---- what a level holds ----

	private static T Make<T>(string name, GameObject parent = null) where T : Component
	{
		// Makes a new root object unless a parent is given; the constructor's snapshot does not
		// hold it, so Dispose destroys it.
		GameObject go = new GameObject(name);
		if (parent != null)
		{
			go.transform.SetParent(parent.transform);
		}
		return go.AddComponent<T>();
	}

	/// <summary>
	/// The InvestmentInfo is added before the AI, and setup runs after both, so a setup can reach
	/// the info through GetComponent, as the tests that set m_unlockingMilestone do. The info's
	/// m_name is what IdOf later matches.
	/// </summary>
	private static T Prefab<T>(string name, InvestmentCollection collection, Action<T> setup = null) where T : InvestmentAI
	{
		GameObject go = new GameObject(name);
		go.transform.SetParent(collection.transform);
		InvestmentInfo info = go.AddComponent<InvestmentInfo>();
		info.m_name = name;
		T ai = go.AddComponent<T>();
		setup?.Invoke(ai);
		return ai;
	}

	/// <summary>
	/// A single Stable state that moves back to Stable with probability 1, so the random investment
	/// never changes state, and its price comes only from the figures it reads.
	/// </summary>
	private static RandomRiskInvestmentAI.StateData[] StableOnly()
	{
		return new[]
		{
			new RandomRiskInvestmentAI.StateData
			{
				m_state = RandomRiskInvestmentAI.State.Stable,
				m_stateProbabilities = new[] { new RandomRiskInvestmentAI.StateProbability { m_state = RandomRiskInvestmentAI.State.Stable, m_probability = 1 } }
			}
		};
	}

	/// <summary>
	/// The level's properties and an investment collection: registered while the loading queue runs,
	/// then the economy's UpdateData gives each loaded prefab its investment.
	/// </summary>
	private static InvestmentCollection LoadLevel(MilestoneInfo investmentsUnlock, params Action<InvestmentCollection>[] prefabs)
	{
		// The properties object carries the economy properties and the unlock controller that
		// UnlockManager reads for feature milestones.
		GameObject props = new GameObject("Properties");
		props.AddComponent<EconomyProperties>();
		UnlockController unlocks = props.AddComponent<UnlockController>();
		// The array has one slot per Feature value and all slots null except Investments; the loan
		// test later writes SecondLoan into the same array through the unlock manager's
		// properties.
		unlocks.m_FeatureMilestones = new MilestoneInfo[Enum.GetValues(typeof(UnlockManager.Feature)).Length];
		unlocks.m_FeatureMilestones[(int)UnlockManager.Feature.Investments] = investmentsUnlock;
		GameObject holder = new GameObject("Investments");
		// Unity does not wake the components of an inactive object, so the collection wakes only
		// at SetActive(true), after m_prefabs lists every prefab added below.
		holder.SetActive(false);
		InvestmentCollection collection = holder.AddComponent<InvestmentCollection>();
		foreach (Action<InvestmentCollection> add in prefabs)
		{
			add(collection);
		}
		// The true argument includes inactive children; the order follows the hierarchy, that is,
		// the order of the prefabs argument.
		collection.m_prefabs = collection.GetComponentsInChildren<InvestmentInfo>(true);
		holder.SetActive(true);
		// Three frames give the loading queue time to register the collection, as the summary
		// describes.
		for (int i = 0; i < 3; i++)
		{
			EngineLoop.RunFrame(0.02f);
		}
		// A fixed game time gives NextDay a known day to add to.
		Singleton<SimulationManager>.instance.m_currentGameTime = new DateTime(2030, 1, 1, 12, 0, 0);
		Singleton<EconomyManager>.instance.UpdateData(SimulationManager.UpdateMode.NewGameFromMap);
		return collection;
	}

	/// <summary>
	/// Slot 0 is skipped and 0 is returned when no created investment has the name, so tests assert
	/// that an id is not 0 before using it.
	/// </summary>
	private static byte IdOf(string name)
	{
		Investment[] buffer = EconomyManager.instance.m_investments.m_buffer;
		for (int i = 1; i < buffer.Length; i++)
		{
			if ((buffer[i].m_flags & Investment.Flags.Created) != 0 && buffer[i].Info != null && buffer[i].Info.m_name == name)
			{
				return (byte)i;
			}
		}
		return 0;
	}

	/// <summary>
	/// A day passes: the economy's step on the next frame of the next day.
	/// </summary>
	private static void NextDay()
	{
		SimulationManager sim = Singleton<SimulationManager>.instance;
		// Both the day and the frame index move on, because a step on a new frame of the same day
		// adds no value (see the registration test).
		sim.m_currentGameTime = sim.m_currentGameTime.AddDays(1);
		sim.m_currentFrameIndex++;
		Singleton<EconomyManager>.instance.SimulationStep(1);
	}

	/// <summary>
	/// Waits until the simulation thread has run every action queued so far.
	/// </summary>
	private static void Settle()
	{
		// The empty action is queued behind everything queued before it. The test fails if it has
		// not completed or failed within 5000 ms.
		AsyncTask task = Singleton<SimulationManager>.instance.AddAction(() => { });
		Assert.True(SpinWait.SpinUntil(() => task.completedOrFailed, 5000));
	}

	private static void SetField(object target, string field, object value)
	{
		// Instance fields only, public or not. A name that does not exist makes GetField return
		// null, and the SetValue call then throws NullReferenceException.
		target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
	}

	// ---- the UI a scene holds ----

	private static UIComponent Build(UIComponent root, string spec)
	{
		// A spec is whitespace-separated "path:TypeName" tokens, built in order. Each parent in a
		// path must already exist, so parents must come before their children, e.g. ResidentialIPC
		// before ResidentialIPC/PercentageLabel.
		foreach (string raw in spec.Split(new[] { '\n', '\r', '\t', ' ' }, StringSplitOptions.RemoveEmptyEntries))
		{
			string[] pair = raw.Split(':');
			string[] path = pair[0].Split('/');
			// The type name is looked up in the assembly that holds UIComponent; a name not found
			// there gives null.
			Type type = typeof(UIComponent).Assembly.GetType("ColossalFramework.UI." + pair[1]);
			UIComponent parent = root;
			// Only the segments before the last are walked; the last segment names the new
			// component.
			for (int i = 0; i < path.Length - 1; i++)
			{
				parent = Child(parent, path[i]);
			}
			UIComponent made = parent.AddUIComponent(type);
			made.name = path[path.Length - 1];
		}
		return root;
	}

	private static UIComponent Child(UIComponent parent, string name)
	{
		foreach (UIComponent c in parent.components)
		{
			if (c.name == name)
			{
				return c;
			}
		}
		// A missing parent fails fast, with the missing name and the parent it was sought under.
		throw new InvalidOperationException("no " + name + " under " + parent.name);
	}

	/// <summary>
	/// The children the panel looks up when it wakes, flat under the panel root unless a path says
	/// otherwise.
	/// </summary>
	private const string kPanelSpec = @"
		EconomyContainer:UITabContainer EconomyContainer/Loans:UIPanel Close:UIButton
		EconomyTabstrip:UITabstrip EconomyTabstrip/Taxes:UIButton EconomyTabstrip/Budget:UIButton EconomyTabstrip/Loans:UIButton EconomyTabstrip/InvestmentsTabButton:UIButton
		ResidentialBarChartLowDensity:UIPanel ResidentialBarChartHighDensity:UIPanel ResidentialLegendPanel:UIPanel
		CommercialBarChartLowDensity:UIPanel CommercialBarChartHighDensity:UIPanel CommercialBarChartSpecializations:UIPanel
		LabelCommercialLeisure:UILabel LabelCommercialTourism:UILabel LabelCommercialOrganic:UILabel CommercialBarChartPanel:UIPanel CommercialLeftLabelsLower:UIPanel
		IndustryLevels:UIPanel IndustrySpecializations:UIPanel OfficeLevels:UIPanel OfficeSpecializations:UIPanel LabelFinancial:UILabel LabelITCluster:UILabel
		TourismBarChart:UIPanel RoadTollsBarChart:UIPanel
		ResidentialIPC:UIRadialChart CommercialIPC:UIRadialChart IndustrialIPC:UIRadialChart PublicTransportIPCIncome:UIRadialChart PublicTransportIPCExpenses:UIRadialChart
		TourismIPC:UIRadialChart RoadTollsIPC:UIRadialChart IndustryAreasIPC:UIRadialChart IndustryAreasExpensesIPC:UIRadialChart CampusAreasIPC:UIRadialChart CampusAreasExpensesIPC:UIRadialChart
		ResidentialIPC/PercentageLabel:UILabel CommercialIPC/PercentageLabel:UILabel IndustrialIPC/PercentageLabel:UILabel PublicTransportIPCIncome/PercentageLabel:UILabel
		PublicTransportIPCExpenses/PercentageLabel:UILabel TourismIPC/PercentageLabel:UILabel RoadTollsIPC/PercentageLabel:UILabel IndustryAreasIPC/PercentageLabel:UILabel
		IndustryAreasExpensesIPC/PercentageLabel:UILabel CampusAreasIPC/PercentageLabel:UILabel CampusAreasExpensesIPC/PercentageLabel:UILabel
		IncomeTooltipResidential:UIPanel IncomeTooltipOffice:UIPanel IncomeTooltipCommercialTotal:UIPanel TotalOfIndustryAreasTab:UILabel IncomeTooltipIndustrial:UIPanel IncomeTooltipPublicTransport:UIPanel
		IncomeResidentialTotal:UILabel IncomePublicTransportTotal:UILabel PublicTransportTotal:UILabel IncomeCommercialTotal:UILabel IncomeIndustrialTotal:UILabel IncomeOfficeTotal:UILabel
		PoliciesTotal:UILabel LoansTotal:UILabel IncomeTotal:UILabel ExpensesTotal:UILabel
		ServicesBudgetContainer:UIPanel SubServicesBudgetContainer:UIPanel TaxesItemContainer:UIPanel
		InvestmentTooltip:UIPanel InvestmentTooltip/LabelInvestmentDescription:UILabel InvestmentTooltip/Graph:UIGraph InvestmentsScrollablePanel:UIScrollablePanel OwnedInvestmentsScrollablePanel:UIScrollablePanel
		MonumentsIcon:UISprite MonumentsTotal:UILabel IndustryAreasTab:UIButton PlayerIndustryIcon:UISprite PlayerIndustryTotal:UILabel ServiceGroupPlayerIndustryExpenses:UIPanel
		IndustryAreasPanel:UIPanel IndustryAreasPanel/IndustryAreasTab:UIPanel IndustryAreasPanel/IndustryAreasTab/Headline:UILabel CampusAreasTab:UIButton IncomeExpensesTabstrip:UITabstrip
		PoliceGroup:UIPanel PoliceGroup/PoliceDepartmentTotal:UILabel PoliceGroup/Icon:UISprite";

	/// <summary>
	/// Built once under each of the three LoanOffer panels; the Info1 to Info6 labels are added
	/// afterwards under the OfferInfoDesc and OfferInfo panels this spec creates.
	/// </summary>
	private const string kLoanOfferSpec = "Action:UIButton BankLabel:UILabel OfferInfoDesc:UIPanel OfferInfo:UIPanel";

	/// <summary>
	/// The economy panel under a view, with its row templates; it wakes with every child it looks up.
	/// </summary>
	private static EconomyPanel BuildEconomyPanel()
	{
		// The view comes first, because BuildDialog later parents dialogs to UIView.GetAView().
		UIView view = Make<UIView>("UIView");
		UITextureAtlas atlas = ScriptableObject.CreateInstance<UITextureAtlas>();
		Make<UIButton>("TSCloseButton", view.gameObject);
		UITemplateManager templates = Make<UITemplateManager>("Templates");
		// The second spec links row children to the control's fields by name; BudgetItem below
		// does the same for its sliders and labels.
		BuildRow<TaxesItem>(templates, "TaxesItem", atlas, "Icon:UISprite Sprite:UISprite Slider:UISlider Percentage:UILabel", "m_Slider=Slider m_Percentage=Percentage");
		BuildRow<BudgetItem>(templates, "BudgetItem", atlas, "BackDivider:UISlicedSprite Icon:UISprite DaySlider:UISlider NightSlider:UISlider Day:UILabel Night:UILabel Total:UILabel",
			"m_DaySlider=DaySlider m_NightSlider=NightSlider m_DayPercentage=Day m_NightPercentage=Night m_Total=Total");
		// Investment rows get a plain UICustomControl and no links, only the children the panel
		// reads by name.
		BuildRow<UICustomControl>(templates, "InvestmentItem", atlas,
			"InvestmentName:UILabel InvestmentIcon:UISprite SoldOutText:UILabel LabelRequirementText:UILabel Buy:UIButton BuyOverlay:UIButton PanelEnabled:UIPanel PanelDisabled:UIPanel PanelSoldOut:UIPanel RequirementProgressBar:UIProgressBar RequirementProgressBarText:UILabel InvestmentValue:UILabel InvestmentValueChange:UILabel", null);
		BuildRow<UICustomControl>(templates, "OwnedInvestmentItem", atlas,
			"InvestmentName:UILabel InvestmentIcon:UISprite ShareCountLabel:UILabel Sell:UIButton ButtonOverlay:UIButton BankruptProgressBar:UIProgressBar BankruptProgressBar/BankruptProgressBarText:UILabel RowDifference:UIPanel RowDifference/DifferenceLabel:UILabel YouInvestedNumber:UILabel ShareCountNumber:UILabel CurrentValueNumber:UILabel DifferenceNumber:UILabel", null);

		GameObject go = new GameObject("EconomyPanel");
		// The panel object stays inactive until every child, the tooltip script and the owner
		// links exist, so EconomyPanel wakes with everything it looks up.
		go.SetActive(false);
		go.transform.SetParent(view.transform);
		UIPanel root = go.AddComponent<UIPanel>();
		root.atlas = atlas;
		Build(root, kPanelSpec);
		for (int i = 0; i < 3; i++)
		{
			// Build returns the root it was given, so Find picks the just-made LoanOffer panel; i
			// runs 0 to 2 for three offers.
			UIComponent offer = Build(root, "LoanOffer" + i + ":UIPanel").Find("LoanOffer" + i);
			Build(offer, kLoanOfferSpec);
			for (int j = 1; j <= 6; j++)
			{
				Build(offer, "OfferInfoDesc/Info" + j + ":UILabel OfferInfo/Info" + j + ":UILabel");
			}
		}
		root.Find("InvestmentTooltip").gameObject.AddComponent<InvestmentTooltip>();
		EconomyPanel panel = go.AddComponent<EconomyPanel>();
		// An empty array, so the panel has no income and expense tab buttons to handle.
		panel.m_incomeExpensesTabs = new UIButton[0];
		// The templates are searched with inactive children included. Only rows with a TaxesItem
		// or BudgetItem get m_Owner pointed at the panel; the investment rows match neither and
		// are skipped.
		foreach (UIComponent row in templates.GetComponentsInChildren<UIComponent>(true))
		{
			MonoBehaviour owner = row.GetComponent<TaxesItem>() as MonoBehaviour ?? row.GetComponent<BudgetItem>();
			if (owner != null)
			{
				SetField(owner, "m_Owner", panel);
			}
		}
		// Activating wakes the panel; one frame lets its start-up run before the test reads it.
		go.SetActive(true);
		EngineLoop.RunFrame(0.02f);
		return panel;
	}

	private static void BuildRow<T>(UITemplateManager templates, string name, UITextureAtlas atlas, string spec, string links) where T : MonoBehaviour
	{
		// The row is a child of the template manager, under the name the panel requests.
		UIPanel row = Make<UIPanel>(name, templates.gameObject);
		row.atlas = atlas;
		Build(row, spec);
		T control = row.gameObject.AddComponent<T>();
		// Each link is "field=child": the field on the control is set to the row's child of that
		// name, and a null links string sets nothing.
		foreach (string link in (links ?? string.Empty).Split(' ', StringSplitOptions.RemoveEmptyEntries))
		{
			string[] pair = link.Split('=');
			SetField(control, pair[0], row.Find(pair[1]));
		}
	}

	private const string kBuySellSpec = @"LabelOriginalValue:UILabel LabelSellValue:UILabel LabelGainLossText:UILabel LabelGainLossValue:UILabel
		PanelSellStats:UIPanel PanelBuyStats:UIPanel VerticalLayoutPanel:UIPanel Button:UIButton LabelTooExpensive:UILabel LabelPriceValue:UILabel
		LabelShareSliderNumber:UILabel SliderShareCount:UISlider LabelShareAmount:UILabel LabelCurrentShareValueNumber:UILabel LabelUnit:UILabel
		LabelDescriptionText:UILabel InvestmentSprite:UISprite Title:UILabel Graph:UIGraph";

	/// <summary>
	/// A dialog of the panels library: a hidden panel under the view with its children, then its script.
	/// </summary>
	private static T BuildDialog<T>(string spec) where T : MonoBehaviour
	{
		// UIView.GetAView() needs a view, so each caller builds the economy panel first.
		UIPanel root = Make<UIPanel>(typeof(T).Name, UIView.GetAView().gameObject);
		root.atlas = ScriptableObject.CreateInstance<UITextureAtlas>();
		Build(root, spec);
		// The dialog starts hidden; the test reads isVisible to see when a row's button opens it.
		root.Hide();
		return root.gameObject.AddComponent<T>();
	}

	private static UIComponent Row(EconomyPanel panel, string list, byte id)
	{
		// Rows in a list carry their investment id as a byte in objectUserData; null means the
		// list has no row for that id, which is what the sold-out assertion relies on.
		foreach (UIComponent row in panel.component.Find(list).components)
		{
			if (row.objectUserData is byte b && b == id)
			{
				return row;
			}
		}
		return null;
	}

	// ---- the investment milestone ----

	[Fact]
	public void InvestmentMilestonePassesWhenTheCityFigureReachesItsTarget()
	{
		// Three hospitals in the city district, against a target of 5 set below.
		Singleton<DistrictManager>.instance.m_districts.m_buffer[0].m_productionData.m_finalHospitalCount = 3;
		InvestmentMilestone milestone = Make<InvestmentMilestone>("HospitalsMilestone");
		milestone.m_type = InvestmentMilestone.InvestmentType.HealthSector;
		milestone.m_targetCount = 5;
		Assert.Equal(0, Singleton<UnlockManager>.instance.CheckMilestone(milestone, false, false));
		// 3 of 5 gives 0.6.
		Assert.Equal(0.6f, milestone.GetProgress(), 3);
		Assert.Equal("3 / 5", milestone.GetLocalizedProgress().m_progress);
		milestone.m_targetCount = 2;
		// With the target lowered to 2, the same 3 hospitals pass the milestone.
		Assert.Equal(1, Singleton<UnlockManager>.instance.CheckMilestone(milestone, false, false));
		// Progress is capped: 3 of 2 gives 1, not 1.5.
		Assert.Equal(1f, milestone.GetProgress());
	}
	// ---- investments: registration and the daily tick ----

	[Fact]
	public void InvestmentsRegisterAsTheLevelLoadsAndMoveEachDayBehindTheirUnlock()
	{
		InvestmentMilestone unlock = Make<InvestmentMilestone>("StockExchangeWorks");
		unlock.m_type = InvestmentMilestone.InvestmentType.StockIsWorking;
		unlock.m_targetCount = 1;
		// The fuel company's price follows the vehicle count: 500 gives 500 below, and 800 gives
		// 800 after a day.
		Singleton<VehicleManager>.instance.m_vehicleCount = 500;
		LoadLevel(unlock, c => Prefab<FuelCompanyAI>("Fuel", c));

		// The feature is locked, yet the investment exists.
		Assert.False(Singleton<UnlockManager>.instance.Unlocked(UnlockManager.Feature.Investments));
		byte fuel = IdOf("Fuel");
		Assert.NotEqual(0, fuel);
		// The price is already set when the level loads, even though the milestone has not passed.
		Assert.Equal(500f, EconomyManager.instance.m_investments.m_buffer[fuel].value);

		Singleton<VehicleManager>.instance.m_vehicleCount = 800;
		NextDay();
		Investment data = EconomyManager.instance.m_investments.m_buffer[fuel];
		// One value from loading and one from the day's step.
		Assert.Equal(2, data.allValues.Count);
		Assert.Equal(800f, data.value);
		// A step on the same day adds nothing.
		Singleton<SimulationManager>.instance.m_currentFrameIndex++;
		Singleton<EconomyManager>.instance.SimulationStep(1);
		Assert.Equal(2, EconomyManager.instance.m_investments.m_buffer[fuel].allValues.Count);
	}

	[Fact]
	public void EachInvestmentKindReadsItsOwnFigures()
	{
		// A ref into the district buffer, so these writes reach the running game; Dispose restores
		// the element.
		ref District city = ref Singleton<DistrictManager>.instance.m_districts.m_buffer[0];
		city.m_productionData.m_finalHospitalCount = 1;
		city.m_productionData.m_finalHealthCareProductivity = 70;
		city.m_productionData.m_finalHealCapacity = 30;
		city.m_residentialData.m_finalHealth = 80;
		city.m_populationData.m_finalCount = 6000;
		city.m_residentialConsumption.m_finalSickCount = 10;
		city.m_productionData.m_finalCemeteryCount = 1;
		city.m_productionData.m_finalDeathCareProductivity = 50;
		city.m_productionData.m_finalDeadCapacity = 250;
		city.m_productionData.m_finalCremateCapacity = 30;
		city.m_productionData.m_finalGenericIndustryCount = 1;
		city.m_productionData.m_finalGenericIndustryProductivity = 30;
		city.m_productionData.m_finalGenericIndustryArea = 1000;
		city.m_productionData.m_finalOilIndustryCount = 2;
		city.m_productionData.m_finalOilIndustryProductivity = 100;
		city.m_productionData.m_finalOilIndustryArea = 200;
		city.m_finalCrimeRate = 10;
		VehicleManager vehicles = Singleton<VehicleManager>.instance;
		vehicles.m_lastTrafficFlow = 60;
		TransportManager transport = Singleton<TransportManager>.instance;
		// The airplane's resident and tourist averages add up to 990; the ship's single figure is
		// also 990.
		transport.m_passengers[(int)TransportInfo.TransportType.Airplane].m_residentPassengers.m_averageCount = 900;
		transport.m_passengers[(int)TransportInfo.TransportType.Airplane].m_touristPassengers.m_averageCount = 90;
		transport.m_passengers[(int)TransportInfo.TransportType.Ship].m_residentPassengers.m_averageCount = 990;
		// The coin starts Stable, moves to SlowRising with certainty, and stays there; each
		// SlowRising day moves its influence by exactly 2.
		RandomRiskInvestmentAI.StateData[] rising =
		{
			new RandomRiskInvestmentAI.StateData { m_state = RandomRiskInvestmentAI.State.Stable, m_stateProbabilities = new[] { new RandomRiskInvestmentAI.StateProbability { m_state = RandomRiskInvestmentAI.State.SlowRising, m_probability = 1 } } },
			new RandomRiskInvestmentAI.StateData { m_state = RandomRiskInvestmentAI.State.SlowRising, m_stateProbabilities = new[] { new RandomRiskInvestmentAI.StateProbability { m_state = RandomRiskInvestmentAI.State.SlowRising, m_probability = 1 } }, m_minInfluenceDelta = 2f, m_maxInfluenceDelta = 2f }
		};
		// No investments milestone; each lambda adds one prefab in this order.
		LoadLevel(null,
			c => Prefab<HealthCareSectorAI>("Health", c),
			c => Prefab<DeathCareSectorAI>("Death", c),
			c => Prefab<IndustrySectorAI>("Generic", c),
			c => Prefab<IndustrySectorAI>("Oil", c, ai => ai.m_type = IndustrySectorAI.Type.Oil),
			c => Prefab<VeryLegitCompanyAI>("Legit", c),
			c => Prefab<TrafficJellyAI>("Jelly", c),
			c => Prefab<AirplaneInvestmentAI>("Air", c),
			c => Prefab<ShipInvestmentAI>("Ship", c),
			c => Prefab<HealthCareSectorRandomAI>("HealthRandom", c, ai => { ai.m_stateData = StableOnly(); ai.m_minPossibleValue = 0f; ai.m_maxPossibleValue = 100000f; }),
			c => Prefab<ChirpCoinAI>("Coin", c, ai => { ai.m_stateData = rising; ai.m_minRandomInfluence = -10f; ai.m_maxRandomInfluence = 10f; ai.m_maxPossibleValue = 100000f; }));

		// Traces: Health (100 - 80) * 10 + 70 * 5 + 30 / 10 = 553; Death 50 * 10 + (250 / 100 +
		// 30) / 10 = 500 + 32 / 10 = 503; Generic (30 * 10 + 1000 * 0.05) * 2 = 700; Oil (100 * 10
		// + 200 * 0.05) * 2 = 1020; Jelly 60 * 60 / 3 = 1200.
		Dictionary<string, float> expected = new Dictionary<string, float>
		{
			// (100 - health) * 10 + productivity * 5 + heal capacity / 10
			{ "Health", 553f },
			// productivity * 10 + (dead capacity / 100 + cremate capacity) / 10, whole numbers
			{ "Death", 503f },
			// (productivity * 10 + area * 0.05) * 2 of the industry the type names
			{ "Generic", 700f },
			{ "Oil", 1020f },
			{ "Legit", 260f },
			// flow squared / 3
			{ "Jelly", 1200f },
			// log10(passengers / 10 + 1) * 4000, and * 3000 for ships
			{ "Air", 8000f },
			{ "Ship", 6000f },
			// only the heal ability (3 beds a patient, past the 1.2 cap) lifts the base 1000 by 10 %
			{ "HealthRandom", 1100f },
			// the coin's 1000 with the first 2 % rise
			{ "Coin", 1020f }
		};
		foreach (KeyValuePair<string, float> kind in expected)
		{
			// A tolerance of 0.5 on each price; the message names the kind and its actual value.
			Assert.True(Math.Abs(kind.Value - EconomyManager.instance.m_investments.m_buffer[IdOf(kind.Key)].value) < 0.5f, kind.Key + ": " + EconomyManager.instance.m_investments.m_buffer[IdOf(kind.Key)].value);
		}

		// The coin keeps rising 2 % a day; at 70 % of its swing limit the price becomes its new base.
		byte coin = IdOf("Coin");
		// Each rising day adds 2 % of the 1000 base: 1020, 1040, 1060, 1080. With the base then at
		// 1080, the next day gives 1080 * 1.02 = 1101.6.
		float[] coinDays = { 1040f, 1060f, 1080f, 1101.6f };
		foreach (float day in coinDays)
		{
			NextDay();
			Assert.Equal(day, EconomyManager.instance.m_investments.m_buffer[coin].value, 1);
		}
		// The base is read after the fourth day, once it has already become 1080.
		Assert.Equal(1080f, EconomyManager.instance.m_investments.m_buffer[coin].m_baseValue);

		// A figure that gives less than 10 is replaced by a random price from 10 up.
		vehicles.m_lastTrafficFlow = 3;
		NextDay();
		float jelly = EconomyManager.instance.m_investments.m_buffer[IdOf("Jelly")].value;
		Assert.NotEqual(3f, jelly);
		// Only a range is checked, because the replacement price is random.
		Assert.InRange(jelly, 10f, 2200f);
	}
	// ---- the economy panel ----

	[Fact]
	public void EconomyPanelTaxesBudgetAndLoansChangeTheEconomy()
	{
		LoadLevel(null);
		EconomyPanel panel = BuildEconomyPanel();
		EconomyManager economy = Singleton<EconomyManager>.instance;
		long startCash = EconomyManager.playerMoney;
		// The cash a new game starts with here; the later cash checks count from it.
		Assert.Equal(70000, startCash);
		// Without the add-on the investments tab is not shown.
		Assert.False(panel.component.Find<UIButton>("InvestmentsTabButton").isVisibleSelf);

		// Taxes: the high-density residential slider sets its sub-services at every level.
		UIComponent taxes = panel.component.Find("TaxesItemContainer");
		UISlider residentialHigh = taxes.Find<UIComponent>("ResidentialHigh").Find<UISlider>("Slider");
		Assert.Equal(9f, residentialHigh.value);
		// Moving the slider alone sets the rates; no button is pressed.
		residentialHigh.value = 14f;
		Assert.Equal(14, economy.GetTaxRate(ItemClass.Service.Residential, ItemClass.SubService.ResidentialHigh, ItemClass.Level.Level3));
		// WallToWall at level 1 changes as well, while low density keeps the 9 read above.
		Assert.Equal(14, economy.GetTaxRate(ItemClass.Service.Residential, ItemClass.SubService.ResidentialWallToWall, ItemClass.Level.Level1));
		Assert.Equal(9, economy.GetTaxRate(ItemClass.Service.Residential, ItemClass.SubService.ResidentialLow, ItemClass.Level.Level1));

		// Budget: day and night sliders of a service row.
		UIComponent police = panel.component.Find("ServicesBudgetContainer").Find<UIComponent>("Police");
		police.Find<UISlider>("NightSlider").value = 80f;
		Assert.Equal(80, economy.GetBudget(ItemClass.Service.PoliceDepartment, ItemClass.SubService.None, true));
		// Only the night budget moved; the day budget stays at 100.
		Assert.Equal(100, economy.GetBudget(ItemClass.Service.PoliceDepartment, ItemClass.SubService.None, false));

		// Loans: the first bank's offer pays its amount into the cash; the same button pays it back.
		panel.TakeLoan1();
		// The same loan amount in cash rises by 10000, and the interest rate 500 is read as 5 %.
		RunUntil(() => economy.CountLoans() == 1 && EconomyManager.playerMoney == startCash + 10000);
		Assert.True(economy.GetLoan(0, out EconomyManager.Loan loan));
		Assert.Equal(500, loan.m_interestRate);
		panel.TakeLoan1();
		RunUntil(() => economy.CountLoans() == 0 && EconomyManager.playerMoney == startCash);

		// Income and expenses: the week's books close, and the shown panel's pie gives commercial
		// income's share of all income.
		economy.AddResource(EconomyManager.Resource.CitizenIncome, 30000, ItemClass.Service.Commercial, ItemClass.SubService.CommercialLow, ItemClass.Level.Level1);
		economy.AddResource(EconomyManager.Resource.PublicIncome, 70000, ItemClass.Service.PublicTransport, ItemClass.SubService.PublicTransportBus, ItemClass.Level.None);
		// The step at frame index 4095 closes the week, so the totals below come from the books of
		// this step.
		Singleton<SimulationManager>.instance.m_currentFrameIndex = 4095;
		economy.SimulationStep(1);
		panel.component.Show();
		// Two frames after Show, so the shown panel refreshes its charts and labels.
		EngineLoop.RunFrame(0.02f);
		EngineLoop.RunFrame(0.02f);
		// Commercial: 30000 of 100000 = 0.3.
		Assert.Equal(0.3f, panel.component.Find<UIRadialChart>("CommercialIPC").GetSlice(0).endValue, 3);
		// The public transport pie's first slice holds its 0.7 share, so the second slice starts
		// at 0.7.
		Assert.Equal(0.7f, panel.component.Find<UIRadialChart>("PublicTransportIPCIncome").GetSlice(1).startValue, 3);
		// The 100000 of income shows as 1000, formatted with the game's money format and culture.
		Assert.Equal(1000.0.ToString(Settings.moneyFormat, ColossalFramework.Globalization.LocaleManager.cultureInfo), panel.component.Find<UILabel>("IncomeTotal").text);
		// Tourists on tourist buses make tourism income only from tours, so none of the buses' income.
		Singleton<TransportManager>.instance.m_passengers[(int)TransportInfo.TransportType.TouristBus].m_touristPassengers.m_averageCount = 50;
		// Tourist bus riders are set, yet tourism income from buses stays 0.
		Assert.Equal(0, EconomyPanel.PollPublicTransportTourismIncome());
	}

	private static void RunUntil(Func<bool> done)
	{
		// At most 200 frames of 0.02 s with a 1 ms pause each, so work handed across threads can
		// finish; the final assertion fails the test if the condition never held.
		for (int i = 0; i < 200 && !done(); i++)
		{
			EngineLoop.RunFrame(0.02f);
			Thread.Sleep(1);
		}
		Assert.True(done());
	}
	// ---- investments: buying and selling through the panels ----

	[Fact]
	public void SharesAreBoughtAndSoldThroughTheInvestmentDialog()
	{
		// With the add-on the investments tab is visible; Dispose turns it off again.
		SteamHelper.SetDLCOwned(SteamHelper.DLC.FinancialDistrictsDLC, true);
		InvestmentMilestone unlock = Make<InvestmentMilestone>("StockExchangeWorks");
		unlock.m_type = InvestmentMilestone.InvestmentType.StockIsWorking;
		unlock.m_targetCount = 1;
		// The fuel price becomes 500.
		Singleton<VehicleManager>.instance.m_vehicleCount = 500;
		LoadLevel(unlock, c => Prefab<FuelCompanyAI>("Fuel", c));
		EconomyPanel panel = BuildEconomyPanel();
		BuySellInvestmentPanel dialog = BuildDialog<BuySellInvestmentPanel>(kBuySellSpec);
		EconomyManager economy = Singleton<EconomyManager>.instance;
		byte fuel = IdOf("Fuel");

		// With the add-on the tab is shown, but locked until its milestone passes.
		UIButton tab = panel.component.Find<UIButton>("InvestmentsTabButton");
		Assert.True(tab.isVisibleSelf);
		// Shown but disabled until the milestone passes.
		Assert.False(tab.isEnabled);
		// The milestone is checked directly, and one frame lets the panel enable the tab.
		Singleton<UnlockManager>.instance.CheckMilestone(unlock, true, false);
		EngineLoop.RunFrame(0.02f);
		Assert.True(tab.isEnabled);

		// Buy 10 of 1000 shares at 500: 5000 is charged.
		Row(panel, "InvestmentsScrollablePanel", fuel).Find<UIButton>("Buy").SimulateClick();
		Assert.True(dialog.isVisible);
		Assert.Equal(BuySellInvestmentPanel.Mode.Buy, dialog.mode);
		UISlider slider = dialog.component.Find<UISlider>("SliderShareCount");
		// The dialog opens with the slider at 140; the test sets its own count next.
		Assert.Equal(140f, slider.value);
		slider.value = 10f;
		dialog.OnButtonClicked();
		Assert.False(dialog.isVisible);
		// 10 * 500 = 5000 is taken from the starting 70000.
		Assert.Equal(65000, EconomyManager.playerMoney);
		Assert.Equal(10u, economy.m_investments.m_buffer[fuel].m_playerOwnedShareCount);
		// The purchase is also kept in the economy's temporary spending figure.
		Assert.Equal(5000, economy.m_tempSpendOnInvestment);
		// The shown panel's owned row tells the holding and its worth; the row's tooltip describes it.
		panel.component.Show();
		EngineLoop.RunFrame(0.02f);
		UIComponent ownedRow = Row(panel, "OwnedInvestmentsScrollablePanel", fuel);
		// Right after buying at an unchanged price, the invested amount and the current value show
		// the same text.
		Assert.Equal("10", ownedRow.Find<UILabel>("ShareCountNumber").text);
		Assert.Equal(ownedRow.Find<UILabel>("YouInvestedNumber").text, ownedRow.Find<UILabel>("CurrentValueNumber").text);
		UIComponent tooltip = panel.component.Find("InvestmentTooltip");
		// SetInvestment fills the tooltip's description from the investment AI's localized
		// description.
		tooltip.GetComponent<InvestmentTooltip>().SetInvestment(fuel);
		Assert.Equal(economy.m_investments.m_buffer[fuel].Info.m_investmentAI.GetLocalizedDescription(), tooltip.Find<UILabel>("LabelInvestmentDescription").text);

		// The price goes to 800; selling 4 pays 3200, of which 1200 is profit over their cost.
		Singleton<VehicleManager>.instance.m_vehicleCount = 800;
		NextDay();
		Row(panel, "OwnedInvestmentsScrollablePanel", fuel).Find<UIButton>("Sell").SimulateClick();
		Assert.Equal(BuySellInvestmentPanel.Mode.Sell, dialog.mode);
		// In Sell mode the slider opens at the 10 shares owned.
		Assert.Equal(10f, slider.value);
		slider.value = 4f;
		dialog.OnButtonClicked();
		Settle();
		// 65000 + 4 * 800 = 68200; cost 4 * 500 = 2000, so 3200 - 2000 = 1200 profit; 5000 - 2000
		// leaves 3000 spent.
		Assert.Equal(68200, EconomyManager.playerMoney);
		Assert.Equal(1200, economy.moneyEarnedFromInvestments);
		Assert.Equal(3000, economy.m_investments.m_buffer[fuel].m_playerSpentMoney);

		// Selling the rest takes the row off the owned list.
		Row(panel, "OwnedInvestmentsScrollablePanel", fuel).Find<UIButton>("Sell").SimulateClick();
		// The slider is not touched, so the dialog sells all 6 remaining shares, as it opened at
		// the owned count before.
		dialog.OnButtonClicked();
		Settle();
		// 68200 + 6 * 800 = 73000, and the profit grows by 4800 - 3000 = 1800 to 3000.
		Assert.Equal(73000, EconomyManager.playerMoney);
		Assert.Equal(3000, economy.moneyEarnedFromInvestments);
		// With no shares left, the owned list has no row for this id.
		Assert.Null(Row(panel, "OwnedInvestmentsScrollablePanel", fuel));
	}
	[Fact]
	public void AMissingRequirementWarnsOwnersOnceAndBankruptsWhenItsDaysRunOut()
	{
		InvestmentMilestone hospitals = Make<InvestmentMilestone>("NeedsAHospital");
		hospitals.m_type = InvestmentMilestone.InvestmentType.HealthSector;
		hospitals.m_targetCount = 1;
		Singleton<VehicleManager>.instance.m_vehicleCount = 700;
		// The prefab's unlocking milestone needs one hospital, and the district keeps the 0 it
		// already has, so the requirement is unmet from the start.
		LoadLevel(null, c => Prefab<FuelCompanyAI>("Fuel", c, ai => ai.GetComponent<InvestmentInfo>().m_unlockingMilestone = hospitals));
		EconomyPanel panel = BuildEconomyPanel();
		InvestmentWarningPanel warning = BuildDialog<InvestmentWarningPanel>("OpenInvestments:UIButton");
		EconomyManager economy = Singleton<EconomyManager>.instance;
		SimulationManager sim = Singleton<SimulationManager>.instance;
		byte fuel = IdOf("Fuel");
		InvestmentAI ai = economy.m_investments.m_buffer[fuel].Info.m_investmentAI;
		// Ten shares are bought directly through the AI, without the dialog or the panel.
		ai.BuyShares(fuel, ref economy.m_investments.m_buffer[fuel], 10);

		// The first day without a hospital: the owner is warned and the game pauses until OK.
		NextDay();
		// One frame lets the warning the simulation handed over reach the main thread and show.
		EngineLoop.RunFrame(0.02f);
		Assert.True(warning.component.isVisible);
		// The pause is set on the simulation thread, so the test settles before checking it.
		Settle();
		Assert.True(sim.SimulationPaused);
		Assert.NotEqual(Investment.Flags.None, economy.m_investments.m_buffer[fuel].m_flags & Investment.Flags.OutOfRequirements);
		warning.OnOk();
		Settle();
		Assert.False(sim.SimulationPaused);

		// Three days later 4 of the 7 days are left: the price shrinks to 4/7, with no second warning.
		NextDay();
		// With 700 as the price and 4 of 7 days left, 700 * 4 / 7 = 400.
		NextDay();
		NextDay();
		EngineLoop.RunFrame(0.02f);
		Assert.False(warning.component.isVisible);
		Assert.Equal(400f, economy.m_investments.m_buffer[fuel].value, 1);
		Assert.Equal(10u, economy.m_investments.m_buffer[fuel].m_playerOwnedShareCount);

		// When the days run out the company goes bankrupt and the shares are lost.
		for (int day = 0; day < 4; day++)
		{
			NextDay();
		}
		// The fourth day runs the days out: the shares are gone.
		Assert.Equal(0u, economy.m_investments.m_buffer[fuel].m_playerOwnedShareCount);
		// The value history starts over with one entry.
		Assert.Equal(1, economy.m_investments.m_buffer[fuel].allValues.Count);
	}

	[Fact]
	public void TheComparersOrderThePurchasableAndOwnedRows()
	{
		// The district keeps 1 hospital, so a milestone needing 2 is half done and D is locked
		// with some progress.
		SteamHelper.SetDLCOwned(SteamHelper.DLC.FinancialDistrictsDLC, true);
		Singleton<DistrictManager>.instance.m_districts.m_buffer[0].m_productionData.m_finalHospitalCount = 1;
		Singleton<VehicleManager>.instance.m_vehicleCount = 500;
		InvestmentMilestone half = Make<InvestmentMilestone>("TwoHospitals");
		half.m_type = InvestmentMilestone.InvestmentType.HealthSector;
		half.m_targetCount = 2;
		// The airplane milestone has no progress, so E ends the purchasable list.
		InvestmentMilestone none = Make<InvestmentMilestone>("Airport");
		none.m_type = InvestmentMilestone.InvestmentType.AirplanePassengers;
		none.m_targetCount = 100;
		// Prefabs are added out of name order, so the sort, not the load order, must produce the
		// lists.
		LoadLevel(null,
			c => Prefab<FuelCompanyAI>("B", c),
			c => Prefab<FuelCompanyAI>("E", c, ai => ai.GetComponent<InvestmentInfo>().m_unlockingMilestone = none),
			c => Prefab<FuelCompanyAI>("C", c, ai => ai.m_maximumShareCount = 0),
			c => Prefab<FuelCompanyAI>("D", c, ai => ai.GetComponent<InvestmentInfo>().m_unlockingMilestone = half),
			c => Prefab<FuelCompanyAI>("A", c));
		Investment[] buffer = Singleton<EconomyManager>.instance.m_investments.m_buffer;
		// E is bought through the AI while locked, so it is owned yet lacks its requirement and
		// leads the owned list.
		foreach (string owned in new[] { "B", "E", "A" })
		{
			byte id = IdOf(owned);
			buffer[id].Info.m_investmentAI.BuyShares(id, ref buffer[id], 1);
		}
		EconomyPanel panel = BuildEconomyPanel();
		BuildDialog<BuySellInvestmentPanel>(kBuySellSpec);
		panel.component.Show();
		// One frame after Show fills both lists.
		EngineLoop.RunFrame(0.02f);

		// Available first (buyable before sold out, then by name), then the locked by progress.
		Assert.Equal("A B C D E", Order(panel, "InvestmentsScrollablePanel"));
		// Owned: those out of requirements first, then by name.
		Assert.Equal("E A B", Order(panel, "OwnedInvestmentsScrollablePanel"));
	}

	private static string Order(EconomyPanel panel, string list)
	{
		List<string> names = new List<string>();
		foreach (UIComponent row in panel.component.Find(list).components)
		{
			// Each row's objectUserData is cast straight to byte, so a row without an id throws
			// here.
			names.Add(EconomyManager.instance.m_investments.m_buffer[(byte)row.objectUserData].Info.m_name);
		}
		return string.Join(" ", names);
	}

	// ---- the rules under them ----

	[Fact]
	public void BuyingIsCappedAndOnlyGainsCountAsProfit()
	{
		// The price becomes 500; the cap of 100 shares is set on the prefab.
		Singleton<VehicleManager>.instance.m_vehicleCount = 500;
		LoadLevel(null, c => Prefab<FuelCompanyAI>("Fuel", c, ai => ai.m_maximumShareCount = 100));
		EconomyManager economy = Singleton<EconomyManager>.instance;
		byte fuel = IdOf("Fuel");
		ref Investment data = ref economy.m_investments.m_buffer[fuel];
		InvestmentAI ai = data.Info.m_investmentAI;

		// 150 asked, 100 left to buy: 100 at 500 charged.
		Assert.Equal(50000, ai.BuyShares(fuel, ref data, 150));
		// 70000 - 50000 = 20000.
		Assert.Equal(20000, EconomyManager.playerMoney);
		// Nothing is left to buy, so nothing is charged.
		Assert.Equal(0, ai.BuyShares(fuel, ref data, 1));

		// At 400, selling 25 of 100 bought for 50000 loses 2500: paid 10000, no profit counted.
		Singleton<VehicleManager>.instance.m_vehicleCount = 400;
		NextDay();
		// The ref is bound again to the same buffer slot after the day's step.
		data = ref economy.m_investments.m_buffer[fuel];
		Assert.Equal(-2500, ai.CalculateSellingGainOrLoss(ref data, 25));
		// 25 * 400 = 10000 paid against 25 * 500 = 12500 cost, a loss of 2500.
		Assert.Equal(10000, ai.SellShares(fuel, ref data, 25));
		Settle();
		Assert.Equal(30000, EconomyManager.playerMoney);
		Assert.Equal(0, economy.moneyEarnedFromInvestments);
		// A loss adds no profit, and the spent money falls by the cost of the shares sold: 50000 -
		// 12500 = 37500.
		Assert.Equal(37500, data.m_playerSpentMoney);
		// Selling more than is owned sells what is owned.
		Assert.Equal(30000, ai.SellShares(fuel, ref data, 500));
		// The remaining 75 at 400 pay 30000, and the holding and what was spent on it both return
		// to 0.
		Assert.Equal(0u, data.m_playerOwnedShareCount);
		Assert.Equal(0, data.m_playerSpentMoney);
	}

	[Fact]
	public void LoansKeepToTheirSlotsUnlocksAndCash()
	{
		InvestmentMilestone locked = Make<InvestmentMilestone>("Locked");
		locked.m_type = InvestmentMilestone.InvestmentType.StockIsWorking;
		locked.m_targetCount = 1;
		LoadLevel(null);
		// The SecondLoan feature gets a milestone that never passes in this test, so slot 1 stays
		// locked.
		Singleton<UnlockManager>.instance.m_properties.m_FeatureMilestones[(int)UnlockManager.Feature.SecondLoan] = locked;
		EconomyManager economy = Singleton<EconomyManager>.instance;

		// Cash rises from 70000 to 80000, so the amounts passed here show at a hundredth in
		// playerMoney.
		Assert.True(Run(economy.TakeNewLoan(0, 1000000, 500, 52)));
		// The slot is taken, the second slot locked, a loan with no length refused.
		Assert.False(Run(economy.TakeNewLoan(0, 1000000, 500, 52)));
		Assert.False(Run(economy.TakeNewLoan(1, 1000000, 500, 52)));
		// A length of 0 weeks is refused even in the free slot 2.
		Assert.False(Run(economy.TakeNewLoan(2, 1000000, 500, 0)));
		Assert.Equal(1, economy.CountLoans());
		// Only the first loan changed the cash.
		Assert.Equal(80000, EconomyManager.playerMoney);

		// A week's payment: 1/52 of the amount rounded up plus 5 % of it.
		Singleton<SimulationManager>.instance.m_currentFrameIndex = 4095;
		// The week's step takes the payment: 1000000 / 52 = 19230.77, rounded up to 19231.
		economy.SimulationStep(1);
		economy.GetLoan(0, out EconomyManager.Loan loan);
		Assert.Equal(1000000 - 19231, loan.m_amountLeft);
		// The expense is the 19231 repayment plus 5 % of it truncated, 961.
		Assert.Equal(19231 + 961, economy.GetLoanExpenses());

		// Paying it all back needs the whole amount in cash.
		economy.FetchResource(EconomyManager.Resource.Construction, 7000000, ItemClass.Service.None, ItemClass.SubService.None);
		// After this fetch the cash no longer covers what is left on the loan, so paying it now
		// fails and the loan stays.
		Assert.False(Run(economy.PayLoanNow(0)));
		economy.AddResource(EconomyManager.Resource.RewardAmount, 2000000, ItemClass.Service.None, ItemClass.SubService.None);
		// After the 2000000 reward the cash covers it, and the slot is freed.
		Assert.True(Run(economy.PayLoanNow(0)));
		Assert.Equal(0, economy.CountLoans());
	}

	/// <summary>
	/// Drives the coroutine to its end on the calling thread and returns the last value it yielded,
	/// or false when it yields nothing.
	/// </summary>
	private static bool Run(IEnumerator<bool> action)
	{
		bool result = false;
		while (action.MoveNext())
		{
			result = action.Current;
		}
		return result;
	}
}
