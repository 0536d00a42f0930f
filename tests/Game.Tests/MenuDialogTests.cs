/*
 * Builds the UI that the game's scenes would provide (a UIView, library panels with the named
 * children each script looks up, and template managers), then adds the real panel scripts and
 * calls their handlers as the game does. Every object a test creates is recorded in m_made.
 * Dispose pops any modal input left open, then destroys those objects in reverse order. Tests that
 * need the running game call Started, which may replace the view. Other tests create only the
 * singletons they use, through Manager. Where a script reads its fields or children in Awake,
 * InactivePanel builds everything on an inactive object, and the test activates it afterwards.
 */
using System;
using System.Collections.Generic;
using ColossalFramework;
using ColossalFramework.Packaging;
using ColossalFramework.Plugins;
using ColossalFramework.UI;
using UnityEngine;
using Xunit;

using Object = UnityEngine.Object;

// Menus, dialogs, options, store and account panels and the developer tools, driven as the program drives them.
[Collection("Leaves")]
public class MenuDialogTests : IDisposable
{
	/// <summary>
	/// Objects made by this test, in the order they were made.
	/// </summary>
	private readonly List<GameObject> m_made = new List<GameObject>();

	/// <summary>
	/// Panels made by Plain and InactivePanel go under this view, so destroying the view removes
	/// them too.
	/// </summary>
	private UIView m_view;

	public MenuDialogTests()
	{
		m_view = Made(new GameObject("UIView")).AddComponent<UIView>();
	}

	public void Dispose()
	{
		// A test that failed with a dialog open would otherwise leave modal input for the next
		// test.
		while (UIView.HasModalInput())
		{
			UIView.PopModal();
		}
		// Objects are destroyed in reverse, so later objects go before the ones made earlier.
		for (int i = m_made.Count - 1; i >= 0; i--)
		{
			Object.DestroyImmediate(m_made[i]);
		}
	}

	// The started game; its first level load (a single scene) ends the view this test made, so a new one is made.
	private void Started()
	{
		// The view is compared with Unity's null, so a view destroyed by the level load counts as
		// missing.
		StartedGame.Ensure();
		if (m_view == null)
		{
			m_view = Made(new GameObject("UIView")).AddComponent<UIView>();
		}
	}

	/// <summary>
	/// Every frame advances the engine by a fixed 0.02 seconds.
	/// </summary>
	private static void Frames(int count)
	{
		for (int i = 0; i < count; i++)
		{
			EngineLoop.RunFrame(0.02f);
		}
	}

	/// <summary>
	/// Returns its argument, so a call can record an object and use it in the same expression.
	/// </summary>
	private GameObject Made(GameObject go)
	{
		m_made.Add(go);
		return go;
	}

	// A singleton the program would create; destroyed afterwards when this test made it.
	private T Manager<T>() where T : MonoBehaviour
	{
		// Reading instance when no singleton exists gives a new one. Only that new one is recorded
		// for destruction.
		if (!Singleton<T>.exists)
		{
			Made(Singleton<T>.instance.gameObject);
		}
		return Singleton<T>.instance;
	}

	/// <summary>
	/// The component and its GameObject get the same name, so a lookup by either finds it.
	/// </summary>
	private static UIComponent Child(UIComponent parent, Type type, string name)
	{
		UIComponent child = parent.AddUIComponent(type);
		child.name = name;
		child.gameObject.name = name;
		return child;
	}

