using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using ColossalFramework;
using ColossalFramework.Globalization;
using ColossalFramework.IO;
using ColossalFramework.Packaging;
using ColossalFramework.PlatformServices;
using ColossalFramework.Plugins;
using ColossalFramework.UI;
using UnityEngine;

/// <summary>
/// Base of the panels that list packaged saves, maps, scenarios or assets. The listing is kept
/// sorted, so an index into it is also the index of the row in the panel's list box. The theme
/// override members serve the new game panels.
/// </summary>
public abstract class LoadSavePanelBase<T> : UICustomControl where T : MetaData
{
	public const string kSortByName = "PANEL_SORT_NAME";

	public const string kSortByDate = "PANEL_SORT_DATE";

	private class ListingEntry
	{
		public string name;

		public string displayName;

		public DateTime timeStamp;

		public Package.Asset asset;

		public T metaData;

		public bool disabled;
	}

	private readonly List<ListingEntry> m_Listing = new List<ListingEntry>();

	private string m_SortingKey = kSortByName;

	private static volatile bool s_SavingLevel;

	// The theme reference that is selected but matches no installed theme; it is the dropdown's last item.
	private string m_MissingThemeRef;

	protected Dictionary<string, List<MapThemeMetaData>> m_Themes;

	protected UIDropDown m_ThemeOverrideDropDown;

	protected UIPanel m_ThemeOverridePanel;

	protected string m_SelectedEnvironment;

	protected bool showMissingThemeWarning
	{
		get
		{
			return m_MissingThemeRef != null && m_ThemeOverrideDropDown != null && m_ThemeOverrideDropDown.items.Length > 0 && m_ThemeOverrideDropDown.selectedIndex == m_ThemeOverrideDropDown.items.Length - 1;
		}
	}

	protected virtual void Awake()
	{
	}

	private void OnEnable()
	{
		LocaleManager.eventLocaleChanged += OnLocaleChanged;
	}

	private void OnDisable()
	{
		LocaleManager.eventLocaleChanged -= OnLocaleChanged;
	}

	// The listed names may be localized, so an open panel lists again in the new language.
	protected virtual void OnLocaleChanged()
	{
		if (component != null && component.isVisible)
		{
			Refresh();
		}
	}

	protected abstract void Refresh();

	public virtual void OnClosed()
	{
		UIView.library.Hide(GetType().Name);
	}

	protected void CloseEverything()
	{
		WorldInfoPanel.HideAllWorldInfoPanels();
		UITabstrip toolbar = ToolsModifierControl.mainToolbar != null ? ToolsModifierControl.mainToolbar.component as UITabstrip : null;
		if (toolbar != null)
		{
			toolbar.selectedIndex = -1;
		}
	}

	protected void SetSorting(string sortingKey)
	{
		m_SortingKey = sortingKey;
		m_Listing.Sort(Compare);
	}

	protected void ClearListing()
	{
		m_Listing.Clear();
	}

	// Disabled rows stay listed but go after the usable ones; withTimeStamp shows the date after the name.
	protected void AddToListing(string name, DateTime timeStamp, Package.Asset asset, T metaData, bool withTimeStamp, bool disabled)
	{
		ListingEntry entry = new ListingEntry();
		entry.name = name;
		entry.displayName = withTimeStamp ? name + " (" + timeStamp.ToString("g", LocaleManager.cultureInfo) + ")" : name;
		entry.timeStamp = timeStamp;
		entry.asset = asset;
		entry.metaData = metaData;
		entry.disabled = disabled;
		int at = m_Listing.Count;
		while (at > 0 && Compare(m_Listing[at - 1], entry) > 0)
		{
			at--;
		}
		m_Listing.Insert(at, entry);
	}

	private int Compare(ListingEntry a, ListingEntry b)
	{
		if (a.disabled != b.disabled)
		{
			return a.disabled ? 1 : -1;
		}
		if (m_SortingKey == kSortByDate)
		{
			int byDate = b.timeStamp.CompareTo(a.timeStamp);
			if (byDate != 0)
			{
				return byDate;
			}
		}
		return string.Compare(StripMarkup(a.name), StripMarkup(b.name), StringComparison.CurrentCultureIgnoreCase);
	}

	// Colour and sprite tags put in front of a name don't count when sorting.
	private static string StripMarkup(string text)
	{
		return text == null ? string.Empty : Regex.Replace(text, "<[^>]*>", string.Empty).Trim();
	}

