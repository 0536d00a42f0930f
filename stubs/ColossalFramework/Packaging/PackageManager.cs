// Stand-in for the framework's PackageManager: finds the package files in the save and asset folders and looks assets up across them.
using System;
using System.Collections.Generic;
using System.IO;
using ColossalFramework.IO;

namespace ColossalFramework.Packaging
{
	public static class PackageManager
	{
		public delegate void PackagesChangedHandler();

		public delegate void AssetStateChangedHandler();

		/// <summary>
		/// This stub's packages use ".pkg", unlike the framework, whose asset packages use ".crp".
		/// </summary>
		public const string packageExtension = ".pkg";

		// Prefix of paths that name a file in the platform cloud.
		private const string kCloudPrefix = "cloud://";

		public static bool noWorkshop;

		// The settings file that keeps each asset's enabled state.
		public static string assetStateSettingsFile;

		public static event PackagesChangedHandler eventPackagesChanged;

		public static event AssetStateChangedHandler eventAssetStateChanged;

		private static readonly object sLock = new object();

		private static Dictionary<string, Package> sPackages;

		/// <summary>
		/// This stub searches only these local folders, unlike the framework, which also loads
		/// subscribed workshop items unless noWorkshop is set.
		/// </summary>
		private static IEnumerable<string> folders
		{
			get
			{
				yield return DataLocation.saveLocation;
				yield return Path.Combine(DataLocation.localApplicationData, "Assets");
				yield return Path.Combine(DataLocation.localApplicationData, "Maps");
			}
		}

		private static Dictionary<string, Package> packages
		{
			get
			{
				lock (sLock)
				{
					if (sPackages == null)
					{
						sPackages = new Dictionary<string, Package>(StringComparer.Ordinal);
						foreach (string folder in folders)
						{
							if (!Directory.Exists(folder))
							{
								continue;
							}
							foreach (string file in Directory.GetFiles(folder, "*" + packageExtension, SearchOption.AllDirectories))
							{
								try
								{
									sPackages[Path.GetFullPath(file)] = Package.Load(file);
								}
								catch (Exception ex)
								{
									UnityEngine.Debug.LogWarning("Package " + file + " could not be read: " + ex.Message);
								}
							}
						}
					}
					return sPackages;
				}
			}
		}

		public static IEnumerable<Package> allPackages
		{
			get
			{
				lock (sLock)
				{
					return new List<Package>(packages.Values);
				}
			}
		}

		// A saved package joins (or replaces) the known packages.
		internal static void OnPackageSaved(Package package)
		{
			lock (sLock)
			{
				packages[Path.GetFullPath(package.packagePath)] = package;
			}
			eventPackagesChanged?.Invoke();
		}

		public static Package.Asset[] FilterAssets(params Package.AssetType[] types)
		{
			List<Package.Asset> list = new List<Package.Asset>();
			foreach (Package package in allPackages)
			{
				list.AddRange(package.FilterAssets(types));
			}
			return list.ToArray();
		}

		// Finds an asset by its full name, "package.asset".
		public static Package.Asset FindAssetByName(string fullName)
		{
			return Find(fullName, null);
		}

		public static Package.Asset FindAssetByName(string fullName, Package.AssetType type)
		{
			return Find(fullName, type);
		}

		private static Package.Asset Find(string fullName, Package.AssetType? type)
		{
			if (string.IsNullOrEmpty(fullName))
			{
				return null;
			}
			foreach (Package package in allPackages)
			{
				string prefix = package.packageName + ".";
				if (!fullName.StartsWith(prefix, StringComparison.Ordinal))
				{
					continue;
				}
				Package.Asset asset = package.Find(fullName.Substring(prefix.Length));
				if (asset != null && (type == null || asset.type == type.Value))
				{
					return asset;
				}
			}
			return null;
		}

		public static bool IsCloudPath(string path)
		{
			return path != null && path.StartsWith(kCloudPrefix, StringComparison.Ordinal);
		}

		public static string GetCloudPath(string path)
		{
			return IsCloudPath(path) ? path.Substring(kCloudPrefix.Length) : path;
		}

		public static void ForceAssetStateChanged()
		{
			eventAssetStateChanged?.Invoke();
		}
	}
}
