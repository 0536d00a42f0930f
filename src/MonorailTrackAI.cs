/// <summary>
/// A monorail track on pillars: the default pillar, a corner pillar under bends, an
/// intersection pillar under junctions and the middle pillar under nodes in a straight run.
/// </summary>
public class MonorailTrackAI : TrainTrackBaseAI
{
	public BuildingInfo m_bridgePillarInfo;

	public BuildingInfo m_bridgePillarInfo2;

	public BuildingInfo m_bridgePillarInfo3;

	public BuildingInfo m_middlePillarInfo;

	public override void GetNodeBuilding(ushort nodeID, ref NetNode data, out BuildingInfo building, out float heightOffset)
	{
		building = GetPillar(ref data, m_bridgePillarInfo, m_middlePillarInfo);
		heightOffset = 0f;
		if (building == null)
		{
			return;
		}
		if ((data.m_flags & NetNode.Flags.Junction) != 0 && m_bridgePillarInfo3 != null)
		{
			building = m_bridgePillarInfo3;
		}
		else if ((data.m_flags & NetNode.Flags.Bend) != 0 && m_bridgePillarInfo2 != null)
		{
			building = m_bridgePillarInfo2;
		}
	}
}