	// Children from "Type:Name" entries; "Parent>Type:Name" puts one under an earlier child.
	private static void Build(UIComponent root, string spec)
	{
		// Entries are split on spaces, and empty ones are skipped.
		foreach (string entry in spec.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
		{
			string[] at = entry.Split('>');
			string[] typeName = at[at.Length - 1].Split(':');
			// Worked example: "CarouselContainer>UIButton:Logo" finds CarouselContainer under the
			// root, so the parent's own entry must come earlier in the spec.
			UIComponent parent = at.Length > 1 ? root.Find(at[0]) : root;
			// The type name is looked up in the ColossalFramework.UI namespace of the UI library's
			// assembly.
			Child(parent, typeof(UIComponent).Assembly.GetType("ColossalFramework.UI." + typeName[0]), typeName[1]);
		}
	}

	// A library panel under the view with the named children its script looks up (as the scene holds them), then the script.
	private T Panel<T>(string name, params object[] children) where T : MonoBehaviour
	{
		UIPanel panel = Plain(name);
		GameObject go = panel.gameObject;
		// The arguments come in pairs of type and name.
		for (int i = 0; i < children.Length; i += 2)
		{
			Child(panel, (Type)children[i], (string)children[i + 1]);
		}
		// The script is added last to an active object, so its Awake already finds the children.
		return go.AddComponent<T>();
	}

	private UIPanel Plain(string name)
	{
		GameObject go = new GameObject(name);
		go.transform.SetParent(m_view.transform);
		return go.AddComponent<UIPanel>();
	}

	// A panel whose script is added inactive, so its scene-set fields can be given before Awake.
	private GameObject InactivePanel(string name, string spec)
	{
		// The object is recorded before it is made inactive, so it is cleaned up even if building
		// fails.
		GameObject go = Made(new GameObject(name));
		go.SetActive(false);
		go.transform.SetParent(m_view.transform);
		// Children built here exist before the script's Awake, which runs only on SetActive(true).
		Build(go.AddComponent<UIPanel>(), spec);
		return go;
	}

	private GameObject Templates(string name, Type type)
	{
		// The template manager finds the template by the name of its child object.
		GameObject templates = Made(new GameObject("Templates"));
		templates.AddComponent<UITemplateManager>();
		GameObject template = new GameObject(name);
		template.transform.SetParent(templates.transform);
		template.AddComponent(type);
		return template;
	}

	[Fact]
	public void CollectionsRegisterWhenTheLoadingRunsTheirStep()
	{
		// The loading manager runs the queued registration steps.
		LoadingManager loading = Manager<LoadingManager>();
		RadioChannelInfo channel = Made(new GameObject("Test Channel")).AddComponent<RadioChannelInfo>();
		GameObject holder = Made(new GameObject("Test Radio Channels"));
		// The holder stays inactive while its components and prefab list are set up, so nothing
		// registers half-built.
		holder.SetActive(false);
		holder.AddComponent<RadioChannelCollection>().m_prefabs = new[] { channel };
		AudioProperties audio = holder.AddComponent<AudioProperties>();
		holder.SetActive(true);
		// Activating the holder only queues the step, so nothing is registered yet.
		Assert.Null(PrefabCollection<RadioChannelInfo>.FindLoaded("Test Channel"));
		// The loading runs its queued steps for about 10 ms a frame.
		Frames(5);
		Assert.Same(channel, PrefabCollection<RadioChannelInfo>.FindLoaded("Test Channel"));
		Assert.Same(audio, Manager<AudioManager>().m_properties);
		// Destroying the holder unregisters the channel and clears the audio manager's properties.
		Object.DestroyImmediate(holder);
		Assert.Null(PrefabCollection<RadioChannelInfo>.FindLoaded("Test Channel"));
		Assert.Null(Singleton<AudioManager>.instance.m_properties);
	}

	[Fact]
	public void DialogsHandTheirResultToTheCallback()
	{
		// Each panel gets the child names its script looks up.
		Panel<MessageBoxPanel>("MessageBoxPanel", typeof(UILabel), "Message", typeof(UILabel), "Caption", typeof(UIButton), "Ok");
		Panel<DisclaimerPanel>("DisclaimerPanel", typeof(UICheckBox), "DontShow", typeof(UILabel), "Message", typeof(UIButton), "Ok");
		Panel<ModWarningPanel>("ModWarningPanel", typeof(UICheckBox), "StopBotheringMe");
		Panel<InvestmentWarningPanel>("InvestmentWarningPanel");
		List<string> results = new List<string>();
		// Each callback records the panel's name followed by the result code it hands back.
		MessageBoxPanel.ShowModal("TEST_BOX", (c, r) => results.Add(c.name + r));
		Assert.True(UIView.library.Get("MessageBoxPanel").isVisible);
		UIView.library.Get<MessageBoxPanel>("MessageBoxPanel").OnOK();
		// With true the disclaimer's Yes hands back 2. The next call, with false, hands back 1.
		DisclaimerPanel.ShowModal("TEST_DISCLAIMER", true, (c, r) => results.Add(c.name + r));
		UIView.library.Get<DisclaimerPanel>("DisclaimerPanel").OnYes();
		DisclaimerPanel.ShowModal("TEST_DISCLAIMER", false, (c, r) => results.Add(c.name + r));
		UIView.library.Get<DisclaimerPanel>("DisclaimerPanel").OnYes();
		ModWarningPanel.ShowModal((c, r) => results.Add(c.name + r));
		UIView.library.Get<ModWarningPanel>("ModWarningPanel").OnOpenCommunityDocument();
		InvestmentWarningPanel.ShowModal("Title", "Text", (c, r) => results.Add(c.name + r));
		// Closing the investment warning hands back -1.
		UIView.library.Get<InvestmentWarningPanel>("InvestmentWarningPanel").OnClosed();
		// The what's new panel: pages in a tab container, logos in a carousel; its callback runs when the fade-out ends.
		UIPanel whatsNew = Plain("WhatsNewPanelPanel");
		Build(whatsNew, "UICheckBox:StopBotheringMe UITabContainer:PanelsContainer PanelsContainer>UIPanel:Page UIScrollablePanel:CarouselContainer " +
			"CarouselContainer>UIButton:Logo UIButton:PrevPanel UIButton:NextPanel");
		// The page's script is attached inside the tab container, as the panel's pages are.
		whatsNew.Find("Page").gameObject.AddComponent<WhatsNewPanel>();
		whatsNew.gameObject.AddComponent<WhatsNewPanelPanel>().Show((c, r) => results.Add(c.name + r));
		Assert.True(whatsNew.isVisible);
		UIView.library.Get<WhatsNewPanelPanel>("WhatsNewPanelPanel").OnGotItButton();
		// Twenty frames give the fade-out time to finish, which is when the callback runs.
		Frames(20);
		Assert.False(whatsNew.isVisible);
		Assert.Equal(new[] { "MessageBoxPanel0", "DisclaimerPanel2", "DisclaimerPanel1", "ModWarningPanel1", "InvestmentWarningPanel-1", "WhatsNewPanelPanel0" }, results);
		// Every dialog let go of its modal input once it was answered.
		Assert.False(UIView.HasModalInput());
		Assert.False(UIView.library.Get("MessageBoxPanel").isVisible);
	}

	[Fact]
	public void TheDebugConsoleShowsEarlyAndLaterMessages()
	{
		// Console rows are made from this template, which has an Image sprite and a Message label.
		GameObject templates = Made(new GameObject("Templates"));
		templates.AddComponent<UITemplateManager>();
		GameObject entry = new GameObject("DebugEntryTemplate");
		entry.transform.SetParent(templates.transform);
		UIPanel entryPanel = entry.AddComponent<UIPanel>();
		Child(entryPanel, typeof(UISprite), "Image");
		Child(entryPanel, typeof(UILabel), "Message");
		// This message is added before the panel exists.
		DebugOutputPanel.AddMessage(PluginManager.MessageType.Warning, "early warning");
		DebugOutputPanel panel = Panel<DebugOutputPanel>("DebugOutputPanel", typeof(UIScrollablePanel), "Container");
		// One frame lets the new panel take up the messages queued before it existed.
		EngineLoop.RunFrame(0.02f);
		DebugOutputPanel.AddMessage(PluginManager.MessageType.Error, "later error");
		IList<UIComponent> entries = panel.Find<UIScrollablePanel>("Container").components;
		// Messages queued earlier in the process come first.
		Assert.True(entries.Count >= 2);
		Assert.Equal("early warning", entries[entries.Count - 2].Find<UILabel>("Message").text);
		// Error messages are shown with the IconError sprite.
		Assert.Equal("IconError", entries[entries.Count - 1].Find<UISprite>("Image").spriteName);
		Assert.True(panel.component.isVisible);
		// The console is cleared so its rows do not carry over to other tests.
		panel.OnClear();
	}

	[Fact]
	public void MainMenuButtonsOpenTheirPanelsAndExitQuits()
	{
		LoadingManager loading = Manager<LoadingManager>();
		// The menu's buttons are made from this template.
		Templates("MainMenuButtonTemplate", typeof(UIButton));
		Build(Plain("Top"), "UILabel:VersionNumber");
		// The options panel starts hidden, so the click is what shows it.
		Plain("OptionsPanel").Hide();
		// The confirm panel is needed because Exit asks before quitting.
		Panel<ConfirmPanel>("ConfirmPanel", typeof(UIButton), "Yes", typeof(UIButton), "No");
		GameObject go = InactivePanel("MainMenu", "UIScrollablePanel:Credits UITextureSprite:Background");
		MainMenu menu = go.AddComponent<MainMenu>();
		// The menu makes its buttons from this list, in this order.
		menu.m_MenuItems = new List<string> { "Continue", "NewGame", "LoadGame", "Options", "Credits", "Exit" };
		menu.m_CreditsScroller = go.GetComponent<UIPanel>().Find("Credits");
		// The credits fade the menu's parts out, scroll their text past, then fade the parts back.
		Plain("DLCPanelNew");
		Build(menu.m_MenuContainer = Plain("MenuContainer"), "UIPanel:CenterPart UIPanel:NewsFeedPanel UIPanel:WorkshopAdPanel UIPanel:Mods UIPanel:RenmezaAccountPanel");
		CreditsScroller credits = menu.m_CreditsScroller.gameObject.AddComponent<CreditsScroller>();
		credits.m_MainMenu = menu;
		// The credits need a default font. No other tags are given.
		credits.m_DefaultTag = new CreditsScroller.TagInfo { m_Font = go.AddComponent<UIDynamicFont>(), m_FontSize = 16 };
		credits.m_Tags = new CreditsScroller.TagInfo[0];
		menu.m_BackgroundImage = go.GetComponent<UIPanel>().Find<UITextureSprite>("Background");
		go.SetActive(true);
		// The click binding is added after activation, as the scene binds it.
		EventBinding(go.GetComponent<UIPanel>(), menu, "OnClick");
		// The version label is filled from the build's configured version.
		Assert.Equal(BuildConfig.applicationVersion, UIView.Find<UILabel>("VersionNumber").text);
		go.GetComponent<UIPanel>().Find<UIButton>("Options").SimulateClick();
		// One frame lets the click open the options panel as the modal component.
		EngineLoop.RunFrame(0.02f);
		Assert.True(UIView.library.Get("OptionsPanel").isVisible);
		Assert.Same(UIView.library.Get("OptionsPanel"), UIView.GetModalComponent());
		UIView.library.Hide("OptionsPanel");
		go.GetComponent<UIPanel>().Find<UIButton>("Credits").SimulateClick();
		// Thirty frames take the credits past the fade-out and into scrolling.
		Frames(30);
		Assert.False(menu.m_MenuContainer.Find("CenterPart").isVisible);
		Assert.True(menu.m_CreditsScroller.isVisible);
		Assert.IsType<UILabel>(menu.m_CreditsScroller.components[0]);
		// A click or Escape skips the rest.
		credits.StopScrolling();
		// Thirty more frames fade the menu back and empty the scroller.
		Frames(30);
		Assert.False(menu.m_CreditsScroller.isVisible);
		Assert.Empty(menu.m_CreditsScroller.components);
		Assert.True(menu.m_MenuContainer.Find("CenterPart").isVisible);
		go.GetComponent<UIPanel>().Find<UIButton>("Exit").SimulateClick();
		EngineLoop.RunFrame(0.02f);
		// Only confirming the dialog sets the quitting flag.
		UIView.library.Get("ConfirmPanel").Find<UIButton>("Yes").SimulateClick();
		Assert.True(loading.m_applicationQuitting);
		// The unload that ends the quit is the level loading's: stop it here.
		loading.StopAllCoroutines();
		// The flag is cleared so that later tests do not see a quit.
		loading.m_applicationQuitting = false;
	}

	// The scene binds a panel's event to its script's handler by name.
	private static void EventBinding(UIComponent component, MonoBehaviour script, string handler)
	{
		// The named handler becomes a click delegate on the script, as the scene's binding does.
		component.eventClick += (MouseEventHandler)Delegate.CreateDelegate(typeof(MouseEventHandler), script, handler);
	}

	[Fact]
	public void NewGamePanelStartsTheChosenMapThroughTheLoading()
	{
		// This test needs the running game, both for the level it saves and for the load it
		// starts.
		Started();
		LoadingManager loading = StartedGame.loading;
		// A new folder name for each run keeps runs apart. The folder is deleted in finally.
		string folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "menu-tests-" + Guid.NewGuid().ToString("N"));
		// A map package as the map editor saves it: the level as "<name>_Data", the metadata naming it.
		string level = System.IO.Path.Combine(folder, "MenuTestMap.sav");
		System.IO.Directory.CreateDirectory(folder);
		// The running level is saved first, so the package holds real simulation data.
		SavedLevel(level);
		Package package = new Package("MenuTestMap");
		Package.Asset data = package.AddFileAsset("MenuTestMap_Data", level, Package.AssetType.Data, false);
		package.AddAsset("MenuTestMap", new MapMetaData { mapName = "Menu Test Map", environment = "Sunny", isPublished = true, assetRef = data }, UserAssetType.MapMetaData, false);
		package.Save(System.IO.Path.Combine(folder, "MenuTestMap.pkg"), false);
		GameObject go = InactivePanel("NewGamePanel", "UILabel:Author UIListBox:MapList UITabstrip:TabstripNewGame UIButton:Start UITextField:MapName " +
			"UITextureSprite:SnapShot UILabel:BuildableArea UILabel:MapTheme UIPanel:PanelNotOwned UILabel:DLCNotOwnedLabel UISprite:DLCSprite UICheckBox:InvertTraffic " +
			"UIProgressBar:ResourceBarOil UIProgressBar:ResourceBarOre UIProgressBar:ResourceBarForestry UIProgressBar:ResourceBarFarming UIProgressBar:ResourceBarWater " +
			"UISprite:ResourceOil UISprite:ResourceOre UISprite:ResourceForestry UISprite:ResourceFarming UISprite:ResourceWater " +
			"ResourceOil>UISprite:NoNoNo ResourceOre>UISprite:NoNoNo ResourceForestry>UISprite:NoNoNo ResourceFarming>UISprite:NoNoNo ResourceWater>UISprite:NoNoNo " +
			"UISprite:Highway UISprite:Train UISprite:Ship UISprite:Plane Highway>UISprite:NoNoNo Highway>UISprite:Incoming Highway>UISprite:Outgoing " +
			"Train>UISprite:NoNoNo Train>UISprite:Incoming Train>UISprite:Outgoing Ship>UISprite:NoNoNo Ship>UISprite:Incoming Ship>UISprite:Outgoing " +
			"Plane>UISprite:NoNoNo Plane>UISprite:Incoming Plane>UISprite:Outgoing");
		NewGamePanel panel = go.AddComponent<NewGamePanel>();
		// The name groups cover the map's "Sunny" environment, which the panel uses for city
		// names.
		panel.m_CityNameGroups = go.AddComponent<CityNameGroups>();
		panel.m_CityNameGroups.m_environments = new[] { new CityNameGroups.Environment { m_name = "Sunny", m_closeDistance = new[] { "NEAR" } } };
		go.SetActive(true);
		int result = 0;
		// The modal callback's result is captured, so the start can be checked against it.
		UIView.library.ShowModal("NewGamePanel", (c, r) => result = r);
		UIListBox maps = panel.Find<UIListBox>("MapList");
		Assert.Contains("Menu Test Map", maps.items);
		int index = Array.IndexOf(maps.items, "Menu Test Map");
		maps.selectedIndex = index;
		panel.Find<UITextField>("MapName").text = "Testville";
		Assert.Equal(index, maps.selectedIndex);
		// The panel is valid only with a map selected and a city name filled in.
		Assert.True(panel.IsValid());
		Assert.True(panel.Find<UIButton>("Start").isEnabled);
		panel.OnStartNewGame();
		try
		{
			Assert.True(loading.m_currentlyLoading);
			// Starting hands 1 to the callback and begins the level load at once.
			Assert.Equal(1, result);
			// The map's data asset is what the loading reads, merged with the panel's choices.
			Assert.True(StartedGame.RunUntil(() => loading.m_loadingComplete && !loading.m_currentlyLoading));
			Assert.True(StartedGame.Logged("Loaded simulation data from: MenuTestMap_Data"));
			// The city name comes from the panel, not from the map.
			Assert.Equal("Testville", StartedGame.simulation.m_metaData.m_CityName);
			Assert.Equal(SimulationManager.UpdateMode.NewGameFromMap, StartedGame.simulation.m_metaData.m_updateMode);
		}
		finally
		{
			System.IO.Directory.Delete(folder, true);
		}
	}

