using ColossalFramework.UI;

/// <summary>
/// The content manager: one category tab each for saves, maps, assets, mods and the rest, in
/// its "Categories" tab strip. Without the workshop its "Workshop" button is hidden.
/// </summary>
public class ContentManagerPanel : UICustomControl
{
	public static bool noWorkshop;

	private UITabstrip m_Categories;

	private void Awake()
	{
		m_Categories = Find<UITabstrip>("Categories");
		UIComponent workshop = Find("Workshop");
		if (noWorkshop && workshop != null)
		{
			workshop.Hide();
		}
	}

	public void SetCategory(int index)
	{
		if (m_Categories != null)
		{
			m_Categories.selectedIndex = index;
		}
	}
}
