// Stand-in for the framework's 2D quad (four corners in order, convex; on the ground y holds world z).
using UnityEngine;

namespace ColossalFramework.Math
{
	public struct Quad2
	{
		public Vector2 a;

		public Vector2 b;

		public Vector2 c;

		public Vector2 d;

		public Quad2(Vector2 a, Vector2 b, Vector2 c, Vector2 d)
		{
			this.a = a;
			this.b = b;
			this.c = c;
			this.d = d;
		}

		public static Quad2 XZ(Vector3 a, Vector3 b, Vector3 c, Vector3 d)
		{
			return new Quad2(new Vector2(a.x, a.z), new Vector2(b.x, b.z), new Vector2(c.x, c.z), new Vector2(d.x, d.z));
		}

		public static Quad2 XZ(Quad3 quad)
		{
			return XZ(quad.a, quad.b, quad.c, quad.d);
		}

		public Vector2 Min()
		{
			return new Vector2(Mathf.Min(Mathf.Min(a.x, b.x), Mathf.Min(c.x, d.x)), Mathf.Min(Mathf.Min(a.y, b.y), Mathf.Min(c.y, d.y)));
		}

		public Vector2 Max()
		{
			return new Vector2(Mathf.Max(Mathf.Max(a.x, b.x), Mathf.Max(c.x, d.x)), Mathf.Max(Mathf.Max(a.y, b.y), Mathf.Max(c.y, d.y)));
		}

		// Whether point lies inside the quad a-b-c-d (either winding; the edge counts as inside).
		public static bool Intersect(Vector2 a, Vector2 b, Vector2 c, Vector2 d, Vector2 point)
		{
			float s1 = Cross(a, b, point);
			float s2 = Cross(b, c, point);
			float s3 = Cross(c, d, point);
			float s4 = Cross(d, a, point);
			bool anyNegative = s1 < 0f || s2 < 0f || s3 < 0f || s4 < 0f;
			bool anyPositive = s1 > 0f || s2 > 0f || s3 > 0f || s4 > 0f;
			return !(anyNegative && anyPositive);
		}

		public bool Intersect(Vector2 point)
		{
			return Intersect(a, b, c, d, point);
		}

		// Whether the two convex quads overlap (separating axis test over both quads' edges).
		public bool Intersect(Quad2 other)
		{
			return !HasSeparatingEdge(this, other) && !HasSeparatingEdge(other, this);
		}

		private static bool HasSeparatingEdge(Quad2 p, Quad2 q)
		{
			Vector2[] pc = { p.a, p.b, p.c, p.d };
			Vector2[] qc = { q.a, q.b, q.c, q.d };
			for (int i = 0; i < 4; i++)
			{
				Vector2 edge = pc[(i + 1) & 3] - pc[i];
				Vector2 axis = new Vector2(-edge.y, edge.x);
				float pMin = float.MaxValue;
				float pMax = float.MinValue;
				float qMin = float.MaxValue;
				float qMax = float.MinValue;
				for (int j = 0; j < 4; j++)
				{
					float pp = pc[j].x * axis.x + pc[j].y * axis.y;
					float qp = qc[j].x * axis.x + qc[j].y * axis.y;
					pMin = Mathf.Min(pMin, pp);
					pMax = Mathf.Max(pMax, pp);
					qMin = Mathf.Min(qMin, qp);
					qMax = Mathf.Max(qMax, qp);
				}
				if (pMax < qMin || qMax < pMin)
				{
					return true;
				}
			}
			return false;
		}

		private static float Cross(Vector2 from, Vector2 to, Vector2 point)
		{
			return (to.x - from.x) * (point.y - from.y) - (to.y - from.y) * (point.x - from.x);
		}
	}
}
