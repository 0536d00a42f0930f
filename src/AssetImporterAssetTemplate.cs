/*
 * Builds and drives a template picker for the asset editor: it lists loaded prefabs as clickable
 * items grouped into one tab per service or zoning sub-service, and lets the user pick one as the
 * base for a new asset or as a reference. RefreshWithFilter stops any running refresh and starts
 * one of two coroutines, which clear the tab strip, gather and sort the matching prefabs, then add
 * tabs and item widgets a few at a time, yielding between frames while a progress sprite spins in
 * Update. Clicking an item stores its button and PrefabInfo as the shared selection, which
 * Continue, Select, Back, Cancel and the search box then read. The static DLC helpers work out
 * which expansion icons each item shows.
 */
using ColossalFramework;
using ColossalFramework.Globalization;
using ColossalFramework.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Panel step in the importer's flow; base.owner moves between panels, and the fields below are
/// looked up by child name in Awake.
/// </summary>
public class AssetImporterAssetTemplate : AssetImporterPanelBase
{
	/// <summary>
	/// Returns the panel to a blank state: no selection, default mode, Continue and Select
	/// disabled, empty search text. Awake calls it once the controls are found, and OnBack calls it
	/// before leaving, so a later visit starts with nothing picked.
	/// </summary>
	public void Reset()
	{
		this.m_Selected = null;
		this.m_SelectedPrefabInfo = null;
		this.m_TemplateMode = AssetImporterAssetTemplate.TemplateMode.Default;
		if (this.m_ContinueButton != null)
		{
			this.m_ContinueButton.isEnabled = false;
		}
		if (this.m_SelectButton != null)
		{
			this.m_SelectButton.isEnabled = false;
		}
		if (this.m_Search != null)
		{
			this.m_Search.text = string.Empty;
		}
	}

	/// <summary>
	/// The setter is internal, so only code in the same assembly can switch the mode; hasPreview is
	/// derived from it.
	/// </summary>
	public AssetImporterAssetTemplate.TemplateMode templateMode
	{
		get
		{
			return this.m_TemplateMode;
		}
		internal set
		{
			this.m_TemplateMode = value;
		}
	}

	/// <summary>
	/// True for Default and false only for NoPreview, the two values TemplateMode has.
	/// </summary>
	public bool hasPreview
	{
		get
		{
			return this.m_TemplateMode != AssetImporterAssetTemplate.TemplateMode.NoPreview;
		}
	}

	/// <summary>
	/// Wires the panel to its child controls by name. Most lookups are null-checked before an event
	/// is attached, so a layout without a Back, Cancel, Select or Continue button still works; the
	/// progress sprite is hidden at once and is used without a check, so a layout must provide it.
	/// Reset runs last because it touches the buttons and search field found here.
	/// </summary>
	private void Awake()
	{
		this.m_LoadingProgress = base.Find<UISprite>("ProgressSprite");
		this.m_LoadingProgress.Hide();
		this.m_Groups = base.Find<UITabstrip>("Groups");
		if (this.m_Groups != null)
		{
			// Changing tabs re-applies the current search text to the newly shown tab, since
			// PerformSearch filters only the selected tab.
			this.m_Groups.eventSelectedIndexChanged += this.OnIndexChanged;
		}
		this.m_UseExistingDecoration = base.Find<UICheckBox>("PrevDecoration");
		this.m_ContinueButton = base.Find<UIButton>("Continue");
		if (this.m_ContinueButton != null)
		{
			this.m_ContinueButton.eventClick += this.OnContinue;
		}
		this.m_BackButton = base.Find<UIButton>("Back");
		if (this.m_BackButton != null)
		{
			this.m_BackButton.eventClick += this.OnBack;
		}
		this.m_SelectButton = base.Find<UIButton>("Select");
		if (this.m_SelectButton != null)
		{
			this.m_SelectButton.eventClick += this.OnSelect;
		}
		this.m_CancelButton = base.Find<UIButton>("Cancel");
		if (this.m_CancelButton != null)
		{
			this.m_CancelButton.eventClick += this.OnCancel;
		}
		this.m_Search = base.Find<UITextField>("Search");
		if (this.m_Search != null)
		{
			this.m_Search.eventTextChanged += this.OnSearchTextChanged;
		}
		this.m_tabStripScrollbar = base.Find<UIScrollbar>("TabstripScrollbar");
		this.Reset();
	}

	/// <summary>
	/// The name tooltip lives in the root view rather than under this panel, so it is fetched
	/// through UIView each time the panel is enabled and forced fully transparent and hidden, then
	/// raised above other controls for when it is shown later.
	/// </summary>
	private void OnEnable()
	{
		this.m_NameTooltip = UIView.Find<UILabel>("NameTooltip");
		if (this.m_NameTooltip != null)
		{
			this.m_NameTooltip.opacity = 0f;
			this.m_NameTooltip.isVisible = false;
			this.m_NameTooltip.BringToFront();
		}
	}

	private void OnDisable()
	{
	}

	/// <summary>
	/// Hands the current pick to whoever set ReferenceCallback; OnCancel below passes null through
	/// the same delegate to report that nothing was chosen.
	/// </summary>
	private void OnSelect(UIComponent comp, UIMouseEventParameter p)
	{
		this.ReferenceCallback(this.m_SelectedPrefabInfo);
	}

	private void OnCancel(UIComponent comp, UIMouseEventParameter p)
	{
		this.ReferenceCallback(null);
	}

	/// <summary>
	/// Road templates finish the flow here: a working copy of the selected NetInfo is made through
	/// AssetEditorRoadUtils and stored as the prefab being edited, the original is kept as the
	/// template, and the owner completes. Any other prefab type goes on to the asset import panel,
	/// whose OnEnter is called before GoTo switches to it.
	/// </summary>
	private void OnContinue(UIComponent comp, UIMouseEventParameter p)
	{
		if (this.selectedPrefabInfo is NetInfo)
		{
			ToolsModifierControl.toolController.m_editPrefabInfo = AssetEditorRoadUtils.InstantiatePrefab((NetInfo)this.selectedPrefabInfo);
			ToolsModifierControl.toolController.m_templatePrefabInfo = this.selectedPrefabInfo;
			base.owner.Complete();
		}
		else
		{
			base.owner.assetImportPanel.OnEnter();
			base.owner.GoTo(base.owner.assetImportPanel);
		}
	}

	/// <summary>
	/// Reset comes before GoBack so the selection and disabled buttons are already cleared when
	/// this panel is next shown.
	/// </summary>
	private void OnBack(UIComponent comp, UIMouseEventParameter p)
	{
		this.Reset();
		base.owner.GoBack();
	}

	private void OnSearchTextChanged(UIComponent comp, string search)
	{
		this.PerformSearch(search);
	}

	/// <summary>
	/// An index of -1 is skipped because PerformSearch indexes the tab container with the selected
	/// index; the refresh coroutines set -1 while rebuilding the tabs.
	/// </summary>
	private void OnIndexChanged(UIComponent comp, int i)
	{
		if (i >= 0 && this.m_Search != null)
		{
			this.PerformSearch(this.m_Search.text);
		}
	}

	/// <summary>
	/// Entry point for filling the panel. StopAllCoroutines cancels any refresh still running, so
	/// two refreshes never add tabs to the same strip at once. Buildings use their own coroutine,
	/// which also takes the optional AI type filter; every other filter goes through
	/// RefreshCoroutine and AIType is ignored.
	/// </summary>
	public void RefreshWithFilter(AssetImporterAssetTemplate.Filter filter, Type AIType = null)
	{
		base.StopAllCoroutines();
		if (filter != AssetImporterAssetTemplate.Filter.Buildings)
		{
			base.StartCoroutine(this.RefreshCoroutine(filter));
		}
		else
		{
			base.StartCoroutine(this.RefreshBuildingsCoroutine(AIType));
		}
	}

