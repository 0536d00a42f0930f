/*
 * Lists published scenario assets in a picker and starts a new game from the chosen one. Refresh
 * fills the list from the package manager, greying entries whose add-on is not owned and prefixing
 * icons for built-in add-on scenarios. Selecting an entry, from the list or the tabstrip, runs
 * OnMapSelectionChanged, which fills the snapshot, resources, connections, description and win and
 * lose conditions, and records in m_dlcNeeded whether the add-on is missing. Return, a
 * double-click and the Start handler lead to OnStartNewGame, which applies any theme override
 * before StartNewGameRoutine builds the simulation metadata and loads the level.
 */
using System;
using System.Collections.Generic;
using ColossalFramework;
using ColossalFramework.Globalization;
using ColossalFramework.Packaging;
using ColossalFramework.Plugins;
using ColossalFramework.UI;
using UnityEngine;

public class NewScenarioGamePanel : LoadSavePanelBase<ScenarioMetaData>
{
	/// <summary>
	/// Exponents applied to each resource's share of maxResourceAmount before it fills its bar; 1
	/// keeps the share linear.
	/// </summary>
	public float m_OilExponent = 1f;
	public float m_OreExponent = 1f;
	public float m_ForestryExponent = 1f;
	public float m_FarmingExponent = 1f;
	public float m_WaterExponent = 1f;
	/// <summary>
	/// Duration and easing of the bar fill animation, which always starts from 0.
	/// </summary>
	public float m_InterpolationTime = 0.7f;
	public EasingType m_InterpolationEasingType = EasingType.CubicEaseOut;
	/// <summary>
	/// Source of the random place names used when a scenario stores no city name.
	/// </summary>
	public CityNameGroups m_CityNameGroups;
	/// <summary>
	/// Components cycled in order by Tab and Shift+Tab in OnKeyDown; if the focused component is
	/// not in this array, Tab moves nothing.
	/// </summary>
	public UIComponent[] m_TabFocusList;
	private UIListBox m_FileList;
	private UITextureSprite m_SnapShot;
	private UIButton m_StartButton;
	private UILabel m_Theme;
	private UIProgressBar m_OilResources;
	private UIProgressBar m_OreResources;
	private UIProgressBar m_ForestryResources;
	private UIProgressBar m_FertilityResources;
	private UIProgressBar m_WaterResources;
	private UISprite m_OilNoResources;
	private UISprite m_OreNoResources;
	private UISprite m_ForestryNoResources;
	private UISprite m_FertilityNoResources;
	private UISprite m_WaterNoResources;
	private UISprite m_Highway;
	private UISprite m_NoHighway;
	private UISprite m_InHighway;
	private UISprite m_OutHighway;
	private UISprite m_Train;
	private UISprite m_NoTrain;
	private UISprite m_InTrain;
	private UISprite m_OutTrain;
	private UISprite m_Ship;
	private UISprite m_NoShip;
	private UISprite m_InShip;
	private UISprite m_OutShip;
	private UISprite m_Plane;
	private UISprite m_NoPlane;
	private UISprite m_InPlane;
	private UISprite m_OutPlane;
	private UILabel m_BuildableArea;
	private UITextField m_CityName;
	private UILabel m_Author;
	private UIPanel m_DLCNotOwnedPanel;
	private UILabel m_DLCNotOwnedLabel;
	private UISprite m_DLCNotOwnedSprite;
	/// <summary>
	/// True while the selected scenario requires an add-on that is not owned; set on each selection
	/// and checked by IsValid and OnStartNewGame.
	/// </summary>
	private bool m_dlcNeeded;
	private UILabel m_ScenarioDescription;
	private UITemplateList<UILabel> m_winConditionsList;
	private UITemplateList<UILabel> m_losingConditionsList;
	private UICheckBox m_leftHandTraffic;
	public UITextureAtlas m_atlas;
	/// <summary>
	/// Sprite from m_atlas drawn behind the separator rows in the condition lists.
	/// </summary>
	[UISprite("m_atlas")]
	public string m_separatorBackgroundSprite;
	private UIPanel m_conditionsContainer;

