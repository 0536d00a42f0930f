/*
 * Drives a public-transport info view that shows, for each transport row, the average resident and
 * tourist passenger counts kept by TransportManager, plus totals for each group. Start finds the
 * child components by name, gives each detail button a tab index, hides rows and legends according
 * to DLC ownership, and places the shared detail panel beside this one. UpdatePanel waits until
 * loading is complete and the TransportManager singleton exists, applies the legend and background
 * colours once, then rewrites every count label on each call. Detail buttons and
 * OpenDetailPanelDefaultTab both go through OpenDetailPanel. All component fields stay null until
 * Start has run.
 */
using ColossalFramework;
using ColossalFramework.Globalization;
using ColossalFramework.Plugins;
using ColossalFramework.UI;
using UnityEngine;

public class PublicTransportInfoViewPanel : InfoViewPanel
{
	/// <summary>
	/// Count labels, one resident and one tourist label per transport row plus the two total
	/// labels. They are filled in Start by name lookup and rewritten on every UpdatePanel pass that
	/// gets past the initialization gate.
	/// </summary>
	private UILabel m_BusCitizens;

	private UILabel m_BusTourists;

	private UILabel m_TrolleybusCitizens;

	private UILabel m_TrolleybusTourists;

	private UILabel m_MetroCitizens;

	private UILabel m_MetroTourists;

	private UILabel m_TrainCitizens;

	private UILabel m_TrainTourists;

	private UILabel m_ShipCitizens;

	private UILabel m_ShipTourists;

	private UILabel m_PlaneCitizens;

	private UILabel m_PlaneTourists;

	private UILabel m_TaxiCitizens;

	private UILabel m_TaxiTourists;

	private UILabel m_TramCitizens;

	private UILabel m_TramTourists;

	private UILabel m_MonorailCitizens;

	private UILabel m_MonorailTourists;

	private UILabel m_CableCarCitizens;

	private UILabel m_CableCarTourists;

	private UILabel m_TotalCitizens;

	private UILabel m_TotalTourists;

	/// <summary>
	/// Legend entries. UpdatePanel looks inside each one for child sprites named ColorActive and
	/// ColorInactive and colours them from TransportManager's colour arrays.
	/// </summary>
	private UIComponent m_busLegend;

	private UIComponent m_trolleybusLegend;

	private UIComponent m_metroLegend;

	private UIComponent m_trainLegend;

	private UIComponent m_shipLegend;

	private UIComponent m_planeLegend;

	private UIComponent m_taxiLegend;

	private UIComponent m_tramLegend;

	private UIComponent m_monorailLegend;

	private UIComponent m_cableCarLegend;

	/// <summary>
	/// Row background panels. SetSpriteColor tints them with the matching transport colour and
	/// keeps each panel's own opacity.
	/// </summary>
	private UIPanel m_busBackground;

	private UIPanel m_trolleybusBackground;

	private UIPanel m_metroBackground;

	private UIPanel m_trainBackground;

	private UIPanel m_shipBackground;

	private UIPanel m_planeBackground;

	private UIPanel m_taxiBackground;

	private UIPanel m_tramBackground;

	private UIPanel m_monorailBackground;

	private UIPanel m_cableCarBackground;

	/// <summary>
	/// Detail buttons. Each one carries its tab index in objectUserData, which is set in Start and
	/// read back by OnTransportDetailButtonClicked.
	/// </summary>
	private UIButton m_busButton;

	private UIButton m_trolleybusButton;

	private UIButton m_tramButton;

	private UIButton m_metroButton;

	private UIButton m_trainButton;

	private UIButton m_shipButton;

	private UIButton m_planeButton;

	private UIButton m_monorailButton;

	/// <summary>
	/// Optional rows whose visibility Start ties to DLC ownership.
	/// </summary>
	private UIPanel m_trolleybusPanel;

	private UIPanel m_tramPanel;

	private UIPanel m_monorailPanel;

	private UIPanel m_cableCarPanel;

	private UIPanel m_taxiPanel;

	/// <summary>
	/// Becomes true once the colours are applied in UpdatePanel, so the colour pass runs only once
	/// per panel instance. It stays false, and UpdatePanel keeps returning early, until loading has
	/// finished.
	/// </summary>
	private bool m_initialized;

