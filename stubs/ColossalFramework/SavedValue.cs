// Stand-in for the framework's saved setting: one named entry of a settings file.
namespace ColossalFramework
{
	public abstract class SavedValue
	{
		private readonly string m_name;

		private readonly string m_fileName;

		// When set, every read goes to the file, so changes made elsewhere show; otherwise the first read is kept.
		private readonly bool m_autoUpdate;

		private bool m_cached;

		private string m_cachedText;

		protected SavedValue(string name, string fileName, bool autoUpdate)
		{
			m_name = name;
			m_fileName = fileName;
			m_autoUpdate = autoUpdate;
		}

		protected SettingsFile settingsFile => GameSettings.GetOrAddSettingsFile(m_fileName);

		public bool exists => ReadText() != null;

		public void Delete()
		{
			settingsFile.DeleteEntry(m_name);
			m_cached = false;
		}

		// The stored text, or null when the file has no entry.
		protected string ReadText()
		{
			if (m_cached && !m_autoUpdate)
			{
				return m_cachedText;
			}
			settingsFile.TryGet(m_name, out string text);
			m_cachedText = text;
			m_cached = true;
			return text;
		}

		protected void WriteText(string text)
		{
			settingsFile.Set(m_name, text);
			m_cachedText = text;
			m_cached = true;
		}
	}
}
