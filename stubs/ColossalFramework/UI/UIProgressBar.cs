// Stand-in for the UI toolkit's progress bar: a value kept within its range.
using UnityEngine;

namespace ColossalFramework.UI
{
	public class UIProgressBar : UIComponent
	{
		private float m_MinValue;
		private float m_MaxValue = 1f;
		private float m_Value;

		public Color32 progressColor { get; set; }

		public float minValue
		{
			get { return m_MinValue; }
			set { m_MinValue = value; this.value = m_Value; }
		}

		public float maxValue
		{
			get { return m_MaxValue; }
			set { m_MaxValue = value; this.value = m_Value; }
		}

		public float value
		{
			get { return m_Value; }
			set { m_Value = Mathf.Max(m_MinValue, Mathf.Min(m_MaxValue, value)); }
		}
	}
}
