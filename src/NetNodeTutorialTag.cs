using ColossalFramework;
using UnityEngine;

/// <summary>
/// Points a tutorial hint at a net node in the world; the hint follows the node on screen while it
/// exists.
/// </summary>
public class NetNodeTutorialTag : IUITag
{
	private readonly ushort m_nodeID;

	public NetNodeTutorialTag(ushort nodeID)
	{
		m_nodeID = nodeID;
	}

	public bool isRelative => true;

	public bool locationLess => false;

	public bool isDynamic => true;

	public bool isValid
	{
		get
		{
			if (m_nodeID == 0 || !Singleton<NetManager>.exists)
			{
				return false;
			}
			NetNode.Flags flags = Singleton<NetManager>.instance.m_nodes.m_buffer[m_nodeID].m_flags;
			return (flags & (NetNode.Flags.Created | NetNode.Flags.Deleted)) == NetNode.Flags.Created;
		}
	}

	public Vector3 position => Singleton<NetManager>.instance.m_nodes.m_buffer[m_nodeID].m_position;
}
