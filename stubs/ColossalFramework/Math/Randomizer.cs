// Stand-in for the framework's deterministic random generator (64-bit linear congruential, same seed gives the same sequence).
namespace ColossalFramework.Math
{
	public struct Randomizer
	{
		public ulong seed;

		public Randomizer(int seed) : this((long)seed)
		{
		}

		public Randomizer(uint seed) : this((ulong)seed)
		{
		}

		public Randomizer(long seed) : this((ulong)seed)
		{
		}

		public Randomizer(ulong seed)
		{
			// Mixed so that neighbouring seeds (building ids) start far apart.
			this.seed = (seed ^ 0x5DEECE66DUL) * 0x9E3779B97F4A7C15UL + 0xB5AD4ECEDA1CE2A9UL;
		}

		private uint Next()
		{
			seed = seed * 6364136223846793005UL + 1442695040888963407UL;
			return (uint)(seed >> 32);
		}

		// 0 to max - 1 (0 when max is 0).
		public int Int32(uint max)
		{
			return (int)(((ulong)Next() * max) >> 32);
		}

		// min to max, both included.
		public int Int32(int min, int max)
		{
			if (max <= min)
			{
				return min;
			}
			ulong range = (ulong)((long)max - min + 1);
			return (int)(min + (long)(((ulong)Next() * range) >> 32));
		}

		// 0 to max - 1 (0 when max is 0).
		public uint UInt32(uint max)
		{
			return (uint)(((ulong)Next() * max) >> 32);
		}

		// min to max, both included.
		public uint UInt32(uint min, uint max)
		{
			if (max <= min)
			{
				return min;
			}
			ulong range = (ulong)max - min + 1;
			return (uint)(min + (((ulong)Next() * range) >> 32));
		}

		public ulong ULong64()
		{
			ulong high = Next();
			return (high << 32) | Next();
		}
	}
}
