using ColossalFramework;
using UnityEngine;

/// <summary>
/// A group of sound players that share a volume setting (effects of buildings, of tools...). At
/// most maxPlayers of its sounds would play at once; the engine here has no audio device, so
/// none do, and the group only follows its volume.
/// </summary>
public class AudioGroup
{
	private readonly SavedFloat m_volumeSetting;

	private float m_volume;

	public AudioGroup(int maxPlayers, SavedFloat volumeSetting)
	{
		m_volumeSetting = volumeSetting;
	}

	/// <summary>
	/// Once per audio frame: the group's volume becomes its setting times the master volume.
	/// </summary>
	public void UpdatePlayers(AudioManager.ListenerInfo listenerInfo, float masterVolume)
	{
		m_volume = Mathf.Clamp01(m_volumeSetting.value) * Mathf.Clamp01(masterVolume);
	}

	/// <summary>
	/// Stops the group's sounds (the level's properties go away); it is silent until the next
	/// audio frame.
	/// </summary>
	public void Reset()
	{
		m_volume = 0f;
	}
}
