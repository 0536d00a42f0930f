// Stand-in for the framework's cubic 3D Bezier curve (a start, b and c controls, d end).
using UnityEngine;

namespace ColossalFramework.Math
{
	public struct Bezier3
	{
		public Vector3 a;

		public Vector3 b;

		public Vector3 c;

		public Vector3 d;

		public Bezier3(Vector3 a, Vector3 b, Vector3 c, Vector3 d)
		{
			this.a = a;
			this.b = b;
			this.c = c;
			this.d = d;
		}

		public static Vector3 Position(Vector3 a, Vector3 b, Vector3 c, Vector3 d, float t)
		{
			float u = 1f - t;
			return a * (u * u * u) + b * (3f * u * u * t) + c * (3f * u * t * t) + d * (t * t * t);
		}

		// The derivative by t (its length is not 1).
		public static Vector3 Tangent(Vector3 a, Vector3 b, Vector3 c, Vector3 d, float t)
		{
			float u = 1f - t;
			return (b - a) * (3f * u * u) + (c - b) * (6f * u * t) + (d - c) * (3f * t * t);
		}

		public Vector3 Position(float t)
		{
			return Position(a, b, c, d, t);
		}

		public Vector3 Tangent(float t)
		{
			return Tangent(a, b, c, d, t);
		}

		// Corner of the box around the control points, which holds the curve.
		public Vector3 Min()
		{
			return Vector3.Min(Vector3.Min(a, b), Vector3.Min(c, d));
		}

		public Vector3 Max()
		{
			return Vector3.Max(Vector3.Max(a, b), Vector3.Max(c, d));
		}

		// The part of the curve from t0 to t1, as a curve of its own.
		public Bezier3 Cut(float t0, float t1)
		{
			Vector3 start = Position(t0);
			Vector3 end = Position(t1);
			float scale = (t1 - t0) / 3f;
			return new Bezier3(start, start + Tangent(t0) * scale, end - Tangent(t1) * scale, end);
		}

		// Squared distance between the curve and segment; t is the place on the curve, u on the segment.
		public float DistanceSqr(Segment3 segment, out float t, out float u)
		{
			const int samples = 16;
			float bestT = 0f;
			float best = float.MaxValue;
			for (int i = 0; i <= samples; i++)
			{
				float ti = (float)i / samples;
				float dist = Segment3.DistanceSqr(segment.a, segment.b, Position(ti));
				if (dist < best)
				{
					best = dist;
					bestT = ti;
				}
			}
			float lo = Mathf.Max(0f, bestT - 1f / samples);
			float hi = Mathf.Min(1f, bestT + 1f / samples);
			for (int i = 0; i < 24; i++)
			{
				float m1 = lo + (hi - lo) / 3f;
				float m2 = hi - (hi - lo) / 3f;
				if (Segment3.DistanceSqr(segment.a, segment.b, Position(m1)) < Segment3.DistanceSqr(segment.a, segment.b, Position(m2)))
				{
					hi = m2;
				}
				else
				{
					lo = m1;
				}
			}
			t = (lo + hi) * 0.5f;
			return Segment3.DistanceSqr(segment.a, segment.b, Position(t), out u);
		}
	}
}
