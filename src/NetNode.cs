/*
 * Counts lanes, recomputes bounds and refreshes the state of one network node, reading its
 * attached segments from the NetManager segment buffer. Each method walks the same eight segment
 * slots returned by GetSegment and skips slot value 0. UpdateBounds stores the box in m_bounds,
 * and UpdateNode reads that box to choose the terrain area it refreshes. Most methods return at
 * once when m_flags is None; CheckHeightOffset instead relies on Info being set.
 */
using ColossalFramework;
using System;
using UnityEngine;

public partial struct NetNode
{
	/// <summary>
	/// Adds lane counts from every attached segment except ignoreSegment into the caller's ref
	/// counters, so callers must zero them first.
	/// </summary>
	public void CountLanes(ushort nodeID, ushort ignoreSegment, NetInfo.Direction directions, NetInfo.LaneType laneTypes, VehicleInfo.VehicleType vehicleTypes, VehicleInfo.VehicleCategory vehicleCategories, Vector3 direction, bool strictCheck, ref int left, ref int forward, ref int right, ref int left2, ref int forward2, ref int right2)
	{
		if (this.m_flags == NetNode.Flags.None)
		{
			return;
		}
		NetManager instance = Singleton<NetManager>.instance;
		for (int i = 0; i < 8; i++)
		{
			ushort segment = this.GetSegment(i);
			if (segment != 0 && segment != ignoreSegment)
			{
				NetInfo.Direction segmentDirections = directions;
				// The segment counts directions from its start node, so for a segment ending here
				// Forward and Backward swap. Any other direction value passes through unchanged.
				if (instance.m_segments.m_buffer[(int)segment].m_endNode == nodeID)
				{
					if (segmentDirections == NetInfo.Direction.Forward)
					{
						segmentDirections = NetInfo.Direction.Backward;
					}
					else if (segmentDirections == NetInfo.Direction.Backward)
					{
						segmentDirections = NetInfo.Direction.Forward;
					}
				}
				instance.m_segments.m_buffer[(int)segment].CountLanes(segment, segmentDirections, laneTypes, vehicleTypes, vehicleCategories, direction, strictCheck, ref left, ref forward, ref right, ref left2, ref forward2, ref right2);
			}
		}
	}

	public void UpdateLaneConnection(ushort nodeID)
	{
		if (this.m_flags == NetNode.Flags.None)
		{
			return;
		}
		NetInfo info = this.Info;
		info.m_netAI.UpdateLaneConnection(nodeID, ref this);
	}

