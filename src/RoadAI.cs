/*
 * Picks which form of a road asset to build (ground, elevated, bridge, slope, tunnel, or an
 * outside-connection form), lays out zoning blocks along new segments, and adds road-specific
 * checks when placing and upgrading. While building, GetInfo chooses the form and
 * CheckBuildPosition adds error flags on top of the base result. CreateSegment runs the base setup
 * and then calls CreateZoneBlocks when zoning is on. SegmentLoaded patches segments from older
 * saves. UpdateSegmentFlags rebuilds the stop flags from the segment's lanes each time it runs,
 * and GenerateName picks a localized name pattern.
 */
using ColossalFramework;
using ColossalFramework.Globalization;
using ColossalFramework.Math;
using System;
using UnityEngine;
using System.Runtime.CompilerServices;

public class RoadAI : RoadBaseAI
{
	/// <summary>
	/// When true, CreateSegment lays zoning blocks, CheckBuildPosition also checks zone limits, and
	/// GenerateName uses the street, avenue or road patterns.
	/// </summary>
	[CustomizableProperty("Enable Zoning", "Properties")]
	public bool m_enableZoning;
	/// <summary>
	/// Alternative forms used by GetInfo. Any of them may be null, and then that form is skipped;
	/// GetElevationLimits, SupportUnderground and CanUpgradeTo also change with which ones are set.
	/// </summary>
	public NetInfo m_elevatedInfo;
	public NetInfo m_bridgeInfo;
	public NetInfo m_slopeInfo;
	public NetInfo m_tunnelInfo;
	/// <summary>
	/// Forms for segments that touch an outside connection. GetInfo returns them when incoming or
	/// outgoing is set, and SegmentLoaded moves older edge segments onto them.
	/// </summary>
	public NetInfo m_connectedInfo;
	public NetInfo m_connectedElevatedInfo;

	public override void GetPlacementInfoMode(out InfoManager.InfoMode mode, out InfoManager.SubInfoMode subMode, float elevation)
	{
		// Below -8 the placement counts as underground. This is the same threshold GetInfo uses to
		// switch to the tunnel and slope forms.
		if (elevation < -8f)
		{
			mode = InfoManager.InfoMode.Underground;
			subMode = InfoManager.SubInfoMode.Default;
		}
		else
		{
			mode = InfoManager.InfoMode.None;
			subMode = InfoManager.SubInfoMode.Default;
		}
	}

	public override void CreateSegment(ushort segmentID, ref NetSegment data)
	{
		// Base setup runs first, and zone blocks are added only after it, with their ids written
		// into data's block fields.
		base.CreateSegment(segmentID, ref data);
		if (this.m_enableZoning)
		{
			this.CreateZoneBlocks(segmentID, ref data);
		}
	}

	public override void SegmentLoaded(ushort segmentID, ref NetSegment data, uint version)
	{
		base.SegmentLoaded(segmentID, ref data, version);
		// For saves older than this version, existing zone blocks get Distance reset to the half
		// width rounded, with a minimum of 8. For example, half width 6 gives 8 and half width 12
		// gives 12. A block id of 0 means that side has no block, so it is skipped.
		if (version < 110017u)
		{
			ZoneManager zoneManager = Singleton<ZoneManager>.instance;
			int distance = Mathf.RoundToInt(Mathf.Max(8f, this.m_info.m_halfWidth));
			if (data.m_blockStartLeft != 0)
			{
				zoneManager.m_blocks.m_buffer[(int)data.m_blockStartLeft].Distance = distance;
			}
			if (data.m_blockStartRight != 0)
			{
				zoneManager.m_blocks.m_buffer[(int)data.m_blockStartRight].Distance = distance;
			}
			if (data.m_blockEndLeft != 0)
			{
				zoneManager.m_blocks.m_buffer[(int)data.m_blockEndLeft].Distance = distance;
			}
			if (data.m_blockEndRight != 0)
			{
				zoneManager.m_blocks.m_buffer[(int)data.m_blockEndRight].Distance = distance;
			}
		}
		// For saves older than this version, a segment with either node flagged Outside is moved
		// onto a connected form. It gets the elevated one if its current AI is RoadBridgeAI. The
		// segment and its lanes are then refreshed so the new layout applies.
		if (version < 113009u)
		{
			NetManager instance = Singleton<NetManager>.instance;
			if ((instance.m_nodes.m_buffer[(int)data.m_startNode].m_flags & NetNode.Flags.Outside) != NetNode.Flags.None || (instance.m_nodes.m_buffer[(int)data.m_endNode].m_flags & NetNode.Flags.Outside) != NetNode.Flags.None)
			{
				NetInfo info = instance.m_segments.m_buffer[(int)segmentID].Info;
				if (info != null)
				{
					NetInfo netInfo = (info.m_netAI is RoadBridgeAI) ? this.m_connectedElevatedInfo : this.m_connectedInfo;
					if (netInfo != null)
					{
						instance.m_segments.m_buffer[(int)segmentID].Info = netInfo;
						instance.UpdateSegment(segmentID);
						this.UpdateLanes(segmentID, ref data, false);
					}
				}
			}
		}
	}