	protected override void Awake()
	{
		base.Awake();

		m_leftHandTraffic = base.Find<UICheckBox>("InvertTraffic");

		m_winConditionsList = new UITemplateList<UILabel>(base.Find<UIPanel>("WinConditionsContentPanel"), "WinConditionTemplate");
		m_losingConditionsList = new UITemplateList<UILabel>(base.Find<UIPanel>("LosingConditionsContentPanel"), "LosingConditionTemplate");

		m_ScenarioDescription = base.Find<UILabel>("ScenarioDescription");

		m_Author = base.Find<UILabel>("Author");

		m_FileList = base.Find<UIListBox>("MapList");
		// Both the map list and the tabstrip route to the two-argument overload, so switching tabs
		// also re-reads the current list selection.
		m_FileList.eventSelectedIndexChanged += OnMapSelectionChanged;
		var tabstrip = base.Find<UITabstrip>("TabstripNewScenario");
		tabstrip.eventSelectedIndexChanged += OnMapSelectionChanged;

		m_StartButton = base.Find<UIButton>("Start");

		m_CityName = base.Find<UITextField>("MapName");
		// The Start button is re-evaluated whenever the city name changes, since an empty name
		// makes IsValid fail.
		m_CityName.eventTextChanged += delegate(UIComponent c, string t)
		{
			m_StartButton.isEnabled = this.IsValid();
		};

		m_SnapShot = base.Find<UITextureSprite>("SnapShot");
		m_BuildableArea = base.Find<UILabel>("BuildableArea");
		m_Theme = base.Find<UILabel>("MapTheme");

		// Resources
		m_OilResources = base.Find<UIProgressBar>("ResourceBarOil");
		m_OreResources = base.Find<UIProgressBar>("ResourceBarOre");
		m_ForestryResources = base.Find<UIProgressBar>("ResourceBarForestry");
		m_FertilityResources = base.Find<UIProgressBar>("ResourceBarFarming");
		m_WaterResources = base.Find<UIProgressBar>("ResourceBarWater");

		// Each resource row has a child sprite shown when the scenario has none of that resource.
		m_OilNoResources = base.Find("ResourceOil").Find<UISprite>("NoNoNo");
		m_OreNoResources = base.Find("ResourceOre").Find<UISprite>("NoNoNo");
		m_ForestryNoResources = base.Find("ResourceForestry").Find<UISprite>("NoNoNo");
		m_FertilityNoResources = base.Find("ResourceFarming").Find<UISprite>("NoNoNo");
		m_WaterNoResources = base.Find("ResourceWater").Find<UISprite>("NoNoNo");

		// Connections
		m_Highway = base.Find<UISprite>("Highway");
		// Each connection icon holds three children: a no-connection mark and incoming and
		// outgoing markers, toggled per scenario.
		m_NoHighway = m_Highway.Find<UISprite>("NoNoNo");
		m_InHighway = m_Highway.Find<UISprite>("Incoming");
		m_OutHighway = m_Highway.Find<UISprite>("Outgoing");

		m_Train = base.Find<UISprite>("Train");
		m_NoTrain = m_Train.Find<UISprite>("NoNoNo");
		m_InTrain = m_Train.Find<UISprite>("Incoming");
		m_OutTrain = m_Train.Find<UISprite>("Outgoing");

		m_Ship = base.Find<UISprite>("Ship");
		m_NoShip = m_Ship.Find<UISprite>("NoNoNo");
		m_InShip = m_Ship.Find<UISprite>("Incoming");
		m_OutShip = m_Ship.Find<UISprite>("Outgoing");

		m_Plane = base.Find<UISprite>("Plane");
		m_NoPlane = m_Plane.Find<UISprite>("NoNoNo");
		m_InPlane = m_Plane.Find<UISprite>("Incoming");
		m_OutPlane = m_Plane.Find<UISprite>("Outgoing");

		m_ThemeOverridePanel = base.Find<UIPanel>("OverridePanel");
		m_Themes = new Dictionary<string, List<MapThemeMetaData>>();
		m_ThemeOverrideDropDown = base.Find<UIDropDown>("OverrideMapTheme");

		m_conditionsContainer = base.Find<UIPanel>("ConditionsContainer");

		m_DLCNotOwnedPanel = base.Find<UIPanel>("PanelNotOwned");
		m_DLCNotOwnedLabel = base.Find<UILabel>("DLCNotOwnedLabel");
		m_DLCNotOwnedSprite = base.Find<UISprite>("DLCSprite");

		// The listing is filled only after every component is found, because Refresh and the
		// selection handler it triggers use them.
		SetSorting("PANEL_SORT_NAME");
		this.Refresh();
	}

