/*
 * Tests, previews or builds a chain of network nodes and segments that runs from a start point
 * through a middle control point to an end point. The flags pick the job: test gathers tool errors
 * and cost without changing the world, visualize draws preview nodes, segments and node buildings,
 * and the remaining case creates nodes, segments and buildings and spends money. The control
 * points are turned into nodeBuffer entries with evenly spaced positions, elevations and per-node
 * NetInfo variants. Those entries are then reworked so that runs needing double segments pair up,
 * and are walked segment by segment for collision quads, cost and creation. When the middle point
 * lies on an existing segment that neither end shares, the call is an upgrade: it is priced
 * against the old segment and, when building, copies that segment's flags, names and marks and
 * releases it.
 */
using System;
using ColossalFramework;
using ColossalFramework.DataBinding;
using ColossalFramework.Globalization;
using ColossalFramework.IO;
using ColossalFramework.Math;
using ColossalFramework.Packaging;
using ColossalFramework.Plugins;
using ColossalFramework.Threading;
using ICities;
using UnityEngine;

public partial class NetTool : ToolBase {

    /// <summary>
    /// Returns the accumulated tool errors. firstNode and lastNode are the start and end point node
    /// IDs after the call; these are newly created nodes in build mode, and may be 0 in test or
    /// preview. segment is set to 0 first, and each CreateSegment call then overwrites it, so it
    /// ends as the last segment that was attempted. cost is the running net cost, and the finally
    /// block clamps it to at least 0. nodeBuffer is cleared and refilled with segmentCount + 1
    /// entries, and their m_nodeInfo references are nulled before returning. maxSegments of 0
    /// yields only a start node.
    /// </summary>
    public static ToolBase.ToolErrors CreateNode(
        NetInfo info, NetTool.ControlPoint startPoint, NetTool.ControlPoint middlePoint,
        NetTool.ControlPoint endPoint, FastList<NetTool.NodePosition> nodeBuffer, int maxSegments,
        bool test, bool testEnds, bool visualize, bool autoFix, bool needMoney, bool invert,
        bool switchDir, ushort relocateBuildingID, out ushort firstNode, out ushort lastNode,
        out ushort segment, out int cost, out int productionRate)
    {
        ushort upgradeSegment = middlePoint.m_segment; // Segment being upgraded
        NetInfo secondarySegmentInfo = null; // To save original upgrade segment info
        // When either end lies on the same segment as the middle point, the drag begins or ends on
        // that segment rather than spanning it, so the call is handled as a fresh build instead of
        // an upgrade.
        if (startPoint.m_segment == upgradeSegment || endPoint.m_segment == upgradeSegment)
        {
            upgradeSegment = 0;
        }

        // Fresh builds stamp the first segment with the current global build index. Upgrades
        // replace it with the old segment's index, and after each created segment it is refreshed
        // from the incremented global counter.
        uint buildIndex = (uint)ColossalFramework.Singleton<SimulationManager>.instance.m_currentBuildIndex;
        // These are the defaults for a fresh build: no inversion beyond the caller's flag,
        // smoothing at both ends, and no yield flags, name seed, custom name or adjusted mark. The
        // upgrade branch overwrites them with the replaced segment's state so that the new
        // segments inherit it.
        bool invertSegment = invert;
        bool smoothStart = true;
        bool smoothEnd = true;
        bool hasSecondarySegment = false;
        NetSegment.Flags yieldFlags = NetSegment.Flags.None;
        ushort nameSeed = 0;
        string customName = null;
        bool adjusted = false;
        // Upgrades set autoFix to false before calling CheckBuildPosition. The caller's value is
        // kept here because every GetInfo-versus-fixed-info decision later tests originalAutoFix,
        // so variant selection still runs for upgrades.
        bool originalAutoFix = autoFix;
        if (upgradeSegment != 0)
        {
            // hasSecondarySegment is later handed to every node-level GetInfo call.
            hasSecondarySegment = (DefaultTool.FindSecondarySegment(upgradeSegment) != 0);
            // An upgrade replaces exactly one segment, so at most one segment is laid. A caller's
            // 0 stays 0.
            maxSegments = Mathf.Min(1, maxSegments);
            // The upgrade is priced as a difference: cost starts at minus the old segment's
            // construction cost over the same endpoints, and the new segments are added on top.
            // For example, an old price of 800 and a new price of 1000 give a net cost of 200.
            cost = -ColossalFramework.Singleton<NetManager>.instance.m_segments.m_buffer[(int)upgradeSegment].Info.m_netAI.GetConstructionCost(startPoint.m_position, endPoint.m_position, startPoint.m_elevation, endPoint.m_elevation);
            NetSegment.Flags segmentFlags = ColossalFramework.Singleton<NetManager>.instance.m_segments.m_buffer[(int)upgradeSegment].m_flags;
            // A collapsed segment only offsets half its price. With the numbers above, -400 + 1000
            // leaves 600 to pay.
            if ((segmentFlags & NetSegment.Flags.Collapsed) != 0)
            {
                cost /= 2;
            }
            buildIndex = ColossalFramework.Singleton<NetManager>.instance.m_segments.m_buffer[(int)upgradeSegment].m_buildIndex;
            // Each end is smoothed only when its existing node carries the Middle flag. These
            // flags shape every CalculateMiddlePoints call below.
            smoothStart = ((ColossalFramework.Singleton<NetManager>.instance.m_nodes.m_buffer[(int)startPoint.m_node].m_flags & NetNode.Flags.Middle) != 0);
            smoothEnd = ((ColossalFramework.Singleton<NetManager>.instance.m_nodes.m_buffer[(int)endPoint.m_node].m_flags & NetNode.Flags.Middle) != 0);
            autoFix = false;
            // Rebuilding a collapsed segment always restores its own NetInfo and ignores a
            // direction switch. A plain direction switch also keeps the old NetInfo but flips the
            // inversion, so the result is the same road type with its direction reversed.
            if ((segmentFlags & NetSegment.Flags.Collapsed) != 0)
            {
                info = ColossalFramework.Singleton<NetManager>.instance.m_segments.m_buffer[(int)upgradeSegment].Info;
                switchDir = false;
            }
            else if (switchDir)
            {
                invertSegment = !invertSegment;
                info = ColossalFramework.Singleton<NetManager>.instance.m_segments.m_buffer[(int)upgradeSegment].Info;
            }
            // Only a real build captures the old segment's state and releases it. In test and
            // preview the segment stays, so upgradeSegment remains nonzero and the upgrade-only
            // paths stay active: the lane-count check, the relaxed collision ignore rules and
            // CanCreateSegment's upgrade argument.
            if (!test && !visualize)
            {
                // XOR-ing with the old Invert flag makes the new segment keep the old segment's
                // stored orientation on top of any switchDir flip.
                if ((segmentFlags & NetSegment.Flags.Invert) != 0)
                {
                    invertSegment = !invertSegment;
                }
                yieldFlags = (segmentFlags & (NetSegment.Flags.YieldStart | NetSegment.Flags.YieldEnd));
                if ((segmentFlags & NetSegment.Flags.CustomName) != 0)
                {
                    InstanceID segmentID = InstanceID.Empty;
                    segmentID.NetSegment = upgradeSegment;
                    customName = ColossalFramework.Singleton<InstanceManager>.instance.GetName(segmentID);
                }
                // m_adjustedSegments is a bit set holding 64 segment IDs per ulong. The word is ID
                // >> 6, and because C# masks a ulong shift count to 6 bits, the bit is ID & 63.
                // For example, segment 130 maps to word 2, bit 2.
                if ((ColossalFramework.Singleton<NetManager>.instance.m_adjustedSegments[(int)(upgradeSegment >> 6)] & 1uL << (int)upgradeSegment) != 0uL)
                {
                    adjusted = true;
                }
                nameSeed = ColossalFramework.Singleton<NetManager>.instance.m_segments.m_buffer[(int)upgradeSegment].m_nameSeed;
                if ((segmentFlags & NetSegment.Flags.Collapsed) != 0)
                {
                    // Rebuilding a collapsed segment deactivates both m_roadDestroyed entries on
                    // NetManager before the segment is released.
                    ColossalFramework.Singleton<NetManager>.instance.m_roadDestroyed.Deactivate();
                    ColossalFramework.Singleton<NetManager>.instance.m_roadDestroyed2.Deactivate();
                }
                secondarySegmentInfo = ColossalFramework.Singleton<NetManager>.instance.m_segments.m_buffer[(int)upgradeSegment].Info; // this is the segment we are replacing!
                // The old segment is released before anything new is created. Zeroing
                // upgradeSegment afterwards makes every later step treat the build as fresh, with
                // endpoints that are now ordinary nodes.
                ColossalFramework.Singleton<NetManager>.instance.ReleaseSegment(upgradeSegment, true);
                upgradeSegment = 0;
            }
        }
        else
        {
            // When auto-fixing on a map whose metadata sets m_invertTraffic, a fresh segment's
            // direction is flipped.
            if (autoFix && ColossalFramework.Singleton<SimulationManager>.instance.m_metaData.m_invertTraffic == SimulationMetaData.MetaBool.True)
            {
                invertSegment = !invertSegment;
            }
            cost = 0;
        }
        ToolController properties = ColossalFramework.Singleton<ToolManager>.instance.m_properties;
        ulong[] segmentCollisions = null;
        ulong[] buildingCollisions = null;
        ToolBase.ToolErrors toolErrors = ToolBase.ToolErrors.None;
        // Collision sets exist only for testing or building. A pure preview skips them, and the
        // finally block ends collision gathering under the same condition, so Begin and End always
        // pair up.
        if (test || !visualize)
        {
            properties.BeginColliding(out segmentCollisions, out buildingCollisions);
        }
        try
        {
            ushort nodeBuilding = 0;
            BuildingInfo buildingInfo;
            Vector3 pos;
            Vector3 forward;
            // A direction-switch upgrade in test or preview skips CheckBuildPosition entirely. It
            // fails as CannotUpgrade when forward and backward vehicle lane counts match, because
            // reversing such a road changes nothing.
            if (upgradeSegment != 0 && switchDir)
            {
                buildingInfo = null;
                pos = Vector3.zero;
                forward = Vector3.forward;
                productionRate = 0;
                if (info.m_forwardVehicleLaneCount == info.m_backwardVehicleLaneCount)
                {
                    toolErrors |= ToolBase.ToolErrors.CannotUpgrade;
                }
            }
            else
            {
                // CheckBuildPosition may adjust all three control points through ref. It can also
                // return a building to place at pos facing forward, together with a production
                // rate.
                toolErrors |= info.m_netAI.CheckBuildPosition(test, visualize, false, autoFix, ref startPoint, ref middlePoint, ref endPoint, out buildingInfo, out pos, out forward, out productionRate);
            }

            if (test)
            {
                // direction leaves the start and direction2 is the end direction reversed, so each
                // points out of the road at its own end. A dot product of 0.8 or more in XZ means
                // the two are within about 37 degrees of each other, which means the curve turns
                // back on itself by roughly 143 degrees or more.
                Vector3 direction = middlePoint.m_direction;
                Vector3 direction2 = -endPoint.m_direction;
                if (maxSegments != 0 && upgradeSegment == 0 && direction.x * direction2.x + direction.z * direction2.z >= 0.8f)
                {
                    toolErrors |= ToolBase.ToolErrors.InvalidShape;
                }
                // Connection checks apply only when segments will be laid. An existing node must
                // accept another segment in the given direction, and a point on an existing
                // segment must allow a new node there. Either end failing adds ObjectCollision.
                if (maxSegments != 0 && !CheckStartAndEnd(upgradeSegment, startPoint.m_segment, startPoint.m_node, endPoint.m_segment, endPoint.m_node, segmentCollisions))
                {
                    toolErrors |= ToolBase.ToolErrors.ObjectCollision;
                }
                if (startPoint.m_node != 0)
                {
                    if (maxSegments != 0 && !CanAddSegment(startPoint.m_node, direction, segmentCollisions, upgradeSegment))
                    {
                        toolErrors |= ToolBase.ToolErrors.ObjectCollision;
                    }
                }
                else if (startPoint.m_segment != 0 && !CanAddNode(startPoint.m_segment, startPoint.m_position, direction, maxSegments != 0, segmentCollisions))
                {
                    toolErrors |= ToolBase.ToolErrors.ObjectCollision;
                }
                if (endPoint.m_node != 0)
                {
                    if (maxSegments != 0 && !CanAddSegment(endPoint.m_node, direction2, segmentCollisions, upgradeSegment))
                    {
                        toolErrors |= ToolBase.ToolErrors.ObjectCollision;
                    }
                }
                else if (endPoint.m_segment != 0 && !CanAddNode(endPoint.m_segment, endPoint.m_position, direction2, maxSegments != 0, segmentCollisions))
                {
                    toolErrors |= ToolBase.ToolErrors.ObjectCollision;
                }
                // CheckLimits failing means the network object pools cannot take more, reported as
                // TooManyObjects.
                if (!(ColossalFramework.Singleton<NetManager>.instance.CheckLimits()))
                {
                    toolErrors |= ToolBase.ToolErrors.TooManyObjects;
                }
            }
            // The building returned by CheckBuildPosition is drawn in preview, collision-tested in
            // test, and otherwise created. Its ID in nodeBuilding is later used to attach the new
            // nodes and segments to it.
            if (buildingInfo != null)
            {
                if (visualize)
                {
                    RenderNodeBuilding(buildingInfo, pos, forward);
                }
                else if (test)
                {
                    toolErrors |= TestNodeBuilding(buildingInfo, pos, forward, 0, 0, 0, test, segmentCollisions, buildingCollisions);
                }
                else
                {
                    // Converts the forward vector to a yaw angle. Forward (0,0,1) gives atan2(0,1)
                    // = 0, and forward (1,0,0) gives atan2(-1,0) = -π/2.
                    float angle = Mathf.Atan2(-forward.x, forward.z);
                    if (ColossalFramework.Singleton<BuildingManager>.instance.CreateBuilding(out nodeBuilding, ref ColossalFramework.Singleton<SimulationManager>.instance.m_randomizer, buildingInfo, pos, angle, 0, ColossalFramework.Singleton<SimulationManager>.instance.m_currentBuildIndex))
                    {
                        // FixedHeight is set on the new building, and the global build index is
                        // advanced only when creation succeeded.
                        ColossalFramework.Singleton<BuildingManager>.instance.m_buildings.m_buffer[(int)nodeBuilding].m_flags |= Building.Flags.FixedHeight;
                        ColossalFramework.Singleton<SimulationManager>.instance.m_currentBuildIndex += 1u;
                    }
                }
            }
            // The road counts as curved when the XZ dot product of the middle and end directions
            // is at most 0.999, an angle of roughly 2.6 degrees or more. Straight roads take a
            // different interpolation, length rules and node-moving path below.
            bool curved = middlePoint.m_direction.x * endPoint.m_direction.x + middlePoint.m_direction.z * endPoint.m_direction.z <= 0.999f;
            float length1 = new Vector2(startPoint.m_position.x - middlePoint.m_position.x, startPoint.m_position.z - middlePoint.m_position.z).magnitude;
            float length2 = new Vector2(middlePoint.m_position.x - endPoint.m_position.x, middlePoint.m_position.z - endPoint.m_position.z).magnitude;
            float totalLength = length1 + length2;
            // A NaN length, which can come from invalid control points, is forced to 0.
            // segmentCount then becomes min(maxSegments, 1) instead of propagating NaN.
            if (float.IsNaN(totalLength))
            {
                totalLength = 0f;
            }
            if (test && maxSegments != 0)
            {
                float minSegmentLength = info.m_netAI.GetMinSegmentLength();
                // A fresh curved road must have each leg from the middle control point at least
                // the minimum length. Straight roads and upgrades only check the total.
                if (curved && upgradeSegment == 0)
                {
                    if (length1 < minSegmentLength)
                    {
                        toolErrors |= ToolBase.ToolErrors.TooShort;
                    }
                    if (length2 < minSegmentLength)
                    {
                        toolErrors |= ToolBase.ToolErrors.TooShort;
                    }
                }
                else if (totalLength < minSegmentLength)
                {
                    toolErrors |= ToolBase.ToolErrors.TooShort;
                }
            }
            segment = 0;
            // Nodes are spaced roughly every 100 units and capped by maxSegments. A 250-unit drag
            // gives floor(2.5) + 1 = 3 segments, or 2 if maxSegments is 2. maxSegments 0 gives no
            // segments.
            int segmentCount = Mathf.Min(maxSegments, Mathf.FloorToInt(totalLength / 100f) + 1);
            // A road split into several segments is always reported to GetInfo as having a
            // secondary segment.
            if (segmentCount >= 2)
            {
                hasSecondarySegment = true;
            }
            ushort node = startPoint.m_node;
            Vector3 position = startPoint.m_position;
            Vector3 currentDirection = middlePoint.m_direction;
            NetTool.NodePosition item = default(NetTool.NodePosition);
            Vector3 middlePos1;
            Vector3 middlePos2;
            // These control points describe the whole drag as one cubic Bezier curve, which curved
            // interior nodes are sampled from.
            NetSegment.CalculateMiddlePoints(startPoint.m_position, middlePoint.m_direction, endPoint.m_position, -endPoint.m_direction, smoothStart, smoothEnd, out middlePos1, out middlePos2);
            nodeBuffer.Clear();
            item.m_position = position;
            item.m_direction = currentDirection;
            item.m_minY = position.y;
            item.m_maxY = position.y;
            // When the net does not block water, the terrain reference switches to the block
            // height if it lies more than 15 below the raw height. For example, with raw 40 and
            // block 20 the reference becomes 20. The same rule is repeated at every height sample
            // below.
            item.m_terrainHeight = ColossalFramework.Singleton<TerrainManager>.instance.SampleRawHeightSmooth(item.m_position);
            if (!info.m_blockWater)
            {
                float blockHeight = ColossalFramework.Singleton<TerrainManager>.instance.SampleBlockHeightSmooth(item.m_position);
                if (blockHeight < item.m_terrainHeight - 15f)
                {
                    item.m_terrainHeight = blockHeight;
                }
            }
            item.m_elevation = startPoint.m_elevation;
            item.m_double = false;
            // The start is double when its existing node has the Double flag. A new start is made
            // double only when the AI requires double segments and at most one segment is laid,
            // because longer runs are paired up later.
            if (startPoint.m_node != 0)
            {
                item.m_double = ((ColossalFramework.Singleton<NetManager>.instance.m_nodes.m_buffer[(int)startPoint.m_node].m_flags & NetNode.Flags.Double) != 0);
            }
            else if (info.m_netAI.RequireDoubleSegments() && maxSegments <= 1)
            {
                item.m_double = true;
            }
            item.m_nodeInfo = null;
            nodeBuffer.Add(item);
            // Entries 1..segmentCount are filled. Only the last is pinned to the end point, and
            // interior entries are placed on the curve or line.
            for (int i = 1; i <= segmentCount; i++)
            {
                // Between an end at ground level (within 0.1) and an elevated or sunken end,
                // interior nodes hold ground level and then ramp over about one segment per 8
                // units of height. For example, with 4 segments, start 0 and end 20: rampIndex =
                // clamp(4 - floor(20/8), 0, 3) = 2, so nodes 1 and 2 stay at 0, node 3 is at 10
                // and node 4 at 20.
                item.m_elevation = Mathf.Lerp(startPoint.m_elevation, endPoint.m_elevation, (float)i / (float)segmentCount);
                if (i != segmentCount && item.m_elevation > 0.1f)
                {
                    if (startPoint.m_elevation > -0.1f && startPoint.m_elevation < 0.1f)
                    {
                        int rampIndex = Mathf.Clamp(segmentCount - Mathf.FloorToInt((endPoint.m_elevation - startPoint.m_elevation) / 8f), 0, segmentCount - 1);
                        item.m_elevation = Mathf.Lerp(startPoint.m_elevation, endPoint.m_elevation, Mathf.Clamp01((float)(i - rampIndex) / (float)(segmentCount - rampIndex)));
                    }
                    else if (endPoint.m_elevation > -0.1f && endPoint.m_elevation < 0.1f)
                    {
                        // When it is the end that sits at ground level, the ramp happens at the
                        // start instead. With start 20, end 0 and 4 segments, rampIndex =
                        // clamp(floor(20/8), 1, 4) = 2, giving elevations 10, 0, 0 at nodes 1 to
                        // 3.
                        int rampIndex = Mathf.Clamp(Mathf.FloorToInt((startPoint.m_elevation - endPoint.m_elevation) / 8f), 1, segmentCount);
                        item.m_elevation = Mathf.Lerp(startPoint.m_elevation, endPoint.m_elevation, Mathf.Clamp01((float)i / (float)rampIndex));
                    }
                }
                else if (i != segmentCount && item.m_elevation < -0.1f)
                {
                    if (startPoint.m_elevation > -0.1f && startPoint.m_elevation < 0.1f)
                    {
                        // The tunnel case mirrors the elevated one, with the height difference
                        // taken so that it is positive for descent. With start 0, end -20 and 4
                        // segments, rampIndex is 2 again, so nodes 1 and 2 stay at 0 and node 3
                        // drops to -10.
                        int rampIndex = Mathf.Clamp(segmentCount - Mathf.FloorToInt((startPoint.m_elevation - endPoint.m_elevation) / 8f), 0, segmentCount - 1);
                        item.m_elevation = Mathf.Lerp(startPoint.m_elevation, endPoint.m_elevation, Mathf.Clamp01((float)(i - rampIndex) / (float)(segmentCount - rampIndex)));
                    }
                    else if (endPoint.m_elevation > -0.1f && endPoint.m_elevation < 0.1f)
                    {
                        int rampIndex = Mathf.Clamp(Mathf.FloorToInt((endPoint.m_elevation - startPoint.m_elevation) / 8f), 1, segmentCount);
                        item.m_elevation = Mathf.Lerp(startPoint.m_elevation, endPoint.m_elevation, Mathf.Clamp01((float)i / (float)rampIndex));
                    }
                }
                item.m_double = false;
                // The last entry takes the end point's exact position and direction, with its y
                // range fixed to that height, and is double only when the existing end node is.
                if (i == segmentCount)
                {
                    item.m_position = endPoint.m_position;
                    item.m_direction = endPoint.m_direction;
                    item.m_minY = endPoint.m_position.y;
                    item.m_maxY = endPoint.m_position.y;
                    if (endPoint.m_node != 0)
                    {
                        item.m_double = ((ColossalFramework.Singleton<NetManager>.instance.m_nodes.m_buffer[(int)endPoint.m_node].m_flags & NetNode.Flags.Double) != 0);
                    }
                }
                else if (curved)
                {
                    item.m_position = Bezier3.Position(startPoint.m_position, middlePos1, middlePos2, endPoint.m_position, (float)i / (float)segmentCount);
                    item.m_direction = Bezier3.Tangent(startPoint.m_position, middlePos1, middlePos2, endPoint.m_position, (float)i / (float)segmentCount);
                    item.m_position.y = NetSegment.SampleTerrainHeight(info, item.m_position, visualize, item.m_elevation);
                    item.m_direction = VectorUtils.NormalizeXZ(item.m_direction);
                    item.m_minY = 0f;
                    item.m_maxY = 1280f;
                }
                else
                {
                    // A straight interior node is interpolated with the net's length snap and
                    // reuses the end direction, with y re-sampled the same way.
                    float lengthSnap = info.m_netAI.GetLengthSnap();
                    item.m_position = LerpPosition(startPoint.m_position, endPoint.m_position, (float)i / (float)segmentCount, lengthSnap);
                    item.m_direction = endPoint.m_direction;
                    item.m_position.y = NetSegment.SampleTerrainHeight(info, item.m_position, visualize, item.m_elevation);
                    item.m_minY = 0f;
                    item.m_maxY = 1280f;
                }
                item.m_terrainHeight = ColossalFramework.Singleton<TerrainManager>.instance.SampleRawHeightSmooth(item.m_position);
                if (!info.m_blockWater)
                {
                    float blockHeight = ColossalFramework.Singleton<TerrainManager>.instance.SampleBlockHeightSmooth(item.m_position);
                    if (blockHeight < item.m_terrainHeight - 15f)
                    {
                        item.m_terrainHeight = blockHeight;
                    }
                }
                nodeBuffer.Add(item);
            }
            // Height errors from CheckNodeHeights are merged only in test mode. Builds and
            // previews go ahead with the computed heights.
            ToolBase.ToolErrors extraErrors = CheckNodeHeights(info, nodeBuffer);
            if (extraErrors != ToolBase.ToolErrors.None && test)
            {
                toolErrors |= extraErrors;
            }
            // A start node slightly above ground is treated as on the ground when the next node is
            // more than 8 below terrain, or when it is under 11 above ground with elevation below
            // 1. For example, 6 above ground at elevation 0 becomes 0, and its terrain height is
            // lifted to its own y so that later clearance checks also read 0.
            float heightAboveGround = nodeBuffer.m_buffer[0].m_position.y - nodeBuffer.m_buffer[0].m_terrainHeight;
            if (heightAboveGround > 0f)
            {
                if ((segmentCount >= 1 && nodeBuffer.m_buffer[1].m_position.y - nodeBuffer.m_buffer[1].m_terrainHeight < -8f) || (heightAboveGround < 11f && nodeBuffer.m_buffer[0].m_elevation < 1f))
                {
                    heightAboveGround = 0f;
                    nodeBuffer.m_buffer[0].m_terrainHeight = nodeBuffer.m_buffer[0].m_position.y;
                }
            }
            // With autoFix requested, or a net without m_useFixedHeight, the AI chooses the
            // variant for the measured height. Otherwise every node keeps the dragged NetInfo.
            if (originalAutoFix || !info.m_useFixedHeight)
            {
                nodeBuffer.m_buffer[0].m_nodeInfo = info.m_netAI.GetInfo(heightAboveGround, heightAboveGround, totalLength, startPoint.m_outside, false, curved, hasSecondarySegment, ref toolErrors);
            }
            else
            {
                nodeBuffer.m_buffer[0].m_nodeInfo = info;
            }
            for (int j = 1; j <= segmentCount; j++)
            {
                // The same ground-snapping rule is applied to each later node, checking both
                // neighbours for tunnels. Only the last node can carry the end point's outside
                // flag into GetInfo.
                heightAboveGround = nodeBuffer.m_buffer[j].m_position.y - nodeBuffer.m_buffer[j].m_terrainHeight;
                if (heightAboveGround > 0f)
                {
                    if (nodeBuffer.m_buffer[j - 1].m_position.y - nodeBuffer.m_buffer[j - 1].m_terrainHeight < -8f || (segmentCount > j && nodeBuffer.m_buffer[j + 1].m_position.y - nodeBuffer.m_buffer[j + 1].m_terrainHeight < -8f) || (heightAboveGround < 11f && nodeBuffer.m_buffer[j].m_elevation < 1f))
                    {
                        heightAboveGround = 0f;
                        nodeBuffer.m_buffer[j].m_terrainHeight = nodeBuffer.m_buffer[j].m_position.y;
                    }
                }
                if (originalAutoFix || !info.m_useFixedHeight)
                {
                    nodeBuffer.m_buffer[j].m_nodeInfo = info.m_netAI.GetInfo(heightAboveGround, heightAboveGround, totalLength, false, (j == segmentCount && endPoint.m_outside), curved, hasSecondarySegment, ref toolErrors);
                }
                else
                {
                    nodeBuffer.m_buffer[j].m_nodeInfo = info;
                }
            }
            // Scans nodes 1..segmentCount for runs that share one NetInfo. runLength counts the
            // nodes in the current run, and the last node always closes a run. When the closed
            // run's AI requires double segments, the span from the node before the run (runStart)
            // to the closing node (runEnd) has runLength + 1 segments. That span is made even so
            // that segments can pair around alternate double nodes.
            int scanIndex = 1;
            int runLength = 0;
            NetInfo previousInfo = null;
            while (scanIndex <= segmentCount)
            {
                NetInfo nodeInfo = nodeBuffer.m_buffer[scanIndex].m_nodeInfo;
                if (scanIndex != segmentCount && nodeInfo == previousInfo)
                {
                    runLength++;
                    scanIndex++;
                }
                else
                {
                    if (runLength != 0 && previousInfo.m_netAI.RequireDoubleSegments())
                    {
                        int runStart = scanIndex - runLength - 1;
                        int runEnd = scanIndex;
                        // An even runLength means an odd number of segments, so the node just
                        // before the closing one is removed and runEnd moves back. scanIndex is
                        // not advanced, because the following entry has shifted into that slot.
                        // The interior nodes are then re-interpolated.
                        if ((runLength & 1) == 0)
                        {
                            nodeBuffer.RemoveAt(scanIndex - 1);
                            segmentCount--;
                            runEnd--;
                            for (int k = runStart + 1; k < runEnd; k++)
                            {
                                int lerpStart = runStart;
                                int lerpEnd = runEnd;
                                // With FlattenOnlyOneDoubleSegment, each odd-offset node is placed
                                // halfway between its even neighbours and even-offset nodes stay
                                // put. For example, with runStart 2, node 3 lerps between 2 and 4
                                // at t = 0.5 and node 4 lerps from 4 to 6 at t = 0. Without it,
                                // all interior nodes are straightened between runStart and runEnd.
                                if (previousInfo.m_netAI.FlattenOnlyOneDoubleSegment())
                                {
                                    lerpStart = k - ((k - runStart) & 1);
                                    lerpEnd = lerpStart + 2;
                                }
                                float t = (float)(k - lerpStart) / (float)(lerpEnd - lerpStart);
                                nodeBuffer.m_buffer[k].m_position = Vector3.Lerp(nodeBuffer.m_buffer[lerpStart].m_position, nodeBuffer.m_buffer[lerpEnd].m_position, t);
                                nodeBuffer.m_buffer[k].m_direction = VectorUtils.NormalizeXZ(Vector3.Lerp(nodeBuffer.m_buffer[lerpStart].m_direction, nodeBuffer.m_buffer[lerpEnd].m_direction, t));
                                nodeBuffer.m_buffer[k].m_elevation = Mathf.Lerp(nodeBuffer.m_buffer[lerpStart].m_elevation, nodeBuffer.m_buffer[lerpEnd].m_elevation, t);
                                nodeBuffer.m_buffer[k].m_terrainHeight = ColossalFramework.Singleton<TerrainManager>.instance.SampleRawHeightSmooth(nodeBuffer.m_buffer[k].m_position);
                                if (!info.m_blockWater)
                                {
                                    float blockHeight = ColossalFramework.Singleton<TerrainManager>.instance.SampleBlockHeightSmooth(nodeBuffer.m_buffer[k].m_position);
                                    if (blockHeight < nodeBuffer.m_buffer[k].m_terrainHeight - 15f)
                                    {
                                        nodeBuffer.m_buffer[k].m_terrainHeight = blockHeight;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // An odd runLength already gives an even segment count, so nodes are
                            // only re-interpolated and the scan moves past the closing node.
                            for (int l = runStart + 1; l < runEnd; l++)
                            {
                                int lerpStart = runStart;
                                int lerpEnd = runEnd;
                                if (previousInfo.m_netAI.FlattenOnlyOneDoubleSegment())
                                {
                                    lerpStart = l - ((l - runStart) & 1);
                                    lerpEnd = lerpStart + 2;
                                }
                                float t2 = (float)(l - lerpStart) / (float)(lerpEnd - lerpStart);
                                nodeBuffer.m_buffer[l].m_position = Vector3.Lerp(nodeBuffer.m_buffer[lerpStart].m_position, nodeBuffer.m_buffer[lerpEnd].m_position, t2);
                                nodeBuffer.m_buffer[l].m_direction = VectorUtils.NormalizeXZ(Vector3.Lerp(nodeBuffer.m_buffer[lerpStart].m_direction, nodeBuffer.m_buffer[lerpEnd].m_direction, t2));
                                nodeBuffer.m_buffer[l].m_elevation = Mathf.Lerp(nodeBuffer.m_buffer[lerpStart].m_elevation, nodeBuffer.m_buffer[lerpEnd].m_elevation, t2);
                                nodeBuffer.m_buffer[l].m_terrainHeight = ColossalFramework.Singleton<TerrainManager>.instance.SampleRawHeightSmooth(nodeBuffer.m_buffer[l].m_position);
                                if (!info.m_blockWater)
                                {
                                    float blockHeight = ColossalFramework.Singleton<TerrainManager>.instance.SampleBlockHeightSmooth(nodeBuffer.m_buffer[l].m_position);
                                    if (blockHeight < nodeBuffer.m_buffer[l].m_terrainHeight - 15f)
                                    {
                                        nodeBuffer.m_buffer[l].m_terrainHeight = blockHeight;
                                    }
                                }
                            }
                            scanIndex++;
                        }
                        // Nodes at odd offsets from runStart become double. With runStart 2 and
                        // runEnd 6, nodes 3 and 5 are marked, and each segment pair then meets at
                        // one of them.
                        for (int m = runStart + 1; m < runEnd; m++)
                        {
                            nodeBuffer.m_buffer[m].m_double |= ((m - runStart & 1) == 1);
                        }
                    }
                    else
                    {
                        scanIndex++;
                    }
                    // The node that closed the run starts the next run, so the count restarts at
                    // 1.
                    runLength = 1;
                }
                previousInfo = nodeInfo;
            }
            // Endpoints without an existing node count as underground-capable. Only an existing
            // node that lacks the Underground flag stops its end's below-terrain height from
            // staying negative in the segment loop.
            bool startUnderground = true;
            bool endUnderground = true;
            if (startPoint.m_node != 0)
            {
                startUnderground = ((ColossalFramework.Singleton<NetManager>.instance.m_nodes.m_buffer[(int)startPoint.m_node].m_flags & NetNode.Flags.Underground) != 0);
            }
            if (endPoint.m_node != 0)
            {
                endUnderground = ((ColossalFramework.Singleton<NetManager>.instance.m_nodes.m_buffer[(int)endPoint.m_node].m_flags & NetNode.Flags.Underground) != 0);
            }
            // currentNodeInfo tracks the NetInfo of the node the current segment ends at. It
            // starts with the start node's and is replaced each iteration.
            NetInfo currentNodeInfo = nodeBuffer[0].m_nodeInfo;
            bool startNodeCreated = false;
            // In build mode a start with no node gets one. A start lying on a segment splits it,
            // and otherwise a new node is created. startNodeCreated marks nodes that the failure
            // rollback in the first iteration may release.
            if (node == 0 && !test && !visualize)
            {
                if (startPoint.m_segment != 0)
                {
                    if (SplitSegment(startPoint.m_segment, out node, position))
                    {
                        startNodeCreated = true;
                    }
                    // The start segment is cleared even when the split fails, so later ignore
                    // rules and outputs no longer refer to it.
                    startPoint.m_segment = 0;
                }
                else if (ColossalFramework.Singleton<NetManager>.instance.CreateNode(out node, ref ColossalFramework.Singleton<SimulationManager>.instance.m_randomizer, currentNodeInfo, position, ColossalFramework.Singleton<SimulationManager>.instance.m_currentBuildIndex))
                {
                    if (startPoint.m_outside)
                    {
                        ColossalFramework.Singleton<NetManager>.instance.m_nodes.m_buffer[(int)node].m_flags |= NetNode.Flags.Outside;
                    }
                    // More than 8 below terrain marks the node Underground, but only if its AI
                    // supports or is underground.
                    if (position.y - nodeBuffer.m_buffer[0].m_terrainHeight < -8f && (currentNodeInfo.m_netAI.SupportUnderground() || currentNodeInfo.m_netAI.IsUnderground()))
                    {
                        ColossalFramework.Singleton<NetManager>.instance.m_nodes.m_buffer[(int)node].m_flags |= NetNode.Flags.Underground;
                    }
                    if (nodeBuffer.m_buffer[0].m_double)
                    {
                        ColossalFramework.Singleton<NetManager>.instance.m_nodes.m_buffer[(int)node].m_flags |= NetNode.Flags.Double;
                    }
                    // Node elevation is stored as a byte. Underground nodes store the negated
                    // elevation clamped to 0..255, for example -12.4 becomes 12. Elevated nodes
                    // store it clamped to 1..255, for example 5.6 becomes 6 and 0.2 becomes 1.
                    // Everything else is flagged OnGround.
                    if (currentNodeInfo.m_netAI.IsUnderground())
                    {
                        ColossalFramework.Singleton<NetManager>.instance.m_nodes.m_buffer[(int)node].m_elevation = (byte)Mathf.Clamp(Mathf.RoundToInt(-nodeBuffer[0].m_elevation), 0, 255);
                    }
                    else if (currentNodeInfo.m_netAI.IsOverground() && (nodeBuffer[0].m_elevation > 0.1f || nodeBuffer[0].m_position.y - nodeBuffer[0].m_terrainHeight > 0.1f))
                    {
                        ColossalFramework.Singleton<NetManager>.instance.m_nodes.m_buffer[(int)node].m_elevation = (byte)Mathf.Clamp(Mathf.RoundToInt(nodeBuffer[0].m_elevation), 1, 255);
                    }
                    else
                    {
                        ColossalFramework.Singleton<NetManager>.instance.m_nodes.m_buffer[(int)node].m_flags |= NetNode.Flags.OnGround;
                    }
                    ColossalFramework.Singleton<SimulationManager>.instance.m_currentBuildIndex += 1u;
                    startNodeCreated = true;
                }
                startPoint.m_node = node;
            }
            // netNode is a scratch node describing the node at the current position. Its flags and
            // elevation feed GetNodeBuilding and UpdateSegmentFlags, and it is never added to
            // NetManager.
            NetNode netNode = new NetNode();
            netNode.m_position = position;
            if (nodeBuffer.m_buffer[0].m_double)
            {
                netNode.m_flags |= NetNode.Flags.Double;
            }
            if (maxSegments == 0)
            {
                netNode.m_flags |= NetNode.Flags.End;
            }
            // This mirrors the flags given to a created start node, but an existing start node
            // without Underground keeps the scratch node from being marked Underground.
            if (position.y - nodeBuffer.m_buffer[0].m_terrainHeight < -8f && startUnderground && (currentNodeInfo.m_netAI.SupportUnderground() || currentNodeInfo.m_netAI.IsUnderground()))
            {
                netNode.m_flags |= NetNode.Flags.Underground;
            }
            else if (!currentNodeInfo.m_netAI.IsOverground() || nodeBuffer[0].m_position.y - nodeBuffer[0].m_terrainHeight <= 0.1f)
            {
                netNode.m_flags |= NetNode.Flags.OnGround;
            }
            else
            {
                netNode.m_elevation = (byte)Mathf.Clamp(Mathf.RoundToInt(nodeBuffer[0].m_elevation), 1, 255);
            }
            if (startPoint.m_outside)
            {
                netNode.m_flags |= NetNode.Flags.Outside;
            }
            currentNodeInfo.m_netAI.GetNodeBuilding(0, ref netNode, out BuildingInfo nodeBuildingInfo, out float heightOffset);
            if (visualize)
            {
                // A node building is only previewed where the start node is new, or during an
                // upgrade. An existing node already shows its own.
                if (nodeBuildingInfo != null && (node == 0 || upgradeSegment != 0))
                {
                    Vector3 pos2 = position;
                    pos2.y += heightOffset;
                    RenderNodeBuilding(nodeBuildingInfo, pos2, currentDirection);
                }
                if (currentNodeInfo.m_netAI.DisplayTempSegment())
                {
                    RenderNode(currentNodeInfo, position, currentDirection);
                }
            }
            else if (nodeBuildingInfo != null && (netNode.m_flags & NetNode.Flags.Outside) == 0)
            {
                ushort ignoreStartNode = startPoint.m_node;
                ushort ignoreStartSegment = startPoint.m_segment;
                ushort ignoreBuilding = GetIgnoredBuilding(startPoint);
                extraErrors = TestNodeBuilding(nodeBuildingInfo, position, currentDirection, ignoreStartNode, ignoreStartSegment, ignoreBuilding, test, segmentCollisions, buildingCollisions);
                if (test && extraErrors != ToolBase.ToolErrors.None)
                {
                    toolErrors |= extraErrors;
                }
            }
            // Attaches the start node to the node building by pushing it onto the front of the
            // building's node list: the node takes the old head in m_nextBuildingNode and becomes
            // the new head. The Untouchable check keeps a node from being linked twice.
            if (nodeBuilding != 0 && node != 0 && ((ColossalFramework.Singleton<NetManager>.instance.m_nodes.m_buffer[(int)node].m_flags & NetNode.Flags.Untouchable) == NetNode.Flags.None))
            {
                ColossalFramework.Singleton<NetManager>.instance.m_nodes.m_buffer[(int)node].m_flags |= NetNode.Flags.Untouchable;
                ColossalFramework.Singleton<NetManager>.instance.m_nodes.m_buffer[(int)node].m_nextBuildingNode = ColossalFramework.Singleton<BuildingManager>.instance.m_buildings.m_buffer[(int)nodeBuilding].m_netNode;
                ColossalFramework.Singleton<BuildingManager>.instance.m_buildings.m_buffer[(int)nodeBuilding].m_netNode = node;
            }
            // Indexed by segment number minus one. The pedestrian-zone painting at the end reads
            // it.
            ushort[] createdSegments = new ushort[segmentCount];
            bool noSegmentCreated = true;
            for (int n = 1; n <= segmentCount; n++)
            {
                Vector3 nextPosition = nodeBuffer[n].m_position;
                Vector3 nextDirection = nodeBuffer[n].m_direction;
                // Each segment gets its own Bezier curve from the current position and direction
                // to the next node, using the same end smoothing as the whole drag.
                NetSegment.CalculateMiddlePoints(position, currentDirection, nextPosition, -nextDirection, smoothStart, smoothEnd, out Vector3 middlePos3, out Vector3 middlePos4);
                currentNodeInfo = nodeBuffer.m_buffer[n].m_nodeInfo;
                NetInfo segmentInfo = null;
                // Ground clearance at both ends of the segment. The first and last segments clamp
                // a negative clearance to 0 at an existing endpoint node that is not underground,
                // so the variant is not pushed toward a tunnel there.
                float startHeight = nodeBuffer[n - 1].m_position.y - nodeBuffer[n - 1].m_terrainHeight;
                float endHeight = nodeBuffer[n].m_position.y - nodeBuffer[n].m_terrainHeight;
                if (n == 1 && !startUnderground && startHeight < 0f)
                {
                    startHeight = 0f;
                }
                if (n == segmentCount && !endUnderground && endHeight < 0f)
                {
                    endHeight = 0f;
                }
                NetNode previousNode = netNode;
                // A segment touching a double node takes that node's NetInfo. Double is set on the
                // scratch node when the next node is double; the mask used when only the previous
                // node is double omits Double, which clears it.
                if (nodeBuffer.m_buffer[n].m_double)
                {
                    segmentInfo = nodeBuffer.m_buffer[n].m_nodeInfo;
                    netNode.m_flags |= NetNode.Flags.Double;
                }
                else if (nodeBuffer.m_buffer[n - 1].m_double)
                {
                    segmentInfo = nodeBuffer.m_buffer[n - 1].m_nodeInfo;
                    netNode.m_flags &= (NetNode.Flags.Created | NetNode.Flags.Deleted | NetNode.Flags.Original | NetNode.Flags.Disabled | NetNode.Flags.End | NetNode.Flags.Middle | NetNode.Flags.Bend | NetNode.Flags.Junction | NetNode.Flags.Moveable | NetNode.Flags.Untouchable | NetNode.Flags.Outside | NetNode.Flags.Temporary | NetNode.Flags.Fixed | NetNode.Flags.OnGround | NetNode.Flags.Ambiguous | NetNode.Flags.Water | NetNode.Flags.Sewage | NetNode.Flags.ForbidLaneConnection | NetNode.Flags.Underground | NetNode.Flags.Transition | NetNode.Flags.LevelCrossing | NetNode.Flags.OneWayOut | NetNode.Flags.TrafficLights | NetNode.Flags.OneWayIn | NetNode.Flags.Heating | NetNode.Flags.Electricity | NetNode.Flags.Collapsed | NetNode.Flags.DisableOnlyMiddle | NetNode.Flags.AsymForward | NetNode.Flags.AsymBackward | NetNode.Flags.CustomTrafficLights);
                }
                else
                {
                    float minHeight = Mathf.Min(endHeight, startHeight);
                    float maxHeight = Mathf.Max(endHeight, startHeight);
                    // Unless the whole segment is more than 8 below terrain, seven interior points
                    // at t = 1/8..7/8 are sampled, and the largest height above terrain becomes
                    // maxHeight. This lets the variant choice account for valleys under the span.
                    if (maxHeight >= -8f)
                    {
                        for (int step = 1; step < 8; step++)
                        {
                            Vector3 samplePos = Bezier3.Position(position, middlePos3, middlePos4, nextPosition, (float)step / 8f);
                            float terrainHeight = ColossalFramework.Singleton<TerrainManager>.instance.SampleRawHeightSmooth(samplePos);
                            if (!info.m_blockWater)
                            {
                                float blockHeight = ColossalFramework.Singleton<TerrainManager>.instance.SampleBlockHeightSmooth(samplePos);
                                if (blockHeight < terrainHeight - 15f)
                                {
                                    terrainHeight = blockHeight;
                                }
                            }
                            float heightDiff = samplePos.y - terrainHeight;
                            maxHeight = Mathf.Max(maxHeight, heightDiff);
                        }
                    }
                    // A segment with both ends at ground level and no point 11 or more above
                    // terrain, or with both ends at or below ground and only a small positive
                    // bump, is treated as flat. For example, a 6-unit dip under a ground road
                    // still gives maxHeight 0.
                    if (endHeight > -0.1f && endHeight < 0.1f && startHeight > -0.1f && startHeight < 0.1f && maxHeight < 11f)
                    {
                        maxHeight = 0f;
                    }
                    else if (endHeight < 0.1f && startHeight < 0.1f && maxHeight > 0f && maxHeight < 11f)
                    {
                        maxHeight = 0f;
                    }
                    if (originalAutoFix || !info.m_useFixedHeight)
                    {
                        // Outside flags are passed only for the segment touching that end. This
                        // segment-level call always passes false for the secondary-segment
                        // argument.
                        segmentInfo = info.m_netAI.GetInfo(minHeight, maxHeight, totalLength, (n == 1) ? startPoint.m_outside : false, (n == segmentCount) ? endPoint.m_outside : false, curved, false, ref toolErrors);
                    }
                    else
                    {
                        segmentInfo = info;
                    }
                    // The mask omits Double, so a plain segment leaves the scratch node
                    // non-double.
                    netNode.m_flags &= (NetNode.Flags.Created | NetNode.Flags.Deleted | NetNode.Flags.Original | NetNode.Flags.Disabled | NetNode.Flags.End | NetNode.Flags.Middle | NetNode.Flags.Bend | NetNode.Flags.Junction | NetNode.Flags.Moveable | NetNode.Flags.Untouchable | NetNode.Flags.Outside | NetNode.Flags.Temporary | NetNode.Flags.Fixed | NetNode.Flags.OnGround | NetNode.Flags.Ambiguous | NetNode.Flags.Water | NetNode.Flags.Sewage | NetNode.Flags.ForbidLaneConnection | NetNode.Flags.Underground | NetNode.Flags.Transition | NetNode.Flags.LevelCrossing | NetNode.Flags.OneWayOut | NetNode.Flags.TrafficLights | NetNode.Flags.OneWayIn | NetNode.Flags.Heating | NetNode.Flags.Electricity | NetNode.Flags.Collapsed | NetNode.Flags.DisableOnlyMiddle | NetNode.Flags.AsymForward | NetNode.Flags.AsymBackward | NetNode.Flags.CustomTrafficLights);
                }
                // leavingUnderground stays true only when the previous node is underground and the
                // next is not. enteringUnderground stays true only in the reverse case. Both
                // decide which node the new segment starts from.
                bool leavingUnderground = (netNode.m_flags & NetNode.Flags.Underground) != NetNode.Flags.None;
                bool enteringUnderground = !leavingUnderground;
                netNode.m_position = nextPosition;
                // The next node is underground when it is more than 8 below terrain, the AI allows
                // it, and it is not an existing end node without Underground. That branch clears
                // OnGround, the ground branch clears Underground, and the elevated branch clears
                // both and stores the elevation byte.
                if (endHeight < -8f && (n != segmentCount || endUnderground) && (currentNodeInfo.m_netAI.SupportUnderground() || currentNodeInfo.m_netAI.IsUnderground()))
                {
                    netNode.m_elevation = 0;
                    netNode.m_flags |= NetNode.Flags.Underground;
                    netNode.m_flags &= (NetNode.Flags.Created | NetNode.Flags.Deleted | NetNode.Flags.Original | NetNode.Flags.Disabled | NetNode.Flags.End | NetNode.Flags.Middle | NetNode.Flags.Bend | NetNode.Flags.Junction | NetNode.Flags.Moveable | NetNode.Flags.Untouchable | NetNode.Flags.Outside | NetNode.Flags.Temporary | NetNode.Flags.Double | NetNode.Flags.Fixed | NetNode.Flags.Ambiguous | NetNode.Flags.Water | NetNode.Flags.Sewage | NetNode.Flags.ForbidLaneConnection | NetNode.Flags.Underground | NetNode.Flags.Transition | NetNode.Flags.LevelCrossing | NetNode.Flags.OneWayOut | NetNode.Flags.TrafficLights | NetNode.Flags.OneWayIn | NetNode.Flags.Heating | NetNode.Flags.Electricity | NetNode.Flags.Collapsed | NetNode.Flags.DisableOnlyMiddle | NetNode.Flags.AsymForward | NetNode.Flags.AsymBackward | NetNode.Flags.CustomTrafficLights);
                    leavingUnderground = false;
                }
                else if (!currentNodeInfo.m_netAI.IsOverground() || endHeight <= 0.1f)
                {
                    netNode.m_elevation = 0;
                    netNode.m_flags |= NetNode.Flags.OnGround;
                    netNode.m_flags &= (NetNode.Flags.Created | NetNode.Flags.Deleted | NetNode.Flags.Original | NetNode.Flags.Disabled | NetNode.Flags.End | NetNode.Flags.Middle | NetNode.Flags.Bend | NetNode.Flags.Junction | NetNode.Flags.Moveable | NetNode.Flags.Untouchable | NetNode.Flags.Outside | NetNode.Flags.Temporary | NetNode.Flags.Double | NetNode.Flags.Fixed | NetNode.Flags.OnGround | NetNode.Flags.Ambiguous | NetNode.Flags.Water | NetNode.Flags.Sewage | NetNode.Flags.ForbidLaneConnection | NetNode.Flags.Transition | NetNode.Flags.LevelCrossing | NetNode.Flags.OneWayOut | NetNode.Flags.TrafficLights | NetNode.Flags.OneWayIn | NetNode.Flags.Heating | NetNode.Flags.Electricity | NetNode.Flags.Collapsed | NetNode.Flags.DisableOnlyMiddle | NetNode.Flags.AsymForward | NetNode.Flags.AsymBackward | NetNode.Flags.CustomTrafficLights);
                    enteringUnderground = false;
                }
                else
                {
                    netNode.m_elevation = (byte)Mathf.Clamp(Mathf.RoundToInt(nodeBuffer[n].m_elevation), 1, 255);
                    netNode.m_flags &= (NetNode.Flags.Created | NetNode.Flags.Deleted | NetNode.Flags.Original | NetNode.Flags.Disabled | NetNode.Flags.End | NetNode.Flags.Middle | NetNode.Flags.Bend | NetNode.Flags.Junction | NetNode.Flags.Moveable | NetNode.Flags.Untouchable | NetNode.Flags.Outside | NetNode.Flags.Temporary | NetNode.Flags.Double | NetNode.Flags.Fixed | NetNode.Flags.Ambiguous | NetNode.Flags.Water | NetNode.Flags.Sewage | NetNode.Flags.ForbidLaneConnection | NetNode.Flags.Underground | NetNode.Flags.Transition | NetNode.Flags.LevelCrossing | NetNode.Flags.OneWayOut | NetNode.Flags.TrafficLights | NetNode.Flags.OneWayIn | NetNode.Flags.Heating | NetNode.Flags.Electricity | NetNode.Flags.Collapsed | NetNode.Flags.DisableOnlyMiddle | NetNode.Flags.AsymForward | NetNode.Flags.AsymBackward | NetNode.Flags.CustomTrafficLights);
                    netNode.m_flags &= (NetNode.Flags.Created | NetNode.Flags.Deleted | NetNode.Flags.Original | NetNode.Flags.Disabled | NetNode.Flags.End | NetNode.Flags.Middle | NetNode.Flags.Bend | NetNode.Flags.Junction | NetNode.Flags.Moveable | NetNode.Flags.Untouchable | NetNode.Flags.Outside | NetNode.Flags.Temporary | NetNode.Flags.Double | NetNode.Flags.Fixed | NetNode.Flags.OnGround | NetNode.Flags.Ambiguous | NetNode.Flags.Water | NetNode.Flags.Sewage | NetNode.Flags.ForbidLaneConnection | NetNode.Flags.Transition | NetNode.Flags.LevelCrossing | NetNode.Flags.OneWayOut | NetNode.Flags.TrafficLights | NetNode.Flags.OneWayIn | NetNode.Flags.Heating | NetNode.Flags.Electricity | NetNode.Flags.Collapsed | NetNode.Flags.DisableOnlyMiddle | NetNode.Flags.AsymForward | NetNode.Flags.AsymBackward | NetNode.Flags.CustomTrafficLights);
                    enteringUnderground = false;
                }
                // Only the final node can be outside, and the mask clears Outside everywhere else.
                if (n == segmentCount && endPoint.m_outside)
                {
                    netNode.m_flags |= NetNode.Flags.Outside;
                }
                else
                {
                    netNode.m_flags &= (NetNode.Flags.Created | NetNode.Flags.Deleted | NetNode.Flags.Original | NetNode.Flags.Disabled | NetNode.Flags.End | NetNode.Flags.Middle | NetNode.Flags.Bend | NetNode.Flags.Junction | NetNode.Flags.Moveable | NetNode.Flags.Untouchable | NetNode.Flags.Temporary | NetNode.Flags.Double | NetNode.Flags.Fixed | NetNode.Flags.OnGround | NetNode.Flags.Ambiguous | NetNode.Flags.Water | NetNode.Flags.Sewage | NetNode.Flags.ForbidLaneConnection | NetNode.Flags.Underground | NetNode.Flags.Transition | NetNode.Flags.LevelCrossing | NetNode.Flags.OneWayOut | NetNode.Flags.TrafficLights | NetNode.Flags.OneWayIn | NetNode.Flags.Heating | NetNode.Flags.Electricity | NetNode.Flags.Collapsed | NetNode.Flags.DisableOnlyMiddle | NetNode.Flags.AsymForward | NetNode.Flags.AsymBackward | NetNode.Flags.CustomTrafficLights);
                }
                currentNodeInfo.m_netAI.GetNodeBuilding(0, ref netNode, out nodeBuildingInfo, out heightOffset);
                if (visualize)
                {
                    // Node buildings are previewed at every new node, but not at an existing end
                    // node unless upgrading.
                    if (nodeBuildingInfo != null && (n != segmentCount || endPoint.m_node == 0 || upgradeSegment != 0))
                    {
                        Vector3 pos3 = nextPosition;
                        pos3.y += heightOffset;
                        RenderNodeBuilding(nodeBuildingInfo, pos3, nextDirection);
                    }
                    if (segmentInfo.m_netAI.DisplayTempSegment())
                    {
                        // The preview draws segments reversed when the far node is double or
                        // underground, matching the orientation used when building, so that the
                        // segment's start is that node.
                        if (nodeBuffer.m_buffer[n].m_double || enteringUnderground)
                        {
                            NetSegment.Flags flags3 = segmentInfo.m_netAI.UpdateSegmentFlags(ref netNode, ref previousNode);
                            RenderSegment(segmentInfo, flags3, nextPosition, position, -nextDirection, -currentDirection, smoothStart, smoothEnd);
                        }
                        else
                        {
                            NetSegment.Flags flags3 = segmentInfo.m_netAI.UpdateSegmentFlags(ref previousNode, ref netNode);
                            RenderSegment(segmentInfo, flags3, position, nextPosition, currentDirection, nextDirection, smoothStart, smoothEnd);
                        }
                    }
                }
                else
                {
                    // The collision footprint is swept as a chain of quads along the segment
                    // curve, each bounded in y by the segment's height range.
                    if (segmentInfo.m_canCollide)
                    {
                        ItemClass.CollisionType collisionType = segmentInfo.m_netAI.GetCollisionType();
                        ItemClass.Layer collisionLayers = segmentInfo.m_netAI.GetCollisionLayers();
                        ItemClass.Layer collisionLayersExcluded = segmentInfo.m_netAI.GetForbiddenCollisionLayers();
                        bool parkway = (segmentInfo.m_placementStyle == ItemClass.Placement.Procedural && !segmentInfo.m_overlayVisible);
                        float collisionHalfWidth = segmentInfo.m_netAI.GetCollisionHalfWidth();
                        // Fewer segments get finer sweeps: 1 segment gives 16 steps, 5 segments
                        // give 3, and 10 or more give 2.
                        int collisionSteps = Mathf.Max(2, 16 / segmentCount);
                        // Perpendicular to the direction in XZ and scaled to the collision
                        // half-width, so a and d are the left and right edges at the segment
                        // start.
                        Vector3 offset = new Vector3(currentDirection.z, 0f, -currentDirection.x) * collisionHalfWidth;
                        Quad3 quad = default(Quad3);
                        quad.a = position - offset;
                        quad.d = position + offset;
                        float endRadius = segmentInfo.m_netAI.GetEndRadius();
                        // A free start, with no node and no segment, on a net that clips segment
                        // ends gets two extra quads behind the start point. Working through the
                        // arithmetic, corner1 and corner2 sit 0.8 half-width to each side at 0.6
                        // endRadius back, and corner3 and corner4 sit 0.3 half-width to each side
                        // at the full endRadius back, which approximates a rounded end cap.
                        if (n == 1 && upgradeSegment == 0 && segmentInfo.m_clipSegmentEnds && endRadius != 0f && startPoint.m_node == 0 && startPoint.m_segment == 0)
                        {
                            Vector3 corner1 = position;
                            corner1.x -= offset.x * 0.8f - offset.z * 0.6f * endRadius / collisionHalfWidth;
                            corner1.z -= offset.z * 0.8f + offset.x * 0.6f * endRadius / collisionHalfWidth;
                            Vector3 corner2 = position;
                            corner2.x += offset.x * 0.8f + offset.z * 0.6f * endRadius / collisionHalfWidth;
                            corner2.z += offset.z * 0.8f - offset.x * 0.6f * endRadius / collisionHalfWidth;
                            Vector3 corner3 = position;
                            corner3.x -= offset.x * 0.3f - offset.z * endRadius / collisionHalfWidth;
                            corner3.z -= offset.z * 0.3f + offset.x * endRadius / collisionHalfWidth;
                            Vector3 corner4 = position;
                            corner4.x += offset.x * 0.3f + offset.z * endRadius / collisionHalfWidth;
                            corner4.z += offset.z * 0.3f - offset.x * endRadius / collisionHalfWidth;
                            float min = position.y + segmentInfo.m_minHeight;
                            float max = position.y + segmentInfo.m_maxHeight;
                            Quad2 quad2 = Quad2.XZ(quad.a, quad.d, corner2, corner1);
                            Quad2 quad3 = Quad2.XZ(corner1, corner2, corner4, corner3);
                            ColossalFramework.Singleton<NetManager>.instance.OverlapQuad(quad2, min, max, collisionType, collisionLayers, collisionLayersExcluded, startPoint.m_node, 0, startPoint.m_segment, segmentCollisions);
                            ColossalFramework.Singleton<NetManager>.instance.OverlapQuad(quad3, min, max, collisionType, collisionLayers, collisionLayersExcluded, startPoint.m_node, 0, startPoint.m_segment, segmentCollisions);
                            ColossalFramework.Singleton<BuildingManager>.instance.OverlapQuad(quad2, min, max, collisionType, collisionLayers, GetIgnoredBuilding(startPoint), startPoint.m_node, 0, buildingCollisions);
                            ColossalFramework.Singleton<BuildingManager>.instance.OverlapQuad(quad3, min, max, collisionType, collisionLayers, GetIgnoredBuilding(startPoint), startPoint.m_node, 0, buildingCollisions);
                            if (test)
                            {
                                bool ignoreArea = parkway || startPoint.m_outside;
                                // In the asset editor every corner must stay within ±256 on world
                                // X and Z; Quad2.y holds world Z. Elsewhere, the game-area check
                                // applies unless the area check is waived for outside connections
                                // or procedurally placed nets without a visible overlay.
                                if ((properties.m_mode & ItemClass.Availability.AssetEditor) != ItemClass.Availability.None)
                                {
                                    float areaLimit = 256f;
                                    if (quad2.a.x < -areaLimit || quad2.a.x > areaLimit || quad2.a.y < -areaLimit || quad2.a.y > areaLimit)
                                    {
                                        toolErrors |= ToolBase.ToolErrors.OutOfArea;
                                    }
                                    if (quad2.b.x < -areaLimit || quad2.b.x > areaLimit || quad2.b.y < -areaLimit || quad2.b.y > areaLimit)
                                    {
                                        toolErrors |= ToolBase.ToolErrors.OutOfArea;
                                    }
                                    if (quad2.c.x < -areaLimit || quad2.c.x > areaLimit || quad2.c.y < -areaLimit || quad2.c.y > areaLimit)
                                    {
                                        toolErrors |= ToolBase.ToolErrors.OutOfArea;
                                    }
                                    if (quad2.d.x < -areaLimit || quad2.d.x > areaLimit || quad2.d.y < -areaLimit || quad2.d.y > areaLimit)
                                    {
                                        toolErrors |= ToolBase.ToolErrors.OutOfArea;
                                    }
                                }
                                else if (!ignoreArea && ColossalFramework.Singleton<GameAreaManager>.instance.QuadOutOfArea(quad2))
                                {
                                    toolErrors |= ToolBase.ToolErrors.OutOfArea;
                                }
                                if ((properties.m_mode & ItemClass.Availability.AssetEditor) != ItemClass.Availability.None)
                                {
                                    float areaLimit = 256f;
                                    if (quad3.a.x < -areaLimit || quad3.a.x > areaLimit || quad3.a.y < -areaLimit || quad3.a.y > areaLimit)
                                    {
                                        toolErrors |= ToolBase.ToolErrors.OutOfArea;
                                    }
                                    if (quad3.b.x < -areaLimit || quad3.b.x > areaLimit || quad3.b.y < -areaLimit || quad3.b.y > areaLimit)
                                    {
                                        toolErrors |= ToolBase.ToolErrors.OutOfArea;
                                    }
                                    if (quad3.c.x < -areaLimit || quad3.c.x > areaLimit || quad3.c.y < -areaLimit || quad3.c.y > areaLimit)
                                    {
                                        toolErrors |= ToolBase.ToolErrors.OutOfArea;
                                    }
                                    if (quad3.d.x < -areaLimit || quad3.d.x > areaLimit || quad3.d.y < -areaLimit || quad3.d.y > areaLimit)
                                    {
                                        toolErrors |= ToolBase.ToolErrors.OutOfArea;
                                    }
                                }
                                else if (!ignoreArea && ColossalFramework.Singleton<GameAreaManager>.instance.QuadOutOfArea(quad3))
                                {
                                    toolErrors |= ToolBase.ToolErrors.OutOfArea;
                                }
                            }
                        }
                        // Each step advances the quad's far edge to the next curve sample and then
                        // slides it forward, so the quads tile the curve without gaps.
                        for (int collisionStep = 1; collisionStep <= collisionSteps; collisionStep++)
                        {
                            ushort ignoreNode = 0;
                            ushort ignoreNode2 = 0;
                            ushort ignoreSegment = 0;
                            ushort ignoreBuilding2 = 0;
                            bool ignoreArea = parkway;
                            // What each step may touch without counting as a collision depends on
                            // its position. A single upgraded segment ignores both end nodes, and
                            // the first half of the steps ignores the start building while the
                            // second half ignores the end building. The first half of the first
                            // segment ignores the start node, segment and building, and the second
                            // half of the last segment ignores the end's. Interior segments ignore
                            // their shared start node in the first half. For example, with 16
                            // steps the first half is steps 1 to 8.
                            if (upgradeSegment != 0 && segmentCount == 1)
                            {
                                ignoreNode = startPoint.m_node;
                                ignoreNode2 = endPoint.m_node;
                                if (collisionStep * 2 > collisionSteps)
                                {
                                    ignoreBuilding2 = GetIgnoredBuilding(endPoint);
                                }
                                else
                                {
                                    ignoreBuilding2 = GetIgnoredBuilding(startPoint);
                                }
                            }
                            else if (n == 1 && (collisionStep - 1) * 2 < collisionSteps)
                            {
                                ignoreNode = startPoint.m_node;
                                if (n == segmentCount && collisionStep * 2 >= collisionSteps)
                                {
                                    ignoreNode2 = endPoint.m_node;
                                }
                                ignoreSegment = startPoint.m_segment;
                                ignoreBuilding2 = GetIgnoredBuilding(startPoint);
                                ignoreArea |= startPoint.m_outside;
                            }
                            else if (n == segmentCount && collisionStep * 2 > collisionSteps)
                            {
                                ignoreNode = endPoint.m_node;
                                if (n == 1 && (collisionStep - 1) * 2 <= collisionSteps)
                                {
                                    ignoreNode2 = startPoint.m_node;
                                }
                                ignoreSegment = endPoint.m_segment;
                                ignoreBuilding2 = GetIgnoredBuilding(endPoint);
                                ignoreArea |= endPoint.m_outside;
                            }
                            else if ((collisionStep - 1) * 2 < collisionSteps)
                            {
                                ignoreNode = node;
                            }
                            Vector3 curvePos = Bezier3.Position(position, middlePos3, middlePos4, nextPosition, (float)collisionStep / (float)collisionSteps);
                            offset = Bezier3.Tangent(position, middlePos3, middlePos4, nextPosition, (float)collisionStep / (float)collisionSteps);
                            offset = new Vector3(offset.z, 0f, -offset.x).normalized * collisionHalfWidth;
                            quad.b = curvePos - offset;
                            quad.c = curvePos + offset;
                            float min2 = Mathf.Min(Mathf.Min(quad.a.y, quad.b.y), Mathf.Min(quad.c.y, quad.d.y)) + segmentInfo.m_minHeight;
                            float max2 = Mathf.Max(Mathf.Max(quad.a.y, quad.b.y), Mathf.Max(quad.c.y, quad.d.y)) + segmentInfo.m_maxHeight;
                            Quad2 quad4 = Quad2.XZ(quad);
                            ColossalFramework.Singleton<NetManager>.instance.OverlapQuad(quad4, min2, max2, collisionType, collisionLayers, collisionLayersExcluded, ignoreNode, ignoreNode2, ignoreSegment, segmentCollisions);
                            ColossalFramework.Singleton<BuildingManager>.instance.OverlapQuad(quad4, min2, max2, collisionType, collisionLayers, ignoreBuilding2, ignoreNode, ignoreNode2, buildingCollisions);
                            if (test)
                            {
                                if ((properties.m_mode & ItemClass.Availability.AssetEditor) != ItemClass.Availability.None)
                                {
                                    float areaLimit = 256f;
                                    if (quad4.a.x < -areaLimit || quad4.a.x > areaLimit || quad4.a.y < -areaLimit || quad4.a.y > areaLimit)
                                    {
                                        toolErrors |= ToolBase.ToolErrors.OutOfArea;
                                    }
                                    if (quad4.b.x < -areaLimit || quad4.b.x > areaLimit || quad4.b.y < -areaLimit || quad4.b.y > areaLimit)
                                    {
                                        toolErrors |= ToolBase.ToolErrors.OutOfArea;
                                    }
                                    if (quad4.c.x < -areaLimit || quad4.c.x > areaLimit || quad4.c.y < -areaLimit || quad4.c.y > areaLimit)
                                    {
                                        toolErrors |= ToolBase.ToolErrors.OutOfArea;
                                    }
                                    if (quad4.d.x < -areaLimit || quad4.d.x > areaLimit || quad4.d.y < -areaLimit || quad4.d.y > areaLimit)
                                    {
                                        toolErrors |= ToolBase.ToolErrors.OutOfArea;
                                    }
                                }
                                else if (!ignoreArea && ColossalFramework.Singleton<GameAreaManager>.instance.QuadOutOfArea(quad4))
                                {
                                    toolErrors |= ToolBase.ToolErrors.OutOfArea;
                                }
                            }
                            quad.a = quad.b;
                            quad.d = quad.c;
                        }
                        // The end cap mirrors the start cap, reaching forward from nextPosition by
                        // endRadius, and uses the last swept offset for the end tangent.
                        if (n == segmentCount && upgradeSegment == 0 && segmentInfo.m_clipSegmentEnds && endRadius != 0f && endPoint.m_node == 0 && endPoint.m_segment == 0)
                        {
                            Vector3 corner1 = nextPosition;
                            corner1.x -= offset.x * 0.8f + offset.z * 0.6f * endRadius / collisionHalfWidth;
                            corner1.z -= offset.z * 0.8f - offset.x * 0.6f * endRadius / collisionHalfWidth;
                            Vector3 corner2 = nextPosition;
                            corner2.x += offset.x * 0.8f - offset.z * 0.6f * endRadius / collisionHalfWidth;
                            corner2.z += offset.z * 0.8f + offset.x * 0.6f * endRadius / collisionHalfWidth;
                            Vector3 corner3 = nextPosition;
                            corner3.x -= offset.x * 0.3f + offset.z * endRadius / collisionHalfWidth;
                            corner3.z -= offset.z * 0.3f - offset.x * endRadius / collisionHalfWidth;
                            Vector3 corner4 = nextPosition;
                            corner4.x += offset.x * 0.3f - offset.z * endRadius / collisionHalfWidth;
                            corner4.z += offset.z * 0.3f + offset.x * endRadius / collisionHalfWidth;
                            float min3 = nextPosition.y + segmentInfo.m_minHeight;
                            float max3 = nextPosition.y + segmentInfo.m_maxHeight;
                            Quad2 quad5 = Quad2.XZ(quad.a, corner1, corner2, quad.d);
                            Quad2 quad6 = Quad2.XZ(corner1, corner3, corner4, corner2);
                            ColossalFramework.Singleton<NetManager>.instance.OverlapQuad(quad5, min3, max3, collisionType, collisionLayers, collisionLayersExcluded, endPoint.m_node, 0, endPoint.m_segment, segmentCollisions);
                            ColossalFramework.Singleton<NetManager>.instance.OverlapQuad(quad6, min3, max3, collisionType, collisionLayers, collisionLayersExcluded, endPoint.m_node, 0, endPoint.m_segment, segmentCollisions);
                            ColossalFramework.Singleton<BuildingManager>.instance.OverlapQuad(quad5, min3, max3, collisionType, collisionLayers, GetIgnoredBuilding(endPoint), endPoint.m_node, 0, buildingCollisions);
                            ColossalFramework.Singleton<BuildingManager>.instance.OverlapQuad(quad6, min3, max3, collisionType, collisionLayers, GetIgnoredBuilding(endPoint), endPoint.m_node, 0, buildingCollisions);
                            if (test)
                            {
                                bool ignoreArea = parkway || endPoint.m_outside;
                                if ((properties.m_mode & ItemClass.Availability.AssetEditor) != ItemClass.Availability.None)
                                {
                                    float areaLimit = 256f;
                                    if (quad5.a.x < -areaLimit || quad5.a.x > areaLimit || quad5.a.y < -areaLimit || quad5.a.y > areaLimit)
                                    {
                                        toolErrors |= ToolBase.ToolErrors.OutOfArea;
                                    }
                                    if (quad5.b.x < -areaLimit || quad5.b.x > areaLimit || quad5.b.y < -areaLimit || quad5.b.y > areaLimit)
                                    {
                                        toolErrors |= ToolBase.ToolErrors.OutOfArea;
                                    }
                                    if (quad5.c.x < -areaLimit || quad5.c.x > areaLimit || quad5.c.y < -areaLimit || quad5.c.y > areaLimit)
                                    {
                                        toolErrors |= ToolBase.ToolErrors.OutOfArea;
                                    }
                                    if (quad5.d.x < -areaLimit || quad5.d.x > areaLimit || quad5.d.y < -areaLimit || quad5.d.y > areaLimit)
                                    {
                                        toolErrors |= ToolBase.ToolErrors.OutOfArea;
                                    }
                                }
                                else if (!ignoreArea && ColossalFramework.Singleton<GameAreaManager>.instance.QuadOutOfArea(quad5))
                                {
                                    toolErrors |= ToolBase.ToolErrors.OutOfArea;
                                }
                                if ((properties.m_mode & ItemClass.Availability.AssetEditor) != ItemClass.Availability.None)
                                {
                                    float areaLimit = 256f;
                                    if (quad6.a.x < -areaLimit || quad6.a.x > areaLimit || quad6.a.y < -areaLimit || quad6.a.y > areaLimit)
                                    {
                                        toolErrors |= ToolBase.ToolErrors.OutOfArea;
                                    }
                                    if (quad6.b.x < -areaLimit || quad6.b.x > areaLimit || quad6.b.y < -areaLimit || quad6.b.y > areaLimit)
                                    {
                                        toolErrors |= ToolBase.ToolErrors.OutOfArea;
                                    }
                                    if (quad6.c.x < -areaLimit || quad6.c.x > areaLimit || quad6.c.y < -areaLimit || quad6.c.y > areaLimit)
                                    {
                                        toolErrors |= ToolBase.ToolErrors.OutOfArea;
                                    }
                                    if (quad6.d.x < -areaLimit || quad6.d.x > areaLimit || quad6.d.y < -areaLimit || quad6.d.y > areaLimit)
                                    {
                                        toolErrors |= ToolBase.ToolErrors.OutOfArea;
                                    }
                                }
                                else if (!ignoreArea && ColossalFramework.Singleton<GameAreaManager>.instance.QuadOutOfArea(quad6))
                                {
                                    toolErrors |= ToolBase.ToolErrors.OutOfArea;
                                }
                            }
                        }
                    }
                    // Node buildings at later nodes are tested too, ignoring the end point's own
                    // node, segment and building only at the last node.
                    if (nodeBuildingInfo != null && (netNode.m_flags & NetNode.Flags.Outside) == NetNode.Flags.None)
                    {
                        ushort ignoreNode3 = (n == segmentCount) ? endPoint.m_node : ((ushort)0);
                        ushort ignoreSegment2 = (n == segmentCount) ? endPoint.m_segment : ((ushort)0);
                        ushort ignoreBuilding3 = (n == segmentCount) ? GetIgnoredBuilding(endPoint) : ((ushort)0);
                        Vector3 pos4 = nextPosition;
                        pos4.y += heightOffset;
                        extraErrors = TestNodeBuilding(nodeBuildingInfo, pos4, nextDirection, ignoreNode3, ignoreSegment2, ignoreBuilding3, test, segmentCollisions, buildingCollisions);
                        if (test && extraErrors != ToolBase.ToolErrors.None)
                        {
                            toolErrors |= extraErrors;
                        }
                    }
                    if (test)
                    {
                        // In test mode cost accumulates across segments. NotEnoughMoney is flagged
                        // when the construction budget cannot cover the running total, checked
                        // without spending.
                        cost += segmentInfo.m_netAI.GetConstructionCost(position, nextPosition, startHeight, endHeight);
                        if (needMoney && cost > 0 && ColossalFramework.Singleton<EconomyManager>.instance.PeekResource(EconomyManager.Resource.Construction, cost) != cost)
                        {
                            toolErrors |= ToolBase.ToolErrors.NotEnoughMoney;
                        }
                        // Nets that are not underground, water-built or water-ignoring fail when
                        // either end lies below a positive water level.
                        if (!segmentInfo.m_netAI.BuildUnderground() && !segmentInfo.m_netAI.BuildOnWater() && !segmentInfo.m_netAI.IgnoreWater())
                        {
                            float waterLevel1 = ColossalFramework.Singleton<TerrainManager>.instance.WaterLevel(VectorUtils.XZ(position));
                            float waterLevel2 = ColossalFramework.Singleton<TerrainManager>.instance.WaterLevel(VectorUtils.XZ(nextPosition));
                            if ((waterLevel1 > position.y && waterLevel1 > 0f) || (waterLevel2 > nextPosition.y && waterLevel2 > 0f))
                            {
                                toolErrors |= ToolBase.ToolErrors.CannotBuildOnWater;
                            }
                        }
                        // The endpoints' own node and segment are passed so that CanCreateSegment
                        // and both CanConnectTo checks judge only the joints this segment actually
                        // makes.
                        ushort ignoreNode4 = 0;
                        ushort ignoreSegment3 = 0;
                        ushort ignoreNode5 = 0;
                        ushort ignoreSegment4 = 0;
                        if (n == 1)
                        {
                            ignoreNode4 = startPoint.m_node;
                            ignoreSegment3 = startPoint.m_segment;
                        }
                        if (n == segmentCount)
                        {
                            ignoreNode5 = endPoint.m_node;
                            ignoreSegment4 = endPoint.m_segment;
                        }
                        toolErrors |= CanCreateSegment(segmentInfo, ignoreNode4, ignoreSegment3, ignoreNode5, ignoreSegment4, upgradeSegment, position, nextPosition, currentDirection, -nextDirection, segmentCollisions, testEnds);
                        toolErrors |= segmentInfo.m_netAI.CanConnectTo(ignoreNode4, ignoreSegment3, segmentCollisions);
                        toolErrors |= segmentInfo.m_netAI.CanConnectTo(ignoreNode5, ignoreSegment4, segmentCollisions);
                    }
                    else
                    {
                        // In build mode each segment's price is added and then fetched. cost
                        // afterwards holds only the unpaid remainder, and any remainder flags
                        // NotEnoughMoney, although creation still goes ahead.
                        cost += segmentInfo.m_netAI.GetConstructionCost(position, nextPosition, startHeight, endHeight);
                        if (needMoney && cost > 0)
                        {
                            cost -= ColossalFramework.Singleton<EconomyManager>.instance.FetchResource(EconomyManager.Resource.Construction, cost, segmentInfo.m_class);
                            if (cost > 0)
                            {
                                toolErrors |= ToolBase.ToolErrors.NotEnoughMoney;
                            }
                        }
                        // A missing current node means an earlier creation failed, so this segment
                        // cannot be built either.
                        bool failed = node == 0;
                        bool endNodeCreated = false;
                        ushort nextNode = endPoint.m_node;
                        // A next node is made unless this is the last segment and the end point
                        // already has one. On the last segment an end lying on a segment splits
                        // it, and otherwise a node is created with the same flag and elevation
                        // rules as the start node.
                        if (n != segmentCount || nextNode == 0)
                        {
                            if (n == segmentCount && endPoint.m_segment != 0)
                            {
                                if (SplitSegment(endPoint.m_segment, out nextNode, nextPosition))
                                {
                                    endNodeCreated = true;
                                }
                                else
                                {
                                    failed = true;
                                }
                                endPoint.m_segment = 0;
                            }
                            else if (ColossalFramework.Singleton<NetManager>.instance.CreateNode(out nextNode, ref ColossalFramework.Singleton<SimulationManager>.instance.m_randomizer, currentNodeInfo, nextPosition, ColossalFramework.Singleton<SimulationManager>.instance.m_currentBuildIndex))
                            {
                                if (n == segmentCount && endPoint.m_outside)
                                {
                                    ColossalFramework.Singleton<NetManager>.instance.m_nodes.m_buffer[(int)nextNode].m_flags |= NetNode.Flags.Outside;
                                }
                                if (endHeight < -8f && (currentNodeInfo.m_netAI.SupportUnderground() || currentNodeInfo.m_netAI.IsUnderground()))
                                {
                                    ColossalFramework.Singleton<NetManager>.instance.m_nodes.m_buffer[(int)nextNode].m_flags |= NetNode.Flags.Underground;
                                }
                                if (nodeBuffer.m_buffer[n].m_double)
                                {
                                    ColossalFramework.Singleton<NetManager>.instance.m_nodes.m_buffer[(int)nextNode].m_flags |= NetNode.Flags.Double;
                                }
                                if (currentNodeInfo.m_netAI.IsUnderground())
                                {
                                    ColossalFramework.Singleton<NetManager>.instance.m_nodes.m_buffer[(int)nextNode].m_elevation = (byte)Mathf.Clamp(Mathf.RoundToInt(-nodeBuffer[n].m_elevation), 0, 255);
                                }
                                else if (currentNodeInfo.m_netAI.IsOverground() && (nodeBuffer[n].m_elevation > 0.1f || nodeBuffer[n].m_position.y - nodeBuffer[n].m_terrainHeight > 0.1f))
                                {
                                    ColossalFramework.Singleton<NetManager>.instance.m_nodes.m_buffer[(int)nextNode].m_elevation = (byte)Mathf.Clamp(Mathf.RoundToInt(nodeBuffer[n].m_elevation), 1, 255);
                                }
                                else
                                {
                                    ColossalFramework.Singleton<NetManager>.instance.m_nodes.m_buffer[(int)nextNode].m_flags |= NetNode.Flags.OnGround;
                                }
                                ColossalFramework.Singleton<SimulationManager>.instance.m_currentBuildIndex += 1u;
                                endNodeCreated = true;
                            }
                            else
                            {
                                failed = true;
                            }
                            if (n == segmentCount)
                            {
                                endPoint.m_node = nextNode;
                            }
                        }
                        // Straight segments between nodes of equal stored elevation may shift
                        // their first or last node through TryMoveNode. The moved start position
                        // then serves as the reference when the end node is moved.
                        if (!failed && !curved && ColossalFramework.Singleton<NetManager>.instance.m_nodes.m_buffer[(int)node].m_elevation == ColossalFramework.Singleton<NetManager>.instance.m_nodes.m_buffer[(int)nextNode].m_elevation)
                        {
                            Vector3 refPos1 = position;
                            if (n == 1)
                            {
                                TryMoveNode(ref node, ref currentDirection, segmentInfo, nextPosition);
                                refPos1 = ColossalFramework.Singleton<NetManager>.instance.m_nodes.m_buffer[(int)node].m_position;
                            }
                            if (n == segmentCount)
                            {
                                Vector3 dir2 = -nextDirection;
                                TryMoveNode(ref nextNode, ref dir2, segmentInfo, refPos1);
                                nextDirection = -dir2;
                            }
                        }
                        if (!failed)
                        {
                            // Every path creates the same road but chooses which node is its
                            // start: the double or underground node comes first, and on curves the
                            // segments at even distance from the end are reversed. Reversed
                            // segments swap their nodes and directions and negate invertSegment,
                            // so the traffic direction is preserved.
                            if (nodeBuffer.m_buffer[n].m_double || enteringUnderground)
                            {
                                failed = !ColossalFramework.Singleton<NetManager>.instance.CreateSegment(out segment, ref ColossalFramework.Singleton<SimulationManager>.instance.m_randomizer, segmentInfo, null, nextNode, node, -nextDirection, currentDirection, buildIndex, ColossalFramework.Singleton<SimulationManager>.instance.m_currentBuildIndex, !invertSegment);
                            }
                            else if (nodeBuffer.m_buffer[n - 1].m_double || leavingUnderground)
                            {
                                failed = !ColossalFramework.Singleton<NetManager>.instance.CreateSegment(out segment, ref ColossalFramework.Singleton<SimulationManager>.instance.m_randomizer, segmentInfo, null, node, nextNode, currentDirection, -nextDirection, buildIndex, ColossalFramework.Singleton<SimulationManager>.instance.m_currentBuildIndex, invertSegment);
                            }
                            else if ((((segmentCount - n) & 1) == 0) && n != 1 && curved)
                            {
                                failed = !ColossalFramework.Singleton<NetManager>.instance.CreateSegment(out segment, ref ColossalFramework.Singleton<SimulationManager>.instance.m_randomizer, segmentInfo, null, nextNode, node, -nextDirection, currentDirection, buildIndex, ColossalFramework.Singleton<SimulationManager>.instance.m_currentBuildIndex, !invertSegment);
                            }
                            else
                            {
                                failed = !ColossalFramework.Singleton<NetManager>.instance.CreateSegment(out segment, ref ColossalFramework.Singleton<SimulationManager>.instance.m_randomizer, segmentInfo, null, node, nextNode, currentDirection, -nextDirection, buildIndex, ColossalFramework.Singleton<SimulationManager>.instance.m_currentBuildIndex, invertSegment);
                            }
                            if (!failed)
                            {
                                noSegmentCreated = false;
                                createdSegments[n - 1] = segment;
                                // New segments inherit the upgraded segment's yield flags, name
                                // seed, custom name and adjusted bit. For fresh builds these stay
                                // at their defaults.
                                ColossalFramework.Singleton<NetManager>.instance.m_segments.m_buffer[(int)segment].m_flags |= yieldFlags;
                                if (nameSeed != 0)
                                {
                                    ColossalFramework.Singleton<NetManager>.instance.m_segments.m_buffer[(int)segment].m_nameSeed = nameSeed;
                                }
                                if (customName != null)
                                {
                                    ColossalFramework.Singleton<NetManager>.instance.m_segments.m_buffer[(int)segment].m_flags |= NetSegment.Flags.CustomName;
                                    InstanceID segmentID2 = InstanceID.Empty;
                                    segmentID2.NetSegment = segment;
                                    ColossalFramework.Singleton<InstanceManager>.instance.SetName(segmentID2, customName);
                                }
                                if (adjusted)
                                {
                                    ColossalFramework.Singleton<NetManager>.instance.m_adjustedSegments[(int)(segment >> 6)] |= 1uL << (int)segment;
                                }
                                // Each segment advances the global build index by 2, and
                                // buildIndex follows it so that the next segment is stamped after
                                // this one.
                                ColossalFramework.Singleton<SimulationManager>.instance.m_currentBuildIndex += 2u;
                                buildIndex = ColossalFramework.Singleton<SimulationManager>.instance.m_currentBuildIndex;
                                DispatchPlacementEffect(position, middlePos3, middlePos4, nextPosition, info.m_halfWidth, false);
                                // secondarySegmentInfo is the replaced segment's NetInfo in an
                                // upgrade build, and null otherwise.
                                segmentInfo.m_netAI.ManualActivation(segment, ref ColossalFramework.Singleton<NetManager>.instance.m_segments.m_buffer[(int)segment], secondarySegmentInfo);
                            }
                        }
                        // On failure, nodes created in this iteration are released so that no
                        // dangling nodes remain. Because startNodeCreated is reset after every
                        // iteration, the start node can only be released in the first one.
                        if (failed)
                        {
                            if (startNodeCreated && node != 0)
                            {
                                ColossalFramework.Singleton<NetManager>.instance.ReleaseNode(node);
                                node = 0;
                            }
                            if (endNodeCreated && nextNode != 0)
                            {
                                ColossalFramework.Singleton<NetManager>.instance.ReleaseNode(nextNode);
                                nextNode = 0;
                            }
                        }
                        // The next node and the new segment are attached to the node building in
                        // the same way as the start node. Untouchable marks both as already
                        // attached.
                        if (nodeBuilding != 0 && nextNode != 0 && ((ColossalFramework.Singleton<NetManager>.instance.m_nodes.m_buffer[(int)nextNode].m_flags & NetNode.Flags.Untouchable) == NetNode.Flags.None))
                        {
                            ColossalFramework.Singleton<NetManager>.instance.m_nodes.m_buffer[(int)nextNode].m_flags |= NetNode.Flags.Untouchable;
                            ColossalFramework.Singleton<NetManager>.instance.m_nodes.m_buffer[(int)nextNode].m_nextBuildingNode = ColossalFramework.Singleton<BuildingManager>.instance.m_buildings.m_buffer[(int)nodeBuilding].m_netNode;
                            ColossalFramework.Singleton<BuildingManager>.instance.m_buildings.m_buffer[(int)nodeBuilding].m_netNode = nextNode;
                        }
                        if (nodeBuilding != 0 && segment != 0 && ((ColossalFramework.Singleton<NetManager>.instance.m_segments.m_buffer[(int)segment].m_flags & NetSegment.Flags.Untouchable) == NetSegment.Flags.None))
                        {
                            ColossalFramework.Singleton<NetManager>.instance.m_segments.m_buffer[(int)segment].m_flags |= NetSegment.Flags.Untouchable;
                        }
                        // The next node becomes the start of the following segment. If it was
                        // released it is now 0, which makes the following segment fail too.
                        node = nextNode;
                    }
                }
                position = nextPosition;
                currentDirection = nextDirection;
                startNodeCreated = false;
            }
            // After at least one segment is built on a pedestrian-zone or public-transport road
            // with auto-paint on, each segment is assigned a pedestrian-zone park and the park
            // area is painted along the road.
            if (!noSegmentCreated && info.IsPedestrianZoneOrPublicTransportRoad() && m_autoPaintPedZone.value)
            {
                // The park search radius extends 32 beyond the road's half-width. Painting uses
                // double this size where neighbouring segments share the same park.
                float brushRadius = info.m_halfWidth + 32f;
                byte[] parks = new byte[segmentCount];
                for (int segIndex = 0; segIndex < segmentCount; segIndex++)
                {
                    ushort segmentId = createdSegments[segIndex];
                    ushort startNode = ColossalFramework.Singleton<NetManager>.instance.m_segments.m_buffer[(int)segmentId].m_startNode;
                    ushort endNode = ColossalFramework.Singleton<NetManager>.instance.m_segments.m_buffer[(int)segmentId].m_endNode;
                    // Looks for a park at the start node, then at the end node, then at the
                    // segment middle, and finally within brushRadius of the middle. A result of 0
                    // means no park was found.
                    if (parks[segIndex] == 0)
                    {
                        parks[segIndex] = ColossalFramework.Singleton<DistrictManager>.instance.GetPark(ColossalFramework.Singleton<NetManager>.instance.m_nodes.m_buffer[(int)startNode].m_position, 0f, DistrictPark.ParkType.PedestrianZone);
                    }
                    if (parks[segIndex] == 0)
                    {
                        parks[segIndex] = ColossalFramework.Singleton<DistrictManager>.instance.GetPark(ColossalFramework.Singleton<NetManager>.instance.m_nodes.m_buffer[(int)endNode].m_position, 0f, DistrictPark.ParkType.PedestrianZone);
                    }
                    if (parks[segIndex] == 0)
                    {
                        parks[segIndex] = ColossalFramework.Singleton<DistrictManager>.instance.GetPark(ColossalFramework.Singleton<NetManager>.instance.m_segments.m_buffer[(int)segmentId].m_middlePosition, 0f, DistrictPark.ParkType.PedestrianZone);
                    }
                    if (parks[segIndex] == 0)
                    {
                        parks[segIndex] = ColossalFramework.Singleton<DistrictManager>.instance.GetPark(ColossalFramework.Singleton<NetManager>.instance.m_segments.m_buffer[(int)segmentId].m_middlePosition, brushRadius, DistrictPark.ParkType.PedestrianZone);
                    }
                }
                // Spreads park IDs to segments without one. A leading gap takes the first park
                // found, a gap between two parks is split at the midpoint, and a trailing gap
                // takes the last park. For example, [0,0,5,0,0,7,0] becomes [5,5,5,5,7,7,7],
                // because the midpoint (2+5)/2 = 3 sends index 3 to 5 and index 4 to 7.
                int lastPark = 0;
                for (int current = 1; current < parks.Length; current++)
                {
                    if (parks[lastPark] != 0 && parks[current] != 0)
                    {
                        for (int fill = lastPark + 1; fill <= (lastPark + current) / 2; fill++)
                        {
                            parks[fill] = parks[lastPark];
                        }
                        for (int fill = current - 1; fill > (lastPark + current) / 2; fill--)
                        {
                            parks[fill] = parks[current];
                        }
                        lastPark = current;
                    }
                    else if (parks[current] != 0 && lastPark == 0)
                    {
                        for (int fill = current - 1; fill >= lastPark; fill--)
                        {
                            parks[fill] = parks[current];
                        }
                        lastPark = current;
                    }
                    else if (parks[lastPark] != 0 && current == parks.Length - 1)
                    {
                        for (int fill = lastPark + 1; fill <= current; fill++)
                        {
                            parks[fill] = parks[lastPark];
                        }
                        lastPark = current;
                    }
                }
                for (int segIndex = 0; segIndex < segmentCount; segIndex++)
                {
                    if (parks[segIndex] == 0)
                    {
                        continue;
                    }
                    ushort segmentId = createdSegments[segIndex];
                    ushort startNode2 = ColossalFramework.Singleton<NetManager>.instance.m_segments.m_buffer[(int)segmentId].m_startNode;
                    ushort endNode2 = ColossalFramework.Singleton<NetManager>.instance.m_segments.m_buffer[(int)segmentId].m_endNode;
                    Vector3 middlePosition = ColossalFramework.Singleton<NetManager>.instance.m_segments.m_buffer[(int)segmentId].m_middlePosition;
                    Vector3 startPos = ColossalFramework.Singleton<NetManager>.instance.m_nodes.m_buffer[(int)startNode2].m_position;
                    Vector3 endPos = ColossalFramework.Singleton<NetManager>.instance.m_nodes.m_buffer[(int)endNode2].m_position;
                    // Each half of a segment is painted with one wide brush when the neighbour on
                    // that side has the same park. Otherwise the half gets three narrower strokes,
                    // one on the road and one offset brushRadius to each side, which keeps the
                    // paint to a strip instead of spilling into a neighbouring park.
                    bool sameAsPrevious = segIndex == 0 || parks[segIndex] == parks[segIndex - 1];
                    bool sameAsNext = segIndex == segmentCount - 1 || parks[segIndex] == parks[segIndex + 1];
                    if (sameAsPrevious && sameAsNext)
                    {
                        DistrictTool.ApplyBrush(DistrictTool.Layer.Parks, parks[segIndex], brushRadius * 2f, startPos, endPos, true);
                        continue;
                    }
                    if (sameAsPrevious)
                    {
                        DistrictTool.ApplyBrush(DistrictTool.Layer.Parks, parks[segIndex], brushRadius * 2f, startPos, middlePosition, true);
                    }
                    else
                    {
                        DistrictTool.ApplyBrush(DistrictTool.Layer.Parks, parks[segIndex], brushRadius, startPos, middlePosition, true);
                        Vector3 side1 = new Vector3(middlePosition.z - startPos.z, 0f, startPos.x - middlePosition.x).normalized * brushRadius;
                        DistrictTool.ApplyBrush(DistrictTool.Layer.Parks, parks[segIndex], brushRadius, startPos + side1, middlePosition + side1, true);
                        DistrictTool.ApplyBrush(DistrictTool.Layer.Parks, parks[segIndex], brushRadius, startPos - side1, middlePosition - side1, true);
                    }
                    if (sameAsNext)
                    {
                        DistrictTool.ApplyBrush(DistrictTool.Layer.Parks, parks[segIndex], brushRadius * 2f, middlePosition, endPos, true);
                        continue;
                    }
                    DistrictTool.ApplyBrush(DistrictTool.Layer.Parks, parks[segIndex], brushRadius, middlePosition, endPos, true);
                    Vector3 side2 = new Vector3(endPos.z - middlePosition.z, 0f, middlePosition.x - endPos.x).normalized * brushRadius;
                    DistrictTool.ApplyBrush(DistrictTool.Layer.Parks, parks[segIndex], brushRadius, middlePosition + side2, endPos + side2, true);
                    DistrictTool.ApplyBrush(DistrictTool.Layer.Parks, parks[segIndex], brushRadius, middlePosition - side2, endPos - side2, true);
                }
            }
            // The final node is previewed facing back along the road, as it is the end of the last
            // segment drawn.
            if (visualize)
            {
                if (currentNodeInfo.m_netAI.DisplayTempSegment())
                {
                    RenderNode(currentNodeInfo, position, -currentDirection);
                }
            }
            else
            {
                // Segments and buildings belonging to a building being relocated are dropped from
                // the collision sets first.
                BuildingTool.IgnoreRelocateSegments(relocateBuildingID, segmentCollisions, buildingCollisions);
                // Collisions with existing segments add ObjectCollision only when no shape,
                // length, slope, height or connection error is already reported, so that the
                // player sees the more specific error.
                if (CheckCollidingSegments(segmentCollisions, buildingCollisions, upgradeSegment) && test && (toolErrors & (ToolBase.ToolErrors.InvalidShape | ToolBase.ToolErrors.TooShort | ToolBase.ToolErrors.SlopeTooSteep | ToolBase.ToolErrors.HeightTooHigh | ToolBase.ToolErrors.TooManyConnections)) == ToolBase.ToolErrors.None)
                {
                    toolErrors |= ToolBase.ToolErrors.ObjectCollision;
                }
                if (BuildingTool.CheckCollidingBuildings(null, buildingCollisions, segmentCollisions) && test)
                {
                    toolErrors |= ToolBase.ToolErrors.ObjectCollision;
                }
                // In build mode the collected colliding segments and buildings are passed to the
                // release helpers.
                if (!test)
                {
                    ReleaseNonImportantSegments(segmentCollisions);
                    BuildingTool.ReleaseNonImportantBuildings(buildingCollisions);
                }
            }
            // The NetInfo references are nulled in the caller's buffer, which keeps positions for
            // reuse but holds no NetInfo.
            for (int clearIndex = 0; clearIndex <= segmentCount; clearIndex++)
            {
                nodeBuffer.m_buffer[clearIndex].m_nodeInfo = null;
            }
            firstNode = startPoint.m_node;
            lastNode = endPoint.m_node;
            return toolErrors;
        }
        finally
        {
            // An upgrade to a cheaper road would leave a negative total, so it is reported as 0
            // and never as a refund.
            if (cost < 0)
            {
                cost = 0;
            }
            if (test || !visualize)
            {
                properties.EndColliding();
            }
        }
    }

}
