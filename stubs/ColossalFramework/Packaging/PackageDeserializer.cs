// Stand-in for the framework's PackageDeserializer: reads back what PackageSerializer wrote, resolving renamed types and members.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;

namespace ColossalFramework.Packaging
{
	public static class PackageDeserializer
	{
		// Reads an object that a custom serializer wrote.
		public delegate object CustomDeserializeHandler(Package package, Type type, BinaryReader reader);

		// Names the type to read in place of one that no longer exists, or null to drop the value.
		public delegate string UnknownTypeHandler(string type);

		// Maps an old type name to the current one.
		public delegate string ResolveLegacyTypeHandler(string type);

		// Maps an old field name of a type to the current one.
		public delegate string ResolveLegacyMemberHandler(Type type, string member);

		private static CustomDeserializeHandler sCustomDeserializer;

		private static UnknownTypeHandler sUnknownTypeHandler;

		private static ResolveLegacyTypeHandler sResolveLegacyType;

		private static ResolveLegacyMemberHandler sResolveLegacyMember;

		public static void SetCustomDeserializer(CustomDeserializeHandler handler)
		{
			sCustomDeserializer = handler;
		}

		public static void SetUnknownTypeHandler(UnknownTypeHandler handler)
		{
			sUnknownTypeHandler = handler;
		}

		public static void SetResolveLegacyTypeHandler(ResolveLegacyTypeHandler handler)
		{
			sResolveLegacyType = handler;
		}

		public static void SetResolveLegacyMemberHandler(ResolveLegacyMemberHandler handler)
		{
			sResolveLegacyMember = handler;
		}

		// The fields written for a type: every instance field up its class chain, except those marked not to be.
		internal static FieldInfo[] Fields(Type type)
		{
			List<FieldInfo> fields = new List<FieldInfo>();
			for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
			{
				foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (!field.IsNotSerialized && !typeof(Delegate).IsAssignableFrom(field.FieldType))
					{
						fields.Add(field);
					}
				}
			}
			return fields.ToArray();
		}

		// The fields a component keeps in a prefab: the public and [SerializeField] ones of the game's own classes.
		internal static FieldInfo[] ComponentFields(Type type)
		{
			return Array.FindAll(Fields(type), f => f.DeclaringType.Assembly != typeof(UnityEngine.Object).Assembly && (f.IsPublic || f.IsDefined(typeof(UnityEngine.SerializeField), false)));
		}

		internal static object Deserialize(Package package, byte[] data, Type expected)
		{
			using (BinaryReader reader = new BinaryReader(new MemoryStream(data, false), Encoding.UTF8))
			{
				return Read(package, reader);
			}
		}

		private static Type FindType(string name)
		{
			Type type = Resolve(name);
			if (type == null && sResolveLegacyType != null)
			{
				string renamed = sResolveLegacyType(name);
				type = renamed != null ? Resolve(renamed) : null;
			}
			if (type == null && sUnknownTypeHandler != null)
			{
				string replacement = sUnknownTypeHandler(name);
				type = replacement != null ? Resolve(replacement) : null;
			}
			return type;
		}

