// Stand-in for the framework's platform achievements: the registered ones and which are unlocked, kept only in memory.
using System.Collections.Generic;

namespace ColossalFramework.PlatformServices
{
	public class Achievements
	{
		private readonly Dictionary<string, string> m_Names = new Dictionary<string, string>();

		private readonly HashSet<string> m_Unlocked = new HashSet<string>();

		// Keys are achievement ids, values their display names.
		public void Register(Dictionary<string, string> achievements)
		{
			foreach (KeyValuePair<string, string> pair in achievements)
			{
				m_Names[pair.Key] = pair.Value;
			}
		}

		public void ClearAll()
		{
			m_Unlocked.Clear();
		}
	}
}
