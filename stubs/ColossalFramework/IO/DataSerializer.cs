// Stand-in for the framework's binary serialiser: a big-endian format version, then data containers written field by field.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using UnityEngine;

namespace ColossalFramework.IO
{
	public class DataSerializer
	{
		public enum Mode
		{
			Memory,
			File
		}

		// Maps a stored type name to a loaded type's name, or null.
		public delegate string LegacyResolverHandler(string type);

		private static LegacyResolverHandler sDefaultLegacyResolver;

		private readonly Stream m_stream;

		private readonly Mode m_mode;

		private readonly uint m_version;

		private readonly Dictionary<string, int> m_writtenStrings = new Dictionary<string, int>();

		private readonly List<string> m_readStrings = new List<string>();

		private readonly List<IDataContainer> m_readObjects = new List<IDataContainer>();

		private DataSerializer(Stream stream, Mode mode, uint version)
		{
			m_stream = stream;
			m_mode = mode;
			m_version = version;
		}

		// The format version of the stream being written or read.
		public uint version => m_version;

		public static void SetDefaultLegacyResolver(LegacyResolverHandler resolver)
		{
			sDefaultLegacyResolver = resolver;
		}

		public static void Serialize(Stream stream, Mode mode, uint version, IDataContainer data)
		{
			DataSerializer s = new DataSerializer(stream, mode, version);
			s.WriteRawUInt32(version);
			s.WriteObject(data);
			stream.Flush();
		}

		// Reads a stream written by Serialize; every object's AfterDeserialize runs at the end, inner objects first.
		public static T Deserialize<T>(Stream stream, Mode mode) where T : class, IDataContainer
		{
			uint version = ReadRawUInt32(stream);
			DataSerializer s = new DataSerializer(stream, mode, version);
			T result = s.ReadObject<T>();
			foreach (IDataContainer container in s.m_readObjects)
			{
				container.AfterDeserialize(s);
			}
			return result;
		}

		public void WriteBool(bool value)
		{
			m_stream.WriteByte(value ? (byte)1 : (byte)0);
		}

		public bool ReadBool()
		{
			return ReadByteOrThrow() != 0;
		}

		public void WriteUInt8(uint value)
		{
			m_stream.WriteByte((byte)value);
		}

		public uint ReadUInt8()
		{
			return ReadByteOrThrow();
		}

		public void WriteInt8(int value)
		{
			m_stream.WriteByte((byte)(sbyte)value);
		}

		public int ReadInt8()
		{
			return (sbyte)ReadByteOrThrow();
		}

		public void WriteUInt16(uint value)
		{
			WriteBytes(value, 2);
		}

		public uint ReadUInt16()
		{
			return (uint)ReadBytes(2);
		}

		public void WriteInt16(int value)
		{
			WriteBytes((ulong)(ushort)(short)value, 2);
		}

		public int ReadInt16()
		{
			return (short)(ushort)ReadBytes(2);
		}

		// Values below 2^24.
		public void WriteUInt24(uint value)
		{
			WriteBytes(value, 3);
		}

		public uint ReadUInt24()
		{
			return (uint)ReadBytes(3);
		}

		public void WriteUInt32(uint value)
		{
			WriteBytes(value, 4);
		}

		public uint ReadUInt32()
		{
			return (uint)ReadBytes(4);
		}

		public void WriteInt32(int value)
		{
			WriteBytes((uint)value, 4);
		}

		public int ReadInt32()
		{
			return (int)(uint)ReadBytes(4);
		}

		public void WriteLong64(long value)
		{
			WriteBytes((ulong)value, 8);
		}

		public long ReadLong64()
		{
			return (long)ReadBytes(8);
		}

		public void WriteULong64(ulong value)
		{
			WriteBytes(value, 8);
		}

		public ulong ReadULong64()
		{
			return ReadBytes(8);
		}

		public void WriteFloat(float value)
		{
			WriteBytes((uint)BitConverter.SingleToInt32Bits(value), 4);
		}

		public float ReadFloat()
		{
			return BitConverter.Int32BitsToSingle((int)(uint)ReadBytes(4));
		}

		public void WriteVector3(Vector3 value)
		{
			WriteFloat(value.x);
			WriteFloat(value.y);
			WriteFloat(value.z);
		}

		public Vector3 ReadVector3()
		{
			float x = ReadFloat();
			float y = ReadFloat();
			float z = ReadFloat();
			return new Vector3(x, y, z);
		}

		// A string written in full (null allowed).
		public void WriteUniqueString(string value)
		{
			if (value == null)
			{
				WriteInt32(-1);
				return;
			}
			byte[] bytes = Encoding.UTF8.GetBytes(value);
			WriteInt32(bytes.Length);
			m_stream.Write(bytes, 0, bytes.Length);
		}