	/// <summary>
	/// Decides whether a service is shown as a group of sub-service tabs and which sub-services
	/// those are. Residential, Commercial, Industrial, Office and PlayerEducation return true with
	/// a list that grows with owned DLC; for example Office with only FinancialDistricts owned
	/// yields OfficeGeneric and OfficeFinancial. Every other service returns false with the single
	/// entry SubService.None.
	/// </summary>
	private bool IsZoningServiceOrCampus(ItemClass.Service service, out ItemClass.SubService[] subServices, AssetImporterAssetTemplate.Filter filter)
	{
		bool ownsAfterDark = SteamHelper.IsDLCOwned(SteamHelper.DLC.AfterDarkDLC);
		bool ownsGreenCities = SteamHelper.IsDLCOwned(SteamHelper.DLC.GreenCitiesDLC);
		bool ownsPlazas = SteamHelper.IsDLCOwned(SteamHelper.DLC.PlazasAndPromenadesDLC);
		bool ownsFinancial = SteamHelper.IsDLCOwned(SteamHelper.DLC.FinancialDistrictsDLC);
		bool isResidential = service == ItemClass.Service.Residential;
		bool isCommercial = service == ItemClass.Service.Commercial;
		bool isIndustrial = service == ItemClass.Service.Industrial;
		bool isOffice = service == ItemClass.Service.Office;
		bool isEducation = service == ItemClass.Service.PlayerEducation;
		List<ItemClass.SubService> list = new List<ItemClass.SubService>();
		if (isResidential)
		{
			list.Add(ItemClass.SubService.ResidentialLow);
			list.Add(ItemClass.SubService.ResidentialHigh);
			// The eco residential tabs are also added for the Vehicles filter even when
			// GreenCities is not owned, so vehicles of those sub-services still get a tab to sit
			// in.
			if (ownsGreenCities || filter == AssetImporterAssetTemplate.Filter.Vehicles)
			{
				list.Add(ItemClass.SubService.ResidentialLowEco);
				list.Add(ItemClass.SubService.ResidentialHighEco);
			}
			if (ownsPlazas)
			{
				list.Add(ItemClass.SubService.ResidentialWallToWall);
			}
		}
		else if (isCommercial)
		{
			list.Add(ItemClass.SubService.CommercialLow);
			list.Add(ItemClass.SubService.CommercialHigh);
			if (ownsGreenCities)
			{
				list.Add(ItemClass.SubService.CommercialEco);
			}
			if (ownsAfterDark)
			{
				list.Add(ItemClass.SubService.CommercialLeisure);
				list.Add(ItemClass.SubService.CommercialTourist);
			}
			if (ownsPlazas)
			{
				list.Add(ItemClass.SubService.CommercialWallToWall);
			}
		}
		else if (isIndustrial)
		{
			list.Add(ItemClass.SubService.IndustrialGeneric);
			list.Add(ItemClass.SubService.IndustrialFarming);
			list.Add(ItemClass.SubService.IndustrialForestry);
			list.Add(ItemClass.SubService.IndustrialOil);
			list.Add(ItemClass.SubService.IndustrialOre);
		}
		else if (isOffice)
		{
			list.Add(ItemClass.SubService.OfficeGeneric);
			if (ownsGreenCities)
			{
				list.Add(ItemClass.SubService.OfficeHightech);
			}
			if (ownsPlazas)
			{
				list.Add(ItemClass.SubService.OfficeWallToWall);
			}
			if (ownsFinancial)
			{
				list.Add(ItemClass.SubService.OfficeFinancial);
			}
		}
		else if (isEducation)
		{
			// SubService.None comes first for education, giving a tab for education items that
			// carry no campus sub-service; the refresh code names that tab after the service and
			// gives it the education toolbar icon.
			list.Add(ItemClass.SubService.None);
			list.Add(ItemClass.SubService.PlayerEducationTradeSchool);
			list.Add(ItemClass.SubService.PlayerEducationLiberalArts);
			list.Add(ItemClass.SubService.PlayerEducationUniversity);
		}
		else
		{
			list.Add(ItemClass.SubService.None);
		}
		subServices = list.ToArray();
		return isResidential || isCommercial || isIndustrial || isOffice || isEducation;
	}

	/// <summary>
	/// Destroys every instance made from the four templates this panel uses, which removes all
	/// tabs, separators, tab panels and item widgets before a refresh rebuilds them.
	/// </summary>
	public void CleanPanel()
	{
		UITemplateManager.ClearInstances(AssetImporterAssetTemplate.kImporterItemTemplate, false);
		UITemplateManager.ClearInstances(AssetImporterAssetTemplate.kImporterContainerTemplate, false);
		UITemplateManager.ClearInstances(AssetImporterAssetTemplate.kImporterGroupTemplate, false);
		UITemplateManager.ClearInstances(AssetImporterAssetTemplate.kImporterGroupSeparatorTemplate, false);
	}

	/// <summary>
	/// Called after each tab is added: shows the spinning progress sprite on top of the new tab and
	/// regrows the tab strip so it covers all its children.
	/// </summary>
	private void UpdateProgress()
	{
		this.m_LoadingProgress.Show();
		this.m_LoadingProgress.BringToFront();
		AssetImporterAssetTemplate.FitChildren(this.m_Groups);
	}

	/// <summary>
	/// Sizes a component to the bounding box of its children measured from its own origin. For
	/// example, children at (0,0) sized 40x40 and at (50,0) sized 40x40 give a size of 90x40. With
	/// no children the size becomes zero.
	/// </summary>
	private static void FitChildren(UIComponent comp)
	{
		Vector2 size = new Vector2();
		foreach (UIComponent child in comp.components)
		{
			Vector2 extent = (Vector2)child.relativePosition + child.size;
			if (extent.x > size.x)
			{
				size.x = extent.x;
			}
			if (extent.y > size.y)
			{
				size.y = extent.y;
			}
		}
		comp.size = size;
	}

	/// <summary>
	/// Runs every frame. The progress sprite is turned by m_RotationSpeed degrees per second, so at
	/// the default 280 and a 0.02 s frame it turns 5.6 degrees. Selection styling is held back
	/// until loading finishes; once m_Initialized is set the check is skipped, and if no
	/// LoadingManager exists it is never set and ShowSelection runs every frame anyway.
	/// </summary>
	private void Update()
	{
		if (this.m_LoadingProgress.isVisible)
		{
			this.m_LoadingProgress.transform.Rotate(Vector3.back, this.m_RotationSpeed * Time.deltaTime);
		}
		if (!this.m_Initialized && Singleton<LoadingManager>.exists)
		{
			if (Singleton<LoadingManager>.instance.m_loadingComplete)
			{
				this.m_Initialized = true;
			}
			else
			{
				return;
			}
		}
		this.ShowSelection();
	}

	/// <summary>
	/// Reapplies the Continue and Select enabled state when the panel becomes visible, since the
	/// stored selection may already be set from an earlier visit.
	/// </summary>
	private void OnVisibilityChanged(UIComponent comp, bool visible)
	{
		if (visible)
		{
			if (this.m_ContinueButton != null)
			{
				this.m_ContinueButton.isEnabled = (this.m_Selected != null && this.m_SelectedPrefabInfo != null);
			}
			if (this.m_SelectButton != null)
			{
				this.m_SelectButton.isEnabled = (this.m_Selected != null && this.m_SelectedPrefabInfo != null);
			}
		}
	}

	/// <summary>
	/// Collects loaded prefabs of type T that are flagged as available in the asset editor. Only
	/// trees, vehicles, props, citizens and nets can pass the check, so a BuildingInfo never
	/// appears in the result; buildings come from GetPillars or the buildings coroutine instead.
	/// The result is a new list the caller may trim.
	/// </summary>
	private List<PrefabInfo> GetInfos<T>() where T : PrefabInfo
	{
		List<PrefabInfo> list = new List<PrefabInfo>();
		for (uint index = 0u; index < PrefabCollection<T>.LoadedCount(); index += 1u)
		{
			PrefabInfo prefabInfo = PrefabCollection<T>.GetLoaded(index);
			if (prefabInfo != null)
			{
				TreeInfo treeInfo = prefabInfo as TreeInfo;
				VehicleInfo vehicleInfo = prefabInfo as VehicleInfo;
				PropInfo propInfo = prefabInfo as PropInfo;
				CitizenInfo citizenInfo = prefabInfo as CitizenInfo;
				NetInfo netInfo = prefabInfo as NetInfo;
				if ((treeInfo != null && (treeInfo.m_availableIn & ItemClass.Availability.AssetEditor) != ItemClass.Availability.None) || (vehicleInfo != null && (vehicleInfo.m_availableIn & ItemClass.Availability.AssetEditor) != ItemClass.Availability.None) || (propInfo != null && (propInfo.m_availableIn & ItemClass.Availability.AssetEditor) != ItemClass.Availability.None) || (citizenInfo != null && (citizenInfo.m_availableIn & ItemClass.Availability.AssetEditor) != ItemClass.Availability.None) || (netInfo != null && (netInfo.m_availableIn & ItemClass.Availability.AssetEditor) != ItemClass.Availability.None))
				{
					list.Add(prefabInfo);
				}
			}
		}
		return list;
	}

	/// <summary>
	/// Same scan as GetInfos but over buildings, keeping only those available in the asset editor
	/// and marked as pillar templates.
	/// </summary>
	private List<PrefabInfo> GetPillars()
	{
		List<PrefabInfo> list = new List<PrefabInfo>();
		for (uint index = 0u; index < PrefabCollection<BuildingInfo>.LoadedCount(); index += 1u)
		{
			BuildingInfo loaded = PrefabCollection<BuildingInfo>.GetLoaded(index);
			if (loaded != null && (loaded.m_availableIn & ItemClass.Availability.AssetEditor) != ItemClass.Availability.None && loaded.m_AssetEditorPillarTemplate)
			{
				list.Add(loaded);
			}
		}
		return list;
	}

