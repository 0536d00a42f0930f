/*
 * Supplies the default behaviour for a network prefab's AI, covering segments, nodes and lanes.
 * Most members are virtual defaults: no-op hooks, false or zero results, or values read straight
 * from the shared m_info. The substantial logic is in three places. GetNodeBuildingAngle picks an
 * angle from the directions of a node's segments. UpdateLanes walks and extends a segment's lane
 * chain and rebuilds each lane's curve, flags and the segment's average length.
 * CheckBuildPosition, when autofix is on, bends the middle control point using the two
 * ForceValidDirection helpers so new segments keep valid angles to existing ones.
 */
using System;
using ColossalFramework;
using ColossalFramework.Math;
using UnityEngine;

public class NetAI : PrefabAI
{
    public virtual bool isBuilding
    {
        get
        {
            return false;
        }
    }

    /// <summary>
    /// Prefab data that most defaults read: widths, heights, lanes, class, colour and build angles.
    /// It is not serialized, so it must be assigned before any member that reads it is called.
    /// </summary>
    [NonSerialized]
    public NetInfo m_info;

    public virtual Color GetColor(ushort segmentID, ref NetSegment data, InfoManager.InfoMode infoMode, InfoManager.SubInfoMode subInfoMode)
    {
        // Any active info view gets the neutral colour; the prefab's own colour is used only when
        // no info mode is set.
        if (infoMode != InfoManager.InfoMode.None)
        {
            return InfoManager.instance.m_properties.m_neutralColor;
        }

        return m_info.m_color;
    }

    public virtual Color GetColor(ushort nodeID, ref NetNode data, InfoManager.InfoMode infoMode, InfoManager.SubInfoMode subInfoMode)
    {
        // Same rule as the segment overload: neutral in any info view, the prefab colour
        // otherwise.
        if (infoMode != InfoManager.InfoMode.None)
        {
            return InfoManager.instance.m_properties.m_neutralColor;
        }

        return m_info.m_color;
    }

    public virtual bool ColorizeProps(InfoManager.InfoMode infoMode)
    {
        return false;
    }

    public virtual string GetConstructionInfo(int productionRate)
    {
        return null;
    }

    public virtual void GetNodeState(ushort nodeID, ref NetNode nodeData, ushort segmentID, ref NetSegment segmentData, out NetNode.FlagsLong flags, out Color color)
    {
        // By default the node's flags pass through unchanged and no tint is applied (white).
        flags = nodeData.flags;
        color = UnityEngine.Color.white;
    }

    public virtual void InitializePrefab()
    {
    }

    public virtual void DestroyPrefab()
    {
    }

    public virtual void GetPlacementInfoMode(out InfoManager.InfoMode mode, out InfoManager.SubInfoMode subMode, float elevation)
    {
        mode = InfoManager.InfoMode.None;
        subMode = InfoManager.SubInfoMode.Default;
    }

    public virtual bool DisplayParks()
    {
        return false;
    }

    public virtual void RenderNode(ushort nodeID, ref NetNode nodeData, RenderManager.CameraInfo cameraInfo)
    {
    }

    public virtual void CreateSegment(ushort segmentID, ref NetSegment data)
    {
    }

    public virtual void ReleaseSegment(ushort segmentID, ref NetSegment data)
    {
    }

    public virtual void SegmentLoaded(ushort segmentID, ref NetSegment data, uint version)
    {
    }

    public virtual void ParkAreaChanged(ushort segmentID, ref NetSegment data, byte oldPark, byte newPark)
    {
    }

    public virtual void ParkAreaChanged(ushort nodeID, ref NetNode data, byte oldPark, byte newPark)
    {
    }

    public virtual void SimulationStep(ushort segmentID, ref NetSegment data)
    {
    }

    public virtual void CreateNode(ushort nodeID, ref NetNode data)
    {
    }

    public virtual void ReleaseNode(ushort nodeID, ref NetNode data)
    {
    }

    public virtual void NodeLoaded(ushort nodeID, ref NetNode data, uint version)
    {
    }

    public virtual void ManualActivation(ushort segmentID, ref NetSegment data, NetInfo oldInfo)
    {
    }

    public virtual void ManualDeactivation(ushort segmentID, ref NetSegment data)
    {
    }

    /// <summary>
    /// Zero means no node button was hit.
    /// </summary>
    public virtual int RayCastNodeButton(ushort nodeID, ref NetNode data, ColossalFramework.Math.Segment3 ray)
    {
        return 0;
    }

    public virtual void ClickNodeButton(ushort nodeID, ref NetNode data, int index)
    {
    }

    public virtual void GetNoiseAccumulation(out int noiseAccumulation, out float noiseRadius)
    {
        noiseAccumulation = 0;
        noiseRadius = 0;
    }

    public virtual void GetTransportAccumulation(out int publicTransportAccumulation, out float publicTransportRadius)
    {
        publicTransportAccumulation = 0;
        publicTransportRadius = 0;
    }

    public virtual void AfterSplitOrMove(ushort nodeID, ref NetNode data, ushort origNodeID1, ushort origNodeID2)
    {
    }

    public virtual void TrafficDirectionUpdated(ushort nodeID, ref NetNode data)
    {
    }

    public virtual void AfterTerrainUpdate(ushort nodeID, ref NetNode data)
    {
    }

    public virtual void AfterTerrainUpdate(ushort segmentID, ref NetSegment data)
    {
    }

    public virtual void SimulationStep(ushort nodeID, ref NetNode data)
    {
    }

