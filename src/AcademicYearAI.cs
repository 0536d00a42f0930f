using UnityEngine;

/// <summary>
/// A campus's academic year: an event that runs from its start to its end frame.
/// </summary>
public class AcademicYearAI : EventAI
{
	/// <summary>
	/// How far the year has gone, 0 before its start to 1 at its end.
	/// </summary>
	public float GetYearProgress(ushort eventID, ref EventData data)
	{
		uint now = ColossalFramework.Singleton<SimulationManager>.instance.m_currentFrameIndex;
		uint length = data.m_expireFrame - data.m_startFrame;
		if (length == 0u || (int)(now - data.m_startFrame) <= 0)
		{
			return 0f;
		}
		return Mathf.Clamp01((float)(now - data.m_startFrame) / length);
	}
}
