// Stand-in for the framework's packed arrays: values written one by one are stored run-length encoded (bools as bits) and read back in order.
using System.Collections.Generic;
using System.IO;

namespace ColossalFramework.IO
{
	public abstract class EncodedArray
	{
		// Runs of equal values: count, then (run length, value) pairs.
		public abstract class Packed<T>
		{
			private readonly DataSerializer m_serializer;

			private readonly List<T> m_values = new List<T>();

			private int m_readIndex;

			protected Packed(DataSerializer s)
			{
				m_serializer = s;
			}

			protected abstract void WriteValue(DataSerializer s, T value);

			protected abstract T ReadValue(DataSerializer s);

			public void Write(T value)
			{
				m_values.Add(value);
			}

			public T Read()
			{
				if (m_readIndex >= m_values.Count)
				{
					throw new InvalidDataException("Packed array read past its " + m_values.Count + " values");
				}
				return m_values[m_readIndex++];
			}

			public void EndWrite()
			{
				DataSerializer s = m_serializer;
				s.WriteInt32(m_values.Count);
				EqualityComparer<T> equal = EqualityComparer<T>.Default;
				int i = 0;
				while (i < m_values.Count)
				{
					int run = 1;
					while (i + run < m_values.Count && equal.Equals(m_values[i + run], m_values[i]))
					{
						run++;
					}
					s.WriteInt32(run);
					WriteValue(s, m_values[i]);
					i += run;
				}
				m_values.Clear();
			}

			protected void Load()
			{
				DataSerializer s = m_serializer;
				int count = s.ReadInt32();
				if (count < 0)
				{
					throw new InvalidDataException("Bad packed array length " + count);
				}
				m_values.Capacity = count;
				while (m_values.Count < count)
				{
					int run = s.ReadInt32();
					if (run <= 0 || m_values.Count + run > count)
					{
						throw new InvalidDataException("Bad packed array run " + run);
					}
					T value = ReadValue(s);
					for (int j = 0; j < run; j++)
					{
						m_values.Add(value);
					}
				}
				m_readIndex = 0;
			}

			// Every value must have been read.
			public void EndRead()
			{
				if (m_readIndex != m_values.Count)
				{
					throw new InvalidDataException("Packed array has " + m_values.Count + " values, " + m_readIndex + " were read");
				}
				m_values.Clear();
			}
		}

		public class Bool
		{
			private readonly DataSerializer m_serializer;

			private readonly List<bool> m_values = new List<bool>();

			private int m_readIndex;

			private Bool(DataSerializer s)
			{
				m_serializer = s;
			}

			public static Bool BeginWrite(DataSerializer s)
			{
				return new Bool(s);
			}

			public static Bool BeginRead(DataSerializer s)
			{
				Bool result = new Bool(s);
				int count = s.ReadInt32();
				for (int i = 0; i < count; i += 8)
				{
					uint bits = s.ReadUInt8();
					for (int j = 0; j < 8 && i + j < count; j++)
					{
						result.m_values.Add((bits & (1u << j)) != 0);
					}
				}
				return result;
			}

			public void Write(bool value)
			{
				m_values.Add(value);
			}

			public bool Read()
			{
				if (m_readIndex >= m_values.Count)
				{
					throw new InvalidDataException("Packed bools read past their " + m_values.Count + " values");
				}
				return m_values[m_readIndex++];
			}

			// Eight values a byte.
			public void EndWrite()
			{
				m_serializer.WriteInt32(m_values.Count);
				for (int i = 0; i < m_values.Count; i += 8)
				{
					uint bits = 0;
					for (int j = 0; j < 8 && i + j < m_values.Count; j++)
					{
						if (m_values[i + j])
						{
							bits |= 1u << j;
						}
					}
					m_serializer.WriteUInt8(bits);
				}
				m_values.Clear();
			}

			public void EndRead()
			{
				if (m_readIndex != m_values.Count)
				{
					throw new InvalidDataException("Packed bools have " + m_values.Count + " values, " + m_readIndex + " were read");
				}
				m_values.Clear();
			}
		}

		public class Byte : Packed<byte>
		{
			private Byte(DataSerializer s) : base(s)
			{
			}

			public static Byte BeginWrite(DataSerializer s) => new Byte(s);

			public static Byte BeginRead(DataSerializer s)
			{
				Byte result = new Byte(s);
				result.Load();
				return result;
			}

			protected override void WriteValue(DataSerializer s, byte value) => s.WriteUInt8(value);

			protected override byte ReadValue(DataSerializer s) => (byte)s.ReadUInt8();
		}

		public class UShort : Packed<ushort>
		{
			private UShort(DataSerializer s) : base(s)
			{
			}

			public static UShort BeginWrite(DataSerializer s) => new UShort(s);

			public static UShort BeginRead(DataSerializer s)
			{
				UShort result = new UShort(s);
				result.Load();
				return result;
			}

			protected override void WriteValue(DataSerializer s, ushort value) => s.WriteUInt16(value);

			protected override ushort ReadValue(DataSerializer s) => (ushort)s.ReadUInt16();
		}

		public class UInt : Packed<uint>
		{
			private UInt(DataSerializer s) : base(s)
			{
			}

			public static UInt BeginWrite(DataSerializer s) => new UInt(s);

			public static UInt BeginRead(DataSerializer s)
			{
				UInt result = new UInt(s);
				result.Load();
				return result;
			}

			protected override void WriteValue(DataSerializer s, uint value) => s.WriteUInt32(value);

			protected override uint ReadValue(DataSerializer s) => s.ReadUInt32();
		}

		public class Int : Packed<int>
		{
			private Int(DataSerializer s) : base(s)
			{
			}

			public static Int BeginWrite(DataSerializer s) => new Int(s);

			public static Int BeginRead(DataSerializer s)
			{
				Int result = new Int(s);
				result.Load();
				return result;
			}

			protected override void WriteValue(DataSerializer s, int value) => s.WriteInt32(value);

			protected override int ReadValue(DataSerializer s) => s.ReadInt32();
		}

		public class Long : Packed<long>
		{
			private Long(DataSerializer s) : base(s)
			{
			}

			public static Long BeginWrite(DataSerializer s) => new Long(s);

			public static Long BeginRead(DataSerializer s)
			{
				Long result = new Long(s);
				result.Load();
				return result;
			}

			protected override void WriteValue(DataSerializer s, long value) => s.WriteLong64(value);

			protected override long ReadValue(DataSerializer s) => s.ReadLong64();
		}

		public class ULong : Packed<ulong>
		{
			private ULong(DataSerializer s) : base(s)
			{
			}

			public static ULong BeginWrite(DataSerializer s) => new ULong(s);

			public static ULong BeginRead(DataSerializer s)
			{
				ULong result = new ULong(s);
				result.Load();
				return result;
			}

			protected override void WriteValue(DataSerializer s, ulong value) => s.WriteULong64(value);

			protected override ulong ReadValue(DataSerializer s) => s.ReadULong64();
		}
	}
}
