// Stand-in for the engine's AudioListener: the master volume holds what is set (no audio device).
namespace UnityEngine
{
	public sealed class AudioListener : Behaviour
	{
		static float s_volume = 1f;

		public static float volume
		{
			get => s_volume;
			set => s_volume = Mathf.Clamp01(value);
		}
	}
}
