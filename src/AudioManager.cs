// Stand-in for the audio device, which the engine here does not have: each frame the audible managers
// are handed the listener (and take what they would play), sounds are accepted and not heard, and the
// music stream reads as silence.
using System;
using ColossalFramework;
using UnityEngine;

/// <summary>
/// Sound and radio. The radio's content slots are stepped with the simulation.
/// </summary>
public class AudioManager : SimulationManagerBase<AudioManager, AudioProperties>, ISimulationManager
{
	/// <summary>
	/// Where the sounds of a frame are heard from.
	/// </summary>
	public class ListenerInfo
	{
		public Vector3 m_position;
	}

	public const int MAX_RADIO_CONTENT_COUNT = 256;

	public Array16<RadioContentData> m_radioContents;

	private readonly ListenerInfo m_listenerInfo = new ListenerInfo();

	private SavedFloat m_mainAudioVolume;

	private AudioGroup m_defaultGroup;

	/// <summary>
	/// The group of effects that belong to no manager (tools, panels).
	/// </summary>
	public AudioGroup DefaultGroup => m_defaultGroup;

	public bool MuteAll { get; set; }

	/// <summary>
	/// The player's main volume setting (0 to 1).
	/// </summary>
	public float MasterVolume => m_mainAudioVolume.value;

	/// <summary>
	/// The main menu is showing the credits (their music plays instead of the menu's).
	/// </summary>
	public bool isShowingCredits { get; set; }

	/// <summary>
	/// The main menu plays its night-time variant.
	/// </summary>
	public bool isAfterDarkMenu { get; set; }

	protected override void Awake()
	{
		base.Awake();
		m_radioContents = new Array16<RadioContentData>(MAX_RADIO_CONTENT_COUNT);
		// Index 0 stands for "none", so it is taken before anything else can be.
		m_radioContents.CreateItem(out ushort _);
		m_mainAudioVolume = new SavedFloat(Settings.mainAudioVolume, Settings.gameSettingsFile, DefaultSettings.mainAudioVolume, true);
		m_defaultGroup = new AudioGroup(8, new SavedFloat(Settings.effectAudioVolume, Settings.gameSettingsFile, DefaultSettings.effectAudioVolume, true));
	}

	/// <summary>
	/// The audio frame: the listener is at the main camera (the origin without one).
	/// </summary>
	private void LateUpdate()
	{
		Camera camera = Camera.main;
		m_listenerInfo.m_position = (camera != null) ? camera.transform.position : Vector3.zero;
		foreach (IAudibleManager manager in SimulationManager.GetManagers<IAudibleManager>())
		{
			try
			{
				manager.PlayAudio(m_listenerInfo);
			}
			catch (Exception ex)
			{
				CODebugBase<LogChannel>.Error(LogChannel.Core, "Audio of " + manager.GetType().Name + " failed: " + ex);
			}
		}
		m_defaultGroup.UpdatePlayers(m_listenerInfo, MuteAll ? 0f : MasterVolume);
	}

	/// <summary>
	/// Plays a one-shot interface sound at the given volume (0 to 1).
	/// </summary>
	public void PlaySound(AudioClip clip, float volume)
	{
		PlaySound(clip, volume, false);
	}

	/// <summary>
	/// With singleInstance, a sound still playing is not started again (slider ticks).
	/// </summary>
	public void PlaySound(AudioClip clip, float volume, bool singleInstance)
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

	/// <summary>
	/// Each simulation frame every created content slot counts towards its release.
	/// </summary>
	protected override void SimulationStepImpl(int subStep)
	{
		if (subStep == 0)
		{
			return;
		}
		RadioContentData[] buffer = m_radioContents.m_buffer;
		for (int i = 1; i < buffer.Length; i++)
		{
			if ((buffer[i].m_flags & RadioContentData.Flags.Created) != 0)
			{
				buffer[i].SimulationTick((ushort)i);
			}
		}
	}
}
