/*
 * Supports a network-building tool that works on a planned chain of nodes. It draws a preview node
 * mesh, picks the building a control point should ignore, fits node heights to slope and ground
 * rules, and reduces a node-creation overload to a single node result. RenderNode and
 * CheckNodeHeights share nothing except the NetInfo passed to them. CheckNodeHeights changes the
 * caller's node buffer in place and reads positions, terrain heights, elevations and height bounds
 * that must already be filled in.
 */
using UnityEngine;
using ColossalFramework;
using ColossalFramework.Globalization;
using ColossalFramework.Math;

public partial class NetTool : ToolBase
{
    /// <summary>
    /// The x and z of direction give the sideways offset, and the whole vector is scaled for the
    /// points placed ahead and behind. All shader values go into the material block that NetManager
    /// shares.
    /// </summary>
    private static void RenderNode(NetInfo info, Vector3 position, Vector3 direction)
    {
        // A net type without node meshes draws nothing and leaves the shared material block
        // untouched.
        if (info.m_nodes == null)
        {
            return;
        }
        NetManager instance = Singleton<NetManager>.instance;
        // Vector3 is a struct, so this lift of 0.15 changes only the local copy and not the
        // caller's value.
        position.y += 0.15f;
        Quaternion identity = Quaternion.identity;
        float vScale = info.m_netAI.GetVScale();
        // This rotates direction by a quarter turn in the XZ plane. For example, direction (0,0,1)
        // with halfWidth 8 gives b = (8,0,0), so vector and vector2 are the two edge points.
        Vector3 b = new Vector3(direction.z, 0f, -direction.x) * info.m_halfWidth;
        Vector3 vector = position + b;
        Vector3 vector2 = position - b;
        Vector3 vector3 = vector2;
        Vector3 vector4 = vector;
        // The control-point reach is 4/3 of the half width, capped at 16. halfWidth 6 gives 8, and
        // halfWidth 15 gives 20, which is capped to 16.
        float num = Mathf.Min(info.m_halfWidth * 1.33333337f, 16f);
        Vector3 vector5 = vector - direction * num;
        Vector3 vector6 = vector3 - direction * num;
        Vector3 vector7 = vector2 - direction * num;
        Vector3 vector8 = vector4 - direction * num;
        Vector3 vector9 = vector + direction * num;
        Vector3 vector10 = vector3 + direction * num;
        Vector3 vector11 = vector2 + direction * num;
        Vector3 vector12 = vector4 + direction * num;
        // Each matrix is a curve from one edge point to the other. matrix and matrix4 bend behind
        // the node and matrix2 and matrix3 bend ahead of it, each pair starting from opposite
        // edges. Both halves of every call get the same points.
        Matrix4x4 matrix = NetSegment.CalculateControlMatrix(vector, vector5, vector6, vector3, vector, vector5, vector6, vector3, position, vScale);
        Matrix4x4 matrix2 = NetSegment.CalculateControlMatrix(vector2, vector11, vector12, vector4, vector2, vector11, vector12, vector4, position, vScale);
        Matrix4x4 matrix3 = NetSegment.CalculateControlMatrix(vector, vector9, vector10, vector3, vector, vector9, vector10, vector3, position, vScale);
        Matrix4x4 matrix4 = NetSegment.CalculateControlMatrix(vector2, vector7, vector8, vector4, vector2, vector7, vector8, vector4, position, vScale);
        // The same 0.2 is added to all four matrices before their m33 values are averaged below,
        // so that average carries the offset too.
        matrix.SetRow(3, matrix.GetRow(3) + new Vector4(0.2f, 0.2f, 0.2f, 0.2f));
        matrix2.SetRow(3, matrix2.GetRow(3) + new Vector4(0.2f, 0.2f, 0.2f, 0.2f));
        matrix3.SetRow(3, matrix3.GetRow(3) + new Vector4(0.2f, 0.2f, 0.2f, 0.2f));
        matrix4.SetRow(3, matrix4.GetRow(3) + new Vector4(0.2f, 0.2f, 0.2f, 0.2f));
        // With halfWidth 8, segmentLength 64 and pavementWidth 3, this gives (0.0625, 0.015625,
        // 0.3125, 0.1875). z + w is always 0.5.
        Vector4 meshScale = new Vector4(0.5f / info.m_halfWidth, 1f / info.m_segmentLength, 0.5f - info.m_pavementWidth / info.m_halfWidth * 0.5f, info.m_pavementWidth / info.m_halfWidth * 0.5f);
        Vector4 centerPos = Vector4.zero;
        // Only w is set, to the mean of the four m33 entries. x, y and z stay zero.
        centerPos.w = (matrix.m33 + matrix2.m33 + matrix3.m33 + matrix4.m33) * 0.25f;
        // x and z repeat meshScale.w.
        Vector4 sideScale = new Vector4(info.m_pavementWidth / info.m_halfWidth * 0.5f, 1f, info.m_pavementWidth / info.m_halfWidth * 0.5f, 1f);
        // The block is shared across draws, so clearing it stops values from an earlier draw, such
        // as surface textures, from carrying into this one.
        instance.m_materialBlock.Clear();
        instance.m_materialBlock.SetMatrix(instance.ID_LeftMatrix, matrix);
        instance.m_materialBlock.SetMatrix(instance.ID_RightMatrix, matrix2);
        instance.m_materialBlock.SetMatrix(instance.ID_LeftMatrixB, matrix3);
        instance.m_materialBlock.SetMatrix(instance.ID_RightMatrixB, matrix4);
        instance.m_materialBlock.SetVector(instance.ID_MeshScale, meshScale);
        instance.m_materialBlock.SetVector(instance.ID_CenterPos, centerPos);
        instance.m_materialBlock.SetVector(instance.ID_SideScale, sideScale);
        instance.m_materialBlock.SetColor(instance.ID_Color, info.m_color);
        // Surface textures are bound only when the net needs them and the terrain returns one.
        // Otherwise the cleared block has none.
        if (info.m_requireSurfaceMaps)
        {
            Texture texture;
            Texture texture2;
            Vector4 textureMapping;
            Singleton<TerrainManager>.instance.GetSurfaceMapping(position, out texture, out texture2, out textureMapping);
            if (texture != null)
            {
                instance.m_materialBlock.SetTexture(instance.ID_SurfaceTexA, texture);
                instance.m_materialBlock.SetTexture(instance.ID_SurfaceTexB, texture2);
                instance.m_materialBlock.SetVector(instance.ID_SurfaceMapping, textureMapping);
            }
        }
        // Every node variant whose flag check accepts an empty flag set is drawn at the raised
        // point with no rotation, because the matrices supply the shape. Each draw adds one to the
        // default draw-call counter.
        for (int i = 0; i < info.m_nodes.Length; i++)
        {
            NetInfo.Node node = info.m_nodes[i];
            if (node.CheckFlags(NetNode.FlagsLong.None))
            {
                Singleton<ToolManager>.instance.m_drawCallData.m_defaultCalls++;
                Graphics.DrawMesh(node.m_nodeMesh, position, identity, node.m_nodeMaterial, node.m_layer, null, 0, instance.m_materialBlock);
            }
        }
    }

