// Stand-in for the framework's 2D line through two points (unbounded).
using UnityEngine;

namespace ColossalFramework.Math
{
	public struct Line2
	{
		public Vector2 a;

		public Vector2 b;

		public Line2(Vector2 a, Vector2 b)
		{
			this.a = a;
			this.b = b;
		}

		// The ground line through two points.
		public static Line2 XZ(Vector3 a, Vector3 b)
		{
			return new Line2(new Vector2(a.x, a.z), new Vector2(b.x, b.z));
		}

		// Where line a-b meets line c-d: u along a-b (a at 0, b at 1) and v along c-d; false when parallel.
		public static bool Intersect(Vector2 a, Vector2 b, Vector2 c, Vector2 d, out float u, out float v)
		{
			Vector2 r = b - a;
			Vector2 s = d - c;
			float cross = r.x * s.y - r.y * s.x;
			if (Mathf.Abs(cross) < 1e-9f)
			{
				u = 0f;
				v = 0f;
				return false;
			}
			Vector2 ac = c - a;
			u = (ac.x * s.y - ac.y * s.x) / cross;
			v = (ac.x * r.y - ac.y * r.x) / cross;
			return true;
		}

		public bool Intersect(Line2 other, out float u, out float v)
		{
			return Intersect(a, b, other.a, other.b, out u, out v);
		}

		// The part of point at right angles to the line through the origin along direction.
		public static Vector2 Offset(Vector2 direction, Vector2 point)
		{
			float lengthSqr = direction.x * direction.x + direction.y * direction.y;
			if (lengthSqr == 0f)
			{
				return point;
			}
			float t = (point.x * direction.x + point.y * direction.y) / lengthSqr;
			return point - direction * t;
		}

		// The part of point - a at right angles to the line through a and b.
		public static Vector2 Offset(Vector2 a, Vector2 b, Vector2 point)
		{
			return Offset(b - a, point - a);
		}
	}
}
