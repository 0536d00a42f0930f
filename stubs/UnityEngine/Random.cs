// Stand-in for the engine's Random (one shared generator).
using System;

namespace UnityEngine
{
	public static class Random
	{
		static System.Random s_random = new System.Random();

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