    public virtual void GetNodeBuilding(ushort nodeID, ref NetNode data, out BuildingInfo building, out float heightOffset)
    {
        // No building is placed on nodes by default, so the height offset is meaningless and left
        // at zero.
        building = null;
        heightOffset = 0;
    }

    /// <summary>
    /// Returns an angle in turns (fractions of a full circle) that lies in the middle of the widest
    /// empty sector around the node. Each connected segment contributes its outward direction and
    /// the opposite direction. Up to 8 segments give up to 16 entries, written into NetManager's
    /// shared m_angleBuffer, so that buffer must hold at least 16 values and is overwritten on
    /// every call. A node with no segments returns 0.
    /// </summary>
    public virtual float GetNodeBuildingAngle(ushort nodeID, ref NetNode data)
    {
        NetManager instance = NetManager.instance;
        float[] temp = instance.m_angleBuffer;
        int angleCount = 0;
        // A node has 8 segment slots, and empty slots hold 0.
        for (int i = 0; i < 8; i++)
        {
            ushort segment = data.GetSegment(i);

            if (segment != 0)
            {
                ushort startNode = instance.m_segments.m_buffer[(int)segment].m_startNode;

                Vector3 dir;
                // Segment directions are stored per end, so the direction at whichever end touches
                // this node is used.
                if (nodeID == startNode)
                {
                    dir = instance.m_segments.m_buffer[(int)segment].m_startDirection;
                }
                else
                {
                    dir = instance.m_segments.m_buffer[(int)segment].m_endDirection;
                }

                // Multiplying by 0.15915494 (1/2π) converts radians to turns, and the +1.25 offset
                // keeps the value positive before the fractional part is taken. For example,
                // direction (0,0,-1) gives Atan2(0,1)=0, so 1.25 becomes 0.25 and its opposite
                // becomes 0.75. Direction (1,0,0) gives 0.5 and 0.0.
                float angle = (Mathf.Atan2(dir.x, -dir.z) * 0.15915494f) + 1.25f;
                temp[angleCount++] = angle - Mathf.Floor(angle);

                angle += 0.5f;
                temp[angleCount++] = angle - Mathf.Floor(angle);
            }
        }

        float averageAngle = 0f;
        if (angleCount != 0)
        {
            // With a single segment there are exactly two opposite entries, and the result is the
            // first plus a quarter turn. This value is not wrapped, so it can exceed 1.
            if (angleCount == 2)
            {
                averageAngle = temp[0] + 0.75f;
            }
            else
            {
                // Bubble sort into ascending order. Here swapped is true when a pass made no
                // exchange, and the loop repeats until such a pass occurs.
                bool swapped;
                do
                {
                    swapped = true;
                    for (int n = 1; n < angleCount; n++)
                    {
                        float left = temp[n - 1];
                        float right = temp[n];
                        if (left > right)
                        {
                            temp[n - 1] = right;
                            temp[n] = left;
                            swapped = false;
                        }
                    }
                }
                while (!swapped);

                // Starts with the wrap-around gap from the largest angle to the smallest plus one
                // turn. Because every angle is paired with its opposite, the set repeats every
                // half turn. So (last+first)/2 marks the middle of an equally wide gap.
                float leftProp = temp[angleCount - 1];
                float rightProp = temp[0];
                float maxAngle = rightProp + 1f - leftProp;
                averageAngle = (leftProp + rightProp) * 0.5f;
                for (int k = 1; k < angleCount; k++)
                {
                    float left = temp[k - 1];
                    float right = temp[k];
                    float gap = right - left;
                    // Only a strictly wider gap replaces the candidate, so ties keep the
                    // wrap-around gap. Example with two perpendicular segments: sorted 0, 0.25,
                    // 0.5, 0.75 gives a wrap gap of 0.25 and every inner gap is also 0.25. The
                    // result therefore stays at 0.375, midway between 0.25 and 0.5.
                    if (gap > maxAngle)
                    {
                        maxAngle = gap;
                        averageAngle = (left + right) * 0.5f;
                    }
                }
            }
        }

        return averageAngle;
    }

    public virtual float GetLengthSnap()
    {
        return 8f;
    }

    public virtual void GetElevationLimits(out int min, out int max)
    {
        min = 0;
        max = 0;
    }

    /// <summary>
    /// The default ignores elevation, length and direction hints and never adds errors; it always
    /// hands back this prefab.
    /// </summary>
    public virtual NetInfo GetInfo(float minElevation, float maxElevation, float length, bool incoming, bool outgoing, bool curved, bool enableDouble, ref ToolBase.ToolErrors errors)
    {
        return m_info;
    }

    public virtual float GetNodeInfoPriority(ushort segmentID, ref NetSegment data)
    {
        return 0f;
    }

    public virtual bool RequireDoubleSegments()
    {
        return false;
    }

    public virtual bool FlattenOnlyOneDoubleSegment()
    {
        return false;
    }

    public virtual bool CanModify()
    {
        return true;
    }

    public virtual bool WantTrafficLights()
    {
        return false;
    }

    public virtual void UpdateNode(ushort nodeID, ref NetNode data)
    {
    }

    public virtual int GetConstructionCost(Vector3 startPos, Vector3 endPos, float startHeight, float endHeight)
    {
        return 0;
    }

    public virtual int GetMaintenanceCost(Vector3 startPos, Vector3 endPos)
    {
        return 0;
    }

    public virtual bool IsUnderground()
    {
        return false;
    }

    public virtual bool IsOverground()
    {
        return false;
    }

    public virtual bool BuildUnderground()
    {
        return false;
    }

