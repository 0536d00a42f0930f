// Stand-in for the UI toolkit's pie chart: slices whose spans follow the values given, each with its colours.
using System.Collections.Generic;
using UnityEngine;

namespace ColossalFramework.UI
{
	public class UIRadialChart : UIComponent
	{
		private readonly List<SliceSettings> m_Slices = new List<SliceSettings>();

		public SliceSettings GetSlice(int index)
		{
			while (m_Slices.Count <= index)
			{
				m_Slices.Add(new SliceSettings());
			}
			return m_Slices[index];
		}

		// Each value's share of the total becomes its slice's span, slices following one another from 0 to 1.
		public void SetValues(params float[] values)
		{
			float total = 0f;
			foreach (float v in values)
			{
				total += Mathf.Max(0f, v);
			}
			float start = 0f;
			for (int i = 0; i < values.Length; i++)
			{
				float share = total > 0f ? Mathf.Max(0f, values[i]) / total : 0f;
				SliceSettings slice = GetSlice(i);
				slice.startValue = start;
				slice.endValue = start + share;
				start += share;
			}
		}

		public void SetValues(params int[] values)
		{
			float[] asFloats = new float[values.Length];
			for (int i = 0; i < values.Length; i++)
			{
				asFloats[i] = values[i];
			}
			SetValues(asFloats);
		}

		public class SliceSettings
		{
			public float startValue;
			public float endValue;
			public Color32 innerColor;
			public Color32 outterColor;
		}
	}
}
