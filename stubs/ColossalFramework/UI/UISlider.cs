// Stand-in for the UI toolkit's slider: a value kept within its range; a change fires eventValueChanged.
using UnityEngine;

namespace ColossalFramework.UI
{
	public class UISlider : UIComponent
	{
		private float m_MinValue;
		private float m_MaxValue = 100f;
		private float m_Value;

		public event PropertyChangedEventHandler<float> eventValueChanged;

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
			set
			{
				value = Mathf.Max(m_MinValue, Mathf.Min(m_MaxValue, value));
				if (value == m_Value)
				{
					return;
				}
				m_Value = value;
				eventValueChanged?.Invoke(this, value);
			}
		}
	}
}