	/// <summary>
	/// Builds a random place name for the environment: a random key from the group's close-distance
	/// list picks a localized pattern and a localized name, and the name is substituted into the
	/// pattern. Random.Range with int bounds excludes the upper bound, so indices stay within 0 to
	/// count - 1.
	/// </summary>
	private string GenerateMapName(string environment)
	{
		CityNameGroups.Environment group = m_CityNameGroups.FindGroup(environment);

		string key = group.m_closeDistance[UnityEngine.Random.Range(0, group.m_closeDistance.Length)];
		int count = (int)Locale.Count("CONNECTIONS_PATTERN", key);
		string format = Locale.Get("CONNECTIONS_PATTERN", key, UnityEngine.Random.Range(0, count));
		int count2 = (int)Locale.Count("CONNECTIONS_NAME", key);
		string arg = Locale.Get("CONNECTIONS_NAME", key, UnityEngine.Random.Range(0, count2));

		return StringUtils.SafeFormat(format, arg);
	}

	private void OnMapSelectionChanged(UIComponent comp, int sel)
	{
		OnMapSelectionChanged();
	}

	/// <summary>
	/// Refreshes the detail view from the selected listing; with no selection (index -1) only the
	/// snapshot is cleared.
	/// </summary>
	public void OnMapSelectionChanged()
	{
		int selectedIndex = this.m_FileList.selectedIndex;

		if (selectedIndex > -1)
		{
			Package.Asset listingData = this.GetListingData(selectedIndex);
			Package package = listingData.package;
			this.m_Author.isVisible = !string.IsNullOrEmpty(package.packageAuthor);
			if (this.m_Author.isVisible)
			{
				this.m_Author.text = LocaleFormatter.FormatGeneric("PACKAGEAUTHOR", new object[]
				{
				ResolveName(package.packageAuthor)
				});
			}
			ScenarioMetaData listingMetaData = GetListingMetaData(selectedIndex);
			// The previous snapshot is destroyed before a new one is instantiated from imageRef,
			// so textures from earlier selections are not kept alive.
			if (m_SnapShot.texture != null)
			{
				UnityEngine.Object.Destroy(m_SnapShot.texture);
			}
			
			if ((listingMetaData.imageRef) != null)
			{
				m_SnapShot.texture = listingMetaData.imageRef.Instantiate<Texture>();
				if ((m_SnapShot.texture != null))
				{
					m_SnapShot.texture.wrapMode = TextureWrapMode.Clamp;
				}
			}
			else
			{
				m_SnapShot.texture = null;
			}

			// Asset names take the form package.asset, e.g. "Trains.Trains_Data", which is the key
			// for GetRequiredDLC and for the localized description lookup.
			var mapAssetName = StringUtils.SafeFormat("{0}.{1}", listingMetaData.assetRef.package.packageName, listingMetaData.assetRef.name);

			SteamHelper.DLC requiredDLC = GetRequiredDLC(mapAssetName);

			// needed is true when the add-on is owned; m_dlcNeeded and the not-owned panel take
			// its negation.
			bool needed = SteamHelper.IsDLCOwned(requiredDLC);

			m_dlcNeeded = !needed;

			this.m_DLCNotOwnedPanel.isVisible = !needed;

			if (!needed)
			{
				// When the add-on is missing, its icon, tooltip and message come from the DLC
				// panel found in the scene.
				DLCPanelNew dlcpanel = UnityEngine.Object.FindObjectOfType<DLCPanelNew>();
				m_DLCNotOwnedSprite.spriteName = dlcpanel.FindDLCName(requiredDLC);
				string DLCName = dlcpanel.FindLocalizedDLCName(requiredDLC);
				this.m_DLCNotOwnedSprite.tooltip = DLCName;
				this.m_DLCNotOwnedLabel.text = LocaleFormatter.FormatGeneric("NEWGAMEPANEL_DLCMISSING", DLCName);
			}

			// A scenario without a stored city name gets a freshly generated one, so reselecting
			// it yields a different name.
			this.m_CityName.text = string.IsNullOrEmpty(listingMetaData.cityName) ? this.GenerateMapName(listingMetaData.environment) : listingMetaData.cityName;
			// Running fill animations are cancelled before the bars are reset, so an earlier
			// selection cannot keep writing into them.
			ValueAnimator.Cancel("NewGameOil");
			ValueAnimator.Cancel("NewGameOre");
			ValueAnimator.Cancel("NewGameForest");
			ValueAnimator.Cancel("NewGameFertility");
			ValueAnimator.Cancel("NewGameWater");
			
			this.m_Theme.text = LoadSavePanelBase<ScenarioMetaData>.GetThemeString(null, listingMetaData.environment, "NEWGAME_BASETHEME");
			this.m_SelectedEnvironment = listingMetaData.environment;
			// Theme override choices are rebuilt for this environment and preselected from the
			// scenario's own theme reference.
			if (this.m_ThemeOverridePanel != null)
			{
				this.RefreshOverrideThemes();
				this.SelectThemeOverride(listingMetaData.mapThemeRef);
				this.m_ThemeOverridePanel.Show();
			}

			this.m_leftHandTraffic.isChecked = listingMetaData.invertTraffic;

			// Fill progress bars
			this.m_OilResources.value = 0f;
			this.m_OreResources.value = 0f;
			this.m_ForestryResources.value = 0f;
			this.m_FertilityResources.value = 0f;
			this.m_WaterResources.value = 0f;

			this.m_OilNoResources.isVisible = (listingMetaData.oilAmount == 0u);
			this.m_OreNoResources.isVisible = (listingMetaData.oreAmount == 0u);
			this.m_FertilityNoResources.isVisible = (listingMetaData.fertileLandAmount == 0u);
			this.m_ForestryNoResources.isVisible = (listingMetaData.forestAmount == 0u);
			this.m_WaterNoResources.isVisible = (listingMetaData.waterAmount == 0u);
			this.m_BuildableArea.text = StringUtils.SafeFormat(Locale.Get("AREA_BUILDABLE"), StringUtils.SafeFormat(Locale.Get("VALUE_PERCENTAGE"), listingMetaData.buildableArea));

			// Each target is (amount / maxResourceAmount) raised to the resource exponent: oil 500
			// of a maximum of 1000 gives 0.5 with exponent 1 and about 0.71 with exponent 0.5.
			// When the maximum is 0, every target stays 0 and no division happens.
			float maxResource = (float)listingMetaData.maxResourceAmount;
			float oilValue = 0f;
			float oreValue = 0f;
			float forestValue = 0f;
			float fertilityValue = 0f;
			float waterValue = 0f;
			if (maxResource > 0f)
			{
				oilValue = Mathf.Pow((float)listingMetaData.oilAmount / maxResource, this.m_OilExponent);
				oreValue = Mathf.Pow((float)listingMetaData.oreAmount / maxResource, this.m_OreExponent);
				forestValue = Mathf.Pow((float)listingMetaData.forestAmount / maxResource, this.m_ForestryExponent);
				fertilityValue = Mathf.Pow((float)listingMetaData.fertileLandAmount / maxResource, this.m_FarmingExponent);
				waterValue = Mathf.Pow((float)listingMetaData.waterAmount / maxResource, this.m_WaterExponent);
			}
			// Each animation is keyed by name, the same names cancelled above and in OnDestroy.
			ValueAnimator.Animate("NewGameOil", delegate(float val)
			{
				this.m_OilResources.value = val;
			}, new AnimatedFloat(0f, oilValue, this.m_InterpolationTime, this.m_InterpolationEasingType));
			ValueAnimator.Animate("NewGameOre", delegate(float val)
			{
				this.m_OreResources.value = val;
			}, new AnimatedFloat(0f, oreValue, this.m_InterpolationTime, this.m_InterpolationEasingType));
			ValueAnimator.Animate("NewGameForest", delegate(float val)
			{
				this.m_ForestryResources.value = val;
			}, new AnimatedFloat(0f, forestValue, this.m_InterpolationTime, this.m_InterpolationEasingType));
			ValueAnimator.Animate("NewGameFertility", delegate(float val)
			{
				this.m_FertilityResources.value = val;
			}, new AnimatedFloat(0f, fertilityValue, this.m_InterpolationTime, this.m_InterpolationEasingType));
			ValueAnimator.Animate("NewGameWater", delegate(float val)
			{
				this.m_WaterResources.value = val;
			}, new AnimatedFloat(0f, waterValue, this.m_InterpolationTime, this.m_InterpolationEasingType));

			// For each connection type the no-connection mark shows only when both directions are
			// 0, while the incoming and outgoing markers show independently for counts above 0.
			bool noShip = listingMetaData.incomingShipPath == 0 && listingMetaData.outgoingShipPath == 0;
			this.m_Ship.tooltip = ((!noShip) ? Locale.Get("AREA_YES_SHIPCONNECTION") : Locale.Get("AREA_NO_SHIPCONNECTION"));
			this.m_NoShip.isVisible = noShip;
			this.m_InShip.isVisible = (listingMetaData.incomingShipPath > 0);
			this.m_OutShip.isVisible = (listingMetaData.outgoingShipPath > 0);
			bool noTrain = listingMetaData.incomingTrainTracks == 0 && listingMetaData.outgoingTrainTracks == 0;
			this.m_Train.tooltip = ((!noTrain) ? Locale.Get("AREA_YES_TRAINCONNECTION") : Locale.Get("AREA_NO_TRAINCONNECTION"));
			this.m_NoTrain.isVisible = noTrain;
			this.m_InTrain.isVisible = (listingMetaData.incomingTrainTracks > 0);
			this.m_OutTrain.isVisible = (listingMetaData.outgoingTrainTracks > 0);
			bool noPlane = listingMetaData.incomingPlanePath == 0 && listingMetaData.outgoingPlanePath == 0;
			this.m_Plane.tooltip = ((!noPlane) ? Locale.Get("AREA_YES_PLANECONNECTION") : Locale.Get("AREA_NO_PLANECONNECTION"));
			this.m_NoPlane.isVisible = noPlane;
			this.m_InPlane.isVisible = (listingMetaData.incomingPlanePath > 0);
			this.m_OutPlane.isVisible = (listingMetaData.outgoingPlanePath > 0);
			bool noHighway = listingMetaData.incomingRoads == 0 && listingMetaData.outgoingRoads == 0;
			this.m_Highway.tooltip = ((!noHighway) ? Locale.Get("AREA_YES_HIGHWAYCONNECTION") : Locale.Get("AREA_NO_HIGHWAYCONNECTION"));
			this.m_NoHighway.isVisible = noHighway;
			this.m_InHighway.isVisible = (listingMetaData.incomingRoads > 0);
			this.m_OutHighway.isVisible = (listingMetaData.outgoingRoads > 0);

			// A localized description keyed by the asset name takes precedence over the text
			// stored in the metadata.
			if (Locale.Exists("SCENARIO_DESC", mapAssetName))
			{
				this.m_ScenarioDescription.text = Locale.Get("SCENARIO_DESC", mapAssetName);
			}
			else
			{
				this.m_ScenarioDescription.text = listingMetaData.scenarioDescription;
			}

			// Conditions are stored as a serialized byte array; the list is resized to one label
			// per entry, and a null array empties it.
			if (listingMetaData.winConditions != null)
			{
				GeneratedString[] generatedStringArray = GeneratedString.DeserializeArrayFromByteArray(listingMetaData.winConditions);
				UILabel[] uiLabelArray = m_winConditionsList.SetItemCount(generatedStringArray.Length);
				for (int index = 0; index < generatedStringArray.Length; ++index)
				{
					string text = generatedStringArray[index].ToString();
					// Text equal to the localized "or" becomes a centered separator with the
					// separator sprite; other entries are bulleted and left-aligned. Both branches
					// set alignment and background, so a label's look depends only on its current
					// text.
					if (text != Locale.Get("WINLOSECONDITIONS_OR"))
					{
						text = "- " + text;
						uiLabelArray[index].textAlignment = UIHorizontalAlignment.Left;
						uiLabelArray[index].backgroundSprite = (string) null;
					}
					else
					{
						uiLabelArray[index].textAlignment = UIHorizontalAlignment.Center;
						uiLabelArray[index].backgroundSprite = this.m_separatorBackgroundSprite;
					}
					uiLabelArray[index].text = text;
				}
			}
			else
			{
				this.m_winConditionsList.SetItemCount(0);
			}

			// Losing conditions are laid out by the same rules as the win conditions above.
			if (listingMetaData.losingConditions != null)
			{
				GeneratedString[] generatedStringArray = GeneratedString.DeserializeArrayFromByteArray(listingMetaData.losingConditions);
				UILabel[] uiLabelArray = this.m_losingConditionsList.SetItemCount(generatedStringArray.Length);
				for (int index = 0; index < generatedStringArray.Length; ++index)
				{
					string text = generatedStringArray[index].ToString();
					if (text != Locale.Get("WINLOSECONDITIONS_OR"))
					{
						text = "- " + text;
						uiLabelArray[index].textAlignment = UIHorizontalAlignment.Left;
						uiLabelArray[index].backgroundSprite = (string) null;
					}
					else
					{
						uiLabelArray[index].textAlignment = UIHorizontalAlignment.Center;
						uiLabelArray[index].backgroundSprite = this.m_separatorBackgroundSprite;
					}
					uiLabelArray[index].text = text;
				}
			}
			else
			{
				this.m_losingConditionsList.SetItemCount(0);
			}

			// The container is refitted after both lists have changed length.
			this.m_conditionsContainer.FitChildrenVertically();
			return;
		}
		m_SnapShot.texture = null;
	}

