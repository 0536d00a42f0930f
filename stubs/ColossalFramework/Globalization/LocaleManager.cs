// Stand-in for the framework's LocaleManager: finds the locale files, loads the chosen language and announces changes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace ColossalFramework.Globalization
{
	public class LocaleManager : SingletonLite<LocaleManager>
	{
		public struct SubstitutionSetting
		{
			public Locale.Key source;
			public Locale.Key target;
		}

		public delegate void LocaleChangedHandler();

		public delegate SubstitutionSetting[] LocaleNeedsSubstitutionHandler(string codeString);

		public const string kLocaleExtension = ".locale";

		public static string defaultLanguage;

		public static CultureInfo cultureInfo = CultureInfo.InvariantCulture;

		public static event LocaleChangedHandler eventLocaleChanged;

		// Fired after eventLocaleChanged, for the UI components and the culture that follow the text.
		public static event LocaleChangedHandler eventUIComponentLocaleChanged;

		public static event LocaleNeedsSubstitutionHandler eventLocaleNeedsSubsitution;

		internal Locale m_Locale = new Locale();

		private string m_Language;

		private string[] m_SupportedLocaleIDs;

		private string[] m_SupportedLocales;

		// Locale files live in "Locale" under the application's data folder, one "<id>.locale" per language.
		public static string localeFolder
		{
			get { return Path.Combine(UnityEngine.Application.dataPath, "Locale"); }
		}

		public LocaleManager()
		{
			FindLocales();
			string language = defaultLanguage;
			if (GetLocaleIndex(language) < 0)
			{
				language = GetLocaleIndex("en") >= 0 ? "en" : (m_SupportedLocaleIDs.Length > 0 ? m_SupportedLocaleIDs[0] : (language ?? "en"));
			}
			// The first load is no change: nobody is told, and nothing here may reach the instance being made.
			Read(language);
		}

		public string language
		{
			get { return m_Language; }
		}

		public string[] supportedLocaleIDs
		{
			get { return m_SupportedLocaleIDs; }
		}

		// Display names, in the order of supportedLocaleIDs.
		public string[] supportedLocales
		{
			get { return m_SupportedLocales; }
		}

		private void FindLocales()
		{
			List<string> ids = new List<string>();
			if (Directory.Exists(localeFolder))
			{
				foreach (string file in Directory.GetFiles(localeFolder, "*" + kLocaleExtension))
				{
					ids.Add(Path.GetFileNameWithoutExtension(file));
				}
			}
			ids.Sort(StringComparer.Ordinal);
			m_SupportedLocaleIDs = ids.ToArray();
			m_SupportedLocales = new string[m_SupportedLocaleIDs.Length];
			for (int i = 0; i < m_SupportedLocaleIDs.Length; i++)
			{
				m_SupportedLocales[i] = DisplayName(m_SupportedLocaleIDs[i]);
			}
		}

		private static string DisplayName(string id)
		{
			try
			{
				string name = new CultureInfo(id).NativeName;
				return string.IsNullOrEmpty(name) ? id : name;
			}
			catch (CultureNotFoundException)
			{
				return id;
			}
		}

		public int GetLocaleIndex(string id)
		{
			return id == null ? -1 : Array.IndexOf(m_SupportedLocaleIDs, id);
		}

		public void LoadLocaleByIndex(int index)
		{
			LoadLocale(m_SupportedLocaleIDs[index]);
		}

		public void LoadLocale(string id)
		{
			Read(id);
			eventLocaleChanged?.Invoke();
			eventUIComponentLocaleChanged?.Invoke();
		}

		private void Read(string id)
		{
			string path = Path.Combine(localeFolder, id + kLocaleExtension);
			m_Locale = File.Exists(path) ? Locale.Load(path) : new Locale();
			m_Language = id;
			ApplySubstitutions(id);
		}

		// Each rule shows the text of its source in place of its target, when the source exists.
		private void ApplySubstitutions(string id)
		{
			if (eventLocaleNeedsSubsitution == null)
			{
				return;
			}
			foreach (LocaleNeedsSubstitutionHandler handler in eventLocaleNeedsSubsitution.GetInvocationList())
			{
				SubstitutionSetting[] rules = handler(id);
				if (rules == null)
				{
					continue;
				}
				foreach (SubstitutionSetting rule in rules)
				{
					string text = m_Locale.Find(rule.source);
					if (text != null)
					{
						m_Locale.SetLocalizedString(rule.target, text);
					}
				}
			}
		}
	}
}
