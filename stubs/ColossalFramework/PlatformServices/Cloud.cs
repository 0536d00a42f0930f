// Stand-in for the framework's platform cloud storage: switched off offline, it holds no files.
using System;

namespace ColossalFramework.PlatformServices
{
	public class Cloud
	{
		public bool enabled
		{
			get { return false; }
		}

		public ulong availableQuota
		{
			get { return 0uL; }
		}

		public bool Exists(string path)
		{
			return false;
		}

		public bool Delete(string path)
		{
			return false;
		}

		public DateTime GetTimeStamp(string path)
		{
			throw new PlatformServiceIOException("Cloud storage is not available: " + path);
		}
	}
}