	/// <summary>
	/// Gathers a vehicle type to feed the three-argument check: a vehicle gives its own type, and a
	/// building gives the bitwise OR of every lane's vehicle type across all of its paths, so one
	/// bicycle lane anywhere in a building is enough. Other prefabs pass VehicleType.None and are
	/// judged by sub-service alone. IsSnowfallDLCType and IsUrbanDLCType below gather the value the
	/// same way.
	/// </summary>
	private static bool IsAfterDarkDLCType(PrefabInfo info)
	{
		VehicleInfo.VehicleType vehicleType = VehicleInfo.VehicleType.None;
		if (info is VehicleInfo)
		{
			vehicleType = ((VehicleInfo)info).m_vehicleType;
		}
		else
		{
			if (info is BuildingInfo)
			{
				BuildingInfo buildingInfo = (BuildingInfo)info;
				if (buildingInfo.m_paths != null)
				{
					for (int i = 0; i < buildingInfo.m_paths.Length; i++)
					{
						for (int j = 0; j < buildingInfo.m_paths[i].m_netInfo.m_lanes.Length; j++)
						{
							vehicleType |= buildingInfo.m_paths[i].m_netInfo.m_lanes[j].m_vehicleType;
						}
					}
				}
			}
		}
		return AssetImporterAssetTemplate.IsAfterDarkDLCType(info.GetService(), info.GetSubService(), vehicleType);
	}

	private static bool IsSnowfallDLCType(PrefabInfo info)
	{
		VehicleInfo.VehicleType vehicleType = VehicleInfo.VehicleType.None;
		if (info is VehicleInfo)
		{
			vehicleType = ((VehicleInfo)info).m_vehicleType;
		}
		else
		{
			if (info is BuildingInfo)
			{
				BuildingInfo buildingInfo = (BuildingInfo)info;
				if (buildingInfo.m_paths != null)
				{
					for (int i = 0; i < buildingInfo.m_paths.Length; i++)
					{
						for (int j = 0; j < buildingInfo.m_paths[i].m_netInfo.m_lanes.Length; j++)
						{
							vehicleType |= buildingInfo.m_paths[i].m_netInfo.m_lanes[j].m_vehicleType;
						}
					}
				}
			}
		}
		return AssetImporterAssetTemplate.IsSnowfallDLCType(info.GetService(), info.GetSubService(), vehicleType);
	}

	private static bool IsUrbanDLCType(PrefabInfo info)
	{
		VehicleInfo.VehicleType vehicleType = VehicleInfo.VehicleType.None;
		if (info is VehicleInfo)
		{
			vehicleType = ((VehicleInfo)info).m_vehicleType;
		}
		else
		{
			if (info is BuildingInfo)
			{
				BuildingInfo buildingInfo = (BuildingInfo)info;
				if (buildingInfo.m_paths != null)
				{
					for (int i = 0; i < buildingInfo.m_paths.Length; i++)
					{
						for (int j = 0; j < buildingInfo.m_paths[i].m_netInfo.m_lanes.Length; j++)
						{
							vehicleType |= buildingInfo.m_paths[i].m_netInfo.m_lanes[j].m_vehicleType;
						}
					}
				}
			}
		}
		return AssetImporterAssetTemplate.IsUrbanDLCType(info.GetService(), info.GetSubService(), vehicleType);
	}

	/// <summary>
	/// True for the taxi, leisure and tourist sub-services or for any vehicle type that includes
	/// the Bicycle bit; the service argument plays no part in the result.
	/// </summary>
	public static bool IsAfterDarkDLCType(ItemClass.Service service, ItemClass.SubService subService, VehicleInfo.VehicleType vtype)
	{
		return subService == ItemClass.SubService.PublicTransportTaxi || subService == ItemClass.SubService.CommercialLeisure || subService == ItemClass.SubService.CommercialTourist || (vtype & VehicleInfo.VehicleType.Bicycle) != VehicleInfo.VehicleType.None;
	}

	/// <summary>
	/// True for the tram sub-service or any vehicle type with the Tram bit set.
	/// </summary>
	public static bool IsSnowfallDLCType(ItemClass.Service service, ItemClass.SubService subService, VehicleInfo.VehicleType vtype)
	{
		return subService == ItemClass.SubService.PublicTransportTram || (vtype & VehicleInfo.VehicleType.Tram) != VehicleInfo.VehicleType.None;
	}

	/// <summary>
	/// True for the trolleybus sub-service or any vehicle type with the Trolleybus bit set.
	/// </summary>
	public static bool IsUrbanDLCType(ItemClass.Service service, ItemClass.SubService subService, VehicleInfo.VehicleType vtype)
	{
		return subService == ItemClass.SubService.PublicTransportTrolleybus || (vtype & VehicleInfo.VehicleType.Trolleybus) != VehicleInfo.VehicleType.None;
	}

	/// <summary>
	/// Starts from the masks the prefab already declares and ORs in expansion bits implied by what
	/// the prefab is. For example, a vehicle whose type includes Tram gains the SnowFall bit even
	/// if its own required mask is empty. Bits are only added, never removed, and the modder pack
	/// mask is passed through unchanged.
	/// </summary>
	public static void GetAssetDLCMask(PrefabInfo info, out SteamHelper.ExpansionBitMask expansionMask, out SteamHelper.ModderPackBitMask modderPackMask)
	{
		expansionMask = info.m_requiredExpansion;
		modderPackMask = info.m_requiredModderPack;
		if (AssetImporterAssetTemplate.IsAfterDarkDLCType(info))
		{
			expansionMask |= SteamHelper.ExpansionBitMask.AfterDark;
		}
		if (AssetImporterAssetTemplate.IsSnowfallDLCType(info))
		{
			expansionMask |= SteamHelper.ExpansionBitMask.SnowFall;
		}
		if (AssetImporterAssetTemplate.IsUrbanDLCType(info))
		{
			expansionMask |= SteamHelper.ExpansionBitMask.SunsetHarbor;
		}
	}

	/// <summary>
	/// Same derivation as the PrefabInfo overload, but read from saved asset metadata, which stores
	/// service, sub-service and vehicle type directly instead of needing the prefab's lanes to be
	/// walked.
	/// </summary>
	public static void GetAssetDLCMask(CustomAssetMetaData meta, out SteamHelper.ExpansionBitMask expansionMask, out SteamHelper.ModderPackBitMask modderPackMask)
	{
		expansionMask = meta.expansionMask;
		modderPackMask = meta.modderPackMask;
		if (AssetImporterAssetTemplate.IsAfterDarkDLCType(meta.service, meta.subService, meta.vehicleType))
		{
			expansionMask |= SteamHelper.ExpansionBitMask.AfterDark;
		}
		if (AssetImporterAssetTemplate.IsSnowfallDLCType(meta.service, meta.subService, meta.vehicleType))
		{
			expansionMask |= SteamHelper.ExpansionBitMask.SnowFall;
		}
		if (AssetImporterAssetTemplate.IsUrbanDLCType(meta.service, meta.subService, meta.vehicleType))
		{
			expansionMask |= SteamHelper.ExpansionBitMask.SunsetHarbor;
		}
	}

	/// <summary>
	/// Fills the item's two DLC badge sprites from the icon list. With no icons both are cleared;
	/// with one it goes on DLCSprite; with two or more, the second icon goes on DLCSprite and the
	/// first on DLCSprite2. Each sprite is then visible only if it ended up with a non-empty name.
	/// </summary>
	private void SetDLCSprites(UIComponent comp, SteamHelper.ExpansionBitMask expansionMask, SteamHelper.ModderPackBitMask modderPackMask)
	{
		UISprite dlcSprite = comp.Find<UISprite>("DLCSprite");
		UISprite dlcSprite2 = comp.Find<UISprite>("DLCSprite2");
		List<string> icons = DLCIconUtils.GetIcons(expansionMask, modderPackMask, 2);
		if (icons.Count == 0)
		{
			dlcSprite.spriteName = null;
			dlcSprite2.spriteName = null;
		}
		else if (icons.Count == 1)
		{
			dlcSprite.spriteName = icons[0];
			dlcSprite2.spriteName = null;
		}
		else
		{
			dlcSprite.spriteName = icons[1];
			dlcSprite2.spriteName = icons[0];
		}
		dlcSprite.isVisible = !string.IsNullOrEmpty(dlcSprite.spriteName);
		dlcSprite2.isVisible = !string.IsNullOrEmpty(dlcSprite2.spriteName);
	}

