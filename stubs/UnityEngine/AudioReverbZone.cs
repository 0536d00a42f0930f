// Stand-in for the engine's AudioReverbZone (no audio device; nothing is heard).
namespace UnityEngine
{
	public sealed class AudioReverbZone : Behaviour
	{
	}
}
