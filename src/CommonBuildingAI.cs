/*
 * Renders a building and plays its sounds according to its state. A collapsed building gets a
 * toppling shell plus rubble. A building under construction or upgrade gets its old and new meshes
 * plus scaffolding that rises and then falls. A completed building gets garbage bins and fire.
 * Every path picks two stored frames 256 frames apart, using a per-building offset from the
 * reference frame, and blends them so construct, fire and production values change smoothly.
 * Results pass through the shared render instance's data vectors, which the mesh and prop calls
 * read. CreateBuilding finishes zero-time buildings at once and picks a sub-mesh variation flag
 * seeded by the building ID.
 */
using ColossalFramework;
using UnityEngine;

public partial class CommonBuildingAI : BuildingAI
{
    /// <summary>
    /// When true, completed buildings skip RenderGarbageBins however full the garbage buffer is.
    /// </summary>
    public bool m_hideGarbageBins;

    /// <summary>
    /// When true, InitializePrefab does not log a warning for a prefab with no props.
    /// </summary>
    public bool m_ignoreNoPropsWarning;

    /// <summary>
    /// Takes one of three paths: collapsed (even if also completed), not yet completed, or
    /// completed. The first two return early and never reach base.RenderInstance.
    /// </summary>
    public override void RenderInstance(RenderManager.CameraInfo cameraInfo, ushort buildingID, ref Building data, int layerMask, ref RenderManager.Instance instance)
    {
        // The masked value equals Completed only when Completed is set and Collapsed is not, so
        // every collapsed or unfinished building enters this block.
        if ((data.m_flags & (Building.Flags.Completed | Building.Flags.Collapsed)) != Building.Flags.Completed)
        {
            if ((data.m_flags & Building.Flags.Collapsed) != 0)
            {
                // Staggers buildings in time. The ID shifted left by 8, divided by 49152, gives an
                // offset of 0 to 341 frames; ID 192 gives 49152/49152 = 1.
                uint num = (uint)(buildingID << 8) / 49152u;
                uint num2 = SimulationManager.instance.m_referenceFrameIndex - num;
                // Fraction through the current 256-frame window, from 0 to just under 1; the
                // reference timer adds sub-frame smoothness.
                float num3 = ((float)(num2 & 0xFF) + SimulationManager.instance.m_referenceTimer) * 0.00390625f;
                // The older and newer of the two bracketing frames, blended by num3 below.
                Building.Frame frameData = data.GetFrameData(num2 - 512);
                Building.Frame frameData2 = data.GetFrameData(num2 - 256);
                // Maps the fire damage byte so 127 or less gives 0 and 255 gives about 1. For
                // example, 191 gives (191-127)/128 = 0.5.
                instance.m_dataVector0.x = Mathf.Max(0f, (Mathf.Lerp(frameData.m_fireDamage, frameData2.m_fireDamage, num3) - 127f) * 0.0078125f);
                instance.m_dataVector0.y = 0f;
                instance.m_dataVector0.z = ((data.m_flags & Building.Flags.Abandoned) != 0) ? 1 : 0;
                float num4 = 0f;
                // Seeded by the building ID, so fall direction, tilt and rubble rotation are the
                // same every frame; the draws below must keep their order.
                ColossalFramework.Math.Randomizer randomizer = new ColossalFramework.Math.Randomizer(buildingID);
                int num5 = randomizer.Int32(4u);
                // A construct state of 0 in the older frame means the shell has fully fallen, so
                // only rubble and destroyed props are drawn.
                if (frameData.m_constructState != 0)
                {
                    float y = m_info.m_size.y;
                    float collapseTime = GetCollapseTime();
                    // Stretches the collapse so it ends early. A collapse time of 30 gives 30/24 =
                    // 1.25, so num4 = 1 - 1.25*(1 - state) reaches 0 at state 0.2 and goes
                    // negative after that; the Max below clamps the height.
                    collapseTime /= Mathf.Max(1f, collapseTime - 6f);
                    float num6 = Mathf.Lerp(frameData.m_constructState, frameData2.m_constructState, num3) * (1f / 255f);
                    num4 = 1f - collapseTime * (1f - num6);
                    instance.m_dataVector0.y = Mathf.Max(instance.m_dataVector0.y, y * num4);
                    // The tilted shell is drawn only while more than 0.1 units of it still stand.
                    if (instance.m_dataVector0.y > 0.1f)
                    {
                        // Props are drawn once here, with flags false and true, before the pose
                        // changes. They are drawn again after the meshes, with true and false, on
                        // the tilted pose.
                        RenderProps(cameraInfo, buildingID, ref data, layerMask, ref instance, false, true);
                        // Saved so the tilted pose can be undone before rubble is drawn with the
                        // normal transform.
                        float angle = data.m_angle;
                        Vector3 position = instance.m_position;
                        Quaternion rotation = instance.m_rotation;
                        Matrix4x4 dataMatrix = instance.m_dataMatrix1;

                        // Random fall direction: 0..999 times pi/500 covers a full turn.
                        float num7 = randomizer.Int32(1000u) * ((float) System.Math.PI / 500f);
                        float num8 = randomizer.Int32(10, 45);
                        // Tilt in degrees grows with the square of the fallen fraction, reaching
                        // num8 when num4 is 0.
                        float num9 = (1f - num4) * (1f - num4) * num8;
                        Vector3 a = new Vector3(Mathf.Cos(num7), 0f, Mathf.Sin(num7));
                        // Sink depth is the missing height squared over the full height. For
                        // example, a full height of 20 with 10 still standing gives 100/20 = 5.
                        float num10 = (y - instance.m_dataVector0.y) * (y - instance.m_dataVector0.y) / y;
                        // Slides the shell sideways, across the fall axis, in proportion to sink
                        // depth and maximum tilt.
                        instance.m_position.x += a.z * num10 * num8 * 0.01f;
                        instance.m_position.z -= a.x * num10 * num8 * 0.01f;
                        instance.m_position.y -= num10;
                        // Tilt about the fall direction is applied on top of the building's yaw;
                        // 57.29578 converts radians to degrees.
                        instance.m_rotation = Quaternion.AngleAxis(num9, a) * Quaternion.AngleAxis(angle * 57.29578f, Vector3.down);
                        instance.m_dataMatrix1.SetTRS(instance.m_position, instance.m_rotation, Vector3.one);
                        // Meshes and props draw with the full height in y. Afterwards, y becomes
                        // the part left above ground: full height minus sink depth.
                        instance.m_dataVector0.y = y;
                        RenderMeshes(cameraInfo, buildingID, ref data, layerMask, ref instance);
                        RenderProps(cameraInfo, buildingID, ref data, layerMask, ref instance, true, false);
                        instance.m_dataVector0.y = y - num10;
                        // Restores the untilted pose so the rubble and later users of the instance
                        // see the real transform.
                        instance.m_position = position;
                        instance.m_rotation = rotation;
                        instance.m_dataMatrix1 = dataMatrix;
                    }
                    else if ((data.m_flags & Building.Flags.Demolishing) == 0)
                    {
                        // Destroyed props are drawn only while the building is not being
                        // demolished.
                        RenderDestroyedProps(cameraInfo, buildingID, ref data, layerMask, ref instance, false, true);
                    }
                }
                else if ((data.m_flags & Building.Flags.Demolishing) == 0)
                {
                    // Same rule as above, for a shell that has fully fallen.
                    RenderDestroyedProps(cameraInfo, buildingID, ref data, layerMask, ref instance, false, true);
                }
                // Rubble scale grows as the shell falls: 0 while the shell stands fully, 1 once
                // num4 reaches 0 or less.
                float num11 = Mathf.Clamp01(1f - num4);
                // The fire value reaches the rubble mesh with its sign inverted.
                instance.m_dataVector0.x = 0f - instance.m_dataVector0.x;
                if ((data.m_flags & Building.Flags.Demolishing) == 0 && num11 > 0.01f)
                {
                    BuildingInfoBase collapsedInfo = m_info.m_collapsedInfo;
                    if (m_info.m_mesh != null && collapsedInfo != null)
                    {
                        // If the random quarter turn is not in the allowed bitmask, the next one
                        // (mod 4) is taken; only one step is tried.
                        if ((1 << num5 & m_info.m_collapsedRotations) == 0)
                        {
                            num5 = (num5 + 1) & 3;
                        }
                        Vector3 min = m_info.m_generatedInfo.m_min;
                        Vector3 max = m_info.m_generatedInfo.m_max;
                        float num12 = data.Width * 4;
                        float num13 = data.Length * 4;
                        float offset = Building.CalculateLocalMeshOffset(m_info, data.Length);
                        // Mesh bounds grown by 4 units on each side, with z shifted by the mesh
                        // offset, then clamped to the lot. The lot spans width*4 and length*4 each
                        // way from its center.
                        min = Vector3.Max(min - new Vector3(4f, 0f, 4f + offset), new Vector3(0f - num12, 0f, 0f - num13));
                        max = Vector3.Min(max + new Vector3(4f, 0f, 4f - offset), new Vector3(num12, 0f, num13));
                        Vector3 vector = (min + max) * 0.5f;
                        Vector3 vector2 = max - min;
                        // Odd rotations swap axes: after a quarter turn, the lot's z extent lines
                        // up with the rubble mesh's x.
                        float num14 = ((num5 & 1) == 0) ? vector2.x : vector2.z;
                        // For example, an extent of 32 with num11 0.5 and a rubble mesh width of
                        // 16 gives a scale of 1. The Max(1, ...) guards against tiny or zero mesh
                        // sizes.
                        float num15 = num14 * num11 / Mathf.Max(1f, collapsedInfo.m_generatedInfo.m_size.x);
                        num14 = ((num5 & 1) == 0) ? vector2.z : vector2.x;
                        float num16 = num14 * num11 / Mathf.Max(1f, collapsedInfo.m_generatedInfo.m_size.z);
                        Quaternion q = Quaternion.AngleAxis(num5 * 90, Vector3.down);
                        // Keeps y at least as large as the rubble mesh height.
                        instance.m_dataVector0.y = Mathf.Max(instance.m_dataVector0.y, collapsedInfo.m_generatedInfo.m_size.y);
                        // Height also scales by num11, so the rubble pile rises as the shell
                        // sinks.
                        Matrix4x4 matrix = Matrix4x4.TRS(new Vector3(vector.x, 0f, vector.z + offset), q, new Vector3(num15, num11, num16));
                        collapsedInfo.m_rendered = true;
                        RenderMesh(cameraInfo, ref data, m_info, collapsedInfo, matrix, ref instance);
                    }
                }
                // Dust effects appear only in the normal view, not while an info overlay is shown.
                if (Singleton<InfoManager>.instance.CurrentMode == InfoManager.InfoMode.None)
                {
                    RenderCollapseEffect(cameraInfo, buildingID, ref data, num4);
                }
            }
            else
            {
                // Same frame staggering and blending as the collapsed path.
                uint num17 = (uint)(buildingID << 8) / 49152u;
                uint num18 = SimulationManager.instance.m_referenceFrameIndex - num17;
                float num19 = ((float)(num18 & 0xFF) + SimulationManager.instance.m_referenceTimer) * 0.00390625f;
                Building.Frame frameData3 = data.GetFrameData(num18 - 512);
                Building.Frame frameData4 = data.GetFrameData(num18 - 256);
                float num20 = 0f;
                BuildingInfo buildingInfo;
                BuildingInfo buildingInfo2;
                // In an upgrade with a known target, buildingInfo is the current look being
                // replaced and buildingInfo2 the new one. Otherwise buildingInfo is null and only
                // buildingInfo2 (this prefab) is drawn.
                if ((data.m_flags & Building.Flags.Upgrading) != 0)
                {
                    BuildingInfo upgradeInfo = GetUpgradeInfo(buildingID, ref data);
                    if (upgradeInfo != null)
                    {
                        buildingInfo = m_info;
                        buildingInfo2 = upgradeInfo;
                    }
                    else
                    {
                        buildingInfo = null;
                        buildingInfo2 = m_info;
                    }
                }
                else
                {
                    buildingInfo = null;
                    buildingInfo2 = m_info;
                }
                // The taller of the two looks sets the scaffold's vertical scale.
                float num21 = buildingInfo2.m_size.y;
                if (buildingInfo != null)
                {
                    num21 = Mathf.Max(num21, buildingInfo.m_size.y);
                }
                float constructionTime = GetConstructionTime();
                // Same early-finish stretch as the collapse time above.
                constructionTime /= Mathf.Max(1f, constructionTime - 6f);
                // Vertical step size: 0.5 for buildings up to 30 units tall, height/60 above that.
                float num22 = Mathf.Max(0.5f, num21 / 60f);
                // Scaffold peak in steps, rounded up to a multiple of 6. A height of 30 gives
                // 30/0.5/6 = 10, so 60; a height of 12 gives 24/6 = 4, so 24.
                float num23 = Mathf.Ceil(num21 / num22 / 6f) * 6f;
                // Progress in steps, from 0 to 2*num23 + 6 (0..126 when num23 is 60). It reaches
                // the top once the construct state hits 1/stretch of 255.
                float num24 = (num23 * 2f + 6f) * constructionTime * Mathf.Lerp(frameData3.m_constructState, frameData4.m_constructState, num19) * (1f / 255f);
                // The new mesh's built height trails progress by 6 steps and is scaled by num22.
                // It stays negative, and nothing is drawn, until progress passes 6.
                float num25 = (num24 - 6f) * num22;
                // Once the new mesh is fully raised, the instance is refreshed if it still holds
                // another prefab's data index.
                if (num25 >= buildingInfo2.m_size.y && instance.m_dataInt0 != buildingInfo2.m_prefabDataIndex)
                {
                    RefreshInstance(buildingInfo2, cameraInfo, buildingID, ref data, layerMask, ref instance, false);
                }
                // Scaffold height climbs with progress up to num23, then falls. With num23 60 and
                // num24 100 it is min(60, 126-100) = 26, and it reaches 0 at the end.
                float num26 = ((num24 > num23) ? Mathf.Min(num23, num23 * 2f + 6f - num24) : num24);
                // Production state is a wrapping byte. If it went down, 256 is added so the blend
                // runs forward, then the result wraps into 0..1. For example, 250 to 4 at t = 1
                // gives 260/256, minus 1 = 0.0156.
                if (frameData4.m_productionState < frameData3.m_productionState)
                {
                    instance.m_dataVector3.w = Mathf.Lerp(frameData3.m_productionState, (float)frameData4.m_productionState + 256f, num19) * (1f / 256f);
                    if (instance.m_dataVector3.w >= 1f)
                    {
                        instance.m_dataVector3.w -= 1f;
                    }
                }
                else
                {
                    instance.m_dataVector3.w = Mathf.Lerp(frameData3.m_productionState, frameData4.m_productionState, num19) * (1f / 256f);
                }
                // The outgoing look is placed and colored with its own mesh position before it is
                // drawn.
                if (buildingInfo != null)
                {
                    instance.m_position = Building.CalculateMeshPosition(buildingInfo, data.m_position, data.m_angle, data.Length);
                    instance.m_rotation = Quaternion.AngleAxis(data.m_angle * 57.29578f, Vector3.down);
                    instance.m_dataMatrix1.SetTRS(instance.m_position, instance.m_rotation, Vector3.one);
                    instance.m_dataColor0 = buildingInfo.m_buildingAI.GetColor(buildingID, ref data, Singleton<InfoManager>.instance.CurrentMode, Singleton<InfoManager>.instance.CurrentSubMode);
                    float num27 = num24 * num22;
                    // The old mesh keeps full height until the new height passes it, then shrinks
                    // by the same amount. For example, an old height of 20 with a new height of 25
                    // gives 15.
                    float num28 = ((num27 > buildingInfo.m_size.y) ? (buildingInfo.m_size.y * 2f - num27) : buildingInfo.m_size.y);
                    if (num28 > 0f)
                    {
                        // Both building passes store height as a negative y, while the scaffold
                        // pass uses a positive one. num20 keeps the largest y read after each pass
                        // and becomes the final value.
                        instance.m_dataVector0.y = 0f - num28;
                        instance.m_dataVector0.x = num26 * num22;
                        buildingInfo.m_buildingAI.RenderMeshes(cameraInfo, buildingID, ref data, layerMask, ref instance);
                        num20 = Mathf.Max(num20, instance.m_dataVector0.y);
                        if (instance.m_dataVector0.y >= buildingInfo.m_size.y && instance.m_dataInt0 == buildingInfo.m_prefabDataIndex)
                        {
                            // Trees are removed from the layer mask before props draw; the
                            // narrowed mask also carries into the later passes.
                            layerMask &= ~(1 << TreeManager.instance.m_treeLayer);
                            buildingInfo.m_buildingAI.RenderProps(cameraInfo, buildingID, ref data, layerMask, ref instance, true, true);
                        }
                    }
                }
                float angle2 = data.m_angle;
                int length = data.Length;
                int num29 = 0;
                if (buildingInfo != null && buildingInfo2 != null)
                {
                    // An upgrade between left- and right-corner layouts turns the new mesh a
                    // quarter turn and uses the lot width as its length. num29 records the
                    // direction for the scaffold bounds below.
                    if (buildingInfo.m_zoningMode == BuildingInfo.ZoningMode.CornerLeft && buildingInfo2.m_zoningMode == BuildingInfo.ZoningMode.CornerRight)
                    {
                        angle2 -= (float)System.Math.PI / 2f;
                        num29 = -1;
                        length = data.Width;
                    }
                    else if (buildingInfo.m_zoningMode == BuildingInfo.ZoningMode.CornerRight && buildingInfo2.m_zoningMode == BuildingInfo.ZoningMode.CornerLeft)
                    {
                        angle2 += (float)System.Math.PI / 2f;
                        num29 = 1;
                        length = data.Width;
                    }
                }
                instance.m_position = Building.CalculateMeshPosition(buildingInfo2, data.m_position, angle2, length);
                instance.m_rotation = Quaternion.AngleAxis(angle2 * 57.29578f, Vector3.down);
                instance.m_dataMatrix1.SetTRS(instance.m_position, instance.m_rotation, Vector3.one);
                instance.m_dataColor0 = buildingInfo2.m_buildingAI.GetColor(buildingID, ref data, Singleton<InfoManager>.instance.CurrentMode, Singleton<InfoManager>.instance.CurrentSubMode);
                // The new mesh is drawn only once its built height is positive.
                if (num25 > 0f)
                {
                    instance.m_dataVector0.y = 0f - num25;
                    instance.m_dataVector0.x = num26 * num22;
                    buildingInfo2.m_buildingAI.RenderMeshes(cameraInfo, buildingID, ref data, layerMask, ref instance);
                    num20 = Mathf.Max(num20, instance.m_dataVector0.y);
                    // Props appear only when the new mesh has reached its full height and the
                    // instance holds its data.
                    if (num25 >= buildingInfo2.m_size.y && instance.m_dataInt0 == buildingInfo2.m_prefabDataIndex)
                    {
                        layerMask &= ~(1 << TreeManager.instance.m_treeLayer);
                        buildingInfo2.m_buildingAI.RenderProps(cameraInfo, buildingID, ref data, layerMask, ref instance, true, true);
                    }
                }
                BuildingManager instance2 = Singleton<BuildingManager>.instance;
                // The scaffold needs the shared construction mesh; without it, only the building
                // meshes are drawn.
                if (instance2.m_common != null)
                {
                    BuildingInfoBase construction = instance2.m_common.m_construction;
                    Vector3 max2 = buildingInfo2.m_generatedInfo.m_max;
                    Vector3 min2 = buildingInfo2.m_generatedInfo.m_min;
                    // The old look's bounds are moved into the new mesh's frame and merged, so one
                    // scaffold covers both.
                    if (buildingInfo != null)
                    {
                        Vector3 vector3 = Vector3.zero;
                        vector3.z = 0f - Building.CalculateLocalMeshOffset(buildingInfo2, length);
                        // The quarter-turn cases swap the old bounds' x and z, negating one, to
                        // match the rotation chosen above.
                        if (num29 == -1)
                        {
                            vector3.x -= Building.CalculateLocalMeshOffset(buildingInfo, data.Length);
                            Vector3 max3 = buildingInfo.m_generatedInfo.m_max;
                            Vector3 min3 = buildingInfo.m_generatedInfo.m_min;
                            max2 = Vector3.Max(max2, new Vector3(max3.z, max3.y, 0f - min3.x) - vector3);
                            min2 = Vector3.Min(min2, new Vector3(min3.z, min3.y, 0f - max3.x) - vector3);
                        }
                        else if (num29 == 1)
                        {
                            vector3.x += Building.CalculateLocalMeshOffset(buildingInfo, data.Length);
                            Vector3 max4 = buildingInfo.m_generatedInfo.m_max;
                            Vector3 min4 = buildingInfo.m_generatedInfo.m_min;
                            max2 = Vector3.Max(max2, new Vector3(0f - min4.z, max4.y, max4.x) - vector3);
                            min2 = Vector3.Min(min2, new Vector3(0f - max4.z, min4.y, min4.x) - vector3);
                        }
                        else
                        {
                            vector3.z += Building.CalculateLocalMeshOffset(buildingInfo, data.Length);
                            max2 = Vector3.Max(max2, buildingInfo.m_generatedInfo.m_max - vector3);
                            min2 = Vector3.Min(min2, buildingInfo.m_generatedInfo.m_min - vector3);
                        }
                    }
                    Vector3 vector4 = max2 - min2;
                    // The scaffold mesh is stretched to the merged extent plus 1 unit; its height
                    // scales by num22.
                    float num30 = (vector4.x + 1f) / Mathf.Max(1f, construction.m_generatedInfo.m_size.x);
                    float num31 = (vector4.z + 1f) / Mathf.Max(1f, construction.m_generatedInfo.m_size.z);
                    Vector3 position2 = new Vector3((max2.x + min2.x) * 0.5f, 0f, (max2.z + min2.z) * 0.5f);
                    Vector3 s = new Vector3(num30, num22, num31);
                    Matrix4x4 matrix2 = Matrix4x4.TRS(position2, Quaternion.identity, s);
                    // The scaffold is drawn only while its height is above 0, with y set to that
                    // height.
                    if (num26 > 0f)
                    {
                        instance.m_dataVector0.y = num26;
                        construction.m_rendered = true;
                        RenderMesh(cameraInfo, ref data, buildingInfo2, construction, matrix2, ref instance);
                        num20 = Mathf.Max(num20, instance.m_dataVector0.y);
                    }
                }
                // Leaves y at the largest value any pass produced.
                instance.m_dataVector0.y = num20;
            }
            return;
        }
        // Completed path: garbage, fire, abandoned and production values are set before the base
        // renderer reads the instance.
        if (!m_hideGarbageBins)
        {
            RenderGarbageBins(cameraInfo, buildingID, ref data, layerMask, ref instance);
        }
        uint num32 = (uint)(buildingID << 8) / 49152u;
        uint num33 = SimulationManager.instance.m_referenceFrameIndex - num32;
        float num34 = ((float)(num33 & 0xFF) + SimulationManager.instance.m_referenceTimer) * 0.00390625f;
        Building.Frame frameData5 = data.GetFrameData(num33 - 512);
        Building.Frame frameData6 = data.GetFrameData(num33 - 256);
        instance.m_dataVector0.x = Mathf.Max(0f, (Mathf.Lerp(frameData5.m_fireDamage, frameData6.m_fireDamage, num34) - 127f) * 0.0078125f);
        instance.m_dataVector0.z = ((data.m_flags & Building.Flags.Abandoned) != 0) ? 1 : 0;
        // Same wrapping blend of the production state as in the construction path.
        if (frameData6.m_productionState < frameData5.m_productionState)
        {
            instance.m_dataVector3.w = Mathf.Lerp(frameData5.m_productionState, (float)frameData6.m_productionState + 256f, num34) * (1f / 256f);
            if (instance.m_dataVector3.w >= 1f)
            {
                instance.m_dataVector3.w -= 1f;
            }
        }
        else
        {
            instance.m_dataVector3.w = Mathf.Lerp(frameData5.m_productionState, frameData6.m_productionState, num34) * (1f / 256f);
        }
        base.RenderInstance(cameraInfo, buildingID, ref data, layerMask, ref instance);
        // Fire is drawn only while the building burns and the normal view is shown.
        if (data.m_fireIntensity != 0 && Singleton<InfoManager>.instance.CurrentMode == InfoManager.InfoMode.None)
        {
            RenderFireEffect(cameraInfo, buildingID, ref data, instance.m_dataVector0.x);
            // Fire intensity is normalised to 0..1 here; RenderFireEffect does its own
            // normalising.
            RenderFireEffectProps(cameraInfo, buildingID, ref data, ref instance, data.m_fireIntensity * (1f / 255f), instance.m_dataVector0.x, renderFixed: true, renderNonfixed: true);
        }
    }

