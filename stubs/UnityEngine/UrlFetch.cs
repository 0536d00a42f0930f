// Stand-in for the engine's web transport, as WWW and UnityWebRequest fetch: file:// addresses are read from disk; there is no network, so any other address fails at once.
using System;
using System.IO;

namespace UnityEngine
{
	internal static class UrlFetch
	{
		public static byte[] Fetch(string url, out string error)
		{
			error = null;
			if (url != null && url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
			{
				string path = Uri.UnescapeDataString(url.Substring("file://".Length));
				if (path.Length > 2 && path[0] == '/' && path[2] == ':')
				{
					path = path.Substring(1);
				}
				try
				{
					return File.ReadAllBytes(path);
				}
				catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException || ex is NotSupportedException)
				{
					error = "Couldn't open file " + path;
					return new byte[0];
				}
			}
			error = "Cannot connect to destination host";
			return new byte[0];
		}
	}
}
