/*
 * Provides the road tool's snapping. RefreshHelperLines gathers every created node within 260
 * units of the cursor and turns it into guide rays: along its straight segments, their reverses,
 * and their perpendiculars. It picks the ray nearest the cursor, rounds the distance along it to
 * whole 8-unit steps, and moves to a crossing with a second nearby ray when there is one. It then
 * publishes the rays into the caller's list while holding that list's lock. SnapDirection aligns a
 * new control point with the segments at the previous node, the owning building's facing or the
 * previous direction. The static scratch lists are cleared at the start of each use, so their
 * contents last only until the next call.
 */
using System;
using System.Threading;
using ColossalFramework;
using ColossalFramework.Math;
using ColossalFramework.Globalization;
using UnityEngine;

public partial class NetTool : ToolBase
{
	[NonSerialized]
	public static FastList<NodePosition> m_nodePositionsMain = new FastList<NodePosition>();

	[NonSerialized]
	public static FastList<NodePosition> m_nodePositionsSimulation = new FastList<NodePosition>();

	[NonSerialized]
	public static FastList<HelperLine> m_helperLines = new FastList<HelperLine>();

	private static FastList<HelperDirection2> m_directionArrows = new FastList<HelperDirection2>();

	private static FastList<HelperBufferLine> m_helperLineBuffer = new FastList<HelperBufferLine>();

	/// <summary>
	/// Scratch list in RefreshHelperLines holding one entry per segment of the node being examined;
	/// it is rebuilt for every node.
	/// </summary>
	private static FastList<HelperDirection> m_primaryDirections = new FastList<HelperDirection>();

	/// <summary>
	/// Scratch list of reversed and perpendicular directions for the node being examined; its
	/// entries become extra rays after the primary ones.
	/// </summary>
	private static FastList<Vector3> m_secondaryDirections = new FastList<Vector3>();

	/// <summary>
	/// Every candidate ray found by the current RefreshHelperLines call; later passes write each
	/// ray's distance and offset back into it.
	/// </summary>
	private static FastList<HelperDirection2> m_directionBuffer = new FastList<HelperDirection2>();

	private static FastList<HelperDirection2> m_directionArrowsBuffer = new FastList<HelperDirection2>();

	public struct ControlPoint
	{
		public Vector3 m_position;

		public Vector3 m_direction;

		/// <summary>
		/// Zero when the point is not on an existing node; SnapDirection decides between moving the
		/// point and only turning its direction on this value and m_outside.
		/// </summary>
		public ushort m_node;

		public ushort m_segment;

		public float m_elevation;

		/// <summary>
		/// When set, SnapDirection leaves the position alone and only snaps the direction.
		/// </summary>
		public bool m_outside;
	}

	private struct HelperBufferLine
	{
		public HelperLine m_line;

		public HelperLineTimer m_timer;
	}

	private struct HelperDirection
	{
		public Vector3 m_direction;

		/// <summary>
		/// False for a curved segment, and for one whose far node lies within 10 units unless that
		/// node is both Middle and Moveable; such directions give no ray of their own.
		/// </summary>
		public bool m_valid;
	}

	/// <summary>
	/// A guide ray that starts at a node position and runs along m_direction.
	/// </summary>
	private struct HelperDirection2
	{
		public NetInfo m_netInfo;

		public Vector3 m_position;

		public Vector3 m_direction;

		/// <summary>
		/// XZ distance from the cursor to the ray within its clamped offset; set to -1 on the rays
		/// the snap used, which keeps them inside every later distance filter.
		/// </summary>
		public float m_distance;

		/// <summary>
		/// Distance along the ray to the point nearest the cursor, clamped to 0..240 and possibly
		/// shortened afterwards; it is the published line length.
		/// </summary>
		public float m_offset;

		/// <summary>
		/// The node id sits in the high 16 bits and a running count per node in the low bits, so
		/// each ray of one node gets a distinct id.
		/// </summary>
		public int m_id;
	}