	public override void GetElevationLimits(out int min, out int max)
	{
		// Tunnel depth (minimum -3) is offered only when a tunnel form exists and the tool mode
		// overlaps GameAndAsset. Height up to 5 is offered when an elevated or bridge form exists;
		// otherwise the road stays at 0.
		min = ((this.m_tunnelInfo != null && (Singleton<ToolManager>.instance.m_properties.m_mode & ItemClass.Availability.GameAndAsset) != ItemClass.Availability.None) ? -3 : 0);
		max = ((this.m_elevatedInfo != null || this.m_bridgeInfo != null) ? 5 : 0);
	}

	/// <summary>
	/// Picks a form in a fixed order: outside connection, tunnel, slope, bridge, elevated, then the
	/// base info. Errors are combined with OR, so flags set earlier stay set even when a form is
	/// still returned. Example: with maxElevation 30, a straight length of 60 and a bridge form
	/// that needs no double segments, the bridge is returned. At length 40 the bridge test fails
	/// and the elevated form is returned.
	/// </summary>
	public override NetInfo GetInfo(float minElevation, float maxElevation, float length, bool incoming, bool outgoing, bool curved, bool enableDouble, ref ToolBase.ToolErrors errors)
	{
		if (incoming || outgoing)
		{
			int num;
			int num2;
			Singleton<BuildingManager>.instance.CalculateOutsideConnectionCount(this.m_info.m_class.m_service, this.m_info.m_class.m_subService, out num, out num2);
			// The first count is tested for incoming and the second for outgoing. Four or more
			// flags TooManyConnections, but a connected form is still returned.
			if ((incoming && num >= 4) || (outgoing && num2 >= 4))
			{
				errors |= ToolBase.ToolErrors.TooManyConnections;
			}
			if (this.m_connectedElevatedInfo != null && maxElevation > 0.1f)
			{
				return this.m_connectedElevatedInfo;
			}
			if (this.m_connectedInfo != null)
			{
				return this.m_connectedInfo;
			}
		}
		// Anything above 255 is flagged even though a form is still chosen below.
		if (maxElevation > 255f)
		{
			errors |= ToolBase.ToolErrors.HeightTooHigh;
		}
		if ((Singleton<ToolManager>.instance.m_properties.m_mode & ItemClass.Availability.GameAndAsset) != ItemClass.Availability.None)
		{
			// Tunnel needs the whole span below -8 (maxElevation), while slope needs only its
			// lowest point below -8. A segment that is only partly underground therefore becomes a
			// slope.
			if (this.m_tunnelInfo != null && maxElevation < -8f)
			{
				return this.m_tunnelInfo;
			}
			if (this.m_slopeInfo != null && minElevation < -8f)
			{
				return this.m_slopeInfo;
			}
		}
		// A bridge needs height over 25, length over 45 and a straight segment. If its AI requires
		// double segments, enableDouble must also be set.
		if (this.m_bridgeInfo != null && maxElevation > 25f && length > 45f && !curved && (enableDouble || !this.m_bridgeInfo.m_netAI.RequireDoubleSegments()))
		{
			return this.m_bridgeInfo;
		}
		if (this.m_elevatedInfo != null && maxElevation > 0.1f)
		{
			return this.m_elevatedInfo;
		}
		// The ground fallback allows up to 8 above terrain. Higher than that, with no elevated
		// form, is flagged but the base info is still returned.
		if (maxElevation > 8f)
		{
			errors |= ToolBase.ToolErrors.HeightTooHigh;
		}
		return this.m_info;
	}

	public override float GetNodeInfoPriority(ushort segmentID, ref NetSegment data)
	{
		// Priority grows with half width. The same 1000 is added for every road, so ordering
		// between roads depends on width alone.
		return this.m_info.m_halfWidth + 1000f;
	}

	public override bool DisplayTempSegment()
	{
		return false;
	}

	public override bool SupportUnderground()
	{
		return this.m_tunnelInfo != null && (Singleton<ToolManager>.instance.m_properties.m_mode & ItemClass.Availability.GameAndAsset) != ItemClass.Availability.None;
	}