	/// <summary>
	/// Stops the five fill animations so their callbacks no longer write to this panel's bars after
	/// it is destroyed.
	/// </summary>
	private void OnDestroy()
	{
		ValueAnimator.Cancel("NewGameOil");
		ValueAnimator.Cancel("NewGameOre");
		ValueAnimator.Cancel("NewGameForest");
		ValueAnimator.Cancel("NewGameFertility");
		ValueAnimator.Cancel("NewGameWater");
	}

	/// <summary>
	/// Double-clicking a list entry starts the game; other components and a click with no selection
	/// are ignored.
	/// </summary>
	private void OnItemDoubleClick(UIComponent comp, int sel)
	{
		if (comp == m_FileList && sel != -1)
		{
			this.OnStartNewGame();
		}
	}

	private void OnResolutionChanged(UIComponent comp, Vector2 previousResolution, Vector2 currentResolution)
	{
		this.component.CenterToParent();
	}

	private void OnEnterFocus(UIComponent comp, UIFocusEventParameter p)
	{
		// Only when the panel itself receives focus is focus passed on to the map list.
		if (p.gotFocus == this.component)
		{
			this.m_FileList.Focus();
		}
	}

	private void OnVisibilityChanged(UIComponent comp, bool visible)
	{
		// Showing the panel rebuilds the listing now and again through Unity's Invoke with zero
		// delay; hiding it clears the selection, which fires the selection handler and clears the
		// snapshot.
		if (visible)
		{
			this.Refresh();
			base.Invoke("Refresh", 0f);
			this.component.Focus();
			return;
		}
		this.m_FileList.selectedIndex = -1;
	}

