using System;
using System.Collections.Generic;
using System.Threading;
using ColossalFramework;
using ColossalFramework.DataBinding;
using ColossalFramework.UI;
using UnityEngine;
using Xunit;

// Info views (job 19) and tutorial hints (job 20), driven through the panels as a level holds them.
[Collection("Leaves")]
public class InfoViewTests : IDisposable
{
	private readonly List<GameObject> m_made = new List<GameObject>();
	private readonly UIView m_view;
	private readonly bool m_wasComplete;
	private readonly HeldSimulation m_held = new HeldSimulation();

	public InfoViewTests()
	{
		m_view = Make("View").AddComponent<UIView>();
		m_wasComplete = Singleton<LoadingManager>.instance.m_loadingComplete;
		Singleton<LoadingManager>.instance.m_loadingComplete = true;
		InfoProperties info = Make("InfoProperties").AddComponent<InfoProperties>();
		info.m_modeProperties = new InfoProperties.ModeProperties[40];
		for (int i = 0; i < info.m_modeProperties.Length; i++)
		{
			info.m_modeProperties[i] = new InfoProperties.ModeProperties { m_activeColor = new Color(0f, 0f, 1f, 1f) };
		}
		Make("Coverage").AddComponent<CoverageProperties>();
		// The properties hand themselves to their managers through the loading queue, as a level's do.
		Frames(1);
	}

	public void Dispose()
	{
		Singleton<InfoManager>.instance.SetCurrentMode(InfoManager.InfoMode.None, InfoManager.SubInfoMode.Default);
		Singleton<InfoManager>.instance.m_properties = null;
		Singleton<CoverageManager>.instance.m_properties = null;
		Singleton<LoadingManager>.instance.m_loadingComplete = m_wasComplete;
		ToolBase.OverrideInfoMode = false;
		for (int i = m_made.Count - 1; i >= 0; i--)
		{
			UnityEngine.Object.DestroyImmediate(m_made[i]);
		}
		m_held.Dispose();
	}

	private GameObject Make(string name)
	{
		GameObject go = new GameObject(name);
		m_made.Add(go);
		return go;
	}

	private static readonly Dictionary<string, Type> kKinds = new Dictionary<string, Type>
	{
		{ "L", typeof(UILabel) }, { "S", typeof(UISlider) }, { "P", typeof(UIPanel) }, { "Sp", typeof(UISprite) },
		{ "T", typeof(UITextureSprite) }, { "R", typeof(UIRadialChart) }, { "B", typeof(UIButton) },
		{ "Tab", typeof(UITabstrip) }, { "Txt", typeof(UITextField) }, { "Sc", typeof(UIScrollablePanel) }, { "Bar", typeof(UIProgressBar) }, { "Sl", typeof(UISlicedSprite) },
	};