    /// <summary>
    /// Draws one bin prop per 1000 units of garbage, up to 8. The prop type and placement are
    /// seeded by the building ID, so bins stay put from frame to frame.
    /// </summary>
    public virtual void RenderGarbageBins(RenderManager.CameraInfo cameraInfo, ushort buildingID, ref Building data, int layerMask, ref RenderManager.Instance instance)
    {
        if (data.m_garbageBuffer >= 1000)
        {
            ColossalFramework.Math.Randomizer r = new ColossalFramework.Math.Randomizer(buildingID);
            PropInfo randomPropInfo = PropManager.instance.GetRandomPropInfo(ref r, ItemClass.Service.Garbage);
            // Stops when there is no garbage prop, its layer is masked out, or it needs a height
            // map.
            if (!((object)randomPropInfo != null) || (layerMask & (1 << randomPropInfo.m_prefabDataLayer)) == 0 || randomPropInfo.m_requireHeightMap)
            {
                return;
            }
            // For example, a buffer of 3500 gives 3 bins; 9000 or more gives 8.
            int num = Mathf.Min(8, data.m_garbageBuffer / 1000);
            int width = data.Width;
            int length = data.Length;
            for (int i = 0; i < num; i++)
            {
                PropInfo variation = randomPropInfo.GetVariation(ref r);
                // Scale is picked uniformly between the variation's minimum and maximum.
                float scale = variation.m_minScale + (float)r.Int32(10000u) * (variation.m_maxScale - variation.m_minScale) * 0.0001f;
                // 0..9999 times pi/5000 covers a full turn.
                float angle = (float)r.Int32(10000u) * ((float) System.Math.PI * 1f / 5000f);
                Color color = variation.GetColor(ref r);
                Vector3 vector = default(Vector3);
                // x spans plus or minus half of width*4 around the center. z takes a small offset
                // in -0.5..0.5, then adds length*4.
                vector.x = (float)r.Int32(10000u) * 0.0001f - 0.5f;
                vector.y = 0f;
                vector.z = (float)r.Int32(10000u) * 0.0001f - 0.5f;
                vector.x *= ((float)width * 4f);
                vector.z += ((float)length * 4f);
                // Local position to world through the instance's first data matrix.
                vector = instance.m_dataMatrix0.MultiplyPoint(vector);
                // Each bin's height comes from the instance extra data from slot 64 onward, in
                // 1/64-unit steps.
                vector.y = (float)(int)instance.m_extraData.GetUShort(64 + i) * 0.015625f;
                if (!cameraInfo.CheckRenderDistance(vector, variation.m_maxRenderDistance))
                {
                    continue;
                }
                Vector4 objectIndex = new Vector4(0.001953125f, 0.0026041667f, 0f, 0f);
                InstanceID id = default(InstanceID);
                id.Building = buildingID;
                // The active flag of the building is passed on with every bin.
                PropInstance.RenderInstance(cameraInfo, variation, id, vector, scale, angle, color, objectIndex, (data.m_flags & Building.Flags.Active) != 0);
            }
        }
    }