	// Lists the enabled assets of that type (only main assets when mainOnly) in the panel's SaveList;
	// with a timeStamp, each row is listed with its metadata's date and shows it after the name.
	protected void ListAssets(Package.AssetType type, bool mainOnly, Func<T, DateTime> timeStamp)
	{
		ClearListing();
		foreach (Package.Asset asset in PackageManager.FilterAssets(type))
		{
			if (asset == null || !asset.isEnabled || (mainOnly && !asset.isMainAsset))
			{
				continue;
			}
			try
			{
				T metaData = asset.Instantiate<T>();
				AddToListing(asset.name, timeStamp != null ? timeStamp(metaData) : default(DateTime), asset, metaData, timeStamp != null, false);
			}
			catch (Exception ex)
			{
				CODebugBase<LogChannel>.Error(LogChannel.Serialization, "'" + asset.name + "' failed to load.\n" + ex);
			}
		}
		UIListBox saveList = Find<UIListBox>("SaveList");
		if (saveList != null)
		{
			saveList.items = GetListingItems();
		}
	}

	protected string[] GetListingItems()
	{
		string[] items = new string[m_Listing.Count];
		for (int i = 0; i < items.Length; i++)
		{
			items[i] = m_Listing[i].displayName;
		}
		return items;
	}

	protected int GetListingCount()
	{
		return m_Listing.Count;
	}

	protected string GetListingName(int index)
	{
		return m_Listing[index].name;
	}

	// The listed asset is the metadata; its data (the level to load) is the asset the metadata's assetRef names.
	protected Package.Asset GetListingData(int index)
	{
		return typeof(T).GetField("assetRef")?.GetValue(m_Listing[index].metaData) as Package.Asset;
	}

	protected T GetListingMetaData(int index)
	{
		return m_Listing[index].metaData;
	}

	protected string GetListingPackageName(int index)
	{
		Package.Asset asset = m_Listing[index].asset;
		return asset != null && asset.package != null ? asset.package.packageName : null;
	}

	protected int FindIndexOf(string name)
	{
		if (name == null)
		{
			return -1;
		}
		for (int i = 0; i < m_Listing.Count; i++)
		{
			if (string.Equals(m_Listing[i].name, name, StringComparison.OrdinalIgnoreCase))
			{
				return i;
			}
		}
		return -1;
	}

	// A package author is stored as a platform user id; it shows as that user's name when it is known.
	protected static string ResolveName(string author)
	{
		ulong id;
		if (!string.IsNullOrEmpty(author) && ulong.TryParse(author, out id))
		{
			string persona = new Friend(new UserID(id)).personaName;
			if (!string.IsNullOrEmpty(persona))
			{
				return persona;
			}
		}
		return author;
	}

	public static string GetThemeString(string themeName, string environment, string localeID)
	{
		string theme = !string.IsNullOrEmpty(themeName) ? themeName : environment;
		if (!string.IsNullOrEmpty(localeID) && Locale.Exists(localeID))
		{
			return StringUtils.SafeFormat(Locale.Get(localeID), theme);
		}
		return theme;
	}

	// Groups the enabled map themes by their environment, each group in name order.
	protected void RebuildThemeDictionary()
	{
		if (m_Themes == null)
		{
			m_Themes = new Dictionary<string, List<MapThemeMetaData>>();
		}
		m_Themes.Clear();
		foreach (Package.Asset asset in PackageManager.FilterAssets(UserAssetType.MapThemeMetaData))
		{
			if (asset == null || !asset.isEnabled)
			{
				continue;
			}
			try
			{
				MapThemeMetaData theme = asset.Instantiate<MapThemeMetaData>();
				if (theme == null || string.IsNullOrEmpty(theme.environment))
				{
					continue;
				}
				theme.SetSelfRef(asset);
				List<MapThemeMetaData> list;
				if (!m_Themes.TryGetValue(theme.environment, out list))
				{
					list = new List<MapThemeMetaData>();
					m_Themes.Add(theme.environment, list);
				}
				list.Add(theme);
			}
			catch (Exception ex)
			{
				CODebugBase<LogChannel>.Error(LogChannel.Serialization, "'" + asset.name + "' failed to load.\n" + ex);
			}
		}
		foreach (List<MapThemeMetaData> list in m_Themes.Values)
		{
			list.Sort((a, b) => string.Compare(a.name, b.name, StringComparison.CurrentCultureIgnoreCase));
		}
	}

