// Stand-in for the framework's scalar helpers.
using UnityEngine;

namespace ColossalFramework.Math
{
	public static class MathUtils
	{
		// Hermite step: 0 at edge0, 1 at edge1, eased between (edge0 may be above edge1).
		public static float SmoothStep(float edge0, float edge1, float x)
		{
			float t = Mathf.Clamp01((x - edge0) / (edge1 - edge0));
			return t * t * (3f - 2f * t);
		}

		// Clamps to 0..1 with eased ends.
		public static float SmoothClamp01(float x)
		{
			float t = Mathf.Clamp01(x);
			return t * t * (3f - 2f * t);
		}
	}
}