    /// <summary>
    /// A node takes precedence over a segment. A point on neither returns 0.
    /// </summary>
    private static ushort GetIgnoredBuilding(ControlPoint point)
    {
        if (point.m_node != 0)
        {
            return Singleton<NetManager>.instance.m_nodes.m_buffer[(int)point.m_node].m_building;
        }
        else if (point.m_segment != 0)
        {
            NetManager instance = Singleton<NetManager>.instance;
            ushort startNode = instance.m_segments.m_buffer[(int)point.m_segment].m_startNode;
            ushort endNode = instance.m_segments.m_buffer[(int)point.m_segment].m_endNode;
            Vector3 position = instance.m_nodes.m_buffer[(int)startNode].m_position;
            Vector3 position2 = instance.m_nodes.m_buffer[(int)endNode].m_position;
            // Comparing squared distances ranks the ends without a square root. The strict
            // less-than sends a tie to the end node. For example, a start 10 away and an end 30
            // away return the start node's building.
            if (Vector3.SqrMagnitude(position - point.m_position) < Vector3.SqrMagnitude(position2 - point.m_position))
            {
                return Singleton<NetManager>.instance.m_nodes.m_buffer[(int)startNode].m_building;
            }
            return Singleton<NetManager>.instance.m_nodes.m_buffer[(int)endNode].m_building;
        }
        else
        {
            return 0;
        }
    }

