using ColossalFramework;
using UnityEngine;

/// <summary>
/// Sound and radio. The engine here has no audio device: sounds are accepted and not heard, and
/// the music stream reads as silence.
/// </summary>
public class AudioManager : Singleton<AudioManager>
{
	public const int MAX_RADIO_CONTENT_COUNT = 256;

	public Array16<RadioContentData> m_radioContents;

	private void Awake()
	{
		m_radioContents = new Array16<RadioContentData>(MAX_RADIO_CONTENT_COUNT);
		// Index 0 stands for "none", so it is taken before anything else can be.
		m_radioContents.CreateItem(out ushort _);
	}

	/// <summary>
	/// Plays a one-shot interface sound at the given volume (0 to 1).
	/// </summary>
	public void PlaySound(AudioClip clip, float volume)
	{
	}

	/// <summary>
	/// Fills the audio thread's buffer from the music stream; with no stream playing it is silence.
	/// </summary>
	public void ReadStreamBuffer(float[] data, int channels)
	{
		System.Array.Clear(data, 0, data.Length);
	}

	/// <summary>
	/// Frees a radio content slot whose cooldown ran out.
	/// </summary>
	public void ReleaseRadioContent(ushort contentIndex)
	{
		if (contentIndex == 0 || contentIndex >= m_radioContents.m_buffer.Length)
		{
			return;
		}
		m_radioContents.m_buffer[contentIndex] = default(RadioContentData);
		m_radioContents.ReleaseItem(contentIndex);
	}
}