	/// <summary>
	/// Rebuilds the listing from enabled scenario assets, keeping only published ones. A failing
	/// asset is logged and skipped, so the rest of the list still loads.
	/// </summary>
	protected override void Refresh()
	{
		using (ColossalFramework.AutoProfile.Start("NewScenarioGamePanel.Refresh()"))
		{
			base.ClearListing();
			Package.Asset[] assets = PackageManager.FilterAssets(new Package.AssetType[]
			{
		UserAssetType.ScenarioMetaData
			});
			for (int i = 0; i < assets.Length; i++)
			{
				Package.Asset asset = assets[i];
				if (asset != null && asset.isEnabled)
				{
					try
					{
						ScenarioMetaData metaData = asset.Instantiate<ScenarioMetaData>();
						if (metaData.isPublished)
						{
							string nameLoc = metaData.scenarioName; // Name of the scenario (defaults to scenarioName)
							string mapAssetName = StringUtils.SafeFormat("{0}.{1}", metaData.assetRef.package.packageName, metaData.assetRef.name);
							if (Locale.Exists("SCENARIO_NAME", mapAssetName)) // If there is a translation for this scenario name, use it
							{
								nameLoc = Locale.Get("SCENARIO_NAME", mapAssetName);
							}

							SteamHelper.DLC requiredDLC = GetRequiredDLC(mapAssetName);

							if (metaData.environment == "Winter") // As noone assigned a DLC to the snow map we need to override it here
							{
								requiredDLC = SteamHelper.DLC.SnowFallDLC;
							}

							// DLCOwned is true when the add-on is not owned; it greys the name and
							// is passed to AddToListing.
							bool DLCOwned = !SteamHelper.IsDLCOwned(requiredDLC);

							if (DLCOwned) // Gray out text
							{
								nameLoc = "<color #777777>" + nameLoc;
							}

							// Icons are added only for built-in scenarios and are prepended after
							// the grey tag, so an unowned entry reads e.g. "<sprite
							// GreenCitiesIcon> <color #777777>City of Gardens".
							bool naturalDisasterDLCMap = metaData.builtin && requiredDLC == SteamHelper.DLC.NaturalDisastersDLC;
							bool transportDLCMap = metaData.builtin && requiredDLC == SteamHelper.DLC.InMotionDLC;
							bool greenCityDLCMap = metaData.builtin && requiredDLC == SteamHelper.DLC.GreenCitiesDLC;

							if (naturalDisasterDLCMap) // Add icon for DLC-maps (NaturalDisaster)
							{
								nameLoc = "<sprite NaturalDisastersIcon> " + nameLoc;
							}

							if (transportDLCMap) // Add icon for DLC-maps (Transport)
							{
								nameLoc = "<sprite MassTransitIcon> " + nameLoc;
							}

							if (greenCityDLCMap)
							{
								nameLoc = "<sprite GreenCitiesIcon> " + nameLoc;
							}

							// Entries are listed with no date (default DateTime).
							this.AddToListing(nameLoc, default(DateTime), asset, metaData, false, DLCOwned);
						}
					}
					catch (Exception ex)
					{
						CODebugBase<LogChannel>.Error(LogChannel.Serialization, "'" + asset.name + "' failed to load.\n" + ex.ToString());
					}
				}
			}

			// Selecting index 0 after a non-empty rebuild fires the selection handler, so the
			// details show the first entry.
			this.m_FileList.items = base.GetListingItems();
			if (this.m_FileList.items.Length > 0)
			{
				this.m_FileList.selectedIndex = 0;
			}

			((UIComponent)m_StartButton).isEnabled = IsValid();
			this.RebuildThemeDictionary();
		}
	}