	public override void UpdateSegmentFlags(ushort segmentID, ref NetSegment data)
	{
		base.UpdateSegmentFlags(segmentID, ref data);
		// The mask leaves out the four stop flags and any other bit not listed. Stops are then
		// rebuilt fresh from the lanes below, so removed stops disappear.
		NetSegment.Flags flags = data.m_flags & (NetSegment.Flags.Created | NetSegment.Flags.Deleted | NetSegment.Flags.Original | NetSegment.Flags.Collapsed | NetSegment.Flags.Invert | NetSegment.Flags.Untouchable | NetSegment.Flags.End | NetSegment.Flags.Bend | NetSegment.Flags.WaitingPath | NetSegment.Flags.PathFailed | NetSegment.Flags.PathLength | NetSegment.Flags.AccessFailed | NetSegment.Flags.TrafficStart | NetSegment.Flags.TrafficEnd | NetSegment.Flags.CrossingStart | NetSegment.Flags.CrossingEnd | NetSegment.Flags.HeavyBan | NetSegment.Flags.Blocked | NetSegment.Flags.Flooded | NetSegment.Flags.BikeBan | NetSegment.Flags.CarBan | NetSegment.Flags.AsymForward | NetSegment.Flags.AsymBackward | NetSegment.Flags.CustomName | NetSegment.Flags.NameVisible1 | NetSegment.Flags.NameVisible2 | NetSegment.Flags.YieldStart | NetSegment.Flags.YieldEnd);
		if (this.m_info.m_lanes != null)
		{
			NetManager instance = Singleton<NetManager>.instance;
			// Invert swaps the segment's left and right, so the lane side test below is flipped by
			// comparing against this flag.
			bool flag = (data.m_flags & NetSegment.Flags.Invert) != NetSegment.Flags.None;
			uint num = instance.m_segments.m_buffer[(int)segmentID].m_lanes;
			// Walks the lane info array and the segment's linked lane list together. The list ends
			// at id 0, which stops the loop early if the list is shorter than the array.
			for (int i = 0; i < this.m_info.m_lanes.Length; i++)
			{
				if (num == 0u)
				{
					break;
				}
				NetLane.Flags flags2 = (NetLane.Flags)instance.m_lanes.m_buffer[num].m_flags;
				if ((flags2 & NetLane.Flags.Stop) != NetLane.Flags.None)
				{
					// A negative lane position means left unless the segment is inverted. Example:
					// position -4 without Invert gives StopLeft; with Invert it gives StopRight.
					if ((this.m_info.m_lanes[i].m_position < 0f) != flag)
					{
						flags |= NetSegment.Flags.StopLeft;
					}
					else
					{
						flags |= NetSegment.Flags.StopRight;
					}
				}
				else if ((flags2 & NetLane.Flags.Stop2) != NetLane.Flags.None)
				{
					// A lane that has both Stop and Stop2 adds only the first kind, because of the
					// else branch.
					if ((this.m_info.m_lanes[i].m_position < 0f) != flag)
					{
						flags |= NetSegment.Flags.StopLeft2;
					}
					else
					{
						flags |= NetSegment.Flags.StopRight2;
					}
				}
				num = instance.m_lanes.m_buffer[num].m_nextLane;
			}
		}
		// Assigned once at the end, so the masked bits plus the new stop bits replace the old
		// flags together.
		data.m_flags = flags;
	}

