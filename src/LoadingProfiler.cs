/*
 * Each started step is added to one list that GetEvents copies out. The current loading step is
 * held in m_Loading. Open serialization steps wait in m_OpenSerialization until an End with the
 * same type and name closes them. A step runs while m_runningSince holds the stopwatch time it
 * last started, and each stop adds the elapsed span to m_duration, so pausing and continuing sum
 * several spans. Every public method takes m_Lock.
 */
using System.Collections.Generic;
using System.Diagnostics;
using ColossalFramework.IO;

/// <summary>
/// Times the steps of a load. One loading step runs at a time: beginning one ends the one
/// before. Serialization steps are timed on their own, matched by name. Used from the main and
/// the simulation thread.
/// </summary>
public class LoadingProfiler
{
	public enum EventType
	{
		Loading,
		Serialize,
		Deserialize,
		AfterDeserialize
	}

	public class Event
	{
		public EventType m_type;

		public string m_name;

		// Seconds from the last Reset.
		public float m_start;

		public float m_duration;

		/// <summary>
		/// -1 marks a stopped step; any value from 0 is the stopwatch second it last started.
		/// </summary>
		internal double m_runningSince = -1.0;

		public bool running => m_runningSince >= 0.0;
	}

	private readonly object m_Lock = new object();

	private readonly Stopwatch m_Watch = Stopwatch.StartNew();

	private readonly List<Event> m_Events = new List<Event>();

	private readonly List<Event> m_OpenSerialization = new List<Event>();

	private Event m_Loading;

	private double now => m_Watch.Elapsed.TotalSeconds;

	public void Reset()
	{
		lock (m_Lock)
		{
			m_Events.Clear();
			m_OpenSerialization.Clear();
			m_Loading = null;
			// Restarting zeroes the stopwatch, so later m_start values count from this reset.
			m_Watch.Restart();
		}
	}

	public void BeginLoading(string name)
	{
		lock (m_Lock)
		{
			// Stop skips null and paused steps, so the first BeginLoading, or one made during a
			// pause, simply opens the new step.
			Stop(m_Loading);
			m_Loading = Start(EventType.Loading, name);
		}
	}

	public void EndLoading()
	{
		lock (m_Lock)
		{
			Stop(m_Loading);
			m_Loading = null;
		}
	}

	public void PauseLoading()
	{
		lock (m_Lock)
		{
			if (m_Loading != null && m_Loading.running)
			{
				// Example: a step running since 2.0 s and paused at 2.5 s gains 0.5 s; continued
				// at 3.0 s and ended at 3.2 s, it gains 0.2 s more, for 0.7 s.
				m_Loading.m_duration += (float)(now - m_Loading.m_runningSince);
				m_Loading.m_runningSince = -1.0;
			}
		}
	}

	public void ContinueLoading()
	{
		lock (m_Lock)
		{
			if (m_Loading != null && !m_Loading.running)
			{
				m_Loading.m_runningSince = now;
			}
		}
	}

	public void BeginSerialize(DataSerializer s, string name)
	{
		Begin(EventType.Serialize, name);
	}

	public void EndSerialize(DataSerializer s, string name)
	{
		End(EventType.Serialize, name);
	}

	public void BeginDeserialize(DataSerializer s, string name)
	{
		Begin(EventType.Deserialize, name);
	}

	public void EndDeserialize(DataSerializer s, string name)
	{
		End(EventType.Deserialize, name);
	}

	public void BeginAfterDeserialize(DataSerializer s, string name)
	{
		Begin(EventType.AfterDeserialize, name);
	}

	public void EndAfterDeserialize(DataSerializer s, string name)
	{
		End(EventType.AfterDeserialize, name);
	}

	// A copy of the steps so far; steps still running count up to now.
	public Event[] GetEvents()
	{
		lock (m_Lock)
		{
			Event[] copy = new Event[m_Events.Count];
			for (int i = 0; i < copy.Length; i++)
			{
				Event e = m_Events[i];
				// Copies keep the default m_runningSince of -1, so they read as stopped with their
				// time frozen at this call.
				copy[i] = new Event
				{
					m_type = e.m_type,
					m_name = e.m_name,
					m_start = e.m_start,
					m_duration = e.running ? e.m_duration + (float)(now - e.m_runningSince) : e.m_duration
				};
			}
			return copy;
		}
	}

	private void Begin(EventType type, string name)
	{
		lock (m_Lock)
		{
			m_OpenSerialization.Add(Start(type, name));
		}
	}

	private void End(EventType type, string name)
	{
		lock (m_Lock)
		{
			// Searching from the newest closes the innermost of nested steps with the same type
			// and name first; an End that matches no open step changes nothing.
			for (int i = m_OpenSerialization.Count - 1; i >= 0; i--)
			{
				Event e = m_OpenSerialization[i];
				if (e.m_type == type && e.m_name == name)
				{
					Stop(e);
					m_OpenSerialization.RemoveAt(i);
					return;
				}
			}
		}
	}

	private Event Start(EventType type, string name)
	{
		double t = now;
		Event e = new Event { m_type = type, m_name = name, m_start = (float)t, m_runningSince = t };
		m_Events.Add(e);
		return e;
	}

	private void Stop(Event e)
	{
		if (e != null && e.running)
		{
			e.m_duration += (float)(now - e.m_runningSince);
			e.m_runningSince = -1.0;
		}
	}
}
