using ColossalFramework;
using ColossalFramework.Math;
using UnityEngine;

/// <summary>
/// The AI of nets the player builds and pays for.
/// </summary>
public class PlayerNetAI : NetAI
{
	/// <summary>
	/// Price of one distance unit (a cell's length, 8 units) of the net, in cents.
	/// </summary>
	[CustomizableProperty("Construction Cost", "Gameplay common")]
	public int m_constructionCost = 1000;

	public override int GetConstructionCost()
	{
		return m_constructionCost;
	}

	/// <summary>
	/// The price of a piece from startPos to endPos: its length over the ground in distance
	/// units times the unit price.
	/// </summary>
	public override int GetConstructionCost(Vector3 startPos, Vector3 endPos, float startHeight, float endHeight)
	{
		return Mathf.RoundToInt(VectorUtils.LengthXZ(endPos - startPos) / 8f * m_constructionCost);
	}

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