    /// <summary>
    /// Plays at most one sound, in this order: collapse, then fire, then the normal active sound at
    /// volume 1.
    /// </summary>
    public override void PlayAudio(AudioManager.ListenerInfo listenerInfo, ushort buildingID, ref Building data)
    {
        if ((data.m_flags & Building.Flags.Collapsed) != 0)
        {
            uint num = (uint)(buildingID << 8) / 49152u;
            uint num2 = SimulationManager.instance.m_referenceFrameIndex - num;
            float num3 = ((float)(num2 & 0xFF) + SimulationManager.instance.m_referenceTimer) * 0.00390625f;
            Building.Frame frameData = data.GetFrameData(num2 - 512);
            Building.Frame frameData2 = data.GetFrameData(num2 - 256);
            float collapseTime = GetCollapseTime();
            collapseTime /= Mathf.Max(1f, collapseTime - 6f);
            // Same collapse progress formula as the rendering path, so the sound matches what is
            // drawn.
            float num4 = Mathf.Lerp((int)frameData.m_constructState, (int)frameData2.m_constructState, num3) * (1f / 255f);
            float collapseProgress = 1f - collapseTime * (1f - num4);
            PlayCollapseEffect(listenerInfo, buildingID, ref data, collapseProgress);
        }
        else if (data.m_fireIntensity != 0)
        {
            uint num5 = (uint)(buildingID << 8) / 49152u;
            uint num6 = SimulationManager.instance.m_referenceFrameIndex - num5;
            float num7 = ((float)(num6 & 0xFF) + SimulationManager.instance.m_referenceTimer) * 0.00390625f;
            Building.Frame frameData3 = data.GetFrameData(num6 - 512);
            Building.Frame frameData4 = data.GetFrameData(num6 - 256);
            // Same fire damage mapping as the rendering path: 127 gives 0 and 255 gives about 1.
            float fireDamage = Mathf.Max(0f, (Mathf.Lerp((int)frameData3.m_fireDamage, (int)frameData4.m_fireDamage, num7) - 127f) * 0.0078125f);
            PlayFireEffect(listenerInfo, buildingID, ref data, fireDamage);
        }
        else if ((data.m_flags & Building.Flags.Active) != 0)
        {
            PlayAudio(listenerInfo, buildingID, ref data, 1f);
        }
    }