		public string ReadUniqueString()
		{
			int length = ReadInt32();
			if (length < 0)
			{
				return null;
			}
			byte[] bytes = new byte[length];
			ReadExactly(bytes);
			return Encoding.UTF8.GetString(bytes);
		}

		// A string that may repeat: written once, later only its index.
		public void WriteSharedString(string value)
		{
			if (value == null)
			{
				WriteInt32(-2);
				return;
			}
			if (m_writtenStrings.TryGetValue(value, out int index))
			{
				WriteInt32(index);
				return;
			}
			m_writtenStrings.Add(value, m_writtenStrings.Count);
			WriteInt32(-1);
			WriteUniqueString(value);
		}

		public string ReadSharedString()
		{
			int index = ReadInt32();
			if (index == -2)
			{
				return null;
			}
			if (index == -1)
			{
				string value = ReadUniqueString();
				m_readStrings.Add(value);
				return value;
			}
			if (index < 0 || index >= m_readStrings.Count)
			{
				throw new InvalidDataException("Bad shared string index " + index);
			}
			return m_readStrings[index];
		}

		// Writes the object's type and fields (null allowed); reading creates the stored type.
		public void WriteObject<T>(T value) where T : IDataContainer
		{
			if (value == null)
			{
				WriteBool(false);
				return;
			}
			WriteBool(true);
			Type type = value.GetType();
			WriteSharedString(type.FullName + ", " + type.Assembly.GetName().Name);
			value.Serialize(this);
		}

		public T ReadObject<T>() where T : class, IDataContainer
		{
			if (!ReadBool())
			{
				return null;
			}
			Type type = ResolveType(ReadSharedString(), typeof(T));
			T value = (T)Activator.CreateInstance(type, true);
			value.Deserialize(this);
			m_readObjects.Add(value);
			return value;
		}

		public void WriteObjectArray<T>(T[] values) where T : IDataContainer
		{
			if (values == null)
			{
				WriteInt32(-1);
				return;
			}
			WriteInt32(values.Length);
			foreach (T value in values)
			{
				WriteObject(value);
			}
		}

		public T[] ReadObjectArray<T>() where T : class, IDataContainer
		{
			int length = ReadInt32();
			if (length < 0)
			{
				return null;
			}
			T[] values = new T[length];
			for (int i = 0; i < length; i++)
			{
				values[i] = ReadObject<T>();
			}
			return values;
		}

		private static Type ResolveType(string name, Type expected)
		{
			Type type = Type.GetType(name, false) ?? FindLoaded(name);
			if (type == null && sDefaultLegacyResolver != null)
			{
				string resolved = sDefaultLegacyResolver(name);
				if (resolved != null)
				{
					type = Type.GetType(resolved, false) ?? FindLoaded(resolved);
				}
			}
			if (type == null || !expected.IsAssignableFrom(type))
			{
				CODebugBase<InternalLogChannel>.Warn(InternalLogChannel.IO, "Stored type " + name + " not found, reading it as " + expected.FullName);
				type = expected;
			}
			return type;
		}

		private static Type FindLoaded(string name)
		{
			int comma = name.IndexOf(',');
			string typeName = comma >= 0 ? name.Substring(0, comma).Trim() : name;
			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type type = assembly.GetType(typeName, false);
				if (type != null)
				{
					return type;
				}
			}
			return null;
		}

		private void WriteRawUInt32(uint value)
		{
			WriteBytes(value, 4);
		}

		private static uint ReadRawUInt32(Stream stream)
		{
			uint value = 0;
			for (int i = 0; i < 4; i++)
			{
				int b = stream.ReadByte();
				if (b < 0)
				{
					throw new EndOfStreamException();
				}
				value = (value << 8) | (uint)b;
			}
			return value;
		}

		// Big-endian, count bytes.
		private void WriteBytes(ulong value, int count)
		{
			for (int shift = (count - 1) * 8; shift >= 0; shift -= 8)
			{
				m_stream.WriteByte((byte)(value >> shift));
			}
		}

		private ulong ReadBytes(int count)
		{
			ulong value = 0;
			for (int i = 0; i < count; i++)
			{
				value = (value << 8) | ReadByteOrThrow();
			}
			return value;
		}

		private byte ReadByteOrThrow()
		{
			int b = m_stream.ReadByte();
			if (b < 0)
			{
				throw new EndOfStreamException();
			}
			return (byte)b;
		}

		private void ReadExactly(byte[] buffer)
		{
			int read = 0;
			while (read < buffer.Length)
			{
				int n = m_stream.Read(buffer, read, buffer.Length - read);
				if (n <= 0)
				{
					throw new EndOfStreamException();
				}
				read += n;
			}
		}
	}
}
