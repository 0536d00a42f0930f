/*
 * Drives the panel that lists saved custom assets and opens the chosen one for editing. Refresh
 * gathers every enabled main asset carrying custom asset metadata into the base class listing,
 * fills the list box and reselects the name remembered from the last load. Selection changes
 * update the name, description and snapshot preview, using locale text when it exists. OnLoad,
 * reached by Enter or a double-click, records the chosen asset's identity in simulation and
 * save-panel state, registers companion prefabs from the same package, then instantiates the main
 * prefab and hands it to the tool controller as the prefab being edited.
 */
using System;
using ColossalFramework;
using ColossalFramework.Globalization;
using ColossalFramework.IO;
using ColossalFramework.Packaging;
using ColossalFramework.PlatformServices;
using ColossalFramework.UI;
using UnityEngine;

public class LoadAssetPanel : LoadSavePanelBase<CustomAssetMetaData>
{
    public string m_forceEnvironment;
    /// <summary>
    /// Static, so the last loaded name is shared by every instance of the panel; Refresh uses it to
    /// restore the selection and falls back to index 0 when it is not found.
    /// </summary>
    private static string m_LastSaveName = null;

    private UILabel m_AssetName;
    private UILabel m_AssetDesc;
    private UILabel m_AssetDescLabel;
    private UITextureSprite m_SnapShot;
    private UIListBox m_SaveList;
    private UIButton m_LoadButton;

