/// <summary>
/// A footbridge on pillars: the single pillar, or one of several picked by the node so that
/// neighbouring pillars vary.
/// </summary>
public class PedestrianBridgeAI : PedestrianWayAI
{
	public BuildingInfo m_bridgePillarInfo;

	public BuildingInfo[] m_bridgePillarInfos = new BuildingInfo[0];

	public override void GetNodeBuilding(ushort nodeID, ref NetNode data, out BuildingInfo building, out float heightOffset)
	{
		BuildingInfo pillar = m_bridgePillarInfo;
		if (m_bridgePillarInfos != null && m_bridgePillarInfos.Length != 0)
		{
			pillar = m_bridgePillarInfos[nodeID % m_bridgePillarInfos.Length];
		}
		building = GetPillar(ref data, pillar, null);
		heightOffset = 0f;
	}
}
