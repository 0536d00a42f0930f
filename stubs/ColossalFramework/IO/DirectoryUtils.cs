// Stand-in for the framework's folder helpers.
using System.IO;

namespace ColossalFramework.IO
{
	public static class DirectoryUtils
	{
		// Deletes the folder and everything in it, read-only files included.
		public static void DeleteDirectory(string path)
		{
			if (!Directory.Exists(path))
			{
				return;
			}
			foreach (string file in Directory.GetFiles(path))
			{
				File.SetAttributes(file, FileAttributes.Normal);
				File.Delete(file);
			}
			foreach (string folder in Directory.GetDirectories(path))
			{
				DeleteDirectory(folder);
			}
			Directory.Delete(path, false);
		}
	}
}
