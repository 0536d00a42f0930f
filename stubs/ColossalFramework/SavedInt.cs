// Stand-in for the framework's saved int setting.
using System.Globalization;

namespace ColossalFramework
{
	public class SavedInt : SavedValue
	{
		private readonly int m_defaultValue;

		public SavedInt(string name, string fileName, int defaultValue) : this(name, fileName, defaultValue, false)
		{
		}

		public SavedInt(string name, string fileName, int defaultValue, bool autoUpdate) : base(name, fileName, autoUpdate)
		{
			m_defaultValue = defaultValue;
		}

		public int value
		{
			get
			{
				string text = ReadText();
				return text != null && int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int result) ? result : m_defaultValue;
			}
			set
			{
				WriteText(value.ToString(CultureInfo.InvariantCulture));
			}
		}

		public static implicit operator int(SavedInt saved)
		{
			return saved.value;
		}

		public override string ToString()
		{
			return value.ToString(CultureInfo.InvariantCulture);
		}
	}
}
