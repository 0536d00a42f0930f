/*
 * One row in the parks overview list, showing a park's type icon, name, visitor count and level
 * progress. Refresh stores the park index, and the public properties read live data for that park
 * from the DistrictManager. The nested ProgressBarUpdater fills five level bars from the park's
 * level and its progress toward the next one. The row background alternates opacity by z-order and
 * is recomputed whenever the z-order changes, which Quicksort in OverviewPanelBase sets while
 * sorting.
 */
using ColossalFramework;
using ColossalFramework.Globalization;
using ColossalFramework.UI;
using UnityEngine;

public class ParksOverviewListItem : ToolsModifierControl
{
	/// <summary>
	/// Drives the five bars Level1Bar to Level5Bar found under the given panel. Bar i stands for
	/// level i + 1.
	/// </summary>
	public class ProgressBarUpdater
	{
		private UIProgressBar[] m_bars;

		private Color32 m_normalColor;

		private Color32 m_inProgressColor;

		private Color32 m_allCompletedColor;

		private UIComponent m_parentPanel;

		public ProgressBarUpdater(UIComponent panel)
		{
			m_normalColor = Color.white;
			// A light blue colour marks the single bar that is partly filled.
			m_inProgressColor = new Color32((byte)154, (byte)189, (byte)221, byte.MaxValue);
			m_allCompletedColor = Color.yellow;
			m_parentPanel = panel;
			m_bars = new UIProgressBar[5];
			for (int i = 0; i < 5; i++)
			{
				m_bars[i] = panel.Find<UIProgressBar>("Level" + (i + 1) + "Bar");
			}
		}

		public void Update(int parkID)
		{
			// A negative id leaves the bars and tooltip unchanged.
			if (parkID > -1)
			{
				int num = ParkLevel(parkID);
				int num2;
				// Bars below the current level are full. At level 2, for example, bars 0 and 1 are
				// full white, bar 2 shows progress, and bars 3 and 4 are empty. At level 5, all
				// five bars are full and yellow, and no bar shows partial progress.
				for (num2 = 0; num2 < num; num2++)
				{
					m_bars[num2].value = 1f;
					if (num < 5)
					{
						m_bars[num2].progressColor = m_normalColor;
					}
					else
					{
						m_bars[num2].progressColor = m_allCompletedColor;
					}
				}
				// This branch is skipped only when the level has already reached the fifth bar.
				if (num2 < 5)
				{
					float num3 = ProgressToNextLevel(parkID);
					m_bars[num2].value = num3;
					m_bars[num2].progressColor = m_inProgressColor;
					num2++;
				}
				for (; num2 < 5; num2++)
				{
					m_bars[num2].value = 0f;
				}
				m_parentPanel.tooltip = StringUtils.SafeFormat(Locale.Get("PARKINFOPANEL_LEVEL"), num.ToString());
			}
		}

		private float ProgressToNextLevel(int parkID)
		{
			// The level table holds six entries per park type, so the row is type * 6 + level.
			float visitorLevelupRequirement = Singleton<DistrictManager>.instance.m_properties.m_parkProperties.m_parkLevelInfo[(int)ParkType(parkID) * 6 + ParkLevel(parkID)].m_visitorLevelupRequirement;
			float entertainmentLevelupRequirement = Singleton<DistrictManager>.instance.m_properties.m_parkProperties.m_parkLevelInfo[(int)ParkType(parkID) * 6 + ParkLevel(parkID)].m_entertainmentLevelupRequirement;
			float num = (float)Singleton<DistrictManager>.instance.m_parks.m_buffer[parkID].m_totalVisitorCount / visitorLevelupRequirement;
			float num2 = Singleton<DistrictManager>.instance.m_parks.m_buffer[parkID].m_finalEntertainmentAccumulation / entertainmentLevelupRequirement;
			// Progress is the lower of the two ratios, so the slower requirement sets the bar. For
			// example, 500 of 1000 visitors (0.5) and 300 of 400 entertainment (0.75) give 0.5.
			return Mathf.Min(num, num2);
		}