	/// <summary>
	/// Rebuilds the panel for every filter except Buildings. It clears the old tabs and yields once
	/// before gathering, then sorts items by localized title so each tab lists them alphabetically.
	/// Tabs follow the order of kServices; each item is added to the tab whose service, and for
	/// zoning services also sub-service, equals its own. Item creation yields every item while the
	/// target tab is shown and less often while it is hidden.
	/// </summary>
	public IEnumerator RefreshCoroutine(AssetImporterAssetTemplate.Filter filter)
	{
		if (this.m_UseExistingDecoration != null)
		{
			// The decoration checkbox only applies to buildings, so it is hidden for every filter
			// handled here.
			this.m_UseExistingDecoration.Hide();
		}
		this.CleanPanel();
		this.m_Groups.selectedIndex = -1;
		yield return 0;
		List<PrefabInfo> infos = null;
		if (filter == AssetImporterAssetTemplate.Filter.Vehicles)
		{
			infos = this.GetInfos<VehicleInfo>();
		}
		else if (filter == AssetImporterAssetTemplate.Filter.Citizens)
		{
			infos = this.GetInfos<CitizenInfo>();
			// Walks backwards so RemoveAt never shifts an entry that has not been checked yet.
			// Only citizens with exactly one skinned mesh renderer in their hierarchy are kept.
			for (int n = infos.Count - 1; n >= 0; n--)
			{
				if (infos[n].GetComponentsInChildren<SkinnedMeshRenderer>().Length != 1)
				{
					infos.RemoveAt(n);
				}
			}
		}
		else if (filter == AssetImporterAssetTemplate.Filter.Props || filter == AssetImporterAssetTemplate.Filter.CustomProps)
		{
			infos = this.GetInfos<PropInfo>();
		}
		else if (filter == AssetImporterAssetTemplate.Filter.Trees || filter == AssetImporterAssetTemplate.Filter.CustomTrees)
		{
			infos = this.GetInfos<TreeInfo>();
		}
		else if (filter == AssetImporterAssetTemplate.Filter.CarTrailers || filter == AssetImporterAssetTemplate.Filter.TrainEngines || filter == AssetImporterAssetTemplate.Filter.TrainCars || filter == AssetImporterAssetTemplate.Filter.TramTrailer || filter == AssetImporterAssetTemplate.Filter.HelicopterTrailer)
		{
			infos = this.GetInfos<VehicleInfo>();
			for (int vehicleIndex = 0; vehicleIndex < infos.Count; vehicleIndex++)
			{
				VehicleInfo vehicleInfo = infos[vehicleIndex] as VehicleInfo;
				VehicleAI vehicleAI = infos[vehicleIndex].GetAI() as VehicleAI;
				CarTrailerAI carTrailerAI = vehicleAI as CarTrailerAI;
				TrainAI trainAI = vehicleAI as TrainAI;
				TramAI tramAI = vehicleAI as TramAI;
				HelicopterDanglingAI helicopterDanglingAI = vehicleAI as HelicopterDanglingAI;
				if (vehicleAI == null || (filter == AssetImporterAssetTemplate.Filter.CarTrailers && carTrailerAI == null) || (filter == AssetImporterAssetTemplate.Filter.TrainCars && trainAI == null) || (filter == AssetImporterAssetTemplate.Filter.TramTrailer && tramAI == null) || (filter == AssetImporterAssetTemplate.Filter.TrainEngines && trainAI == null) || (filter == AssetImporterAssetTemplate.Filter.HelicopterTrailer && helicopterDanglingAI == null) || (vehicleInfo == null || (vehicleInfo.m_placementStyle != ItemClass.Placement.Procedural && filter != AssetImporterAssetTemplate.Filter.TrainEngines)))
				{
					infos.RemoveAt(vehicleIndex);
					// Stepping the index back after RemoveAt makes the next iteration look at the
					// item that slid into the removed slot.
					vehicleIndex--;
				}
			}
		}
		else if (filter == AssetImporterAssetTemplate.Filter.Roads)
		{
			infos = this.GetInfos<NetInfo>();
			for (int roadIndex = 0; roadIndex < infos.Count; roadIndex++)
			{
				NetInfo netInfo = infos[roadIndex] as NetInfo;
				// Only manually placed nets are offered, and the prefab currently open for editing
				// is left out so it cannot be picked as its own template.
				if (netInfo.m_placementStyle != ItemClass.Placement.Manual || netInfo == ToolsModifierControl.toolController.m_editPrefabInfo)
				{
					infos.RemoveAt(roadIndex);
					roadIndex--;
				}
			}
		}
		else if (filter == AssetImporterAssetTemplate.Filter.Pillars)
		{
			infos = this.GetPillars();
		}
		else if (filter == AssetImporterAssetTemplate.Filter.LaneProps)
		{
			infos = this.GetInfos<PropInfo>();
			for (int propIndex = 0; propIndex < infos.Count; propIndex++)
			{
				PropInfo info = infos[propIndex] as PropInfo;
				// CheckLaneProp is started with a null set, so each prop gets its own fresh
				// traversal record.
				if (!this.CheckLaneProp(info, null))
				{
					infos.RemoveAt(propIndex);
					propIndex--;
				}
			}
			// Trees are appended after the props are filtered and skip CheckLaneProp, so every
			// asset-editor tree is offered for lane props.
			infos.AddRange(this.GetInfos<TreeInfo>());
		}
		else if (filter == AssetImporterAssetTemplate.Filter.Nothing)
		{
			// Nothing yields an empty list, so the tabs below are still created but every one ends
			// with no items and is hidden.
			infos = new List<PrefabInfo>();
		}
		// Sorting happens once here, so items are attached to each tab in title order.
		infos.Sort((PrefabInfo a, PrefabInfo b) => a.GetUncheckedLocalizedTitle().CompareTo(b.GetUncheckedLocalizedTitle()));
		bool separated = false;
		for (int i = 0; i < AssetImporterAssetTemplate.kServices.Length; i++)
		{
			ItemClass.SubService[] subServices;
			if (this.IsZoningServiceOrCampus(AssetImporterAssetTemplate.kServices[i].enumValue, out subServices, filter))
			{
				for (int j = 0; j < subServices.Length; j++)
				{
					string serviceName = (subServices[j] == ItemClass.SubService.None) ? AssetImporterAssetTemplate.kServices[i].enumName : subServices[j].Name("AssetImporter");
					// The first zoning-style tab is preceded by one separator tab, added only once
					// per refresh.
					if (!separated)
					{
						this.m_Groups.AddTab(base.name, UITemplateManager.GetAsGameObject(AssetImporterAssetTemplate.kImporterGroupSeparatorTemplate), UITemplateManager.GetAsGameObject(AssetImporterAssetTemplate.kImporterContainerTemplate), new Type[0]);
						this.UpdateProgress();
						separated = true;
					}
					UIButton uibutton = this.m_Groups.AddTab(serviceName, UITemplateManager.GetAsGameObject(AssetImporterAssetTemplate.kImporterGroupTemplate), UITemplateManager.GetAsGameObject(AssetImporterAssetTemplate.kImporterContainerTemplate), new Type[0]) as UIButton;
					this.UpdateProgress();
					uibutton.name = serviceName;
					uibutton.tooltip = Locale.Get("ASSETIMPORTER_CATEGORY", serviceName);
					// Tabs start disabled and are enabled as soon as a matching item is attached,
					// so groups with no items stay unclickable before being hidden below.
					uibutton.isEnabled = false;
					// Icon base name: zoning sub-services use "Zoning" plus the tab name, campus
					// sub-services use the tab name alone, and the plain education tab uses the
					// education toolbar icon. The state sprites append Focused, Hovered, Pressed
					// and Disabled to that base.
					string prefix = (AssetImporterAssetTemplate.kServices[i].enumValue == ItemClass.Service.PlayerEducation) ? string.Empty : "Zoning";
					string foregroundSpriteFullBase = prefix + ((AssetImporterAssetTemplate.kServices[i].enumValue == ItemClass.Service.PlayerEducation && subServices[j] == ItemClass.SubService.None) ? "ToolbarIconEducation" : serviceName);
					uibutton.normalFgSprite = foregroundSpriteFullBase;
					uibutton.focusedFgSprite = foregroundSpriteFullBase + "Focused";
					uibutton.hoveredFgSprite = foregroundSpriteFullBase + "Hovered";
					uibutton.pressedFgSprite = foregroundSpriteFullBase + "Pressed";
					uibutton.disabledFgSprite = foregroundSpriteFullBase + "Disabled";
					// The tab's item container is found by name, relying on the panel added for
					// the tab being called the tab name plus "Panel".
					UIComponent containerPanel = this.m_Groups.tabContainer.Find(serviceName + "Panel").Find("Container");
					int count = 0;
					for (int k = 0; k < infos.Count; k++)
					{
						ItemClass.Service service = ItemClass.Service.None;
						ItemClass.SubService subService = ItemClass.SubService.None;
						// Reads service and sub-service from the item's class according to the
						// filter. For CustomProps and CustomTrees only custom content enters a
						// branch; built-in items keep Service.None and SubService.None.
						if (filter == AssetImporterAssetTemplate.Filter.Vehicles || filter == AssetImporterAssetTemplate.Filter.TrainEngines || filter == AssetImporterAssetTemplate.Filter.TrainCars || filter == AssetImporterAssetTemplate.Filter.CarTrailers || filter == AssetImporterAssetTemplate.Filter.TramTrailer || filter == AssetImporterAssetTemplate.Filter.HelicopterTrailer)
						{
							VehicleInfo vehicleInfo2 = infos[k] as VehicleInfo;
							service = vehicleInfo2.m_class.m_service;
							subService = vehicleInfo2.m_class.m_subService;
						}
						else if (filter == AssetImporterAssetTemplate.Filter.Citizens)
						{
							CitizenInfo citizenInfo = infos[k] as CitizenInfo;
							service = citizenInfo.m_class.m_service;
							subService = citizenInfo.m_class.m_subService;
						}
						else if (filter == AssetImporterAssetTemplate.Filter.Props || (filter == AssetImporterAssetTemplate.Filter.CustomProps && infos[k].m_isCustomContent))
						{
							PropInfo propInfo = infos[k] as PropInfo;
							service = propInfo.m_class.m_service;
							subService = propInfo.m_class.m_subService;
						}
						else if (filter == AssetImporterAssetTemplate.Filter.Trees || (filter == AssetImporterAssetTemplate.Filter.CustomTrees && infos[k].m_isCustomContent))
						{
							TreeInfo treeInfo = infos[k] as TreeInfo;
							service = treeInfo.m_class.m_service;
							subService = treeInfo.m_class.m_subService;
						}
						else if (filter == AssetImporterAssetTemplate.Filter.Roads)
						{
							NetInfo netInfo2 = infos[k] as NetInfo;
							service = netInfo2.m_class.m_service;
							subService = netInfo2.m_class.m_subService;
						}
						else if (filter == AssetImporterAssetTemplate.Filter.Pillars)
						{
							BuildingInfo buildingInfo = infos[k] as BuildingInfo;
							service = buildingInfo.m_class.m_service;
							subService = buildingInfo.m_class.m_subService;
						}
						else if (filter == AssetImporterAssetTemplate.Filter.LaneProps)
						{
							PropInfo propInfo2 = infos[k] as PropInfo;
							TreeInfo treeInfo2 = infos[k] as TreeInfo;
							if (propInfo2 != null)
							{
								service = propInfo2.m_class.m_service;
								subService = propInfo2.m_class.m_subService;
							}
							if (treeInfo2 != null)
							{
								service = treeInfo2.m_class.m_service;
								subService = treeInfo2.m_class.m_subService;
							}
						}
						if (service == AssetImporterAssetTemplate.kServices[i].enumValue && subService == subServices[j])
						{
							count++;
							uibutton.isEnabled = true;
							UIComponent uicomponent = containerPanel.AttachUIComponent(UITemplateManager.GetAsGameObject(AssetImporterAssetTemplate.kImporterItemTemplate));
							uicomponent.objectUserData = infos[k];
							uicomponent.name = infos[k].name;
							uicomponent.Find<UITextComponent>("Name").text = infos[k].GetUncheckedLocalizedTitle();
							uicomponent.Find<UILabel>("Level").isVisible = false;
							UISprite uisprite = uicomponent.Find<UISprite>("Thumbnail");
							SteamHelper.ExpansionBitMask expansionMask;
							SteamHelper.ModderPackBitMask modderPackMask;
							AssetImporterAssetTemplate.GetAssetDLCMask(infos[k], out expansionMask, out modderPackMask);
							this.SetDLCSprites(uicomponent, expansionMask, modderPackMask);
							string text = infos[k].m_Thumbnail;
							UITextureAtlas uitextureAtlas = infos[k].m_Atlas;
							if (uitextureAtlas == null)
							{
								uitextureAtlas = uisprite.atlas;
							}
							if (string.IsNullOrEmpty(text) || uitextureAtlas[text] == null)
							{
								text = "ThumbnailBuildingDefault";
							}
							uisprite.atlas = uitextureAtlas;
							uisprite.spriteName = text;
							// k counts positions in the whole sorted list, not items added, so on
							// a hidden tab a yield happens only when a matching item sits at a
							// multiple of 10. For example, matches at 3, 10 and 15 yield once, at
							// 10.
							int steps = containerPanel.isVisible ? 1 : 10;
							if (k % steps == 0)
							{
								yield return 0;
							}
						}
					}
					// Empty tabs are hidden; the first tab that received items becomes the
					// selected one, using its button's z-order as the tab index.
					if (count == 0)
					{
						uibutton.isVisible = false;
					}
					else if (this.m_Groups.selectedIndex == -1)
					{
						this.m_Groups.selectedIndex = uibutton.zOrder;
					}
				}
			}
			else
			{
				string serviceName = AssetImporterAssetTemplate.kServices[i].enumName;
				UIButton uibutton = this.m_Groups.AddTab(serviceName, UITemplateManager.GetAsGameObject(AssetImporterAssetTemplate.kImporterGroupTemplate), UITemplateManager.GetAsGameObject(AssetImporterAssetTemplate.kImporterContainerTemplate), new Type[0]) as UIButton;
				this.UpdateProgress();
				uibutton.name = serviceName;
				uibutton.isEnabled = false;
				// Non-zoning services take their icon from the service's ordered enum data.
				// Fishing uses a fixed sub-bar sprite instead, and PoliceDepartment switches to a
				// combined icon and another tooltip key when FinancialDistricts is owned.
				string foregroundSpriteFullBase = AssetImporterAssetTemplate.kServices[i].GetIconSpriteName(null);
				string localeID = "ASSETIMPORTER_CATEGORY";
				if (AssetImporterAssetTemplate.kServices[i].enumValue == ItemClass.Service.Fishing)
				{
					foregroundSpriteFullBase = "SubBarIndustryFishing";
				}
				else if (AssetImporterAssetTemplate.kServices[i].enumValue == ItemClass.Service.PoliceDepartment && SteamHelper.IsDLCOwned(SteamHelper.DLC.FinancialDistrictsDLC))
				{
					foregroundSpriteFullBase = AssetImporterAssetTemplate.kServices[i].GetIconSpriteName("PoliceAndBanks");
					localeID = "ASSETIMPORTER_CATEGORY_PU";
				}
				uibutton.tooltip = Locale.Get(localeID, serviceName);
				uibutton.normalFgSprite = foregroundSpriteFullBase;
				uibutton.focusedFgSprite = foregroundSpriteFullBase + "Focused";
				uibutton.hoveredFgSprite = foregroundSpriteFullBase + "Hovered";
				uibutton.pressedFgSprite = foregroundSpriteFullBase + "Pressed";
				uibutton.disabledFgSprite = foregroundSpriteFullBase + "Disabled";
				UIComponent containerPanel = this.m_Groups.tabContainer.Find(serviceName + "Panel").Find("Container");
				int count = 0;
				for (int k = 0; k < infos.Count; k++)
				{
					ItemClass.Service service = ItemClass.Service.None;
					if (filter == AssetImporterAssetTemplate.Filter.Vehicles || filter == AssetImporterAssetTemplate.Filter.TrainEngines || filter == AssetImporterAssetTemplate.Filter.TrainCars || filter == AssetImporterAssetTemplate.Filter.CarTrailers || filter == AssetImporterAssetTemplate.Filter.TramTrailer || filter == AssetImporterAssetTemplate.Filter.HelicopterTrailer)
					{
						VehicleInfo vehicleInfo3 = infos[k] as VehicleInfo;
						service = vehicleInfo3.m_class.m_service;
					}
					else if (filter == AssetImporterAssetTemplate.Filter.Citizens)
					{
						CitizenInfo citizenInfo2 = infos[k] as CitizenInfo;
						service = citizenInfo2.m_class.m_service;
					}
					else if (filter == AssetImporterAssetTemplate.Filter.Props || (filter == AssetImporterAssetTemplate.Filter.CustomProps && infos[k].m_isCustomContent))
					{
						PropInfo propInfo3 = infos[k] as PropInfo;
						service = propInfo3.m_class.m_service;
						// Props and trees with no service are filed under Beautification so they
						// land in a visible tab; this fallback exists only in the non-zoning
						// branch.
						if (service == ItemClass.Service.None)
						{
							service = ItemClass.Service.Beautification;
						}
					}
					else if (filter == AssetImporterAssetTemplate.Filter.Trees || (filter == AssetImporterAssetTemplate.Filter.CustomTrees && infos[k].m_isCustomContent))
					{
						TreeInfo treeInfo3 = infos[k] as TreeInfo;
						service = treeInfo3.m_class.m_service;
						if (service == ItemClass.Service.None)
						{
							service = ItemClass.Service.Beautification;
						}
					}
					else if (filter == AssetImporterAssetTemplate.Filter.Roads)
					{
						NetInfo netInfo3 = infos[k] as NetInfo;
						service = netInfo3.m_class.m_service;
					}
					else if (filter == AssetImporterAssetTemplate.Filter.Pillars)
					{
						BuildingInfo buildingInfo2 = infos[k] as BuildingInfo;
						service = buildingInfo2.m_class.m_service;
					}
					else if (filter == AssetImporterAssetTemplate.Filter.LaneProps)
					{
						PropInfo propInfo4 = infos[k] as PropInfo;
						TreeInfo treeInfo4 = infos[k] as TreeInfo;
						if (propInfo4 != null)
						{
							service = propInfo4.m_class.m_service;
							if (service == ItemClass.Service.None)
							{
								service = ItemClass.Service.Beautification;
							}
						}
						if (treeInfo4 != null)
						{
							service = treeInfo4.m_class.m_service;
							if (service == ItemClass.Service.None)
							{
								service = ItemClass.Service.Beautification;
							}
						}
					}
					// Disaster items are shown in the FireDepartment tab, since both are compared
					// against the same kServices entry here.
					if (service == ItemClass.Service.Disaster)
					{
						service = ItemClass.Service.FireDepartment;
					}
					if (service == AssetImporterAssetTemplate.kServices[i].enumValue)
					{
						count++;
						uibutton.isEnabled = true;
						UIComponent uicomponent = containerPanel.AttachUIComponent(UITemplateManager.GetAsGameObject(AssetImporterAssetTemplate.kImporterItemTemplate));
						uicomponent.objectUserData = infos[k];
						uicomponent.name = infos[k].name;
						uicomponent.Find<UITextComponent>("Name").text = infos[k].GetUncheckedLocalizedTitle();
						uicomponent.Find<UILabel>("Level").isVisible = false;
						UISprite uisprite = uicomponent.Find<UISprite>("Thumbnail");
						SteamHelper.ExpansionBitMask expansionMask;
						SteamHelper.ModderPackBitMask modderPackMask;
						AssetImporterAssetTemplate.GetAssetDLCMask(infos[k], out expansionMask, out modderPackMask);
						this.SetDLCSprites(uicomponent, expansionMask, modderPackMask);
						string text = infos[k].m_Thumbnail;
						UITextureAtlas uitextureAtlas = infos[k].m_Atlas;
						if (uitextureAtlas == null)
						{
							uitextureAtlas = uisprite.atlas;
						}
						if (string.IsNullOrEmpty(text) || uitextureAtlas[text] == null)
						{
							text = "ThumbnailBuildingDefault";
						}
						uisprite.atlas = uitextureAtlas;
						uisprite.spriteName = text;
						int steps = containerPanel.isVisible ? 1 : 10;
						if (k % steps == 0)
						{
							yield return 0;
						}
					}
				}
				if (count == 0)
				{
					uibutton.isVisible = false;
				}
				else if (this.m_Groups.selectedIndex == -1)
				{
					this.m_Groups.selectedIndex = uibutton.zOrder;
				}
			}
		}
		// When all tabs are built, the spinner stops and the tab scrollbar, with its parent, is
		// shown only if the tabs would overflow. For example, 12 tabs give 12*32+10 = 394, so the
		// scrollbar appears when it is narrower than 394.
		this.m_LoadingProgress.Hide();
		this.m_tabStripScrollbar.parent.isVisible = (this.m_tabStripScrollbar.isVisible = (this.m_Groups.tabCount * 32f + 10f > this.m_tabStripScrollbar.width));
		yield break;
	}

