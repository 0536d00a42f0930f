// Stand-in for the framework's vector helpers on the ground plane (x and z).
using UnityEngine;

namespace ColossalFramework.Math
{
	public static class VectorUtils
	{
		public static Vector2 XZ(this Vector3 v)
		{
			return new Vector2(v.x, v.z);
		}

		// A ground point: x, 0, y.
		public static Vector3 X_Y(this Vector2 v)
		{
			return new Vector3(v.x, 0f, v.y);
		}

		public static float LengthXZ(this Vector3 v)
		{
			return Mathf.Sqrt(v.x * v.x + v.z * v.z);
		}

		public static float LengthSqrXZ(this Vector3 v)
		{
			return v.x * v.x + v.z * v.z;
		}

		// The ground direction with y 0 and length 1 (zero stays zero).
		public static Vector3 NormalizeXZ(Vector3 v)
		{
			return NormalizeXZ(v, out float _);
		}

		public static Vector3 NormalizeXZ(Vector3 v, out float length)
		{
			length = Mathf.Sqrt(v.x * v.x + v.z * v.z);
			if (length < 1e-6f)
			{
				return Vector3.zero;
			}
			return new Vector3(v.x / length, 0f, v.z / length);
		}
	}
}