	/// <summary>
	/// The published form of a ray: a segment from its node to its offset point, which collapses to
	/// a single point when snapping is off.
	/// </summary>
	public struct HelperLine
	{
		public NetInfo m_netInfo;

		public Line3 m_line;

		public float m_distance;

		public int m_id;
	}

	public struct HelperLineTimer
	{
		public float m_nodeTimer;

		public float m_lineTimer;
	}

	public enum Mode
	{
		[EnumPosition(0)]
		Straight = 0,
		[EnumPosition(1)]
		Curved = 1,
		[EnumPosition(2)]
		Freeform = 2,
		[EnumPosition(3)]
		Upgrade = 3
	}

	public struct NodePosition
	{
		public NetInfo m_nodeInfo;

		public Vector3 m_position;

		public Vector3 m_direction;

		public float m_minY;

		public float m_maxY;

		public float m_terrainHeight;

		public float m_elevation;

		public bool m_double;
	}

	public delegate void OnPrefabChanged(NetInfo prefab);

	/// <summary>
	/// Bit flags that combine; All sets all four bits (1+2+4+8 = 15).
	/// </summary>
	[Flags]
	public enum Snapping
	{
		None = 0,
		Angle = 1,
		Length = 2,
		Grid = 4,
		HelperLine = 8,
		All = 15
	}