	// Builds a legend panel under the view with the named children it looks up: "Kind:Name", or
	// "Parent/Kind:Name" for a child of an earlier one.
	private T Panel<T>(string name, string children) where T : Component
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
			child.transform.SetParent(path.Length > 1 ? built[path[0]].transform : go.transform);
			built[kind[1]] = (UIComponent)child.AddComponent(kKinds[kind[0]]);
			if (built[kind[1]] is UITextureSprite gradient)
			{
				gradient.m_Material = new Material((Shader)null);
			}
		}
		root.Hide();
		return go.AddComponent<T>();
	}

	private static void Frames(int count)
	{
		for (int i = 0; i < count; i++)
		{
			EngineLoop.RunFrame(0.02f);
		}
	}

	private const string kLegend = "OilColor OreColor ForestryColor GoodsColor AgricultureColor MailColor";

	[Fact]
	public void EachInfoModeShowsItsPanelWithTheManagersFigures()
	{
		Panel<ElectricityInfoViewPanel>("ElectricityInfoViewPanel", "S:ElectricityMeter L:Consumption L:Production Sp:ColorActive Sp:ColorInactive Sp:ColorConnected Sp:ColorDisconnected");
		Panel<TrafficInfoViewPanel>("TrafficInfoViewPanel", "S:TrafficFlowMeter L:TrafficFlow T:Gradient");
		string legends = "P:ImportLegend P:ExportLegend ExportLegend/Sp:FishColor";
		foreach (string colour in kLegend.Split(' '))
		{
			legends += " ImportLegend/Sp:" + colour + " ExportLegend/Sp:" + colour;
		}
		Panel<OutsideConnectionsInfoViewPanel>("OutsideConnectionsInfoViewPanel", "Tab:Tabstrip Tabstrip/B:Import Tabstrip/B:Export L:ImportTotal R:ImportChart L:ExportTotal R:ExportChart P:ResourceLegendMail2 P:ResourceLegendMail P:ResourceLegendFish " + legends);
		TransferProperties transfer = Make("Transfer").AddComponent<TransferProperties>();
		transfer.m_resourceColors = new Color[128];
		Frames(1);

		DistrictManager districts = Singleton<DistrictManager>.instance;
		District city = districts.m_districts.m_buffer[0];
		districts.m_districts.m_buffer[0].m_productionData.m_finalElectricityCapacity = 250;
		districts.m_districts.m_buffer[0].m_residentialConsumption.m_finalElectricityConsumption = 125;
		districts.m_districts.m_buffer[0].m_importData.m_averageOil = 1000;
		districts.m_districts.m_buffer[0].m_importData.m_averageOre = 3000;
		Singleton<VehicleManager>.instance.m_lastTrafficFlow = 73;
		try
		{
			InfoManager infoManager = Singleton<InfoManager>.instance;
			infoManager.SetCurrentMode(InfoManager.InfoMode.Electricity, InfoManager.SubInfoMode.Default);
			Frames(2);
			Assert.True(UIView.Find("ElectricityInfoViewPanel").isVisible);
			// 2000 used of 4000 made.
			Assert.Equal(50f, UIView.Find<UISlider>("ElectricityMeter").value);

			infoManager.SetCurrentMode(InfoManager.InfoMode.Traffic, InfoManager.SubInfoMode.Default);
			Frames(2);
			Assert.False(UIView.Find("ElectricityInfoViewPanel").isVisible);
			Assert.True(UIView.Find("TrafficInfoViewPanel").isVisible);
			Assert.Equal(73f, UIView.Find<UISlider>("TrafficFlowMeter").value);

			infoManager.SetCurrentMode(InfoManager.InfoMode.Connections, InfoManager.SubInfoMode.Default);
			Frames(2);
			Assert.False(UIView.Find("TrafficInfoViewPanel").isVisible);
			// Oil 10 and ore 30 of 40 imported: a quarter and three quarters of the chart.
			UIRadialChart imports = UIView.Find<UIRadialChart>("ImportChart");
			Assert.Equal(0.25f, imports.GetSlice(0).endValue, 3);
			Assert.Equal(1f, imports.GetSlice(1).endValue, 3);

			// The export tab switches the view's sub-mode.
			UIView.Find<UITabstrip>("Tabstrip").selectedIndex = 1;
			Assert.Equal(InfoManager.SubInfoMode.Export, infoManager.NextSubMode);
			Assert.True(ToolBase.OverrideInfoMode);
			Frames(1);
			Assert.Equal(1, UIView.Find<UITabstrip>("Tabstrip").selectedIndex);
		}
		finally
		{
			districts.m_districts.m_buffer[0] = city;
			Singleton<VehicleManager>.instance.m_lastTrafficFlow = 100;
		}
	}

	[Fact]
	public void BuyingSoilChargesTheCityThroughTheSimulation()
	{
		TerrainHeightInfoViewPanel panel = Panel<TerrainHeightInfoViewPanel>("TerrainHeightInfoViewPanel", "Sp:LoadingBuy Sp:LoadingDispose B:BuyDirt B:DisposeDirt T:Gradient Bar:DirtMeter L:DirtAvailability");
		UIView.Find<UIButton>("BuyDirt").tooltipBox = UIView.Find<UIButton>("DisposeDirt").tooltipBox = Make("Tooltip").AddComponent<UIPanel>();
		TerrainManager terrain = Singleton<TerrainManager>.instance;
		EconomyManager economy = Singleton<EconomyManager>.instance;
		int dirt = terrain.DirtBuffer;
		terrain.DirtBuffer = 0;
		System.Reflection.FieldInfo cashField = typeof(EconomyManager).GetField("m_cashAmount", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
		long saved = (long)cashField.GetValue(economy);
		cashField.SetValue(economy, 100000000L);
		try
		{
			Singleton<InfoManager>.instance.SetCurrentMode(InfoManager.InfoMode.TerrainHeight, InfoManager.SubInfoMode.Default);
			Frames(2);
			Assert.True(UIView.Find<UIButton>("BuyDirt").isEnabled);
			Assert.False(UIView.Find<UIButton>("DisposeDirt").isEnabled);
			int price;
			int target;
			terrain.GetBuySoilPrice(out price, out target);
			panel.OnBuyDirt();
			for (int i = 0; i < 200 && terrain.DirtBuffer != target; i++)
			{
				Thread.Sleep(5);
			}
			Assert.Equal(target, terrain.DirtBuffer);
			Assert.True(price > 0);
			Assert.Equal(100000000L - price, (long)cashField.GetValue(economy));
		}
		finally
		{
			terrain.DirtBuffer = dirt;
			cashField.SetValue(economy, saved);
		}
	}

	[Fact]
	public void TutorialsLogListsTheHintsShownFromTheGuideFields()
	{
		GuideController guides = Make("Guides").AddComponent<GuideController>();
		guides.m_cameraNotZoomed = new GuideInfo { m_name = "CameraNotZoomed" };
		guides.m_infoviewNotUsed = new GuideInfo { m_name = "InfoviewNotUsed" };
		GuideManager guideManager = Singleton<GuideManager>.instance;
		GenericGuide zoomed = guideManager.m_cameraNotZoomed;
		GenericGuide infoview = guideManager.m_infoviewNotUsed;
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
		row.transform.Find("Label").gameObject.AddComponent<UILabel>().width = 2000f;
		row.AddComponent<TutorialLogEntryTemplate>();

		Panel<TutorialsLogPanel>("TutorialsLogPanel", "P:PanelInfo P:PanelInfoWrapper Sp:AdvisorSprite L:LabelTitle L:LabelDescription Txt:TextFieldSearch Tab:Tabstrip Tabstrip/B:All Tabstrip/B:Services Tabstrip/B:Planning Tabstrip/B:Transport Tabstrip/B:Interface Sc:ScrollablePanel");
		UIView.Find<UISprite>("AdvisorSprite").atlas = atlas;
		UIView.Find<UILabel>("LabelTitle").width = 2000f;
		try
		{
			Frames(1);
			UIView.library.Show("TutorialsLogPanel");
			Frames(1);
			UIScrollablePanel list = UIView.Find<UIScrollablePanel>("ScrollablePanel");
			// Only the hint that was displayed is listed, with the categories of its field.
			Assert.Single(list.components);
			TutorialsLogPanel.GuideInfoEntry entry = list.components[0].GetComponent<TutorialLogEntryTemplate>().GetGuideInfoEntry();
			Assert.Equal(GuideInfo.Categories.Interface, entry.m_categories);
			Assert.Equal("CameraNotZoomedTutorialLogImage", entry.GetAdvisorSprite());
			// The interface tab shows, the tabs of unused categories don't.
			Assert.True(UIView.Find("Interface").isVisible);
			Assert.False(UIView.Find("Transport").isVisible);
		}
		finally
		{
			UITemplateManager.ClearInstances("TutorialLogEntry", true);
			guideManager.m_cameraNotZoomed = zoomed;
			guideManager.m_infoviewNotUsed = infoview;
			UnityEngine.Object.DestroyImmediate(atlas);
		}
	}

	[Fact]
	public void MapEditorInfoViewButtonsSwitchTheModeAndASecondClickClearsIt()
	{
		GameObject templates = Make("ButtonTemplates");
		templates.AddComponent<UITemplateManager>();
		GameObject template = new GameObject("InfoViewButtonTemplate");
		template.transform.SetParent(templates.transform);
		template.AddComponent<UIButton>();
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
		wind.SimulateClick();
		Assert.Equal(InfoManager.InfoMode.Wind, Singleton<InfoManager>.instance.NextMode);
		Assert.True(UIView.Find("WindInfoViewPanel").isVisible);
		Frames(1);
		Assert.Equal(UIButton.ButtonState.Focused, wind.state);
		wind.SimulateClick();
		Assert.Equal(InfoManager.InfoMode.None, Singleton<InfoManager>.instance.NextMode);
		Assert.False(UIView.Find("WindInfoViewPanel").isVisible);
		UITemplateManager.ClearInstances("InfoViewButtonTemplate", true);
	}

	[Fact]
	public void GuidesWaitTheirOccurrencesAndAnUsedInfoViewDisablesItsHint()
	{
		LoadingManager loading = Singleton<LoadingManager>.instance;
		GuideManager guideManager = Singleton<GuideManager>.instance;
		bool loaded = loading.m_simulationDataLoaded;
		GenericGuide infoview = guideManager.m_infoviewNotUsed;
		loading.m_simulationDataLoaded = true;
		GenericGuide guide = new GenericGuide();
		try
		{
			Frames(1);
			GuideInfo info = new GuideInfo { m_name = "Waiting", m_delayType = GuideInfo.Delay.OccurrenceCount, m_displayDelay = 2 };
			guide.Activate(info);
			guide.Activate(info);
			Assert.Equal(0, guide.m_displayCount);
			guide.Activate(info);
			Assert.Equal(1, guide.m_displayCount);
			Assert.Equal(0, guide.m_activationCount);

			guideManager.m_infoviewNotUsed = new GenericGuide();
			guideManager.InfoViewUsed();
			for (int i = 0; i < 200 && !guideManager.m_infoviewNotUsed.m_disabled; i++)
			{
				Thread.Sleep(5);
			}
			Assert.True(guideManager.m_infoviewNotUsed.m_disabled);
		}
		finally
		{
			guide.Deactivate();
			Frames(1);
			guideManager.m_infoviewNotUsed = infoview;
			loading.m_simulationDataLoaded = loaded;
		}
	}

	[Fact]
	public void AnActivatedHintShowsTheTutorialPanelAtItsTaggedButton()
	{
		m_view.gameObject.AddComponent<Camera>();
		UIButton zoom = Make("ZoomButton").AddComponent<UIButton>();
		zoom.transform.SetParent(m_view.transform);
		zoom.gameObject.AddComponent<TutorialUITag>().tutorialTag = "Zoom";
		Panel<TutorialPanel>("TutorialPanel", "Sl:HighLight Sl:BackgroundSprite L:Label");
		BindPropertyByKey binding = UIView.Find("TutorialPanel").gameObject.AddComponent<BindPropertyByKey>();
		binding.m_Bindings.Add(new BindPropertyByKey.BindingInfo { key = "title", target = UIView.Find("Label"), member = "text" });
		Make("Guides").AddComponent<GuideController>();
		LoadingManager loading = Singleton<LoadingManager>.instance;
		bool loaded = loading.m_simulationDataLoaded;
		loading.m_simulationDataLoaded = true;
		GenericGuide guide = new GenericGuide();
		try
		{
			Frames(1);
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
