// Stand-in for the engine's Random (one shared generator).
using System;

namespace UnityEngine
{
	public static class Random
	{
		static System.Random s_random = new System.Random();

		// A float in [min, max] (max included, as the engine does).
		public static float Range(float min, float max)
		{
			return min + (float)s_random.NextDouble() * (max - min);
		}

		// An int in [min, max) (max excluded, as the engine does).
		public static int Range(int min, int max)
		{
			if (max <= min)
			{
				return min;
			}
			return s_random.Next(min, max);
		}
	}
}