	/// <summary>
	/// Places up to four zone blocks (start or end, on the left or right) and writes their ids into
	/// data's block fields. Straight and curved segments use separate layouts. The Randomizer is
	/// seeded with the segment id, so each segment gets the same sequence. The block depth passed
	/// as width is the half width rounded, with a minimum of 8.
	/// </summary>
	public void CreateZoneBlocks(ushort segment, ref NetSegment data)
	{
		NetManager instance = Singleton<NetManager>.instance;
		Randomizer randomizer = new Randomizer((int)segment);
		Vector3 position = instance.m_nodes.m_buffer[(int)data.m_startNode].m_position;
		Vector3 position2 = instance.m_nodes.m_buffer[(int)data.m_endNode].m_position;
		Vector3 startDirection = data.m_startDirection;
		Vector3 endDirection = data.m_endDirection;
		// XZ dot product of the two end directions; it chooses the curved sub-layout and its trim
		// points below.
		float num = startDirection.x * endDirection.x + startDirection.z * endDirection.z;
		bool flag = !NetSegment.IsStraight(position, startDirection, position2, endDirection);
		// a is the sideways offset from the node line and num2 the 32-unit shift away from the
		// road. Both are negated when the curve turns the other way.
		float a = Mathf.Max(8f, this.m_info.m_halfWidth);
		float num2 = 32f;
		int width = Mathf.RoundToInt(a);
		if (flag)
		{
			float num3 = VectorUtils.LengthXZ(position2 - position);
			// A positive XZ cross product mirrors both offsets, so the first pass below fills the
			// right-side fields instead of the left.
			bool flag2 = startDirection.x * endDirection.z - startDirection.z * endDirection.x > 0f;
			// Curves with nodes more than 50 apart, or with a dot below -0.8, get both a start and
			// an end block on the first side. Otherwise the first side gets only a start block.
			bool flag3 = num < -0.8f || num3 > 50f;
			if (flag2)
			{
				a = -a;
				num2 = -num2;
			}
			// Shifts both ends sideways by a to get a parallel curve on the first side.
			Vector3 vector = position - new Vector3(startDirection.z, 0f, -startDirection.x) * a;
			Vector3 vector2 = position2 + new Vector3(endDirection.z, 0f, -endDirection.x) * a;
			Vector3 vector3;
			Vector3 vector4;
			NetSegment.CalculateMiddlePoints(vector, startDirection, vector2, endDirection, true, true, out vector3, out vector4);
			if (flag3)
			{
				// Trims the offset curve's ends and splits it in the middle. Example: dot 0 trims
				// at t 0.04 and 0.96 and leaves a middle gap from 0.44 to 0.56. Below -0.9 the
				// half-gap equals the end trim.
				float num4 = num * 0.025f + 0.04f;
				float num5 = num * 0.025f + 0.06f;
				if (num < -0.9f)
				{
					num5 = num4;
				}
				Bezier3 b = new Bezier3(vector, vector3, vector4, vector2);
				vector = b.Position(num4);
				vector3 = b.Position(0.5f - num5);
				vector4 = b.Position(0.5f + num5);
				vector2 = b.Position(1f - num4);
			}
			else
			{
				Bezier3 b2 = new Bezier3(vector, vector3, vector4, vector2);
				// Short curve: a single chord from t 0.14 to 0.86 holds the only block on this
				// side.
				vector3 = b2.Position(0.86f);
				vector = b2.Position(0.14f);
			}
			float num6;
			Vector3 normalized = VectorUtils.NormalizeXZ(vector3 - vector, out num6);
			// Block length in 8-unit cells; the +0.01 absorbs float error. Example: a chord of
			// 63.95 gives 8 cells.
			int num7 = Mathf.FloorToInt(num6 / 8f + 0.01f);
			// Places the block along the chord. With 8 cells this is just half the chord; each
			// missing cell moves it by 4, with the sign set by the turn. Example: chord 40, not
			// mirrored, gives 5 cells and distance 20 + (5-8)*(-4) = 32.
			float distance = num6 * 0.5f + (float)(num7 - 8) * (flag2 ? 4f : -4f);
			// Zero cells (a chord shorter than about 8) creates no block and leaves that field
			// untouched.
			if (num7 != 0)
			{
				float angle = (!flag2) ? Mathf.Atan2(normalized.x, -normalized.z) : Mathf.Atan2(-normalized.x, normalized.z);
				// Block origin is the point at distance along the chord, moved num2 across it,
				// away from the road.
				Vector3 position3 = vector + new Vector3(normalized.x * distance - normalized.z * num2, 0f, normalized.z * distance + normalized.x * num2);
				if (flag2)
				{
					Singleton<ZoneManager>.instance.CreateBlock(out data.m_blockStartRight, ref randomizer, segment, position3, angle, num7, width, data.m_buildIndex);
				}
				else
				{
					Singleton<ZoneManager>.instance.CreateBlock(out data.m_blockStartLeft, ref randomizer, segment, position3, angle, num7, width, data.m_buildIndex);
				}
			}
			if (flag3)
			{
				normalized = VectorUtils.NormalizeXZ(vector2 - vector4, out num6);
				num7 = Mathf.FloorToInt(num6 / 8f + 0.01f);
				distance = num6 * 0.5f + (float)(num7 - 8) * (flag2 ? 4f : -4f);
				if (num7 != 0)
				{
					float angle2 = (!flag2) ? Mathf.Atan2(normalized.x, -normalized.z) : Mathf.Atan2(-normalized.x, normalized.z);
					Vector3 position4 = vector4 + new Vector3(normalized.x * distance - normalized.z * num2, 0f, normalized.z * distance + normalized.x * num2);
					if (flag2)
					{
						// End blocks use buildIndex + 1, while start blocks use buildIndex.
						Singleton<ZoneManager>.instance.CreateBlock(out data.m_blockEndRight, ref randomizer, segment, position4, angle2, num7, width, data.m_buildIndex + 1u);
					}
					else
					{
						Singleton<ZoneManager>.instance.CreateBlock(out data.m_blockEndLeft, ref randomizer, segment, position4, angle2, num7, width, data.m_buildIndex + 1u);
					}
				}
			}
			// Second side: the ends are offset the opposite way, and this curve is always cut into
			// a start and an end block at its midpoint.
			Vector3 vector5 = position + new Vector3(startDirection.z, 0f, -startDirection.x) * a;
			Vector3 vector6 = position2 - new Vector3(endDirection.z, 0f, -endDirection.x) * a;
			Vector3 vector7;
			Vector3 vector8;
			NetSegment.CalculateMiddlePoints(vector5, startDirection, vector6, endDirection, true, true, out vector7, out vector8);
			Bezier3 b3 = new Bezier3(vector5, vector7, vector8, vector6);
			Vector3 vector9 = b3.Position(0.5f);
			Vector3 vector10 = b3.Position(0.25f);
			// Adjusts the quarter points against the end-to-middle lines. They then serve as two
			// straight edges; the intersections below pull the ends in and move the midpoint to
			// where the edges cross.
			vector10 = Line2.Offset(VectorUtils.XZ(vector5), VectorUtils.XZ(vector9), VectorUtils.XZ(vector10));
			Vector3 vector11 = b3.Position(0.75f);
			vector11 = Line2.Offset(VectorUtils.XZ(vector6), VectorUtils.XZ(vector9), VectorUtils.XZ(vector11));
			Vector3 vector12 = vector5;
			Vector3 vector13 = vector6;
			float a2;
			float u;
			// a2 is the parameter on the node-to-offset-end line, so the end slides along that
			// line to the crossing point.
			if (Line2.Intersect(VectorUtils.XZ(position), VectorUtils.XZ(vector5), VectorUtils.XZ(vector12 - vector10), VectorUtils.XZ(vector9 - vector10), out a2, out u))
			{
				vector5 = position + (vector5 - position) * a2;
			}
			if (Line2.Intersect(VectorUtils.XZ(position2), VectorUtils.XZ(vector6), VectorUtils.XZ(vector13 - vector11), VectorUtils.XZ(vector9 - vector11), out a2, out u))
			{
				vector6 = position2 + (vector6 - position2) * a2;
			}
			if (Line2.Intersect(VectorUtils.XZ(vector12 - vector10), VectorUtils.XZ(vector9 - vector10), VectorUtils.XZ(vector13 - vector11), VectorUtils.XZ(vector9 - vector11), out a2, out u))
			{
				vector9 = vector12 - vector10 + (vector9 - vector12) * a2;
			}
			float num8;
			Vector3 normalized2 = VectorUtils.NormalizeXZ(vector9 - vector5, out num8);
			int num9 = Mathf.FloorToInt(num8 / 8f + 0.01f);
			// The sign is the reverse of the first pass, because this side mirrors it.
			float distance2 = num8 * 0.5f + (float)(num9 - 8) * ((!flag2) ? 4f : -4f);
			if (num9 != 0)
			{
				float angle3 = flag2 ? Mathf.Atan2(normalized2.x, -normalized2.z) : Mathf.Atan2(-normalized2.x, normalized2.z);
				// The perpendicular shift also uses the opposite sign from the first pass, so
				// these blocks sit away from the road on their own side.
				Vector3 position5 = vector5 + new Vector3(normalized2.x * distance2 + normalized2.z * num2, 0f, normalized2.z * distance2 - normalized2.x * num2);
				if (flag2)
				{
					Singleton<ZoneManager>.instance.CreateBlock(out data.m_blockStartLeft, ref randomizer, segment, position5, angle3, num9, width, data.m_buildIndex);
				}
				else
				{
					Singleton<ZoneManager>.instance.CreateBlock(out data.m_blockStartRight, ref randomizer, segment, position5, angle3, num9, width, data.m_buildIndex);
				}
			}
			normalized2 = VectorUtils.NormalizeXZ(vector6 - vector9, out num8);
			num9 = Mathf.FloorToInt(num8 / 8f + 0.01f);
			distance2 = num8 * 0.5f + (float)(num9 - 8) * ((!flag2) ? 4f : -4f);
			if (num9 != 0)
			{
				float angle4 = flag2 ? Mathf.Atan2(normalized2.x, -normalized2.z) : Mathf.Atan2(-normalized2.x, normalized2.z);
				Vector3 position6 = vector9 + new Vector3(normalized2.x * distance2 + normalized2.z * num2, 0f, normalized2.z * distance2 - normalized2.x * num2);
				if (flag2)
				{
					Singleton<ZoneManager>.instance.CreateBlock(out data.m_blockEndLeft, ref randomizer, segment, position6, angle4, num9, width, data.m_buildIndex + 1u);
				}
				else
				{
					Singleton<ZoneManager>.instance.CreateBlock(out data.m_blockEndRight, ref randomizer, segment, position6, angle4, num9, width, data.m_buildIndex + 1u);
				}
			}
		}
		else
		{
			// Straight case: the 32 depth is folded into a so that blocks start beyond the road
			// edge.
			a += num2;
			Vector2 vector13 = new Vector2(position2.x - position.x, position2.z - position.z);
			float magnitude = vector13.magnitude;
			// Cell count along the segment, with 0.1 of tolerance. Up to 8 cells, one start pair
			// covers everything; beyond that the cells split between start and end. Example:
			// length 100 gives 12 cells, 6 at the start and 6 at the end; 13 cells gives 7 and 6.
			int num10 = Mathf.FloorToInt(magnitude / 8f + 0.1f);
			int num11 = (num10 <= 8) ? num10 : (num10 + 1 >> 1);
			int num12 = (num10 <= 8) ? 0 : (num10 >> 1);
			if (num11 > 0)
			{
				float angle5 = Mathf.Atan2(startDirection.x, -startDirection.z);
				// Left block origin is 32 along the start direction and a to one side.
				Vector3 position7 = position + new Vector3(startDirection.x * 32f - startDirection.z * a, 0f, startDirection.z * 32f + startDirection.x * a);
				Singleton<ZoneManager>.instance.CreateBlock(out data.m_blockStartLeft, ref randomizer, segment, position7, angle5, num11, width, data.m_buildIndex);
				// Right block origin is (cells-4)*8 along on the other side, rotated by pi so it
				// faces the other way. Example: 6 cells gives 16.
				position7 = position + new Vector3(startDirection.x * (float)(num11 - 4) * 8f + startDirection.z * a, 0f, startDirection.z * (float)(num11 - 4) * 8f - startDirection.x * a);
				Singleton<ZoneManager>.instance.CreateBlock(out data.m_blockStartRight, ref randomizer, segment, position7, angle5 + 3.1415927f, num11, width, data.m_buildIndex);
			}
			if (num12 > 0)
			{
				// Length left over beyond whole cells, added to the end offsets. It can be
				// slightly negative when the 0.1 tolerance rounded the count up.
				float num13 = magnitude - (float)num10 * 8f;
				float angle6 = Mathf.Atan2(endDirection.x, -endDirection.z);
				Vector3 position8 = position2 + new Vector3(endDirection.x * (32f + num13) - endDirection.z * a, 0f, endDirection.z * (32f + num13) + endDirection.x * a);
				Singleton<ZoneManager>.instance.CreateBlock(out data.m_blockEndLeft, ref randomizer, segment, position8, angle6, num12, width, data.m_buildIndex + 1u);
				position8 = position2 + new Vector3(endDirection.x * ((float)(num12 - 4) * 8f + num13) + endDirection.z * a, 0f, endDirection.z * ((float)(num12 - 4) * 8f + num13) - endDirection.x * a);
				Singleton<ZoneManager>.instance.CreateBlock(out data.m_blockEndRight, ref randomizer, segment, position8, angle6 + 3.1415927f, num12, width, data.m_buildIndex + 1u);
			}
		}
	}

