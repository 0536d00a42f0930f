/*
 * Serializable record holding the building asset that one unlockable entry refers to.
 */
using System;

[Serializable]
public class PedZoneUnlockable
{
	public BuildingInfo m_building;
}
