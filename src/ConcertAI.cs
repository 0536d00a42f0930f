using System;
using UnityEngine;

/// <summary>
/// A band's concerts. The band's popularity (0 to 100) grows with the concerts it plays.
/// </summary>
public class ConcertAI : EventAI
{
	[NonSerialized]
	public int m_popularity;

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