	/// <summary>
	/// Adds road-specific errors on top of the base result, but only when test is true; otherwise
	/// the base result is returned unchanged.
	/// </summary>
	public override ToolBase.ToolErrors CheckBuildPosition(bool test, bool visualize, bool overlay, bool autofix, ref NetTool.ControlPoint startPoint, ref NetTool.ControlPoint middlePoint, ref NetTool.ControlPoint endPoint, out BuildingInfo ownerBuilding, out Vector3 ownerPosition, out Vector3 ownerDirection, out int productionRate)
	{
		ToolBase.ToolErrors toolErrors = base.CheckBuildPosition(test, visualize, overlay, autofix, ref startPoint, ref middlePoint, ref endPoint, out ownerBuilding, out ownerPosition, out ownerDirection, out productionRate);
		if (test)
		{
			NetManager instance = Singleton<NetManager>.instance;
			ushort segment = middlePoint.m_segment;
			// The middle segment is ignored when it is also the start or end segment. Id 0 then
			// means there is nothing to upgrade.
			if (startPoint.m_segment == segment || endPoint.m_segment == segment)
			{
				segment = 0;
			}
			if (segment != 0)
			{
				NetInfo info = instance.m_segments.m_buffer[(int)segment].Info;
				// A middle segment that is not collapsed and already uses one of this road's own
				// forms cannot be upgraded to this road.
				if ((Singleton<NetManager>.instance.m_segments.m_buffer[(int)segment].m_flags & NetSegment.Flags.Collapsed) == NetSegment.Flags.None)
				{
					if (this.m_elevatedInfo == info)
					{
						toolErrors |= ToolBase.ToolErrors.CannotUpgrade;
					}
					if (this.m_bridgeInfo == info)
					{
						toolErrors |= ToolBase.ToolErrors.CannotUpgrade;
					}
					if (this.m_tunnelInfo == info)
					{
						toolErrors |= ToolBase.ToolErrors.CannotUpgrade;
					}
					if (this.m_slopeInfo == info)
					{
						toolErrors |= ToolBase.ToolErrors.CannotUpgrade;
					}
				}
				// An underground segment needs this road to support underground, whether or not it
				// is collapsed.
				if (info.m_netAI.IsUnderground() && !this.SupportUnderground())
				{
					toolErrors |= ToolBase.ToolErrors.CannotUpgrade;
				}
			}
			// Tram roads may not meet metro, train or trolleybus networks at either end. At a
			// node, all 8 segment slots are checked and empty slots (0) are skipped. A road
			// carrying both trams and trolleybuses runs both blocks of checks.
			if ((this.m_info.m_vehicleTypes & VehicleInfo.VehicleType.Tram) != VehicleInfo.VehicleType.None)
			{
				if (startPoint.m_node != 0)
				{
					for (int i = 0; i < 8; i++)
					{
						ushort segment2 = instance.m_nodes.m_buffer[(int)startPoint.m_node].GetSegment(i);
						if (segment2 != 0)
						{
							NetInfo info2 = instance.m_segments.m_buffer[(int)segment2].Info;
							if ((info2.m_vehicleTypes & (VehicleInfo.VehicleType.Metro | VehicleInfo.VehicleType.Train | VehicleInfo.VehicleType.Trolleybus)) != VehicleInfo.VehicleType.None)
							{
								toolErrors |= ToolBase.ToolErrors.CannotCrossTrack;
							}
						}
					}
				}
				else if (startPoint.m_segment != 0)
				{
					NetInfo info3 = instance.m_segments.m_buffer[(int)startPoint.m_segment].Info;
					if ((info3.m_vehicleTypes & (VehicleInfo.VehicleType.Metro | VehicleInfo.VehicleType.Train | VehicleInfo.VehicleType.Trolleybus)) != VehicleInfo.VehicleType.None)
					{
						toolErrors |= ToolBase.ToolErrors.CannotCrossTrack;
					}
				}
				if (endPoint.m_node != 0)
				{
					for (int j = 0; j < 8; j++)
					{
						ushort segment3 = instance.m_nodes.m_buffer[(int)endPoint.m_node].GetSegment(j);
						if (segment3 != 0)
						{
							NetInfo info4 = instance.m_segments.m_buffer[(int)segment3].Info;
							if ((info4.m_vehicleTypes & (VehicleInfo.VehicleType.Metro | VehicleInfo.VehicleType.Train | VehicleInfo.VehicleType.Trolleybus)) != VehicleInfo.VehicleType.None)
							{
								toolErrors |= ToolBase.ToolErrors.CannotCrossTrack;
							}
						}
					}
				}
				else if (endPoint.m_segment != 0)
				{
					NetInfo info5 = instance.m_segments.m_buffer[(int)endPoint.m_segment].Info;
					if ((info5.m_vehicleTypes & (VehicleInfo.VehicleType.Metro | VehicleInfo.VehicleType.Train | VehicleInfo.VehicleType.Trolleybus)) != VehicleInfo.VehicleType.None)
					{
						toolErrors |= ToolBase.ToolErrors.CannotCrossTrack;
					}
				}
			}
			// Trolleybus roads are refused where train or tram networks meet either end.
			if ((this.m_info.m_vehicleTypes & VehicleInfo.VehicleType.Trolleybus) != VehicleInfo.VehicleType.None)
			{
				if (startPoint.m_node != 0)
				{
					for (int k = 0; k < 8; k++)
					{
						ushort segment4 = instance.m_nodes.m_buffer[(int)startPoint.m_node].GetSegment(k);
						if (segment4 != 0)
						{
							NetInfo info6 = instance.m_segments.m_buffer[(int)segment4].Info;
							if ((info6.m_vehicleTypes & (VehicleInfo.VehicleType.Train | VehicleInfo.VehicleType.Tram)) != VehicleInfo.VehicleType.None)
							{
								toolErrors |= ToolBase.ToolErrors.CannotCrossTrack;
							}
						}
					}
				}
				else if (startPoint.m_segment != 0)
				{
					NetInfo info7 = instance.m_segments.m_buffer[(int)startPoint.m_segment].Info;
					if ((info7.m_vehicleTypes & (VehicleInfo.VehicleType.Train | VehicleInfo.VehicleType.Tram)) != VehicleInfo.VehicleType.None)
					{
						toolErrors |= ToolBase.ToolErrors.CannotCrossTrack;
					}
				}
				if (endPoint.m_node != 0)
				{
					for (int l = 0; l < 8; l++)
					{
						ushort segment5 = instance.m_nodes.m_buffer[(int)endPoint.m_node].GetSegment(l);
						if (segment5 != 0)
						{
							NetInfo info8 = instance.m_segments.m_buffer[(int)segment5].Info;
							if ((info8.m_vehicleTypes & (VehicleInfo.VehicleType.Train | VehicleInfo.VehicleType.Tram)) != VehicleInfo.VehicleType.None)
							{
								toolErrors |= ToolBase.ToolErrors.CannotCrossTrack;
							}
						}
					}
				}
				else if (endPoint.m_segment != 0)
				{
					NetInfo info9 = instance.m_segments.m_buffer[(int)endPoint.m_segment].Info;
					if ((info9.m_vehicleTypes & (VehicleInfo.VehicleType.Train | VehicleInfo.VehicleType.Tram)) != VehicleInfo.VehicleType.None)
					{
						toolErrors |= ToolBase.ToolErrors.CannotCrossTrack;
					}
				}
			}
			// Only roads that create zones are held to the zone manager's object limit.
			if (this.m_enableZoning && !Singleton<ZoneManager>.instance.CheckLimits())
			{
				toolErrors |= ToolBase.ToolErrors.TooManyObjects;
			}
		}
		return toolErrors;
	}