	/// <summary>
	/// Maps a package.asset name to the add-on it requires; names must match exactly, case
	/// included, so "Trains.Trains_Data" gives InMotionDLC and any other string gives None.
	/// </summary>
	public static SteamHelper.DLC GetRequiredDLC(string assetName)
	{
		switch (assetName)
		{
						// Natural Disasters
				case "Alpine Villages.Alpine Villages_Data":
				case "By The Dam.By The Dam_Data":
				case "Floodland.Floodland_Data":
				case "Island Hopping.Island Hopping_Data":
				case "Tornado Country.Tornado Country_Data":
					return SteamHelper.DLC.NaturalDisastersDLC;
			
				// In Motion
				case "Ferry Empire.Ferry Empire_Data":
				case "Fix the Traffic.Fix the Traffic_Data":
				case "Trains.Trains_Data":
					return SteamHelper.DLC.InMotionDLC;
			
				// Green Cities
				case "City of Gardens.City of Gardens_Data":
				case "Clean Up Crew.Clean Up Crew_Data":
				case "Green Power.Green Power_Data":
					return SteamHelper.DLC.GreenCitiesDLC;

				default:
					return SteamHelper.DLC.None;
		}
	}

	/// <summary>
	/// Start is allowed only with a non-empty list, a non-empty city name and no missing add-on.
	/// </summary>
	private bool IsValid()
	{
		return m_FileList.items.Length > 0 && m_CityName.text != string.Empty && !m_dlcNeeded;
	}