    /// <summary>
    /// flag means the net builds underground, and flag2 means underground is at least supported.
    /// The buffer is in path order, so its first and last entries are the route ends.
    /// </summary>
    private static ToolBase.ToolErrors CheckNodeHeights(NetInfo info, FastList<NetTool.NodePosition> nodeBuffer)
    {
        bool flag = info.m_netAI.BuildUnderground();
        bool flag2 = flag || info.m_netAI.SupportUnderground();
        // In linear mode, interior heights become a straight line between the two end heights.
        // With fewer than three nodes there are no interior nodes, so nothing changes.
        if (info.m_netAI.LinearMiddleHeight())
        {
            if (nodeBuffer.m_size >= 3)
            {
                Vector2 vector = VectorUtils.XZ(nodeBuffer.m_buffer[0].m_position);
                Vector2 a = VectorUtils.XZ(nodeBuffer.m_buffer[nodeBuffer.m_size - 1].m_position);
                float y = nodeBuffer.m_buffer[0].m_position.y;
                float y2 = nodeBuffer.m_buffer[nodeBuffer.m_size - 1].m_position.y;
                for (int i = 1; i < nodeBuffer.m_size - 1; i++)
                {
                    NetTool.NodePosition value = nodeBuffer.m_buffer[i];
                    float num = Vector2.Distance(VectorUtils.XZ(value.m_position), vector);
                    float num2 = Vector2.Distance(VectorUtils.XZ(value.m_position), a);
                    // A node 30 from the start and 10 from the end, with end heights 0 and 20,
                    // gets t = 0.75 and so y = 15. The Max(1, …) avoids dividing by zero when both
                    // distances are zero.
                    value.m_position.y = Mathf.Lerp(y, y2, num / Mathf.Max(1f, num + num2));
                    nodeBuffer.m_buffer[i] = value;
                }
            }
        }
        else
        {
            bool flag5;
            int num3 = 0;
            // Each node's minY to maxY window is narrowed from both sides, and heights are
            // clamped, until a pass changes nothing.
            do
            {
                flag5 = false;
                for (int n = 1; n < nodeBuffer.m_size; n++)
                {
                    NetTool.NodePosition nodePosition = nodeBuffer.m_buffer[n - 1];
                    NetTool.NodePosition nodePosition2 = nodeBuffer.m_buffer[n];
                    float d = VectorUtils.LengthXZ(nodePosition2.m_position - nodePosition.m_position);
                    // The allowed height change over the horizontal distance d is d * maxSlope.
                    // With d 40 and maxSlope 0.25 this is 10, so the next node's minY is at least
                    // the previous minY - 10 and its maxY at most the previous maxY + 10.
                    float num6 = d * info.m_maxSlope;
                    nodePosition2.m_minY = Mathf.Max(nodePosition2.m_minY, nodePosition.m_minY - num6);
                    nodePosition2.m_maxY = Mathf.Min(nodePosition2.m_maxY, nodePosition.m_maxY + num6);
                    // Without underground support, the recorded terrain height is capped at y +
                    // 7.98 and minY is raised to that minus 7.99. This keeps the node within about
                    // 8 of that height.
                    if (!flag2)
                    {
                        nodePosition2.m_terrainHeight = Mathf.Min(nodePosition2.m_terrainHeight, nodePosition2.m_position.y + 7.98f);
                        nodePosition2.m_minY = Mathf.Max(nodePosition2.m_minY, nodePosition2.m_terrainHeight - 7.99f);
                    }
                    nodeBuffer.m_buffer[n] = nodePosition2;
                }
                // The backward pass applies the same slope limit from the far end, so earlier
                // nodes are also bounded by later ones. It has no terrain clamp.
                for (int o = nodeBuffer.m_size - 2; o >= 0; o--)
                {
                    NetTool.NodePosition nodePosition3 = nodeBuffer.m_buffer[o + 1];
                    NetTool.NodePosition nodePosition4 = nodeBuffer.m_buffer[o];
                    float d1 = VectorUtils.LengthXZ(nodePosition4.m_position - nodePosition3.m_position);
                    float num7 = d1 * info.m_maxSlope;
                    nodePosition4.m_minY = Mathf.Max(nodePosition4.m_minY, nodePosition3.m_minY - num7);
                    nodePosition4.m_maxY = Mathf.Min(nodePosition4.m_maxY, nodePosition3.m_maxY + num7);
                    nodeBuffer.m_buffer[o] = nodePosition4;
                }
                for (int p = 0; p < nodeBuffer.m_size; p++)
                {
                    NetTool.NodePosition nodePosition5 = nodeBuffer.m_buffer[p];
                    // An empty window means no height satisfies both neighbours.
                    if (nodePosition5.m_minY > nodePosition5.m_maxY)
                    {
                        return ToolBase.ToolErrors.SlopeTooSteep;
                    }
                    // Clamping can pin a node by collapsing its window to one value: minY for a
                    // surface node pushed down, maxY for an underground or deep node pushed up.
                    // Any clamp forces another pass.
                    if (nodePosition5.m_position.y > nodePosition5.m_maxY)
                    {
                        nodePosition5.m_position.y = nodePosition5.m_maxY;
                        if (!flag && nodePosition5.m_elevation >= -8f)
                        {
                            nodePosition5.m_minY = nodePosition5.m_maxY;
                        }
                        flag5 = true;
                    }
                    else if (nodePosition5.m_position.y < nodePosition5.m_minY)
                    {
                        nodePosition5.m_position.y = nodePosition5.m_minY;
                        if (flag || nodePosition5.m_elevation < -8f)
                        {
                            nodePosition5.m_maxY = nodePosition5.m_minY;
                        }
                        flag5 = true;
                    }
                    nodeBuffer.m_buffer[p] = nodePosition5;
                }
                // The counter is post-incremented and compared with twice the node count. With 4
                // nodes, the ninth pass returns SlopeTooSteep, and because this check runs before
                // the loop condition it applies even if that pass changed nothing.
                if (num3++ == nodeBuffer.m_size << 1)
                {
                    return ToolBase.ToolErrors.SlopeTooSteep;
                }
            }
            while (flag5);
            // Once the windows settle, underground or deep interior nodes may rise at most d *
            // maxSlope above the previous node, and others may fall at most that far below it. The
            // endpoints keep their heights.
            for (int j = 1; j < nodeBuffer.m_size - 1; j++)
            {
                NetTool.NodePosition nodePosition = nodeBuffer.m_buffer[j - 1];
                NetTool.NodePosition nodePosition2 = nodeBuffer.m_buffer[j];
                float d2 = VectorUtils.LengthXZ(nodePosition2.m_position - nodePosition.m_position);
                float num9 = d2 * info.m_maxSlope;
                if (flag || nodePosition2.m_elevation < -8f)
                {
                    if (nodePosition2.m_position.y > nodePosition.m_position.y + num9)
                    {
                        nodePosition2.m_position.y = nodePosition.m_position.y + num9;
                    }
                }
                else if (nodePosition2.m_position.y < nodePosition.m_position.y - num9)
                {
                    nodePosition2.m_position.y = nodePosition.m_position.y - num9;
                }
                nodeBuffer.m_buffer[j] = nodePosition2;
            }
            // The same rule is applied from the next node, walking backward over interior nodes
            // only.
            for (int k = nodeBuffer.m_size - 2; k > 0; k--)
            {
                NetTool.NodePosition nodePosition3 = nodeBuffer.m_buffer[k + 1];
                NetTool.NodePosition nodePosition4 = nodeBuffer.m_buffer[k];
                float d3 = VectorUtils.LengthXZ(nodePosition4.m_position - nodePosition3.m_position);
                float num10 = d3 * info.m_maxSlope;
                if (flag || nodePosition4.m_elevation < -8f)
                {
                    if (nodePosition4.m_position.y > nodePosition3.m_position.y + num10)
                    {
                        nodePosition4.m_position.y = nodePosition3.m_position.y + num10;
                    }
                }
                else if (nodePosition4.m_position.y < nodePosition3.m_position.y - num10)
                {
                    nodePosition4.m_position.y = nodePosition3.m_position.y - num10;
                }
                nodeBuffer.m_buffer[k] = nodePosition4;
            }
            int num4;
            int num5;
            // The ramp step below runs only when the second elevation-limit output exceeds the
            // first and the net does not build underground.
            info.m_netAI.GetElevationLimits(out num5, out num4);
            if (num4 > num5 && !flag)
            {
                int num2 = 0;
                while (num2 < nodeBuffer.m_size - 1)
                {
                    NetTool.NodePosition nodePosition5 = nodeBuffer.m_buffer[num2];
                    int num = num2 + 1;
                    float num11 = 0f;
                    // flag3 marks a next node at least 8 above its terrain. flag4 marks one at
                    // least 8 below it, and counts only when underground is supported.
                    bool flag3 = nodeBuffer.m_buffer[num].m_position.y >= nodeBuffer.m_buffer[num].m_terrainHeight + 8f;
                    bool flag4 = nodeBuffer.m_buffer[num].m_position.y <= nodeBuffer.m_buffer[num].m_terrainHeight - 8f;
                    if (!flag2)
                    {
                        flag4 = false;
                    }
                    if (flag3 || flag4)
                    {
                        // The run grows while nodes stay in the same state, summing horizontal
                        // length. num stops either at the first node that leaves the state, whose
                        // distance is included, or at the last node.
                        while (num < nodeBuffer.m_size)
                        {
                            NetTool.NodePosition nodePosition6 = nodeBuffer.m_buffer[num];
                            num11 += VectorUtils.LengthXZ(nodePosition6.m_position - nodePosition5.m_position);
                            if (flag3 && nodePosition6.m_position.y < nodePosition6.m_terrainHeight + 8f)
                            {
                                break;
                            }
                            if (flag4 && nodePosition6.m_position.y > nodePosition6.m_terrainHeight - 8f)
                            {
                                break;
                            }
                            nodePosition5 = nodePosition6;
                            if (num == nodeBuffer.m_size - 1)
                            {
                                break;
                            }
                            num++;
                        }
                    }
                    float y3 = nodeBuffer.m_buffer[num2].m_position.y;
                    float y4 = nodeBuffer.m_buffer[num].m_position.y;
                    nodePosition5 = nodeBuffer.m_buffer[num2];
                    float num12 = 0f;
                    // Max(1) guards a zero-length run. When neither flag is set, num is num2 + 1,
                    // so the loop below is empty and num2 advances by one.
                    num11 = Mathf.Max(1f, num11);
                    for (int l = num2 + 1; l < num; l++)
                    {
                        NetTool.NodePosition nodePosition7 = nodeBuffer.m_buffer[l];
                        num12 += VectorUtils.LengthXZ(nodePosition7.m_position - nodePosition5.m_position);
                        if (flag4)
                        {
                            // Within a run, a node below ground is kept at or under the straight
                            // line between the run's end heights, and a node above ground at or
                            // over it. With ends at 10 and 30, a node halfway at 15 is raised to
                            // 20 if elevated.
                            nodePosition7.m_position.y = Mathf.Min(nodePosition7.m_position.y, Mathf.Lerp(y3, y4, num12 / num11));
                        }
                        else
                        {
                            nodePosition7.m_position.y = Mathf.Max(nodePosition7.m_position.y, Mathf.Lerp(y3, y4, num12 / num11));
                        }
                        nodeBuffer.m_buffer[l] = nodePosition7;
                        nodePosition5 = nodePosition7;
                    }
                    // The next run starts at the node that ended this one.
                    num2 = num;
                }
            }
        }
        ToolBase.ToolErrors toolErrors = ToolBase.ToolErrors.None;
        // Errors are ORed together, so every interior node is checked. The endpoints are never
        // checked.
        for (int m = 1; m < nodeBuffer.m_size - 1; m++)
        {
            NetTool.NodePosition nodePosition8 = nodeBuffer.m_buffer[m - 1];
            NetTool.NodePosition nodePosition9 = nodeBuffer.m_buffer[m + 1];
            NetTool.NodePosition nodePosition10 = nodeBuffer.m_buffer[m];
            // An underground net fails if the node is above its terrain. A node with elevation
            // below -8 fails unless it is more than 8 below its terrain. Otherwise, without
            // underground support, a node more than 8 below its terrain fails.
            if (flag)
            {
                if (nodePosition10.m_terrainHeight < nodePosition10.m_position.y)
                {
                    toolErrors |= ToolBase.ToolErrors.SlopeTooSteep;
                }
            }
            else if (nodePosition10.m_elevation < -8f)
            {
                if (nodePosition10.m_terrainHeight <= nodePosition10.m_position.y + 8f)
                {
                    toolErrors |= ToolBase.ToolErrors.SlopeTooSteep;
                }
            }
            else if (!flag2 && nodePosition10.m_terrainHeight > nodePosition10.m_position.y + 8f)
            {
                toolErrors |= ToolBase.ToolErrors.SlopeTooSteep;
            }
            // Only the y of the chord between the two neighbours, as NormalizeXZ returns it,
            // replaces this node's direction y. The horizontal direction is left unchanged.
            Vector3 vector2 = VectorUtils.NormalizeXZ(nodePosition9.m_position - nodePosition8.m_position);
            nodePosition10.m_direction.y = vector2.y;
            nodeBuffer.m_buffer[m] = nodePosition10;
        }
        return toolErrors;
    }

