// Stand-in for the engine's AudioClip (a sound asset; no audio device plays it).
namespace UnityEngine
{
	public sealed class AudioClip : Object
	{
	}
}