    public void RenderFireEffect(RenderManager.CameraInfo cameraInfo, ushort buildingID, ref Building data, float fireDamage)
    {
        // Strength peaks when damage is 0.5 and falls to 0 at damage 0 or 1. Damage 0.5 with
        // intensity 255 gives 0.5*255*2/255 = 1.
        float num = (0.5f - Mathf.Abs(fireDamage - 0.5f)) * data.m_fireIntensity * (2f / 255f);
        if (!(num < 0.01f))
        {
            float simulationTimeDelta = SimulationManager.instance.m_simulationTimeDelta;
            data.CalculateMeshPosition(out var position, out var rotation);
            Matrix4x4 matrix = Matrix4x4.TRS(position, rotation, Vector3.one);
            InstanceID id = default(InstanceID);
            id.Building = buildingID;
            // Large meshes get a weaker effect: a triangle area of 5000 halves it.
            num /= 1f + m_info.m_generatedInfo.m_triangleArea * 0.0002f;
            EffectInfo fireEffect = BuildingManager.instance.m_properties.m_fireEffect;
            EffectInfo.SpawnArea area = new EffectInfo.SpawnArea(matrix, m_info.m_lodMeshData);
            fireEffect.RenderEffect(id, area, Vector3.zero, 0f, num, -1f, simulationTimeDelta, cameraInfo);
        }
    }