	/// <summary>
	/// Looks up the add-on for the selected scenario, reports the purchase action with the add-on
	/// id and the 1-based list position (index 2 is sent as "3"), then opens the add-on purchase.
	/// </summary>
	public void OnBuyNotOwnedDLC()
	{
		var listingData = GetListingData(m_FileList.selectedIndex);

		var mapAssetName = StringUtils.SafeFormat("{0}.{1}", listingData.package.packageName, listingData.name);

		// Telemetry
		var dlc = GetRequiredDLC(mapAssetName);

		var dlcId = ((int)dlc).ToString();
		Singleton<PopsManager>.instance.PromotionAction("choose_map_buy_dlc", PopsTelemetryEventFormatting.GetDlcName(dlc), dlcId, (m_FileList.selectedIndex + 1).ToString());

		EpicSDK.instance.PurchaseDLC(dlc);
	}

	/// <summary>
	/// Applies the theme override to the selected metadata, then starts the game, asking first when
	/// showMissingThemeWarning is set.
	/// </summary>
	public void OnStartNewGame()
	{
		// The Return key and a double-click both reach this method, so the add-on and selection
		// checks are repeated here, not left to the disabled button.
		if (m_dlcNeeded || m_FileList.selectedIndex < 0) return;

		ScenarioMetaData listingMetaData = this.GetListingMetaData(m_FileList.selectedIndex);

		if (m_ThemeOverrideDropDown != null && m_Themes != null)
		{
			// Dropdown index 0 means the scenario's base theme (a null reference); index i maps to
			// m_Themes[environment][i - 1], so with 3 themes index 3 picks element 2, and the
			// Count check keeps i - 1 in range.
			if (m_ThemeOverrideDropDown.items.Length > 0 && m_ThemeOverrideDropDown.selectedIndex > 0
				&& !string.IsNullOrEmpty(m_SelectedEnvironment) && m_Themes.ContainsKey(m_SelectedEnvironment)
				&& m_Themes[m_SelectedEnvironment].Count >= m_ThemeOverrideDropDown.selectedIndex)
			{
				listingMetaData.mapThemeRef = m_Themes[m_SelectedEnvironment][m_ThemeOverrideDropDown.selectedIndex - 1].mapThemeRef;
			}
			else if (m_ThemeOverrideDropDown.selectedIndex == 0)
			{
				listingMetaData.mapThemeRef = null;
			}
		}
		if (showMissingThemeWarning)
		{
			// The game starts only when the confirm panel returns 1.
			ConfirmPanel.ShowModal("CONFIRM_MAPTHEME_MISSING", delegate(UIComponent comp, int ret)
			{
				if (ret == 1)
				{
					StartNewGameRoutine();
				}
			});
		}
		else
		{
			StartNewGameRoutine();
		}
	}