		private int ParkLevel(int parkID)
		{
			return (byte)Singleton<DistrictManager>.instance.m_parks.m_buffer[parkID].m_parkLevel;
		}

		private DistrictPark.ParkType ParkType(int parkID)
		{
			return Singleton<DistrictManager>.instance.m_parks.m_buffer[parkID].m_parkType;
		}
	}

	private UISprite m_typeSprite;

	private UILabel m_name;

	private UILabel m_visitors;

	private UIButton m_open;

	private ProgressBarUpdater m_progressBarUpdater;

	private UIPanel m_levelProgress;

	private UILabel m_noLevelProgress;

	private UIComponent m_Background;

	private Color32 m_BackgroundColor;

	private bool m_mouseIsOver;

	/// <summary>
	/// -1 means Refresh has not run yet. The properties below then return their fallback values,
	/// and the open button does nothing.
	/// </summary>
	private int m_lastParkIndex = -1;

	private void Awake()
	{
		// Re-sorting the list changes the z-order, and this handler redoes the alternating row
		// shading.
		component.eventZOrderChanged += delegate
		{
			SetBackgroundColor();
		};
		m_typeSprite = Find<UISprite>("TypeSprite");
		m_name = Find<UILabel>("ParkName");
		m_visitors = Find<UILabel>("Visitors");
		m_open = Find<UIButton>("ViewPark");
		m_open.eventClick += OnOpenButton;
		m_levelProgress = Find<UIPanel>("LevelProgress");
		m_noLevelProgress = Find<UILabel>("NoLevelProgress");
		m_progressBarUpdater = new ProgressBarUpdater(m_levelProgress);
		m_Background = Find("Background");
		// The background colour at Awake is kept as the base that SetBackgroundColor changes.
		m_BackgroundColor = m_Background.color;
		m_mouseIsOver = false;
		component.eventMouseEnter += OnMouseEnter;
		component.eventMouseLeave += OnMouseLeave;
	}

	private void OnOpenButton(UIComponent component, UIMouseEventParameter eventParam)
	{
		// Opens the park's world info panel at its name location and moves the camera to the same
		// point.
		if (m_lastParkIndex != -1)
		{
			Vector3 nameLocation = Singleton<DistrictManager>.instance.m_parks.m_buffer[m_lastParkIndex].m_nameLocation;
			InstanceID empty = InstanceID.Empty;
			empty.Park = (byte)m_lastParkIndex;
			WorldInfoPanel.Show<ParkWorldInfoPanel>(nameLocation, empty);
			cameraController.SetTarget(empty, nameLocation, true);
		}
	}

	public void Refresh(int parkIndex)
	{
		// The index is stored first because the parkName, parkType and visitors properties below
		// read it.
		m_lastParkIndex = parkIndex;
		DistrictManager instance = Singleton<DistrictManager>.instance;
		m_name.text = parkName;
		m_typeSprite.spriteName = GetParkTypeSpriteName(parkType);
		m_typeSprite.tooltip = Locale.Get("PARKSOVERVIEW_TOOLTIP", parkType.ToString());
		m_visitors.text = visitors.ToString();
		// Level bars are shown only for parks with a main gate. Otherwise the "no level progress"
		// label is shown in their place.
		if (Singleton<DistrictManager>.instance.m_parks.m_buffer[parkIndex].m_mainGate != 0)
		{
			m_levelProgress.isVisible = true;
			m_noLevelProgress.isVisible = false;
			m_progressBarUpdater.Update(parkIndex);
		}
		else
		{
			m_levelProgress.isVisible = false;
			m_noLevelProgress.isVisible = true;
		}
	}

	public bool hasGate
	{
		get
		{
			// Index 0 is reported as having no gate without reading the buffer.
			if (m_lastParkIndex == 0)
			{
				return false;
			}
			return Singleton<DistrictManager>.instance.m_parks.m_buffer[m_lastParkIndex].m_mainGate != 0;
		}
	}

