using ColossalFramework;
using UnityEngine;

/// <summary>
/// The AI of nets the player builds and pays for.
/// </summary>
public class PlayerNetAI : NetAI
{
	/// <summary>
	/// The pillar under a raised node: none on the ground, underground or at an outside
	/// connection; the middle pillar (when there is one) under a node in the middle of a run.
	/// </summary>
	protected static BuildingInfo GetPillar(ref NetNode data, BuildingInfo pillar, BuildingInfo middlePillar)
	{
		if ((data.m_flags & (NetNode.Flags.Outside | NetNode.Flags.Underground | NetNode.Flags.OnGround)) != 0 || data.m_elevation == 0)
		{
			return null;
		}
		if (middlePillar != null && (data.m_flags & NetNode.Flags.Middle) != 0)
		{
			return middlePillar;
		}
		return pillar;
	}
}
