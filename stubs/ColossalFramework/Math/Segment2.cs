// Stand-in for the framework's 2D line segment.
using UnityEngine;

namespace ColossalFramework.Math
{
	public struct Segment2
	{
		public Vector2 a;

		public Vector2 b;

		// Squared distance to point; u is the closest place on the segment (0 to 1).
		public float DistanceSqr(Vector2 point, out float u)
		{
			Vector2 d = b - a;
			float lengthSqr = d.x * d.x + d.y * d.y;
			u = lengthSqr > 0f ? Mathf.Clamp01(((point.x - a.x) * d.x + (point.y - a.y) * d.y) / lengthSqr) : 0f;
			Vector2 diff = a + d * u - point;
			return diff.x * diff.x + diff.y * diff.y;
		}
	}
}
