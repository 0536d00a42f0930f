// Stand-in for the framework's saved bool setting.
namespace ColossalFramework
{
	public class SavedBool : SavedValue
	{
		private readonly bool m_defaultValue;

		public SavedBool(string name, string fileName) : this(name, fileName, false, false)
		{
		}

		public SavedBool(string name, string fileName, bool defaultValue) : this(name, fileName, defaultValue, false)
		{
		}

		public SavedBool(string name, string fileName, bool defaultValue, bool autoUpdate) : base(name, fileName, autoUpdate)
		{
			m_defaultValue = defaultValue;
		}

		public bool value
		{
			get
			{
				string text = ReadText();
				return text != null && bool.TryParse(text, out bool result) ? result : m_defaultValue;
			}
			set
			{
				WriteText(value ? "True" : "False");
			}
		}

		public static implicit operator bool(SavedBool saved)
		{
			return saved.value;
		}

		public override string ToString()
		{
			return value.ToString();
		}
	}
}
