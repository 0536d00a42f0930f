using System;

/// <summary>
/// Behaviour of one event kind.
/// </summary>
public class EventAI : PrefabAI
{
	[NonSerialized]
	public EventInfo m_info;

	/// <summary>
	/// Visitors of the event: those who came, those who came for the event itself, and the
	/// capacity they fill (cargoRiders). A base event draws nobody.
	/// </summary>
	public virtual void CountVisitors(ushort eventID, ref EventData data, out int visitors, out int eventVisitors, out int cargoRiders)
	{
		visitors = 0;
		eventVisitors = 0;
		cargoRiders = 0;
	}
}
