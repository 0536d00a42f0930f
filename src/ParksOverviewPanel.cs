/*
 * Shows the parks in the district manager's park buffer as rows of a template list. Awake wires
 * the close button and a visibility hook. Each time the panel becomes visible, RefreshParks clears
 * the rows, adds one row per park and sorts the rows' components by park name.
 */
using ColossalFramework;
using ColossalFramework.UI;
using UnityEngine;

/// <summary>
/// Lists the city's parks (name, type, visitors, level progress), one ParksOverviewListItem row
/// each, sorted by name in natural order; rebuilt whenever the panel shows.
/// </summary>
public class ParksOverviewPanel : OverviewPanelBase
{
	private UITemplateList<ParksOverviewListItem> m_Rows;

	private void Awake()
	{
		m_Rows = new UITemplateList<ParksOverviewListItem>(Find<UIScrollablePanel>("ParksContainer"), "ParksOverviewListItem");
		Find<UIButton>("Close").eventClick += delegate
		{
			component.Hide();
		};
		// Only the change to visible rebuilds the list; hiding keeps the old rows until the panel
		// shows again.
		component.eventVisibilityChanged += delegate(UIComponent c, bool visible)
		{
			if (visible)
			{
				RefreshParks();
			}
		};
	}

	public void SetPosition(Vector3 position)
	{
		component.absolutePosition = position;
	}

	private void RefreshParks()
	{
		m_Rows.Clear();
		if (!Singleton<DistrictManager>.exists)
		{
			return;
		}
		DistrictPark[] parks = Singleton<DistrictManager>.instance.m_parks.m_buffer;
		// Slot 0 is skipped, and a slot is listed only when it has the Created flag and IsPark is
		// true.
		for (int i = 1; i < parks.Length; i++)
		{
			if ((parks[i].m_flags & DistrictPark.Flags.Created) != 0 && parks[i].IsPark)
			{
				m_Rows.AddItem().Refresh(i);
			}
		}
		UIComponent[] rows = new UIComponent[m_Rows.items.Count];
		for (int j = 0; j < rows.Length; j++)
		{
			rows[j] = m_Rows.items[j].component;
		}
		if (rows.Length > 1)
		{
			Quicksort(rows, (UIComponent a, UIComponent b) => NaturalCompare(a.GetComponent<ParksOverviewListItem>().parkName, b.GetComponent<ParksOverviewListItem>().parkName));
		}
	}
}
