// Stand-in for the framework's disk helpers.
using System;
using System.IO;

namespace ColossalFramework.IO
{
	public static class DiskUtils
	{
		private const int kWindowsDiskFull = 0x70;

		private const int kWindowsHandleDiskFull = 0x27;

		private const int kPosixNoSpace = 28;

		// Whether the exception (or one inside it) says the disk ran out of space.
		public static bool IsFull(Exception ex)
		{
			for (Exception e = ex; e != null; e = e.InnerException)
			{
				if (e is IOException)
				{
					int code = e.HResult & 0xFFFF;
					if (code == kWindowsDiskFull || code == kWindowsHandleDiskFull || code == kPosixNoSpace || e.Message.IndexOf("No space left", StringComparison.OrdinalIgnoreCase) >= 0 || e.Message.IndexOf("disk full", StringComparison.OrdinalIgnoreCase) >= 0)
					{
						return true;
					}
				}
			}
			return false;
		}
	}
}