    /// <summary>
    /// Child controls are found by name after the base setup, and the handlers below use these
    /// fields without null checks.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        this.m_SaveList = base.Find<UIListBox>("SaveList");
        this.m_SaveList.eventSelectedIndexChanged += new PropertyChangedEventHandler<int>(this.OnListingSelectionChanged);
        this.m_AssetName = base.Find<UILabel>("AssetName");
        this.m_AssetDesc = base.Find<UILabel>("AssetDesc");
        this.m_AssetDescLabel = base.Find<UILabel>("AssetDescLabel");
        this.m_SnapShot = base.Find<UITextureSprite>("SnapShot");
        this.m_LoadButton = base.Find<UIButton>("Load");
    }

    /// <summary>
    /// The key is package name, a dot, the asset name and "_Data", e.g. package "P" and asset
    /// "Shop" give "P.Shop_Data". Localized text is returned only when that key exists under the
    /// given locale ID; otherwise, or with no package, the raw asset name is returned.
    /// </summary>
    private string SafeGetAssetString(string localeID, string assetName, Package package)
    {
        if (package != null)
        {
            string key = package.packageName + "." + assetName + "_Data";
            if (Locale.Exists(localeID, key))
            {
                return Locale.Get(localeID, key);
            }
        }
        return assetName;
    }

    /// <summary>
    /// The title locale ID depends on the asset type; any other type, Road included, returns the
    /// raw name without a locale lookup.
    /// </summary>
    private string SafeGetAssetName(CustomAssetMetaData metaData, Package package)
    {
        string localeID;

        if (metaData.type == CustomAssetMetaData.Type.Building)
        {
            localeID = "BUILDING_TITLE";
        }
        else if (metaData.type == CustomAssetMetaData.Type.Prop)
        {
            localeID = "PROPS_TITLE";
        }
        else if (metaData.type == CustomAssetMetaData.Type.Tree)
        {
            localeID = "TREE_TITLE";
        }
        else if (metaData.type == CustomAssetMetaData.Type.Vehicle)
        {
            localeID = "VEHICLE_TITLE";
        }
        else
        {
            return metaData.name;
        }
        return this.SafeGetAssetString(localeID, metaData.name, package);
    }

    /// <summary>
    /// Uses the same scheme as SafeGetAssetName but with description IDs; here Road maps to
    /// NET_DESC, while Vehicle has no mapping and falls back to the raw name.
    /// </summary>
    private string SafeGetAssetDesc(CustomAssetMetaData metaData, Package package)
    {
        string localeID;

        if (metaData.type == CustomAssetMetaData.Type.Building)
        {
            localeID = "BUILDING_DESC";
        }
        else if (metaData.type == CustomAssetMetaData.Type.Prop)
        {
            localeID = "PROPS_DESC";
        }
        else if (metaData.type == CustomAssetMetaData.Type.Tree)
        {
            localeID = "TREE_DESC";
        }
        else if (metaData.type == CustomAssetMetaData.Type.Road)
        {
            localeID = "NET_DESC";
        }
        else
        {
            return metaData.name;
        }
        return SafeGetAssetString(localeID, metaData.name, package);
    }

    /// <summary>
    /// True for exactly the four types that SafeGetAssetDesc maps (Building, Prop, Tree, Road), so
    /// the description and its label are shown only when a description lookup is possible.
    /// </summary>
    private bool IsDescRelevant(CustomAssetMetaData metaData, Package package)
    {
        if (metaData.type == CustomAssetMetaData.Type.Building)
        {
            return true;
        }
        else if (metaData.type == CustomAssetMetaData.Type.Prop)
        {
            return true;
        }
        else if (metaData.type == CustomAssetMetaData.Type.Tree)
        {
            return true;
        }
        else if (metaData.type == CustomAssetMetaData.Type.Road)
        {
            return true;
        }
        return false;
    }

    private void OnListingSelectionChanged(UIComponent comp, int sel)
    {
        // A negative index means nothing is selected, and the previous name, description and
        // snapshot are then left as they were.
        if (sel > -1)
        {
            CustomAssetMetaData metaData = GetListingMetaData(sel);
            m_AssetName.text = this.SafeGetAssetName(metaData, metaData.assetRef.package);
            bool isDescRelevant = this.IsDescRelevant(metaData, metaData.assetRef.package);
            this.m_AssetDesc.isVisible = isDescRelevant;
            this.m_AssetDescLabel.isVisible = isDescRelevant;
            m_AssetDesc.text = SafeGetAssetDesc(metaData, metaData.assetRef.package);
            // The previous snapshot was created by Instantiate below, so it is destroyed before
            // being replaced; otherwise each selection change would leave one texture behind.
            if (this.m_SnapShot.texture != null)
            {

                UnityEngine.Object.Destroy(this.m_SnapShot.texture);
            }
            if (metaData.imageRef != null)
            {

                this.m_SnapShot.texture = metaData.imageRef.Instantiate<Texture>();

                // Clamp wrapping keeps sampling at the image edges from wrapping around to the
                // opposite side.
                if (this.m_SnapShot.texture != null)
                {
                    m_SnapShot.texture.wrapMode = TextureWrapMode.Clamp;
                }
            }
            else
            {
                // The old texture was destroyed above, so the sprite is cleared rather than left
                // pointing at it.
                this.m_SnapShot.texture = null;
            }
        }
    }

    /// <summary>
    /// True when a tool controller exists but no prefab is being edited. In that state OnClosed
    /// unloads the level, and the close button is given the ASSETIMPORTER_BACKTOMAINMENU tooltip.
    /// </summary>
    bool willClose
    {
        get
        {
            return ToolsModifierControl.toolController != null && ToolsModifierControl.toolController.m_editPrefabInfo == null;
        }
    }

    /// <summary>
    /// While the panel is shown the autosave timer is paused, and it is resumed on hide; each step
    /// happens only if a LoadingManager exists.
    /// </summary>
    void OnVisibilityChanged(UIComponent comp, bool visible)
    {
        if (visible)
        {
            if (Singleton<LoadingManager>.exists)
            {
                Singleton<LoadingManager>.instance.autoSaveTimer.Pause();
            }
            // An empty tooltip ID is set when a prefab is already being edited, so the hint
            // appears only in the willClose case.
            Find<UIButton>("Close").tooltipLocaleID = willClose ? "ASSETIMPORTER_BACKTOMAINMENU" : string.Empty;
            Refresh(); //this method populates the local list used to populate the UI        
            this.component.CenterToParent();
            this.component.Focus();
        }
        else if(Singleton<LoadingManager>.exists)
        {
            Singleton<LoadingManager>.instance.autoSaveTimer.UnPause();
        }
    }

    void OnResolutionChanged(UIComponent comp, Vector2 previousResolution, Vector2 currentResolution)
    {

        this.component.CenterToParent();
    }

    /// <summary>
    /// When the panel itself gains focus, focus is passed on to the list so that arrow keys and
    /// Enter act on it at once.
    /// </summary>
    void OnEnterFocus(UIComponent comp, UIFocusEventParameter p)
    {
        if (p.gotFocus == this.component)
        {

            this.m_SaveList.Focus();
        }
    }

    /// <summary>
    /// Escape closes the panel. Return is consumed even when the load button is disabled, which
    /// Refresh does for an empty listing, so in that case the key neither loads nor reaches other
    /// handlers.
    /// </summary>
    public void OnKeyDown(UIComponent comp, UIKeyEventParameter p)
    {
        if (!p.used)
        {
            if (p.keycode == KeyCode.Escape)
            {
                this.OnClosed();
                p.Use();
            }
            else if (p.keycode == KeyCode.Return)
            {
                p.Use();
                if (this.m_LoadButton.isEnabled)
                {
                    OnLoad();
                }
            }
        }
    }

    void OnItemDoubleClick(UIComponent comp, int sel)
    {
        // Only double-clicks on the save list that hit an item count. The selection is synced
        // first because OnLoad reads m_SaveList.selectedIndex, not the clicked index.
        if (comp == m_SaveList && sel != -1)
        {
            if (m_SaveList.selectedIndex != sel)
            {
                m_SaveList.selectedIndex = sel;
            }
            OnLoad();
        }
    }

    protected override void Refresh()
    {
        using (AutoProfile.Start("LoadAssetPanel.Refresh()"))
        {
            // The base listing is emptied first so that each opening rebuilds it instead of
            // appending duplicates.
            ClearListing();

            Package.Asset[] assets = PackageManager.FilterAssets(
                new Package.AssetType[] {
                    UserAssetType.CustomAssetMetaData
                });

            foreach (Package.Asset current in assets)
            {
                // Disabled and non-main assets are skipped. A metadata entry that throws while
                // being instantiated is logged and left out instead of aborting the whole refresh.
                if (current != null && current.isEnabled && current.isMainAsset)
                {
                    try
                    {
                        CustomAssetMetaData metaData = current.Instantiate<CustomAssetMetaData>();
                        AddToListing(current.name, metaData.timeStamp, current, metaData, true, false);
                    }
                    catch (Exception e)
                    {
                        CODebugBase<LogChannel>.Error(LogChannel.Serialization, "'" + current.name + "' failed to load.\n" + e.ToString());
                    }
                }
            }

            this.m_SaveList.items = this.GetListingItems();
            if (this.GetListingCount() > 0)
            {
                // The previous selection is restored by name; e.g. if the last loaded asset now
                // sits at index 3, index 3 is selected, and if it is gone FindIndexOf gives -1 and
                // the first entry is used.
                int num = base.FindIndexOf(LoadAssetPanel.m_LastSaveName);
                this.m_SaveList.selectedIndex = ((num != -1) ? num : 0);
                this.m_LoadButton.isEnabled = true;
            }
            else
            {
                this.m_LoadButton.isEnabled = false;
            }
        }
    }

    public override void OnClosed()
    {
        base.OnClosed();
        // The check runs after the base close logic, and the level is unloaded only when no prefab
        // is being edited.
        if (this.willClose)
        {
            LoadingManager.instance.UnloadLevel();
        }
    }

    /// <summary>
    /// Expects a selected item, since name, metadata and package are all read through
    /// m_SaveList.selectedIndex.
    /// </summary>
    public void OnLoad()
    {
        this.CloseEverything();
        // The chosen name is kept here for the next Refresh and also shared with SaveAssetPanel.
        LoadAssetPanel.m_LastSaveName = this.GetListingName(m_SaveList.selectedIndex);
        SaveAssetPanel.lastLoadedName = LoadAssetPanel.m_LastSaveName;
        CustomAssetMetaData metaData = this.GetListingMetaData(m_SaveList.selectedIndex);
        this.PrintModsInfo(metaData);
        SaveAssetPanel.lastLoadedAsset = this.SafeGetAssetName(metaData, metaData.assetRef.package);
        var selectedPackage = this.GetListingPackageName(m_SaveList.selectedIndex);
        PublishedFileId workshopId = PublishedFileId.invalid;
        ulong result;
        // A package name that parses as an unsigned 64-bit number is taken as a workshop item ID,
        // e.g. "123456" becomes PublishedFileId(123456); any other name leaves the ID invalid.
        if (ulong.TryParse(selectedPackage, out result))
        {
            workshopId = new PublishedFileId(result);
        }
        SimulationManager.instance.m_metaData.m_WorkshopPublishedFileId = workshopId;
        SimulationManager.instance.m_metaData.m_gameInstanceIdentifier = metaData.guid;
        UIView.library.Hide(this.GetType().Name, 1);
        // Everything below needs the ToolController on the object tagged GameController; if that
        // object is missing, no prefab is loaded at all.
        GameObject gameObject = GameObject.FindGameObjectWithTag("GameController");
        if (gameObject != null)
        {
            ToolController component = gameObject.GetComponent<ToolController>();
            // For vehicles, each other metadata entry in the same package is instantiated and
            // registered as a VehicleInfo prefab.
            if (metaData.type == CustomAssetMetaData.Type.Vehicle)
            {
                Package.Asset[] assetList2 = metaData.assetRef.package.FilterAssets(new Package.AssetType[] { UserAssetType.CustomAssetMetaData });
                foreach (Package.Asset asset2 in assetList2)
                {
                    CustomAssetMetaData cdata = asset2.Instantiate<CustomAssetMetaData>();
                    if (cdata.assetRef.checksum != metaData.assetRef.checksum) // avoid conflicts in case we re-load the same asset twice
                    {
                        GameObject prefab = cdata.assetRef.Instantiate<GameObject>();
                        // Prefixing the package name gives the package.prefab form that FindLoaded
                        // checks, so a prefab already in the collection is not initialized a
                        // second time.
                        prefab.name = cdata.assetRef.package.packageName + "." + prefab.name;
                        // The instantiated object is deactivated so that it stays out of the
                        // scene.
                        prefab.SetActive(false);
                        VehicleInfo com = prefab.GetComponent<VehicleInfo>();
                        if (com != null && PrefabCollection<VehicleInfo>.FindLoaded(prefab.name) == null)
                        {
                            PrefabCollection<VehicleInfo>.InitializePrefabs("Custom Assets", com, null);
                            if (com.m_lodObject != null)
                            {
                                com.m_lodObject.SetActive(false);
                            }
                            PrefabCollection<VehicleInfo>.BindPrefabs();
                        }
                    }
                }
            }
            else if (metaData.type == CustomAssetMetaData.Type.Building)
            {
                // For buildings, every SubBuilding entry in the package is registered the same
                // way, so it is in the BuildingInfo collection before the main prefab is set up
                // below.
                Package.Asset[] assetList2 = metaData.assetRef.package.FilterAssets(new Package.AssetType[] { UserAssetType.CustomAssetMetaData });
                foreach (Package.Asset asset2 in assetList2)
                {
                    CustomAssetMetaData cdata = asset2.Instantiate<CustomAssetMetaData>();
                    if (cdata.type == CustomAssetMetaData.Type.SubBuilding && cdata.assetRef != null)
                    {
                        GameObject prefab = cdata.assetRef.Instantiate<GameObject>();
                        prefab.name = cdata.assetRef.package.packageName + "." + prefab.name;
                        prefab.SetActive(false);
                        BuildingInfo bcom = prefab.GetComponent<BuildingInfo>();
                        if (bcom != null && PrefabCollection<BuildingInfo>.FindLoaded(prefab.name) == null)
                        {
                            PrefabCollection<BuildingInfo>.InitializePrefabs("Custom Assets", bcom, null);
                            if (bcom.m_lodObject != null)
                            {
                                bcom.m_lodObject.SetActive(false);
                            }
                            PrefabCollection<BuildingInfo>.BindPrefabs();
                        }
                    }
                }
            }
            else if (metaData.type == CustomAssetMetaData.Type.Road)
            {
                // For roads, Pillar entries are registered as buildings first. Unlike the branches
                // above, they are initialized even when the name is already loaded, passing that
                // name as wantedName, or null when it is not loaded.
                Package.Asset[] assetList2 = metaData.assetRef.package.FilterAssets(new Package.AssetType[] { UserAssetType.CustomAssetMetaData });
                foreach (Package.Asset asset2 in assetList2)
                {
                    CustomAssetMetaData cdata = asset2.Instantiate<CustomAssetMetaData>();
                    if (cdata.type == CustomAssetMetaData.Type.Pillar && cdata.assetRef != null)
                    {
                        GameObject prefab = cdata.assetRef.Instantiate<GameObject>();
                        prefab.name = cdata.assetRef.package.packageName + "." + prefab.name;
                        prefab.SetActive(false);
                        BuildingInfo bcom = prefab.GetComponent<BuildingInfo>();
                        if (bcom != null)
                        {
                            if (bcom.m_lodObject != null)
                            {
                                bcom.m_lodObject.SetActive(false);
                            }
                            var wantedName = PrefabCollection<BuildingInfo>.LoadedExists(prefab.name) ? prefab.name : null;
                            PrefabCollection<BuildingInfo>.InitializePrefabs("Custom Assets", bcom, wantedName);
                            bcom.CheckReferences();
                            PrefabCollection<BuildingInfo>.BindPrefabs();
                        }
                    }
                }

                // Building render data is refreshed after the pillars are registered and before
                // the elevations, which are handled in a second pass over the same asset list.
                BuildingManager.instance.InitRenderData();

                foreach (Package.Asset asset2 in assetList2)
                {
                    CustomAssetMetaData cdata = asset2.Instantiate<CustomAssetMetaData>();
                    // RoadElevation entries are registered as NetInfo prefabs under the same
                    // wantedName rule as the pillars.
                    if (cdata.type == CustomAssetMetaData.Type.RoadElevation && cdata.assetRef != null)
                    {
                        GameObject prefab = cdata.assetRef.Instantiate<GameObject>();
                        prefab.name = cdata.assetRef.package.packageName + "." + prefab.name;
                        prefab.SetActive(false);
                        NetInfo bcom = prefab.GetComponent<NetInfo>();
                        if (bcom != null)
                        {

                            var wantedName = PrefabCollection<NetInfo>.LoadedExists(prefab.name) ? prefab.name : null;
                            PrefabCollection<NetInfo>.InitializePrefabs("Custom Assets", bcom, wantedName);
                            bcom.CheckReferences();
                            PrefabCollection<NetInfo>.BindPrefabs();
                        }
                    }
                }
            }

            // The main asset is instantiated last, after its companion prefabs are already in
            // their collections.
            GameObject prefab2 = metaData.assetRef.Instantiate<GameObject>();

            if (prefab2 != null)
            {
                PrefabInfo prefabInfo = prefab2.GetComponent<PrefabInfo>();
                // The tooltip atlas is set to the prefab's own atlas only when that atlas contains
                // the named thumbnail sprite.
                if (prefabInfo.m_Atlas != null)
                {
                    if (!string.IsNullOrEmpty(prefabInfo.m_InfoTooltipThumbnail))
                    {
                        if (prefabInfo.m_Atlas[prefabInfo.m_InfoTooltipThumbnail] != null)
                        {
                            prefabInfo.m_InfoTooltipAtlas = prefabInfo.m_Atlas;
                        }
                    }
                }

                if (prefabInfo is CitizenInfo)
                {
                    CitizenInfo ccom = prefabInfo as CitizenInfo;
                    ccom.InitializeCustomPrefab(metaData); //must be called to properly initialise asset
                    ccom.GetComponent<Animator>().cullingMode = AnimatorCullingMode.AlwaysAnimate;
                }

                if (prefabInfo is NetInfo)
                {
                    // A road is registered in the NetInfo collection under its package-prefixed
                    // name. The editor then works on a separate instance from
                    // AssetEditorRoadUtils.InstantiatePrefab, not on the registered source.
                    prefab2.name = metaData.assetRef.package.packageName + "." + prefab2.name;
                    var wantedName = PrefabCollection<NetInfo>.LoadedExists(prefab2.name) ? prefab2.name : null;
                    var sourceNetInfo = (NetInfo)prefabInfo;
                    PrefabCollection<NetInfo>.InitializePrefabs("Custom Assets", sourceNetInfo, wantedName);
                    sourceNetInfo.CheckReferences();
                    PrefabCollection<NetInfo>.BindPrefabs();
                    
                    // Instantiate prefab for editing
                    prefabInfo = AssetEditorRoadUtils.InstantiatePrefab(sourceNetInfo);
                }
                else
                {
                    // Every other prefab type is initialized in place, checked and flagged as
                    // initialized.
                    prefabInfo.InitializePrefab();
                    prefabInfo.CheckReferences();
                    prefabInfo.m_prefabInitialized = true;
                }

                // Once this is set, willClose becomes false, so closing the panel no longer
                // unloads the level.
                component.m_editPrefabInfo = prefabInfo;
                // The template is looked up in the collection matching the edited prefab's type. A
                // null template name clears it, while a type with no matching branch leaves the
                // previous value unchanged.
                if (metaData.templateName != null)
                {
                    if (prefabInfo is BuildingInfo)
                    {
                        component.m_templatePrefabInfo = PrefabCollection<BuildingInfo>.FindLoaded(metaData.templateName);
                    }
                    else if (prefabInfo is CitizenInfo)
                    {
                        component.m_templatePrefabInfo = PrefabCollection<CitizenInfo>.FindLoaded(metaData.templateName);
                    }
                    else if (prefabInfo is VehicleInfo)
                    {
                        component.m_templatePrefabInfo = PrefabCollection<VehicleInfo>.FindLoaded(metaData.templateName);
                    }
                    else if (prefabInfo is PropInfo)
                    {
                        component.m_templatePrefabInfo = PrefabCollection<PropInfo>.FindLoaded(metaData.templateName);
                    }
                    else if (prefabInfo is TreeInfo)
                    {
                        component.m_templatePrefabInfo = PrefabCollection<TreeInfo>.FindLoaded(metaData.templateName);
                    }
                    else if (prefabInfo is NetInfo)
                    {
                        component.m_templatePrefabInfo = PrefabCollection<NetInfo>.FindLoaded(metaData.templateName);
                    }
                }
                else
                {
                    component.m_templatePrefabInfo = null;
                }
                // The description is stored for the save panel only after the prefab is fully set
                // up.
                SaveAssetPanel.lastAssetDescription = this.SafeGetAssetDesc(metaData, metaData.assetRef.package);
            }
        }
    }
}
