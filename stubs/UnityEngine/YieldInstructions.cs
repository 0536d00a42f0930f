// Stand-in for the engine's yield instructions: what a coroutine may wait on.
namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	// Resumes once this much game time has passed.
	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float m_Seconds;

		public WaitForSeconds(float seconds)
		{
			m_Seconds = seconds;
		}
	}

	// Resumes at the end of the current frame.
	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}
}
