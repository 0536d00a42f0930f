// Stand-in for the engine's Animator: settings held, parameter names hashed as the engine does (CRC-32); nothing animates.
using System.IO.Hashing;

namespace UnityEngine
{
	public class Animator : Behaviour
	{
		public AnimatorCullingMode cullingMode { get; set; }

		public static int StringToHash(string name)
		{
			byte[] bytes = new byte[name.Length];
			for (int i = 0; i < bytes.Length; i++)
			{
				bytes[i] = (byte)name[i];
			}
			return (int)Crc32.HashToUInt32(bytes);
		}
	}
}
