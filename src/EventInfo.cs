using System;

/// <summary>
/// Prefab of an event kind (a band's concert, a team's match...).
/// </summary>
public class EventInfo : PrefabInfo
{
	public EventManager.EventType m_type;

	public EventManager.EventGroup m_group;

	[NonSerialized]
	public EventAI m_eventAI;

	/// <summary>
	/// Picks up the AI component beside the info, once.
	/// </summary>
	public override void InitializePrefab()
	{
		base.InitializePrefab();
		if (m_eventAI == null)
		{
			m_eventAI = GetComponent<EventAI>();
			if (m_eventAI != null)
			{
				m_eventAI.m_info = this;
				m_eventAI.InitializeAI();
			}
		}
	}

	public override void DestroyPrefab()
	{
		if (m_eventAI != null)
		{
			m_eventAI.ReleaseAI();
			m_eventAI = null;
		}
		base.DestroyPrefab();
	}

	public override PrefabAI GetAI()
	{
		return m_eventAI;
	}
}
