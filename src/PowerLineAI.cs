/// <summary>
/// A power line: a pole stands at each of its nodes but at outside connections.
/// </summary>
public class PowerLineAI : PlayerNetAI
{
	public BuildingInfo m_powerPoleInfo;

	public override void GetNodeBuilding(ushort nodeID, ref NetNode data, out BuildingInfo building, out float heightOffset)
	{
		building = ((data.m_flags & NetNode.Flags.Outside) == 0) ? m_powerPoleInfo : null;
		heightOffset = 0f;
	}
}