    /// <summary>
    /// Calls the longer overload with an extra true after test. It reports the end node when
    /// nonzero and otherwise the start node, or 0 on any error. segment, cost and productionRate
    /// pass through even on error.
    /// </summary>
    public static ToolBase.ToolErrors CreateNode(NetInfo info, NetTool.ControlPoint startPoint, NetTool.ControlPoint middlePoint, NetTool.ControlPoint endPoint, FastList<NetTool.NodePosition> nodeBuffer, int maxSegments, bool test, bool visualize, bool autoFix, bool needMoney, bool invert, bool switchDir, ushort relocateBuildingID, out ushort node, out ushort segment, out int cost, out int productionRate)
    {
        ushort startNode;
        ushort endNode;
        ToolBase.ToolErrors toolErrors = NetTool.CreateNode(info, startPoint, middlePoint, endPoint, nodeBuffer, maxSegments, test, true, visualize, autoFix, needMoney, invert, switchDir, relocateBuildingID, out startNode, out endNode, out segment, out cost, out productionRate);
        if (toolErrors == ToolBase.ToolErrors.None)
        {
            if (endNode != 0)
            {
                node = endNode;
            }
            else
            {
                node = startNode;
            }
        }
        else
        {
            node = 0;
        }
        return toolErrors;
    }
}
