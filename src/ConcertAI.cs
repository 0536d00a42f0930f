using System;
using UnityEngine;

/// <summary>
/// A band's concerts. The band's popularity (0 to 100) grows with the concerts it plays.
/// </summary>
public class ConcertAI : EventAI
{
	/// <summary>
	/// What each concert played to its end adds to the band's popularity.
	/// </summary>
	private const int POPULARITY_PER_CONCERT = 10;

	[NonSerialized]
	public int m_popularity;

	public override void SimulationStep(ushort eventID, ref EventData data)
	{
		bool over = (data.m_flags & (EventData.Flags.Completed | EventData.Flags.Cancelled)) != 0;
		base.SimulationStep(eventID, ref data);
		if (!over && (data.m_flags & EventData.Flags.Completed) != 0)
		{
			m_popularity = Mathf.Min(100, m_popularity + POPULARITY_PER_CONCERT);
		}
	}

	/// <summary>
	/// Popularity of the band an event prefab stands for; 0 for events that are not concerts.
	/// </summary>
	public static int GetPopularity(EventInfo info)
	{
		ConcertAI concertAI = ((object)info != null) ? info.m_eventAI as ConcertAI : null;
		if ((object)concertAI == null)
		{
			return 0;
		}
		return Mathf.Clamp(concertAI.m_popularity, 0, 100);
	}
}