    public virtual bool UseMinHeight()
    {
        return false;
    }

    public virtual bool SupportUnderground()
    {
        return false;
    }

    public virtual bool BuildOnWater()
    {
        return false;
    }

    public virtual bool IgnoreWater()
    {
        return false;
    }

    public virtual bool DisplayTempSegment()
    {
        return true;
    }

    public virtual bool Snap(ushort segmentID, ref NetSegment data, NetInfo info, Vector3 refPos, float elevation, out float distance, out Vector3 snapPos, out Vector3 snapDir)
    {
        // No snapping by default: the reference position is echoed back and false tells the caller
        // nothing was snapped.
        distance = 0f;
        snapPos = refPos;
        snapDir = Vector3.forward;
        return false;
    }

    public virtual float HeightSampleDistance()
    {
        return m_info.m_halfWidth;
    }

    public virtual bool LinearMiddleHeight()
    {
        return false;
    }

    public virtual bool SnapShoreLine()
    {
        return false;
    }

    public virtual bool NodeModifyMask(ushort nodeID, ref NetNode data, ushort segment1, ushort segment2, int index, ref TerrainModify.Surface surface, ref TerrainModify.Heights heights, ref TerrainModify.Edges edges, ref float left, ref float right, ref float leftY, ref float rightY)
    {
        // Returns true only for pass 0 and leaves every ref value untouched, so callers run
        // exactly one terrain-modify pass using their own values. The two mask methods below
        // follow the same rule.
        return index == 0;
    }

    public virtual bool SegmentModifyMask(ushort segmentID, ref NetSegment data, int index, ref TerrainModify.Surface surface, ref TerrainModify.Heights heights, ref TerrainModify.Edges edges, ref float left, ref float right, ref float leftStartY, ref float rightStartY, ref float leftEndY, ref float rightEndY)
    {
        return index == 0;
    }

    public virtual bool SegmentIterationModifyMask(ushort segmentID, ref NetSegment data, int index, float startT, float endT, ref TerrainModify.Surface surface, ref TerrainModify.Heights heights)
    {
        return index == 0;
    }

    public virtual void GetTerrainModifyRange(out float start, out float end)
    {
        // Covers the whole segment, from parameter 0 to 1.
        start = 0;
        end = 1f;
    }

    public virtual void GetRayCastHeights(ushort segmentID, ref NetSegment data, out float leftMin, out float rightMin, out float max)
    {
        // Both sides share the prefab's minimum height; subclasses can return different left and
        // right values.
        leftMin = m_info.m_minHeight;
        rightMin = m_info.m_minHeight;
        max = m_info.m_maxHeight;
    }

    public virtual float GetCollisionHalfWidth()
    {
        return m_info.m_halfWidth;
    }

    public virtual ItemClass.CollisionType GetCollisionType()
    {
        // The checks run in order, so a prefab that flattens terrain counts as terrain collision
        // even if IsUnderground is true.
        if (m_info.m_flattenTerrain)
        {
            return ItemClass.CollisionType.Terrain;
        }
        else if (IsUnderground())
        {
            return ItemClass.CollisionType.Underground;
        }
        else
        {
            return ItemClass.CollisionType.Elevated;
        }
    }

    public virtual void GetNodeFlags(ushort nodeID, ref NetNode nodeData, ushort segmentID, ref NetSegment segmentData, out NetNode.FlagsLong flags)
    {
        flags = nodeData.flags;
    }

    public virtual void NearbyLanesUpdated(ushort nodeID, ref NetNode data)
    {
    }

    public virtual void UpdateLaneConnection(ushort nodeID, ref NetNode data)
    {
    }

