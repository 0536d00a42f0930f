// Stand-in for the engine's Behaviour: a component that can be enabled and disabled.
namespace UnityEngine
{
	public class Behaviour : Component
	{
		bool m_Enabled = true;

		public bool enabled
		{
			get => m_Enabled;
			set
			{
				if (m_Enabled == value)
				{
					return;
				}
				m_Enabled = value;
				OnEnabledChanged();
			}
		}

		internal void SetEnabledQuiet(bool value)
		{
			m_Enabled = value;
		}

		internal virtual void OnEnabledChanged()
		{
		}
	}
}
