// Stand-in for the framework's Package.Asset: one named, typed entry of a package and its bytes.
using System;
using System.IO;
using System.Security.Cryptography;

namespace ColossalFramework.Packaging
{
	public partial class Package
	{
		public class Asset
		{
			private readonly Package m_Package;

			private readonly string m_Name;

			private readonly AssetType m_Type;

			private readonly string m_Checksum;

			// Either the bytes in memory, or where they lie in a file.
			private byte[] m_Data;

			private readonly string m_File;

			private readonly long m_Offset;

			private readonly int m_Length;

			// An asset standing alone for a whole file.
			public Asset(string name, string path, AssetType type, bool ignoreChecksum)
			{
				m_Name = name;
				m_Type = type;
				m_File = path;
				m_Offset = 0;
				m_Length = -1;
				m_Checksum = ignoreChecksum || !File.Exists(path) ? string.Empty : Checksum(File.ReadAllBytes(path));
			}

			internal Asset(Package package, string name, AssetType type, byte[] data, bool ignoreChecksum)
			{
				m_Package = package;
				m_Name = name;
				m_Type = type;
				m_Data = data;
				m_Checksum = ignoreChecksum ? string.Empty : Checksum(data);
			}

			internal Asset(Package package, string name, AssetType type, string file, long offset, int length, string checksum)
			{
				m_Package = package;
				m_Name = name;
				m_Type = type;
				m_File = file;
				m_Offset = offset;
				m_Length = length;
				m_Checksum = checksum;
			}

			private static string Checksum(byte[] data)
			{
				return Convert.ToHexString(MD5.HashData(data));
			}

			public Package package
			{
				get { return m_Package; }
			}

			public string name
			{
				get { return m_Name; }
			}

			public string fullName
			{
				get { return m_Package != null && !string.IsNullOrEmpty(m_Package.packageName) ? m_Package.packageName + "." + m_Name : m_Name; }
			}

			public AssetType type
			{
				get { return m_Type; }
			}

			// The asset the package is named after.
			public bool isMainAsset
			{
				get { return m_Package != null && m_Package.packageMainAsset == m_Name; }
			}

			public string checksum
			{
				get { return m_Checksum; }
			}

			// Kept in the asset-state settings file; an asset is on until switched off.
			public bool isEnabled
			{
				get { return new SavedBool(fullName + ".enabled", PackageManager.assetStateSettingsFile, true).value; }
				set { new SavedBool(fullName + ".enabled", PackageManager.assetStateSettingsFile, true).value = value; }
			}

			internal byte[] GetBytes()
			{
				if (m_Data != null)
				{
					return m_Data;
				}
				if (m_Length < 0)
				{
					return File.ReadAllBytes(m_File);
				}
				using (FileStream stream = File.OpenRead(m_File))
				{
					stream.Seek(m_Offset, SeekOrigin.Begin);
					byte[] data = new byte[m_Length];
					int read = 0;
					while (read < m_Length)
					{
						int n = stream.Read(data, read, m_Length - read);
						if (n <= 0)
						{
							throw new EndOfStreamException("Package " + m_File + " is cut short.");
						}
						read += n;
					}
					return data;
				}
			}

			// The asset's bytes, or null when its file is gone.
			public Stream GetStream()
			{
				if (m_Data == null && m_File != null && !File.Exists(m_File))
				{
					return null;
				}
				return new MemoryStream(GetBytes(), false);
			}

			// Reads back the object stored in the asset.
			public T Instantiate<T>() where T : class
			{
				return PackageDeserializer.Deserialize(m_Package, GetBytes(), typeof(T)) as T;
			}

			// Reads back the object stored in the asset, as the type it was written with.
			public object Instantiate()
			{
				return PackageDeserializer.Deserialize(m_Package, GetBytes(), typeof(object));
			}

			public override string ToString()
			{
				return fullName;
			}
		}
	}
}
