using ColossalFramework;
using UnityEngine;

/// <summary>
/// What a kind of disaster does: it starts (emerging), strikes (active) for a time that grows
/// with its intensity, then ends and is released.
/// </summary>
public class DisasterAI : PrefabAI
{
	// Frames a disaster of intensity 100 stays active; weaker ones end sooner.
	public int m_activeDuration = 2048;

	// Frames from start to strike.
	public int m_emergingDuration = 256;

	// Intensity from which a disaster is significant.
	public int m_significantIntensity = 50;

	/// <summary>
	/// Whether this kind can start on its own (at random or from the developer tools).
	/// </summary>
	public virtual bool CanSelfTrigger()
	{
		return true;
	}

	public virtual void StartNow(ushort disasterID, ref DisasterData data)
	{
		data.m_flags = (data.m_flags & ~(DisasterData.Flags.Active | DisasterData.Flags.Finished)) | DisasterData.Flags.Emerging;
		data.m_startFrame = Singleton<SimulationManager>.instance.m_currentFrameIndex;
	}

	public virtual void ActivateNow(ushort disasterID, ref DisasterData data)
	{
		if ((data.m_flags & DisasterData.Flags.Active) != 0)
		{
			return;
		}
		data.m_flags = (data.m_flags & ~DisasterData.Flags.Emerging) | DisasterData.Flags.Active;
		data.m_activationFrame = Singleton<SimulationManager>.instance.m_currentFrameIndex;
		if (data.m_intensity >= m_significantIntensity)
		{
			data.m_flags |= DisasterData.Flags.Significant;
		}
	}

	public virtual void SimulationStep(ushort disasterID, ref DisasterData data)
	{
		uint frame = Singleton<SimulationManager>.instance.m_currentFrameIndex;
		if ((data.m_flags & DisasterData.Flags.Emerging) != 0)
		{
			if (frame - data.m_startFrame >= (uint)m_emergingDuration)
			{
				ActivateNow(disasterID, ref data);
			}
		}
		else if ((data.m_flags & DisasterData.Flags.Active) != 0)
		{
			if (frame - data.m_activationFrame >= (uint)(m_activeDuration * Mathf.Max(10, data.m_intensity) / 100))
			{
				data.m_flags = (data.m_flags & ~DisasterData.Flags.Active) | DisasterData.Flags.Finished;
			}
		}
	}
}
