using System;
using ColossalFramework;

/// <summary>
/// Text built when it is shown, so it follows the current language: a locale entry, a number, a
/// literal, or a format of other generated strings.
/// </summary>
public abstract class GeneratedString
{
	public abstract override string ToString();

	public class Locale : GeneratedString
	{
		public string m_id;

		public string m_key;

		public Locale(string id)
		{
			m_id = id;
		}

		public Locale(string id, string key)
		{
			m_id = id;
			m_key = key;
		}

		public override string ToString()
		{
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

		public Long(long value)
		{
			m_value = value;
		}

		public override string ToString()
		{
			return m_value.ToString();
		}
	}

	public class Literal : GeneratedString
	{
		public string m_text;

		public Literal(string text)
		{
			m_text = text;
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

		public Format(GeneratedString format, params GeneratedString[] args)
		{
			m_format = format;
			m_args = args;
		}

		public override string ToString()
		{
			object[] args = new object[(m_args != null) ? m_args.Length : 0];
			for (int i = 0; i < args.Length; i++)
			{
				args[i] = (m_args[i] != null) ? m_args[i].ToString() : string.Empty;
			}
			return StringUtils.SafeFormat((m_format != null) ? m_format.ToString() : string.Empty, args);
		}
	}
}