	public void UpdateBounds(ushort nodeID)
	{
		if (this.m_flags != NetNode.Flags.None)
		{
			NetInfo info = this.Info;
			if (info == null)
			{
				return;
			}
			// Base box: half-width square around the node in XZ, min/max height in Y. The Junction
			// and End branches extend or replace it; with no shape flag this box is stored as is.
			Vector3 min = this.m_position + new Vector3(-info.m_halfWidth, info.m_minHeight, -info.m_halfWidth);
			Vector3 max = this.m_position + new Vector3(info.m_halfWidth, info.m_maxHeight, info.m_halfWidth);
			if ((this.m_flags & NetNode.Flags.Junction) != NetNode.Flags.None)
			{
				for (int i = 0; i < 8; i++)
				{
					ushort segment = this.GetSegment(i);
					if (segment != 0)
					{
                        NetSegment netSegment = Singleton<NetManager>.instance.m_segments.m_buffer[(int)segment];
						if (netSegment.Info != null)
						{
							Vector3 cornerPos = Vector3.zero;
							Vector3 cornerDir = Vector3.zero;
							Vector3 otherCornerPos = Vector3.zero;
							Vector3 otherCornerDir = Vector3.zero;
							// Direction of this segment as seen from this node, taken from
							// whichever end touches nodeID.
							Vector3 segmentDir = (nodeID != netSegment.m_startNode) ? netSegment.m_endDirection : netSegment.m_startDirection;
							// Starts below every possible score, so any valid other segment gets
							// chosen.
							float bestDot = -4f;
							ushort bestSegment = 0;
							for (int j = 0; j < 8; j++)
							{
								ushort otherSegment = this.GetSegment(j);
								if (otherSegment != 0 && otherSegment != segment)
								{
                                    NetSegment otherNetSegment = Singleton<NetManager>.instance.m_segments.m_buffer[(int)otherSegment];
									if (otherNetSegment.Info != null)
									{
										Vector3 otherDir = (nodeID != otherNetSegment.m_startNode) ? otherNetSegment.m_endDirection : otherNetSegment.m_startDirection;
										float dot = segmentDir.x * otherDir.x + segmentDir.z * otherDir.z;
										// The sign of the XZ cross product splits neighbours into
										// two sides. Neighbours on the negative side keep their
										// dot in [-1, 1]. The rest are mapped to -2 - dot in [-3,
										// -1], so they rank below all negative-side ones, and
										// among them the most opposite wins. Example: segmentDir
										// (1,0,0) against (0,0,-1) gives cross -1, score 0;
										// against (0,0,1) it gives cross 1, score -2, so (0,0,-1)
										// is picked.
										if (otherDir.z * segmentDir.x - otherDir.x * segmentDir.z < 0f)
										{
											if (dot > bestDot)
											{
												bestDot = dot;
												bestSegment = otherSegment;
											}
										}
										else
										{
											dot = -2f - dot;
											if (dot > bestDot)
											{
												bestDot = dot;
												bestSegment = otherSegment;
											}
										}
									}
								}
							}
							bool startNode = netSegment.m_startNode == nodeID;
						    bool smooth;
							// Corner on one side of this segment, later joined by a curve to the
							// opposite-side corner (last bool true) of the chosen neighbour.
							netSegment.CalculateCorner(segment, true, startNode, false, out cornerPos, out cornerDir, out smooth);
							if (bestSegment != 0)
							{
                                NetSegment bestNetSegment = Singleton<NetManager>.instance.m_segments.m_buffer[(int)bestSegment];
								startNode = (bestNetSegment.m_startNode == nodeID);
								bestNetSegment.CalculateCorner(bestSegment, true, startNode, true, out otherCornerPos, out otherCornerDir, out smooth);
							}
							Vector3 middlePos1;
							Vector3 middlePos2;
							// Corner directions are negated so the curve runs between the corners.
							// The corners and its two middle points are merged into the box.
							NetSegment.CalculateMiddlePoints(cornerPos, -cornerDir, otherCornerPos, -otherCornerDir, true, true, out middlePos1, out middlePos2);
							min = Vector3.Min(min, Vector3.Min(Vector3.Min(cornerPos, middlePos1), Vector3.Min(middlePos2, otherCornerPos)));
							max = Vector3.Max(max, Vector3.Max(Vector3.Max(cornerPos, middlePos1), Vector3.Max(middlePos2, otherCornerPos)));
						}
					}
				}
			}
			else if ((this.m_flags & NetNode.Flags.Bend) != NetNode.Flags.None)
			{
				Vector3 startPosA = Vector3.zero;
				Vector3 startPosB = Vector3.zero;
				Vector3 endPosA = Vector3.zero;
				Vector3 endPosB = Vector3.zero;
				Vector3 startDirA = Vector3.zero;
				Vector3 startDirB = Vector3.zero;
				Vector3 endDirA = Vector3.zero;
				Vector3 endDirB = Vector3.zero;
				int segmentCount = 0;
				for (int k = 0; k < 8; k++)
				{
					ushort segment = this.GetSegment(k);
					if (segment != 0)
					{
                        NetSegment netSegment = Singleton<NetManager>.instance.m_segments.m_buffer[(int)segment];
						if (netSegment.Info != null)
						{
							bool startNode = netSegment.m_startNode == nodeID;
						    bool smooth;
							// The first valid segment supplies the start corners. Each later one
							// overwrites the end corners, so the last one wins. For the end, the
							// corner sides are swapped so that side A pairs with side A.
							if (++segmentCount == 1)
							{
								netSegment.CalculateCorner(segment, true, startNode, false, out startPosA, out startDirA, out smooth);
								netSegment.CalculateCorner(segment, true, startNode, true, out startPosB, out startDirB, out smooth);
							}
							else
							{
								netSegment.CalculateCorner(segment, true, startNode, true, out endPosA, out endDirA, out smooth);
								netSegment.CalculateCorner(segment, true, startNode, false, out endPosB, out endDirB, out smooth);
							}
						}
					}
				}
				Vector3 middlePosA1;
				Vector3 middlePosA2;
				NetSegment.CalculateMiddlePoints(startPosA, -startDirA, endPosA, -endDirA, true, true, out middlePosA1, out middlePosA2);
				Vector3 middlePosB1;
				Vector3 middlePosB2;
				NetSegment.CalculateMiddlePoints(startPosB, -startDirB, endPosB, -endDirB, true, true, out middlePosB1, out middlePosB2);
				// Unlike the junction branch, this replaces the base box instead of extending it.
				min = Vector3.Min(Vector3.Min(Vector3.Min(startPosA, startPosB), Vector3.Min(middlePosA1, middlePosB1)), Vector3.Min(Vector3.Min(middlePosA2, middlePosB2), Vector3.Min(endPosA, endPosB)));
				max = Vector3.Max(Vector3.Max(Vector3.Max(startPosA, startPosB), Vector3.Max(middlePosA1, middlePosB1)), Vector3.Max(Vector3.Max(middlePosA2, middlePosB2), Vector3.Max(endPosA, endPosB)));
			}
			else if ((this.m_flags & NetNode.Flags.End) != NetNode.Flags.None)
			{
				Vector3 startPosA = Vector3.zero;
				Vector3 startPosB = Vector3.zero;
				Vector3 endPosA = Vector3.zero;
				Vector3 endPosB = Vector3.zero;
				Vector3 startDirA = Vector3.zero;
				Vector3 startDirB = Vector3.zero;
				Vector3 endDirA = Vector3.zero;
				Vector3 endDirB = Vector3.zero;
				// Only the last non-empty slot's corners remain. The end corners are the start
				// corners with sides swapped, so the cap runs from one side back round to the
				// other.
				for (int l = 0; l < 8; l++)
				{
					ushort segment = this.GetSegment(l);
					if (segment != 0)
					{
                        NetSegment netSegment = Singleton<NetManager>.instance.m_segments.m_buffer[(int)segment];
						bool startNode = netSegment.m_startNode == nodeID;
					    bool smooth;
						netSegment.CalculateCorner(segment, true, startNode, false, out startPosA, out startDirA, out smooth);
						netSegment.CalculateCorner(segment, true, startNode, true, out startPosB, out startDirB, out smooth);
						endPosA = startPosB;
						endPosB = startPosA;
						endDirA = startDirB;
						endDirB = startDirA;
					}
				}
				// Example: an end radius of 6 gives 8. The A points lie that far back along each
				// corner direction and the B points that far forward, and all of them bound the
				// cap.
				float endRadius = info.m_netAI.GetEndRadius() * 1.3333334f;
				Vector3 middlePosA1 = startPosA - startDirA * endRadius;
				Vector3 middlePosA2 = endPosA - endDirA * endRadius;
				Vector3 middlePosB1 = startPosB + startDirB * endRadius;
				Vector3 middlePosB2 = endPosB + endDirB * endRadius;
				min = Vector3.Min(Vector3.Min(Vector3.Min(startPosA, startPosB), Vector3.Min(middlePosA1, middlePosB1)), Vector3.Min(Vector3.Min(middlePosA2, middlePosB2), Vector3.Min(endPosA, endPosB)));
				max = Vector3.Max(Vector3.Max(Vector3.Max(startPosA, startPosB), Vector3.Max(middlePosA1, middlePosB1)), Vector3.Max(Vector3.Max(middlePosA2, middlePosB2), Vector3.Max(endPosA, endPosB)));
			}
			this.m_bounds.SetMinMax(min, max);
		}
	}

