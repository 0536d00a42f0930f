using ColossalFramework;
using UnityEngine;

/// <summary>
/// Points a tutorial hint at the middle of a net segment in the world; the hint follows it on
/// screen while the segment exists.
/// </summary>
public class NetSegmentTutorialTag : IUITag
{
	private readonly ushort m_segmentID;

	public NetSegmentTutorialTag(ushort segmentID)
	{
		m_segmentID = segmentID;
	}

	public bool isRelative => true;

	public bool locationLess => false;

	public bool isDynamic => true;

	public bool isValid
	{
		get
		{
			if (m_segmentID == 0 || !Singleton<NetManager>.exists)
			{
				return false;
			}
			NetSegment.Flags flags = Singleton<NetManager>.instance.m_segments.m_buffer[m_segmentID].m_flags;
			return (flags & (NetSegment.Flags.Created | NetSegment.Flags.Deleted)) == NetSegment.Flags.Created;
		}
	}

	public Vector3 position => Singleton<NetManager>.instance.m_segments.m_buffer[m_segmentID].m_middlePosition;
}
