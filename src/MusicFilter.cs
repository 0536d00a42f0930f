/*
 * Fills Unity's audio filter buffer from the AudioManager's stream, and leaves the buffer
 * untouched if no AudioManager exists.
 */
using ColossalFramework;
using UnityEngine;


public class MusicFilter : MonoBehaviour
{
	private void Awake()
	{
	}

	private void OnAudioFilterRead(float[] data, int channels)
	{
		if (Singleton<AudioManager>.exists)
		{
			Singleton<AudioManager>.instance.ReadStreamBuffer(data, channels);
		}
	}
}
