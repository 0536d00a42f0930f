using UnityEngine;

/// <summary>
/// A sound asset that properties hand to the audio (ambient loops, one-shot clips); the engine
/// here has no audio device, so nothing in it is played.
/// </summary>
public class AudioInfo : MonoBehaviour
{
}