	/// <summary>
	/// Accepts a prop for lane use unless it, or any prop reachable through its variations,
	/// requires a height map without also requiring a water map. The traversed set breaks variation
	/// cycles: a prop met again returns only its own flag test without recursing. For example, A
	/// varying to B varying back to A ends at the second A with A's own flags.
	/// </summary>
	private bool CheckLaneProp(PropInfo info, HashSet<PropInfo> traversed = null)
	{
		if (traversed == null)
		{
			traversed = new HashSet<PropInfo>();
		}
		if (traversed.Contains(info))
		{
			return !info.m_requireHeightMap || info.m_requireWaterMap;
		}
		traversed.Add(info);
		if (info.m_requireHeightMap && !info.m_requireWaterMap)
		{
			return false;
		}
		if (info.m_variations != null)
		{
			for (int i = 0; i < info.m_variations.Length; i++)
			{
				// Variations whose final prop is null are skipped; one failing variation rejects
				// the whole prop.
				if (info.m_variations[i].m_finalProp != null && !this.CheckLaneProp(info.m_variations[i].m_finalProp, traversed))
				{
					return false;
				}
			}
		}
		return true;
	}

	/// <summary>
	/// Building version of the refresh. It shows the decoration checkbox and keeps loaded buildings
	/// that are asset-editor templates, have no Animator, are available in the asset editor and,
	/// when AIType is given, whose AI type can be assigned to it; for example typeof(PowerPoleAI)
	/// keeps PowerPoleAI and its subclasses. Wonders are excluded from the service tabs and
	/// gathered at the end in a tab of their own.
	/// </summary>
	public IEnumerator RefreshBuildingsCoroutine(Type AIType = null)
	{
		if (this.m_UseExistingDecoration != null)
		{
			this.m_UseExistingDecoration.Show();
		}
		this.CleanPanel();
		this.m_Groups.selectedIndex = -1;
		yield return 0;
		List<BuildingInfo> buildingInfos = new List<BuildingInfo>();
		for (uint index = 0u; index < PrefabCollection<BuildingInfo>.LoadedCount(); index += 1u)
		{
			BuildingInfo loaded = PrefabCollection<BuildingInfo>.GetLoaded(index);
			if (loaded != null && loaded.m_AssetEditorTemplate && loaded.GetComponent<Animator>() == null && (loaded.m_availableIn & ItemClass.Availability.AssetEditor) != ItemClass.Availability.None && (AIType == null || AIType.IsAssignableFrom(loaded.GetComponent<PrefabAI>().GetType())))
			{
				buildingInfos.Add(loaded);
			}
		}
		buildingInfos.Sort((BuildingInfo a, BuildingInfo b) => a.GetUncheckedLocalizedTitle().CompareTo(b.GetUncheckedLocalizedTitle()));
		bool separated = false;
		for (int i = 0; i < AssetImporterAssetTemplate.kServices.Length; i++)
		{
			ItemClass.SubService[] subServices;
			if (this.IsZoningServiceOrCampus(AssetImporterAssetTemplate.kServices[i].enumValue, out subServices, AssetImporterAssetTemplate.Filter.Buildings))
			{
				for (int j = 0; j < subServices.Length; j++)
				{
					string serviceName = (subServices[j] == ItemClass.SubService.None) ? AssetImporterAssetTemplate.kServices[i].enumName : subServices[j].Name("AssetImporter");
					if (!separated)
					{
						this.m_Groups.AddTab(base.name, UITemplateManager.GetAsGameObject(AssetImporterAssetTemplate.kImporterGroupSeparatorTemplate), UITemplateManager.GetAsGameObject(AssetImporterAssetTemplate.kImporterContainerTemplate), new Type[0]);
						this.UpdateProgress();
						separated = true;
					}
					UIButton uibutton = this.m_Groups.AddTab(serviceName, UITemplateManager.GetAsGameObject(AssetImporterAssetTemplate.kImporterGroupTemplate), UITemplateManager.GetAsGameObject(AssetImporterAssetTemplate.kImporterContainerTemplate), new Type[0]) as UIButton;
					this.UpdateProgress();
					uibutton.name = serviceName;
					uibutton.tooltip = Locale.Get("ASSETIMPORTER_CATEGORY", serviceName);
					string prefix = (AssetImporterAssetTemplate.kServices[i].enumValue == ItemClass.Service.PlayerEducation) ? string.Empty : "Zoning";
					// Unlike RefreshCoroutine, the sub-service tabs here are not disabled first,
					// and the plain education tab keeps the icon built from its own name.
					string foregroundSpriteFullBase = prefix + serviceName;
					uibutton.normalFgSprite = foregroundSpriteFullBase;
					uibutton.focusedFgSprite = foregroundSpriteFullBase + "Focused";
					uibutton.hoveredFgSprite = foregroundSpriteFullBase + "Hovered";
					uibutton.pressedFgSprite = foregroundSpriteFullBase + "Pressed";
					uibutton.disabledFgSprite = foregroundSpriteFullBase + "Disabled";
					UIComponent containerPanel = this.m_Groups.tabContainer.Find(serviceName + "Panel").Find("Container");
					int count = 0;
					for (int k = 0; k < buildingInfos.Count; k++)
					{
						if (buildingInfos[k].m_class.m_service == AssetImporterAssetTemplate.kServices[i].enumValue && buildingInfos[k].m_class.m_subService == subServices[j] && !buildingInfos[k].m_buildingAI.IsWonder())
						{
							count++;
							UIComponent uicomponent = containerPanel.AttachUIComponent(UITemplateManager.GetAsGameObject(AssetImporterAssetTemplate.kImporterItemTemplate));
							uicomponent.objectUserData = buildingInfos[k];
							uicomponent.name = buildingInfos[k].name;
							uicomponent.Find<UITextComponent>("Name").text = buildingInfos[k].GetUncheckedLocalizedTitle();
							// Level is shown for generic industry and for residential, commercial
							// and office; other industry sub-services and education hide it.
							if (buildingInfos[k].m_class.m_service == ItemClass.Service.Industrial && buildingInfos[k].m_class.m_subService != ItemClass.SubService.IndustrialGeneric || buildingInfos[k].m_class.m_service == ItemClass.Service.PlayerEducation)
							{
								uicomponent.Find<UILabel>("Level").isVisible = false;
							}
							else
							{
								uicomponent.Find<UILabel>("Level").text = buildingInfos[k].m_class.m_level.ToString();
							}
							SteamHelper.ExpansionBitMask expansionMask;
							SteamHelper.ModderPackBitMask modderPackMask;
							AssetImporterAssetTemplate.GetAssetDLCMask(buildingInfos[k], out expansionMask, out modderPackMask);
							this.SetDLCSprites(uicomponent, expansionMask, modderPackMask);
							UISprite uisprite = uicomponent.Find<UISprite>("Thumbnail");
							string text = buildingInfos[k].m_Thumbnail;
							UITextureAtlas uitextureAtlas = buildingInfos[k].m_Atlas;
							if (uitextureAtlas == null)
							{
								uitextureAtlas = uisprite.atlas;
							}
							if (string.IsNullOrEmpty(text) || uitextureAtlas[text] == null)
							{
								text = "ThumbnailBuildingDefault";
							}
							uisprite.atlas = uitextureAtlas;
							uisprite.spriteName = text;
							this.SetInfoIcon(buildingInfos[k], uicomponent.Find("InfoSprite"));
							int steps = containerPanel.isVisible ? 1 : 10;
							if (k % steps == 0)
							{
								yield return 0;
							}
						}
					}
					// Empty tabs are hidden; this branch leaves the selected tab alone.
					if (count == 0)
					{
						uibutton.Hide();
					}
				}
			}
			else
			{
				string serviceName = AssetImporterAssetTemplate.kServices[i].enumName;
				UIButton uibutton = this.m_Groups.AddTab(serviceName, UITemplateManager.GetAsGameObject(AssetImporterAssetTemplate.kImporterGroupTemplate), UITemplateManager.GetAsGameObject(AssetImporterAssetTemplate.kImporterContainerTemplate), new Type[0]) as UIButton;
				this.UpdateProgress();
				uibutton.name = serviceName;
				// Non-zoning tabs make index 0 the selected tab if none is selected yet, whether
				// or not this tab ends up with items.
				if (this.m_Groups.selectedIndex == -1)
				{
					this.m_Groups.selectedIndex = 0;
				}
				string foregroundSpriteFullBase = AssetImporterAssetTemplate.kServices[i].GetIconSpriteName(null);
				string localeID = "ASSETIMPORTER_CATEGORY";
				if (AssetImporterAssetTemplate.kServices[i].enumValue == ItemClass.Service.Fishing)
				{
					foregroundSpriteFullBase = "SubBarIndustryFishing";
				}
				else if (AssetImporterAssetTemplate.kServices[i].enumValue == ItemClass.Service.PoliceDepartment && SteamHelper.IsDLCOwned(SteamHelper.DLC.FinancialDistrictsDLC))
				{
					foregroundSpriteFullBase = AssetImporterAssetTemplate.kServices[i].GetIconSpriteName("PoliceAndBanks");
					localeID = "ASSETIMPORTER_CATEGORY_PU";
				}
				uibutton.tooltip = Locale.Get(localeID, serviceName);
				uibutton.normalFgSprite = foregroundSpriteFullBase;
				uibutton.focusedFgSprite = foregroundSpriteFullBase + "Focused";
				uibutton.hoveredFgSprite = foregroundSpriteFullBase + "Hovered";
				uibutton.pressedFgSprite = foregroundSpriteFullBase + "Pressed";
				uibutton.disabledFgSprite = foregroundSpriteFullBase + "Disabled";
				UIComponent containerPanel = this.m_Groups.tabContainer.Find(serviceName + "Panel").Find("Container");
				int count = 0;
				for (int k = 0; k < buildingInfos.Count; k++)
				{
					ItemClass.Service service = buildingInfos[k].m_class.m_service;
					if (service == ItemClass.Service.Disaster)
					{
						service = ItemClass.Service.FireDepartment;
					}
					if (service == AssetImporterAssetTemplate.kServices[i].enumValue && !buildingInfos[k].m_buildingAI.IsWonder())
					{
						count++;
						UIComponent uicomponent = containerPanel.AttachUIComponent(UITemplateManager.GetAsGameObject(AssetImporterAssetTemplate.kImporterItemTemplate));
						uicomponent.objectUserData = buildingInfos[k];
						uicomponent.name = buildingInfos[k].name;
						uicomponent.Find<UITextComponent>("Name").text = buildingInfos[k].GetUncheckedLocalizedTitle();
						uicomponent.Find<UILabel>("Level").isVisible = false;
						UISprite uisprite = uicomponent.Find<UISprite>("Thumbnail");
						SteamHelper.ExpansionBitMask expansionMask;
						SteamHelper.ModderPackBitMask modderPackMask;
						AssetImporterAssetTemplate.GetAssetDLCMask(buildingInfos[k], out expansionMask, out modderPackMask);
						this.SetDLCSprites(uicomponent, expansionMask, modderPackMask);
						string text = buildingInfos[k].m_Thumbnail;
						UITextureAtlas uitextureAtlas = buildingInfos[k].m_Atlas;
						if (uitextureAtlas == null)
						{
							uitextureAtlas = uisprite.atlas;
						}
						if (string.IsNullOrEmpty(text) || uitextureAtlas[text] == null)
						{
							text = "ThumbnailBuildingDefault";
						}
						uisprite.atlas = uitextureAtlas;
						uisprite.spriteName = text;
						this.SetInfoIcon(buildingInfos[k], uicomponent.Find("InfoSprite"));
						int steps = containerPanel.isVisible ? 1 : 10;
						if (k % steps == 0)
						{
							yield return 0;
						}
					}
				}
				if (count == 0)
				{
					uibutton.Hide();
				}
			}
		}
		// The Wonders tab is added unconditionally after all service tabs, so it appears even when
		// no loaded building is a wonder.
		string serviceName2 = "Wonders";
		UIButton uibutton2 = this.m_Groups.AddTab(serviceName2, UITemplateManager.GetAsGameObject(AssetImporterAssetTemplate.kImporterGroupTemplate), UITemplateManager.GetAsGameObject(AssetImporterAssetTemplate.kImporterContainerTemplate), new Type[0]) as UIButton;
		this.UpdateProgress();
		uibutton2.name = serviceName2;
		uibutton2.tooltip = Locale.Get("ASSETIMPORTER_CATEGORY", serviceName2);
		string text2 = "ToolbarIconWonders";
		uibutton2.normalFgSprite = text2;
		uibutton2.focusedFgSprite = text2 + "Focused";
		uibutton2.hoveredFgSprite = text2 + "Hovered";
		uibutton2.pressedFgSprite = text2 + "Pressed";
		uibutton2.disabledFgSprite = text2 + "Disabled";
		UIComponent containerPanel2 = this.m_Groups.tabContainer.Find(serviceName2 + "Panel").Find("Container");
		for (int k = 0; k < buildingInfos.Count; k++)
		{
			if (buildingInfos[k].m_buildingAI.IsWonder())
			{
				UIComponent uicomponent = containerPanel2.AttachUIComponent(UITemplateManager.GetAsGameObject(AssetImporterAssetTemplate.kImporterItemTemplate));
				uicomponent.objectUserData = buildingInfos[k];
				uicomponent.name = buildingInfos[k].name;
				uicomponent.Find<UITextComponent>("Name").text = buildingInfos[k].GetUncheckedLocalizedTitle();
				uicomponent.Find<UILabel>("Level").isVisible = false;
				UISprite uisprite = uicomponent.Find<UISprite>("Thumbnail");
				SteamHelper.ExpansionBitMask expansionMask;
				SteamHelper.ModderPackBitMask modderPackMask;
				AssetImporterAssetTemplate.GetAssetDLCMask(buildingInfos[k], out expansionMask, out modderPackMask);
				this.SetDLCSprites(uicomponent, expansionMask, modderPackMask);
				string text = buildingInfos[k].m_Thumbnail;
				UITextureAtlas uitextureAtlas = buildingInfos[k].m_Atlas;
				if (uitextureAtlas == null)
				{
					uitextureAtlas = uisprite.atlas;
				}
				if (string.IsNullOrEmpty(text) || uitextureAtlas[text] == null)
				{
					text = "ThumbnailBuildingDefault";
				}
				uisprite.atlas = uitextureAtlas;
				uisprite.spriteName = text;
				this.SetInfoIcon(buildingInfos[k], uicomponent.Find("InfoSprite"));
				// k indexes the whole building list here as well, so on a hidden Wonders tab a
				// yield happens only when a wonder sits at a multiple of 10.
				int steps = containerPanel2.isVisible ? 1 : 10;
				if (k % steps == 0)
				{
					yield return 0;
				}
			}
		}
		this.m_LoadingProgress.Hide();
		// Same overflow test as in RefreshCoroutine, now counting the Wonders tab too.
		this.m_tabStripScrollbar.parent.isVisible = (this.m_tabStripScrollbar.isVisible = (this.m_Groups.tabCount * 32f + 10f > this.m_tabStripScrollbar.width));
		yield break;
	}

