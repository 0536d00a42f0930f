/*
 * Serializable group of unlockable entries, together with the locale ID of its title.
 */
using System;

[Serializable]
public class PedZoneUnlockableCategory
{
	public string m_titleLocaleID;

	public PedZoneUnlockable[] m_unlockables;
}