	public void UpdateNode(ushort nodeID)
	{
		if (this.m_flags == NetNode.Flags.None)
		{
			return;
		}
		NetInfo info = this.Info;
		if (info == null)
		{
			return;
		}
		// The first boolean passed on groups the height-changing options and the second groups the
		// surface options. The area is the XZ extent of m_bounds as last stored, so stale bounds
		// refresh the wrong area.
		if (info.m_flattenTerrain || info.m_lowerTerrain || info.m_netAI.RaiseTerrain() || info.m_createPavement || info.m_createGravel || info.m_createRuining || info.m_clipTerrain)
		{
			TerrainModify.UpdateArea(this.m_bounds.min.x, this.m_bounds.min.z, this.m_bounds.max.x, this.m_bounds.max.z, info.m_flattenTerrain || info.m_lowerTerrain || info.m_netAI.RaiseTerrain(), info.m_createPavement || info.m_createGravel || info.m_createRuining || info.m_clipTerrain, false);
		}
		info.m_netAI.UpdateNode(nodeID, ref this);
	}

	/// <summary>
	/// Lacks the m_flags check the public methods have; it returns only when Info is null.
	/// </summary>
	private void CheckHeightOffset(ushort nodeID)
	{
		NetManager instance = Singleton<NetManager>.instance;
		NetInfo info = this.Info;
		if (info == null)
		{
			return;
		}
		// Detail mapping must exist at this node and at the far node of every attached segment;
		// one missing position clears it.
		bool hasDetailMapping = Singleton<TerrainManager>.instance.HasDetailMapping(this.m_position);
		for (int i = 0; i < 8; i++)
		{
			ushort segment = this.GetSegment(i);
			if (segment != 0)
			{
				ushort startNode = instance.m_segments.m_buffer[(int)segment].m_startNode;
				ushort endNode = instance.m_segments.m_buffer[(int)segment].m_endNode;
				if (startNode == nodeID)
				{
					Vector3 position = instance.m_nodes.m_buffer[(int)endNode].m_position;
					// This node is the segment's start, so its other end is endNode.
					hasDetailMapping = (hasDetailMapping && Singleton<TerrainManager>.instance.HasDetailMapping(position));
				}
				else
				{
					Vector3 position2 = instance.m_nodes.m_buffer[(int)startNode].m_position;
					hasDetailMapping = (hasDetailMapping && Singleton<TerrainManager>.instance.HasDetailMapping(position2));
				}
			}
		}
		// The offset becomes 0 when mapping exists everywhere or the net does not require surface
		// maps, otherwise 64.
		byte heightOffset = (byte)((hasDetailMapping || !info.m_requireSurfaceMaps) ? 0 : 64);
		// Work below runs only when the offset changes, so repeated calls with an unchanged result
		// cost only the checks above.
		if (heightOffset != this.m_heightOffset)
		{
			this.m_heightOffset = heightOffset;
            BuildingInfo buildingInfo;
            float buildingHeight;
            // The building is fetched again after the new offset is stored, so the AI sees the
            // updated node.
            info.m_netAI.GetNodeBuilding(nodeID, ref this, out buildingInfo, out buildingHeight);
		    BuildingInfo prefab = buildingInfo;
			UpdateBuilding(nodeID, prefab, buildingHeight);
			instance.UpdateNodeFlags(nodeID);
			instance.UpdateNodeRenderer(nodeID, true);
			for (int j = 0; j < 8; j++)
			{
				ushort segment2 = this.GetSegment(j);
				if (segment2 != 0)
				{
					// Attached segments are refreshed after the node, updating their lanes, flags
					// and renderers.
					instance.m_segments.m_buffer[(int)segment2].UpdateLanes(segment2, false);
					instance.UpdateSegmentFlags(segment2);
					instance.UpdateSegmentRenderer(segment2, true);
				}
			}
		}
	}
}
