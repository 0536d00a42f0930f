using System.Collections.Generic;
using ColossalFramework.UI;

/// <summary>
/// Bars that share one scale: each Update polls every bar and sizes it against the largest
/// non-overlay value. Bars on the same panel take its rows in the order given.
/// </summary>
public class BarChart
{
	private BarChartBar[] m_Bars;

	public BarChart(BarChartBar[] bars)
	{
		m_Bars = bars;
		Dictionary<UIPanel, int> rows = new Dictionary<UIPanel, int>();
		for (int i = 0; i < m_Bars.Length; i++)
		{
			int row;
			rows.TryGetValue(m_Bars[i].panel, out row);
			m_Bars[i].Attach(row);
			rows[m_Bars[i].panel] = row + 1;
		}
	}

	public void Update()
	{
		long max = 0;
		for (int i = 0; i < m_Bars.Length; i++)
		{
			long value = m_Bars[i].Poll();
			if (!m_Bars[i].overlay && value > max)
			{
				max = value;
			}
		}
		for (int i = 0; i < m_Bars.Length; i++)
		{
			m_Bars[i].Scale(max);
		}
	}
}
