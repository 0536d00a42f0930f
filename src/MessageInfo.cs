using System;

/// <summary>
/// The chirps an event may cause: two independent pairs of locale IDs, each the text for the
/// first time and the text for a repeat.
/// </summary>
[Serializable]
public class MessageInfo
{
	public string m_firstID1;

	public string m_repeatID1;

	public string m_firstID2;

	public string m_repeatID2;
}