	/// <summary>
	/// Builds the simulation metadata for a new game from the selected scenario, hands it to the
	/// loading manager, then hides this panel.
	/// </summary>
	private void StartNewGameRoutine()
	{
		Package.Asset listingData = GetListingData(m_FileList.selectedIndex);
		ScenarioMetaData listingMetaData = GetListingMetaData(m_FileList.selectedIndex);
		// Each game gets a new GUID as its instance identifier; the traffic side follows the
		// checkbox, and both scenario and map name take the scenario name.
		SimulationMetaData simulationMetaData = new SimulationMetaData
		{
			m_CityName = m_CityName.text,
			m_gameInstanceIdentifier = Guid.NewGuid().ToString(),
			m_invertTraffic = ((!m_leftHandTraffic.isChecked) ? SimulationMetaData.MetaBool.False : SimulationMetaData.MetaBool.True),
			m_disableAchievements = SimulationMetaData.MetaBool.False,
			m_startingDateTime = DateTime.Now,
			m_currentDateTime = DateTime.Now,
			m_newGameAppVersion = 201450512u,
			m_updateMode = SimulationManager.UpdateMode.NewGameFromScenario,
			m_ScenarioAsset = StringUtils.SafeFormat("{0}.{1}", listingData.package.packageName, listingData.name),
			m_ScenarioName = listingMetaData.scenarioName,
			m_MapName = listingMetaData.scenarioName
		};

		// The theme is looked up by name; if no asset matches, the game starts without theme
		// metadata.
		if (listingMetaData.mapThemeRef != null)
		{
			Package.Asset mapThemeRef = PackageManager.FindAssetByName(listingMetaData.mapThemeRef, UserAssetType.MapThemeMetaData);
			if ((mapThemeRef) != null)
			{
				simulationMetaData.m_MapThemeMetaData = mapThemeRef.Instantiate<MapThemeMetaData>();
				simulationMetaData.m_MapThemeMetaData.SetSelfRef(mapThemeRef);
			}
		}

		LoadingManager.instance.LoadLevel(listingData, "Game", "InGame", simulationMetaData, false);
		UIView.library.Hide(base.GetType().Name, 1);
	}

	/// <summary>
	/// Closing is forwarded to the main new-game panel when the library has one.
	/// </summary>
	public override void OnClosed()
	{
		NewGameMainPanel newGameMainPanel = UIView.library.Get<NewGameMainPanel>("NewGamePanel");
		if (newGameMainPanel != null)
		{
			newGameMainPanel.OnClosed();
		}
	}

	/// <summary>
	/// Handles Tab focus cycling and Return; input already marked as used is ignored.
	/// </summary>
	public void OnKeyDown(UIComponent comp, UIKeyEventParameter p)
	{
		if (!p.used)
		{
			if (p.keycode == KeyCode.Tab)
			{
				UIComponent activeComponent = UIView.activeComponent;
				int index = Array.IndexOf<UIComponent>(this.m_TabFocusList, activeComponent);
				if (index != -1 && this.m_TabFocusList.Length > 0)
				{
					// Steps over disabled components, wrapping at both ends: with 4 entries,
					// Shift+Tab from index 0 gives (0 - 1) % 4 = -1 in C#, corrected to 3. The
					// step count stops after one full cycle, so if all are disabled focus lands
					// back on the starting component.
					int steps = 0;
					do
					{
						if (p.shift)
						{
							index = (index - 1) % this.m_TabFocusList.Length;
							if (index < 0)
							{
								index += this.m_TabFocusList.Length;
							}
						}
						else
						{
							index = (index + 1) % this.m_TabFocusList.Length;
						}
						steps++;
					}
					while (!this.m_TabFocusList[index].isEnabled && steps < this.m_TabFocusList.Length);
					this.m_TabFocusList[index].Focus();
				}
				// Tab is consumed even when the focused component is not in the list.
				p.Use();
				return;
			}

			// Return starts the game even when the Start button is disabled. OnStartNewGame only
			// rejects the unowned add-on case and an empty selection.
			if (p.keycode == KeyCode.Return)
			{
				this.OnStartNewGame();
				p.Use();
			}
		}
	}
}