	/// <summary>
	/// Shows the item's info badge with a tooltip key when the building is a pillar template, or
	/// its AI type is exactly DummyBuildingAI or PowerPoleAI; pillar status is checked first. AI
	/// subclasses do not match because the types are compared for equality. Any other building
	/// hides the badge, and a missing InfoSprite child is ignored.
	/// </summary>
	private void SetInfoIcon(BuildingInfo info, UIComponent component)
	{
		if (component != null)
		{
			Type type = info.GetAI().GetType();
			if (info.m_AssetEditorPillarTemplate)
			{
				component.isVisible = true;
				component.tooltipLocaleID = "ASSETIMPORTER_INFO_PILLAR";
			}
			else if (type == typeof(DummyBuildingAI))
			{
				component.isVisible = true;
				component.tooltipLocaleID = "ASSETIMPORTER_INFO_SUBBUILDING";
			}
			else if (type == typeof(PowerPoleAI))
			{
				component.isVisible = true;
				component.tooltipLocaleID = "ASSETIMPORTER_INFO_POWERPOLE";
			}
			else
			{
				component.isVisible = false;
			}
		}
	}

	/// <summary>
	/// Handles a click on an item. The previous button is set back to Normal before the new one is
	/// stored, so only one item looks selected. If the clicked source is not a UIButton, m_Selected
	/// becomes null and Continue is disabled. When a Continue button exists the method returns
	/// after updating it, so Select is only updated on layouts without Continue.
	/// </summary>
	public void OnClick(UIComponent comp, UIMouseEventParameter p)
	{
		if (p.source != null && p.source.objectUserData != null && p.source.objectUserData != null)
		{
			if (this.m_Selected != null)
			{
				this.m_Selected.state = UIButton.ButtonState.Normal;
			}
			this.m_Selected = (p.source as UIButton);
			this.m_SelectedPrefabInfo = (p.source.objectUserData as PrefabInfo);
			if (this.m_Selected != null && Singleton<AudioManager>.exists && this.m_SelectionSound != null)
			{
				Singleton<AudioManager>.instance.PlaySound(this.m_SelectionSound, 1f);
			}
			if (this.m_ContinueButton != null)
			{
				this.m_ContinueButton.isEnabled = (this.m_Selected != null && this.m_SelectedPrefabInfo != null);
				return;
			}
			if (this.m_SelectButton != null)
			{
				this.m_SelectButton.isEnabled = (this.m_Selected != null && this.m_SelectedPrefabInfo != null);
			}
		}
	}