	public string parkName
	{
		get
		{
			if (m_lastParkIndex > -1)
			{
				return Singleton<DistrictManager>.instance.GetParkName(m_lastParkIndex);
			}
			return string.Empty;
		}
	}

	public DistrictPark.ParkType parkType
	{
		get
		{
			if (m_lastParkIndex > -1)
			{
				return Singleton<DistrictManager>.instance.m_parks.m_buffer[m_lastParkIndex].m_parkType;
			}
			return DistrictPark.ParkType.None;
		}
	}

	public uint visitors
	{
		get
		{
			if (m_lastParkIndex > -1)
			{
				return Singleton<DistrictManager>.instance.m_parks.m_buffer[m_lastParkIndex].m_totalVisitorCount;
			}
			// uint.MaxValue is the value returned when no park is set.
			return uint.MaxValue;
		}
	}

	public int parkLevel
	{
		get
		{
			if (m_lastParkIndex > -1)
			{
				return (byte)Singleton<DistrictManager>.instance.m_parks.m_buffer[m_lastParkIndex].m_parkLevel;
			}
			return -1;
		}
	}

	public float progressToNextLevel
	{
		get
		{
			if (m_lastParkIndex > -1)
			{
				float visitorLevelupRequirement = Singleton<DistrictManager>.instance.m_properties.m_parkProperties.m_parkLevelInfo[(int)parkType * 6 + parkLevel].m_visitorLevelupRequirement;
				float entertainmentLevelupRequirement = Singleton<DistrictManager>.instance.m_properties.m_parkProperties.m_parkLevelInfo[(int)parkType * 6 + parkLevel].m_entertainmentLevelupRequirement;
				float num = (float)Singleton<DistrictManager>.instance.m_parks.m_buffer[m_lastParkIndex].m_totalVisitorCount / visitorLevelupRequirement;
				float num2 = Singleton<DistrictManager>.instance.m_parks.m_buffer[m_lastParkIndex].m_finalEntertainmentAccumulation / entertainmentLevelupRequirement;
				return Mathf.Min(num, num2);
			}
			return -1f;
		}
	}

	public static string GetParkTypeSpriteName(DistrictPark.ParkType type)
	{
		switch (type)
		{
		default:
			// Park types not listed here get an empty sprite name.
			return string.Empty;
		case DistrictPark.ParkType.AmusementPark:
			return "SubBarBeautificationAmusementPark";
		case DistrictPark.ParkType.NatureReserve:
			return "SubBarBeautificationNatureReserve";
		case DistrictPark.ParkType.Zoo:
			return "SubBarBeautificationZoo";
		case DistrictPark.ParkType.Generic:
			return "SubBarBeautificationCityPark";
		}
	}

	private void OnMouseEnter(UIComponent comp, UIMouseEventParameter param)
	{
	}

	private void OnMouseLeave(UIComponent comp, UIMouseEventParameter param)
	{
	}

	public void SetBackgroundColor()
	{
		Color32 backgroundColor = m_BackgroundColor;
		// Rows at even z-order are fully opaque and rows at odd z-order are half transparent,
		// which stripes the list.
		backgroundColor.a = (byte)((component.zOrder % 2 == 0) ? 255u : 127u);
		if (m_mouseIsOver)
		{
			// Hover brightens each channel by 1.5 and caps it at 255: 100 becomes 150, and 200
			// would become 300, which is capped to 255.
			backgroundColor.r = (byte)Mathf.Min(255, backgroundColor.r * 3 >> 1);
			backgroundColor.g = (byte)Mathf.Min(255, backgroundColor.g * 3 >> 1);
			backgroundColor.b = (byte)Mathf.Min(255, backgroundColor.b * 3 >> 1);
		}
		m_Background.color = backgroundColor;
	}
}
