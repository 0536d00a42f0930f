/// <summary>
/// A cable car path: a pylon at each node between stations, picked from the pylons by the
/// node's height above the ground (one pylon per 16 units, the last for anything higher).
/// </summary>
public class CableCarPathAI : PlayerNetAI
{
	public BuildingInfo[] m_pylonInfo = new BuildingInfo[0];

	public override void GetNodeBuilding(ushort nodeID, ref NetNode data, out BuildingInfo building, out float heightOffset)
	{
		building = null;
		heightOffset = 0f;
		if (m_pylonInfo == null || m_pylonInfo.Length == 0 || (data.m_flags & (NetNode.Flags.Outside | NetNode.Flags.End | NetNode.Flags.Untouchable)) != 0)
		{
			return;
		}
		int index = UnityEngine.Mathf.Clamp(data.m_elevation / 16, 0, m_pylonInfo.Length - 1);
		building = m_pylonInfo[index];
	}
}
