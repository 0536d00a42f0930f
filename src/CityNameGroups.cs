using UnityEngine;

/// <summary>
/// The name tables of each environment: the locale keys of the town names that lie close by,
/// from which city and connection names are drawn.
/// </summary>
public class CityNameGroups : MonoBehaviour
{
	[System.Serializable]
	public class Environment
	{
		public string m_name;

		public string[] m_closeDistance;
	}

	public Environment[] m_environments;

	// The group of that environment; an unknown environment takes the first group.
	public Environment FindGroup(string environment)
	{
		if (m_environments == null || m_environments.Length == 0)
		{
			return null;
		}
		foreach (Environment group in m_environments)
		{
			if (group != null && group.m_name == environment)
			{
				return group;
			}
		}
		return m_environments[0];
	}
}