	public override bool CanUpgradeTo(NetInfo info)
	{
		// Matches the middle-segment checks in CheckBuildPosition: this road's own forms are
		// refused, and an underground road can only move to one that supports underground.
		// Everything else goes to the base check.
		if (this.m_elevatedInfo == info)
		{
			return false;
		}
		if (this.m_bridgeInfo == info)
		{
			return false;
		}
		if (this.m_tunnelInfo == info)
		{
			return false;
		}
		if (this.m_slopeInfo == info)
		{
			return false;
		}
		if (this.IsUnderground() && !info.m_netAI.SupportUnderground())
		{
			return false;
		}
		return base.CanUpgradeTo(info);
	}

	public override float GetMinCornerOffset(ushort segmentID, ref NetSegment segmentData, ushort nodeID, ref NetNode nodeData)
	{
		// At nodes with three or more segments, the counts from CountRoads can widen the corner.
		// Example: neighbour half widths 8 and 12, end radius 8, pavement 3 and half width 8 give
		// b = 8 - 3/8*8 + 1 = 6, and an offset of max(16, m_minCornerOffset).
		if (nodeData.CountSegments() >= 3)
		{
			int num;
			int num2;
			int num3;
			int num4;
			int num5;
			this.CountRoads(nodeID, ref nodeData, out num, out num2, out num3, out num4, out num5);
			if (num3 >= 2 && num - num4 == 1)
			{
				ushort segment;
				ushort segment2;
				segmentData.GetLeftAndRightSegments(nodeID, out segment, out segment2);
				float halfWidth = Singleton<NetManager>.instance.m_segments.m_buffer[(int)segment].Info.m_halfWidth;
				float halfWidth2 = Singleton<NetManager>.instance.m_segments.m_buffer[(int)segment2].Info.m_halfWidth;
				float endRadius = this.GetEndRadius();
				float b = endRadius - segmentData.Info.m_pavementWidth / segmentData.Info.m_halfWidth * endRadius + 1f;
				return Mathf.Max((halfWidth + halfWidth2) * 0.5f + b, this.m_info.m_minCornerOffset);
			}
		}
		return base.GetMinCornerOffset(segmentID, ref segmentData, nodeID, ref nodeData);
	}

