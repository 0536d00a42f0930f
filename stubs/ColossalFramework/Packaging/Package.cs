// Stand-in for the framework's Package: named assets (files, objects, images) written to one package file and read back.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using ColossalFramework.Importers;
using ColossalFramework.PlatformServices;

namespace ColossalFramework.Packaging
{
	public partial class Package
	{
		internal const string kMagic = "PKG1";

		// The package format this build writes.
		public const int kCurrentVersion = 7;

		private readonly List<Asset> m_Assets = new List<Asset>();

		public string packageName;

		public string packageMainAsset;

		public string packageAuthor;

		public int version = kCurrentVersion;

		// The file the package was read from or last saved to.
		public string packagePath { get; private set; }

		public Package(string name)
		{
			packageName = name;
		}

		// A numeric package name is a workshop item's id.
		public PublishedFileId GetPublishedFileID()
		{
			ulong id;
			return ulong.TryParse(packageName, out id) ? new PublishedFileId(id) : PublishedFileId.invalid;
		}

		public Asset AddFileAsset(string name, string path, AssetType type, bool ignoreChecksum)
		{
			return Add(new Asset(this, name, type, File.ReadAllBytes(path), ignoreChecksum));
		}

		public Asset AddAsset(string name, object obj, AssetType type, bool ignoreChecksum)
		{
			return Add(new Asset(this, name, type, PackageSerializer.Serialize(this, obj), ignoreChecksum));
		}

		/// <summary>
		/// The format, linear and mipmaps arguments are ignored in this stub, unlike the framework,
		/// which stores the image in the given buffer format with those texture settings.
		/// </summary>
		public Asset AddAsset(string name, Image image, bool ignoreChecksum, Image.BufferFileFormat format, bool linear, bool mipmaps)
		{
			return Add(new Asset(this, name, AssetType.Texture, PackageSerializer.Serialize(this, image), ignoreChecksum));
		}

		private Asset Add(Asset asset)
		{
			m_Assets.RemoveAll(a => a.name == asset.name);
			m_Assets.Add(asset);
			return asset;
		}

		public Asset[] FilterAssets(params AssetType[] types)
		{
			List<Asset> list = new List<Asset>();
			foreach (Asset asset in m_Assets)
			{
				if (Array.IndexOf(types, asset.type) >= 0)
				{
					list.Add(asset);
				}
			}
			return list.ToArray();
		}

		internal Asset Find(string name)
		{
			foreach (Asset asset in m_Assets)
			{
				if (asset.name == name)
				{
					return asset;
				}
			}
			return null;
		}

		public void Save(string path, bool keepOpen)
		{
			string folder = Path.GetDirectoryName(path);
			if (!string.IsNullOrEmpty(folder))
			{
				Directory.CreateDirectory(folder);
			}
			using (FileStream stream = File.Create(path))
			using (BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8))
			{
				writer.Write(Encoding.ASCII.GetBytes(kMagic));
				writer.Write(version);
				writer.Write(packageName ?? string.Empty);
				writer.Write(packageMainAsset ?? string.Empty);
				writer.Write(packageAuthor ?? string.Empty);
				writer.Write(m_Assets.Count);
				foreach (Asset asset in m_Assets)
				{
					byte[] data = asset.GetBytes();
					writer.Write(asset.name);
					writer.Write((int)asset.type);
					writer.Write(asset.checksum ?? string.Empty);
					writer.Write(data.Length);
					writer.Write(data);
				}
			}
			packagePath = path;
			PackageManager.OnPackageSaved(this);
		}

		// There is no platform cloud offline.
		public void SaveToCloud(string path, bool keepOpen)
		{
			// This stub always throws, unlike the framework, which writes the package to the
			// platform's cloud storage.
			throw new PlatformServiceIOException("Cloud storage is not available: " + path);
		}

		// Reads the package's table; each asset's bytes are read again from the file when asked for.
		internal static Package Load(string path)
		{
			using (FileStream stream = File.OpenRead(path))
			using (BinaryReader reader = new BinaryReader(stream, Encoding.UTF8))
			{
				if (Encoding.ASCII.GetString(reader.ReadBytes(4)) != kMagic)
				{
					throw new InvalidDataException("Not a package: " + path);
				}
				Package package = new Package(null);
				package.version = reader.ReadInt32();
				package.packageName = reader.ReadString();
				package.packageMainAsset = reader.ReadString();
				package.packageAuthor = reader.ReadString();
				package.packagePath = path;
				int count = reader.ReadInt32();
				for (int i = 0; i < count; i++)
				{
					string name = reader.ReadString();
					AssetType type = reader.ReadInt32();
					string checksum = reader.ReadString();
					int length = reader.ReadInt32();
					package.m_Assets.Add(new Asset(package, name, type, path, stream.Position, length, checksum));
					stream.Seek(length, SeekOrigin.Current);
				}
				return package;
			}
		}

		public override string ToString()
		{
			return packageName + " (" + packagePath + ")";
		}
	}
}