	// Saves the running level to the file through the loading, as the save panels do.
	private static void SavedLevel(string file)
	{
		// SaveLevel returns a task, and the test waits until the loading logs that it saved this
		// file.
		Assert.NotNull(StartedGame.loading.SaveLevel(file));
		Assert.True(StartedGame.RunUntil(() => StartedGame.Logged("Saved simulation data to: " + file)));
	}

	// The scene binds a panel's visibility event to its script's handler by name.
	private static void VisibilityBinding(UIComponent component, MonoBehaviour script)
	{
		// The handler is bound as the scene binds it, so showing the panel runs its visibility
		// code.
		component.eventVisibilityChanged += (PropertyChangedEventHandler<bool>)Delegate.CreateDelegate(typeof(PropertyChangedEventHandler<bool>), script, "OnVisibilityChanged");
	}

	[Fact]
	public void SavePanelWritesASavePackage()
	{
		Started();
		// A unique name keeps the save from matching anything already in the save folder.
		string name = "MenuTestSave" + Guid.NewGuid().ToString("N");
		string file = System.IO.Path.Combine(ColossalFramework.IO.DataLocation.saveLocation, name + PackageManager.packageExtension);
		string city = StartedGame.simulation.m_metaData.m_CityName;
		GameObject go = InactivePanel("SavePanel", "UICheckBox:QuitAfterSaving UICheckBox:UseCloud UITextField:SaveName UIListBox:SaveList UILabel:CityName UITextureSprite:SnapShot UIButton:Save");
		SavePanel panel = go.AddComponent<SavePanel>();
		go.SetActive(true);
		panel.component.Hide();
		VisibilityBinding(panel.component, panel);
		// The continue file is deleted afterwards only if this test created it.
		bool continueData = System.IO.File.Exists(SavePanel.continueSaveDataLocation);
		try
		{
			UIView.library.ShowModal("SavePanel");
			// With no city name set, the panel shows "Unknown".
			Assert.Equal(city ?? "Unknown", panel.Find<UILabel>("CityName").text);
			panel.Find<UITextField>("SaveName").text = name;
			// With "quit after saving" ticked, a save that writes no file (no simulation data loaded) must not quit.
			panel.Find<UICheckBox>("QuitAfterSaving").isChecked = true;
			StartedGame.loading.m_simulationDataLoaded = false;
			panel.OnSave();
			Assert.True(StartedGame.RunUntil(() => !SavePanel.isSaving));
			// This waits up to half a second for a quit that should not come, so its result is
			// ignored.
			StartedGame.RunUntil(() => StartedGame.loading.m_applicationQuitting, 0.5);
			// The flag is put back before the second save, which must write a file.
			StartedGame.loading.m_simulationDataLoaded = true;
			Assert.False(StartedGame.loading.m_applicationQuitting);
			panel.Find<UICheckBox>("QuitAfterSaving").isChecked = false;
			UIView.library.ShowModal("SavePanel");
			panel.OnSave();
			// isSaving is already set when OnSave returns, before the save has finished.
			Assert.True(SavePanel.isSaving);
			Assert.True(StartedGame.RunUntil(() => !SavePanel.isSaving));
			// The panel hides itself once the save ends.
			Assert.False(panel.component.isVisible);
			// The metadata asset is found under the package name, a dot and then the asset name.
			Package.Asset asset = PackageManager.FindAssetByName(name + "." + name, UserAssetType.SaveGameMetaData);
			Assert.Equal(file, asset.package.packagePath);
			SaveGameMetaData saved = asset.Instantiate<SaveGameMetaData>();
			Assert.Equal(city, saved.cityName);
		}
		finally
		{
			StartedGame.loading.m_simulationDataLoaded = true;
			System.IO.File.Delete(file);
			if (!continueData)
			{
				System.IO.File.Delete(SavePanel.continueSaveDataLocation);
			}
		}
	}

