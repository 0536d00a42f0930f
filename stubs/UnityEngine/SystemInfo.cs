// Stand-in for the engine's SystemInfo: the machine as .NET sees it; no graphics device.
using System;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
	public static class SystemInfo
	{
		// A stable id of this machine and user, hashed so it names neither.
		public static string deviceUniqueIdentifier
		{
			get
			{
				byte[] hash = SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName));
				return Convert.ToHexString(hash).ToLowerInvariant();
			}
		}

		public static string deviceModel => Environment.MachineName;
		public static string operatingSystem => Environment.OSVersion.VersionString;
		public static string processorType => System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture.ToString();
		public static int processorCount => Environment.ProcessorCount;

		// Megabytes of memory the runtime can use.
		public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));

		public static string graphicsDeviceName => "Null Device";
		public static string graphicsDeviceVersion => "NULL 1.0 [emulated]";
		public static int graphicsMemorySize => 0;
		// The stand-in renderer takes every shader the game sets (it draws nothing), as a shader model 5.0 device would.
		public static int graphicsShaderLevel => 50;
	}
}
