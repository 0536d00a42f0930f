using System;
using System.IO;
using ColossalFramework.IO;
using ColossalFramework.Packaging;

/// <summary>
/// The scenario editor's save panel. A scenario is saved as a package in the maps folder
/// holding the level and its ScenarioMetaData; it is not published until it is.
/// </summary>
public class SaveScenarioPanel : LoadSavePanelBase<ScenarioMetaData>
{
	private static string scenariosFolder => Path.Combine(DataLocation.localApplicationData, "Maps");

	protected override void Refresh()
	{
		ListAssets(UserAssetType.ScenarioMetaData, false, null);
	}

	// Ignored while loading or while another save runs; onSaved, when given, is told once the
	// package is written.
	public void AutoSave(string saveName, Action onSaved)
	{
		SaveLevelPackage(saveName, scenariosFolder, UserAssetType.ScenarioMetaData, delegate(SimulationMetaData current, Package.Asset data)
		{
			ScenarioMetaData scenario = new ScenarioMetaData();
			scenario.scenarioName = saveName;
			scenario.cityName = current != null ? current.m_CityName : null;
			scenario.environment = current != null ? current.m_environment : null;
			scenario.assetRef = data;
			return scenario;
		}, delegate(bool saved)
		{
			if (saved && onSaved != null)
			{
				onSaved();
			}
		});
	}
}