	/// <summary>
	/// The base Start runs first. Every Find lookup below must succeed, because the button, legend
	/// and panel results are used at once without null checks, and the labels and backgrounds are
	/// used later in UpdatePanel.
	/// </summary>
	protected override void Start()
	{
		base.Start();
		m_BusCitizens = Find<UILabel>("BusCitizens");
		m_BusTourists = Find<UILabel>("BusTourists");
		m_TrolleybusCitizens = Find<UILabel>("TrolleybusCitizens");
		m_TrolleybusTourists = Find<UILabel>("TrolleybusTourists");
		m_MetroCitizens = Find<UILabel>("MetroCitizens");
		m_MetroTourists = Find<UILabel>("MetroTourists");
		m_TrainCitizens = Find<UILabel>("TrainCitizens");
		m_TrainTourists = Find<UILabel>("TrainTourists");
		m_ShipCitizens = Find<UILabel>("ShipCitizens");
		m_ShipTourists = Find<UILabel>("ShipTourists");
		m_PlaneCitizens = Find<UILabel>("PlaneCitizens");
		m_PlaneTourists = Find<UILabel>("PlaneTourists");
		m_TaxiCitizens = Find<UILabel>("TaxiCitizens");
		m_TaxiTourists = Find<UILabel>("TaxiTourists");
		m_TramCitizens = Find<UILabel>("TramCitizens");
		m_TramTourists = Find<UILabel>("TramTourists");
		m_MonorailCitizens = Find<UILabel>("MonorailCitizens");
		m_MonorailTourists = Find<UILabel>("MonorailTourists");
		m_CableCarCitizens = Find<UILabel>("CableCarCitizens");
		m_CableCarTourists = Find<UILabel>("CableCarTourists");
		m_TotalCitizens = Find<UILabel>("TotalCitizens");
		m_TotalTourists = Find<UILabel>("TotalTourists");
		m_busLegend = Find("BusLegend");
		m_trolleybusLegend = Find("TrolleybusLegend");
		m_metroLegend = Find("MetroLegend");
		m_trainLegend = Find("TrainLegend");
		m_shipLegend = Find("ShipLegend");
		m_planeLegend = Find("PlaneLegend");
		m_taxiLegend = Find("TaxiLegend");
		m_tramLegend = Find("TramLegend");
		m_monorailLegend = Find("MonorailLegend");
		m_cableCarLegend = Find("CableCarLegend");
		m_busBackground = Find<UIPanel>("BusBackground");
		m_trolleybusBackground = Find<UIPanel>("TrolleybusBackground");
		m_metroBackground = Find<UIPanel>("MetroBackground");
		m_trainBackground = Find<UIPanel>("TrainBackground");
		m_shipBackground = Find<UIPanel>("ShipBackground");
		m_planeBackground = Find<UIPanel>("PlaneBackground");
		m_taxiBackground = Find<UIPanel>("TaxiBackground");
		m_tramBackground = Find<UIPanel>("TramBackground");
		m_monorailBackground = Find<UIPanel>("MonorailBackground");
		m_cableCarBackground = Find<UIPanel>("CableCarBackground");
		m_trolleybusPanel = Find<UIPanel>("TrolleybusPanel");
		m_tramPanel = Find<UIPanel>("TramPanel");
		m_monorailPanel = Find<UIPanel>("MonorailPanel");
		m_cableCarPanel = Find<UIPanel>("CableCarPanel");
		m_taxiPanel = Find<UIPanel>("TaxiPanel");
		m_busButton = Find<UIButton>("BusDetail");
		m_trolleybusButton = Find<UIButton>("TrolleybusDetail");
		m_tramButton = Find<UIButton>("TramDetail");
		m_metroButton = Find<UIButton>("MetroDetail");
		m_trainButton = Find<UIButton>("TrainDetail");
		m_shipButton = Find<UIButton>("ShipDetail");
		m_planeButton = Find<UIButton>("PlaneDetail");
		m_monorailButton = Find<UIButton>("MonorailDetail");
		// These indices are the tab numbers passed to PublicTransportDetailPanel.SetActiveTab.
		// They are stored as boxed ints, and the click handler unboxes them with an (int) cast,
		// which only works because an int was stored.
		m_busButton.objectUserData = 0;
		m_trolleybusButton.objectUserData = 1;
		m_tramButton.objectUserData = 2;
		m_metroButton.objectUserData = 3;
		m_trainButton.objectUserData = 4;
		m_shipButton.objectUserData = 5;
		m_planeButton.objectUserData = 6;
		m_monorailButton.objectUserData = 7;
		// All eight buttons share one handler. The handler tells them apart only by the
		// objectUserData value set above.
		m_busButton.eventClicked += OnTransportDetailButtonClicked;
		m_trolleybusButton.eventClicked += OnTransportDetailButtonClicked;
		m_tramButton.eventClicked += OnTransportDetailButtonClicked;
		m_metroButton.eventClicked += OnTransportDetailButtonClicked;
		m_trainButton.eventClicked += OnTransportDetailButtonClicked;
		m_shipButton.eventClicked += OnTransportDetailButtonClicked;
		m_planeButton.eventClicked += OnTransportDetailButtonClicked;
		m_monorailButton.eventClicked += OnTransportDetailButtonClicked;
		// Each chained assignment gives the legend and the panel of a row the same DLC flag. For
		// example, when UrbanDLC is not owned, both the trolleybus panel and its legend are
		// hidden.
		bool flag = SteamHelper.IsDLCOwned(SteamHelper.DLC.UrbanDLC);
		UIPanel uIPanel = m_trolleybusPanel;
		bool isVisible = (m_trolleybusLegend.isVisible = flag);
		uIPanel.isVisible = isVisible;
		flag = SteamHelper.IsDLCOwned(SteamHelper.DLC.SnowFallDLC);
		UIPanel uIPanel2 = m_tramPanel;
		isVisible = (m_tramLegend.isVisible = flag);
		uIPanel2.isVisible = isVisible;
		flag = SteamHelper.IsDLCOwned(SteamHelper.DLC.InMotionDLC);
		UIPanel uIPanel3 = m_monorailPanel;
		isVisible = (m_monorailLegend.isVisible = flag);
		uIPanel3.isVisible = isVisible;
		// Only the plane and ship buttons are hidden here; their rows stay visible. The plane
		// button shows if either InMotionDLC or UrbanDLC is owned, and the ship button only with
		// InMotionDLC.
		m_planeButton.isVisible = SteamHelper.IsDLCOwned(SteamHelper.DLC.InMotionDLC) || SteamHelper.IsDLCOwned(SteamHelper.DLC.UrbanDLC);
		m_shipButton.isVisible = SteamHelper.IsDLCOwned(SteamHelper.DLC.InMotionDLC);
		flag = SteamHelper.IsDLCOwned(SteamHelper.DLC.InMotionDLC);
		UIPanel uIPanel4 = m_cableCarPanel;
		isVisible = (m_cableCarLegend.isVisible = flag);
		uIPanel4.isVisible = isVisible;
		// The taxi panel and legend are both driven by AfterDarkDLC ownership, set in two separate
		// calls.
		m_taxiPanel.isVisible = SteamHelper.IsDLCOwned(SteamHelper.DLC.AfterDarkDLC);
		m_taxiLegend.isVisible = SteamHelper.IsDLCOwned(SteamHelper.DLC.AfterDarkDLC);
		// Get may return null here, so the position is only set when the detail panel already
		// exists. The offset of (width, 0) from this panel's absolute position puts the detail
		// panel's corner at this panel's right edge, level with its top.
		PublicTransportDetailPanel publicTransportDetailPanel = UIView.library.Get<PublicTransportDetailPanel>("PublicTransportDetailPanel");
		if (publicTransportDetailPanel != null)
		{
			publicTransportDetailPanel.SetPosition(base.component.absolutePosition + new Vector3(base.component.size.x, 0f));
		}
	}

