using System;
using System.IO;
using ColossalFramework;
using ColossalFramework.IO;
using ColossalFramework.Packaging;
using ColossalFramework.UI;

/// <summary>
/// The asset editor's save panel. The prefab being edited is saved as a package in the assets
/// folder: the prefab as "<name>_Data" and, as the main asset, its CustomAssetMetaData with the
/// mods that were on. The name and description of the last loaded asset are kept for the next save.
/// </summary>
public class SaveAssetPanel : LoadSavePanelBase<CustomAssetMetaData>
{
	private static volatile bool m_IsSaving;

	private static string m_LastLoadedName;

	private static string m_LastLoadedAsset;

	private static string m_LastAssetDescription;

	private UIListBox m_SaveList;

	private UITextField m_SaveName;

	private UITextField m_AssetDescription;

	public static bool isSaving => m_IsSaving;

	public static string lastLoadedName
	{
		set { m_LastLoadedName = value; }
	}

	public static string lastLoadedAsset
	{
		set { m_LastLoadedAsset = value; }
	}

	public static string lastAssetDescription
	{
		set { m_LastAssetDescription = value; }
	}

	private static string assetsFolder => Path.Combine(DataLocation.localApplicationData, "Assets");

	protected override void Awake()
	{
		base.Awake();
		m_SaveList = Find<UIListBox>("SaveList");
		m_SaveName = Find<UITextField>("SaveName");
		m_AssetDescription = Find<UITextField>("AssetDesc");
	}

	protected override void Refresh()
	{
		ListAssets(UserAssetType.CustomAssetMetaData, true, metaData => metaData.timeStamp);
		if (m_SaveList != null)
		{
			m_SaveList.selectedIndex = FindIndexOf(m_LastLoadedName);
		}
		if (m_SaveName != null && !string.IsNullOrEmpty(m_LastLoadedName))
		{
			m_SaveName.text = m_LastLoadedName;
		}
		if (m_AssetDescription != null)
		{
			m_AssetDescription.text = m_LastAssetDescription ?? string.Empty;
		}
	}

	// Saves the edited prefab under that package name; ignored with nothing to save or while
	// loading or saving.
	public void AutoSave(string saveName)
	{
		ToolController toolController = ToolsModifierControl.toolController;
		PrefabInfo prefab = toolController != null ? toolController.m_editPrefabInfo : null;
		if (prefab == null || m_IsSaving || !Singleton<LoadingManager>.exists || Singleton<LoadingManager>.instance.m_currentlyLoading)
		{
			return;
		}
		m_IsSaving = true;
		string assetName = !string.IsNullOrEmpty(m_LastLoadedAsset) ? m_LastLoadedAsset : saveName;
		try
		{
			if (SavePackage(assetsFolder, saveName, assetName, delegate(Package package)
			{
				CustomAssetMetaData metaData = new CustomAssetMetaData();
				metaData.name = assetName;
				metaData.type = TypeOf(prefab);
				metaData.service = prefab.GetService();
				metaData.subService = prefab.GetSubService();
				metaData.timeStamp = DateTime.Now;
				metaData.guid = Guid.NewGuid().ToString();
				metaData.mods = EmbedModInfo();
				metaData.assetRef = package.AddAsset(assetName + "_Data", prefab.gameObject, Package.AssetType.Data, false);
				package.AddAsset(assetName, metaData, UserAssetType.CustomAssetMetaData, false);
			}))
			{
				m_LastLoadedName = saveName;
			}
		}
		finally
		{
			m_IsSaving = false;
		}
	}

	private static CustomAssetMetaData.Type TypeOf(PrefabInfo prefab)
	{
		if (prefab is PropInfo)
		{
			return CustomAssetMetaData.Type.Prop;
		}
		if (prefab is TreeInfo)
		{
			return CustomAssetMetaData.Type.Tree;
		}
		if (prefab is VehicleInfo)
		{
			return CustomAssetMetaData.Type.Vehicle;
		}
		if (prefab is CitizenInfo)
		{
			return CustomAssetMetaData.Type.Citizen;
		}
		if (prefab is NetInfo)
		{
			return CustomAssetMetaData.Type.Road;
		}
		return CustomAssetMetaData.Type.Building;
	}
}
