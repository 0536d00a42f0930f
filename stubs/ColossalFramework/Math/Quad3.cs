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
	}
}