    /// <summary>
    /// Only tree props burn. Each prop repeats the probability and length checks with a randomizer
    /// seeded from the building ID and prop index, so the trees shown are the ones that get fire.
    /// </summary>
    private void RenderFireEffectProps(RenderManager.CameraInfo cameraInfo, ushort buildingID, ref Building data, ref RenderManager.Instance instance, float fireIntensity, float fireDamage, bool renderFixed, bool renderNonfixed)
    {
        // The caller already passes fireIntensity as 0..1, so there is no /255 factor here.
        float num = (0.5f - Mathf.Abs(fireDamage - 0.5f)) * fireIntensity;
        if (num < 0.01f || m_info.m_props == null)
        {
            return;
        }
        int length = data.Length;
        for (int i = 0; i < m_info.m_props.Length; i++)
        {
            BuildingInfo.Prop prop = m_info.m_props[i];
            ColossalFramework.Math.Randomizer r = new ColossalFramework.Math.Randomizer(((int)buildingID << 6) | prop.m_index);
            // The 0..99 roll must come before the variation and scale draws, to keep the random
            // sequence in step.
            if (r.Int32(100u) >= prop.m_probability || length < prop.m_requiredLength)
            {
                continue;
            }
            PropInfo finalProp = prop.m_finalProp;
            TreeInfo treeInfo = prop.m_finalTree;
            // Non-tree props are skipped; fire appears only on trees.
            if ((object)finalProp != null)
            {
                continue;
            }
            if ((object)treeInfo != null)
            {
                treeInfo = treeInfo.GetVariation(ref r);
                float scale = treeInfo.m_minScale + (float)r.Int32(10000u) * (treeInfo.m_maxScale - treeInfo.m_minScale) * 0.0001f;
                // Fixed-height trees burn only when renderFixed is set, and the other trees only
                // when renderNonfixed is set.
                if ((!prop.m_fixedHeight) ? renderNonfixed : renderFixed)
                {
                    Vector3 position = instance.m_dataMatrix1.MultiplyPoint(prop.m_position);
                    if (!prop.m_fixedHeight || m_info.m_requireHeightMap)
                    {
                        // Height comes from extra data slot i, in 1/64-unit steps.
                        position.y = (float)(int)instance.m_extraData.GetUShort(i) * 0.015625f;
                    }
                    if (cameraInfo.Intersect(position, treeInfo.m_generatedInfo.m_size.y))
                    {
                        // Scaling the time step by strength makes weak fires advance their effect
                        // more slowly.
                        float simulationTimeDelta = SimulationManager.instance.m_simulationTimeDelta * num;
                        InstanceID id = default(InstanceID);
                        id.SetBuildingProp(buildingID, i);
                        EffectInfo fireEffect = BuildingManager.instance.m_properties.m_fireEffect;
                        // Spawn size is the tree's horizontal size sum times its scale times 0.05.
                        float life = (treeInfo.m_generatedInfo.m_size.x + treeInfo.m_generatedInfo.m_size.z) * scale * 0.05f;
                        EffectInfo.SpawnArea area = new EffectInfo.SpawnArea(position, Vector3.up, life, treeInfo.m_generatedInfo.m_size.y * scale);
                        fireEffect.RenderEffect(id, area, Vector3.zero, 0f, 1f, -1f, simulationTimeDelta, cameraInfo);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Plays dust over the rubble footprint only while collapse progress is between 0.01 and 0.99.
    /// </summary>
    public void RenderCollapseEffect(RenderManager.CameraInfo cameraInfo, ushort buildingID, ref Building data, float collapseProgress)
    {
        if (collapseProgress < 0.01f || collapseProgress > 0.99f)
        {
            return;
        }
        BuildingInfoBase collapsedInfo = m_info.m_collapsedInfo;
        if (!(m_info.m_mesh != null) || !(collapsedInfo != null))
        {
            return;
        }
        float simulationTimeDelta = SimulationManager.instance.m_simulationTimeDelta;
        int width = data.Width;
        int length = data.Length;
        ColossalFramework.Math.Randomizer randomizer = new ColossalFramework.Math.Randomizer(buildingID);
        // Same seeded rotation pick as the rubble in RenderInstance, so the dust lines up with the
        // rubble.
        int num = randomizer.Int32(4u);
        if ((1 << num & m_info.m_collapsedRotations) == 0)
        {
            num = (num + 1) & 3;
        }
        Vector3 min = m_info.m_generatedInfo.m_min;
        Vector3 max = m_info.m_generatedInfo.m_max;
        float num2 = (float)width * 4f;
        float num3 = (float)length * 4f;
        float offset = Building.CalculateLocalMeshOffset(m_info, length);
        min = Vector3.Max(min - new Vector3(4f, 0f, 4f + offset), new Vector3(0f - num2, 0f, 0f - num3));
        max = Vector3.Min(max + new Vector3(4f, 0f, 4f - offset), new Vector3(num2, 0f, num3));
        Vector3 vector = (min + max) * 0.5f;
        Vector3 vector2 = max - min;
        float num4 = (((num & 1) == 0) ? vector2.x : vector2.z) / Mathf.Max(1f, collapsedInfo.m_generatedInfo.m_size.x);
        float num5 = (((num & 1) == 0) ? vector2.z : vector2.x) / Mathf.Max(1f, collapsedInfo.m_generatedInfo.m_size.z);
        Quaternion q = Quaternion.AngleAxis(num * 90, Vector3.down);
        // Same rubble placement as RenderInstance, but at full size with a height scale of 1
        // instead of growing by num11.
        Matrix4x4 matrix4x = Matrix4x4.TRS(new Vector3(vector.x, 0f, vector.z + offset), q, new Vector3(num4, 1f, num5));
        data.CalculateMeshPosition(out var position, out var rotation);
        Matrix4x4 objectMatrix = Matrix4x4.TRS(position, rotation, Vector3.one);
        // The building's world matrix times the rubble's local matrix puts the spawn area in world
        // space.
        EffectInfo.SpawnArea area = new EffectInfo.SpawnArea(objectMatrix * matrix4x, collapsedInfo.m_lodMeshData);
        InstanceID id = default(InstanceID);
        id.Building = buildingID;
        // Flooded buildings use a separate collapse effect.
        EffectInfo effectInfo = (((data.m_flags & Building.Flags.Flooded) != 0) ? BuildingManager.instance.m_properties.m_collapseFloodedEffect : BuildingManager.instance.m_properties.m_collapseEffect);
        effectInfo.RenderEffect(id, area, Vector3.zero, 0f, 1f, -1f, simulationTimeDelta, cameraInfo);
    }

    public void PlayFireEffect(AudioManager.ListenerInfo listenerInfo, ushort buildingID, ref Building data, float fireDamage)
    {
        // Same strength curve as RenderFireEffect, without the triangle-area reduction.
        float num = (0.5f - Mathf.Abs(fireDamage - 0.5f)) * data.m_fireIntensity * (2f / 255f);
        if (!(num < 0.01f))
        {
            data.CalculateMeshPosition(out var position, out var rotation);
            Matrix4x4 matrix = Matrix4x4.TRS(position, rotation, Vector3.one);
            InstanceID id = default(InstanceID);
            id.Building = buildingID;
            EffectInfo fireEffect = BuildingManager.instance.m_properties.m_fireEffect;
            EffectInfo.SpawnArea area = new EffectInfo.SpawnArea(matrix, m_info.m_lodMeshData);
            fireEffect.PlayEffect(id, area, Vector3.zero, 0f, num, listenerInfo, BuildingManager.instance.m_audioGroup);
        }
    }

    public void PlayCollapseEffect(AudioManager.ListenerInfo listenerInfo, ushort buildingID, ref Building data, float collapseProgress)
    {
        // Uses the same 0.01 to 0.99 window as RenderCollapseEffect, but spawns over the whole
        // building's low-detail mesh.
        if (!(collapseProgress < 0.01f) && !(collapseProgress > 0.99f))
        {
            data.CalculateMeshPosition(out var position, out var rotation);
            Matrix4x4 matrix = Matrix4x4.TRS(position, rotation, Vector3.one);
            InstanceID id = default(InstanceID);
            id.Building = buildingID;
            EffectInfo effectInfo = (((data.m_flags & Building.Flags.Flooded) != 0) ? BuildingManager.instance.m_properties.m_collapseFloodedEffect : BuildingManager.instance.m_properties.m_collapseEffect);
            EffectInfo.SpawnArea area = new EffectInfo.SpawnArea(matrix, m_info.m_lodMeshData);
            effectInfo.PlayEffect(id, area, Vector3.zero, 0f, 1f, listenerInfo, BuildingManager.instance.m_audioGroup);
        }
    }

    public override void InitializePrefab()
    {
        base.InitializePrefab();
        // Warns when the prefab has no props, unless m_ignoreNoPropsWarning is set.
        if (!m_ignoreNoPropsWarning && (m_info.m_props == null || m_info.m_props.Length == 0))
        {
            ColossalFramework.CODebugBase<LogChannel>.Warn(LogChannel.Core, "No props placed: " + base.gameObject.name, base.gameObject);
        }
    }

    public override void DestroyPrefab()
    {
        base.DestroyPrefab();
    }

    public override void CreateBuilding(ushort buildingID, ref Building data)
    {
        base.CreateBuilding(buildingID, ref data);
        // A construction time of 0 sets the newest frame's construct state to full and completes
        // the building right away.
        if (GetConstructionTime() == 0)
        {
            data.m_frame0.m_constructState = 255;
            BuildingCompleted(buildingID, ref data);
        }
        // Variation flags are chosen only for buildings with sub-meshes.
        if (m_info.m_subMeshes != null && m_info.m_subMeshes.Length > 0)
        {
            uint variationCount;
            Building.Flags2 variations = GetVariations(out variationCount);
            if (variationCount > 0)
            {
                // Seeded by the building ID, so a given ID always gets the same variation.
                int num = new ColossalFramework.Math.Randomizer(buildingID).Int32(variationCount);
                // Walks the five flag bits 4<<0 to 4<<4 and sets the num-th one that is present.
                // For example, with bits 4 and 16 present and num 1, bit 4 lowers num to 0 and bit
                // 16 is set. If variationCount exceeds the bits present, none is set.
                for (int i = 0; i < 5; i++)
                {
                    Building.Flags2 flags = (Building.Flags2)(4 << i);
                    if ((variations & flags) != 0)
                    {
                        if (num == 0)
                        {
                            data.m_flags2 |= flags;
                            break;
                        }
                        num--;
                    }
                }
            }
        }
    }
}
