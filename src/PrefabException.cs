using System;

/// <summary>
/// Thrown when a prefab is set up wrong; the message names the prefab.
/// </summary>
public class PrefabException : Exception
{
	public PrefabInfo m_prefabInfo;

	public PrefabException(PrefabInfo prefabInfo, string message)
		: base(((object)prefabInfo != null ? prefabInfo.name + ": " : string.Empty) + message)
	{
		m_prefabInfo = prefabInfo;
	}
}
