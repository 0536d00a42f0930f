using System.Collections.Generic;

/// <summary>
/// Where mods get the data they stored with a custom asset when the asset loads. No asset data
/// extension is loaded, so the data of the loaded assets is kept until Release.
/// </summary>
public class AssetDataWrapper
{
	// What a mod stored beside an asset.
	public class UserAssetData
	{
	}

	private readonly Dictionary<string, UserAssetData> m_LoadedAssets = new Dictionary<string, UserAssetData>();

	public void OnAssetLoaded(string name, PrefabInfo info, UserAssetData userData)
	{
		if (name != null && info != null)
		{
			m_LoadedAssets[name] = userData;
		}
	}

	public void Release()
	{
		m_LoadedAssets.Clear();
	}
}
