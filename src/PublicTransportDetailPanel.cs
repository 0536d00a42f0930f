/*
 * Keeps the lines overview in step with the transport manager. Changing tab, showing the panel and
 * SetActiveTab all lead to RefreshLines. RefreshLines clears the template list and adds a row for
 * each created, non-temporary line whose kind GetTabIndex maps to the selected tab.
 */
using ColossalFramework;
using ColossalFramework.UI;
using UnityEngine;

/// <summary>
/// The lines overview: one tab per kind of transport (0 bus, 1 trolleybus, 2 tram, 3 metro,
/// 4 train, 5 ship, 6 plane, 7 monorail, 9 walking tours, 10 sightseeing buses) and, for the
/// active tab, a row per line of that kind with its stops, vehicles and passengers.
/// </summary>
public class PublicTransportDetailPanel : UICustomControl
{
	private UITabstrip m_Strip;

	private UITemplateList<UIPanel> m_Lines;

	private void Awake()
	{
		m_Strip = Find<UITabstrip>("Tabstrip");
		m_Strip.eventSelectedIndexChanged += delegate
		{
			RefreshLines();
		};
		m_Lines = new UITemplateList<UIPanel>(Find<UIScrollablePanel>("LineList"), "LineTemplate");
		Find<UIButton>("Close").eventClick += delegate
		{
			component.Hide();
		};
		// Rows are rebuilt each time the panel becomes visible, so the counts are those of that
		// moment. While the panel stays open, only a tab change or SetActiveTab refreshes them.
		component.eventVisibilityChanged += delegate(UIComponent c, bool visible)
		{
			if (visible)
			{
				RefreshLines();
			}
		};
	}

	public void SetActiveTab(int idx)
	{
		m_Strip.selectedIndex = idx;
		RefreshLines();
	}

	public void SetPosition(Vector3 position)
	{
		component.absolutePosition = position;
	}

	/// <summary>
	/// The tab that lists a line of this kind, -1 for none.
	/// </summary>
	public static int GetTabIndex(TransportInfo info)
	{
		if ((object)info == null || info.m_class == null)
		{
			return -1;
		}
		switch (info.m_class.m_subService)
		{
		case ItemClass.SubService.PublicTransportBus:
			// Only Level3 buses go to tab 10, where they share the tab with tours. Every other bus
			// goes to tab 0.
			return (info.m_class.m_level == ItemClass.Level.Level3) ? 10 : 0;
		case ItemClass.SubService.PublicTransportTrolleybus:
			return 1;
		case ItemClass.SubService.PublicTransportTram:
			return 2;
		case ItemClass.SubService.PublicTransportMetro:
			return 3;
		case ItemClass.SubService.PublicTransportTrain:
			return 4;
		case ItemClass.SubService.PublicTransportShip:
			return 5;
		case ItemClass.SubService.PublicTransportPlane:
			return 6;
		case ItemClass.SubService.PublicTransportMonorail:
			return 7;
		case ItemClass.SubService.PublicTransportTours:
			// Only Level5 tours get tab 9, and any other tour level falls to tab 10. No case
			// returns 8, so tab 8 never lists a line.
			return (info.m_class.m_level == ItemClass.Level.Level5) ? 9 : 10;
		default:
			return -1;
		}
	}

	private void RefreshLines()
	{
		m_Lines.Clear();
		if (!Singleton<TransportManager>.exists)
		{
			return;
		}
		TransportManager transportManager = Singleton<TransportManager>.instance;
		TransportLine[] lines = transportManager.m_lines.m_buffer;
		// Slot 0 of the line buffer is never listed.
		for (int i = 1; i < lines.Length; i++)
		{
			// Masking both flags and comparing with Created keeps only lines that exist and are
			// not temporary; a line with both flags set is skipped. Lines of another tab, or with
			// no info or class (-1), are skipped too.
			if ((lines[i].m_flags & (TransportLine.Flags.Created | TransportLine.Flags.Temporary)) != TransportLine.Flags.Created || GetTabIndex(lines[i].Info) != m_Strip.selectedIndex)
			{
				continue;
			}
			ushort lineID = (ushort)i;
			UIPanel row = m_Lines.AddItem();
			// The row keeps its line ID as user data.
			row.objectUserData = lineID;
			row.Find<UILabel>("LineName").text = transportManager.GetLineName(lineID);
			row.Find<UILabel>("Stops").text = lines[i].CountStops(lineID).ToString();
			row.Find<UILabel>("Vehicles").text = lines[i].CountVehicles(lineID).ToString();
			// The passenger count is the resident and tourist average counts added together, e.g.
			// 12 + 5 shows 17.
			row.Find<UILabel>("Passengers").text = (lines[i].m_passengers.m_residentPassengers.m_averageCount + lines[i].m_passengers.m_touristPassengers.m_averageCount).ToString();
		}
	}
}
