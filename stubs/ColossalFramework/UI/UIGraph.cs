// Stand-in for the UI toolkit's line graph: named curves of values.
using System.Collections.Generic;
using UnityEngine;

namespace ColossalFramework.UI
{
	public class UIGraph : UIComponent
	{
		private readonly List<Curve> m_Curves = new List<Curve>();

		public void Clear()
		{
			m_Curves.Clear();
		}

		// The values are copied: the caller may refill its array.
		public void AddCurve(string name, string localeID, float[] values, float width, Color color)
		{
			m_Curves.Add(new Curve { name = name, localeID = localeID, values = (float[])values.Clone(), width = width, color = color });
		}

		private class Curve
		{
			public string name;
			public string localeID;
			public float[] values;
			public float width;
			public Color color;
		}
	}
}
