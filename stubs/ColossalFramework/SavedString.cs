// Stand-in for the framework's saved string setting.
namespace ColossalFramework
{
	public class SavedString : SavedValue
	{
		private readonly string m_defaultValue;

		public SavedString(string name, string fileName, string defaultValue) : this(name, fileName, defaultValue, false)
		{
		}

		public SavedString(string name, string fileName, string defaultValue, bool autoUpdate) : base(name, fileName, autoUpdate)
		{
			m_defaultValue = defaultValue;
		}

		public string value
		{
			get
			{
				return ReadText() ?? m_defaultValue;
			}
			set
			{
				WriteText(value ?? string.Empty);
			}
		}

		public static implicit operator string(SavedString saved)
		{
			return saved.value;
		}

		public override string ToString()
		{
			return value;
		}
	}
}