	// Item 0 keeps the map's own theme; item i is theme i - 1 of the selected environment.
	protected void RefreshOverrideThemes()
	{
		if (m_ThemeOverrideDropDown == null)
		{
			return;
		}
		List<string> items = new List<string>();
		items.Add(GetThemeString(null, m_SelectedEnvironment, "NEWGAME_BASETHEME"));
		List<MapThemeMetaData> themes;
		if (m_Themes != null && !string.IsNullOrEmpty(m_SelectedEnvironment) && m_Themes.TryGetValue(m_SelectedEnvironment, out themes))
		{
			foreach (MapThemeMetaData theme in themes)
			{
				items.Add(theme.name);
			}
		}
		m_MissingThemeRef = null;
		m_ThemeOverrideDropDown.items = items.ToArray();
		m_ThemeOverrideDropDown.selectedIndex = 0;
	}

	// A reference to a theme that is not installed is added as the last item and selected, so that
	// starting with it asks first.
	protected void SelectThemeOverride(string mapThemeRef)
	{
		if (m_ThemeOverrideDropDown == null)
		{
			return;
		}
		if (string.IsNullOrEmpty(mapThemeRef))
		{
			m_ThemeOverrideDropDown.selectedIndex = 0;
			return;
		}
		List<MapThemeMetaData> themes;
		if (m_Themes != null && !string.IsNullOrEmpty(m_SelectedEnvironment) && m_Themes.TryGetValue(m_SelectedEnvironment, out themes))
		{
			for (int i = 0; i < themes.Count; i++)
			{
				if (themes[i].mapThemeRef == mapThemeRef)
				{
					m_ThemeOverrideDropDown.selectedIndex = i + 1;
					return;
				}
			}
		}
		string[] items = m_ThemeOverrideDropDown.items;
		string[] withMissing = new string[items.Length + 1];
		Array.Copy(items, withMissing, items.Length);
		withMissing[items.Length] = mapThemeRef;
		m_MissingThemeRef = mapThemeRef;
		m_ThemeOverrideDropDown.items = withMissing;
		m_ThemeOverrideDropDown.selectedIndex = items.Length;
	}

	// The mods that are on while saving, so a save can tell what it was made with.
	protected static SaveGameMetaData.ModInfo[] EmbedModInfo()
	{
		List<SaveGameMetaData.ModInfo> mods = new List<SaveGameMetaData.ModInfo>();
		if (Singleton<PluginManager>.exists)
		{
			foreach (PluginManager.PluginInfo plugin in Singleton<PluginManager>.instance.GetPluginsInfo())
			{
				if (plugin.isEnabled && !plugin.isBuiltin)
				{
					SaveGameMetaData.ModInfo info;
					info.modName = plugin.name;
					info.modWorkshopID = plugin.publishedFileID.AsUInt64;
					mods.Add(info);
				}
			}
		}
		return mods.ToArray();
	}

	// The loaded custom assets, by the names they were loaded under ("package.asset").
	protected static SaveGameMetaData.AssetInfo[] EmbedAssetInfo()
	{
		List<SaveGameMetaData.AssetInfo> assets = new List<SaveGameMetaData.AssetInfo>();
		AddCustomAssets<BuildingInfo>(assets);
		AddCustomAssets<PropInfo>(assets);
		AddCustomAssets<TreeInfo>(assets);
		AddCustomAssets<VehicleInfo>(assets);
		AddCustomAssets<CitizenInfo>(assets);
		AddCustomAssets<NetInfo>(assets);
		return assets.ToArray();
	}

	private static void AddCustomAssets<P>(List<SaveGameMetaData.AssetInfo> assets) where P : PrefabInfo
	{
		int count = PrefabCollection<P>.LoadedCount();
		for (int i = 0; i < count; i++)
		{
			P prefab = PrefabCollection<P>.GetLoaded((uint)i);
			if (prefab == null || !prefab.m_isCustomContent)
			{
				continue;
			}
			SaveGameMetaData.AssetInfo info;
			info.assetName = prefab.name;
			int dot = prefab.name.IndexOf('.');
			ulong id;
			info.assetWorkshopID = dot > 0 && ulong.TryParse(prefab.name.Substring(0, dot), out id) ? id : PublishedFileId.invalid.AsUInt64;
			assets.Add(info);
		}
	}

