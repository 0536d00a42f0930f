/*
 * Hands these audio settings to the AudioManager only while the game is playing. Awake queues a
 * loading action that registers the component, and OnDestroy unregisters it, with each step
 * wrapped in profiler begin and end calls.
 */
using ColossalFramework;
using System.Collections;
using UnityEngine;


/// <summary>
/// Awake and OnDestroy also run in edit mode, but the isPlaying checks skip registration there.
/// </summary>
[ExecuteInEditMode]
public class AudioProperties : MonoBehaviour
{
	private void Awake()
	{
		if (Application.isPlaying)
		{
			Singleton<LoadingManager>.instance.QueueLoadingAction(InitializeProperties());
		}
	}

	private IEnumerator InitializeProperties()
	{
		Singleton<LoadingManager>.instance.m_loadingProfilerMain.BeginLoading("AudioProperties");
		Singleton<AudioManager>.instance.InitializeProperties(this);
		Singleton<LoadingManager>.instance.m_loadingProfilerMain.EndLoading();
		yield return 0;
	}

	private void OnDestroy()
	{
		if (Application.isPlaying)
		{
			Singleton<LoadingManager>.instance.m_loadingProfilerMain.BeginLoading("AudioProperties");
			Singleton<AudioManager>.instance.DestroyProperties(this);
			Singleton<LoadingManager>.instance.m_loadingProfilerMain.EndLoading();
		}
	}

	public AudioReverbZone m_reverbZone;

	public AudioInfo[] m_ambients;

	public AudioInfo[] m_ambientsNight;

	public AudioInfo m_changeRadioChannelSound;

	public string[] m_musicFiles;

	public string[] m_musicFilesNight;

	public Vector3 m_listenerOffset;

	/// <summary>
	/// Defaults to full volume (1).
	/// </summary>
	public float m_musicVolume = 1f;
}
