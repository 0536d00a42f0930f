// Stand-in for the framework's 3D line through two points.
using UnityEngine;

namespace ColossalFramework.Math
{
	public struct Line3
	{
		public Vector3 a;

		public Vector3 b;

		public Line3(Vector3 a, Vector3 b)
		{
			this.a = a;
			this.b = b;
		}
	}
}
