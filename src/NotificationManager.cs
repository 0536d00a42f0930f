using System;
using ColossalFramework;
using ColossalFramework.Math;
using UnityEngine;

/// <summary>
/// Problem icons over buildings: the icons queued for this frame, and per map cell the problems
/// grouped for the zoomed-out view (25 x 25 cells, one slot per problem). It also keeps the
/// short-lived event icons (AddEvent, AddWaveEvent) that rise and fade over a few seconds.
/// </summary>
public class NotificationManager : SimulationManagerBase<NotificationManager, MonoBehaviour>, ISimulationManager, IRenderableManager
{
	public const int GROUP_RESOLUTION = 25;

	/// <summary>
	/// Seconds an event icon lasts, and how far it rises meanwhile.
	/// </summary>
	private const float EVENT_DURATION = 3f;

	private const float EVENT_RISE = 10f;

	/// <summary>
	/// A wave reaches at most this many buildings, taking this long to spread to its edge.
	/// </summary>
	private const int WAVE_MAX_BUILDINGS = 32;

	private const float WAVE_DURATION = 1f;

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
	/// The render layer of the icons in the render groups.
	/// </summary>
	[NonSerialized]
	public int m_notificationLayer;

	private readonly FastList<NotificationEvent> m_events = new FastList<NotificationEvent>();

	/// <summary>
	/// When on, icons fade with distance and are not grouped.
	/// </summary>
	public bool FadeAwayNotifications { get; set; }

	protected override void Awake()
	{
		base.Awake();
		m_notificationLayer = LayerMask.NameToLayer("Notifications");
	}

	/// <summary>
	/// An event icon of a kind at a place, from now on.
	/// </summary>
	public void AddEvent(NotificationEvent.Type type, Vector3 position, float scale)
	{
		AddEvent(type, position, scale, 0f);
	}

	private void AddEvent(NotificationEvent.Type type, Vector3 position, float scale, float delay)
	{
		NotificationEvent item = default(NotificationEvent);
		item.m_type = type;
		item.m_position = position;
		item.m_scale = scale;
		item.m_startTime = Time.time + delay;
		lock (m_events)
		{
			m_events.Add(item);
		}
	}

	/// <summary>
	/// A change of a resource (amount, signed) felt around a place: the buildings within the
	/// radius show the icon of a kind, the nearer ones first, as a wave spreading out. A change
	/// of nothing shows nothing.
	/// </summary>
	public void AddWaveEvent(Vector3 position, NotificationEvent.Type type, ImmaterialResourceManager.Resource resource, float amount, float radius)
	{
		if (amount == 0f || radius <= 0f)
		{
			return;
		}
		BuildingManager buildingManager = Singleton<BuildingManager>.instance;
		int minX = Mathf.Max((int)((position.x - radius) / 64f + 135f), 0);
		int minZ = Mathf.Max((int)((position.z - radius) / 64f + 135f), 0);
		int maxX = Mathf.Min((int)((position.x + radius) / 64f + 135f), 269);
		int maxZ = Mathf.Min((int)((position.z + radius) / 64f + 135f), 269);
		int count = 0;
		for (int z = minZ; z <= maxZ; z++)
		{
			for (int x = minX; x <= maxX; x++)
			{
				ushort building = buildingManager.m_buildingGrid[z * 270 + x];
				int guard = 0;
				while (building != 0)
				{
					Building data = buildingManager.m_buildings.m_buffer[building];
					float distance = VectorUtils.LengthXZ(data.m_position - position);
					BuildingInfo info = data.Info;
					if (distance < radius && (object)info != null && (data.m_flags & (Building.Flags.Created | Building.Flags.Deleted | Building.Flags.Hidden)) == Building.Flags.Created)
					{
						Vector3 iconPosition = data.m_position;
						iconPosition.y += Mathf.Max(5f, info.m_size.y);
						AddEvent(type, iconPosition, 1f, WAVE_DURATION * distance / radius);
						if (++count >= WAVE_MAX_BUILDINGS)
						{
							return;
						}
					}
					building = data.m_nextGridBuilding;
					if (++guard >= 49152)
					{
						CODebugBase<LogChannel>.Error(LogChannel.Core, "Invalid list detected!\n" + Environment.StackTrace);
						break;
					}
				}
			}
		}
	}

	/// <summary>
	/// The event icons of the frame are queued, rising and fading with their age; those past
	/// their time are dropped.
	/// </summary>
	protected override void BeginRenderingImpl(RenderManager.CameraInfo cameraInfo)
	{
		float now = Time.time;
		lock (m_events)
		{
			int kept = 0;
			for (int i = 0; i < m_events.m_size; i++)
			{
				NotificationEvent item = m_events.m_buffer[i];
				float age = now - item.m_startTime;
				if (age >= EVENT_DURATION)
				{
					continue;
				}
				m_events.m_buffer[kept++] = item;
				if (age >= 0f)
				{
					float t = age / EVENT_DURATION;
					Vector3 position = item.m_position + new Vector3(0f, EVENT_RISE * t, 0f);
					NotificationEvent.RenderInstance(cameraInfo, item.m_type, position, item.m_scale, 1f - t);
				}
			}
			m_events.m_size = kept;
		}
	}

	/// <summary>
	/// The icons queued this frame are drawn far to near, then the queue empties.
	/// </summary>
	protected override void EndRenderingImpl(RenderManager.CameraInfo cameraInfo)
	{
		lock (m_bufferedItems)
		{
			if (m_bufferedItems.m_size == 0)
			{
				return;
			}
			Array.Sort(m_bufferedItems.m_buffer, 0, m_bufferedItems.m_size, FarFirst.Instance);
			m_drawCallData.m_batchedCalls++;
			m_bufferedItems.Clear();
		}
	}

	private sealed class FarFirst : System.Collections.Generic.IComparer<BufferedItem>
	{
		public static readonly FarFirst Instance = new FarFirst();

		public int Compare(BufferedItem a, BufferedItem b)
		{
			return b.m_distanceSqr.CompareTo(a.m_distanceSqr);
		}
	}
}
