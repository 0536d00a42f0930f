/*
 * Reshapes terrain heights and surface paint under a network node, and also handles node ray hits,
 * a node's list of target citizens and the building that owns a node. TerrainUpdated is the entry
 * point for an update rectangle given by minX, minZ, maxX and maxZ. It checks the node's height
 * offset, works out flatten, raise and surface flags, and returns early unless every nearby
 * segment is fully created. It then sends the work to the junction, bend or end shaper, and for
 * narrow nets paints a strip toward the node's lane. Each shaper tests its shape's bounding box
 * against the rectangle before calling TerrainModify.ApplyQuad.
 */
using ColossalFramework;
using ColossalFramework.Globalization;
using ColossalFramework.IO;
using ColossalFramework.Math;
using System;
using UnityEngine;

public partial struct NetNode
{
    /// <summary>
    /// Shapes terrain at a dead end. When endSegment is 0, the first occupied segment slot is used;
    /// when there is none, nothing happens. minX to maxZ is the update rectangle, and only shapes
    /// whose bounding box overlaps it are applied.
    /// </summary>
    private void UpdateEndTerrain(ushort nodeID, float minX, float minZ, float maxX, float maxZ, bool raiseTerrain, bool flattenTerrain, TerrainModify.Surface surfaceMask, ushort endSegment = 0)
    {
        NetInfo info = this.Info;
        Vector3 cornerA = Vector3.zero;
        Vector3 cornerB = Vector3.zero;
        Vector3 cornerC = Vector3.zero;
        Vector3 cornerD = Vector3.zero;
        Vector3 directionA = Vector3.zero;
        Vector3 directionB = Vector3.zero;
        Vector3 directionC = Vector3.zero;
        Vector3 directionD = Vector3.zero;
        for (int i = 0; i < 8 && endSegment == 0; i++)
        {
            ushort segment = this.GetSegment(i);
            if (segment != 0)
            {
                endSegment = segment;
                break;
            }
        }
        if (endSegment == 0)
        {
            return;
        }
        // The corners come from the node's side of the segment. This flag is true when the segment
        // starts at this node.
        bool rightSide = Singleton<NetManager>.instance.m_segments.m_buffer[(int)endSegment].m_startNode == nodeID;
        bool smooth;
        // These two calls differ only in their last argument, and give the two corners A and B
        // across the segment end, each with its own direction.
        Singleton<NetManager>.instance.m_segments.m_buffer[(int)endSegment].CalculateCorner(endSegment, false, rightSide, false, out cornerA, out directionA, out smooth);
        Singleton<NetManager>.instance.m_segments.m_buffer[(int)endSegment].CalculateCorner(endSegment, false, rightSide, true, out cornerB, out directionB, out smooth);
        // The originals are kept so that every mask pass can interpolate from the unshifted
        // corners.
        Vector3 originalA = cornerA;
        Vector3 originalB = cornerB;
        Vector3 originalC = cornerC;
        Vector3 originalD = cornerD;
        TerrainModify.Heights heights = TerrainModify.Heights.None;
        TerrainModify.Surface surface = TerrainModify.Surface.None;
        // When raising, only SecondaryMin is set and no surface paint is applied. Otherwise the
        // height flags come from the flatten argument and the net info, and the surface flags pass
        // through surfaceMask.
        if (raiseTerrain)
        {
            heights = TerrainModify.Heights.SecondaryMin;
        }
        else
        {
            if (flattenTerrain)
            {
                heights |= TerrainModify.Heights.PrimaryLevel;
            }
            if (info.m_lowerTerrain)
            {
                heights |= TerrainModify.Heights.PrimaryMax;
            }
            if (info.m_blockWater)
            {
                heights |= TerrainModify.Heights.BlockHeight;
            }
            // Either pavement bit in the mask becomes PavementA alone.
            if ((surfaceMask & (TerrainModify.Surface.PavementA | TerrainModify.Surface.PavementB)) != TerrainModify.Surface.None)
            {
                surface |= TerrainModify.Surface.PavementA;
            }
            if ((surfaceMask & TerrainModify.Surface.Gravel) != TerrainModify.Surface.None)
            {
                surface |= TerrainModify.Surface.Gravel;
            }
            if ((surfaceMask & TerrainModify.Surface.Ruined) != TerrainModify.Surface.None)
            {
                surface |= TerrainModify.Surface.Ruined;
            }
            if ((surfaceMask & TerrainModify.Surface.Clip) != TerrainModify.Surface.None)
            {
                surface |= TerrainModify.Surface.Clip;
            }
        }
        TerrainModify.Edges edges = TerrainModify.Edges.All;
        float startT = 0f;
        float endT = 1f;
        float startOffset = 0f;
        float endOffset = 0f;
        // The net AI is asked again with j = 0, 1, 2 and so on, for as long as it returns true.
        // Each pass may narrow the range to startT..endT along A to B, change the edges, heights
        // and surface, and set height offsets for each end.
        for (int j = 0; info.m_netAI.NodeModifyMask(nodeID, ref this, endSegment, endSegment, j, ref surface, ref heights, ref edges, ref startT, ref endT, ref startOffset, ref endOffset); j++)
        {
            // On every pass after the first, the corners are rebuilt from the originals. Without
            // this, the y offsets from the previous pass would add up. For example, with
            // startOffset 1 on two passes, cornerA would end 2 units high instead of 1.
            if (startT != 0f || endT != 1f || j != 0)
            {
                cornerA = Vector3.Lerp(originalA, originalB, startT);
                cornerB = Vector3.Lerp(originalA, originalB, endT);
                cornerC = Vector3.Lerp(originalC, originalD, startT);
                cornerD = Vector3.Lerp(originalC, originalD, endT);
            }
            cornerA.y += startOffset;
            cornerB.y += endOffset;
            cornerC.y += startOffset;
            cornerD.y += endOffset;
            // Nets without segment meshes get a flat rectangle. It runs back from A and B against
            // their directions by halfWidth + 2, so a half width of 8 reaches 10 units.
            if (info.m_segments == null || info.m_segments.Length == 0)
            {
                cornerC = cornerA - directionA * (info.m_halfWidth + 2f);
                cornerD = cornerB - directionB * (info.m_halfWidth + 2f);
                float quadMinX = Mathf.Min(new float[]
                {
                    Mathf.Min(Mathf.Min(cornerA.x, cornerB.x), Mathf.Min(cornerC.x, cornerD.x))
                });
                float quadMaxX = Mathf.Max(new float[]
                {
                    Mathf.Max(Mathf.Max(cornerA.x, cornerB.x), Mathf.Max(cornerC.x, cornerD.x))
                });
                float quadMinZ = Mathf.Min(new float[]
                {
                    Mathf.Min(Mathf.Min(cornerA.z, cornerB.z), Mathf.Min(cornerC.z, cornerD.z))
                });
                float quadMaxZ = Mathf.Max(new float[]
                {
                    Mathf.Max(Mathf.Max(cornerA.z, cornerB.z), Mathf.Max(cornerC.z, cornerD.z))
                });
                // This is an axis-aligned overlap test between the quad's box and the update
                // rectangle. Touching edges still count as overlap.
                if (quadMinX <= maxX && quadMinZ <= maxZ && minX <= quadMaxX && minZ <= quadMaxZ)
                {
                    TerrainModify.Edges quadEdges = TerrainModify.Edges.AB | TerrainModify.Edges.BC | TerrainModify.Edges.CD;
                    // The closing edge DA is added only for lowered nets on ground nodes. The
                    // result is then limited to the edges the AI allowed.
                    if (info.m_lowerTerrain && (this.m_flags & NetNode.Flags.OnGround) != NetNode.Flags.None)
                    {
                        quadEdges |= TerrainModify.Edges.DA;
                    }
                    quadEdges &= edges;
                    TerrainModify.Surface quadSurface = surface;
                    // Pavement also paints gravel under it.
                    if ((quadSurface & TerrainModify.Surface.PavementA) != TerrainModify.Surface.None)
                    {
                        quadSurface |= TerrainModify.Surface.Gravel;
                    }
                    // A raised net is lifted by m_maxHeight. A lowered net is moved by the AI's
                    // lower offset. Otherwise there is no shift.
                    Vector3 offset = Vector3.zero;
                    if (raiseTerrain)
                    {
                        offset.y += info.m_maxHeight;
                    }
                    else if (info.m_lowerTerrain)
                    {
                        offset.y += info.m_netAI.GetTerrainLowerOffset();
                    }
                    TerrainModify.ApplyQuad(cornerA + offset, cornerC + offset, cornerD + offset, cornerB + offset, quadEdges, heights, quadSurface);
                }
            }
            else
            {
                // A meshed net gets a rounded cap. C and D copy B and A, so the curve runs from A
                // around to B.
                cornerC = cornerB;
                cornerD = cornerA;
                directionC = directionB;
                directionD = directionA;
                // Control distance is the end radius times 4/3 (the usual cubic Bezier arc factor)
                // plus 10% margin; for example a radius of 6 gives 8.8.
                float radius = info.m_netAI.GetEndRadius() * 4f / 3f * 1.1f;
                Vector3 controlA = cornerA - directionA * radius;
                Vector3 controlC = cornerC - directionC * radius;
                Vector3 controlB = cornerB + directionB * radius;
                Vector3 controlD = cornerD + directionD * radius;
                // The box includes both pairs of control points, pushed out on either side. This
                // keeps the curve inside the box before the overlap test.
                float curveMinX = Mathf.Min(new float[]
                {
                    Mathf.Min(Mathf.Min(cornerA.x, cornerB.x), Mathf.Min(controlA.x, controlB.x)),
                    Mathf.Min(Mathf.Min(controlC.x, controlD.x), Mathf.Min(cornerC.x, cornerD.x))
                });
                float curveMaxX = Mathf.Max(new float[]
                {
                    Mathf.Max(Mathf.Max(cornerA.x, cornerB.x), Mathf.Max(controlA.x, controlB.x)),
                    Mathf.Max(Mathf.Max(controlC.x, controlD.x), Mathf.Max(cornerC.x, cornerD.x))
                });
                float curveMinZ = Mathf.Min(new float[]
                {
                    Mathf.Min(Mathf.Min(cornerA.z, cornerB.z), Mathf.Min(controlA.z, controlB.z)),
                    Mathf.Min(Mathf.Min(controlC.z, controlD.z), Mathf.Min(cornerC.z, cornerD.z))
                });
                float curveMaxZ = Mathf.Max(new float[]
                {
                    Mathf.Max(Mathf.Max(cornerA.z, cornerB.z), Mathf.Max(controlA.z, controlB.z)),
                    Mathf.Max(Mathf.Max(controlC.z, controlD.z), Mathf.Max(cornerC.z, cornerD.z))
                });
                if (curveMinX <= maxX && curveMinZ <= maxZ && minX <= curveMaxX && minZ <= curveMaxZ)
                {
                    // The arc is cut into 2 to 8 steps, by the half width. A half width of 8 gives
                    // ceil(3.2) = 4 steps. A half width of 2 gives ceil(0.8) = 1, which is raised
                    // to 2.
                    int steps = Mathf.Clamp(Mathf.CeilToInt(info.m_halfWidth * 0.4f), 2, 8);
                    Vector3 prevPoint = cornerA;
                    Vector3 center = (cornerA + cornerB) * 0.5f;
                    // Each step applies one quad: the previous arc point, the arc point at half a
                    // step, the next arc point, and the midpoint of A and B. Together these fan
                    // out to fill the cap.
                    for (int k = 1; k <= steps; k++)
                    {
                        Vector3 midPoint = Bezier3.Position(cornerA, controlA, controlC, cornerC, ((float)k - 0.5f) / (float)steps);
                        Vector3 nextPoint = Bezier3.Position(cornerA, controlA, controlC, cornerC, (float)k / (float)steps);
                        // Only the two outer edges along the arc are used. The sides toward the
                        // center are left out.
                        TerrainModify.Edges stepEdges = TerrainModify.Edges.AB | TerrainModify.Edges.BC;
                        stepEdges &= edges;
                        TerrainModify.Surface stepSurface = surface;
                        if ((stepSurface & TerrainModify.Surface.PavementA) != TerrainModify.Surface.None)
                        {
                            stepSurface |= TerrainModify.Surface.Gravel;
                        }
                        Vector3 stepOffset = Vector3.zero;
                        if (raiseTerrain)
                        {
                            stepOffset.y += info.m_maxHeight;
                        }
                        else if (info.m_lowerTerrain)
                        {
                            stepOffset.y += info.m_netAI.GetTerrainLowerOffset();
                        }
                        TerrainModify.ApplyQuad(prevPoint + stepOffset, midPoint + stepOffset, nextPoint + stepOffset, center + stepOffset, stepEdges, heights, stepSurface);
                        prevPoint = nextPoint;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Rebuilds the terrain under this node for the update rectangle. It does nothing unless the
    /// node is created and not deleted and has net info.
    /// </summary>
    public void TerrainUpdated(ushort nodeID, float minX, float minZ, float maxX, float maxZ)
    {
        if ((this.m_flags & (NetNode.Flags.Created | NetNode.Flags.Deleted)) != NetNode.Flags.Created)
        {
            return;
        }
        NetInfo info = this.Info;
        if ((object)info == null)
        {
            return;
        }
        // The expected height offset is 0 when the position has detail mapping or the net needs no
        // surface maps, and 64 otherwise.
        byte newHeightOffset = (byte)((Singleton<TerrainManager>.instance.HasDetailMapping(this.m_position) || !info.m_requireSurfaceMaps) ? 0 : 64);
        if (newHeightOffset != this.m_heightOffset)
        {
            // A change is rechecked on this node and on the far node of every connected segment,
            // since those nodes share segments with this one.
            this.CheckHeightOffset(nodeID);
            NetManager netManager = Singleton<NetManager>.instance;
            for (int i = 0; i < 8; i++)
            {
                ushort segment = this.GetSegment(i);
                if (segment != 0)
                {
                    ushort startNode = netManager.m_segments.m_buffer[(int)segment].m_startNode;
                    ushort endNode = netManager.m_segments.m_buffer[(int)segment].m_endNode;
                    if (startNode == nodeID)
                    {
                        netManager.m_nodes.m_buffer[(int)endNode].CheckHeightOffset(endNode);
                    }
                    else
                    {
                        netManager.m_nodes.m_buffer[(int)startNode].CheckHeightOffset(startNode);
                    }
                }
            }
        }
        bool flatten;
        bool raise;
        TerrainModify.Surface surface = TerrainModify.Surface.None;
        // Underground nodes never flatten or paint a surface; only the AI decides raise. Above
        // ground, each surface is added only when the net does not lower terrain or the node is on
        // the ground.
        if ((this.m_flags & NetNode.Flags.Underground) != NetNode.Flags.None)
        {
            flatten = false;
            raise = info.m_netAI.RaiseTerrain();
        }
        else
        {
            if (info.m_createPavement && (!info.m_lowerTerrain || (this.m_flags & NetNode.Flags.OnGround) != NetNode.Flags.None))
            {
                surface |= (TerrainModify.Surface.PavementA | TerrainModify.Surface.PavementB);
            }
            if (info.m_createGravel && (!info.m_lowerTerrain || (this.m_flags & NetNode.Flags.OnGround) != NetNode.Flags.None))
            {
                surface |= TerrainModify.Surface.Gravel;
            }
            if (info.m_createRuining && (!info.m_lowerTerrain || (this.m_flags & NetNode.Flags.OnGround) != NetNode.Flags.None))
            {
                surface |= TerrainModify.Surface.Ruined;
            }
            if (info.m_clipTerrain && (!info.m_lowerTerrain || (this.m_flags & NetNode.Flags.OnGround) != NetNode.Flags.None) && info.m_netAI.CanClipNodes())
            {
                surface |= TerrainModify.Surface.Clip;
            }
            flatten = (info.m_flattenTerrain || (info.m_netAI.FlattenGroundNodes() && (this.m_flags & NetNode.Flags.OnGround) != NetNode.Flags.None));
            raise = false;
        }
        // Nothing is applied when no flatten, lowering, raising or surface paint is needed.
        if (!flatten && !info.m_lowerTerrain && !raise && surface == TerrainModify.Surface.None)
        {
            return;
        }
        // The whole update is dropped if any connected segment is not fully created. It is also
        // dropped if any segment at the far node of such a segment is not fully created.
        for (int j = 0; j < 8; j++)
        {
            ushort connectedSegment = this.GetSegment(j);
            if (connectedSegment != 0)
            {
                if ((Singleton<NetManager>.instance.m_segments.m_buffer[(int)connectedSegment].m_flags & (NetSegment.Flags.Created | NetSegment.Flags.Deleted)) != NetSegment.Flags.Created)
                {
                    return;
                }
                ushort segmentStart = Singleton<NetManager>.instance.m_segments.m_buffer[(int)connectedSegment].m_startNode;
                ushort segmentEnd = Singleton<NetManager>.instance.m_segments.m_buffer[(int)connectedSegment].m_endNode;
                if (segmentStart == nodeID)
                {
                    for (int k = 0; k < 8; k++)
                    {
                        ushort otherSegment = Singleton<NetManager>.instance.m_nodes.m_buffer[(int)segmentEnd].GetSegment(k);
                        if (otherSegment != 0 && (Singleton<NetManager>.instance.m_segments.m_buffer[(int)otherSegment].m_flags & (NetSegment.Flags.Created | NetSegment.Flags.Deleted)) != NetSegment.Flags.Created)
                        {
                            return;
                        }
                    }
                }
                else
                {
                    for (int l = 0; l < 8; l++)
                    {
                        ushort otherSegment = Singleton<NetManager>.instance.m_nodes.m_buffer[(int)segmentStart].GetSegment(l);
                        if (otherSegment != 0 && (Singleton<NetManager>.instance.m_segments.m_buffer[(int)otherSegment].m_flags & (NetSegment.Flags.Created | NetSegment.Flags.Deleted)) != NetSegment.Flags.Created)
                        {
                            return;
                        }
                    }
                }
            }
        }
        // Junction takes priority over Bend, and Bend over End. Junctions are shaped twice, once
        // with the Clip mask and once with a second mask value, and the same flags are passed each
        // time.
        if ((this.m_flags & NetNode.Flags.Junction) != NetNode.Flags.None)
        {
            this.UpdateJunctionTerrain(nodeID, minX, minZ, maxX, maxZ, raise, flatten, surface, TerrainModify.Surface.Clip);
            this.UpdateJunctionTerrain(nodeID, minX, minZ, maxX, maxZ, raise, flatten, surface, (TerrainModify.Surface)254);
        }
        else if ((this.m_flags & NetNode.Flags.Bend) != NetNode.Flags.None)
        {
            this.UpdateBendTerrain(nodeID, minX, minZ, maxX, maxZ, raise, flatten, surface);
        }
        else if ((this.m_flags & NetNode.Flags.End) != NetNode.Flags.None)
        {
            // Passing 0 makes UpdateEndTerrain pick the first connected segment itself.
            this.UpdateEndTerrain(nodeID, minX, minZ, maxX, maxZ, raise, flatten, surface, 0);
        }
        // Nets with a half width under 3.999 also get a strip from the node toward the point on
        // its lane given by m_laneOffset. The strip is drawn only when that point is more than 1
        // unit away.
        if (this.m_lane != 0U && info.m_halfWidth < 3.999f)
        {
            Vector3 lanePosition = Singleton<NetManager>.instance.m_lanes.m_buffer[this.m_lane].CalculatePosition((float)this.m_laneOffset * 0.003921569f);
            float distance;
            Vector3 direction = VectorUtils.NormalizeXZ(lanePosition - this.m_position, out distance);
            if (distance > 1f)
            {
                // Each corner is moved by halfWidth across the unit direction and by 1 unit along
                // it. The strip therefore runs from 1 unit behind the node to 1 unit past the lane
                // point. With direction (1,0,0) and half width 2, nodeCornerA is the position plus
                // (-1, 0, 2).
                Vector3 nodeCornerA = this.m_position - new Vector3(direction.x + direction.z * info.m_halfWidth, 0f, direction.z - direction.x * info.m_halfWidth);
                Vector3 nodeCornerB = this.m_position - new Vector3(direction.x - direction.z * info.m_halfWidth, 0f, direction.z + direction.x * info.m_halfWidth);
                Vector3 laneCornerA = lanePosition + new Vector3(direction.x - direction.z * info.m_halfWidth, 0f, direction.z + direction.x * info.m_halfWidth);
                Vector3 laneCornerB = lanePosition + new Vector3(direction.x + direction.z * info.m_halfWidth, 0f, direction.z - direction.x * info.m_halfWidth);
                float quadMinX = Mathf.Min(new float[]
                {
                    Mathf.Min(Mathf.Min(nodeCornerA.x, nodeCornerB.x), Mathf.Min(laneCornerA.x, laneCornerB.x))
                });
                float quadMaxX = Mathf.Max(new float[]
                {
                    Mathf.Max(Mathf.Max(nodeCornerA.x, nodeCornerB.x), Mathf.Max(laneCornerA.x, laneCornerB.x))
                });
                float quadMinZ = Mathf.Min(new float[]
                {
                    Mathf.Min(Mathf.Min(nodeCornerA.z, nodeCornerB.z), Mathf.Min(laneCornerA.z, laneCornerB.z))
                });
                float quadMaxZ = Mathf.Max(new float[]
                {
                    Mathf.Max(Mathf.Max(nodeCornerA.z, nodeCornerB.z), Mathf.Max(laneCornerA.z, laneCornerB.z))
                });
                if (quadMinX <= maxX && quadMinZ <= maxZ && minX <= quadMaxX && minZ <= quadMaxZ)
                {
                    // The strip changes no heights, only paint. Pavement becomes PavementA plus
                    // gravel, and gravel and ruin carry over. Clip is not passed on.
                    TerrainModify.Edges edges = TerrainModify.Edges.All;
                    TerrainModify.Heights heights = TerrainModify.Heights.None;
                    TerrainModify.Surface laneSurface = TerrainModify.Surface.None;
                    if ((surface & (TerrainModify.Surface.PavementA | TerrainModify.Surface.PavementB)) != TerrainModify.Surface.None)
                    {
                        laneSurface |= (TerrainModify.Surface.PavementA | TerrainModify.Surface.Gravel);
                    }
                    if ((surface & TerrainModify.Surface.Gravel) != TerrainModify.Surface.None)
                    {
                        laneSurface |= TerrainModify.Surface.Gravel;
                    }
                    if ((surface & TerrainModify.Surface.Ruined) != TerrainModify.Surface.None)
                    {
                        laneSurface |= TerrainModify.Surface.Ruined;
                    }
                    Vector3 offset = Vector3.zero;
                    TerrainModify.ApplyQuad(nodeCornerA + offset, laneCornerA + offset, laneCornerB + offset, nodeCornerB + offset, edges, heights, laneSurface);
                }
            }
        }
    }

    /// <summary>
    /// After a terrain update, this hands a created, not-deleted node with net info to its AI's
    /// AfterTerrainUpdate.
    /// </summary>
    public void AfterTerrainUpdate(ushort nodeID, float minX, float minZ, float maxX, float maxZ)
    {
        if ((this.m_flags & (NetNode.Flags.Created | NetNode.Flags.Deleted)) != NetNode.Flags.Created)
        {
            return;
        }
        NetInfo info = this.Info;
        if ((object)info == null)
        {
            return;
        }
        info.m_netAI.AfterTerrainUpdate(nodeID, ref this);
    }

    /// <summary>
    /// Tests a ray against the node. Nodes with the Middle or Outside flag never hit, and a miss
    /// sets t and priority to 0.
    /// </summary>
    public bool RayCast(Segment3 ray, float snapElevation, out float t, out float priority)
    {
        if ((this.m_flags & (NetNode.Flags.Middle | NetNode.Flags.Outside)) == NetNode.Flags.None)
        {
            NetInfo info = this.Info;
            // blend grows from 0 to 1 as the snap elevation moves up to 12 units from the node's
            // snap height. Underground nets use the sum instead of the difference. The hit radius
            // moves from the minimum node distance to the collision half width, so a gap of 6
            // gives the midpoint.
            float snapHeight = (float)this.m_elevation + info.m_netAI.GetSnapElevation();
            float blend;
            if (info.m_netAI.IsUnderground())
            {
                blend = Mathf.Clamp01(Mathf.Abs(snapElevation + snapHeight) / 12f);
            }
            else
            {
                blend = Mathf.Clamp01(Mathf.Abs(snapElevation - snapHeight) / 12f);
            }
            float collisionHalfWidth = info.m_netAI.GetCollisionHalfWidth();
            float maxDistance = Mathf.Lerp(info.GetMinNodeDistance(), collisionHalfWidth, blend);
            // The hit uses the t that Segment1.Intersect gives for the ray's endpoint heights and
            // the node's height. The 3D distance from that ray point to the node must be under the
            // hit radius.
            if (Segment1.Intersect(ray.a.y, ray.b.y, this.m_position.y, out t))
            {
                float distance = Vector3.Distance(ray.Position(t), this.m_position);
                if (distance < maxDistance)
                {
                    // priority is how far the hit lies beyond the collision half width, with 0 as
                    // the lowest value. Hits inside that width therefore all score 0.
                    priority = Mathf.Max(0f, distance - collisionHalfWidth);
                    return true;
                }
            }
        }
        t = 0f;
        priority = 0f;
        return false;
    }

    /// <summary>
    /// Pushes the instance onto the front of the node's singly linked target list. The list is
    /// threaded through m_nextTargetInstance and headed by m_targetCitizens. There is no check for
    /// duplicates.
    /// </summary>
    public void AddTargetCitizen(ushort instanceID, ref CitizenInstance data)
    {
        data.m_nextTargetInstance = this.m_targetCitizens;
        this.m_targetCitizens = instanceID;
    }

    /// <summary>
    /// Walks the target list to unlink instanceID. data must be that instance's own record, because
    /// its next link is spliced into the previous record or into the head.
    /// </summary>
    public void RemoveTargetCitizen(ushort instanceID, ref CitizenInstance data)
    {
        CitizenManager citizenManager = Singleton<CitizenManager>.instance;
        ushort prevInstance = 0;
        ushort currentInstance = this.m_targetCitizens;
        int count = 0;
        while (currentInstance != 0)
        {
            if (currentInstance == instanceID)
            {
                if (prevInstance != 0)
                {
                    citizenManager.m_instances.m_buffer[(int)prevInstance].m_nextTargetInstance = data.m_nextTargetInstance;
                }
                else
                {
                    this.m_targetCitizens = data.m_nextTargetInstance;
                }
                // The removed instance's link is cleared so it can be added to a list again.
                data.m_nextTargetInstance = 0;
                return;
            }
            prevInstance = currentInstance;
            currentInstance = citizenManager.m_instances.m_buffer[(int)currentInstance].m_nextTargetInstance;
            // The walk stops after 65536 steps to avoid looping on a corrupt list. After that
            // break, "Citizen not found" is logged as well.
            if (++count > 65536)
            {
                CODebugBase<LogChannel>.Error(LogChannel.Core, "Invalid list detected!\n" + Environment.StackTrace);
                break;
            }
        }
        CODebugBase<LogChannel>.Error(LogChannel.Core, "Citizen not found!\n" + Environment.StackTrace);
    }

    /// <summary>
    /// Returns the first building that lies strictly within maxDistance of the node in XZ and whose
    /// ContainsNode accepts the node. It returns 0 when there is none.
    /// </summary>
    public static ushort FindOwnerBuilding(ushort nodeID, float maxDistance)
    {
        BuildingManager buildingManager = Singleton<BuildingManager>.instance;
        NetManager netManager = Singleton<NetManager>.instance;
        Vector3 position = netManager.m_nodes.m_buffer[(int)nodeID].m_position;
        // Grid cells covering the search square are clamped to 0..269. For example, x = 0 and
        // maxDistance = 100 give (-100/64) + 135 = 133.4, so the search starts at cell 133, and
        // 100/64 + 135 gives cell 136.
        int minX = Mathf.Max((int)((position.x - maxDistance) / 64f + 135f), 0);
        int minZ = Mathf.Max((int)((position.z - maxDistance) / 64f + 135f), 0);
        int maxX = Mathf.Min((int)((position.x + maxDistance) / 64f + 135f), 269);
        int maxZ = Mathf.Min((int)((position.z + maxDistance) / 64f + 135f), 269);
        ushort result = 0;
        float maxDistanceSqr = maxDistance * maxDistance;
        for (int i = minZ; i <= maxZ; i++)
        {
            for (int j = minX; j <= maxX; j++)
            {
                // Each cell holds the head of a chain linked by m_nextGridBuilding. Cells are
                // scanned row by row in z, then in x, and the first match wins.
                ushort buildingID = buildingManager.m_buildingGrid[i * BuildingManager.BUILDINGGRID_RESOLUTION + j];
                int count = 0;
                while (buildingID != 0)
                {
                    Vector3 buildingPosition = buildingManager.m_buildings.m_buffer[(int)buildingID].m_position;
                    float dx = buildingPosition.x - position.x;
                    float dz = buildingPosition.z - position.z;
                    float distanceSqr = dx * dx + dz * dz;
                    // The cheap squared-distance test runs first, so ContainsNode is called only
                    // for buildings that are near enough.
                    if (distanceSqr < maxDistanceSqr && buildingManager.m_buildings.m_buffer[(int)buildingID].ContainsNode(nodeID))
                    {
                        return buildingID;
                    }
                    buildingID = buildingManager.m_buildings.m_buffer[(int)buildingID].m_nextGridBuilding;
                    // This guard stops the walk after 49152 steps so a corrupt chain cannot loop
                    // forever. The search then goes on with the next cell.
                    if (++count >= 49152)
                    {
                        CODebugBase<LogChannel>.Error(LogChannel.Core, "Invalid list detected!\n" + Environment.StackTrace);
                        break;
                    }
                }
            }
        }
        return result;
    }
}
