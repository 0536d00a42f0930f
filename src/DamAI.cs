/// <summary>
/// A dam: a net whose nodes carry a node building.
/// </summary>
public class DamAI : PlayerNetAI
{
	public BuildingInfo m_nodeBuilding;

	public override void GetNodeBuilding(ushort nodeID, ref NetNode data, out BuildingInfo building, out float heightOffset)
	{
		building = ((data.m_flags & NetNode.Flags.Outside) == 0) ? m_nodeBuilding : null;
		heightOffset = 0f;
	}
}
