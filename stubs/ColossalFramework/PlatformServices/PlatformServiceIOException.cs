// Stand-in for the framework's PlatformServiceIOException: a platform storage error.
using System.IO;

namespace ColossalFramework.PlatformServices
{
	public class PlatformServiceIOException : IOException
	{
		public PlatformServiceIOException(string message) : base(message)
		{
		}
	}
}
