// Stand-in for the framework's Rect helpers (real geometry).
using UnityEngine;

namespace ColossalFramework
{
	public static class RectExtensions
	{
		// Position and size each rounded to whole pixels.
		public static Rect RoundToInt(this Rect rect)
		{
			return new Rect(Mathf.RoundToInt(rect.x), Mathf.RoundToInt(rect.y), Mathf.RoundToInt(rect.width), Mathf.RoundToInt(rect.height));
		}

		// True when the other rect lies wholly inside this one (shared edges count as inside).
		public static bool Contains(this Rect rect, Rect other)
		{
			return other.xMin >= rect.xMin && other.xMax <= rect.xMax && other.yMin >= rect.yMin && other.yMax <= rect.yMax;
		}
	}
}