	[Fact]
	public void LoadAssetPanelOpensTheChosenAssetInTheEditor()
	{
		Started();
		// The tool controller holds the prefab being edited. It and the metadata values below are
		// restored in finally.
		ToolController tools = GameObject.FindGameObjectWithTag("GameController").GetComponent<ToolController>();
		PrefabInfo editing = tools.m_editPrefabInfo;
		PrefabInfo template = tools.m_templatePrefabInfo;
		string instance = StartedGame.simulation.m_metaData.m_gameInstanceIdentifier;
		ColossalFramework.PlatformServices.PublishedFileId workshopId = StartedGame.simulation.m_metaData.m_WorkshopPublishedFileId;
		// The folder sits under the user assets, where the panel lists assets from.
		string folder = System.IO.Path.Combine(ColossalFramework.IO.DataLocation.localApplicationData, "Assets", "menu-tests-" + Guid.NewGuid().ToString("N"));
		GameObject go = InactivePanel("LoadAssetPanel", "UIListBox:SaveList UILabel:AssetName UILabel:AssetDesc UILabel:AssetDescLabel UITextureSprite:SnapShot UIButton:Load UIButton:Close");
		LoadAssetPanel panel = go.AddComponent<LoadAssetPanel>();
		go.SetActive(true);
		panel.component.Hide();
		VisibilityBinding(panel.component, panel);
		// Before the asset exists the list is empty: Return (bound by the scene) loads nothing and the panel stays open.
		UIView.library.ShowModal("LoadAssetPanel");
		// Return with nothing selected loads nothing.
		panel.OnKeyDown(panel.component, new UIKeyEventParameter(panel.component, KeyCode.Return, '\r', false));
		Assert.True(panel.component.isVisible);
		UIView.library.Hide("LoadAssetPanel");
		// An asset package as the asset editor saves it: the prefab as "<name>_Data", the metadata as the main asset.
		GameObject prefab = new GameObject("Menu Test Prop");
		// The prefab stays inactive, so PropInfo's Awake does not run before it is packaged.
		prefab.SetActive(false);
		prefab.AddComponent<PropInfo>().m_InfoTooltipThumbnail = "MenuTestThumb";
		Package package = new Package("MenuTestAsset");
		package.packageMainAsset = "Menu Test Prop";
		Package.Asset data = package.AddAsset("Menu Test Prop_Data", prefab, Package.AssetType.Data, false);
		// The live object is destroyed right after it is added, so the prop loaded later can only
		// come from the package.
		Object.DestroyImmediate(prefab);
		package.AddAsset("Menu Test Prop", new CustomAssetMetaData { name = "Menu Test Prop", type = CustomAssetMetaData.Type.Prop, guid = "menu-test", assetRef = data }, UserAssetType.CustomAssetMetaData, false);
		package.Save(System.IO.Path.Combine(folder, "MenuTestAsset.pkg"), false);
		PrefabInfo opened = null;
		try
		{
			UIView.library.ShowModal("LoadAssetPanel");
			UIListBox list = panel.Find<UIListBox>("SaveList");
			// The list row is found by its prefix, because the entry may have more text after the
			// name.
			list.selectedIndex = Array.FindIndex(list.items, item => item.StartsWith("Menu Test Prop"));
			Assert.Equal("Menu Test Prop", panel.Find<UILabel>("AssetName").text);
			panel.OnLoad();
			// Loading puts the new prefab into the tool controller as the prefab being edited.
			opened = tools.m_editPrefabInfo;
			Assert.IsType<PropInfo>(opened);
			Assert.Equal("Menu Test Prop", opened.name);
			Assert.Equal("MenuTestThumb", opened.m_InfoTooltipThumbnail);
			Assert.True(opened.m_prefabInitialized);
			// The game instance identifier takes the asset's guid.
			Assert.Equal("menu-test", StartedGame.simulation.m_metaData.m_gameInstanceIdentifier);
			Assert.False(panel.component.isVisible);
		}
		finally
		{
			// Only a new prefab is destroyed, never the one that was being edited before.
			if (opened != null && opened != editing)
			{
				Object.DestroyImmediate(opened.gameObject);
			}
			tools.m_editPrefabInfo = editing;
			tools.m_templatePrefabInfo = template;
			StartedGame.simulation.m_metaData.m_gameInstanceIdentifier = instance;
			StartedGame.simulation.m_metaData.m_WorkshopPublishedFileId = workshopId;
			System.IO.Directory.Delete(folder, true);
		}
	}

