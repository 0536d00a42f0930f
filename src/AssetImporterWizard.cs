using System.Collections.Generic;
using ColossalFramework.UI;

/// <summary>
/// The asset importer's wizard: shows one of its step panels at a time, keeps the steps it came
/// through so GoBack returns to them, and closes when a step completes the import.
/// </summary>
public class AssetImporterWizard : UICustomControl
{
	public AssetImporterAssetImport m_AssetImportPanel;

	private readonly Stack<AssetImporterPanelBase> m_History = new Stack<AssetImporterPanelBase>();

	private AssetImporterPanelBase m_Current;

	public AssetImporterAssetImport assetImportPanel
	{
		get
		{
			if (m_AssetImportPanel == null)
			{
				AssetImporterAssetImport[] panels = GetComponentsInChildren<AssetImporterAssetImport>(true);
				m_AssetImportPanel = (panels.Length > 0) ? panels[0] : null;
			}
			return m_AssetImportPanel;
		}
	}

	public void GoTo(AssetImporterPanelBase panel)
	{
		AssetImporterPanelBase from = (m_Current != null) ? m_Current : FindShownPanel();
		if (from == panel)
		{
			return;
		}
		if (from != null)
		{
			from.component.Hide();
			m_History.Push(from);
		}
		m_Current = panel;
		panel.component.Show();
		panel.component.BringToFront();
	}

	public void GoBack()
	{
		if (m_History.Count == 0)
		{
			return;
		}
		AssetImporterPanelBase current = (m_Current != null) ? m_Current : FindShownPanel();
		if (current != null)
		{
			current.component.Hide();
		}
		m_Current = m_History.Pop();
		m_Current.component.Show();
	}

	/// <summary>
	/// The import is done: every step is hidden, the history is dropped and the wizard closes.
	/// </summary>
	public void Complete()
	{
		foreach (AssetImporterPanelBase panel in GetComponentsInChildren<AssetImporterPanelBase>(true))
		{
			panel.component.Hide();
		}
		m_History.Clear();
		m_Current = null;
		component.Hide();
	}

	// Before any GoTo, the step on screen is the first shown one under the wizard.
	private AssetImporterPanelBase FindShownPanel()
	{
		foreach (AssetImporterPanelBase panel in GetComponentsInChildren<AssetImporterPanelBase>(true))
		{
			if (panel.component != null && panel.component.isVisibleSelf)
			{
				return panel;
			}
		}
		return null;
	}
}
