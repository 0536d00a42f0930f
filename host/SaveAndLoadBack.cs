// A player's save and load, done by the run: once the level has loaded, it is saved with
// LoadingManager.SaveLevel into a level file under the saves folder (as the save panel does before it
// packs the file) and that file is loaded back as a saved game.
using System.Collections;
using System.IO;
using ColossalFramework;
using ColossalFramework.IO;
using ColossalFramework.Packaging;
using UnityEngine;

public class SaveAndLoadBack : MonoBehaviour
{
	public string m_saveName;

	public string m_playerScene;

	public string m_uiScene;

	public bool m_loadedBack;

	private IEnumerator Start()
	{
		LoadingManager loading = Singleton<LoadingManager>.instance;
		while (!loading.m_loadingComplete || loading.m_currentlyLoading)
		{
			yield return 0;
		}
		string file = Path.Combine(DataLocation.saveLocation, m_saveName + SaveHelper.SaveExtension);
		yield return loading.SaveLevel(file);
		SimulationMetaData metaData = new SimulationMetaData();
		metaData.m_CityName = Singleton<SimulationManager>.instance.m_metaData.m_CityName;
		metaData.m_updateMode = SimulationManager.UpdateMode.LoadGame;
		yield return loading.LoadLevel(new Package.Asset(m_saveName, file, Package.AssetType.Data, false), m_playerScene, m_uiScene, metaData);
		while (!loading.m_loadingComplete || loading.m_currentlyLoading)
		{
			yield return 0;
		}
		m_loadedBack = true;
	}
}
