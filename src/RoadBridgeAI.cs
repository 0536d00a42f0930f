/// <summary>
/// A road carried on a bridge above the ground, on pillars under its raised nodes.
/// </summary>
public class RoadBridgeAI : RoadAI
{
	public BuildingInfo m_bridgePillarInfo;

	public BuildingInfo m_middlePillarInfo;

	public override void GetNodeBuilding(ushort nodeID, ref NetNode data, out BuildingInfo building, out float heightOffset)
	{
		if ((data.m_flags & NetNode.Flags.Outside) != 0)
		{
			base.GetNodeBuilding(nodeID, ref data, out building, out heightOffset);
			return;
		}
		building = GetPillar(ref data, m_bridgePillarInfo, m_middlePillarInfo);
		heightOffset = 0f;
	}
}