	/// <summary>
	/// Marks the click event as used, then opens the detail panel on the tab stored in the clicked
	/// button's objectUserData.
	/// </summary>
	private void OnTransportDetailButtonClicked(UIComponent component, UIMouseEventParameter eventParam)
	{
		eventParam.Use();
		OpenDetailPanel((int)component.objectUserData);
	}

	/// <summary>
	/// Show returns the panel, and the result is used without a null check. The tab is set before
	/// the panel is moved, and it is placed with the same right-edge offset used in Start, so it
	/// stays beside this panel even if this panel has moved since Start.
	/// </summary>
	private void OpenDetailPanel(int idx)
	{
		PublicTransportDetailPanel publicTransportDetailPanel = UIView.library.Show<PublicTransportDetailPanel>("PublicTransportDetailPanel");
		publicTransportDetailPanel.SetActiveTab(idx);
		publicTransportDetailPanel.SetPosition(base.component.absolutePosition + new Vector3(base.component.size.x, 0f));
	}

	/// <summary>
	/// Public entry point that opens the detail panel on tab 0, the same index the bus button
	/// carries.
	/// </summary>
	public void OpenDetailPanelDefaultTab()
	{
		OpenDetailPanel(0);
	}

	/// <summary>
	/// Replaces the alpha of the given colour with the panel's current opacity before assigning it,
	/// so tinting never changes how transparent the row is. For example, a colour of (1, 0, 0, 1)
	/// on a panel with opacity 0.4 becomes (1, 0, 0, 0.4). col is a by-value Color, so the alpha
	/// change does not reach the caller's array element.
	/// </summary>
	private void SetSpriteColor(UIPanel entry, Color col)
	{
		col.a = entry.opacity;
		entry.color = col;
	}

