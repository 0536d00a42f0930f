using ColossalFramework;
using ColossalFramework.UI;

/// <summary>
/// The policies panel: it applies to one district (0 is the whole city) and docks on the side
/// of the toolbar named by m_DockingPosition. Its "Tabstrip" child holds the policy tabs.
/// </summary>
public class PoliciesPanel : ToolsModifierControl
{
	public enum DockingPosition
	{
		Left,
		Right
	}

	public DockingPosition m_DockingPosition;

	private byte m_District;

	private UITabstrip m_Tabstrip;

	private UILabel m_Title;

	private void Awake()
	{
		m_Tabstrip = Find<UITabstrip>("Tabstrip");
		m_Title = Find<UILabel>("DistrictName");
	}

	public void Set(byte district)
	{
		m_District = district;
		if (m_Title != null)
		{
			m_Title.text = Singleton<DistrictManager>.exists ? Singleton<DistrictManager>.instance.GetDistrictName(district) : string.Empty;
		}
	}

	public void Show(int tabIndex)
	{
		if (m_Tabstrip != null)
		{
			m_Tabstrip.selectedIndex = tabIndex;
		}
		Set(m_District);
		component.Show(true);
	}

	public void Hide()
	{
		component.Hide();
	}

	// The tutorial tags inside the panel point at the toolbar button that opens it.
	public void SetParentButton(UIButton button)
	{
		foreach (TutorialUITag tag in component.GetComponentsInChildren<TutorialUITag>())
		{
			tag.m_ParentOverride = button;
		}
	}
}