	/// <summary>
	/// Builds the rays around newPoint and computes snapPos and snapDir. With no usable ray,
	/// snapPos is newPoint's position and snapDir is zero.
	/// </summary>
	private static void RefreshHelperLines(FastList<HelperLine> lines, ControlPoint oldPoint, ControlPoint newPoint, int layers, bool canSnap, out Vector3 snapPos, out Vector3 snapDir)
	{
		NetManager instance = Singleton<NetManager>.instance;
		// Search radius: nodes farther than this from the cursor in XZ give no rays.
		float num = 260f;
		m_directionBuffer.Clear();
		Vector3 position = newPoint.m_position;
		snapPos = position;
		snapDir = Vector3.zero;
		float num2 = position.x - num;
		float num3 = position.z - num;
		float num4 = position.x + num;
		float num5 = position.z + num;
		// Converts the search square to node-grid cells 64 units wide, with world 0 falling in
		// cell 135, clamped to 0..269. For example, x = 0 gives cells 130 through 139.
		int num6 = Mathf.Max((int)(num2 / 64f + 135f), 0);
		int num7 = Mathf.Max((int)(num3 / 64f + 135f), 0);
		int num8 = Mathf.Min((int)(num4 / 64f + 135f), 269);
		int num9 = Mathf.Min((int)(num5 / 64f + 135f), 269);
		// True once the cursor is at least 1 unit from the start point. Rays from nodes closer
		// than 7.5 units to the start point are then dropped, and so are rays aimed almost
		// straight at it (dot at least 0.995).
		bool flag = (newPoint.m_position - oldPoint.m_position).sqrMagnitude >= 1f;
		for (int i = num7; i <= num9; i++)
		{
			for (int j = num6; j <= num8; j++)
			{
				ushort num10 = instance.m_nodeGrid[i * NetManager.NODEGRID_RESOLUTION + j];
				int num11 = 0;
				while (num10 != 0)
				{
					NetNode.Flags flags = instance.m_nodes.m_buffer[num10].m_flags;
					// Skips the start node itself, and any node that is not created or is flagged
					// deleted.
					if (num10 != oldPoint.m_node && (flags & (NetNode.Flags.Created | NetNode.Flags.Deleted)) == NetNode.Flags.Created)
					{
						NetInfo info = instance.m_nodes.m_buffer[num10].Info;
						// Only networks whose prefab data layer bit is set in the layers mask take
						// part.
						if ((layers & (1 << (int)info.m_prefabDataLayer)) != 0)
						{
							Vector3 position2 = instance.m_nodes.m_buffer[num10].m_position;
							// The grid cells cover a square, so this keeps only nodes inside the
							// circle.
							if ((position2 - position).LengthSqrXZ() < num * num)
							{
								m_primaryDirections.Clear();
								m_secondaryDirections.Clear();
								for (int k = 0; k < 8; k++)
								{
									ushort segment = instance.m_nodes.m_buffer[num10].GetSegment(k);
									if (segment != 0)
									{
										HelperDirection item;
										item.m_direction = instance.m_segments.m_buffer[segment].GetDirection(num10);
										item.m_valid = instance.m_segments.m_buffer[segment].IsStraight();
										ushort otherNode = instance.m_segments.m_buffer[segment].GetOtherNode(num10);
										if ((instance.m_nodes.m_buffer[otherNode].m_flags & (NetNode.Flags.Middle | NetNode.Flags.Moveable)) != (NetNode.Flags.Middle | NetNode.Flags.Moveable))
										{
											Vector3 position3 = instance.m_nodes.m_buffer[otherNode].m_position;
											if ((position2 - position3).LengthSqrXZ() < 100f)
											{
												item.m_valid = false;
											}
										}
										m_primaryDirections.Add(item);
									}
								}
								HelperDirection2 item2;
								item2.m_netInfo = info;
								item2.m_position = position2;
								item2.m_distance = 0f;
								item2.m_offset = 0f;
								int num12 = num10 << 16;
								for (int l = 0; l < m_primaryDirections.m_size; l++)
								{
									Vector3 direction = m_primaryDirections.m_buffer[l].m_direction;
									// A node that is both Middle and Moveable gives only
									// perpendicular rays. Any other node adds the segment
									// direction when it is valid, and offers the reverse direction
									// whether or not it is valid.
									if ((flags & (NetNode.Flags.Middle | NetNode.Flags.Moveable)) != (NetNode.Flags.Middle | NetNode.Flags.Moveable))
									{
										if (m_primaryDirections.m_buffer[l].m_valid)
										{
											item2.m_direction = direction;
											item2.m_id = num12++;
											if (flag)
											{
												float magnitude;
												Vector3 lhs = VectorUtils.NormalizeXZ(oldPoint.m_position - position2, out magnitude);
												if (lhs.x * item2.m_direction.x + lhs.z * item2.m_direction.z < 0.995f && magnitude >= 7.5f)
												{
													m_directionBuffer.Add(item2);
												}
											}
											else
											{
												m_directionBuffer.Add(item2);
											}
										}
										TryAddSecondaryDirection(-direction);
									}
									// The two horizontal perpendiculars of the direction; they are
									// passed to TryAddSecondaryDirection, and whatever it leaves
									// in m_secondaryDirections is read below.
									TryAddSecondaryDirection(new Vector3(direction.z, 0f, 0f - direction.x));
									TryAddSecondaryDirection(new Vector3(0f - direction.z, 0f, direction.x));
								}
								for (int m = 0; m < m_secondaryDirections.m_size; m++)
								{
									item2.m_direction = m_secondaryDirections.m_buffer[m];
									item2.m_id = num12++;
									if (flag)
									{
										float magnitude2;
										Vector3 lhs2 = VectorUtils.NormalizeXZ(oldPoint.m_position - position2, out magnitude2);
										if (lhs2.x * item2.m_direction.x + lhs2.z * item2.m_direction.z < 0.995f && magnitude2 >= 7.5f)
										{
											m_directionBuffer.Add(item2);
										}
									}
									else
									{
										m_directionBuffer.Add(item2);
									}
								}
							}
						}
					}
					num10 = instance.m_nodes.m_buffer[num10].m_nextGridNode;
					// Stops after 32768 steps, so a corrupted grid chain cannot loop forever.
					if (++num11 >= 32768)
					{
						CODebugBase<LogChannel>.Error(LogChannel.Core, "Invalid list detected!\n" + Environment.StackTrace);
						break;
					}
				}
			}
		}
		// First pass: projects the cursor onto each ray. An offset behind the node clamps to 0 and
		// measures to the node; past 240 it measures to the ray's end; otherwise it is the
		// perpendicular distance. Example: node at the origin, ray along +x, cursor at (50,_,5)
		// gives offset 50 and distance 5. forward keeps the direction of the ray with the smallest
		// offset among those within 20 units.
		float num13 = 1000f;
		Vector3 forward = Vector3.forward;
		for (int n = 0; n < m_directionBuffer.m_size; n++)
		{
			HelperDirection2 helperDirection = m_directionBuffer.m_buffer[n];
			Vector3 vector = helperDirection.m_position - position;
			float num14 = (0f - helperDirection.m_direction.x) * vector.x - helperDirection.m_direction.z * vector.z;
			float num15;
			if (num14 < 0f)
			{
				num14 = 0f;
				num15 = vector.LengthXZ();
			}
			else if (num14 > 240f)
			{
				num14 = 240f;
				num15 = (helperDirection.m_position + helperDirection.m_direction * num14 - position).LengthXZ();
			}
			else
			{
				num15 = Mathf.Abs(helperDirection.m_direction.x * vector.z - helperDirection.m_direction.z * vector.x);
			}
			if (num14 < num13 && num15 < 20f)
			{
				num13 = num14;
				forward = helperDirection.m_direction;
			}
			m_directionBuffer.m_buffer[n].m_distance = num15;
			m_directionBuffer.m_buffer[n].m_offset = num14;
		}
		// Second pass over rays within 20 units: each ray's dot and cross with forward turn its
		// offset into extents behind and to either side. The value 1000 means no limit.
		float num16 = 1000f;
		float num17 = 1000f;
		float num18 = 1000f;
		for (int num19 = 0; num19 < m_directionBuffer.m_size; num19++)
		{
			HelperDirection2 helperDirection2 = m_directionBuffer.m_buffer[num19];
			if (helperDirection2.m_distance < 20f)
			{
				float num20 = helperDirection2.m_direction.x * forward.x + helperDirection2.m_direction.z * forward.z;
				float num21 = helperDirection2.m_direction.x * forward.z - helperDirection2.m_direction.z * forward.x;
				if (num20 < 0f)
				{
					num16 = Mathf.Min(num16, (0f - helperDirection2.m_offset) / num20);
				}
				if (num21 > 0f)
				{
					num17 = Mathf.Min(num17, helperDirection2.m_offset / num21);
				}
				else if (num21 < 0f)
				{
					num18 = Mathf.Min(num18, (0f - helperDirection2.m_offset) / num21);
				}
			}
		}
		float num22 = 7.5f;
		float result = 0f;
		int num23 = -1;
		// Caps each ray's offset so it does not pass the extents set by the nearby rays. With a
		// single close ray, forward is that ray, the dot is 1 and the cross is 0, so its cap
		// equals its own offset and nothing changes.
		for (int num24 = 0; num24 < m_directionBuffer.m_size; num24++)
		{
			HelperDirection2 helperDirection3 = m_directionBuffer.m_buffer[num24];
			float num25 = 1000f;
			float num26 = helperDirection3.m_direction.x * forward.x + helperDirection3.m_direction.z * forward.z;
			float num27 = helperDirection3.m_direction.x * forward.z - helperDirection3.m_direction.z * forward.x;
			if (num26 > 0f)
			{
				num25 = Mathf.Min(num25, num13 / num26);
			}
			else if (num26 < 0f)
			{
				num25 = Mathf.Min(num25, (0f - num16) / num26);
			}
			if (num27 > 0f)
			{
				num25 = Mathf.Min(num25, num17 / num27);
			}
			else if (num27 < 0f)
			{
				num25 = Mathf.Min(num25, (0f - num18) / num27);
			}
			if (helperDirection3.m_offset > num25)
			{
				float num28 = (helperDirection3.m_position + helperDirection3.m_direction * num25 - position).LengthXZ();
				helperDirection3.m_distance = num28;
				helperDirection3.m_offset = num25;
				m_directionBuffer.m_buffer[num24].m_distance = num28;
				m_directionBuffer.m_buffer[num24].m_offset = num25;
			}
			// The snap threshold starts at 7.5 and shrinks, so the closest ray wins. Its offset is
			// rounded to a multiple of 8; for example 50 becomes round(6.25)·8 = 48.
			if (canSnap && helperDirection3.m_distance < num22)
			{
				num22 = helperDirection3.m_distance;
				float num29 = (float)Mathf.RoundToInt(helperDirection3.m_offset / 8f) * 8f;
				snapPos = helperDirection3.m_position + helperDirection3.m_direction * num29;
				snapDir = helperDirection3.m_direction;
				num23 = num24;
				result = num29;
			}
		}
		// A second snap goes to the crossing with another ray within 7.5 units. That ray must not
		// be nearly parallel (|dot| below 0.995), so the chosen ray, marked -1, always fails the
		// test. The crossing nearest the cursor wins, and both rays' offsets are extended to reach
		// it.
		if (num23 != -1)
		{
			m_directionBuffer.m_buffer[num23].m_distance = -1f;
			m_directionBuffer.m_buffer[num23].m_offset = result;
			num22 = 7.5f;
			Vector3 vector2 = snapPos;
			int num30 = -1;
			float num31 = 0f;
			float num32 = 0f;
			for (int num33 = 0; num33 < m_directionBuffer.m_size; num33++)
			{
				HelperDirection2 helperDirection4 = m_directionBuffer.m_buffer[num33];
				if (!(helperDirection4.m_distance < 7.5f))
				{
					continue;
				}
				Vector3 position4 = helperDirection4.m_position + helperDirection4.m_direction * helperDirection4.m_offset;
				Vector3 direction = helperDirection4.m_direction;
				float num34 = direction.x * snapDir.x + direction.z * snapDir.z;
				if (!(Mathf.Abs(num34) < 0.995f))
				{
					continue;
				}
				Line2 line = new Line2(snapPos.XZ(), (snapPos + snapDir).XZ());
				Line2 line2 = new Line2(position4.XZ(), position4.XZ() + direction.XZ());
				// t and u are measured along the snapped line and the other ray from their start
				// points, in units of their direction vectors.
				if (line.Intersect(line2, out var t, out var u))
				{
					position4 += direction * u;
					float num35 = (position4 - position).LengthXZ();
					if (num35 < num22)
					{
						num22 = num35;
						vector2 = position4;
						num30 = num33;
						num31 = result + t;
						num32 = helperDirection4.m_offset + u;
					}
				}
			}
			if (num30 != -1)
			{
				snapPos = vector2;
				m_directionBuffer.m_buffer[num23].m_offset = num31;
				m_directionBuffer.m_buffer[num30].m_distance = -1f;
				m_directionBuffer.m_buffer[num30].m_offset = num32;
			}
		}
		// The list changes only while its monitor is held. The timed TryEnter retries until it
		// succeeds, and finally releases the lock even if filling throws.
		while (!Monitor.TryEnter(lines, SimulationManager.SYNCHRONIZE_TIMEOUT))
		{
		}
		try
		{
			lines.Clear();
			for (int num36 = 0; num36 < m_directionBuffer.m_size; num36++)
			{
				HelperDirection2 helperDirection5 = m_directionBuffer.m_buffer[num36];
				// Only rays within 200 units are published; rays marked -1 are included.
				if (!(helperDirection5.m_distance < 200f))
				{
					continue;
				}
				HelperLine item;
				item.m_netInfo = helperDirection5.m_netInfo;
				// With snapping off, each line collapses to its node point, so only the node
				// position and id are shown.
				if (canSnap)
				{
					item.m_line = new Line3(helperDirection5.m_position, helperDirection5.m_position + helperDirection5.m_direction * helperDirection5.m_offset);
				}
				else
				{
					item.m_line = new Line3(helperDirection5.m_position, helperDirection5.m_position);
				}
				item.m_distance = helperDirection5.m_distance;
				item.m_id = helperDirection5.m_id;
				lines.Add(item);
			}
		}
		finally
		{
			Monitor.Exit(lines);
		}
	}

