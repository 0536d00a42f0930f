/*
 * Drives the game's info-view legends, the info-view button bars, the tutorial advisor, the guide
 * hints, the tutorials log and the soil panel through real frames, by building small named UI
 * trees under a fresh UIView. The constructor creates the view, gives every info mode its own
 * colours, forces the loading-complete flag and runs one frame so the property objects reach their
 * managers. Each test saves the singleton state it changes, switches modes or clicks buttons,
 * steps frames or real time, asserts on what the panels show, and restores the state in a finally
 * block. Dispose cancels running fades, resets the managers and destroys every made object
 * last-first.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using ColossalFramework;
using ColossalFramework.DataBinding;
using ColossalFramework.Globalization;
using ColossalFramework.UI;
using UnityEngine;
using Xunit;

// Info views and tutorial hints, driven through the panels as a level holds them.
[Collection("Leaves")]
public class InfoViewTests : IDisposable
{
	/// <summary>
	/// Every GameObject made through Make, in creation order; Dispose walks it backwards, so
	/// objects parented under the view are destroyed before the view.
	/// </summary>
	private readonly List<GameObject> m_made = new List<GameObject>();
	private readonly UIView m_view;
	/// <summary>
	/// Holds the loading-complete flag as it was before the constructor forced it to true, so
	/// Dispose can write it back.
	/// </summary>
	private readonly bool m_wasComplete;
	/// <summary>
	/// Lives as long as the fixture and is disposed as the last step of Dispose, after every made
	/// object is gone.
	/// </summary>
	private readonly HeldSimulation m_held = new HeldSimulation();

	public InfoViewTests()
	{
		m_view = Make("View").AddComponent<UIView>();
		// Captured before the overwrite on the next line; reading it afterwards would always give
		// true.
		m_wasComplete = Singleton<LoadingManager>.instance.m_loadingComplete;
		Singleton<LoadingManager>.instance.m_loadingComplete = true;
		InfoProperties info = Make("InfoProperties").AddComponent<InfoProperties>();
		// Forty entries cover every index the tests read, up to 39. Dividing by 64 keeps each
		// channel within 0..1 for those indices: mode 20, for example, gets the active colour
		// (0.3125, 0, 1, 1).
		info.m_modeProperties = new InfoProperties.ModeProperties[40];
		for (int i = 0; i < info.m_modeProperties.Length; i++)
		{
			// Each mode its own colours, so a legend that reads another mode's shows it.
			info.m_modeProperties[i] = new InfoProperties.ModeProperties { m_activeColor = new Color(i / 64f, 0f, 1f, 1f), m_negativeColor = new Color(0f, i / 64f, 0.5f, 1f), m_targetColor = new Color(1f, 0.5f, i / 64f, 1f) };
		}
		// Default coverage properties; Dispose clears the manager's reference to them again.
		Make("Coverage").AddComponent<CoverageProperties>();
		// The properties hand themselves to their managers through the loading queue, as a level's do.
		Frames(1);
	}

	public void Dispose()
	{
		// The fades the panels here start would run on after their panels are gone.
		foreach (string fade in new[] { "TutorialPanel", "TutorialPanelBlink", "TutorialAdvisorPanel", "DirtMeterAnimation" })
		{
			// Cancelled by name, since a fade still running after its panel is destroyed would
			// keep touching a dead object.
			ValueAnimator.Cancel(fade);
		}
		// The mode is cleared before the properties are dropped, so switching the mode doesn't
		// find the properties already null.
		Singleton<InfoManager>.instance.SetCurrentMode(InfoManager.InfoMode.None, InfoManager.SubInfoMode.Default);
		Singleton<InfoManager>.instance.m_properties = null;
		Singleton<CoverageManager>.instance.m_properties = null;
		Singleton<LoadingManager>.instance.m_loadingComplete = m_wasComplete;
		// The export-tab test sets this override, and a leftover value would carry into later
		// tests.
		ToolBase.OverrideInfoMode = false;
		for (int i = m_made.Count - 1; i >= 0; i--)
		{
			// DestroyImmediate tears the object down at once, rather than at the end of the frame,
			// so the next test starts with none of these objects left.
			UnityEngine.Object.DestroyImmediate(m_made[i]);
		}
		// Runs last, after the singletons are reset and the objects destroyed.
		m_held.Dispose();
	}

	/// <summary>
	/// Only objects made here are destroyed by Dispose; the level object in the legend test and the
	/// children built by Panel are not registered, so they are either destroyed with a parent or
	/// destroyed explicitly.
	/// </summary>
	private GameObject Make(string name)
	{
		GameObject go = new GameObject(name);
		m_made.Add(go);
		return go;
	}

	/// <summary>
	/// Maps the short kind prefix of a child spec to its UI component type; an unknown prefix makes
	/// Panel throw KeyNotFoundException.
	/// </summary>
	private static readonly Dictionary<string, Type> kKinds = new Dictionary<string, Type>
	{
		{ "L", typeof(UILabel) }, { "S", typeof(UISlider) }, { "P", typeof(UIPanel) }, { "Sp", typeof(UISprite) },
		{ "T", typeof(UITextureSprite) }, { "R", typeof(UIRadialChart) }, { "B", typeof(UIButton) },
		{ "Tab", typeof(UITabstrip) }, { "Txt", typeof(UITextField) }, { "Sc", typeof(UIScrollablePanel) }, { "Cb", typeof(UICheckBox) }, { "Bar", typeof(UIProgressBar) }, { "Sl", typeof(UISlicedSprite) },
	};

	// Builds a legend panel under the view with the named children it looks up: "Kind:Name", or
	// "Parent/Kind:Name" for a child of an earlier one.
	private T Panel<T>(string name, string children) where T : Component
	{
		return (T)Panel(typeof(T), name, children);
	}

	/// <summary>
	/// Splits the spec on spaces. In each entry the last path segment is "Kind:Name", and only the
	/// first segment is used as the parent, so nesting goes one level deep and a parent must appear
	/// earlier in the spec. For example, "ExportLegend/Sp:FishColor" adds a UISprite named
	/// FishColor under the ExportLegend panel. A repeated name replaces the dictionary entry, but
	/// both objects stay in the tree.
	/// </summary>
	private Component Panel(Type type, string name, string children)
	{
		GameObject go = Make(name);
		go.transform.SetParent(m_view.transform);
		UIPanel root = go.AddComponent<UIPanel>();
		Dictionary<string, UIComponent> built = new Dictionary<string, UIComponent>();
		foreach (string spec in children.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
		{
			string[] path = spec.Split('/');
			string[] kind = path[path.Length - 1].Split(':');
			GameObject child = new GameObject(kind[1]);
			// A parent name that hasn't been built yet throws KeyNotFoundException here.
			child.transform.SetParent(path.Length > 1 ? built[path[0]].transform : go.transform);
			built[kind[1]] = (UIComponent)child.AddComponent(kKinds[kind[0]]);
			if (built[kind[1]] is UITextureSprite gradient)
			{
				// Gives each gradient sprite a material of its own for the legend to set colours
				// on; the service-point check reads _ColorA back from the sprite's render
				// material.
				gradient.m_Material = new Material((Shader)null);
			}
		}
		// Starts hidden, so the visibility checks only pass once a mode switch shows the panel.
		root.Hide();
		// The legend component is added last, after all its named children exist, so the children
		// are already in place when Unity runs its Awake during AddComponent.
		return go.AddComponent(type);
	}

	private static void Frames(int count)
	{
		for (int i = 0; i < count; i++)
		{
			// Each frame advances 0.02 seconds of game time.
			EngineLoop.RunFrame(0.02f);
		}
	}

	/// <summary>
	/// The resource swatches that the import legend and the export legend both carry.
	/// </summary>
	private const string kLegend = "OilColor OreColor ForestryColor GoodsColor AgricultureColor MailColor";

	[Fact]
	public void EachInfoModeShowsItsPanelWithTheManagersFigures()
	{
		Panel<ElectricityInfoViewPanel>("ElectricityInfoViewPanel", "S:ElectricityMeter L:Consumption L:Production Sp:ColorActive Sp:ColorInactive Sp:ColorConnected Sp:ColorDisconnected");
		Panel<TrafficInfoViewPanel>("TrafficInfoViewPanel", "S:TrafficFlowMeter L:TrafficFlow T:Gradient");
		string legends = "P:ImportLegend P:ExportLegend ExportLegend/Sp:FishColor";
		foreach (string colour in kLegend.Split(' '))
		{
			// Each colour is added once under the import legend and once under the export legend;
			// with repeated names, Find must be scoped to the right panel.
			legends += " ImportLegend/Sp:" + colour + " ExportLegend/Sp:" + colour;
		}
		Panel<OutsideConnectionsInfoViewPanel>("OutsideConnectionsInfoViewPanel", "Tab:Tabstrip Tabstrip/B:Import Tabstrip/B:Export L:ImportTotal R:ImportChart L:ExportTotal R:ExportChart P:ResourceLegendMail2 P:ResourceLegendMail P:ResourceLegendFish " + legends);
		TransferProperties transfer = Make("Transfer").AddComponent<TransferProperties>();
		// 128 resource colours, all left at their default value.
		transfer.m_resourceColors = new Color[128];
		// One frame hands the transfer properties on, before any mode is switched.
		Frames(1);

		DistrictManager districts = Singleton<DistrictManager>.instance;
		// Kept so the finally block can put the first district back after its figures are changed.
		District city = districts.m_districts.m_buffer[0];
		districts.m_districts.m_buffer[0].m_productionData.m_finalElectricityCapacity = 250;
		// Half the capacity of 250 is used, 125 / 250, which the meter below shows as 50.
		districts.m_districts.m_buffer[0].m_residentialConsumption.m_finalElectricityConsumption = 125;
		districts.m_districts.m_buffer[0].m_importData.m_averageOil = 1000;
		districts.m_districts.m_buffer[0].m_importData.m_averageOre = 3000;
		Singleton<VehicleManager>.instance.m_lastTrafficFlow = 73;
		try
		{
			InfoManager infoManager = Singleton<InfoManager>.instance;
			// A mode switch is applied on a later frame, so two frames follow each switch before
			// anything is checked.
			infoManager.SetCurrentMode(InfoManager.InfoMode.Electricity, InfoManager.SubInfoMode.Default);
			Frames(2);
			Assert.True(UIView.Find("ElectricityInfoViewPanel").isVisible);
			// 2000 used of 4000 made.
			Assert.Equal(50f, UIView.Find<UISlider>("ElectricityMeter").value);

			infoManager.SetCurrentMode(InfoManager.InfoMode.Traffic, InfoManager.SubInfoMode.Default);
			Frames(2);
			Assert.False(UIView.Find("ElectricityInfoViewPanel").isVisible);
			Assert.True(UIView.Find("TrafficInfoViewPanel").isVisible);
			// The meter shows the vehicle manager's last flow value of 73 unchanged.
			Assert.Equal(73f, UIView.Find<UISlider>("TrafficFlowMeter").value);

			infoManager.SetCurrentMode(InfoManager.InfoMode.Connections, InfoManager.SubInfoMode.Default);
			Frames(2);
			Assert.False(UIView.Find("TrafficInfoViewPanel").isVisible);
			// Oil 10 and ore 30 of 40 imported: a quarter and three quarters of the chart.
			UIRadialChart imports = UIView.Find<UIRadialChart>("ImportChart");
			// The chart's end values are cumulative: oil's share ends at 0.25 and ore's three
			// quarters ends at 1.
			Assert.Equal(0.25f, imports.GetSlice(0).endValue, 3);
			Assert.Equal(1f, imports.GetSlice(1).endValue, 3);

			// The export tab switches the view's sub-mode.
			UIView.Find<UITabstrip>("Tabstrip").selectedIndex = 1;
			// Selecting the tab sets the next sub-mode and the tool override at once, before any
			// frame has run.
			Assert.Equal(InfoManager.SubInfoMode.Export, infoManager.NextSubMode);
			Assert.True(ToolBase.OverrideInfoMode);
			Frames(1);
			// After the frame applies the sub-mode, the tab stays on export rather than being
			// reset.
			Assert.Equal(1, UIView.Find<UITabstrip>("Tabstrip").selectedIndex);
		}
		finally
		{
			districts.m_districts.m_buffer[0] = city;
			// The flow is set back to 100 after the test.
			Singleton<VehicleManager>.instance.m_lastTrafficFlow = 100;
		}
	}

	// The named children of a row of counts: "<Mode>Citizens <Mode>Tourists", a legend with its
	// swatches and a background, for each mode.
	private static string Rows(string modes)
	{
		// For the mode "Bus" this adds L:BusCitizens, L:BusTourists, P:BusLegend with ColorActive
		// and ColorInactive sprites under it, and P:BusBackground. The swatch names repeat for
		// every mode, but each swatch sits under its own legend.
		string spec = "L:TotalCitizens L:TotalTourists";
		foreach (string mode in modes.Split(' '))
		{
			spec += " L:" + mode + "Citizens L:" + mode + "Tourists P:" + mode + "Legend " + mode + "Legend/Sp:ColorActive " + mode + "Legend/Sp:ColorInactive P:" + mode + "Background";
		}
		return spec;
	}

	private static Color32 Swatch(string panel, string name)
	{
		// Searches within the named panel, since many panels have a child called ColorActive and a
		// view-wide Find could return another panel's swatch.
		return UIView.Find(panel).Find<UISprite>(name).color;
	}

	[Fact]
	public void EveryOtherInfoModeShowsItsLegendReadingItsManager()
	{
		InfoProperties info = Singleton<InfoManager>.instance.m_properties;
		ImmaterialResourceManager immaterial = Singleton<ImmaterialResourceManager>.instance;
		// Reads the manager's private totals array by reflection; it is changed in place and
		// copied back from the clone in the finally block.
		int[] totals = (int[])typeof(ImmaterialResourceManager).GetField("m_totalFinalResources", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(immaterial);
		PathVisualizer paths = Singleton<NetManager>.instance.PathVisualizer;
		bool trucks = paths.showTrucks;
		int[] savedTotals = (int[])totals.Clone();
		TransportManager transport = Singleton<TransportManager>.instance;
		// A copy of the passenger array taken before slots 0, 4, 10 and 16 are changed; Array.Copy
		// puts it back in the finally block.
		TransportPassengerData[] savedPassengers = (TransportPassengerData[])transport.m_passengers.Clone();
		NaturalResourceManager resources = Singleton<NaturalResourceManager>.instance;
		// GetValue returns a boxed copy when the element is a value type, so a changed cell must
		// be stored back with SetValue, as the later steps do.
		Array cells = (Array)typeof(NaturalResourceManager).GetField("m_naturalResources", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(resources);
		object savedCell = cells.GetValue(0);
		DistrictManager districts = Singleton<DistrictManager>.instance;
		District city = districts.m_districts.m_buffer[0];
		TransportProperties savedTransport = transport.m_properties;
		NaturalResourceProperties savedResources = resources.m_properties;
		ZoneProperties savedZones = Singleton<ZoneManager>.instance.m_properties;
		// The level's properties, handed on through the loading queue.
		GameObject level = new GameObject("LevelProperties");
		level.AddComponent<TransportProperties>();
		// A colour no default would have, which the fishing check compares with the ColorDeepStill
		// swatch.
		level.AddComponent<NaturalResourceProperties>().m_fishColorDeepStill = new Color(0.25f, 0.5f, 0.75f, 1f);
		level.AddComponent<ZoneProperties>().m_zoneColors = new Color[8];

		const string kTransport = "Bus Trolleybus Metro Train Ship Plane Taxi Tram Monorail CableCar";
		string transportSpec = Rows(kTransport) + " P:TrolleybusPanel P:TramPanel P:MonorailPanel P:CableCarPanel P:TaxiPanel";
		foreach (string button in "Bus Trolleybus Tram Metro Train Ship Plane Monorail".Split(' '))
		{
			transportSpec += " B:" + button + "Detail";
		}
		string resourceSpec = "Sp:OilColor Sp:OreColor Sp:ForestColor Sp:FertileLandColor";
		foreach (string entry in new[] { "EntryOil", "EntryOre", "EntryForest", "EntryFertileLand" })
		{
			resourceSpec += " P:" + entry + " " + entry + "/L:Amount " + entry + "/L:Used " + entry + "/Sl:Sprite";
		}
		const string kTabs = "Tab:Tabstrip Tabstrip/B:Tab0 Tabstrip/B:Tab1";
		const string kSwatches = " Sp:ColorActive Sp:ColorInactive";
		// Reads the active colour the constructor gave a mode index; the Color result converts
		// implicitly to Color32 so it can be compared with a sprite's colour.
		Func<int, Color32> active = mode => info.m_modeProperties[mode].m_activeColor;
		// Mode -> legend -> the figure it shows from its manager.
		var views = new (InfoManager.InfoMode mode, InfoManager.SubInfoMode subMode, Type panel, string children, Action check)[]
		{
			(InfoManager.InfoMode.Water, InfoManager.SubInfoMode.Default, typeof(WaterInfoViewPanel),
				"S:WaterMeter S:SewageMeter Bar:TankMeter L:WaterProduction L:WaterConsumption L:SewageCapacity L:SewageAccumulation P:PanelTankMeter P:PanelTankValues L:TankValues Sp:ColorActiveB Sp:ColorInactiveB Sp:ColorWaterAndSewage Sp:ColorWaterOnly Sp:ColorNoWaterAndSewage Sl:SewageSprite Sl:WaterSprite Sl:TankSprite" + kSwatches,
				() => Assert.Equal(25f, UIView.Find<UISlider>("WaterMeter").value)),
			(InfoManager.InfoMode.NoisePollution, InfoManager.SubInfoMode.Default, typeof(NoisePollutionInfoViewPanel),
				"S:NoisePollutionBar NoisePollutionBar/T:Background L:NoisePollutionLabel T:Gradient",
				() => Assert.Equal(42f, UIView.Find<UISlider>("NoisePollutionBar").value)),
			(InfoManager.InfoMode.Transport, InfoManager.SubInfoMode.Default, typeof(PublicTransportInfoViewPanel), transportSpec,
				() =>
				{
					// Slot 0 was given 7 resident passengers.
					Assert.Equal("7", UIView.Find("PublicTransportInfoViewPanel").Find<UILabel>("BusCitizens").text);
					// Planes count both of their transport slots.
					Assert.Equal("5", UIView.Find("PublicTransportInfoViewPanel").Find<UILabel>("PlaneCitizens").text);
					// The total is 7 bus passengers plus the 5 plane passengers; the 4
					// walking-tour passengers in slot 10 are not counted in it.
					Assert.Equal("12", UIView.Find("PublicTransportInfoViewPanel").Find<UILabel>("TotalCitizens").text);
				}),
			(InfoManager.InfoMode.NaturalResources, InfoManager.SubInfoMode.Default, typeof(NaturalResourcesInfoViewPanel), resourceSpec,
				() =>
				{
					// The expected text comes from the same manager calculation made after the
					// cell's oil was set to 9, rather than from a fixed number.
					resources.CalculateUnlockedResources(out uint ore, out uint oil, out uint forest, out uint fertility, out uint other);
					Assert.Equal(oil.ToString(), UIView.Find("EntryOil").Find<UILabel>("Amount").text);
				}),
			(InfoManager.InfoMode.BuildingLevel, InfoManager.SubInfoMode.Default, typeof(LevelsInfoViewPanel),
				"R:ResidentialChart R:CommercialChart R:OfficesChart R:IndustrialChart T:ResidentialGradient T:CommercialGradient T:OfficesGradient T:IndustrialGradient",
				() => Assert.Equal(0.25f, UIView.Find<UIRadialChart>("ResidentialChart").GetSlice(0).endValue, 3)),
			(InfoManager.InfoMode.FireSafety, InfoManager.SubInfoMode.Default, typeof(FireSafetyInfoViewPanel),
				"S:SafetyMeter T:RateGradient T:CoverageGradient T:SafetyGradient L:SafetyLabel" + kSwatches,
				() => Assert.Equal(30f, UIView.Find<UISlider>("SafetyMeter").value)),
			(InfoManager.InfoMode.Entertainment, InfoManager.SubInfoMode.Default, typeof(EntertainmentInfoViewPanel),
				"P:LegendParks L:BuildingLabel Tab:Tabstrip Tabstrip/B:ParkNPlazas Tabstrip/B:UniqueBuildings Tabstrip/B:Parks Tabstrip/B:Libraries Tabstrip/B:SportArenas T:RateGradient" + kSwatches,
				() => Assert.Equal(active(20), Swatch("EntertainmentInfoViewPanel", "ColorActive"))),
			(InfoManager.InfoMode.Snow, InfoManager.SubInfoMode.WaterPower, typeof(RoadSnowInfoViewPanel),
				kTabs + " T:CoverageGradient T:ConditionGradient" + kSwatches,
				() =>
				{
					Assert.Equal(active(24), Swatch("RoadSnowInfoViewPanel", "ColorActive"));
					// The WaterPower sub-mode passed for this view is expected to select its
					// second tab.
					Assert.Equal(1, UIView.Find("RoadSnowInfoViewPanel").Find<UITabstrip>("Tabstrip").selectedIndex);
				}),
			(InfoManager.InfoMode.EscapeRoutes, InfoManager.SubInfoMode.Default, typeof(EscapeRoutesInfoViewPanel),
				"T:CoverageGradient L:Label Sp:ColorEvacuated" + kSwatches,
				() => Assert.Equal((Color32)info.m_modeProperties[25].m_negativeColor, Swatch("EscapeRoutesInfoViewPanel", "ColorEvacuated"))),
			(InfoManager.InfoMode.TrafficRoutes, InfoManager.SubInfoMode.WaterPower, typeof(TrafficRoutesInfoViewPanel),
				kTabs + " Cb:CheckboxPedestrians Cb:CheckboxCyclists Cb:CheckboxPirateVehicles Cb:CheckboxPublicTransport Cb:CheckboxTrucks Cb:CheckboxCityServiceVehicles B:Routes B:AdjustRoadFeature",
				() =>
				{
					Assert.Equal(1, UIView.Find("TrafficRoutesInfoViewPanel").Find<UITabstrip>("Tabstrip").selectedIndex);
					// Unchecking the box writes through to the path visualizer at once, without a
					// frame; the finally block restores showTrucks.
					UIView.Find<UICheckBox>("CheckboxTrucks").isChecked = false;
					Assert.False(Singleton<NetManager>.instance.PathVisualizer.showTrucks);
				}),
			(InfoManager.InfoMode.Tours, InfoManager.SubInfoMode.Default, typeof(ToursInfoViewPanel),
				Rows("WalkingTour SightseeingBus Balloon") + " B:WalkingTourDetail B:SightseeingBusDetail T:Gradient",
				() => Assert.Equal("4", UIView.Find("ToursInfoViewPanel").Find<UILabel>("WalkingTourCitizens").text)),
			(InfoManager.InfoMode.ParkMaintenance, InfoManager.SubInfoMode.Default, typeof(ParkMaintenanceInfoViewPanel),
				"T:CoverageGradient T:ConditionGradient" + kSwatches,
				() => Assert.Equal(active(33), Swatch("ParkMaintenanceInfoViewPanel", "ColorActive"))),
			(InfoManager.InfoMode.Tourism, InfoManager.SubInfoMode.Default, typeof(TourismInfoViewPanel),
				kTabs + " L:ExchangeStudentChartTitle R:ExchangeStudentChart P:ExchangeStudentData L:TouristsTotal R:TouristWealthChart S:AttractivenessMeter L:AttractivenessValue T:TourismGradient T:AttractivenessGradient T:CityAttractivenessGradient",
				() =>
				{
					// Tourists of the three wealth levels 1, 1 and 2.
					UIRadialChart wealth = UIView.Find<UIRadialChart>("TouristWealthChart");
					// Wealth counts of 1, 1 and 2 out of 4 give cumulative ends of 0.25 and 0.5.
					Assert.Equal(0.25f, wealth.GetSlice(0).endValue, 2);
					Assert.Equal(0.5f, wealth.GetSlice(1).endValue, 2);
				}),
			(InfoManager.InfoMode.Fishing, InfoManager.SubInfoMode.Default, typeof(FishingInfoViewPanel),
				"Sp:ColorDeepFlowing Sp:ColorDeepStill Sp:ColorShallowFlowing Sp:ColorShallowStill P:FishTypeRow T:Gradient" + kSwatches,
				() => Assert.Equal((Color32)new Color(0.25f, 0.5f, 0.75f, 1f), Swatch("FishingInfoViewPanel", "ColorDeepStill"))),
			(InfoManager.InfoMode.ServicePoint, InfoManager.SubInfoMode.Default, typeof(ServicePointInfoViewPanel), "T:Gradient",
				() => Assert.Equal(info.m_modeProperties[38].m_targetColor, UIView.Find("ServicePointInfoViewPanel").Find<UITextureSprite>("Gradient").renderMaterial.GetColor("_ColorA"))),
			(InfoManager.InfoMode.Financial, InfoManager.SubInfoMode.Default, typeof(FinancialInfoViewPanel),
				kTabs + " L:StockExchangeLow L:StockExchangeHigh T:StockExchangeGradient T:BankGradient Sp:ColorStockExchangeActive Sp:ColorStockExchangeInactive Sp:ColorBankActive Sp:ColorBankInactive",
				() => Assert.Equal(active(39), Swatch("FinancialInfoViewPanel", "ColorBankActive"))),
		};
		foreach (var view in views)
		{
			// All legends are built up front, so every switch also shows that the previous legend
			// is hidden.
			Panel(view.panel, view.panel.Name, view.children);
		}
		try
		{
			Frames(1);
			// Water capacity 100 and consumption 25 give the 25 the water meter check expects.
			districts.m_districts.m_buffer[0].m_productionData.m_finalWaterCapacity = 100;
			districts.m_districts.m_buffer[0].m_residentialConsumption.m_finalWaterConsumption = 25;
			districts.m_districts.m_buffer[0].m_residentialData.m_finalLevel1 = 1;
			districts.m_districts.m_buffer[0].m_residentialData.m_finalLevel2 = 3;
			districts.m_districts.m_buffer[0].m_tourist1Data.m_averageCount = 1;
			districts.m_districts.m_buffer[0].m_tourist2Data.m_averageCount = 1;
			districts.m_districts.m_buffer[0].m_tourist3Data.m_averageCount = 2;
			// The noise and fire totals of 42 and 30 are read directly by the noise bar and the
			// safety meter.
			totals[(int)ImmaterialResourceManager.Resource.NoisePollution] = 42;
			totals[(int)ImmaterialResourceManager.Resource.FireHazard] = 30;
			transport.m_passengers[0].m_residentPassengers.m_averageCount = 7;
			// Slots 4 and 16 hold 2 and 3, which together make the 5 expected for planes.
			transport.m_passengers[4].m_residentPassengers.m_averageCount = 2;
			transport.m_passengers[16].m_residentPassengers.m_averageCount = 3;
			transport.m_passengers[10].m_residentPassengers.m_averageCount = 4;
			object cell = cells.GetValue(0);
			cell.GetType().GetField("m_oil").SetValue(cell, (byte)9);
			cells.SetValue(cell, 0);

			InfoManager infoManager = Singleton<InfoManager>.instance;
			string last = null;
			foreach (var view in views)
			{
				infoManager.SetCurrentMode(view.mode, view.subMode);
				// Two frames let a switch queued by SetCurrentMode take effect, and let the old
				// legend hide and the new one show.
				Frames(2);
				Assert.True(UIView.Find(view.panel.Name).isVisible, view.panel.Name);
				if (last != null)
				{
					// The previous legend's name is passed as the assertion message, so a failure
					// names the panel that stayed open.
					Assert.False(UIView.Find(last).isVisible, last);
				}
				view.check();
				last = view.panel.Name;
			}
			// New properties reset the view to none and close the open legend.
			infoManager.InitializeProperties(info);
			// Called with the same properties object; the reset alone is enough to close the last
			// legend.
			Assert.False(UIView.Find(last).isVisible);
		}
		finally
		{
			// Destroying the level object first keeps its property components from being handed on
			// again once the managers get their earlier properties back.
			UnityEngine.Object.DestroyImmediate(level);
			transport.m_properties = savedTransport;
			resources.m_properties = savedResources;
			Singleton<ZoneManager>.instance.m_properties = savedZones;
			districts.m_districts.m_buffer[0] = city;
			// Copies the cloned totals back into the manager's own array, because the reflected
			// reference is the live array.
			Array.Copy(savedTotals, totals, totals.Length);
			Array.Copy(savedPassengers, transport.m_passengers, savedPassengers.Length);
			cells.SetValue(savedCell, 0);
			paths.showTrucks = trucks;
		}
	}

	// The advisor beside the toolbar, with the named children it looks up.
	private TutorialAdvisorPanel Advisor()
	{
		// The toolbar holds a TSContainer panel and an AdvisorButton, created here for the advisor
		// to look up by name.
		UIPanel bar = Make("TSBar").AddComponent<UIPanel>();
		bar.transform.SetParent(m_view.transform);
		new GameObject("TSContainer").AddComponent<UIPanel>().transform.SetParent(bar.transform);
		UIMultiStateButton trigger = new GameObject("AdvisorButton").AddComponent<UIMultiStateButton>();
		trigger.transform.SetParent(bar.transform);
		// Off and on.
		trigger.foregroundSprites[1].normal = "AdvisorOn";
		TutorialAdvisorPanel advisor = (TutorialAdvisorPanel)Panel(typeof(TutorialAdvisorPanel), "TutorialAdvisorPanel", "L:Title Sp:Icon L:Text Sp:Sprite");
		// Both location helpers point at one placeholder transform, whatever the screen aspect.
		advisor.m_LocationHelperOthers = advisor.m_LocationHelper169 = Make("AdvisorPlace").transform;
		// A world panel test leaves its relocation fade running on a panel it destroyed, which
		// stops every later fade.
		ValueAnimator.Cancel("Relocating");
		// One frame lets the advisor settle before a test uses it.
		Frames(1);
		return advisor;
	}

	private static void Seconds(float seconds)
	{
		// Runs frames of 0.1 seconds while the running sum stays at or below the limit; for one
		// second that is ten or eleven frames, depending on how the float sum rounds.
		for (float waited = 0f; waited <= seconds; waited += 0.1f)
		{
			EngineLoop.RunFrame(0.1f);
		}
	}

	[Fact]
	public void AnInfoViewButtonSwitchesTheModeAndBringsItsAdvisorHintOnce()
	{
		InfoManager infoManager = Singleton<InfoManager>.instance;
		SimulationManager simulation = Singleton<SimulationManager>.instance;
		SimulationMetaData metaData = simulation.m_metaData;
		// The private list of available views is saved by reflection, because the metadata step
		// below replaces it.
		System.Reflection.FieldInfo available = typeof(InfoManager).GetField("m_availableInfoViews", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
		object savedAvailable = available.GetValue(infoManager);
		// Deleting the setting before the test makes it start from its default of true, and the
		// first click is expected to turn it false.
		SavedBool hint = new SavedBool("InfoViewWater", Settings.userGameState, true, true);
		hint.Delete();
		GameObject templates = Make("ButtonTemplates");
		templates.AddComponent<UITemplateManager>();
		// The button bar makes its buttons from this template; the finally block clears the
		// instances it made.
		GameObject template = new GameObject("InfoViewButtonTemplate");
		template.transform.SetParent(templates.transform);
		template.AddComponent<UIButton>();
		TutorialAdvisorPanel advisor = Advisor();
		try
		{
			// The city's metadata names the views it offers.
			simulation.m_metaData = new SimulationMetaData { m_environment = "Sunny" };
			// The private handler is invoked directly so the available views are worked out again
			// from the new metadata.
			typeof(InfoManager).GetMethod("OnMetaDataReady", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(infoManager, null);
			GameObject go = Make("InfoViewsPanel");
			go.transform.SetParent(m_view.transform);
			go.AddComponent<UIPanel>();
			UIPanel container = new GameObject("Container").AddComponent<UIPanel>();
			container.transform.SetParent(go.transform);
			GameInfoViewsPanel panel = go.AddComponent<GameInfoViewsPanel>();
			panel.m_ChildContainer = container;
			panel.m_RootContainer = go.GetComponent<UIPanel>();
			// Builds one button per available view into the container.
			panel.RefreshPanel();
			// The base class's private OnClick is bound to this panel instance and attached to
			// each button, as the scene would do.
			MouseEventHandler onClick = (MouseEventHandler)Delegate.CreateDelegate(typeof(MouseEventHandler), panel, typeof(InfoViewsPanel).GetMethod("OnClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance));
			foreach (UIComponent button in container.components)
			{
				button.eventClick += onClick;
			}
			// Views of add-ons not owned get no button.
			Assert.Null(container.Find("Fishing"));
			UIButton water = container.Find<UIButton>("Water");
			// The click only sets the next mode; the asserts read NextMode, not CurrentMode.
			water.SimulateClick();
			Assert.Equal(InfoManager.InfoMode.Water, infoManager.NextMode);
			Assert.True(advisor.isVisible);
			// The advisor's title is the localized string for the view's hint key.
			Assert.Equal(Locale.Get("TUTORIAL_ADVISER_TITLE", "InfoViewWater"), UIView.Find("TutorialAdvisorPanel").Find<UILabel>("Title").text);
			Assert.False(hint.value);

			// Closed, the hint no longer pops up when the view is chosen again.
			advisor.OnClose();
			// A second of frames lets the closing fade finish before visibility is checked.
			Seconds(1f);
			Assert.False(advisor.isVisible);
			water.SimulateClick();
			// Clicking the chosen view again turns the mode off, and a third click turns it back
			// on.
			Assert.Equal(InfoManager.InfoMode.None, infoManager.NextMode);
			water.SimulateClick();
			Assert.Equal(InfoManager.InfoMode.Water, infoManager.NextMode);
			// The hint was already shown and its setting is now false, so the advisor stays
			// closed.
			Assert.False(advisor.isVisible);
		}
		finally
		{
			UITemplateManager.ClearInstances("InfoViewButtonTemplate", true);
			hint.Delete();
			simulation.m_metaData = metaData;
			// The saved list is put back, undoing the list built from the test metadata.
			available.SetValue(infoManager, savedAvailable);
		}
	}

	[Fact]
	public void TheAdvisorHidesItselfOnceItsTimeoutHasPassed()
	{
		TutorialAdvisorPanel advisor = Advisor();
		// The timeout runs on the real clock.
		advisor.Show("Welcome", "ToolbarIconZoomOutGlobe", TutorialAdvisorPanel.GetSpriteName("Welcome"), 0.5f);
		Frames(1);
		Assert.True(advisor.isOpen);
		// While the advisor is open, the toolbar button shows its "on" state.
		Assert.Equal(1, UIView.Find<UIMultiStateButton>("AdvisorButton").activeStateIndex);
		// Sleeping 600 ms of real time passes the 0.5-second timeout; the second of frames that
		// follows lets the advisor hide and fade out.
		Thread.Sleep(600);
		Seconds(1f);
		Assert.False(advisor.isVisible);
		// Once the advisor is hidden, the button is back in its "off" state.
		Assert.Equal(0, UIView.Find<UIMultiStateButton>("AdvisorButton").activeStateIndex);
	}

	[Fact]
	public void AChosenViewIsAppliedOnTheFrameAfterItsCoverageIsReady()
	{
		InfoManager infoManager = Singleton<InfoManager>.instance;
		CoverageManager coverage = Singleton<CoverageManager>.instance;
		try
		{
			infoManager.SetCurrentMode(InfoManager.InfoMode.Health, InfoManager.SubInfoMode.Default);
			Frames(1);
			// The simulation is held: the health coverage is not worked out yet.
			Assert.Equal(InfoManager.InfoMode.None, infoManager.CurrentMode);
			// One coverage step works out the coverage; the mode is applied on the next frame.
			coverage.SimulationStep(1);
			Frames(1);
			Assert.Equal(InfoManager.InfoMode.Health, infoManager.CurrentMode);
		}
		finally
		{
			// The reset also needs a coverage step and a frame, so the next test starts with no
			// mode applied.
			infoManager.SetCurrentMode(InfoManager.InfoMode.None, InfoManager.SubInfoMode.Default);
			coverage.SimulationStep(1);
			Frames(1);
		}
	}

	[Fact]
	public void BuyingSoilChargesTheCityThroughTheSimulation()
	{
		TerrainHeightInfoViewPanel panel = Panel<TerrainHeightInfoViewPanel>("TerrainHeightInfoViewPanel", "Sp:LoadingBuy Sp:LoadingDispose B:BuyDirt B:DisposeDirt T:Gradient Bar:DirtMeter L:DirtAvailability");
		// Both buttons share one tooltip panel so their tooltip code has a box to use.
		UIView.Find<UIButton>("BuyDirt").tooltipBox = UIView.Find<UIButton>("DisposeDirt").tooltipBox = Make("Tooltip").AddComponent<UIPanel>();
		TerrainManager terrain = Singleton<TerrainManager>.instance;
		EconomyManager economy = Singleton<EconomyManager>.instance;
		int dirt = terrain.DirtBuffer;
		// With an empty buffer there is room to buy soil but nothing to dispose of, which the two
		// enabled checks below expect.
		terrain.DirtBuffer = 0;
		System.Reflection.FieldInfo cashField = typeof(EconomyManager).GetField("m_cashAmount", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
		long saved = (long)cashField.GetValue(economy);
		// Cash is set by reflection to 100,000,000 so the purchase can be paid for, and the exact
		// charge can be read back.
		cashField.SetValue(economy, 100000000L);
		try
		{
			Singleton<InfoManager>.instance.SetCurrentMode(InfoManager.InfoMode.TerrainHeight, InfoManager.SubInfoMode.Default);
			Frames(2);
			Assert.True(UIView.Find<UIButton>("BuyDirt").isEnabled);
			Assert.False(UIView.Find<UIButton>("DisposeDirt").isEnabled);
			int price;
			int target;
			// Reads the price and the buffer level a purchase will reach, before buying.
			terrain.GetBuySoilPrice(out price, out target);
			panel.OnBuyDirt();
			// The purchase is not applied at once, so the buffer is polled for up to 200 waits of
			// 5 ms.
			for (int i = 0; i < 200 && terrain.DirtBuffer != target; i++)
			{
				Thread.Sleep(5);
			}
			Assert.Equal(target, terrain.DirtBuffer);
			Assert.True(price > 0);
			// Exactly the quoted price is taken from the cash.
			Assert.Equal(100000000L - price, (long)cashField.GetValue(economy));
		}
		finally
		{
			terrain.DirtBuffer = dirt;
			// The buffer and the cash are put back even if an assert fails.
			cashField.SetValue(economy, saved);
		}
	}

	[Fact]
	public void TutorialsLogListsTheHintsShownFromTheGuideFields()
	{
		GuideController guides = Make("Guides").AddComponent<GuideController>();
		// The controller's guide fields give the names the log shows for each guide.
		guides.m_cameraNotZoomed = new GuideInfo { m_name = "CameraNotZoomed" };
		guides.m_infoviewNotUsed = new GuideInfo { m_name = "InfoviewNotUsed" };
		GuideManager guideManager = Singleton<GuideManager>.instance;
		GenericGuide zoomed = guideManager.m_cameraNotZoomed;
		GenericGuide infoview = guideManager.m_infoviewNotUsed;
		// A display count of 1 marks this guide as shown once; the other guide keeps its default
		// and is not shown.
		guideManager.m_cameraNotZoomed = new GenericGuide { m_displayCount = 1 };
		guideManager.m_infoviewNotUsed = new GenericGuide();

		UITextureAtlas atlas = ScriptableObject.CreateInstance<UITextureAtlas>();
		GameObject templates = Make("Templates");
		templates.AddComponent<UITemplateManager>();
		GameObject row = new GameObject("TutorialLogEntry");
		row.transform.SetParent(templates.transform);
		row.AddComponent<UIPanel>();
		foreach (string name in new[] { "ButtonClickableArea", "ButtonSprite" })
		{
			GameObject button = new GameObject(name);
			button.transform.SetParent(row.transform);
			button.AddComponent<UIButton>().atlas = atlas;
		}
		new GameObject("Label").transform.SetParent(row.transform);
		// A wide label, so an entry's text is not shortened.
		row.transform.Find("Label").gameObject.AddComponent<UILabel>().width = 2000f;
		row.AddComponent<TutorialLogEntryTemplate>();

		Panel<TutorialsLogPanel>("TutorialsLogPanel", "P:PanelInfo P:PanelInfoWrapper Sp:AdvisorSprite L:LabelTitle L:LabelDescription Txt:TextFieldSearch Tab:Tabstrip Tabstrip/B:All Tabstrip/B:Services Tabstrip/B:Planning Tabstrip/B:Transport Tabstrip/B:Interface Sc:ScrollablePanel");
		UIView.Find<UISprite>("AdvisorSprite").atlas = atlas;
		// The title is wide at first; it is narrowed later to test the ellipsis.
		UIView.Find<UILabel>("LabelTitle").width = 2000f;
		try
		{
			Frames(1);
			// The panel is shown through the view's library, and the frame after it lets the list
			// be built from the templates.
			UIView.library.Show("TutorialsLogPanel");
			Frames(1);
			UIScrollablePanel list = UIView.Find<UIScrollablePanel>("ScrollablePanel");
			// Only the hint that was displayed is listed, with the categories of its field.
			Assert.Single(list.components);
			TutorialsLogPanel.GuideInfoEntry entry = list.components[0].GetComponent<TutorialLogEntryTemplate>().GetGuideInfoEntry();
			Assert.Equal(GuideInfo.Categories.Interface, entry.m_categories);
			// The advisor sprite name is the guide name followed by "TutorialLogImage".
			Assert.Equal("CameraNotZoomedTutorialLogImage", entry.GetAdvisorSprite());
			// The interface tab shows, the tabs of unused categories don't.
			Assert.True(UIView.Find("Interface").isVisible);
			Assert.False(UIView.Find("Transport").isVisible);
			// A title label narrower than its first characters shows only the ellipsis.
			UIView.Find<UILabel>("LabelTitle").width = 1f;
			// Clicking the entry writes its title into the title label, which is now only 1 unit
			// wide.
			list.components[0].Find<UIButton>("ButtonClickableArea").SimulateClick();
			Assert.Equal("...", UIView.Find<UILabel>("LabelTitle").text);
		}
		finally
		{
			// Clears the rows made from the template and puts back the guide manager's guides.
			UITemplateManager.ClearInstances("TutorialLogEntry", true);
			guideManager.m_cameraNotZoomed = zoomed;
			guideManager.m_infoviewNotUsed = infoview;
			UnityEngine.Object.DestroyImmediate(atlas);
		}
	}

	[Fact]
	public void MapEditorInfoViewButtonsSwitchTheModeAndShowItsPanel()
	{
		GameObject templates = Make("ButtonTemplates");
		templates.AddComponent<UITemplateManager>();
		GameObject template = new GameObject("InfoViewButtonTemplate");
		template.transform.SetParent(templates.transform);
		template.AddComponent<UIButton>();
		// The wind legend is built before the button bar, so the click can show it.
		Panel<WindInfoViewPanel>("WindInfoViewPanel", "T:Gradient T:StrengthGradient");
		GameObject go = Make("MapEditorInfoViewsPanel");
		go.transform.SetParent(m_view.transform);
		go.AddComponent<UIPanel>();
		UIPanel container = new GameObject("Container").AddComponent<UIPanel>();
		container.transform.SetParent(go.transform);
		MapEditorInfoViewsPanel panel = go.AddComponent<MapEditorInfoViewsPanel>();
		panel.m_ChildContainer = container;
		panel.RefreshPanel();
		// The scene binds the panel's click handler to its buttons.
		MouseEventHandler onClick = (MouseEventHandler)Delegate.CreateDelegate(typeof(MouseEventHandler), panel, typeof(InfoViewsPanel).GetMethod("OnClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance));
		foreach (UIComponent button in container.components)
		{
			button.eventClick += onClick;
		}
		UIButton wind = container.Find<UIButton>("WindSpeed");
		// Unlike the game bar, the mode and the wind legend both change at once, before any frame.
		wind.SimulateClick();
		Assert.Equal(InfoManager.InfoMode.Wind, Singleton<InfoManager>.instance.NextMode);
		Assert.True(UIView.Find("WindInfoViewPanel").isVisible);
		Frames(1);
		// After a frame the chosen button is shown as focused.
		Assert.Equal(UIButton.ButtonState.Focused, wind.state);
		// Not in a finally block, so the instances are only cleared when every assert passes.
		UITemplateManager.ClearInstances("InfoViewButtonTemplate", true);
	}

	[Fact]
	public void AnUsedInfoViewDisablesItsHint()
	{
		LoadingManager loading = Singleton<LoadingManager>.instance;
		GuideManager guideManager = Singleton<GuideManager>.instance;
		bool loaded = loading.m_simulationDataLoaded;
		GenericGuide infoview = guideManager.m_infoviewNotUsed;
		// The guide manager is treated as having loaded simulation data for the length of the
		// test; the flag is put back afterwards.
		loading.m_simulationDataLoaded = true;
		try
		{
			Frames(1);
			guideManager.m_infoviewNotUsed = new GenericGuide();
			// The guide is not disabled at once, so the flag is polled for up to 200 waits of 5
			// ms.
			guideManager.InfoViewUsed();
			for (int i = 0; i < 200 && !guideManager.m_infoviewNotUsed.m_disabled; i++)
			{
				Thread.Sleep(5);
			}
			Assert.True(guideManager.m_infoviewNotUsed.m_disabled);
		}
		finally
		{
			// A frame before the restore lets the pending work run before the original guide is
			// put back.
			Frames(1);
			guideManager.m_infoviewNotUsed = infoview;
			loading.m_simulationDataLoaded = loaded;
		}
	}

	[Fact]
	public void AnActivatedHintShowsTheTutorialPanelAtItsTaggedButton()
	{
		// The view gets a camera component, so the tutorial panel has a camera to place itself
		// with.
		m_view.gameObject.AddComponent<Camera>();
		UIButton zoom = Make("ZoomButton").AddComponent<UIButton>();
		zoom.transform.SetParent(m_view.transform);
		// The guide below finds its button through this tag value.
		zoom.gameObject.AddComponent<TutorialUITag>().tutorialTag = "Zoom";
		Panel<TutorialPanel>("TutorialPanel", "Sl:HighLight Sl:BackgroundSprite L:Label");
		BindPropertyByKey binding = UIView.Find("TutorialPanel").gameObject.AddComponent<BindPropertyByKey>();
		// Binds the "title" key to the label's text, which is how the localized title is expected
		// to reach the label.
		binding.m_Bindings.Add(new BindPropertyByKey.BindingInfo { key = "title", target = UIView.Find("Label"), member = "text" });
		Make("Guides").AddComponent<GuideController>();
		LoadingManager loading = Singleton<LoadingManager>.instance;
		bool loaded = loading.m_simulationDataLoaded;
		loading.m_simulationDataLoaded = true;
		GenericGuide guide = new GenericGuide();
		try
		{
			Frames(1);
			// The tag matches the zoom button's tag; the next frame shows the tutorial panel.
			guide.Activate(new GuideInfo { m_name = "Zoom", m_tag = "Zoom", m_delayType = GuideInfo.Delay.OccurrenceCount });
			Frames(1);
			Assert.True(UIView.Find("TutorialPanel").isVisible);
			Assert.Equal(ColossalFramework.Globalization.Locale.Get("TUTORIAL_TITLE", "Zoom"), UIView.Find<UILabel>("Label").text);
		}
		finally
		{
			guide.Deactivate();
			UIView.Find("TutorialPanel").Hide();
			Frames(1);
			// The guide manager waits out its pause between hints before the next test.
			for (float waited = 0f; waited <= Singleton<GuideManager>.instance.m_properties.m_tutorialNextTimeout + 1f; waited += 0.3f)
			{
				EngineLoop.RunFrame(0.3f);
			}
			loading.m_simulationDataLoaded = loaded;
		}
	}
}
