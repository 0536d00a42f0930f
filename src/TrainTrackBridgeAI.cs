/// <summary>
/// A train track carried on a bridge, on pillars under its raised nodes.
/// </summary>
public class TrainTrackBridgeAI : TrainTrackBaseAI
{
	public BuildingInfo m_bridgePillarInfo;

	public BuildingInfo m_middlePillarInfo;

	public override void GetNodeBuilding(ushort nodeID, ref NetNode data, out BuildingInfo building, out float heightOffset)
	{
		building = GetPillar(ref data, m_bridgePillarInfo, m_middlePillarInfo);
		heightOffset = 0f;
	}
}
