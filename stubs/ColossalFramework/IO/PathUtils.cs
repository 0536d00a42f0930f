// Stand-in for the framework's path helpers.
using System;
using System.Globalization;
using System.IO;

namespace ColossalFramework.IO
{
	public static class PathUtils
	{
		// The path itself when nothing is there, else the first free "name (n).ext".
		public static string MakeUniquePath(string path)
		{
			if (!File.Exists(path) && !Directory.Exists(path))
			{
				return path;
			}
			string folder = Path.GetDirectoryName(path) ?? string.Empty;
			string name = Path.GetFileNameWithoutExtension(path);
			string extension = Path.GetExtension(path);
			for (int i = 1; ; i++)
			{
				string candidate = Path.Combine(folder, name + " (" + i + ")" + extension);
				if (!File.Exists(candidate) && !Directory.Exists(candidate))
				{
					return candidate;
				}
			}
		}

		// Appends extension ("crp" or ".crp") unless the path already ends with it.
		public static string AddExtension(string path, string extension)
		{
			if (string.IsNullOrEmpty(extension))
			{
				return path;
			}
			if (extension[0] != '.')
			{
				extension = "." + extension;
			}
			return path.EndsWith(extension, StringComparison.OrdinalIgnoreCase) ? path : path + extension;
		}

		// Appends the local date and time, e.g. "City_2024-05-01_13-45-10".
		public static string AddTimeStamp(string name)
		{
			return name + "_" + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss", CultureInfo.InvariantCulture);
		}
	}
}
