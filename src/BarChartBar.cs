using ColossalFramework;
using ColossalFramework.UI;
using UnityEngine;

/// <summary>
/// One bar of a BarChart: last week's income of a service (summed over its sub-services, at one
/// level), drawn as a coloured strip on its row of a panel. Rows are 30 high, stacked downwards.
/// </summary>
public class BarChartBar
{
	public const float kRowHeight = 30f;

	private ItemClass.Service m_Service;
	private ItemClass.SubService[] m_SubServices;
	private ItemClass.Level m_Level;
	private UIPanel m_Panel;
	private Color32 m_Color;
	private bool m_Overlay;
	private UISlicedSprite m_Bar;
	private long m_Value;

	public BarChartBar(ItemClass.Service service, ItemClass.SubService subService, ItemClass.Level level, UIPanel panel, Color32 color, bool overlay = false)
		: this(service, new ItemClass.SubService[] { subService }, level, panel, color, overlay)
	{
	}

	/// <summary>
	/// An overlay bar shows a part of another bar's value over it, so it does not widen the
	/// chart's scale.
	/// </summary>
	public BarChartBar(ItemClass.Service service, ItemClass.SubService[] subServices, ItemClass.Level level, UIPanel panel, Color32 color, bool overlay = false)
	{
		m_Service = service;
		m_SubServices = subServices;
		m_Level = level;
		m_Panel = panel;
		m_Color = color;
		m_Overlay = overlay;
	}

	public UIPanel panel => m_Panel;

	public bool overlay => m_Overlay;

	/// <summary>
	/// Takes the panel's child "Bar" + row, or adds one when the panel has none.
	/// </summary>
	public void Attach(int row)
	{
		string name = "Bar" + row;
		m_Bar = m_Panel.Find<UISlicedSprite>(name);
		if (m_Bar == null)
		{
			m_Bar = m_Panel.AddUIComponent<UISlicedSprite>();
			m_Bar.name = name;
		}
		m_Bar.color = m_Color;
		m_Bar.relativePosition = new Vector3(0f, row * kRowHeight + 1f);
		m_Bar.height = kRowHeight - 1f;
		m_Bar.width = 0f;
	}

	public long Poll()
	{
		long total = 0;
		if (Singleton<EconomyManager>.exists)
		{
			for (int i = 0; i < m_SubServices.Length; i++)
			{
				long income;
				long expenses;
				Singleton<EconomyManager>.instance.GetIncomeAndExpenses(m_Service, m_SubServices[i], m_Level, out income, out expenses);
				total += income;
			}
		}
		m_Value = total;
		return total;
	}

	/// <summary>
	/// The bar spans the panel's width at the chart's largest value; nothing below zero.
	/// </summary>
	public void Scale(long maxValue)
	{
		float fraction = maxValue > 0 ? Mathf.Clamp01((float)m_Value / maxValue) : 0f;
		m_Bar.width = m_Panel.width * fraction;
		m_Bar.isVisible = fraction > 0f;
	}
}