    public virtual bool IsCombatible(NetInfo with)
    {
        if ((object)this == with)
        {
            return true;
        }
        // Compatibility requires every one of these class and shape fields to match. The widths
        // are floats compared with ==, so any tiny difference makes them incompatible.
        if (with.m_class.m_service != m_info.m_class.m_service)
        {
            return false;
        }
        if (with.m_class.m_subService != m_info.m_class.m_subService)
        {
            return false;
        }
        if (with.m_class.m_level != m_info.m_class.m_level)
        {
            return false;
        }
        if (with.m_halfWidth != m_info.m_halfWidth)
        {
            return false;
        }
        if (with.m_pavementWidth != m_info.m_pavementWidth)
        {
            return false;
        }
        if (with.m_clipTerrain != m_info.m_clipTerrain)
        {
            return false;
        }
        if (with.m_enableMiddleNodes != m_info.m_enableMiddleNodes)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Rebuilds lane geometry and flags for a segment from m_info.m_lanes, lane i going to the i-th
    /// lane in the segment's linked chain that starts at data.m_lanes. The chain is extended when
    /// it is too short. Chain entries beyond the lane count are not touched. The result also
    /// refreshes the segment's two corner-angle bytes and m_averageLength.
    /// </summary>
    public virtual void UpdateLanes(ushort segmentID, ref NetSegment data, bool loading)
    {
        NetManager instance = Singleton<NetManager>.instance;
        // The map-wide invert-traffic setting is applied to every lane's Inverted flag below.
        bool invertTraffic = Singleton<SimulationManager>.instance.m_metaData.m_invertTraffic == SimulationMetaData.MetaBool.True;
        // Holds the previous lane in the chain so a newly created lane can be linked after it.
        uint parentLane = 0u;
        uint lane = data.m_lanes;
        Vector3 startLeft;
        Vector3 startLeftDir;
        bool smoothStart;
        // Four corner calls vary the third and fourth arguments to get the start-left, end-left,
        // start-right and end-right corners. The smooth outputs are overwritten by the right-side
        // calls, so those values reach CalculateMiddlePoints.
        data.CalculateCorner(segmentID, true, true, true, out startLeft, out startLeftDir, out smoothStart);
        Vector3 endLeft;
        Vector3 endLeftDir;
        bool smoothEnd;
        data.CalculateCorner(segmentID, true, false, true, out endLeft, out endLeftDir, out smoothEnd);
        Vector3 startRight;
        Vector3 startRightDir;
        data.CalculateCorner(segmentID, true, true, false, out startRight, out startRightDir, out smoothStart);
        Vector3 endRight;
        Vector3 endRightDir;
        data.CalculateCorner(segmentID, true, false, false, out endRight, out endRightDir, out smoothEnd);
        if ((data.m_flags & NetSegment.Flags.Invert) != NetSegment.Flags.None)
        {
            // 40.743664 is 256/2π, so each corner angle is stored with 256 steps per turn, and
            // &255 wraps negative results. For example, a vector along +z gives π/2 × 40.74 = 64.
            // In the inverted case the vector is taken the other way round, which adds half a turn
            // (128).
            data.m_cornerAngleStart = (byte)(Mathf.RoundToInt(Mathf.Atan2(startRight.z - startLeft.z, startRight.x - startLeft.x) * 40.743664f) & 255);
            data.m_cornerAngleEnd = (byte)(Mathf.RoundToInt(Mathf.Atan2(endLeft.z - endRight.z, endLeft.x - endRight.x) * 40.743664f) & 255);
        }
        else
        {
            data.m_cornerAngleStart = (byte)(Mathf.RoundToInt(Mathf.Atan2(startLeft.z - startRight.z, startLeft.x - startRight.x) * 40.743664f) & 255);
            data.m_cornerAngleEnd = (byte)(Mathf.RoundToInt(Mathf.Atan2(endRight.z - endLeft.z, endRight.x - endLeft.x) * 40.743664f) & 255);
        }
        // Segment-level yield flags become lane-level yield flags, with start and end swapped when
        // the segment is inverted.
        NetLane.Flags startFlags = NetLane.Flags.None;
        if ((data.m_flags & NetSegment.Flags.YieldStart) != NetSegment.Flags.None)
        {
            startFlags |= ((data.m_flags & NetSegment.Flags.Invert) != NetSegment.Flags.None) ? NetLane.Flags.YieldEnd : NetLane.Flags.YieldStart;
        }
        if ((data.m_flags & NetSegment.Flags.YieldEnd) != NetSegment.Flags.None)
        {
            startFlags |= ((data.m_flags & NetSegment.Flags.Invert) != NetSegment.Flags.None) ? NetLane.Flags.YieldStart : NetLane.Flags.YieldEnd;
        }
        float averageLength = 0f;
        float averageCount = 0f;
        for (int i = 0; i < m_info.m_lanes.Length; i++)
        {
            // The chain ran out. A new lane is created and linked either after the previous lane
            // or as the segment's first lane. If creation fails the loop stops, so the remaining
            // lane infos get no lane and the average covers only the lanes already done.
            if (lane == 0u)
            {
                uint newLane;
                if (Singleton<NetManager>.instance.CreateLanes(out newLane, ref Singleton<SimulationManager>.instance.m_randomizer, segmentID, 1))
                {
                    if (parentLane != 0u)
                    {
                        instance.m_lanes.m_buffer[parentLane].m_nextLane = newLane;
                    }
                    else
                    {
                        data.m_lanes = newLane;
                    }
                    lane = newLane;
                }
                else
                {
                    break;
                }
            }
            NetInfo.Lane laneInfo = m_info.m_lanes[i];
            // Maps the lane's lateral position to 0..1 across the full width. For example,
            // halfWidth 8 and position -4 give -4/16 + 0.5 = 0.25, which becomes 0.75 on an
            // inverted segment.
            float t = laneInfo.m_position / (m_info.m_halfWidth * 2) + 0.5f;
            if ((data.m_flags & NetSegment.Flags.Invert) != NetSegment.Flags.None)
            {
                t = 1f - t;
            }
            // At the start the point runs from the left corner toward the right. At the end it
            // runs from the right corner toward the left with the same t.
            Vector3 laneStart = startLeft + (startRight - startLeft) * t;
            Vector3 startDir = Vector3.Lerp(startLeftDir, startRightDir, t);
            Vector3 laneEnd = endRight + (endLeft - endRight) * t;
            Vector3 endDir = Vector3.Lerp(endRightDir, endLeftDir, t);
            // The vertical offset lifts both ends equally, so the middle points computed next
            // follow the raised line.
            laneStart.y += laneInfo.m_verticalOffset;
            laneEnd.y += laneInfo.m_verticalOffset;
            Vector3 middlePos1;
            Vector3 middlePos2;
            NetSegment.CalculateMiddlePoints(laneStart, startDir, laneEnd, endDir, smoothStart, smoothEnd, out middlePos1, out middlePos2);
            // Existing lane flags are kept except the yield bits, which are rebuilt each time. A
            // lane that only goes backward drops YieldEnd, and one that only goes forward drops
            // YieldStart. Two-way lanes keep both.
            NetLane.Flags flags2 = (NetLane.Flags)instance.m_lanes.m_buffer[lane].m_flags;
            NetLane.Flags flags3 = startFlags;
            flags2 &= ~(NetLane.Flags.YieldStart | NetLane.Flags.YieldEnd);
            if ((laneInfo.m_finalDirection & NetInfo.Direction.Both) == NetInfo.Direction.Backward)
            {
                flags3 &= ~NetLane.Flags.YieldEnd;
            }
            if ((laneInfo.m_finalDirection & NetInfo.Direction.Both) == NetInfo.Direction.Forward)
            {
                flags3 &= ~NetLane.Flags.YieldStart;
            }
            flags2 |= flags3;
            if (invertTraffic)
            {
                flags2 |= NetLane.Flags.Inverted;
            }
            else
            {
                flags2 &= ~NetLane.Flags.Inverted;
            }
            // Writes the new curve, owner and flags, and resets the target range to 0..255.
            instance.m_lanes.m_buffer[lane].m_bezier = new ColossalFramework.Math.Bezier3(laneStart, middlePos1, middlePos2, laneEnd);
            instance.m_lanes.m_buffer[lane].m_segment = segmentID;
            instance.m_lanes.m_buffer[lane].m_flags = (ushort)flags2;
            instance.m_lanes.m_buffer[lane].m_firstTarget = 0;
            instance.m_lanes.m_buffer[lane].m_lastTarget = 255;
            // UpdateLength returns the lane's length, and these lengths are summed for the segment
            // average.
            averageLength += instance.m_lanes.m_buffer[lane].UpdateLength();
            averageCount += 1f;
            parentLane = lane;
            lane = instance.m_lanes.m_buffer[lane].m_nextLane;
        }
        // Guards the division: if no lane was processed, the average is set to 0.
        if (averageCount != 0f)
        {
            data.m_averageLength = averageLength / averageCount;
        }
        else
        {
            data.m_averageLength = 0f;
        }
    }

    public virtual void UpdateSegment(ushort segmentID, ref NetSegment data)
    {
    }

    public virtual void UpdateSegmentFlags(ushort segmentID, ref NetSegment data)
    {
    }

    public virtual NetSegment.Flags UpdateSegmentFlags(ref NetNode startNode, ref NetNode endNode)
    {
        // The default marks the segment as created and sets no other flag, whatever the end nodes
        // are.
        return NetSegment.Flags.Created;
    }

    public virtual void UpdateNodeFlags(ushort nodeID, ref NetNode data)
    {
    }

    public virtual float MaxTransportWaitDistance()
    {
        return 0f;
    }

    public virtual void PathCopied(ushort segmentID, ref NetSegment data)
    {
    }

    /// <summary>
    /// Checks and optionally adjusts a three-point placement (start, middle, end). Every out value
    /// gets a default first, so callers always receive defined outputs. With test set it can report
    /// CannotUpgrade. With autofix set and bending allowed by the prefab, it bends the start and
    /// end directions away from invalid angles and moves the middle point to match.
    /// </summary>
    public virtual ToolBase.ToolErrors CheckBuildPosition(bool test, bool visualize, bool overlay, bool autofix, ref NetTool.ControlPoint startPoint, ref NetTool.ControlPoint middlePoint, ref NetTool.ControlPoint endPoint, out BuildingInfo ownerBuilding, out Vector3 ownerPosition, out Vector3 ownerDirection, out int productionRate)
    {
        ownerBuilding = null;
        ownerPosition = Vector3.zero;
        ownerDirection = Vector3.forward;
        productionRate = 0;

        ToolBase.ToolErrors toolErrors = ToolBase.ToolErrors.None;
        if (test)
        {
            // A middle segment that is also the start or end segment is ignored. Otherwise, a
            // distinct, non-collapsed segment that already uses this same prefab under the middle
            // point means there is nothing to upgrade.
            ushort segment = middlePoint.m_segment;
            if (startPoint.m_segment == segment || endPoint.m_segment == segment)
            {
                segment = 0;
            }
            if (segment != 0 && ColossalFramework.Singleton<NetManager>.instance.m_segments.m_buffer[(int)segment].Info == m_info && (ColossalFramework.Singleton<NetManager>.instance.m_segments.m_buffer[(int)segment].m_flags & NetSegment.Flags.Collapsed) == NetSegment.Flags.None)
            {
                toolErrors |= ToolBase.ToolErrors.CannotUpgrade;
            }
        }
        if (autofix && m_info.m_enableBendingSegments)
        {
            // startDir points from the start toward the middle. endDir is negated so it points
            // from the end toward the middle, and both are negated back when written out.
            Vector3 startDir = middlePoint.m_direction;
            Vector3 endDir = -endPoint.m_direction;
            Vector3 position = middlePoint.m_position;
            float minNodeDistance = m_info.GetMinNodeDistance();
            // Each of up to 3 rounds corrects the start direction, then the end direction. Results
            // are committed only in a round where neither changed. If all 3 rounds still make
            // changes, the control points are left as they were.
            for (int attempt = 0; attempt < 3; attempt++)
            {
                bool startChanged = false;
                bool endChanged = false;
                if (startPoint.m_node != 0)
                {
                    if (ForceValidDirection(m_info, ref startDir, startPoint.m_node, ref ColossalFramework.Singleton<NetManager>.instance.m_nodes.m_buffer[(int)startPoint.m_node]))
                    {
                        startChanged = true;
                    }
                }
                else if (startPoint.m_segment != 0 && ForceValidDirection(m_info, startPoint.m_position, ref startDir, startPoint.m_segment, ref ColossalFramework.Singleton<NetManager>.instance.m_segments.m_buffer[(int)startPoint.m_segment]))
                {
                    startChanged = true;
                }
                if (startChanged)
                {
                    Line2 startLine = Line2.XZ(startPoint.m_position, startPoint.m_position + startDir);
                    Line2 endLine = Line2.XZ(endPoint.m_position, endPoint.m_position + endDir);
                    bool useArc = true;
                    float startT;
                    float endT;
                    // If the two direction rays meet in XZ at least the minimum node distance
                    // along both, the middle point goes exactly at their crossing.
                    if (startLine.Intersect(endLine, out startT, out endT) && startT >= minNodeDistance && endT >= minNodeDistance)
                    {
                        position = startPoint.m_position + startDir * startT;
                        useArc = false;
                    }
                    if (useArc)
                    {
                        // Fallback: the middle point is placed at equal distance L from both ends.
                        // This forms an isosceles triangle with apex angle π-2θ, where θ is the
                        // angle between the chord and the start direction. By the law of cosines,
                        // d² = 2L²(1-cos(π-2θ)). For example, d=100 and θ=π/4 give L =
                        // √(0.5·10000/1) ≈ 70.7.
                        Vector3 offset = endPoint.m_position - startPoint.m_position;
                        Vector3 flatDir = startDir;
                        offset.y = 0f;
                        flatDir.y = 0f;
                        float sqrDistance = Vector3.SqrMagnitude(offset);
                        offset = Vector3.Normalize(offset);
                        // θ is capped at 1.17809725 rad (3π/8), so the apex angle never falls
                        // below π/4 and L stays bounded. The 0.001 floor is an extra
                        // divide-by-zero guard.
                        float angle = Mathf.Min(1.17809725f, Mathf.Acos(Vector3.Dot(offset, flatDir)));
                        float distance = Mathf.Sqrt(0.5f * sqrDistance / Mathf.Max(0.001f, 1f - Mathf.Cos(3.14159274f - 2f * angle)));
                        position = startPoint.m_position + flatDir * distance;
                        // After the middle point moves, the other end's direction is recomputed to
                        // point at it, flat in XZ.
                        endDir = position - endPoint.m_position;
                        endDir.y = 0f;
                        endDir.Normalize();
                    }
                }
                // Mirror of the start-side correction: the end direction is corrected, and any new
                // middle point then resets the start direction.
                if (endPoint.m_node != 0)
                {
                    if (ForceValidDirection(m_info, ref endDir, endPoint.m_node, ref ColossalFramework.Singleton<NetManager>.instance.m_nodes.m_buffer[(int)endPoint.m_node]))
                    {
                        endChanged = true;
                    }
                }
                else if (endPoint.m_segment != 0 && ForceValidDirection(m_info, endPoint.m_position, ref endDir, endPoint.m_segment, ref ColossalFramework.Singleton<NetManager>.instance.m_segments.m_buffer[(int)endPoint.m_segment]))
                {
                    endChanged = true;
                }
                if (endChanged)
                {
                    Line2 startLine = Line2.XZ(startPoint.m_position, startPoint.m_position + startDir);
                    Line2 endLine = Line2.XZ(endPoint.m_position, endPoint.m_position + endDir);
                    bool useArc = true;
                    float startT;
                    float endT;
                    if (startLine.Intersect(endLine, out startT, out endT) && startT >= minNodeDistance && endT >= minNodeDistance)
                    {
                        position = endPoint.m_position + endDir * endT;
                        useArc = false;
                    }
                    if (useArc)
                    {
                        Vector3 offset = startPoint.m_position - endPoint.m_position;
                        Vector3 flatDir = endDir;
                        offset.y = 0f;
                        flatDir.y = 0f;
                        float sqrDistance = Vector3.SqrMagnitude(offset);
                        offset = Vector3.Normalize(offset);
                        float angle = Mathf.Min(1.17809725f, Mathf.Acos(Vector3.Dot(offset, flatDir)));
                        float distance = Mathf.Sqrt(0.5f * sqrDistance / Mathf.Max(0.001f, 1f - Mathf.Cos(3.14159274f - 2f * angle)));
                        position = endPoint.m_position + flatDir * distance;
                        startDir = position - startPoint.m_position;
                        startDir.y = 0f;
                        startDir.Normalize();
                    }
                }
                if (!startChanged && !endChanged)
                {
                    middlePoint.m_direction = startDir;
                    endPoint.m_direction = -endDir;
                    middlePoint.m_position = position;
                    break;
                }
            }
        }
        return toolErrors;
    }

    public virtual ToolBase.ToolErrors CanConnectTo(ushort node, ushort segment, ulong[] segmentMask)
    {
        return ToolBase.ToolErrors.None;
    }

    public virtual ToolBase.ToolErrors CanUpgradeFrom(ushort segment)
    {
        return ToolBase.ToolErrors.None;
    }

    /// <summary>
    /// Adjusts a proposed outward direction at an existing node and returns true if it changed it.
    /// First it rejects a direction that lies too close to an existing segment. Otherwise it limits
    /// the bend from the straightest continuation of a same-service segment to the build angle.
    /// Only x and z are written.
    /// </summary>
    private static bool ForceValidDirection(NetInfo info, ref Vector3 direction, ushort nodeID, ref NetNode node)
    {
        NetManager instance = Singleton<NetManager>.instance;
        ItemClass connectionClass = info.GetConnectionClass();
        // 0.01 - cos(135°) ≈ 0.717, so a dot at or above this means the new direction is within
        // about 44° of an existing segment.
        float sharpLimit = 0.01f - Mathf.Cos(2.35619450f);
        // Sentinels outside the valid dot range of -1..1. The later checks against ±1.5 mean that
        // some segment was found.
        float minDot = 2f;
        float maxDot = -2f;
        Vector3 minDotDir = direction;
        Vector3 maxDotDir = direction;
        float angleLimit = 0.01f - info.m_maxBuildAngleCos;
        float maxBuildAngle = info.m_maxBuildAngle;
        for (int i = 0; i < 8; i++)
        {
            ushort segment = node.GetSegment(i);
            if (segment != 0)
            {
                NetInfo segmentInfo = instance.m_segments.m_buffer[(int)segment].Info;
                ItemClass segmentClass = segmentInfo.GetConnectionClass();
                Vector3 segmentDir;
                if (instance.m_segments.m_buffer[(int)segment].m_startNode == nodeID)
                {
                    segmentDir = instance.m_segments.m_buffer[(int)segment].m_startDirection;
                }
                else
                {
                    segmentDir = instance.m_segments.m_buffer[(int)segment].m_endDirection;
                }
                float dot = segmentDir.x * direction.x + segmentDir.z * direction.z;
                // Among segments that are too close, the one nearest the new direction is chosen.
                // A dot of 0.999 or more (nearly identical direction) is not treated as too close.
                if (dot >= sharpLimit && dot > maxDot && dot < 0.999f)
                {
                    maxDot = dot;
                    maxDotDir = segmentDir;
                }
                if (segmentClass.m_service == connectionClass.m_service)
                {
                    // Among same-service segments, the smallest dot is the one most directly
                    // opposite, i.e. the straightest continuation. The angle limits are taken from
                    // that same segment combined with this prefab: the looser cosine and the
                    // larger build angle.
                    if (dot < minDot)
                    {
                        minDot = dot;
                        minDotDir = segmentDir;
                        angleLimit = 0.01f - Mathf.Min(info.m_maxBuildAngleCos, segmentInfo.m_maxBuildAngleCos);
                        maxBuildAngle = Mathf.Max(info.m_maxBuildAngle, segmentInfo.m_maxBuildAngle);
                    }
                }
            }
        }
        if (maxDot > -1.5f)
        {
            maxDotDir.y = 0f;
            Vector3 flatDir = new Vector3(direction.x, 0f, direction.z);
            // Rotating from the reverse of the close segment toward the wish by at most 135°
            // leaves the result at least 45° from that segment.
            flatDir = Vector3.RotateTowards(-maxDotDir, flatDir, 2.35619450f, 0f);
            direction.x = flatDir.x;
            direction.z = flatDir.z;
            return true;
        }
        // minDot at or above the limit means the angle to the straight continuation exceeds the
        // allowed build angle. The direction is then pulled to within maxBuildAngle degrees
        // (0.017453292 converts degrees to radians) of the continuation.
        if (minDot < 1.5f && minDot >= angleLimit)
        {
            minDotDir.y = 0f;
            Vector3 flatDir = new Vector3(direction.x, 0f, direction.z);
            flatDir = Vector3.RotateTowards(-minDotDir, flatDir, maxBuildAngle * 0.017453292f, 0f);
            direction.x = flatDir.x;
            direction.z = flatDir.z;
            return true;
        }
        return false;
    }

    /// <summary>
    /// The same correction against a point in the middle of a segment, using the segment's
    /// direction at the closest point. A segment passes through that point both ways, so both dot
    /// and -dot are tested.
    /// </summary>
    private static bool ForceValidDirection(NetInfo info, Vector3 position, ref Vector3 direction, ushort segmentID, ref NetSegment segment)
    {
        NetInfo segmentInfo = segment.Info;
        float angleLimit = 0.01f - Mathf.Min(info.m_maxBuildAngleCos, segmentInfo.m_maxBuildAngleCos);
        float sharpLimit = 0.01f - Mathf.Cos(2.35619450f);
        Vector3 closestPos;
        Vector3 segmentDir;
        segment.GetClosestPositionAndDirection(position, out closestPos, out segmentDir);
        float dot = segmentDir.x * direction.x + segmentDir.z * direction.z;
        // Too close to either way along the segment but not nearly parallel: the start is flipped
        // so rotation begins from the side opposite the near one. The result is then at least 45°
        // from the segment line on that side.
        if ((dot >= sharpLimit && dot < 0.999f) || (-dot >= sharpLimit && dot > -0.999f))
        {
            if (dot > 0f)
            {
                segmentDir = -segmentDir;
            }
            segmentDir.y = 0f;
            Vector3 flatDir = new Vector3(direction.x, 0f, direction.z);
            flatDir = Vector3.RotateTowards(segmentDir, flatDir, 2.35619450f, 0f);
            direction.x = flatDir.x;
            direction.z = flatDir.z;
            return true;
        }
        // This holds only when the direction is more than the build angle away from both
        // directions of a same-service segment. When the build-angle cosine is below about 0.005,
        // it can never hold. The start is flipped to the nearer side, and the direction is pulled
        // to within the build angle of it.
        if (segmentInfo.GetConnectionClass().m_service == info.GetConnectionClass().m_service && dot >= angleLimit && -dot >= angleLimit)
        {
            if (dot < 0f)
            {
                segmentDir = -segmentDir;
            }
            segmentDir.y = 0f;
            Vector3 flatDir = new Vector3(direction.x, 0f, direction.z);
            flatDir = Vector3.RotateTowards(segmentDir, flatDir, Mathf.Max(info.m_maxBuildAngle, segmentInfo.m_maxBuildAngle) * 0.017453292f, 0f);
            direction.x = flatDir.x;
            direction.z = flatDir.z;
            return true;
        }
        return false;
    }

    public virtual void ConnectionSucceeded(ushort nodeID, ref NetNode data)
    {
    }

    public virtual void UpgradeFailed()
    {
    }

    public virtual void UpgradeSucceeded()
    {
    }

    public virtual void ConstructSucceeded()
    {
    }

    public virtual void BulldozeSucceeded()
    {
    }

    public virtual bool CollapseSegment(ushort segmentID, ref NetSegment data, InstanceManager.Group group, bool demolish)
    {
        return false;
    }

    public virtual void ParentCollapsed(ushort segmentID, ref NetSegment data, InstanceManager.Group group)
    {
    }

    public virtual void UpdateGuide(GuideController guideController)
    {
    }

    public virtual bool CanUpgradeTo(NetInfo info)
    {
        // Any prefab other than this exact one counts as an upgrade target.
        return (object)info != m_info;
    }

    public virtual Color32 GetGroupVertexColor(NetInfo.Segment segmentInfo, int vertexIndex)
    {
        // Uses the combined mesh's vertex colour when one exists for that index. Otherwise it
        // falls back to opaque white.
        RenderGroup.MeshData data = segmentInfo.m_combinedLod.m_key.m_mesh.m_data;
        if (data.m_colors != null && data.m_colors.Length > vertexIndex)
        {
            return data.m_colors[vertexIndex];
        }

        return new Color(1, 1, 1, 1);
    }

    public virtual Color32 GetGroupVertexColor(NetInfo.Node nodeInfo, int vertexIndex, float vOffset)
    {
        // Same lookup for node meshes, with the same white fallback.
        RenderGroup.MeshData data = nodeInfo.m_combinedLod.m_key.m_mesh.m_data;
        if (data.m_colors != null && data.m_colors.Length > vertexIndex)
        {
            return data.m_colors[vertexIndex];
        }

        return new Color(1, 1, 1, 1);
    }

    public virtual NetSegment.Flags GetBendFlags(ushort nodeID, ref NetNode nodeData)
    {
        return NetSegment.Flags.Bend;
    }

    public virtual int GetConstructionCost()
    {
        return 0;
    }

    public virtual int GetMaintenanceCost()
    {
        return 0;
    }

    public override string GetLocalizedTooltip()
    {
        // The upkeep line is shown only when maintenance is non-zero, passed as the bool's text
        // form.
        int maintenanceCost = GetMaintenanceCost();

        return ColossalFramework.DataBinding.TooltipHelper.Format(
            LocaleFormatter.Cost, LocaleFormatter.FormatCost(GetConstructionCost(), true),
            LocaleFormatter.Upkeep, LocaleFormatter.FormatUpkeep(maintenanceCost, true),
            LocaleFormatter.IsUpkeepVisible, (maintenanceCost != 0).ToString());
    }

    public override bool WorksAsNet()
    {
        return true;
    }

    public virtual float GetTerrainLowerOffset()
    {
        return -1.5f;
    }

    public virtual bool FlattenGroundNodes()
    {
        return false;
    }

    public virtual bool CanClipNodes()
    {
        return true;
    }

    public virtual bool CanIntersect(NetInfo with)
    {
        return true;
    }

    public virtual float GetVScale()
    {
        return 0.05f;
    }

    public virtual ItemClass.Layer GetCollisionLayers()
    {
        return m_info.m_class.m_layer;
    }

    public virtual ItemClass.Layer GetForbiddenCollisionLayers()
    {
        return ItemClass.Layer.None;
    }

    public virtual bool ShowTerrainTopography()
    {
        return false;
    }

    public virtual bool CanConnect(NetInfo other)
    {
        return true;
    }

    public virtual bool RaiseTerrain()
    {
        return false;
    }

    public virtual float GetEndRadius()
    {
        // The end radius is capped at 13. For example, halfWidth 16 gives 13, while halfWidth 4
        // gives 4.
        return Mathf.Min(13f, m_info.m_halfWidth);
    }

    public virtual string GenerateName(ushort segmentID, ref NetSegment data)
    {
        return string.Empty;
    }

    public virtual float GetMinSegmentLength()
    {
        // Manually placed prefabs need segments of at least 7; every other placement style needs
        // at least 3.
        return (m_info.m_placementStyle == ItemClass.Placement.Manual) ? 7f : 3f;
    }

    public virtual float GetSnapElevation()
    {
        return 0f;
    }

    public virtual float GetMinCornerOffset(ushort segmentID, ref NetSegment segmentData, ushort nodeID, ref NetNode nodeData)
    {
        return m_info.m_minCornerOffset;
    }

    public virtual bool IsPedestrianZoneRoad()
    {
        return false;
    }

    public virtual bool IsHighway()
    {
        return false;
    }

    public virtual bool IsBridge()
    {
        return false;
    }

    public virtual bool IsTunnel()
    {
        return false;
    }

    public virtual bool GetNodeLowerTerrain()
    {
        return m_info.m_lowerTerrain;
    }

    public virtual bool GetSegmentLowerTerrain()
    {
        return m_info.m_lowerTerrain;
    }

    public virtual int GetMinSegmentTerrainParts()
    {
        return 1;
    }

    public virtual bool GetBollards(out PropInfo staticBollard, out PropInfo enterBollard, out PropInfo exitBollard, out PropInfo enterAndExitBollard, out float bollardStep)
    {
        // No bollards by default: every prop is null, the step is 1, and false tells callers to
        // skip bollard placement.
        staticBollard = null;
        enterBollard = null;
        exitBollard = null;
        enterAndExitBollard = null;
        bollardStep = 1f;
        return false;
    }
}
