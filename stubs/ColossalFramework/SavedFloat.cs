// Stand-in for the framework's saved float setting.
using System.Globalization;

namespace ColossalFramework
{
	public class SavedFloat : SavedValue
	{
		private readonly float m_defaultValue;

		public SavedFloat(string name, string fileName, float defaultValue, bool autoUpdate) : base(name, fileName, autoUpdate)
		{
			m_defaultValue = defaultValue;
		}

		public float value
		{
			get
			{
				string text = ReadText();
				return text != null && float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out float result) ? result : m_defaultValue;
			}
			set
			{
				WriteText(value.ToString("R", CultureInfo.InvariantCulture));
			}
		}

		public static implicit operator float(SavedFloat saved)
		{
			return saved.value;
		}

		public override string ToString()
		{
			return value.ToString(CultureInfo.InvariantCulture);
		}
	}
}