	protected void PrintModsInfo(MetaData metaData)
	{
		SaveGameMetaData.ModInfo[] mods = null;
		if (metaData is SaveGameMetaData)
		{
			mods = ((SaveGameMetaData)metaData).mods;
		}
		else if (metaData is CustomAssetMetaData)
		{
			mods = ((CustomAssetMetaData)metaData).mods;
		}
		if (mods == null || mods.Length == 0)
		{
			CODebugBase<LogChannel>.Log(LogChannel.Modding, "No mods were active when this was saved.");
			return;
		}
		System.Text.StringBuilder text = new System.Text.StringBuilder("Mods active when this was saved:");
		foreach (SaveGameMetaData.ModInfo mod in mods)
		{
			text.Append("\n  ").Append(mod.modName);
			if (mod.modWorkshopID != PublishedFileId.invalid.AsUInt64)
			{
				text.Append(" (").Append(mod.modWorkshopID).Append(")");
			}
		}
		CODebugBase<LogChannel>.Log(LogChannel.Modding, text.ToString());
	}

	// The package file of that name in the folder; the name is escaped so any name makes a path.
	protected static string GetPackagePath(string folder, string saveName)
	{
		return Path.Combine(folder, PathUtils.AddExtension(PathEscaper.Escape(saveName), PackageManager.packageExtension));
	}

	// Saves the simulation to a temporary level file, then writes the package: the level as
	// "<name>_Data" and, as the main asset, the metadata made for it from the city's. Ignored while
	// loading or while another level save of this panel kind runs. done, when given, gets whether
	// the package was written; a failure is logged and shown, and leaves no package behind.
	protected void SaveLevelPackage(string saveName, string folder, Package.AssetType metaDataType, Func<SimulationMetaData, Package.Asset, MetaData> makeMetaData, Action<bool> done)
	{
		if (!Singleton<LoadingManager>.exists || Singleton<LoadingManager>.instance.m_currentlyLoading || s_SavingLevel)
		{
			return;
		}
		s_SavingLevel = true;
		StartCoroutine(SaveLevel(saveName, folder, metaDataType, makeMetaData, Singleton<SimulationManager>.instance.m_metaData, done));
	}

	private IEnumerator SaveLevel(string saveName, string folder, Package.AssetType metaDataType, Func<SimulationMetaData, Package.Asset, MetaData> makeMetaData, SimulationMetaData current, Action<bool> done)
	{
		string tempFolder = Path.Combine(folder, "Temp");
		Directory.CreateDirectory(tempFolder);
		string levelFile = PathUtils.AddExtension(Path.Combine(tempFolder, Guid.NewGuid().ToString()), SaveHelper.SaveExtension);
		yield return Singleton<LoadingManager>.instance.SaveLevel(levelFile);
		bool saved = false;
		if (File.Exists(levelFile))
		{
			try
			{
				saved = SavePackage(folder, saveName, saveName, delegate(Package package)
				{
					Package.Asset data = package.AddFileAsset(saveName + "_Data", levelFile, Package.AssetType.Data, false);
					package.AddAsset(saveName, makeMetaData(current, data), metaDataType, false);
				});
			}
			finally
			{
				File.Delete(levelFile);
			}
		}
		s_SavingLevel = false;
		if (done != null)
		{
			done(saved);
		}
	}

	// Writes the package of that name, with that main asset, in the folder once addAssets has added
	// its assets; false when it fails, which is logged and shown and leaves no package behind.
	protected static bool SavePackage(string folder, string saveName, string mainAsset, Action<Package> addAssets)
	{
		string packagePath = GetPackagePath(folder, saveName);
		try
		{
			Package package = new Package(saveName);
			package.packageMainAsset = mainAsset;
			addAssets(package);
			package.Save(packagePath, false);
			return true;
		}
		catch (Exception ex)
		{
			if (File.Exists(packagePath))
			{
				File.Delete(packagePath);
			}
			CODebugBase<LogChannel>.Error(LogChannel.Core, "Saving " + saveName + " failed.\n" + ex);
			UIView.ForwardException(new IOException("Saving " + saveName + " failed.", ex));
			return false;
		}
	}
}
