using ColossalFramework.UI;

/// <summary>
/// A step of the asset importer wizard: a panel under the wizard, which it hands on to with GoTo,
/// GoBack and Complete.
/// </summary>
public class AssetImporterPanelBase : UICustomControl
{
	private AssetImporterWizard m_Owner;

	public AssetImporterWizard owner
	{
		get
		{
			if (m_Owner == null)
			{
				m_Owner = GetComponentInParent<AssetImporterWizard>();
			}
			return m_Owner;
		}
	}
}