	/// <summary>
	/// When the selected button loses focus its focused look is put back at once, so the pick stays
	/// highlighted.
	/// </summary>
	private void OnLostFocus(UIComponent comp, UIFocusEventParameter p)
	{
		if (p.lostFocus == this.m_Selected)
		{
			this.ShowSelection();
		}
	}

	/// <summary>
	/// Keeps the chosen item styled as Focused each frame, except while the mouse is over it, where
	/// the button's own hover state is left alone.
	/// </summary>
	private void ShowSelection()
	{
		if (this.m_Selected != null && !this.m_Selected.containsMouse)
		{
			this.m_Selected.state = UIButton.ButtonState.Focused;
		}
	}

	/// <summary>
	/// Releases focus from any released control that is neither the selected item nor under the
	/// mouse.
	/// </summary>
	protected void OnMouseUp(UIComponent comp, UIMouseEventParameter p)
	{
		if (p.source != this.m_Selected && p.source != UIInput.hoveredComponent)
		{
			p.source.Unfocus();
		}
	}

	/// <summary>
	/// Escape acts as Back, or as Cancel when the layout has no Back button; Return acts as
	/// Continue. Each handled key is marked used so it does not reach other handlers, and keys
	/// already used elsewhere are ignored.
	/// </summary>
	private void OnKeyDown(UIComponent comp, UIKeyEventParameter p)
	{
		if (!p.used)
		{
			if (p.keycode == KeyCode.Escape)
			{
				if (this.m_BackButton != null)
				{
					this.m_BackButton.SimulateClick();
				}
				else
				{
					this.m_CancelButton.SimulateClick();
				}
				p.Use();
				return;
			}
			if (p.keycode == KeyCode.Return)
			{
				this.m_ContinueButton.SimulateClick();
				p.Use();
			}
		}
	}

