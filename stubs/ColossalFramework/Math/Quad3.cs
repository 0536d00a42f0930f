// Stand-in for the framework's 3D quad (four corners in order).
using UnityEngine;

namespace ColossalFramework.Math
{
	public struct Quad3
	{
		public Vector3 a;

		public Vector3 b;

		public Vector3 c;

		public Vector3 d;

		public Quad3(Vector3 a, Vector3 b, Vector3 c, Vector3 d)
		{
			this.a = a;
			this.b = b;
			this.c = c;
			this.d = d;
		}

		public Vector3 Min()
		{
			return Vector3.Min(Vector3.Min(a, b), Vector3.Min(c, d));
		}

		public Vector3 Max()
		{
			return Vector3.Max(Vector3.Max(a, b), Vector3.Max(c, d));
		}

		// Whether the ground outlines (x and z) of the two quads overlap.
		public bool Intersect(Quad3 other)
		{
			return Quad2.XZ(this).Intersect(Quad2.XZ(other));
		}
	}
}
