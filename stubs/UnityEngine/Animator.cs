// Stand-in for the engine's Animator: settings held, parameter names hashed as the engine does (CRC-32); nothing animates.
namespace UnityEngine
{
	public class Animator : Behaviour
	{
		static readonly uint[] s_table = BuildTable();

		public AnimatorCullingMode cullingMode { get; set; }

		public static int StringToHash(string name)
		{
			uint crc = 0xFFFFFFFFu;
			foreach (char ch in name)
			{
				crc = s_table[(crc ^ (byte)ch) & 0xFF] ^ (crc >> 8);
			}
			return (int)(crc ^ 0xFFFFFFFFu);
		}

		static uint[] BuildTable()
		{
			uint[] table = new uint[256];
			for (uint i = 0; i < 256; i++)
			{
				uint c = i;
				for (int k = 0; k < 8; k++)
				{
					c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
				}
				table[i] = c;
			}
			return table;
		}
	}
}