	public override string GenerateName(ushort segmentID, ref NetSegment data)
	{
		// Seeded by m_nameSeed, so the same seed always gives the same pattern choice and street
		// name.
		Randomizer r = new Randomizer((int)data.m_nameSeed);
		string format = null;
		// Zoned car roads: gravel gives ROAD, half width 12 or more gives AVENUE, and anything
		// else gives STREET. Unzoned roads under highway rules: two-way gives ROAD, and one-way
		// with 2 or more lanes gives HIGHWAY. All other cases stay null and return an empty name.
		if ((this.m_info.m_vehicleTypes & VehicleInfo.VehicleType.Car) != VehicleInfo.VehicleType.None)
		{
			if (this.m_enableZoning)
			{
				if ((this.m_info.m_setVehicleFlags & Vehicle.Flags.OnGravel) != Vehicle.Flags.None)
				{
					format = "ROAD_NAME_PATTERN";
				}
				else if (this.m_info.m_halfWidth >= 12f)
				{
					format = "AVENUE_NAME_PATTERN";
				}
				else
				{
					format = "STREET_NAME_PATTERN";
				}
			}
			else if (this.m_highwayRules)
			{
				if (this.m_info.m_hasForwardVehicleLanes && this.m_info.m_hasBackwardVehicleLanes)
				{
					format = "ROAD_NAME_PATTERN";
				}
				else if (this.m_info.m_forwardVehicleLaneCount >= 2 || this.m_info.m_backwardVehicleLaneCount >= 2)
				{
					format = "HIGHWAY_NAME_PATTERN";
				}
			}
		}
		if (format == null)
		{
			return string.Empty;
		}
		// Picks one of the localized variants of the pattern at random and formats the generated
		// street name into it.
		uint num = Locale.Count(format);
		string format2 = Locale.Get(format, r.Int32(num));
		string arg = this.GenerateStreetName(ref r);
		return StringUtils.SafeFormat(format2, arg);
	}
}
