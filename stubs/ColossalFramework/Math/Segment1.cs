// Stand-in for the framework's 1D segment maths.
namespace ColossalFramework.Math
{
	public struct Segment1
	{
		// Where x lies between a and b, as t from 0 to 1; false when outside or a equals b.
		public static bool Intersect(float a, float b, float x, out float t)
		{
			float d = b - a;
			if (d == 0f)
			{
				t = 0f;
				return false;
			}
			t = (x - a) / d;
			return t >= 0f && t <= 1f;
		}
	}
}
