// Stand-in for the framework's 3D line segment (rays are segments too).
using UnityEngine;

namespace ColossalFramework.Math
{
	public struct Segment3
	{
		public Vector3 a;

		public Vector3 b;

		public Segment3(Vector3 a, Vector3 b)
		{
			this.a = a;
			this.b = b;
		}

		public Vector3 Position(float t)
		{
			return a + (b - a) * t;
		}

		public float Length()
		{
			return (b - a).magnitude;
		}

		public float LengthSqr()
		{
			return (b - a).sqrMagnitude;
		}

		public Vector3 Min()
		{
			return Vector3.Min(a, b);
		}

		public Vector3 Max()
		{
			return Vector3.Max(a, b);
		}

		public float DistanceSqr(Vector3 point)
		{
			return DistanceSqr(a, b, point, out float _);
		}

		public static float DistanceSqr(Vector3 a, Vector3 b, Vector3 point)
		{
			return DistanceSqr(a, b, point, out float _);
		}

		// Squared distance from point to segment a-b; u is the closest place on it (0 to 1).
		public static float DistanceSqr(Vector3 a, Vector3 b, Vector3 point, out float u)
		{
			Vector3 d = b - a;
			float lengthSqr = d.sqrMagnitude;
			u = lengthSqr > 0f ? Mathf.Clamp01(Vector3.Dot(point - a, d) / lengthSqr) : 0f;
			return (a + d * u - point).sqrMagnitude;
		}

		// Squared distance between the closest points of two segments; u on this one, v on the other.
		public float DistanceSqr(Segment3 other, out float u, out float v)
		{
			Vector3 d1 = b - a;
			Vector3 d2 = other.b - other.a;
			Vector3 r = a - other.a;
			float aa = d1.sqrMagnitude;
			float ee = d2.sqrMagnitude;
			float f = Vector3.Dot(d2, r);
			if (aa <= 1e-12f && ee <= 1e-12f)
			{
				u = 0f;
				v = 0f;
				return r.sqrMagnitude;
			}
			if (aa <= 1e-12f)
			{
				u = 0f;
				v = Mathf.Clamp01(f / ee);
			}
			else
			{
				float c = Vector3.Dot(d1, r);
				if (ee <= 1e-12f)
				{
					v = 0f;
					u = Mathf.Clamp01(-c / aa);
				}
				else
				{
					float bb = Vector3.Dot(d1, d2);
					float denom = aa * ee - bb * bb;
					u = denom > 1e-12f ? Mathf.Clamp01((bb * f - c * ee) / denom) : 0f;
					v = (bb * u + f) / ee;
					if (v < 0f)
					{
						v = 0f;
						u = Mathf.Clamp01(-c / aa);
					}
					else if (v > 1f)
					{
						v = 1f;
						u = Mathf.Clamp01((bb - c) / aa);
					}
				}
			}
			return (a + d1 * u - (other.a + d2 * v)).sqrMagnitude;
		}

		// Shortens the segment to the part inside bounds; false when no part is inside.
		public bool Clip(Bounds bounds)
		{
			Vector3 d = b - a;
			Vector3 min = bounds.min;
			Vector3 max = bounds.max;
			float t0 = 0f;
			float t1 = 1f;
			for (int axis = 0; axis < 3; axis++)
			{
				float start = a[axis];
				float delta = d[axis];
				if (Mathf.Abs(delta) < 1e-12f)
				{
					if (start < min[axis] || start > max[axis])
					{
						return false;
					}
					continue;
				}
				float near = (min[axis] - start) / delta;
				float far = (max[axis] - start) / delta;
				if (near > far)
				{
					float swap = near;
					near = far;
					far = swap;
				}
				t0 = Mathf.Max(t0, near);
				t1 = Mathf.Min(t1, far);
				if (t0 > t1)
				{
					return false;
				}
			}
			Vector3 start3 = a;
			a = start3 + d * t0;
			b = start3 + d * t1;
			return true;
		}
	}
}
