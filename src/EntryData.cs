/*
 * Wraps one content-manager row's data, which is a packaged asset, a mod plugin or a bare workshop
 * id, and derives its display name, required DLC masks and timestamps. GenerateData runs in every
 * constructor, and workshop entries stay pending until OnDetailsReceived supplies details, title
 * and author. Author names that are not known yet are tracked in a static per-creator table, which
 * the platform's persona-change event drains. SetActive routes enabling through DLC checks and,
 * for district styles and mods, a disclaimer modal whose callback applies the change later. Static
 * comparison methods order entries for the list's sort modes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ColossalFramework;
using ColossalFramework.Globalization;
using ColossalFramework.Packaging;
using ColossalFramework.PlatformServices;
using ColossalFramework.Plugins;
using ColossalFramework.UI;
using ICities;
using UnityEngine;

public class EntryData
{
    /// <summary>
    /// Treats two entries as equal when their entry names match, so a hash set built with it keeps
    /// only one entry per name.
    /// </summary>
    public class EqualityComparer : IEqualityComparer<EntryData>
    {
        public bool Equals(EntryData x, EntryData y)
        {
            return x.entryName == y.entryName;
        }

        public int GetHashCode(EntryData obj)
        {
            return obj.entryName.GetHashCode();
        }
    }

    /// <summary>
    /// Static and keyed by entry name, so every instance with the same name reads and writes one
    /// shared value.
    /// </summary>
    private static Dictionary<string, float> m_lastUpdate;

    /// <summary>
    /// Maps a workshop creator to the entries that still wait for that creator's persona name.
    /// </summary>
    private static Dictionary<UserID, HashSet<EntryData>> m_namesPending;

    static EntryData()
    {
        m_lastUpdate = new Dictionary<string, float>();

        m_namesPending = new Dictionary<UserID, HashSet<EntryData>>();
        Comparer = new EntryData.EqualityComparer();
        // Hooked up once, the first time the type is used, so name updates reach entries whatever
        // instance asked for them.
        PlatformService.eventPersonaStateChange += (PlatformService.PersonaStateChangeHandler)OnNameReceived;
    }

    //---------------Attributes----------------//

    private Package.Asset m_Asset;
    private PluginManager.PluginInfo m_PluginInfo;
    /// <summary>
    /// Stays invalid for local assets and mods, and most sort and date logic tells workshop entries
    /// from local ones by this.
    /// </summary>
    private PublishedFileId m_PublishedFileId = PublishedFileId.invalid;
    private UGCDetails m_WorkshopDetails;
    /// <summary>
    /// True from construction for any valid id, including assets and plugins, until
    /// OnDetailsReceived accepts matching details.
    /// </summary>
    private bool m_DetailsPending;
    private SteamHelper.ExpansionBitMask m_RequiredExpansionMask;
    private SteamHelper.ModderPackBitMask m_RequiredModderPackMask;
    private MetaData m_MetaData;
    private Texture2D m_PreviewImage;
    /// <summary>
    /// The UI row currently showing this entry, refreshed when selection, details or author name
    /// change.
    /// </summary>
    private PackageEntry m_AttachedEntry;
    private string m_EntryName = string.Empty;
    private string m_AuthorName = string.Empty;
    private DateTime m_UpdateTime;
    /// <summary>
    /// Set when the instance is built and used by updated when no other source of time applies.
    /// </summary>
    private DateTime m_CreatedTime = System.DateTime.Now;
    private bool m_Selected;

    #region Constructor

    static EntryData.EqualityComparer Comparer;

    /// <summary>
    /// Each constructor records its source and id and then derives everything else through
    /// GenerateData.
    /// </summary>
    public EntryData(Package.Asset asset)
    {
        this.m_Asset = asset;
        this.m_PublishedFileId = asset.package.GetPublishedFileID();
        GenerateData();
    }

    public EntryData(PluginManager.PluginInfo info)
    {
        this.m_PluginInfo = info;
        this.m_PublishedFileId = info.publishedFileID;
        GenerateData();
    }

    public EntryData(PublishedFileId id)
    {
        this.m_PublishedFileId = id;
        GenerateData();
    }

    #endregion


    #region Properties

    /// <summary>
    /// Setting the flag also redraws the background of the attached row, if any.
    /// </summary>
    public bool selected
    {
        get
        {
            return m_Selected;
        }
        set
        {
            m_Selected = value;
            if (m_AttachedEntry != null)
            {
                m_AttachedEntry.UpdateBackground();
            }
        }
    }

    public Package.Asset asset
    {
        get
        {
            return this.m_Asset;
        }
    }

    /// <summary>
    /// Null for plugin and bare-id entries, which have no asset.
    /// </summary>
    public Package package
    {
        get
        {
            return m_Asset != null ? m_Asset.package : null;
        }
    }

    public PluginManager.PluginInfo pluginInfo
    {
        get
        {
            return this.m_PluginInfo;
        }
    }

    public UGCDetails workshopDetails
    {
        get
        {
            return this.m_WorkshopDetails;
        }
    }

    public PublishedFileId publishedFileId
    {
        get
        {
            return this.m_PublishedFileId;
        }
    }

    public bool detailsPending
    {
        get
        {
            return this.m_DetailsPending;
        }
    }

    public PackageEntry attachedEntry
    {
        get
        {
            return this.m_AttachedEntry;
        }
        set
        {
            this.m_AttachedEntry = value;
        }
    }

    public string entryName
    {
        get
        {
            return this.m_EntryName;
        }
    }

    public string authorName
    {
        get
        {
            return this.m_AuthorName;
        }
    }

    public System.DateTime updateTime
    {
        get
        {
            return this.m_UpdateTime;
        }
    }

    public SteamHelper.ExpansionBitMask requiredExpansionMask
    {
        get
        {
            return this.m_RequiredExpansionMask;
        }
    }

    public SteamHelper.ModderPackBitMask requiredModderPackMask
    {
        get
        {
            return this.m_RequiredModderPackMask;
        }
    }

    public Texture2D previewImage
    {
        get
        {
            return this.m_PreviewImage;
        }
        set
        {
            this.m_PreviewImage = value;
        }
    }

    public MetaData metaData
    {
        get
        {
            return this.m_MetaData;
        }
    }

    /// <summary>
    /// Picks the first available source: workshop details, then asset metadata, then the cloud or
    /// file timestamp of the package, then the mod folder time.
    /// </summary>
    public DateTime updated
    {
        get
        {
            if (this.m_PublishedFileId != PublishedFileId.invalid && !this.m_DetailsPending)
            {
                // timeUpdated is Unix seconds, so a value of 86400 becomes 1970-01-02 00:00 UTC
                // before it is converted to local time.
                return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds((double)this.m_WorkshopDetails.timeUpdated).ToLocalTime();
            }

            if (this.m_Asset != null)
            {
                // Color corrections and the listed built-in district styles skip their metadata
                // stamp and use the package's timestamp.
                if (this.m_MetaData != null && !(this.m_MetaData is ColorCorrectionMetaData) && this.m_Asset.name != DistrictStyle.kEuropeanStyleName && this.m_Asset.name != DistrictStyle.kEuropeanSuburbiaStyleName && this.m_Asset.name != DistrictStyle.kModderPack5StyleName && this.m_Asset.name != DistrictStyle.kModderPack11StyleName && this.m_Asset.name != DistrictStyle.kModderPack14StyleName)
                {
                    return this.m_MetaData.getTimeStamp.ToLocalTime();
                }
                if (package != null && !string.IsNullOrEmpty(package.packagePath))
                {
                    // Cloud packages use the cloud service's stamp, and only while the cloud is
                    // enabled; other packages use the file's last write time.
                    if (PackageManager.IsCloudPath(package.packagePath) && PlatformService.cloud.enabled)
                    {
                        return PlatformService.cloud.GetTimeStamp(PackageManager.GetCloudPath(package.packagePath)).ToLocalTime();
                    }
                    return File.GetLastWriteTimeUtc(package.packagePath).ToLocalTime();
                }
            }
            else if (this.m_PluginInfo != null)
            {
                return PackageEntry.GetLocalModTimeUpdated(this.m_PluginInfo.modPath).ToLocalTime();
            }

            // An entry with no asset, plugin or details reports the time it was created, which puts
            // it first when sorting by updated.
            return this.m_CreatedTime;
        }
    }
    
    /// <summary>
    /// Reads 0 when the entry has no name or no value was stored, and writes are dropped for an
    /// empty name.
    /// </summary>
    public float LastUpdate
    {
        get
        {
            float value = 0;
            if (!string.IsNullOrEmpty(m_EntryName))
            {
                m_lastUpdate.TryGetValue(m_EntryName, out value);
            }
            return value;
        }
        set
        {
            if (!string.IsNullOrEmpty(m_EntryName))
            {
                m_lastUpdate[m_EntryName] = value;
            }
        }
    }

    #endregion
    

    #region Filtering
    
    /// <summary>
    /// Filters apply only to assets with metadata: one filter found as a case-insensitive substring
    /// of any tag is enough, so filter "road" passes tag "Roads". Search terms then need at least
    /// one term inside the name or author, and no terms at all means a match.
    /// </summary>
    public bool IsMatch(CategoryContentPanel.SearchTokens tokens)
    {
        if (m_Asset != null && this.metaData != null && tokens.filters.Count > 0)
        {
            bool match = false;
            foreach (string filter in tokens.filters)
            {
                foreach (string tag in metaData.getTags)
                {
                    if (tag.IndexOf(filter, StringComparison.InvariantCultureIgnoreCase) != -1)
                    {
                        match = true;
                        break;
                    }
                }
                if (match)
                    break;
            }
            if (!match)
                return false;
        }

        if (tokens.searchTerms.Count > 0)
        {
            foreach (string token in tokens.searchTerms)
            {
                if (m_EntryName.IndexOf(token, StringComparison.InvariantCultureIgnoreCase) != -1)
                {
                    return true;
                }
                if (m_AuthorName.IndexOf(token, StringComparison.InvariantCultureIgnoreCase) != -1)
                {
                    return true;
                }
            }

            if (!string.IsNullOrEmpty(m_AuthorName))
            {
                foreach (string token in tokens.searchTerms)
                {
                    if (m_AuthorName.IndexOf(token, StringComparison.InvariantCultureIgnoreCase) != -1)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
        return true;
    }

    #endregion
    

    #region Activation

    /// <summary>
    /// An asset's flag wins over a plugin's, and a bare workshop id is never active.
    /// </summary>
    public bool IsActive()
    {
        if (m_Asset != null)
        {
            return this.m_Asset.isEnabled;
        }
        if (this.m_PluginInfo != null)
        {
            return this.m_PluginInfo.isEnabled;
        }
        return false;
    }

    /// <summary>
    /// Metadata is checked first, and only assets have metadata, so mods fall through to the
    /// plugin's builtin flag.
    /// </summary>
    public bool IsBuiltin()
    {
        if (m_MetaData != null)
        {
            return this.m_MetaData.getBuiltin;
        }
        if (this.m_PluginInfo != null)
        {
            return this.m_PluginInfo.isBuiltin;
        }
        return false;
    }

    /// <summary>
    /// Deletes the launcher's continue-save file when it points at this save, where the city name
    /// matches desc and the package's main asset matches title. Any failure while reading or
    /// parsing is logged and not rethrown.
    /// </summary>
    public void CheckDeleteContinueSave()
    {
        if (asset != null)
        {
            try
            {
                var saveMetaData = this.metaData as SaveGameMetaData;
                if (saveMetaData != null)
                {
                    if(File.Exists(SavePanel.continueSaveDataLocation))
                    {
                        var folderJsonString = File.ReadAllText(SavePanel.continueSaveDataLocation);

                        if(!string.IsNullOrEmpty(folderJsonString))
                        {
                            var currentCitySaveData = JsonUtility.FromJson<SavePanel.LauncherContinueSaveData>(folderJsonString);

                            if (currentCitySaveData != null && saveMetaData.cityName == currentCitySaveData.desc && saveMetaData.assetRef.package.packageMainAsset == currentCitySaveData.title)
                            {
                                File.Delete(SavePanel.continueSaveDataLocation);
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                Debug.LogError(ex);
            }
        }
    }

    /// <summary>
    /// The disclaimer modal is asynchronous, so when it is shown this method returns at once and
    /// the change is applied in the callback once the user answers.
    /// </summary>
    public void SetActive(bool active)
    {
        if (m_Asset != null)
        {
            // Disabling a save first drops the continue-save record if it names this save.
            if (m_Asset.type == UserAssetType.SaveGameMetaData && !active)
            {
                CheckDeleteContinueSave();
            }

            if (m_Asset.type == UserAssetType.DistrictStyleMetaData)
            {
                var agreed = new SavedBool(Settings.agreedStylesDisclaimer, Settings.gameSettingsFile, false);
                
                // With a stored agreement the style is toggled directly, and without one only
                // enabling asks for the disclaimer.
                if (agreed)
                {
                    m_Asset.isEnabled = active;
                }
                else if (active)
                {
                    DisclaimerPanel.ShowModal(Settings.agreedStylesDisclaimer, agreed, (component, r)=>{
                        // A result above 0 means accepted; the agreement is saved and the style
                        // enabled, while 0 calls back here with false, which reaches the
                        // no-agreement disable branch and reverts the row's checkbox.
                        if (r > 0)
                        {
                            agreed.value = true;
                            m_Asset.isEnabled = active;
                            if (r == 1)
                            {
                                // Show again
                                agreed.Delete();
                            }
                        }
                        else
                        {
                            SetActive(false);
                        }
                        
                    });
                }
                else
                {
                    // Disabling without an agreement still works, and the row's checkbox is
                    // reverted to match the asset.
                    m_Asset.isEnabled = active;
                    if (m_AttachedEntry != null)
                    {
                        m_AttachedEntry.RevertChecked();
                    }
                }
            }
            else if (IsDLCEnabled())
            {
                m_Asset.isEnabled = active;

                if (m_Asset.type == UserAssetType.CustomAssetMetaData)
                {
                    ActivateSideAssets(active);
                }

                // Tells the package manager that asset states changed after the toggle.
                PackageManager.ForceAssetStateChanged();
            }
        }
        else if (this.m_PluginInfo != null)
        {
            var agreed = new SavedBool(Settings.agreedModsDisclaimer, Settings.gameSettingsFile, false);
            if (agreed)
            {
                m_PluginInfo.isEnabled = active;
            }
            else if (active)
            {
                // Built-in mods are enabled without the disclaimer.
                if (m_PluginInfo.isBuiltin)
                {
                    m_PluginInfo.isEnabled = true;
                }
                else
                {
                    DisclaimerPanel.ShowModal(Settings.agreedModsDisclaimer, agreed, (component, r)=>{
                        if (r > 0)
                        {
                            agreed.value = true;
                            m_PluginInfo.isEnabled = true;
                            if (r == 1)
                            {
                                // Show again
                                agreed.Delete();
                            }
                        }
                        else
                        {
                            // Declining calls back here with false, which lands in the plain
                            // disable branch, and then the row's checkbox is reverted.
                            SetActive(false);

                            if (m_AttachedEntry != null)
                            {
                                m_AttachedEntry.RevertChecked();
                            }
                        }
                    });
                }
            }
            else
            {
                m_PluginInfo.isEnabled = false;
            }
        }
    }

    /// <summary>
    /// Applies the main asset's state to every custom asset in the same package whose metadata type
    /// is one of the five listed sub-asset types; all other assets are left unchanged.
    /// </summary>
    private void ActivateSideAssets(bool active)
    {
        CustomAssetMetaData prop = m_MetaData != null ? m_MetaData as CustomAssetMetaData : null;
        if (prop != null)
        {
            foreach (Package.Asset asset in this.package.FilterAssets(UserAssetType.CustomAssetMetaData))
            {
                CustomAssetMetaData otherProp = asset.Instantiate<CustomAssetMetaData>();
                if (otherProp != null && 
                    (
                        otherProp.type == CustomAssetMetaData.Type.PropVariation ||
                        otherProp.type == CustomAssetMetaData.Type.SubBuilding ||
                        otherProp.type == CustomAssetMetaData.Type.Trailer ||
                        otherProp.type == CustomAssetMetaData.Type.Pillar ||
                        otherProp.type == CustomAssetMetaData.Type.RoadElevation
                    ))
                {
                    asset.isEnabled = active;
                }
            }
        }
    }

    /// <summary>
    /// Passes when no required bit is missing from the owned bits: if bits A and B are required and
    /// only B is owned, required &amp; ~owned leaves A, so the result is false.
    /// </summary>
    public bool IsDLCEnabled()
    {
        var ownedExpansions = SteamHelper.GetOwnedExpansionMask();
        var ownedModderPacks = SteamHelper.GetOwnedModderPackMask();

        return (m_RequiredExpansionMask & ~ownedExpansions) == 0 && (m_RequiredModderPackMask & ~ownedModderPacks) == 0;
    }

    #endregion


    /// <summary>
    /// Clears the link only when the caller is the row currently attached, so a row letting go of
    /// an entry cannot detach a newer row.
    /// </summary>
    public void ResetAttachedEntry(PackageEntry source)
    {
        if (this.m_AttachedEntry == source)
        {
            this.m_AttachedEntry = null;
        }
    }

    public void OnDetailsReceived(UGCDetails details, bool ioError)
    {
        // Details for any other id are ignored.
        if(this.m_PublishedFileId == details.publishedFileId)
        {
            LastUpdate = Time.time;

            m_WorkshopDetails = details;
            // Only bare-id entries take the workshop title as their name; assets and mods keep
            // their derived names.
            if (m_Asset == null && this.m_PluginInfo == null)
            {
                this.m_EntryName = this.m_WorkshopDetails.title;
            }
            // The persona name may not be known yet, so the entry is also registered for a later
            // name update.
            this.m_AuthorName = new Friend(m_WorkshopDetails.creatorID).personaName;
            this.m_UpdateTime = new System.DateTime(1970, 1, 1).AddSeconds(details.timeUpdated);

            AddNameWatcher(this);

            // Cleared before the row is refreshed, so the row sees updated and sorting treat the
            // entry as resolved.
            m_DetailsPending = false;
            
            if (m_AttachedEntry != null)
            {
                m_AttachedEntry.SetEntry(this);
            }
        }
    }

    /// <summary>
    /// Creates the creator's set on first use, and an entry whose name equals one already in the
    /// set is not added, because sets use the name comparer.
    /// </summary>
    private static void AddNameWatcher(EntryData data)
    {
        HashSet<EntryData> set;
        if (!m_namesPending.TryGetValue(data.m_WorkshopDetails.creatorID, out set))
        {
            set = new HashSet<EntryData>(Comparer);

            m_namesPending.Add(data.m_WorkshopDetails.creatorID, set);
        }

        set.Add(data);
    }

    /// <summary>
    /// Refreshes the author name and row label of every waiting entry for that user, whatever flags
    /// changed, then removes the user so later changes are not tracked.
    /// </summary>
    private static void OnNameReceived(UserID id, PersonaChange flags)
    {
        HashSet<EntryData> set;
        if (m_namesPending.TryGetValue(id, out set))
        {
            foreach(EntryData setData in set)
            {
                setData.m_AuthorName = new Friend(setData.m_WorkshopDetails.creatorID).personaName;
                if(setData.m_AttachedEntry != null)
                {
                    setData.m_AttachedEntry.SetNameLabel(setData.m_EntryName, setData.m_AuthorName);
                }
            }
            m_namesPending.Remove(id);
        }
    }

    /// <summary>
    /// The key is "package.asset" as built for built-in scenarios; an unknown key leaves both masks
    /// at None, and this method never sets a modder pack.
    /// </summary>
    void GetScenarioDLCMask(string assetName, out SteamHelper.ExpansionBitMask expansionMask, out SteamHelper.ModderPackBitMask modderPackMask)
    {
        expansionMask = SteamHelper.ExpansionBitMask.None;
        modderPackMask = SteamHelper.ModderPackBitMask.None;
        switch (assetName)
        {
            case "Alpine Villages.Alpine Villages_Data":
            case "By The Dam.By The Dam_Data":
            case "Floodland.Floodland_Data":
            case "Island Hopping.Island Hopping_Data":
            case "Tornado Country.Tornado Country_Data":
                expansionMask = SteamHelper.ExpansionBitMask.NaturalDisasters;
                break;
            case "Ferry Empire.Ferry Empire_Data":
            case "Fix the Traffic.Fix the Traffic_Data":
            case "Trains.Trains_Data":
                expansionMask = SteamHelper.ExpansionBitMask.InMotion;
                break;
            case "City of Gardens.City of Gardens_Data":
            case "Clean Up Crew.Clean Up Crew_Data":
            case "Green Power.Green Power_Data":
                expansionMask = SteamHelper.ExpansionBitMask.GreenCities;
                break;
        }
    }

    /// <summary>
    /// Winter maps need SnowFall, but for built-in maps each matching name check overwrites the
    /// expansion, so only the last match is kept; a built-in winter map in the natural disasters
    /// list ends with NaturalDisasters alone.
    /// </summary>
    void GetMapDLCMask(MapMetaData mmd, out SteamHelper.ExpansionBitMask expansionMask, out SteamHelper.ModderPackBitMask modderPackMask)
    {
        expansionMask = SteamHelper.ExpansionBitMask.None;
        modderPackMask = SteamHelper.ModderPackBitMask.None;

        if (mmd.getEnvironment == "Winter")
        {
            expansionMask = SteamHelper.ExpansionBitMask.SnowFall;
        }

        if (mmd.builtin)
        {
            if (NewGamePanel.HasNDScenarioMapName(mmd.mapName))
            {
                expansionMask = SteamHelper.ExpansionBitMask.NaturalDisasters;
            }

            if (NewGamePanel.HasMTScenarioMapName(mmd.mapName))
            {
                expansionMask = SteamHelper.ExpansionBitMask.InMotion;
            }

            if (NewGamePanel.HasGCScenarioMapName(mmd.mapName))
            {
                expansionMask = SteamHelper.ExpansionBitMask.GreenCities;
            }

            if (NewGamePanel.HasPezMapName(mmd.mapName))
            {
                expansionMask = SteamHelper.ExpansionBitMask.Parks;
            }
            if (NewGamePanel.HasIBMapName(mmd.mapName))
            {
                expansionMask = SteamHelper.ExpansionBitMask.Industry;
            }
            if (NewGamePanel.HasCLMapName(mmd.mapName))
            {
                expansionMask = SteamHelper.ExpansionBitMask.Campus;
            }

            if (NewGamePanel.HasDNMapName(mmd.mapName))
            {
                expansionMask = SteamHelper.ExpansionBitMask.SunsetHarbor;
            }

            if (NewGamePanel.HasAirportMapName(mmd.mapName))
            {
                expansionMask = SteamHelper.ExpansionBitMask.Airport;
            }

            if (NewGamePanel.HasCupcakeMapName(mmd.mapName))
            {
                expansionMask = SteamHelper.ExpansionBitMask.PlazasAndPromenades;
            }

            if (NewGamePanel.HasPuddingMapName(mmd.mapName))
            {
                expansionMask = SteamHelper.ExpansionBitMask.FinancialDistricts;
            }

            // The modder-pack checks are separate from the expansion and can also be overwritten,
            // by the second pack check.
            if (NewGamePanel.HasCCPMapPackName(mmd.mapName))
            {
                modderPackMask = SteamHelper.ModderPackBitMask.Pack9;
            }
            if (NewGamePanel.HasCCPMapPack2Name(mmd.mapName))
            {
                modderPackMask = SteamHelper.ModderPackBitMask.Pack15;
            }
        }
    }

    private void GenerateData()
    {
        // Any valid id marks details as pending, even when an asset or plugin also supplies a
        // name.
        if (this.m_PublishedFileId != PublishedFileId.invalid)
        {
            this.m_DetailsPending = true;
        }

        if (this.m_Asset != null)
        {
            // Asset names end with the package file name, so a map named "Green Plains" in
            // GreenPlains.crp lists as "Green Plains (GreenPlains.crp)".
            string assetFileName = Path.GetFileName(asset.package.packagePath);
            // Asset types not handled below leave metadata null and the name empty, as does
            // metadata that fails to instantiate.
            if (this.m_Asset.type == UserAssetType.MapMetaData)
            {
                MapMetaData mapData = this.m_Asset.Instantiate<MapMetaData>();
                this.m_MetaData = mapData;
                if (mapData != null)
                {
                    string mapName = string.IsNullOrEmpty(mapData.mapName) ? asset.name : mapData.mapName;

                    // A localized map name replaces the raw one when the locale has it.
                    if (Locale.Exists("MAPNAME", mapName))
                    {
                        mapName = Locale.Get("MAPNAME", mapName);
                    }

                    this.m_EntryName = mapName + " (" + assetFileName + ")";

                    GetMapDLCMask(mapData, out m_RequiredExpansionMask, out m_RequiredModderPackMask);
                }
            }
            else if (this.m_Asset.type == UserAssetType.SaveGameMetaData)
            {
                SaveGameMetaData saveData = this.m_Asset.Instantiate<SaveGameMetaData>();
                this.m_MetaData = saveData;
                if (saveData != null)
                {
                    string saveName = string.IsNullOrEmpty(saveData.cityName) ? asset.name : saveData.cityName;
                    this.m_EntryName = saveName + " (" + assetFileName + ")";
                }
            }
            else if (this.m_Asset.type == UserAssetType.CustomAssetMetaData)
            {
                CustomAssetMetaData propData = this.m_Asset.Instantiate<CustomAssetMetaData>();
                this.m_MetaData = propData;
                if (propData != null)
                {
                    string propName = string.IsNullOrEmpty(propData.name) ? asset.name : propData.name;
                    this.m_EntryName = propName + " (" + assetFileName + ")";

                    AssetImporterAssetTemplate.GetAssetDLCMask(propData, out m_RequiredExpansionMask, out m_RequiredModderPackMask);
                }
            }
            else if (this.m_Asset.type == UserAssetType.ColorCorrection)
            {
                ColorCorrectionMetaData colorData = this.m_Asset.Instantiate<ColorCorrectionMetaData>();
                this.m_MetaData = colorData;
                if (colorData != null)
                {
                    string colorName = string.IsNullOrEmpty(colorData.name) ? asset.name : colorData.name;
                    this.m_EntryName = colorName + " (" + assetFileName + ")";
                }
            }
            else if (this.m_Asset.type == UserAssetType.MapThemeMetaData)
            {
                MapThemeMetaData themeData = this.m_Asset.Instantiate<MapThemeMetaData>();
                this.m_MetaData = themeData;
                if (themeData != null)
                {
                    string themeName = string.IsNullOrEmpty(themeData.name) ? asset.name : themeData.name;
                    this.m_EntryName = themeName + " (" + assetFileName + ")";
                }
            }
            else if (this.m_Asset.type == UserAssetType.ScenarioMetaData)
            {
                ScenarioMetaData scenarioData = this.m_Asset.Instantiate<ScenarioMetaData>();
                this.m_MetaData = scenarioData;
                if (scenarioData != null)
                {
                    var scenarioName = string.IsNullOrEmpty(scenarioData.scenarioName) ? asset.name : scenarioData.scenarioName;
                    // This package-and-asset key drives both the localized scenario name and the
                    // built-in DLC lookup.
                    var safeName = StringUtils.SafeFormat("{0}.{1}",
                        scenarioData.assetRef.package.packageName,
                        scenarioData.assetRef.name);
                    if (Locale.Exists("SCENARIO_NAME", safeName))
                    {
                        scenarioName = Locale.Get("SCENARIO_NAME", safeName);
                    }
                    this.m_EntryName = scenarioName + " (" + assetFileName + ")";

                    // Only built-in scenarios require DLC; custom scenarios require none.
                    if (scenarioData.builtin)
                    {
                        GetScenarioDLCMask(safeName, out m_RequiredExpansionMask, out m_RequiredModderPackMask);
                    }
                    else
                    {
                        m_RequiredExpansionMask = SteamHelper.ExpansionBitMask.None;
                        m_RequiredModderPackMask = SteamHelper.ModderPackBitMask.None;
                    }
                }
            }
        }
        else if (this.m_PluginInfo != null)
        {
            // The plugin name stays as the entry name when the mod has no IUserMod or its code
            // throws before a new name is set.
            this.m_EntryName = this.m_PluginInfo.name;

            try
            {
                var instances = this.m_PluginInfo.GetInstances<IUserMod>();
                // With exactly one IUserMod the name becomes "name - description", each part
                // localized when the locale has it.
                if (instances.Length == 1)
                {
                    if (Locale.Exists("MOD_NAME", instances[0].Name))
                    {
                        this.m_EntryName = Locale.Get("MOD_NAME", instances[0].Name);
                    }
                    else
                    {
                        this.m_EntryName = instances[0].Name;
                    }

                    this.m_EntryName += " - ";

                    if (Locale.Exists("MOD_DESCRIPTION", instances[0].Name))
                    {
                        this.m_EntryName += Locale.Get("MOD_DESCRIPTION", instances[0].Name);;
                    }
                    else
                    {
                        this.m_EntryName += instances[0].Description;
                    }
                }
                else if(instances.Length > 1)
                {
                    // With several implementations only the first is used, without localization,
                    // and a message is posted to the debug panel.
                    this.m_EntryName = instances[0].Name + " - " + instances[0].Description;
                    DebugOutputPanel.AddMessage(PluginManager.MessageType.Message, "Multiple IUserMod implemented for the same mod. Only one IUserMod is accepted per mod. " + this.m_PluginInfo.ToString());
                }
            }
            catch (UnityException exception)
            {
                // Errors from mod code are logged and forwarded to the UI instead of stopping
                // entry creation.
                Debug.LogException(exception);
                UIView.ForwardException(new ModException("A Mod caused an error", exception));
            }
            catch (Exception exception2)
            {
                Debug.LogException(exception2);
                UIView.ForwardException(new ModException("A Mod caused an error", exception2));
            }
        }
        else if (this.m_PublishedFileId != PublishedFileId.invalid)
        {
            // A bare id shows its number until OnDetailsReceived supplies the title.
            this.m_EntryName = this.m_PublishedFileId.AsUInt64.ToString();
        }
    }

    /// <summary>
    /// Returns null when no source gives a name, including a bare id that no installed package
    /// carries.
    /// </summary>
    public string GetNameForTelemetry()
    {
        string name = null;
        if (asset != null)
        {
            name = asset.fullName;
        }
        else if (pluginInfo != null)
        {
            name = PopsTelemetryEventFormatting.GetModName(pluginInfo);
        }
        else if (m_PublishedFileId != PublishedFileId.invalid)
        {
            foreach (Package package in PackageManager.allPackages)
            {
                if (package.GetPublishedFileID() == m_PublishedFileId)
                {
                    string mainAsset = package.packageMainAsset;
                    // Yields "id.mainAsset", or just the id when the package has no main asset;
                    // only the first matching package is used.
                    name = publishedFileId.ToString() + (!string.IsNullOrEmpty(mainAsset) ? ("." + mainAsset) : string.Empty);
                    break;
                }
            }
        }
        return name;
    }

    //---------------Static sorting----------------//

    public static int SortByName(EntryData a, EntryData b)
    {
        return string.Compare(a.entryName, b.entryName);
    }

    /// <summary>
    /// Local entries come before workshop ones. Workshop entries compare by author and then by
    /// name, and local entries put built-in first before falling back to name.
    /// </summary>
    public static int SortByAuthor(EntryData a, EntryData b)
    {
        if (a.publishedFileId != PublishedFileId.invalid && b.publishedFileId == PublishedFileId.invalid)
        {
            //a is workshop, b is local
            return 1;
        }
        if (a.publishedFileId == PublishedFileId.invalid && b.publishedFileId != PublishedFileId.invalid)
        {
            //a is local, b is workshop
            return -1;
        }
        if (a.publishedFileId != PublishedFileId.invalid && b.publishedFileId != PublishedFileId.invalid)
        {
            //both are workshop
            if (a.authorName == b.authorName)
            {
                //this applies if the items have different names but the same author. In this case order by name
                return SortByName(a, b);
            }
            return a.authorName.CompareTo(b.authorName);
        }
        else if (a.publishedFileId == PublishedFileId.invalid && b.publishedFileId == PublishedFileId.invalid)
        {
            //both are local
            if (a.IsBuiltin() && !b.IsBuiltin())
            {
                return -1;
            }
            if (!a.IsBuiltin() && b.IsBuiltin())
            {
                return 1;
            }
        }

        return SortByName(a, b);
    }

    /// <summary>
    /// Active entries come first; entries with the same state compare by name.
    /// </summary>
    public static int SortByActive(EntryData a, EntryData b)
    {
        if (a.IsActive() && !b.IsActive())
        {
            //a is active
            return -1;
        }
        if (!a.IsActive() && b.IsActive())
        {
            //b is active
            return 1;
        }

        return SortByName(a, b);
    }

    /// <summary>
    /// Newest first, because b's time is compared to a's; equal times fall back to name.
    /// </summary>
    public static int SortByUpdated(EntryData a, EntryData b)
    {
        System.DateTime timeA = a.updated;
        System.DateTime timeB = b.updated;
        if (timeA == timeB)
        {
            return SortByName(a, b);
        }
        return timeB.CompareTo(timeA);
    }

    /// <summary>
    /// Entries without received workshop details come first, ordered by name. Resolved workshop
    /// entries then order by when they were added to the user's list, earliest first, with equal
    /// times ordered by name.
    /// </summary>
    public static int SortBySubscribed(EntryData a, EntryData b)
    {
        bool flag = a.publishedFileId != PublishedFileId.invalid && !a.detailsPending;
        bool flag2 = b.publishedFileId != PublishedFileId.invalid && !b.detailsPending;
        if (!flag && !flag2)
        {
            return SortByName(a, b);
        }
        if (flag && !flag2)
        {
            return 1;
        }
        if (!flag && flag2)
        {
            return -1;
        }
        uint timeAddedToUserList = a.workshopDetails.timeAddedToUserList;
        uint timeAddedToUserList2 = b.workshopDetails.timeAddedToUserList;
        if (timeAddedToUserList == timeAddedToUserList2)
        {
            return SortByName(a, b);
        }
        return (timeAddedToUserList <= timeAddedToUserList2) ? -1 : 1;
    }

    /// <summary>
    /// Built-in entries come first by name, then workshop entries by name, then the remaining local
    /// entries by package path, with equal paths ordered by name.
    /// </summary>
    public static int SortByPath(EntryData a, EntryData b)
    {
        if (a.IsBuiltin() && !b.IsBuiltin())
        {
            return -1;
        }
        if (!a.IsBuiltin() && b.IsBuiltin())
        {
            return 1;
        }
        if (a.IsBuiltin() && b.IsBuiltin())
        {
            return SortByName(a, b);
        }
        if (a.publishedFileId == PublishedFileId.invalid && b.publishedFileId != PublishedFileId.invalid)
        {
            return 1;
        }
        if (a.publishedFileId != PublishedFileId.invalid && b.publishedFileId == PublishedFileId.invalid)
        {
            return -1;
        }
        if (a.publishedFileId != PublishedFileId.invalid && b.publishedFileId != PublishedFileId.invalid)
        {
            return SortByName(a, b);
        }
        string packagePath = a.package.packagePath;
        string packagePath2 = b.package.packagePath;
        if (packagePath == packagePath2)
        {
            return SortByName(a, b);
        }
        return string.Compare(packagePath, packagePath2);
    }
}
