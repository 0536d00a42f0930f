/*
 * Text kept as a small tree of parts and turned into a string only by ToString, so locale entries
 * are looked up in the language in use when the text is shown. Each subclass writes and reads its
 * own fields through DataSerializer in the same order. Format nests other parts as objects, and
 * DeserializeArrayFromByteArray reads a whole array of parts back from bytes.
 */
using System;
using System.IO;
using ColossalFramework;
using ColossalFramework.IO;

/// <summary>
/// Text built when it is shown, so it follows the current language: a locale entry, a number, a
/// literal, or a format of other generated strings.
/// </summary>
public abstract class GeneratedString : IDataContainer
{
	public abstract override string ToString();

	public abstract void Serialize(DataSerializer s);

	public abstract void Deserialize(DataSerializer s);

	public void AfterDeserialize(DataSerializer s)
	{
	}

	/// <summary>
	/// Reads strings stored as DataSerializer data whose root container holds the array (as
	/// scenario metadata keeps its conditions); empty bytes give no strings.
	/// </summary>
	public static GeneratedString[] DeserializeArrayFromByteArray(byte[] data)
	{
		if (data == null || data.Length == 0)
		{
			return new GeneratedString[0];
		}
		using (MemoryStream stream = new MemoryStream(data))
		{
			ArrayContainer container = DataSerializer.Deserialize<ArrayContainer>(stream, DataSerializer.Mode.Memory);
			// A null container or a null array gives an empty array, so callers never receive
			// null.
			return (container != null && container.m_strings != null) ? container.m_strings : new GeneratedString[0];
		}
	}

	private class ArrayContainer : IDataContainer
	{
		public GeneratedString[] m_strings;

		public void Serialize(DataSerializer s)
		{
			s.WriteObjectArray(m_strings);
		}

		public void Deserialize(DataSerializer s)
		{
			m_strings = s.ReadObjectArray<GeneratedString>();
		}

		public void AfterDeserialize(DataSerializer s)
		{
		}
	}

	public class Locale : GeneratedString
	{
		public string m_id;

		public string m_key;

		/// <summary>
		/// The empty instance gets its fields from Deserialize.
		/// </summary>
		private Locale()
		{
		}

		public Locale(string id)
		{
			m_id = id;
		}

		public Locale(string id, string key)
		{
			m_id = id;
			m_key = key;
		}

		public override void Serialize(DataSerializer s)
		{
			s.WriteSharedString(m_id);
			// A flag goes ahead of the key so that a null key survives a save. For example,
			// Locale("A") writes A, false, while Locale("A", "B") writes A, true, B.
			s.WriteBool(m_key != null);
			if (m_key != null)
			{
				s.WriteSharedString(m_key);
			}
		}

		public override void Deserialize(DataSerializer s)
		{
			m_id = s.ReadSharedString();
			m_key = s.ReadBool() ? s.ReadSharedString() : null;
		}

		public override string ToString()
		{
			// Without a key the plain entry is fetched; with one, the keyed variant of the same
			// entry is fetched.
			if (m_key == null)
			{
				return ColossalFramework.Globalization.Locale.Get(m_id);
			}
			return ColossalFramework.Globalization.Locale.Get(m_id, m_key);
		}
	}

	public class Long : GeneratedString
	{
		public long m_value;

		private Long()
		{
		}

		public Long(long value)
		{
			m_value = value;
		}

		public override void Serialize(DataSerializer s)
		{
			s.WriteLong64(m_value);
		}

		public override void Deserialize(DataSerializer s)
		{
			m_value = s.ReadLong64();
		}

		public override string ToString()
		{
			return m_value.ToString();
		}
	}

	public class Literal : GeneratedString
	{
		public string m_text;

		private Literal()
		{
		}

		public Literal(string text)
		{
			m_text = text;
		}

		public override void Serialize(DataSerializer s)
		{
			s.WriteUniqueString(m_text);
		}

		public override void Deserialize(DataSerializer s)
		{
			m_text = s.ReadUniqueString();
		}

		public override string ToString()
		{
			return m_text ?? string.Empty;
		}
	}

	public class Format : GeneratedString
	{
		public GeneratedString m_format;

		public GeneratedString[] m_args;

		private Format()
		{
		}

		public Format(GeneratedString format, params GeneratedString[] args)
		{
			m_format = format;
			m_args = args;
		}

		public override void Serialize(DataSerializer s)
		{
			// The format is written as one object and the arguments as an array, and Deserialize
			// reads them back in that same order.
			s.WriteObject(m_format);
			s.WriteObjectArray(m_args);
		}

		public override void Deserialize(DataSerializer s)
		{
			m_format = s.ReadObject<GeneratedString>();
			m_args = s.ReadObjectArray<GeneratedString>();
		}

		public override string ToString()
		{
			// Each argument is rendered first, null ones as empty strings, and a null argument
			// array gives no arguments. For example, a Literal "{0} of {1}" with Long(3) and
			// Long(10) gives "3 of 10".
			object[] args = new object[(m_args != null) ? m_args.Length : 0];
			for (int i = 0; i < args.Length; i++)
			{
				args[i] = (m_args[i] != null) ? m_args[i].ToString() : string.Empty;
			}
			return StringUtils.SafeFormat((m_format != null) ? m_format.ToString() : string.Empty, args);
		}
	}
}
