// Stand-in for the framework's animated value: from, to, duration in seconds and an easing curve.
using UnityEngine;

namespace ColossalFramework
{
	public class AnimatedFloat
	{
		private readonly float m_from;

		private readonly float m_to;

		private readonly float m_duration;

		private readonly EasingType m_easing;

		private float m_elapsed;

		public AnimatedFloat(float from, float to, float duration) : this(from, to, duration, EasingType.Linear)
		{
		}

		public AnimatedFloat(float from, float to, float duration, EasingType easing)
		{
			m_from = from;
			m_to = to;
			m_duration = duration;
			m_easing = easing;
		}

		public bool finished => m_elapsed >= m_duration;

		public float value => Lerp(m_from, m_to, Ease(m_easing, m_duration <= 0f ? 1f : Mathf.Clamp01(m_elapsed / m_duration)));

		// Moves the animation on by seconds.
		public void Advance(float seconds)
		{
			m_elapsed += seconds;
		}

		private static float Lerp(float from, float to, float t)
		{
			return from + (to - from) * t;
		}

		private static float Ease(EasingType easing, float t)
		{
			switch (easing)
			{
			case EasingType.QuadraticEaseIn:
				return t * t;
			case EasingType.QuadEaseOut:
				return t * (2f - t);
			case EasingType.CubicEaseOut:
			{
				float u = t - 1f;
				return u * u * u + 1f;
			}
			case EasingType.CubicEaseInOut:
				if (t < 0.5f)
				{
					return 4f * t * t * t;
				}
				else
				{
					float u = 2f * t - 2f;
					return 0.5f * u * u * u + 1f;
				}
			case EasingType.BackEaseOut:
			{
				const float overshoot = 1.70158f;
				float u = t - 1f;
				return u * u * ((overshoot + 1f) * u + overshoot) + 1f;
			}
			default:
				return t;
			}
		}
	}
}