	// The scene sets a script's serialized fields to its children.
	private static void Serialized(MonoBehaviour script, string field, string child)
	{
		// The field is found by name on the script's type and set to the child with the given
		// name.
		System.Reflection.FieldInfo f = script.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public);
		f.SetValue(script, script.GetComponent<UIComponent>().Find(child));
	}

	private static string SettingsText()
	{
		// The settings file is read straight from disk, to check that a change was written.
		return System.IO.File.ReadAllText(System.IO.Path.Combine(ColossalFramework.IO.DataLocation.localApplicationData, Settings.gameSettingsFile + ".cgs"));
	}

	[Fact]
	public void OptionsPanelsSaveTheirSettingsAndHandThemToTheManagers()
	{
		AudioManager audio = Manager<AudioManager>();
		WeatherManager weather = Manager<WeatherManager>();
		DisasterManager disasters = Manager<DisasterManager>();
		// Each name gives a slider and a percentage label, wired to the m_<name>Slider and
		// m_<name>Percentage fields.
		string[] sliders = { "Main", "Music", "Ambient", "Broadcast", "Effect", "UI", "Chirper" };
		GameObject go = InactivePanel("OptionsAudioPanel", "UIPanel:Broadcast UILabel:RadioLegalTitle UILabel:RadioLegalMessage");
		OptionsAudioPanel audioPanel = go.AddComponent<OptionsAudioPanel>();
		foreach (string name in sliders)
		{
			Build(go.GetComponent<UIPanel>(), "UISlider:" + name + "Slider UILabel:" + name + "Percentage");
			Serialized(audioPanel, "m_" + name + "Slider", name + "Slider");
			Serialized(audioPanel, "m_" + name + "Percentage", name + "Percentage");
		}
		go.SetActive(true);
		go = InactivePanel("OptionsGameplayPanel", "UIDropDown:Languages UITextField:AutoSaveInterval UITextField:EditorAutoSaveInterval UIPanel:UnitsSettings " +
			"UIDropDown:Temperatures UIPanel:RandomDisastersProbability UICheckBox:RandomDisastersEnabled UIPanel:HideParkLevelUpNotifications " +
			"UIPanel:HideIndustryLevelUpNotifications UIPanel:HideYearReports UIPanel:HideAirportLevelUpNotifications UIPanel:HideStockExchangeLevelUpNotifications " +
			"UICheckBox:Weather UISlider:Probability UICheckBox:Disasters UICheckBox:FireSpread");
		OptionsGameplayPanel gameplayPanel = go.AddComponent<OptionsGameplayPanel>();
		Serialized(gameplayPanel, "m_EnableWeatherCheckBox", "Weather");
		Serialized(gameplayPanel, "m_RandomDisastersProbabilitySlider", "Probability");
		Serialized(gameplayPanel, "m_RandomDisastersEnabledCheckBox", "Disasters");
		Serialized(gameplayPanel, "m_DisableFireSpreadCheckBox", "FireSpread");
		go.SetActive(true);
		// The current values are kept so finally can set them back through the panels, which saves
		// them again.
		float volume = audio.MasterVolume;
		bool weatherOn = gameplayPanel.enableWeather;
		bool disastersOn = gameplayPanel.randomDisastersEnabled;
		float probability = gameplayPanel.randomDisastersProbability;
		try
		{
			audioPanel.Find<UISlider>("MainSlider").value = 0.25f;
			// The main slider sets both the audio manager's master volume and Unity's listener
			// volume.
			Assert.Equal(0.25f, audio.MasterVolume);
			Assert.Equal(0.25f, AudioListener.volume);
			Assert.Contains(Settings.mainAudioVolume + "=0.25", SettingsText());
			gameplayPanel.Find<UICheckBox>("Disasters").isChecked = true;
			UICheckBox weatherBox = gameplayPanel.Find<UICheckBox>("Weather");
			// The weather box is flipped from its current state, so a change always happens.
			weatherBox.isChecked = !weatherBox.isChecked;
			Assert.Equal(weatherBox.isChecked, weather.m_enableWeather);
			// The value is written to the settings file as key=value.
			Assert.Contains(Settings.enableWeather + "=" + weatherBox.isChecked, SettingsText());
			gameplayPanel.Find<UISlider>("Probability").value = 0.75f;
			Assert.Equal(0.75f, disasters.m_randomDisastersProbability);
		}
		finally
		{
			audioPanel.mainAudioVolume = volume;
			gameplayPanel.enableWeather = weatherOn;
			gameplayPanel.randomDisastersEnabled = disastersOn;
			gameplayPanel.randomDisastersProbability = probability;
		}
	}

	// The in-game shortcuts script derives from KeyShortcuts; its key handlers call these.
	private class Shortcuts : KeyShortcuts
	{
		/// <summary>
		/// Exposes the base class's protected pause and speed actions.
		/// </summary>
		public void Pause() => SimulationPause();

		public void Speed3() => SimulationSpeed3();
	}

	// The simulation runs queued actions in order: wait for one queued after the rest.
	private static void WaitForSimulationActions()
	{
		// An empty action queued after all the others. When it completes, the earlier ones have
		// run.
		AsyncTask task = Singleton<SimulationManager>.instance.AddAction(delegate { });
		// The wait lasts at most 500 × 10 ms, or five seconds.
		for (int i = 0; i < 500 && !task.completedOrFailed; i++)
		{
			System.Threading.Thread.Sleep(10);
		}
		// The assertion checks for completed rather than failed.
		Assert.True(task.completed);
	}

	[Fact]
	public void ShortcutsPauseAndSpeedTheSimulationAndTheOutlineShowsThePause()
	{
		SimulationManager simulation = Manager<SimulationManager>();
		bool paused = simulation.SimulationPaused;
		GameObject go = InactivePanel("PauseOutline", "");
		go.AddComponent<Bindings>();
		PauseOutline outline = go.AddComponent<PauseOutline>();
		// The outline's bindings are given through reflection before activation, as the scene
		// does.
		System.Reflection.FieldInfo bindings = typeof(PauseOutline).GetField("m_Bindings", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
		bindings.SetValue(outline, go.GetComponent<Bindings>());
		go.SetActive(true);
		Shortcuts shortcuts = Made(new GameObject("Shortcuts")).AddComponent<Shortcuts>();
		// Pause flips the paused state, and Speed3 selects speed 3. Both are queued as simulation
		// actions.
		shortcuts.Pause();
		shortcuts.Speed3();
		WaitForSimulationActions();
		Assert.Equal(!paused, simulation.SimulationPaused);
		Assert.Equal(3, simulation.SelectedSimulationSpeed);
		// One frame lets the outline's visibility catch up with the pause.
		EngineLoop.RunFrame(0.02f);
		Assert.Equal(!paused, go.GetComponent<UIPanel>().isVisible);
		shortcuts.Pause();
		WaitForSimulationActions();
		Assert.Equal(paused, simulation.SimulationPaused);
	}

	// As the scene does: every unset UI field the script keeps (serialized or public) gets a child of its type; labels get a font.
	private static void Wire(MonoBehaviour script)
	{
		UIComponent root = script.GetComponent<UIComponent>();
		// The walk goes up the type chain to MonoBehaviour. DeclaredOnly takes each field once, at
		// the level that declares it.
		for (Type t = script.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
		{
			foreach (System.Reflection.FieldInfo f in t.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly))
			{
				bool serialized = f.IsPublic || f.IsDefined(typeof(SerializeField), false);
				// Only fields that are serialized, have a concrete UI component type and are still
				// null get a child.
				if (serialized && typeof(UIComponent).IsAssignableFrom(f.FieldType) && !f.FieldType.IsAbstract && f.GetValue(script) == null)
				{
					// The child is named after the field, so a test can find it by the field's
					// name.
					UIComponent child = Child(root, f.FieldType, f.Name);
					if (child is UITextComponent text)
					{
						// Text components get a font added to their own GameObject.
						text.font = child.gameObject.AddComponent<UIFont>();
					}
					f.SetValue(script, child);
				}
			}
		}
	}

	[Fact]
	public void StoreNewsAndAccountPanelsShowTheOfflineState()
	{
		GameObject news = InactivePanel("NewsFeedPanel", "UITabContainer:ImageContainer UIButton:ClickableArea UIButton:Prev UIButton:Next");
		NewsFeedPanel feed = news.AddComponent<NewsFeedPanel>();
		GameObject workshop = InactivePanel("WorkshopAdPanel", "UIButton:WorkshopButton UILabel:WorkshopName UISprite:WorkshopLogo " +
			"UITextureSprite:LoadingWorkshopItems UILabel:DisabledLabel UIScrollablePanel:Container");
		Wire(workshop.AddComponent<WorkshopAdPanel>());
		GameObject account = InactivePanel("RenmezaAccountPanel", "");
		Wire(account.AddComponent<RenmezaAccountPanel>());
		// The main menu's add-on list: a row per add-on from its template, none owned.
		UIPanel row = Templates("MainMenuDLCItem", typeof(UIPanel)).GetComponent<UIPanel>();
		Build(row, "UIButton:ClickableArea ClickableArea>UIButton:ClickableAreaBorder UILabel:DLCName UILabel:DLCDescription UILabel:DLCDescriptionLong " +
			"UISprite:IconSprite UISprite:OwnedCheck UIPanel:OwnedBackground UISprite:BuyButton UISprite:TypeSprite");
		row.Find("DLCDescription").width = 300f;
		GameObject dlcs = InactivePanel("DLCPanelNew", "UIScrollablePanel:ScrollablePanel UIPanel:TitleBar");
		// A single add-on is listed, and it is not owned.
		dlcs.AddComponent<DLCPanelNew>().m_DLCs = new List<DLCPanelNew.DLC> { new DLCPanelNew.DLC { m_name = "AfterDark", m_dlcEnumName = "AfterDarkDLC", m_dlcType = DLCPanelNew.DLCType.Expansion } };
		dlcs.SetActive(true);
		news.SetActive(true);
		workshop.SetActive(true);
		account.SetActive(true);
		// Three frames let the panels start and show their offline state.
		Frames(3);
		Assert.False(feed.Find<UIButton>("Next").isVisible);
		Assert.False(feed.Find<UIButton>("ClickableArea").enabled);
		Assert.False(PopsManager.instance.LoggedIn);
		// While not logged in, the logged-out part shows and the logged-in part is hidden.
		Assert.True(account.GetComponent<UIPanel>().Find("m_LoggedOutPanel").isVisible);
		Assert.False(account.GetComponent<UIPanel>().Find("m_LoggedInPanel").isVisible);
		Assert.Empty(workshop.GetComponent<UIPanel>().Find("Container").components);
		UIComponent item = dlcs.GetComponent<UIPanel>().Find("ScrollablePanel").components[0];
		Assert.True(item.Find("BuyButton").isVisible);
		// Since the add-on is not owned, its row shows the buy button and hides the owned check.
		Assert.False(item.Find("OwnedCheck").isVisible);
	}

	[Fact]
	public void ContentRowsActivateBehindTheDisclaimerAndSort()
	{
		string stateFile = PackageManager.assetStateSettingsFile;
		// The asset state file is redirected for the test and restored in finally.
		PackageManager.assetStateSettingsFile = Settings.userGameState;
		string folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "menu-tests-" + Guid.NewGuid().ToString("N"));
		SavedBool agreed = new SavedBool(Settings.agreedStylesDisclaimer, Settings.gameSettingsFile, false);
		// The agreement setting's value is kept and written back afterwards.
		bool wasAgreed = agreed.value;
		try
		{
			Panel<DisclaimerPanel>("DisclaimerPanel", typeof(UICheckBox), "DontShow", typeof(UILabel), "Message");
			Package package = new Package("MenuTestStyles");
			EntryData[] rows = new EntryData[2];
			EntryData[] themes = new EntryData[2];
			for (int i = 0; i < rows.Length; i++)
			{
				string name = i == 0 ? "Zed" : "Alpha";
				rows[i] = new EntryData(package.AddAsset(name + " Style", new DistrictStyleMetaData { name = name }, UserAssetType.DistrictStyleMetaData, false));
				themes[i] = new EntryData(package.AddAsset(name + " Theme", new MapThemeMetaData { name = name }, UserAssetType.MapThemeMetaData, false));
			}
			package.Save(System.IO.Path.Combine(folder, "MenuTestStyles.pkg"), false);
			// Both style rows start disabled.
			rows[0].asset.isEnabled = false;
			rows[1].asset.isEnabled = false;
			// Deleting the setting puts the user back to "not agreed yet".
			agreed.Delete();
			// Not agreed yet: the row waits for the disclaimer; agreeing once ("show again") enables it and forgets the agreement.
			rows[0].SetActive(true);
			Assert.False(rows[0].IsActive());
			Assert.Same(UIView.library.Get("DisclaimerPanel"), UIView.GetModalComponent());
			UIView.library.Get<DisclaimerPanel>("DisclaimerPanel").OnYes();
			Assert.True(rows[0].IsActive());
			Assert.False(agreed.exists);
			// Declining leaves it off.
			rows[1].SetActive(true);
			UIView.library.Get<DisclaimerPanel>("DisclaimerPanel").OnNo();
			Assert.False(rows[1].IsActive());
			// Rows needing no add-on switch at once; sorting by name, then active ones first.
			themes[0].SetActive(true);
			themes[1].SetActive(false);
			List<EntryData> list = new List<EntryData>(themes);
			list.Sort(EntryData.SortByName);
			Assert.StartsWith("Alpha", list[0].entryName);
			list.Sort(EntryData.SortByActive);
			Assert.StartsWith("Zed", list[0].entryName);
		}
		finally
		{
			agreed.value = wasAgreed;
			PackageManager.assetStateSettingsFile = stateFile;
			System.IO.Directory.Delete(folder, true);
		}
	}
	[Fact]
	public void DeveloperOverlayDisablesAchievementsAndItsTimeHackWrapsTheDay()
	{
		SimulationManager simulation = Manager<SimulationManager>();
		Manager<LoadingManager>();
		using HeldSimulation held = new HeldSimulation();
		// The held simulation is disposed when the method ends, after finally has put these values
		// back.
		SimulationMetaData metaData = simulation.m_metaData;
		uint offset = simulation.m_dayTimeOffsetFrames;
		try
		{
			simulation.m_metaData = new SimulationMetaData { m_disableAchievements = SimulationMetaData.MetaBool.False };
			DeveloperUI developer = Made(new GameObject("DeveloperUI")).AddComponent<DeveloperUI>();
			// A frame of 0.25 seconds is enough for the overlay to turn off achievements.
			EngineLoop.RunFrame(0.25f);
			Assert.Equal(SimulationMetaData.MetaBool.True, simulation.m_metaData.m_disableAchievements);
			// Top speed moves a full day a real second: a quarter second from near the day's end wraps past it.
			typeof(DeveloperUI).GetField("m_HackTimeSpeed", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(developer, 24f);
			// Worked example: with the day length D, the offset D − 100 plus a quarter day wraps
			// to D/4 − 100.
			simulation.m_dayTimeOffsetFrames = SimulationManager.DAYTIME_FRAMES - 100u;
			developer.UpdateTimeHack();
			Assert.Equal(SimulationManager.DAYTIME_FRAMES / 4 - 100u, simulation.m_dayTimeOffsetFrames);
		}
		finally
		{
			simulation.m_metaData = metaData;
			simulation.m_dayTimeOffsetFrames = offset;
		}
	}
}
