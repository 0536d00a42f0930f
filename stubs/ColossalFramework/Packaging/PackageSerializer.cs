// Stand-in for the framework's PackageSerializer: writes an object (its fields, lists, dictionaries, asset references and prefab game objects) to bytes.
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Text;

namespace ColossalFramework.Packaging
{
	public static class PackageSerializer
	{
		// Writes an object the serializer does not handle itself; answers false to leave it to the serializer.
		public delegate bool CustomSerializeHandler(Package package, object obj, BinaryWriter writer);

		internal const byte kNull = 0;
		internal const byte kValue = 1;
		internal const byte kCustom = 2;
		internal const byte kAssetRef = 3;
		internal const byte kGameObject = 4;

		private const int kMaxDepth = 64;

		private static CustomSerializeHandler sCustomSerializer;

		public static void SetCustomSerializer(CustomSerializeHandler handler)
		{
			sCustomSerializer = handler;
		}

		internal static byte[] Serialize(Package package, object obj)
		{
			using (MemoryStream stream = new MemoryStream())
			{
				using (BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8, true))
				{
					Write(package, writer, obj, 0);
				}
				return stream.ToArray();
			}
		}

		internal static string TypeName(Type type)
		{
			return type.FullName + ", " + type.Assembly.GetName().Name;
		}

		private static void Write(Package package, BinaryWriter writer, object obj, int depth)
		{
			if (depth > kMaxDepth)
			{
				throw new InvalidOperationException("Object graph too deep to write (a cycle?).");
			}
			if (obj is UnityEngine.GameObject)
			{
				writer.Write(kGameObject);
				WriteGameObject(package, writer, (UnityEngine.GameObject)obj, depth);
				return;
			}
			if (obj == null || obj is Delegate || obj is UnityEngine.Object)
			{
				writer.Write(kNull);
				return;
			}
			Type type = obj.GetType();
			Package.Asset asset = obj as Package.Asset;
			if (asset != null)
			{
				writer.Write(kAssetRef);
				writer.Write(asset.package == package ? asset.name : asset.fullName);
				writer.Write(asset.package == package);
				return;
			}
			if (sCustomSerializer != null)
			{
				using (MemoryStream custom = new MemoryStream())
				{
					bool handled;
					using (BinaryWriter customWriter = new BinaryWriter(custom, Encoding.UTF8, true))
					{
						handled = sCustomSerializer(package, obj, customWriter);
					}
					if (handled)
					{
						writer.Write(kCustom);
						writer.Write(TypeName(type));
						writer.Write((int)custom.Length);
						writer.Write(custom.ToArray());
						return;
					}
				}
			}
			writer.Write(kValue);
			writer.Write(TypeName(type));
			if (WritePlain(writer, obj, type))
			{
				return;
			}
			if (type.IsArray)
			{
				Array array = (Array)obj;
				writer.Write(array.Length);
				foreach (object item in array)
				{
					Write(package, writer, item, depth + 1);
				}
				return;
			}
			if (obj is IDictionary)
			{
				IDictionary dictionary = (IDictionary)obj;
				writer.Write(dictionary.Count);
				foreach (DictionaryEntry entry in dictionary)
				{
					Write(package, writer, entry.Key, depth + 1);
					Write(package, writer, entry.Value, depth + 1);
				}
				return;
			}
			if (obj is IList)
			{
				IList list = (IList)obj;
				writer.Write(list.Count);
				foreach (object item in list)
				{
					Write(package, writer, item, depth + 1);
				}
				return;
			}
			FieldInfo[] fields = PackageDeserializer.Fields(type);
			writer.Write(fields.Length);
			foreach (FieldInfo field in fields)
			{
				writer.Write(field.Name);
				Write(package, writer, field.GetValue(obj), depth + 1);
			}
		}

		// A game object (a prefab): its name, whether it is active, its components with their
		// serialized fields (references to other engine objects are not kept) and its children.
		private static void WriteGameObject(Package package, BinaryWriter writer, UnityEngine.GameObject go, int depth)
		{
			writer.Write(go.name);
			writer.Write(go.activeSelf);
			writer.Write(go.tag);
			UnityEngine.Component[] components = go.GetComponents<UnityEngine.Component>();
			writer.Write(components.Length - 1);
			foreach (UnityEngine.Component component in components)
			{
				if (component is UnityEngine.Transform)
				{
					continue;
				}
				writer.Write(TypeName(component.GetType()));
				FieldInfo[] fields = PackageDeserializer.ComponentFields(component.GetType());
				writer.Write(fields.Length);
				foreach (FieldInfo field in fields)
				{
					writer.Write(field.Name);
					Write(package, writer, field.GetValue(component), depth + 1);
				}
			}
			writer.Write(go.transform.childCount);
			for (int i = 0; i < go.transform.childCount; i++)
			{
				WriteGameObject(package, writer, go.transform.GetChild(i).gameObject, depth + 1);
			}
		}

		// Primitive values, strings, enums, dates and versions.
		private static bool WritePlain(BinaryWriter writer, object obj, Type type)
		{
			if (type.IsEnum)
			{
				writer.Write(Convert.ToInt64(obj));
				return true;
			}
			switch (Type.GetTypeCode(type))
			{
			case TypeCode.Boolean: writer.Write((bool)obj); return true;
			case TypeCode.Char: writer.Write((char)obj); return true;
			case TypeCode.SByte: writer.Write((sbyte)obj); return true;
			case TypeCode.Byte: writer.Write((byte)obj); return true;
			case TypeCode.Int16: writer.Write((short)obj); return true;
			case TypeCode.UInt16: writer.Write((ushort)obj); return true;
			case TypeCode.Int32: writer.Write((int)obj); return true;
			case TypeCode.UInt32: writer.Write((uint)obj); return true;
			case TypeCode.Int64: writer.Write((long)obj); return true;
			case TypeCode.UInt64: writer.Write((ulong)obj); return true;
			case TypeCode.Single: writer.Write((float)obj); return true;
			case TypeCode.Double: writer.Write((double)obj); return true;
			case TypeCode.Decimal: writer.Write((decimal)obj); return true;
			case TypeCode.String: writer.Write((string)obj); return true;
			case TypeCode.DateTime: writer.Write(((DateTime)obj).ToBinary()); return true;
			}
			if (obj is TimeSpan)
			{
				writer.Write(((TimeSpan)obj).Ticks);
				return true;
			}
			if (obj is Guid)
			{
				writer.Write(((Guid)obj).ToByteArray());
				return true;
			}
			if (obj is Version)
			{
				writer.Write(obj.ToString());
				return true;
			}
			return false;
		}
	}
}