	/// <summary>
	/// Names of the UI templates that items, tab panels, tabs and the separator are made from;
	/// CleanPanel clears instances of these same four.
	/// </summary>
	private static readonly string kImporterItemTemplate = "ImporterItemTemplate";

	private static readonly string kImporterContainerTemplate = "ImporterTabPanelTemplate";

	private static readonly string kImporterGroupTemplate = "ImporterGroupTemplate";

	private static readonly string kImporterGroupSeparatorTemplate = "ImporterGroupSeparatorTemplate";

	/// <summary>
	/// Services in their asset-importer order; this array fixes the order and set of tabs that both
	/// refresh coroutines build.
	/// </summary>
	private static readonly PositionData<ItemClass.Service>[] kServices = Utils.GetOrderedEnumData<ItemClass.Service>("AssetImporter");

	private UIButton m_ContinueButton;

	private UIButton m_BackButton;

	private UIButton m_SelectButton;

	private UIButton m_CancelButton;

	private UITabstrip m_Groups;

	private UISprite m_LoadingProgress;

	private UICheckBox m_UseExistingDecoration;

	private UITextField m_Search;

	private UIScrollbar m_tabStripScrollbar;

	public AudioClip m_SelectionSound;

	public BuildingInfoSub m_BuildingSubMeshTemplate;

	public VehicleInfoSub m_VehicleSubMeshTemplate;

	/// <summary>
	/// Degrees per second that Update turns the progress sprite while it is visible.
	/// </summary>
	public float m_RotationSpeed = 280f;

	/// <summary>
	/// Button of the current pick; read by ShowSelection and OnLostFocus and cleared by Reset.
	/// </summary>
	protected UIButton m_Selected;

	/// <summary>
	/// Prefab of the current pick; OnContinue and OnSelect act on it and it is null after Reset.
	/// </summary>
	protected PrefabInfo m_SelectedPrefabInfo;

	protected AssetImporterAssetTemplate.TemplateMode m_TemplateMode;

	/// <summary>
	/// Set once loading completes, after which Update stops checking the LoadingManager.
	/// </summary>
	private bool m_Initialized;

	/// <summary>
	/// Receives the pick from OnSelect, or null from OnCancel.
	/// </summary>
	public AssetImporterAssetTemplate.ReferenceCallbackDelegate ReferenceCallback;

	private UILabel m_NameTooltip;

	public enum TemplateMode
	{
		Default,
		NoPreview
	}

	public delegate void ReferenceCallbackDelegate(PrefabInfo reference);

	public PrefabInfo selectedPrefabInfo
	{
		get
		{
			return this.m_SelectedPrefabInfo;
		}
		internal set
		{
			this.m_SelectedPrefabInfo = value;
		}
	}

	/// <summary>
	/// Reads the decoration checkbox, which only the buildings refresh shows.
	/// </summary>
	public bool loadExistingDecoration
	{
		get
		{
			return this.m_UseExistingDecoration.isChecked;
		}
	}

	/// <summary>
	/// Filters the items of the selected tab only, by a case-insensitive match on the localized
	/// title under the current culture; other tabs are filtered when OnIndexChanged reruns this.
	/// The text is trimmed first, so " bus " matches "Bus Depot", and blank text shows every item
	/// again.
	/// </summary>
	private void PerformSearch(string search)
	{
		UIPanel uipanel = this.m_Groups.tabContainer.components[this.m_Groups.selectedIndex] as UIPanel;
		UIScrollablePanel uiscrollablePanel = uipanel.Find<UIScrollablePanel>("Container");
		search = search.Trim();
		foreach (UIComponent uicomponent in uiscrollablePanel.components)
		{
			if (search == string.Empty)
			{
				uicomponent.isVisible = true;
			}
			else
			{
				string indexInText = ((PrefabInfo)uicomponent.objectUserData).GetUncheckedLocalizedTitle();
				uicomponent.isVisible = (indexInText.IndexOf(search, StringComparison.CurrentCultureIgnoreCase) != -1);
			}
		}
	}

	/// <summary>
	/// Chooses which prefabs a refresh lists; Buildings uses RefreshBuildingsCoroutine, every other
	/// value RefreshCoroutine, and Nothing lists no items.
	/// </summary>
	public enum Filter
	{
		Buildings,
		Vehicles,
		Citizens,
		CarTrailers,
		TrainCars,
		TrainEngines,
		TramTrailer,
		HelicopterTrailer,
		Props,
		Trees,
		CustomProps,
		CustomTrees,
		Roads,
		Pillars,
		LaneProps,
		Nothing
	}
}