	protected override void UpdatePanel()
	{
		// Until loading is complete and both singletons exist, the method returns before touching
		// any label. This keeps it from reading TransportManager properties or passenger data that
		// are not yet available.
		if (!m_initialized)
		{
			if (!Singleton<LoadingManager>.exists || !Singleton<TransportManager>.exists || !Singleton<LoadingManager>.instance.m_loadingComplete)
			{
				return;
			}
			// The rows map to colour indices as follows: bus 0, trolleybus 14, metro 1, train 2,
			// ship 3, plane 4, taxi 5, tram 6, monorail 8, cable car 9. The active sprite, the
			// inactive sprite and the background of a row each use that row's index.
			m_busLegend.Find<UISprite>("ColorActive").color = (Color32)Singleton<TransportManager>.instance.m_properties.m_transportColors[0];
			m_trolleybusLegend.Find<UISprite>("ColorActive").color = (Color32)Singleton<TransportManager>.instance.m_properties.m_transportColors[14];
			m_metroLegend.Find<UISprite>("ColorActive").color = (Color32)Singleton<TransportManager>.instance.m_properties.m_transportColors[1];
			m_trainLegend.Find<UISprite>("ColorActive").color = (Color32)Singleton<TransportManager>.instance.m_properties.m_transportColors[2];
			m_shipLegend.Find<UISprite>("ColorActive").color = (Color32)Singleton<TransportManager>.instance.m_properties.m_transportColors[3];
			m_planeLegend.Find<UISprite>("ColorActive").color = (Color32)Singleton<TransportManager>.instance.m_properties.m_transportColors[4];
			m_taxiLegend.Find<UISprite>("ColorActive").color = (Color32)Singleton<TransportManager>.instance.m_properties.m_transportColors[5];
			m_tramLegend.Find<UISprite>("ColorActive").color = (Color32)Singleton<TransportManager>.instance.m_properties.m_transportColors[6];
			m_monorailLegend.Find<UISprite>("ColorActive").color = (Color32)Singleton<TransportManager>.instance.m_properties.m_transportColors[8];
			m_cableCarLegend.Find<UISprite>("ColorActive").color = (Color32)Singleton<TransportManager>.instance.m_properties.m_transportColors[9];
			m_busLegend.Find<UISprite>("ColorInactive").color = (Color32)Singleton<TransportManager>.instance.m_properties.m_inactiveColors[0];
			m_trolleybusLegend.Find<UISprite>("ColorInactive").color = (Color32)Singleton<TransportManager>.instance.m_properties.m_inactiveColors[14];
			m_metroLegend.Find<UISprite>("ColorInactive").color = (Color32)Singleton<TransportManager>.instance.m_properties.m_inactiveColors[1];
			m_trainLegend.Find<UISprite>("ColorInactive").color = (Color32)Singleton<TransportManager>.instance.m_properties.m_inactiveColors[2];
			m_shipLegend.Find<UISprite>("ColorInactive").color = (Color32)Singleton<TransportManager>.instance.m_properties.m_inactiveColors[3];
			m_planeLegend.Find<UISprite>("ColorInactive").color = (Color32)Singleton<TransportManager>.instance.m_properties.m_inactiveColors[4];
			m_taxiLegend.Find<UISprite>("ColorInactive").color = (Color32)Singleton<TransportManager>.instance.m_properties.m_inactiveColors[5];
			m_tramLegend.Find<UISprite>("ColorInactive").color = (Color32)Singleton<TransportManager>.instance.m_properties.m_inactiveColors[6];
			m_monorailLegend.Find<UISprite>("ColorInactive").color = (Color32)Singleton<TransportManager>.instance.m_properties.m_inactiveColors[8];
			m_cableCarLegend.Find<UISprite>("ColorInactive").color = (Color32)Singleton<TransportManager>.instance.m_properties.m_inactiveColors[9];
			SetSpriteColor(m_busBackground, Singleton<TransportManager>.instance.m_properties.m_transportColors[0]);
			SetSpriteColor(m_trolleybusBackground, Singleton<TransportManager>.instance.m_properties.m_transportColors[14]);
			SetSpriteColor(m_metroBackground, Singleton<TransportManager>.instance.m_properties.m_transportColors[1]);
			SetSpriteColor(m_trainBackground, Singleton<TransportManager>.instance.m_properties.m_transportColors[2]);
			SetSpriteColor(m_shipBackground, Singleton<TransportManager>.instance.m_properties.m_transportColors[3]);
			SetSpriteColor(m_planeBackground, Singleton<TransportManager>.instance.m_properties.m_transportColors[4]);
			SetSpriteColor(m_taxiBackground, Singleton<TransportManager>.instance.m_properties.m_transportColors[5]);
			SetSpriteColor(m_tramBackground, Singleton<TransportManager>.instance.m_properties.m_transportColors[6]);
			SetSpriteColor(m_monorailBackground, Singleton<TransportManager>.instance.m_properties.m_transportColors[8]);
			SetSpriteColor(m_cableCarBackground, Singleton<TransportManager>.instance.m_properties.m_transportColors[9]);
			m_initialized = true;
		}
		// The passenger rows use the same index mapping as the colours. The plane row is the one
		// exception: its resident and tourist values are sums of entries 4 and 16.
		TransportManager instance = Singleton<TransportManager>.instance;
		uint averageCount = instance.m_passengers[0].m_residentPassengers.m_averageCount;
		uint averageCount2 = instance.m_passengers[0].m_touristPassengers.m_averageCount;
		uint averageCount3 = instance.m_passengers[14].m_residentPassengers.m_averageCount;
		uint averageCount4 = instance.m_passengers[14].m_touristPassengers.m_averageCount;
		uint averageCount5 = instance.m_passengers[1].m_residentPassengers.m_averageCount;
		uint averageCount6 = instance.m_passengers[1].m_touristPassengers.m_averageCount;
		uint averageCount7 = instance.m_passengers[2].m_residentPassengers.m_averageCount;
		uint averageCount8 = instance.m_passengers[2].m_touristPassengers.m_averageCount;
		uint averageCount9 = instance.m_passengers[3].m_residentPassengers.m_averageCount;
		uint averageCount10 = instance.m_passengers[3].m_touristPassengers.m_averageCount;
		// The two plane averages are added as uint. For example, 40 residents at index 4 and 25 at
		// index 16 display as 65.
		uint num = instance.m_passengers[4].m_residentPassengers.m_averageCount + instance.m_passengers[16].m_residentPassengers.m_averageCount;
		uint num2 = instance.m_passengers[4].m_touristPassengers.m_averageCount + instance.m_passengers[16].m_touristPassengers.m_averageCount;
		uint averageCount11 = instance.m_passengers[5].m_residentPassengers.m_averageCount;
		uint averageCount12 = instance.m_passengers[5].m_touristPassengers.m_averageCount;
		uint averageCount13 = instance.m_passengers[6].m_residentPassengers.m_averageCount;
		uint averageCount14 = instance.m_passengers[6].m_touristPassengers.m_averageCount;
		uint averageCount15 = instance.m_passengers[8].m_residentPassengers.m_averageCount;
		uint averageCount16 = instance.m_passengers[8].m_touristPassengers.m_averageCount;
		uint averageCount17 = instance.m_passengers[9].m_residentPassengers.m_averageCount;
		uint averageCount18 = instance.m_passengers[9].m_touristPassengers.m_averageCount;
		// Every label uses the same localized INFO_PUBLICTRANSPORT_COUNT format string with one
		// count argument.
		m_BusCitizens.text = StringUtils.SafeFormat(Locale.Get("INFO_PUBLICTRANSPORT_COUNT"), averageCount);
		m_BusTourists.text = StringUtils.SafeFormat(Locale.Get("INFO_PUBLICTRANSPORT_COUNT"), averageCount2);
		m_TrolleybusCitizens.text = StringUtils.SafeFormat(Locale.Get("INFO_PUBLICTRANSPORT_COUNT"), averageCount3);
		m_TrolleybusTourists.text = StringUtils.SafeFormat(Locale.Get("INFO_PUBLICTRANSPORT_COUNT"), averageCount4);
		m_MetroCitizens.text = StringUtils.SafeFormat(Locale.Get("INFO_PUBLICTRANSPORT_COUNT"), averageCount5);
		m_MetroTourists.text = StringUtils.SafeFormat(Locale.Get("INFO_PUBLICTRANSPORT_COUNT"), averageCount6);
		m_TrainCitizens.text = StringUtils.SafeFormat(Locale.Get("INFO_PUBLICTRANSPORT_COUNT"), averageCount7);
		m_TrainTourists.text = StringUtils.SafeFormat(Locale.Get("INFO_PUBLICTRANSPORT_COUNT"), averageCount8);
		m_ShipCitizens.text = StringUtils.SafeFormat(Locale.Get("INFO_PUBLICTRANSPORT_COUNT"), averageCount9);
		m_ShipTourists.text = StringUtils.SafeFormat(Locale.Get("INFO_PUBLICTRANSPORT_COUNT"), averageCount10);
		m_PlaneCitizens.text = StringUtils.SafeFormat(Locale.Get("INFO_PUBLICTRANSPORT_COUNT"), num);
		m_PlaneTourists.text = StringUtils.SafeFormat(Locale.Get("INFO_PUBLICTRANSPORT_COUNT"), num2);
		m_TaxiCitizens.text = StringUtils.SafeFormat(Locale.Get("INFO_PUBLICTRANSPORT_COUNT"), averageCount11);
		m_TaxiTourists.text = StringUtils.SafeFormat(Locale.Get("INFO_PUBLICTRANSPORT_COUNT"), averageCount12);
		m_TramCitizens.text = StringUtils.SafeFormat(Locale.Get("INFO_PUBLICTRANSPORT_COUNT"), averageCount13);
		m_TramTourists.text = StringUtils.SafeFormat(Locale.Get("INFO_PUBLICTRANSPORT_COUNT"), averageCount14);
		m_MonorailCitizens.text = StringUtils.SafeFormat(Locale.Get("INFO_PUBLICTRANSPORT_COUNT"), averageCount15);
		m_MonorailTourists.text = StringUtils.SafeFormat(Locale.Get("INFO_PUBLICTRANSPORT_COUNT"), averageCount16);
		m_CableCarCitizens.text = StringUtils.SafeFormat(Locale.Get("INFO_PUBLICTRANSPORT_COUNT"), averageCount17);
		m_CableCarTourists.text = StringUtils.SafeFormat(Locale.Get("INFO_PUBLICTRANSPORT_COUNT"), averageCount18);
		// Each total adds the ten row values shown above, including the combined plane value, so a
		// total always equals the sum of its visible column. For example, bus 120 and metro 30
		// with all other rows at 0 gives 150. Rows hidden for missing DLC are still counted.
		m_TotalCitizens.text = StringUtils.SafeFormat(Locale.Get("INFO_PUBLICTRANSPORT_COUNT"), num + averageCount9 + averageCount7 + averageCount5 + averageCount + averageCount3 + averageCount11 + averageCount13 + averageCount15 + averageCount17);
		m_TotalTourists.text = StringUtils.SafeFormat(Locale.Get("INFO_PUBLICTRANSPORT_COUNT"), num2 + averageCount10 + averageCount8 + averageCount6 + averageCount2 + averageCount4 + averageCount12 + averageCount14 + averageCount16 + averageCount18);
	}
}
