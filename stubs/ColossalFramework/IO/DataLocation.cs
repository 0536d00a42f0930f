// Stand-in for the framework's data folders: the user's data folder of the product, its saves, and the shipped game content.
using System;
using System.IO;
using UnityEngine;

namespace ColossalFramework.IO
{
	public static class DataLocation
	{
		private static readonly object sLock = new object();

		private static bool sMigrated;

		public static bool isEditor;

		public static uint productVersion;

		public static string productName = "Game";

		// The product's former name: its data folder is moved to the current name when that one does not exist yet.
		public static string migrateProductFrom;

		// The product's folder under the engine's data folder, created when missing.
		public static string localApplicationData
		{
			get
			{
				string root = Application.persistentDataPath;
				string path = Path.Combine(root, productName);
				lock (sLock)
				{
					if (!sMigrated)
					{
						sMigrated = true;
						Migrate(root, path);
					}
				}
				Directory.CreateDirectory(path);
				return path;
			}
		}

		public static string saveLocation
		{
			get
			{
				string path = Path.Combine(localApplicationData, "Saves");
				Directory.CreateDirectory(path);
				return path;
			}
		}

		// The content shipped with the game: "Files" beside the engine's data folder (one level up inside the editor).
		public static string gameContentPath => isEditor ? Path.GetFullPath(Path.Combine(Application.dataPath, "..", "Files")) : Path.Combine(Application.dataPath, "Files");

		private static void Migrate(string root, string path)
		{
			if (string.IsNullOrEmpty(migrateProductFrom) || migrateProductFrom == productName || Directory.Exists(path))
			{
				return;
			}
			string old = Path.Combine(root, migrateProductFrom);
			if (!Directory.Exists(old))
			{
				return;
			}
			try
			{
				Directory.Move(old, path);
			}
			catch (Exception ex)
			{
				CODebugBase<InternalLogChannel>.Warn(InternalLogChannel.IO, "Could not move " + old + " to " + path + ": " + ex.Message);
			}
		}
	}
}
