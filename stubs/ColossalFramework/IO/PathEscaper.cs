// Stand-in for the framework's file-name escaping: characters a file name cannot hold become %XX.
using System.IO;
using System.Text;

namespace ColossalFramework.IO
{
	public static class PathEscaper
	{
		private static readonly char[] sInvalid = BuildInvalid();

		public static string Escape(string name)
		{
			StringBuilder result = new StringBuilder(name.Length);
			foreach (char c in name)
			{
				if (c == '%' || c < 32 || System.Array.IndexOf(sInvalid, c) >= 0)
				{
					result.Append('%').Append(((int)c).ToString("X2"));
				}
				else
				{
					result.Append(c);
				}
			}
			return result.ToString();
		}

		// The characters invalid on any common file system, not only this one.
		private static char[] BuildInvalid()
		{
			string invalid = "<>:\"/\\|?*" + new string(Path.GetInvalidFileNameChars());
			return invalid.ToCharArray();
		}
	}
}
