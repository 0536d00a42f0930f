using ColossalFramework.UI;

/// <summary>
/// One page of the "what's new" panel: a tab container of slides, stepped through in a loop;
/// slides for expansions the player lacks are skipped.
/// </summary>
public class WhatsNewPanel : UICustomControl
{
	public void SelectNextTab()
	{
		Step(1);
	}

	public void SelectPreviousTab()
	{
		Step(-1);
	}

	private void Step(int direction)
	{
		UITabContainer container = base.component.GetComponentInChildren<UITabContainer>();
		if (container == null)
		{
			return;
		}
		int count = container.components.Count;
		int index = container.selectedIndex;
		for (int i = 0; i < count; i++)
		{
			index = ((index + direction) % count + count) % count;
			WhatsNewPanelSlide slide = container.components[index].GetComponent<WhatsNewPanelSlide>();
			if (slide == null || slide.shouldShow)
			{
				container.selectedIndex = index;
				return;
			}
		}
	}
}
