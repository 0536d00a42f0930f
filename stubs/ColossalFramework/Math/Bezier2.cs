// Stand-in for the framework's cubic 2D Bezier curve (ground curves: y holds world z).
using UnityEngine;

namespace ColossalFramework.Math
{
	public struct Bezier2
	{
		public Vector2 a;

		public Vector2 b;

		public Vector2 c;

		public Vector2 d;

		public Bezier2(Vector2 a, Vector2 b, Vector2 c, Vector2 d)
		{
			this.a = a;
			this.b = b;
			this.c = c;
			this.d = d;
		}

		public static Bezier2 XZ(Bezier3 curve)
		{
			return new Bezier2(new Vector2(curve.a.x, curve.a.z), new Vector2(curve.b.x, curve.b.z), new Vector2(curve.c.x, curve.c.z), new Vector2(curve.d.x, curve.d.z));
		}

		public Vector2 Position(float t)
		{
			float u = 1f - t;
			return a * (u * u * u) + b * (3f * u * u * t) + c * (3f * u * t * t) + d * (t * t * t);
		}

		public Vector2 Tangent(float t)
		{
			float u = 1f - t;
			return (b - a) * (3f * u * u) + (c - b) * (6f * u * t) + (d - c) * (3f * t * t);
		}

		public Vector2 Min()
		{
			return new Vector2(Mathf.Min(Mathf.Min(a.x, b.x), Mathf.Min(c.x, d.x)), Mathf.Min(Mathf.Min(a.y, b.y), Mathf.Min(c.y, d.y)));
		}

		public Vector2 Max()
		{
			return new Vector2(Mathf.Max(Mathf.Max(a.x, b.x), Mathf.Max(c.x, d.x)), Mathf.Max(Mathf.Max(a.y, b.y), Mathf.Max(c.y, d.y)));
		}

		// The t reached after going distance along the curve from start (backwards when negative), stopping at the ends.
		public float Travel(float start, float distance)
		{
			const int steps = 64;
			float dir = distance < 0f ? -1f : 1f;
			float left = Mathf.Abs(distance);
			float t = Mathf.Clamp01(start);
			Vector2 previous = Position(t);
			while (left > 0f)
			{
				float next = Mathf.Clamp01(t + dir / steps);
				if (next == t)
				{
					break;
				}
				Vector2 point = Position(next);
				float length = (point - previous).magnitude;
				if (length >= left)
				{
					return t + (next - t) * (left / length);
				}
				left -= length;
				t = next;
				previous = point;
			}
			return t;
		}

		// First crossing with segment from-to: t on the curve, u on the segment; iterations sets the precision (the curve is split 2^iterations times).
		public bool Intersect(Vector2 from, Vector2 to, out float t, out float u, int iterations)
		{
			return Intersect(new Bezier2(from, Vector2.Lerp(from, to, 1f / 3f), Vector2.Lerp(from, to, 2f / 3f), to), out t, out u, iterations);
		}

		// First crossing with other (smallest t on this curve): t on this curve, u on other.
		public bool Intersect(Bezier2 other, out float t, out float u, int iterations)
		{
			t = 0f;
			u = 0f;
			float bestT = float.MaxValue;
			float bestU = 0f;
			Search(this, 0f, 1f, other, 0f, 1f, iterations, ref bestT, ref bestU);
			if (bestT == float.MaxValue)
			{
				return false;
			}
			t = bestT;
			u = bestU;
			return true;
		}

		private static void Search(Bezier2 p, float p0, float p1, Bezier2 q, float q0, float q1, int depth, ref float bestT, ref float bestU)
		{
			if (p0 >= bestT)
			{
				return;
			}
			Vector2 pMin = p.Min();
			Vector2 pMax = p.Max();
			Vector2 qMin = q.Min();
			Vector2 qMax = q.Max();
			if (pMax.x < qMin.x || qMax.x < pMin.x || pMax.y < qMin.y || qMax.y < pMin.y)
			{
				return;
			}
			if (depth <= 0)
			{
				// The pieces are short: take them as straight chords.
				if (Line2.Intersect(p.a, p.d, q.a, q.d, out float s, out float v) && s >= 0f && s <= 1f && v >= 0f && v <= 1f)
				{
					float hitT = p0 + (p1 - p0) * s;
					if (hitT < bestT)
					{
						bestT = hitT;
						bestU = q0 + (q1 - q0) * v;
					}
				}
				return;
			}
			float pm = (p0 + p1) * 0.5f;
			float qm = (q0 + q1) * 0.5f;
			p.Divide(out Bezier2 pl, out Bezier2 pr);
			q.Divide(out Bezier2 ql, out Bezier2 qr);
			Search(pl, p0, pm, ql, q0, qm, depth - 1, ref bestT, ref bestU);
			Search(pl, p0, pm, qr, qm, q1, depth - 1, ref bestT, ref bestU);
			Search(pr, pm, p1, ql, q0, qm, depth - 1, ref bestT, ref bestU);
			Search(pr, pm, p1, qr, qm, q1, depth - 1, ref bestT, ref bestU);
		}

		// Splits at t = 0.5 (de Casteljau).
		private void Divide(out Bezier2 first, out Bezier2 second)
		{
			Vector2 ab = (a + b) * 0.5f;
			Vector2 bc = (b + c) * 0.5f;
			Vector2 cd = (c + d) * 0.5f;
			Vector2 abc = (ab + bc) * 0.5f;
			Vector2 bcd = (bc + cd) * 0.5f;
			Vector2 mid = (abc + bcd) * 0.5f;
			first = new Bezier2(a, ab, abc, mid);
			second = new Bezier2(mid, bcd, cd, d);
		}
	}
}
