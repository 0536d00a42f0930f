using ColossalFramework;
using UnityEngine;

/// <summary>
/// Problem icons over buildings: the icons queued for this frame, and per map cell the problems
/// grouped for the zoomed-out view (25 x 25 cells, one slot per problem).
/// </summary>
public class NotificationManager : Singleton<NotificationManager>
{
	public const int GROUP_RESOLUTION = 25;

	/// <summary>
	/// One icon to draw: position (w is scale), fade parameters, distance for sorting, and its
	/// slot in the icon atlas.
	/// </summary>
	public struct BufferedItem
	{
		public Vector4 m_position;

		public Vector4 m_params;

		public float m_distanceSqr;

		public int m_regionIndex;
	}

	/// <summary>
	/// Problems of one kind gathered in one cell.
	/// </summary>
	public struct GroupData
	{
		public Notification.ProblemStruct m_problems;

		public float m_size;

		public Vector3 m_minPos;

		public Vector3 m_maxPos;
	}

	public FastList<BufferedItem> m_bufferedItems = new FastList<BufferedItem>();

	public GroupData[] m_groupData = new GroupData[GROUP_RESOLUTION * GROUP_RESOLUTION * Notification.ProblemCount];

	/// <summary>
	/// When on, icons fade with distance and are not grouped.
	/// </summary>
	public bool FadeAwayNotifications { get; set; }
}
