using UnityEngine;

/// <summary>
/// The rain particles beside the day and night lighting; ForceRainMotionBlur draws the drops
/// streaked whatever the camera's speed.
/// </summary>
public class RainParticleProperties : MonoBehaviour
{
	private bool m_forceRainMotionBlur;

	public bool ForceRainMotionBlur
	{
		get
		{
			return m_forceRainMotionBlur;
		}
		set
		{
			m_forceRainMotionBlur = value;
		}
	}
}
