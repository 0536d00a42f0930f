using System;
using System.IO;
using System.Reflection;
using ColossalFramework;
using ColossalFramework.Importers;
using ColossalFramework.IO;
using ColossalFramework.Packaging;
using UnityEngine;

/// <summary>
/// The game's part in writing and reading packages: images are stored as their pixels and read
/// back as textures, and names of types and fields from older builds are mapped to today's.
/// </summary>
public static class PackageHelper
{
	// Saves the demo made are kept in this folder of the save location.
	private const string kDemoFolder = "Demo";

	public static bool CustomSerialize(Package package, object obj, BinaryWriter writer)
	{
		Image image = obj as Image;
		if (image == null)
		{
			return false;
		}
		writer.Write(image.width);
		writer.Write(image.height);
		writer.Write((int)image.format);
		Color32[] pixels = image.GetPixels();
		writer.Write(pixels.Length);
		foreach (Color32 pixel in pixels)
		{
			writer.Write(pixel.r);
			writer.Write(pixel.g);
			writer.Write(pixel.b);
			writer.Write(pixel.a);
		}
		return true;
	}

	// A stored image comes back as a texture, ready for the sprites that show it.
	public static object CustomDeserialize(Package package, Type type, BinaryReader reader)
	{
		if (type != typeof(Image))
		{
			return null;
		}
		int width = reader.ReadInt32();
		int height = reader.ReadInt32();
		TextureFormat format = (TextureFormat)reader.ReadInt32();
		Color32[] pixels = new Color32[reader.ReadInt32()];
		for (int i = 0; i < pixels.Length; i++)
		{
			pixels[i] = new Color32(reader.ReadByte(), reader.ReadByte(), reader.ReadByte(), reader.ReadByte());
		}
		return new Image(width, height, format, pixels).CreateTexture();
	}

	// A type that is gone may have moved to another namespace or assembly: the loaded type of the
	// same name stands in for it. Without one the value is dropped.
	public static string UnknownTypeHandler(string type)
	{
		string shortName = ShortTypeName(type);
		foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
		{
			Type[] types;
			try
			{
				types = assembly.GetTypes();
			}
			catch (ReflectionTypeLoadException ex)
			{
				types = ex.Types;
			}
			foreach (Type candidate in types)
			{
				if (candidate != null && candidate.Name == shortName)
				{
					CODebugBase<LogChannel>.Warn(LogChannel.Serialization, "Unknown type " + type + " read as " + candidate.FullName);
					return candidate.AssemblyQualifiedName;
				}
			}
		}
		CODebugBase<LogChannel>.Warn(LogChannel.Serialization, "Unknown type " + type + " dropped");
		return null;
	}

	public static string ResolveLegacyTypeHandler(string type)
	{
		return BuildConfig.ResolveLegacyType(type);
	}

	// Older builds named some fields without the m_ prefix or in another case.
	public static string ResolveLegacyMemberHandler(Type type, string member)
	{
		string bare = BareName(member);
		for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
		{
			foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				if (string.Equals(BareName(field.Name), bare, StringComparison.OrdinalIgnoreCase))
				{
					return field.Name;
				}
			}
		}
		return null;
	}

	// "package.name" gives "name".
	public static string StripName(string name)
	{
		if (string.IsNullOrEmpty(name))
		{
			return name;
		}
		int dot = name.LastIndexOf('.');
		return dot >= 0 ? name.Substring(dot + 1) : name;
	}

	public static bool IsDemoModeSave(Package.Asset asset)
	{
		if (asset == null || asset.package == null || string.IsNullOrEmpty(asset.package.packagePath))
		{
			return false;
		}
		string folder = Path.GetDirectoryName(Path.GetFullPath(asset.package.packagePath));
		string demoFolder = Path.GetFullPath(Path.Combine(DataLocation.saveLocation, kDemoFolder));
		return string.Equals(folder, demoFolder, StringComparison.OrdinalIgnoreCase);
	}

	private static string BareName(string name)
	{
		return name.StartsWith("m_", StringComparison.Ordinal) ? name.Substring(2) : name;
	}

	// "Ns.Outer+Type, Assembly, ..." gives "Type".
	private static string ShortTypeName(string type)
	{
		int comma = type.IndexOf(',');
		string name = comma >= 0 ? type.Substring(0, comma).Trim() : type.Trim();
		int cut = Math.Max(name.LastIndexOf('.'), name.LastIndexOf('+'));
		return cut >= 0 ? name.Substring(cut + 1) : name;
	}
}