	/// <summary>
	/// Empties the list under the same lock handshake as RefreshHelperLines.
	/// </summary>
	private static void ClearHelperLines(FastList<HelperLine> lines)
	{
		while (!Monitor.TryEnter(lines, SimulationManager.SYNCHRONIZE_TIMEOUT))
		{
		}
		try
		{
			lines.Clear();
		}
		finally
		{
			Monitor.Exit(lines);
		}
	}

	/// <summary>
	/// minDistanceSq starts as the square of the net's minimum node distance. Each candidate line
	/// closer to the cursor replaces it, so the last accepted candidate is the nearest, and the
	/// caller receives its squared offset. success reports whether anything was snapped.
	/// </summary>
	public static ControlPoint SnapDirection(ControlPoint newPoint, ControlPoint oldPoint, NetInfo info, out bool success, out float minDistanceSq)
	{
		minDistanceSq = info.GetMinNodeDistance();
		minDistanceSq *= minDistanceSq;
		ControlPoint result = newPoint;
		success = false;
		// With a start node, each attached segment's direction leaving that node is a candidate;
		// num counts these segments for the building fallback below.
		if (oldPoint.m_node != 0)
		{
			NetNode netNode = Singleton<NetManager>.instance.m_nodes.m_buffer[oldPoint.m_node];
			int num = 0;
			for (int i = 0; i < 8; i++)
			{
				ushort segment = netNode.GetSegment(i);
				if (segment == 0)
				{
					continue;
				}
				NetSegment netSegment = Singleton<NetManager>.instance.m_segments.m_buffer[segment];
				Vector3 vector = ((netSegment.m_startNode == oldPoint.m_node) ? netSegment.m_startDirection : netSegment.m_endDirection);
				vector.y = 0f;
				num++;
				// For a free cursor point, the position is moved onto the candidate line through
				// the start point when that line lies closer than the best so far. The sign of the
				// projection makes the new direction point from the start toward the cursor.
				if (newPoint.m_node == 0 && !newPoint.m_outside)
				{
					Vector3 vector2 = Line2.Offset(vector.XZ(), (oldPoint.m_position - newPoint.m_position).XZ()).X_Y();
					float sqrMagnitude = vector2.sqrMagnitude;
					if (sqrMagnitude < minDistanceSq)
					{
						vector2 = newPoint.m_position + vector2 - oldPoint.m_position;
						float num2 = vector2.x * vector.x + vector2.z * vector.z;
						result.m_position = oldPoint.m_position + vector * num2;
						// Fixed-height networks keep the cursor's height; others resample the
						// terrain at the moved XZ using the point's elevation.
						if (info.m_useFixedHeight)
						{
							result.m_position.y = newPoint.m_position.y;
						}
						else
						{
							result.m_position.y = NetSegment.SampleTerrainHeight(info, result.m_position, false, result.m_elevation);
						}
						result.m_direction = ((num2 < 0f) ? (-vector) : vector);
						minDistanceSq = sqrMagnitude;
						success = true;
					}
					// Networks that allow build angles above 89 degrees also try the perpendicular
					// (z, 0, -x) of each candidate.
					if (info.m_maxBuildAngle > 89f)
					{
						vector = new Vector3(vector.z, 0f, 0f - vector.x);
						vector2 = Line2.Offset(vector.XZ(), (oldPoint.m_position - newPoint.m_position).XZ()).X_Y();
						sqrMagnitude = vector2.sqrMagnitude;
						if (sqrMagnitude < minDistanceSq)
						{
							vector2 = newPoint.m_position + vector2 - oldPoint.m_position;
							float num3 = vector2.x * vector.x + vector2.z * vector.z;
							result.m_position = oldPoint.m_position + vector * num3;
							if (info.m_useFixedHeight)
							{
								result.m_position.y = newPoint.m_position.y;
							}
							else
							{
								result.m_position.y = NetSegment.SampleTerrainHeight(info, result.m_position, false, result.m_elevation);
							}
							result.m_direction = ((num3 < 0f) ? (-vector) : vector);
							minDistanceSq = sqrMagnitude;
							success = true;
						}
					}
					// The position was handled, so the direction-only test for this segment is
					// skipped.
					continue;
				}
				// A point on a node or outside keeps its position; its direction snaps only when
				// its dot with the candidate is beyond ±0.999, roughly within 2.6 degrees.
				float num4 = newPoint.m_direction.x * vector.x + newPoint.m_direction.z * vector.z;
				if (num4 > 0.999f)
				{
					result.m_direction = vector;
					success = true;
				}
				if (num4 < -0.999f)
				{
					result.m_direction = -vector;
					success = true;
				}
				if (info.m_maxBuildAngle > 89f)
				{
					vector = new Vector3(vector.z, 0f, 0f - vector.x);
					num4 = newPoint.m_direction.x * vector.x + newPoint.m_direction.z * vector.z;
					if (num4 > 0.999f)
					{
						result.m_direction = vector;
						success = true;
					}
					if (num4 < -0.999f)
					{
						result.m_direction = -vector;
						success = true;
					}
				}
			}
			// A segment-less untouchable node uses the facing (sin a, 0, -cos a) of the building
			// found by FindOwnerBuilding within 64 units.
			if (num == 0 && (netNode.m_flags & NetNode.Flags.Untouchable) != 0)
			{
				ushort farNodeBuilding = NetNode.FindOwnerBuilding(oldPoint.m_node, 64f);
				if (farNodeBuilding != 0)
				{
					float angle = Singleton<BuildingManager>.instance.m_buildings.m_buffer[farNodeBuilding].m_angle;
					Vector3 vector3 = new Vector3(Mathf.Sin(angle), 0f, 0f - Mathf.Cos(angle));
					if (newPoint.m_node == 0 && !newPoint.m_outside)
					{
						Vector3 vector4 = Line2.Offset(vector3.XZ(), (oldPoint.m_position - newPoint.m_position).XZ()).X_Y();
						float sqrMagnitude2 = vector4.sqrMagnitude;
						if (sqrMagnitude2 < minDistanceSq)
						{
							vector4 = newPoint.m_position + vector4 - oldPoint.m_position;
							float num5 = vector4.x * vector3.x + vector4.z * vector3.z;
							result.m_position = oldPoint.m_position + vector3 * num5;
							if (info.m_useFixedHeight)
							{
								result.m_position.y = newPoint.m_position.y;
							}
							else
							{
								result.m_position.y = NetSegment.SampleTerrainHeight(info, result.m_position, false, result.m_elevation);
							}
							result.m_direction = ((num5 < 0f) ? (-vector3) : vector3);
							minDistanceSq = sqrMagnitude2;
							success = true;
						}
						if (info.m_maxBuildAngle > 89f)
						{
							vector3 = new Vector3(vector3.z, 0f, 0f - vector3.x);
							vector4 = Line2.Offset(vector3.XZ(), (oldPoint.m_position - newPoint.m_position).XZ()).X_Y();
							sqrMagnitude2 = vector4.sqrMagnitude;
							if (sqrMagnitude2 < minDistanceSq)
							{
								vector4 = newPoint.m_position + vector4 - oldPoint.m_position;
								float num6 = vector4.x * vector3.x + vector4.z * vector3.z;
								result.m_position = oldPoint.m_position + vector3 * num6;
								if (info.m_useFixedHeight)
								{
									result.m_position.y = newPoint.m_position.y;
								}
								else
								{
									result.m_position.y = NetSegment.SampleTerrainHeight(info, result.m_position, false, result.m_elevation);
								}
								result.m_direction = ((num6 < 0f) ? (-vector3) : vector3);
								minDistanceSq = sqrMagnitude2;
								success = true;
							}
						}
						// Returns early, so the direction-only test below is not run for a free
						// cursor point.
						return result;
					}
					float num7 = newPoint.m_direction.x * vector3.x + newPoint.m_direction.z * vector3.z;
					if (num7 > 0.999f)
					{
						result.m_direction = vector3;
						success = true;
					}
					if (num7 < -0.999f)
					{
						result.m_direction = -vector3;
						success = true;
					}
					if (info.m_maxBuildAngle > 89f)
					{
						vector3 = new Vector3(vector3.z, 0f, 0f - vector3.x);
						num7 = newPoint.m_direction.x * vector3.x + newPoint.m_direction.z * vector3.z;
						if (num7 > 0.999f)
						{
							result.m_direction = vector3;
							success = true;
						}
						if (num7 < -0.999f)
						{
							result.m_direction = -vector3;
							success = true;
						}
					}
				}
			}
		}
		else if (oldPoint.m_direction.sqrMagnitude > 0.5f)
		{
			// Without a start node, the previous direction is used only when it has been set; a
			// squared length above 0.5 rules out a zero vector.
			Vector3 direction = oldPoint.m_direction;
			if (newPoint.m_node == 0 && !newPoint.m_outside)
			{
				Vector3 vector5 = Line2.Offset(direction.XZ(), (oldPoint.m_position - newPoint.m_position).XZ()).X_Y();
				float sqrMagnitude3 = vector5.sqrMagnitude;
				if (sqrMagnitude3 < minDistanceSq)
				{
					vector5 = newPoint.m_position + vector5 - oldPoint.m_position;
					float num8 = vector5.x * direction.x + vector5.z * direction.z;
					result.m_position = oldPoint.m_position + direction * num8;
					if (info.m_useFixedHeight)
					{
						result.m_position.y = newPoint.m_position.y;
					}
					else
					{
						result.m_position.y = NetSegment.SampleTerrainHeight(info, result.m_position, false, result.m_elevation);
					}
					result.m_direction = ((num8 < 0f) ? (-direction) : direction);
					minDistanceSq = sqrMagnitude3;
					success = true;
				}
				// Without a start node, the perpendicular of the start direction is also tried
				// for the cursor point when the network allows build angles close to 90 degrees.
				direction = new Vector3(direction.z, 0f, 0f - direction.x);
				vector5 = Line2.Offset(direction.XZ(), (oldPoint.m_position - newPoint.m_position).XZ()).X_Y();
				sqrMagnitude3 = vector5.sqrMagnitude;
				if (info.m_maxBuildAngle > 89f && sqrMagnitude3 < minDistanceSq)
				{
					vector5 = newPoint.m_position + vector5 - oldPoint.m_position;
					float num9 = vector5.x * direction.x + vector5.z * direction.z;
					result.m_position = oldPoint.m_position + direction * num9;
					if (info.m_useFixedHeight)
					{
						result.m_position.y = newPoint.m_position.y;
					}
					else
					{
						result.m_position.y = NetSegment.SampleTerrainHeight(info, result.m_position, false, result.m_elevation);
					}
					result.m_direction = ((num9 < 0f) ? (-direction) : direction);
					minDistanceSq = sqrMagnitude3;
					success = true;
				}
			}
			else
			{
				// Direction-only snapping against the previous direction and, when the angle limit
				// allows, its perpendicular.
				float num10 = newPoint.m_direction.x * direction.x + newPoint.m_direction.z * direction.z;
				if (num10 > 0.999f)
				{
					result.m_direction = direction;
					success = true;
				}
				if (num10 < -0.999f)
				{
					result.m_direction = -direction;
					success = true;
				}
				if (info.m_maxBuildAngle > 89f)
				{
					direction = new Vector3(direction.z, 0f, 0f - direction.x);
					num10 = newPoint.m_direction.x * direction.x + newPoint.m_direction.z * direction.z;
					if (num10 > 0.999f)
					{
						result.m_direction = direction;
						success = true;
					}
					if (num10 < -0.999f)
					{
						result.m_direction = -direction;
						success = true;
					}
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Reports the errors held in m_buildErrors; nothing is computed here.
	/// </summary>
	public override ToolErrors GetErrors()
	{
		return m_buildErrors;
	}
}