		private static Type Resolve(string name)
		{
			Type type = Type.GetType(name, false);
			if (type != null)
			{
				return type;
			}
			int comma = name.IndexOf(',');
			string typeName = comma > 0 ? name.Substring(0, comma).Trim() : name;
			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				type = assembly.GetType(typeName, false);
				if (type != null)
				{
					return type;
				}
			}
			return null;
		}

		private static object Read(Package package, BinaryReader reader)
		{
			byte kind = reader.ReadByte();
			if (kind == PackageSerializer.kNull)
			{
				return null;
			}
			if (kind == PackageSerializer.kAssetRef)
			{
				string name = reader.ReadString();
				bool local = reader.ReadBoolean();
				return local && package != null ? package.Find(name) : PackageManager.FindAssetByName(name);
			}
			if (kind == PackageSerializer.kGameObject)
			{
				return ReadGameObject(package, reader, null);
			}
			string typeName = reader.ReadString();
			Type type = FindType(typeName);
			if (kind == PackageSerializer.kCustom)
			{
				byte[] custom = reader.ReadBytes(reader.ReadInt32());
				if (type == null || sCustomDeserializer == null)
				{
					return null;
				}
				using (BinaryReader customReader = new BinaryReader(new MemoryStream(custom, false), Encoding.UTF8))
				{
					return sCustomDeserializer(package, type, customReader);
				}
			}
			if (type == null)
			{
				throw new InvalidDataException("Unknown type in package: " + typeName);
			}
			object plain;
			if (ReadPlain(reader, type, out plain))
			{
				return plain;
			}
			if (type.IsArray)
			{
				int length = reader.ReadInt32();
				Array array = Array.CreateInstance(type.GetElementType(), length);
				for (int i = 0; i < length; i++)
				{
					array.SetValue(Convert(Read(package, reader), type.GetElementType()), i);
				}
				return array;
			}
			if (typeof(IDictionary).IsAssignableFrom(type))
			{
				IDictionary dictionary = (IDictionary)Activator.CreateInstance(type);
				int count = reader.ReadInt32();
				for (int i = 0; i < count; i++)
				{
					object key = Read(package, reader);
					object value = Read(package, reader);
					if (key != null)
					{
						dictionary[key] = value;
					}
				}
				return dictionary;
			}
			if (typeof(IList).IsAssignableFrom(type))
			{
				IList list = (IList)Activator.CreateInstance(type);
				int count = reader.ReadInt32();
				for (int i = 0; i < count; i++)
				{
					list.Add(Read(package, reader));
				}
				return list;
			}
			object obj = type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null
				? RuntimeHelpers.GetUninitializedObject(type)
				: Activator.CreateInstance(type, true);
			ReadFields(package, reader, obj, type, Fields(type));
			return obj;
		}

		// The components wake once the whole object is read, when it was saved active.
		private static UnityEngine.GameObject ReadGameObject(Package package, BinaryReader reader, UnityEngine.Transform parent)
		{
			UnityEngine.GameObject go = new UnityEngine.GameObject(reader.ReadString());
			bool active = reader.ReadBoolean();
			go.tag = reader.ReadString();
			go.SetActive(false);
			if (parent != null)
			{
				go.transform.SetParent(parent, false);
			}
			int components = reader.ReadInt32();
			for (int i = 0; i < components; i++)
			{
				Type type = FindType(reader.ReadString());
				UnityEngine.Component component = type != null ? go.AddComponent(type) : null;
				ReadFields(package, reader, component, type, component != null ? ComponentFields(type) : new FieldInfo[0]);
			}
			int children = reader.ReadInt32();
			for (int i = 0; i < children; i++)
			{
				ReadGameObject(package, reader, go.transform);
			}
			go.SetActive(active);
			return go;
		}

		private static void ReadFields(Package package, BinaryReader reader, object obj, Type type, FieldInfo[] fields)
		{
			int fieldCount = reader.ReadInt32();
			for (int i = 0; i < fieldCount; i++)
			{
				string fieldName = reader.ReadString();
				object value = Read(package, reader);
				FieldInfo field = Array.Find(fields, f => f.Name == fieldName);
				if (field == null && sResolveLegacyMember != null && type != null)
				{
					string renamed = sResolveLegacyMember(type, fieldName);
					field = renamed != null ? Array.Find(fields, f => f.Name == renamed) : null;
				}
				if (field != null)
				{
					object converted = Convert(value, field.FieldType);
					if (converted != null || !field.FieldType.IsValueType)
					{
						field.SetValue(obj, converted);
					}
				}
			}
		}

		// A value read back fits its field when its type does; anything else is dropped.
		private static object Convert(object value, Type target)
		{
			if (value == null || target.IsInstanceOfType(value))
			{
				return value;
			}
			return null;
		}

		private static bool ReadPlain(BinaryReader reader, Type type, out object value)
		{
			if (type.IsEnum)
			{
				value = Enum.ToObject(type, reader.ReadInt64());
				return true;
			}
			switch (Type.GetTypeCode(type))
			{
			case TypeCode.Boolean: value = reader.ReadBoolean(); return true;
			case TypeCode.Char: value = reader.ReadChar(); return true;
			case TypeCode.SByte: value = reader.ReadSByte(); return true;
			case TypeCode.Byte: value = reader.ReadByte(); return true;
			case TypeCode.Int16: value = reader.ReadInt16(); return true;
			case TypeCode.UInt16: value = reader.ReadUInt16(); return true;
			case TypeCode.Int32: value = reader.ReadInt32(); return true;
			case TypeCode.UInt32: value = reader.ReadUInt32(); return true;
			case TypeCode.Int64: value = reader.ReadInt64(); return true;
			case TypeCode.UInt64: value = reader.ReadUInt64(); return true;
			case TypeCode.Single: value = reader.ReadSingle(); return true;
			case TypeCode.Double: value = reader.ReadDouble(); return true;
			case TypeCode.Decimal: value = reader.ReadDecimal(); return true;
			case TypeCode.String: value = reader.ReadString(); return true;
			case TypeCode.DateTime: value = DateTime.FromBinary(reader.ReadInt64()); return true;
			}
			if (type == typeof(TimeSpan))
			{
				value = new TimeSpan(reader.ReadInt64());
				return true;
			}
			if (type == typeof(Guid))
			{
				value = new Guid(reader.ReadBytes(16));
				return true;
			}
			if (type == typeof(Version))
			{
				value = new Version(reader.ReadString());
				return true;
			}
			value = null;
			return false;
		}
	}
}
