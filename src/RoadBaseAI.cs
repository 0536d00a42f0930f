/*
 * Implements road network behaviour on top of PlayerNetAI: info-view colours, junction overlay
 * buttons for traffic lights and yield signs, node flag and lane target computation, and per-step
 * simulation of segments and nodes. Per-node and per-segment state lives in NetManager's buffers
 * and in the NetNode and NetSegment structs passed by ref, so most methods reach neighbouring
 * segments and nodes through Singleton<NetManager>. Traffic light and bollard states are
 * bit-packed into two state words per segment, selected by the frame's 256-frame period.
 * TrafficLightSimulationStep reads the previous period's word and writes the current one, and
 * GetTrafficLightState, GetBollardState and GetTrafficLightNodeState read them back.
 * RayCastNodeButton, RenderNode and ClickNodeButton share one button index code, and a click feeds
 * back through UpdateNodeFlags and UpdateLanes, while segment SimulationStep updates the
 * densities, wetness and condition that GetColor later shows.
 */
using System;
using ColossalFramework;
using ColossalFramework.DataBinding;
using ColossalFramework.Globalization;
using ColossalFramework.Math;
using UnityEngine;

/// <summary>
/// The fields below are settings of this AI; the per-segment and per-node state it reads or writes
/// is passed in by ref or read from the NetManager buffers.
/// </summary>
public class RoadBaseAI : PlayerNetAI
{

    /// <summary>
    /// When true, this skips the park slow-driving noise reduction, the district traffic policy
    /// flags and road maintenance. It also narrows lanes that can only turn one way to a single
    /// target in UpdateLanes and lets NodeModifyMask pave level crossings. IsHighway returns it.
    /// </summary>
    [CustomizableProperty("Highway Rules", "Properties")]
    public bool m_highwayRules;

    /// <summary>
    /// WantTrafficLights returns this value. UpdateNodeFlags ORs it with the wish of every attached
    /// segment's AI before applying its junction size test, so one segment that wants lights is
    /// enough.
    /// </summary>
    [CustomizableProperty("Traffic Lights", "Properties")]
    public bool m_trafficLights;

    /// <summary>
    /// IsCombatible treats two RoadBaseAI roads as compatible only when this value is exactly equal
    /// on both.
    /// </summary>
    [CustomizableProperty("Center Area Width", "Properties")]
    public float m_centerAreaWidth;

    /// <summary>
    /// In SimulationStep, this gates snow build-up when wetness is treated as snow. The Snow info
    /// view only shows wetness for roads where it is set.
    /// </summary>
    [CustomizableProperty("Accumulate Snow", "Properties")]
    public bool m_accumulateSnow = true;

    /// <summary>
    /// Base noise per emission point, before park, studded-tire and density scaling. Zero makes
    /// GetNoiseAccumulation return 0, which suppresses noise emission in both SimulationSteps and
    /// the length-scaled waves in ManualActivation and ManualDeactivation.
    /// </summary>
    [CustomizableProperty("Noise Accumulation", "Properties")]
    public int m_noiseAccumulation = 10;

    /// <summary>
    /// Radius of each emitted noise point. SimulationStep also spaces emission points along a
    /// segment at this distance, and the noise waves divide the segment length by it.
    /// </summary>
    [CustomizableProperty("Noise Radius", "Properties")]
    public float m_noiseRadius = 40f;

    /// <summary>
    /// GetNodeBuilding places this building at nodes flagged Outside.
    /// </summary>
    public BuildingInfo m_outsideConnection;


    /// <summary>
    /// Draws the junction overlay: a traffic light toggle at the node centre and a yield toggle per
    /// eligible approach, only for junction nodes while the TrafficRoutes view is in its WaterPower
    /// sub mode. Bollards are drawn for any node whose long flags include PedestrianBollards,
    /// whatever the view.
    /// </summary>
    public override void RenderNode(ushort nodeID, ref NetNode nodeData, RenderManager.CameraInfo cameraInfo)
    {
        if ((nodeData.m_flags & NetNode.Flags.Junction) != NetNode.Flags.None && Singleton<InfoManager>.instance.CurrentMode == InfoManager.InfoMode.TrafficRoutes && Singleton<InfoManager>.instance.CurrentSubMode == InfoManager.SubInfoMode.WaterPower)
        {
            float num = Vector3.Distance(cameraInfo.m_position, nodeData.m_position);
            // Alpha fades with camera distance: 1 at 500 units or nearer, 0 at 1000 or farther,
            // and 0.5 at 750 by the smooth step. Nearly invisible icons are skipped entirely.
            float alpha = MathUtils.SmoothStep(1000f, 500f, num);
            if (alpha < 0.001f)
            {
                return;
            }
            // Both eligibility tests run again on each call, so the icons follow the node's
            // current segments and flags.
            bool flag = CanEnableYield(nodeID, ref nodeData);
            bool flag2 = CanEnableTrafficLights(nodeID, ref nodeData);
            if (!flag && !flag2)
            {
                return;
            }
            // The hover result uses the codes of RayCastNodeButton: segmentIndex -1 is the light
            // button and slot + 1 is the yield button for slot i. The hovered icon is drawn at
            // scale 1 and the rest at 0.75.
            Singleton<ToolManager>.instance.m_properties.GetComponent<DefaultTool>().GetHoverInstance(out var instance, out var segmentIndex);
            if (flag2)
            {
                float scale = instance.NetNode == nodeID && segmentIndex == -1 ? 1f : 0.75f;
                // The icon shows the current state: on if the node has TrafficLights, off
                // otherwise.
                if ((nodeData.m_flags & NetNode.Flags.TrafficLights) != NetNode.Flags.None)
                {
                    NotificationEvent.RenderInstance(cameraInfo, NotificationEvent.Type.TrafficLightsOn, nodeData.m_position, scale, alpha);
                }
                else
                {
                    NotificationEvent.RenderInstance(cameraInfo, NotificationEvent.Type.TrafficLightsOff, nodeData.m_position, scale, alpha);
                }
                // Records this node in m_visibleTrafficLightNode only when its position intersects
                // the simulation view, with the -10 margin passed to Intersect.
                if (Singleton<SimulationManager>.instance.m_simulationView.Intersect(nodeData.m_position, -10f))
                {
                    Singleton<NetManager>.instance.m_visibleTrafficLightNode = nodeID;
                }
            }
            if (flag)
            {
                NetManager instance2 = Singleton<NetManager>.instance;
                // Yield icons sit out from the node centre along each segment's end direction, at
                // three quarters of the collision half width.
                float num2 = GetCollisionHalfWidth() * 0.75f;
                for (int i = 0; i < 8; i++)
                {
                    ushort segment = nodeData.GetSegment(i);
                    if (segment == 0)
                    {
                        continue;
                    }
                    NetInfo info = instance2.m_segments.m_buffer[segment].Info;
                    // Segments without car, tram or trolleybus support, and pedestrian zone roads,
                    // never get a yield icon.
                    if ((info.m_vehicleTypes & (VehicleInfo.VehicleType.Car | VehicleInfo.VehicleType.Tram | VehicleInfo.VehicleType.Trolleybus)) == 0)
                    {
                        continue;
                    }
                    if (info.IsPedestrianZoneRoad())
                    {
                        continue;
                    }
                    // flag3 is true when the segment starts at this node and flag4 when it is
                    // inverted. Equal values select forward vehicle lanes, different values
                    // backward ones, so an icon only appears if the segment has vehicle lanes on
                    // that side.
                    bool flag3 = instance2.m_segments.m_buffer[segment].m_startNode == nodeID;
                    bool flag4 = (instance2.m_segments.m_buffer[segment].m_flags & NetSegment.Flags.Invert) != 0;
                    if (flag3 == flag4 ? info.m_hasForwardVehicleLanes : info.m_hasBackwardVehicleLanes)
                    {
                        float scale2 = instance.NetNode == nodeID && segmentIndex == i + 1 ? 1f : 0.75f;
                        Vector3 vector = flag3 ? instance2.m_segments.m_buffer[segment].m_startDirection : instance2.m_segments.m_buffer[segment].m_endDirection;
                        Vector3 position = nodeData.m_position + vector * num2;
                        // The yield bit is stored per segment end: YieldStart when the segment
                        // starts at this node, YieldEnd when it ends here, the same choice
                        // ClickNodeButton toggles.
                        if ((instance2.m_segments.m_buffer[segment].m_flags & ((!flag3) ? NetSegment.Flags.YieldEnd : NetSegment.Flags.YieldStart)) != 0)
                        {
                            NotificationEvent.RenderInstance(cameraInfo, NotificationEvent.Type.YieldOn, position, scale2, alpha);
                        }
                        else
                        {
                            NotificationEvent.RenderInstance(cameraInfo, NotificationEvent.Type.YieldOff, position, scale2, alpha);
                        }
                    }
                }
            }
        }
        if ((nodeData.flags & NetNode.FlagsLong.PedestrianBollards) != 0)
        {
            PedestrianZoneRoadAI.RenderBollards(nodeID, ref nodeData, cameraInfo);
        }
    }

    /// <summary>
    /// Two bits per light: the value-2 bit means red and the value-1 bit (IsChanging) means in
    /// transition. Masking off IsChanging settles RedToGreen to Green and GreenToRed to Red, and a
    /// test of the Red bit counts GreenToRed as red and RedToGreen as not red.
    /// </summary>
    [Flags]
    public enum TrafficLightState
    {
        Green = 0,
        RedToGreen = 1,
        Red = 2,
        GreenToRed = 3,
        /// <summary>
        /// IsChanging shares the value 1 with RedToGreen, so it works only as a bit mask, never as
        /// a state of its own.
        /// </summary>
        IsChanging = 1
    }

    /// <summary>
    /// Chooses the segment colour for each info view. Modes not listed, and Financial outside its
    /// WaterPower sub mode, fall back to the base class.
    /// </summary>
    public override Color GetColor(ushort segmentID, ref NetSegment data, InfoManager.InfoMode infoMode, InfoManager.SubInfoMode subInfoMode)
    {
        switch (infoMode)
        {
            case InfoManager.InfoMode.None:
                {
                    Color color3 = m_info.m_color;
                    // Collapsed segments move halfway toward grey 0.75: each channel becomes c *
                    // 0.5 + 0.375, so a channel at 1 becomes 0.875.
                    if ((data.m_flags & NetSegment.Flags.Collapsed) != 0)
                    {
                        float num8 = 0.5f;
                        color3.r = color3.r * (1f - num8) + num8 * 0.75f;
                        color3.g = color3.g * (1f - num8) + num8 * 0.75f;
                        color3.b = color3.b * (1f - num8) + num8 * 0.75f;
                    }
                    // Alpha carries dryness: wetness 0 gives alpha 1, and wetness 255 gives 0.
                    color3.a = (float)(255 - data.m_wetness) * (1f / 255f);
                    return color3;
                }
            case InfoManager.InfoMode.NoisePollution:
                {
                    // The density factor is a parabola that peaks at density 100, with integer
                    // division: 0 gives 0, 50 gives 75, 100 gives 100. The same formula appears in
                    // the node colour and in both SimulationSteps.
                    int num7 = 100 - (data.m_noiseDensity - 100) * (data.m_noiseDensity - 100) / 100;
                    // Park-adjusted accumulation times the factor. Accumulation 10 at density 50
                    // gives 10 * 75 / 100 = 7 in integers, passed on as 8.75 after the 1.25 scale.
                    int num8 = GetNoiseAccumulation(data.Info, data.m_middlePosition) * num7 / 100;
                    return CommonBuildingAI.GetNoisePollutionColor((float)num8 * 1.25f);
                }
            case InfoManager.InfoMode.Traffic:
                // Traffic density is read as a percentage: 0 gives the target colour, and 100 or
                // more the negative colour.
                return Color.Lerp(Singleton<InfoManager>.instance.m_properties.m_modeProperties[(int)infoMode].m_targetColor, Singleton<InfoManager>.instance.m_properties.m_modeProperties[(int)infoMode].m_negativeColor, Mathf.Clamp01((float)(int)data.m_trafficDensity * 0.01f));
            case InfoManager.InfoMode.Transport:
                // Tram support is checked before trolleybus, so a road with both gets the tram
                // tint: 15% toward entry 6 of the transport colour table.
                if ((m_info.m_vehicleTypes & VehicleInfo.VehicleType.Tram) != VehicleInfo.VehicleType.None)
                {
                    return Color.Lerp(Singleton<InfoManager>.instance.m_properties.m_neutralColor, Singleton<TransportManager>.instance.m_properties.m_transportColors[6], 0.15f);
                }
                if ((m_info.m_vehicleTypes & VehicleInfo.VehicleType.Trolleybus) != VehicleInfo.VehicleType.None)
                {
                    return Color.Lerp(Singleton<InfoManager>.instance.m_properties.m_neutralColor, Singleton<TransportManager>.instance.m_properties.m_transportColors[14], 0.15f);
                }
                return Singleton<InfoManager>.instance.m_properties.m_neutralColor;
            case InfoManager.InfoMode.Maintenance:
                {
                    // Roads without cars are neutral in both Maintenance sub modes.
                    if ((m_info.m_vehicleTypes & VehicleInfo.VehicleType.Car) == 0)
                    {
                        return Singleton<InfoManager>.instance.m_properties.m_neutralColor;
                    }
                    // In the WaterPower sub mode the view shows road condition instead of
                    // coverage. Only segments for which NeedMaintanceSegment holds are coloured,
                    // with condition 255 giving the target colour and 0 the negative colour.
                    if (subInfoMode == InfoManager.SubInfoMode.WaterPower)
                    {
                        if (NeedMaintanceSegment(segmentID, ref data))
                        {
                            return Color.Lerp(Singleton<InfoManager>.instance.m_properties.m_modeProperties[(int)infoMode].m_negativeColor, Singleton<InfoManager>.instance.m_properties.m_modeProperties[(int)infoMode].m_targetColor, Mathf.Clamp01((float)(int)data.m_condition * (1f / 255f)));
                        }
                        return Singleton<InfoManager>.instance.m_properties.m_neutralColor;
                    }
                    NetManager instance2 = Singleton<NetManager>.instance;
                    // Coverage comes from the two end nodes, not from the segment.
                    byte region = instance2.m_nodes.m_buffer[data.m_startNode].m_coverage;
                    byte region2 = instance2.m_nodes.m_buffer[data.m_endNode].m_coverage;
                    // A value of 255 at either end shows bad coverage outright. Otherwise the sum
                    // is divided by 508, which is the node average over 254: both ends at 127 give
                    // 0.5, and both at 254 give 1.
                    if (region == 255 || region2 == 255)
                    {
                        return Singleton<CoverageManager>.instance.m_properties.m_badCoverage;
                    }
                    return Color.Lerp(Singleton<CoverageManager>.instance.m_properties.m_goodCoverage, Singleton<CoverageManager>.instance.m_properties.m_badCoverage, Mathf.Clamp01((float)(region + region2) * 0.1f / 50.8f));
                }
            case InfoManager.InfoMode.Snow:
                {
                    if ((m_info.m_vehicleTypes & VehicleInfo.VehicleType.Car) == 0)
                    {
                        return Singleton<InfoManager>.instance.m_properties.m_neutralColor;
                    }
                    // The WaterPower sub mode of Snow shows wetness (snow depth) for roads that
                    // accumulate snow; other car roads stay neutral.
                    if (subInfoMode == InfoManager.SubInfoMode.WaterPower)
                    {
                        if (m_accumulateSnow)
                        {
                            return Color.Lerp(Singleton<InfoManager>.instance.m_properties.m_modeProperties[(int)infoMode].m_targetColor, Singleton<InfoManager>.instance.m_properties.m_modeProperties[(int)infoMode].m_negativeColor, Mathf.Clamp01((float)(int)data.m_wetness * (1f / 255f)));
                        }
                        return Singleton<InfoManager>.instance.m_properties.m_neutralColor;
                    }
                    // Outside that sub mode, Snow uses the same two-node coverage blend as
                    // Maintenance.
                    NetManager instance = Singleton<NetManager>.instance;
                    byte region4 = instance.m_nodes.m_buffer[data.m_startNode].m_coverage;
                    byte region4Data = instance.m_nodes.m_buffer[data.m_endNode].m_coverage;
                    if (region4 == 255 || region4Data == 255)
                    {
                        return Singleton<CoverageManager>.instance.m_properties.m_badCoverage;
                    }
                    return Color.Lerp(Singleton<CoverageManager>.instance.m_properties.m_goodCoverage, Singleton<CoverageManager>.instance.m_properties.m_badCoverage, Mathf.Clamp01((float)(region4 + region4Data) * 0.1f / 50.8f));
                }
            case InfoManager.InfoMode.Destruction:
                // Only collapsed segments are highlighted; everything else is neutral.
                if ((data.m_flags & NetSegment.Flags.Collapsed) != 0)
                {
                    return Singleton<InfoManager>.instance.m_properties.m_modeProperties[(int)infoMode].m_negativeColor;
                }
                return Singleton<InfoManager>.instance.m_properties.m_neutralColor;
            // These service views share the coverage colouring in GetBaseColor.
            case InfoManager.InfoMode.Garbage:
            case InfoManager.InfoMode.FireSafety:
            case InfoManager.InfoMode.Education:
            case InfoManager.InfoMode.EscapeRoutes:
            case InfoManager.InfoMode.CrimeRate:
            case InfoManager.InfoMode.Health:
            case InfoManager.InfoMode.ParkMaintenance:
            case InfoManager.InfoMode.Post:
                return GetBaseColor(segmentID, ref data, infoMode, subInfoMode);
            // Financial uses coverage colouring only in its WaterPower sub mode.
            case InfoManager.InfoMode.Financial:
                if (subInfoMode == InfoManager.SubInfoMode.WaterPower)
                {
                    return GetBaseColor(segmentID, ref data, infoMode, subInfoMode);
                }
                return base.GetColor(segmentID, ref data, infoMode, subInfoMode);
            default:
                return base.GetColor(segmentID, ref data, infoMode, subInfoMode);
        }
    }

    /// <summary>
    /// The coverage colour shared by the service views. It is neutral for roads without cars and
    /// for the WaterPower sub mode of CrimeRate; otherwise it blends the two end nodes' coverage,
    /// as in GetColor's Maintenance case.
    /// </summary>
    private Color GetBaseColor(ushort segmentID, ref NetSegment data, InfoManager.InfoMode infoMode, InfoManager.SubInfoMode subInfoMode)
    {
        if ((m_info.m_vehicleTypes & VehicleInfo.VehicleType.Car) == 0 || (infoMode == InfoManager.InfoMode.CrimeRate && subInfoMode == InfoManager.SubInfoMode.WaterPower))
        {
            return Singleton<InfoManager>.instance.m_properties.m_neutralColor;
        }
        NetManager instance = Singleton<NetManager>.instance;
        byte region3 = instance.m_nodes.m_buffer[(int)data.m_startNode].m_coverage;
        byte region3Data = instance.m_nodes.m_buffer[(int)data.m_endNode].m_coverage;
        if (region3 == 255 || region3Data == 255)
        {
            return Singleton<CoverageManager>.instance.m_properties.m_badCoverage;
        }
        return Color.Lerp(Singleton<CoverageManager>.instance.m_properties.m_goodCoverage, Singleton<CoverageManager>.instance.m_properties.m_badCoverage, Mathf.Clamp01((float)(region3 + region3Data) * 0.1f / 50.8f));
    }

    /// <summary>
    /// Props are tinted in Traffic, and in the service modes on car roads. The exception is
    /// CrimeRate in the WaterPower sub mode, which mirrors GetBaseColor's neutral rule; the sub
    /// mode is read from InfoManager because none is passed in.
    /// </summary>
    public override bool ColorizeProps(InfoManager.InfoMode infoMode)
    {
        switch (infoMode)
        {
            case InfoManager.InfoMode.Traffic:
                return true;
            case InfoManager.InfoMode.Garbage:
            case InfoManager.InfoMode.FireSafety:
            case InfoManager.InfoMode.Education:
            case InfoManager.InfoMode.Maintenance:
            case InfoManager.InfoMode.Snow:
            case InfoManager.InfoMode.EscapeRoutes:
            case InfoManager.InfoMode.CrimeRate:
            case InfoManager.InfoMode.Health:
            case InfoManager.InfoMode.ParkMaintenance:
            case InfoManager.InfoMode.Post:
                if ((m_info.m_vehicleTypes & VehicleInfo.VehicleType.Car) == 0 || (infoMode == InfoManager.InfoMode.CrimeRate && Singleton<InfoManager>.instance.CurrentSubMode == InfoManager.SubInfoMode.WaterPower))
                {
                    return false;
                }
                return true;
            default:
                return base.ColorizeProps(infoMode);
        }
    }

    /// <summary>
    /// Node colours combine the up to eight attached segments read from NetManager, so a junction
    /// reflects the state of its roads rather than data of its own, except for coverage.
    /// </summary>
    public override Color GetColor(ushort nodeID, ref NetNode data, InfoManager.InfoMode infoMode, InfoManager.SubInfoMode subInfoMode)
    {
        switch (infoMode)
        {
            case InfoManager.InfoMode.None:
                {
                    // num counts collapsed segments, num2 sums wetness, and num3 counts attached
                    // segments.
                    int num = 0;
                    int num2 = 0;
                    NetManager instance = Singleton<NetManager>.instance;
                    int num3 = 0;
                    for (int i = 0; i < 8; i++)
                    {
                        ushort segment = data.GetSegment(i);
                        if (segment != 0)
                        {
                            if ((instance.m_segments.m_buffer[segment].m_flags & NetSegment.Flags.Collapsed) != 0)
                            {
                                num++;
                            }
                            num2 += instance.m_segments.m_buffer[segment].m_wetness;
                            num3++;
                        }
                    }
                    // A node with no attached segments keeps a wetness sum of 0, so it shows fully
                    // dry.
                    if (num3 != 0)
                    {
                        num2 /= num3;
                    }
                    Color color3 = m_info.m_color;
                    if (num != 0)
                    {
                        // The grey blend scales with the collapsed share: with 1 of 4 segments
                        // collapsed it is 0.25 * 0.5 = 0.125.
                        float num5 = (float)num / (float)num3 * 0.5f;
                        color3.r = color3.r * (1f - num5) + num5 * 0.75f;
                        color3.g = color3.g * (1f - num5) + num5 * 0.75f;
                        color3.b = color3.b * (1f - num5) + num5 * 0.75f;
                    }
                    // Alpha uses the average wetness of the attached segments, on the same scale
                    // as the segment colour.
                    color3.a = (float)(255 - num2) * (1f / 255f);
                    return color3;
                }
            case InfoManager.InfoMode.NoisePollution:
                {
                    int num5 = 0;
                    int noiseAccumulation = GetNoiseAccumulation(data.Info, data.m_position);
                    // Noise density is only averaged when this node emits noise. With accumulation
                    // 0 the product below is 0 either way.
                    if (noiseAccumulation != 0)
                    {
                        NetManager instance4 = Singleton<NetManager>.instance;
                        int num12 = 0;
                        for (int k = 0; k < 8; k++)
                        {
                            ushort segment2 = data.GetSegment(k);
                            if (segment2 != 0)
                            {
                                num5 += instance4.m_segments.m_buffer[segment2].m_noiseDensity;
                                num12++;
                            }
                        }
                        if (num12 != 0)
                        {
                            num5 /= num12;
                        }
                    }
                    // The same density parabola as the segment colour, applied to the average
                    // density of the attached segments.
                    int num6 = 100 - (num5 - 100) * (num5 - 100) / 100;
                    noiseAccumulation = noiseAccumulation * num6 / 100;
                    return CommonBuildingAI.GetNoisePollutionColor((float)noiseAccumulation * 1.25f);
                }
            case InfoManager.InfoMode.Traffic:
                {
                    int num5 = 0;
                    NetManager instance3 = Singleton<NetManager>.instance;
                    int num9 = 0;
                    for (int j = 0; j < 8; j++)
                    {
                        ushort segment3 = data.GetSegment(j);
                        if (segment3 != 0)
                        {
                            num5 += instance3.m_segments.m_buffer[segment3].m_trafficDensity;
                            num9++;
                        }
                    }
                    if (num9 != 0)
                    {
                        // The sum is divided by at most 2, not by the segment count. Four segments
                        // at 40 give 160 / 2 = 80, while a lone segment at 40 stays at 40, so busy
                        // junctions show higher density than any single attached road.
                        num5 /= Mathf.Min(2, num9);
                    }
                    return Color.Lerp(Singleton<InfoManager>.instance.m_properties.m_modeProperties[(int)infoMode].m_targetColor, Singleton<InfoManager>.instance.m_properties.m_modeProperties[(int)infoMode].m_negativeColor, Mathf.Clamp01((float)num5 * 0.01f));
                }
            case InfoManager.InfoMode.Transport:
                {
                    NetManager instance2 = Singleton<NetManager>.instance;
                    bool flag2 = false;
                    bool flag3 = false;
                    for (int l = 0; l < 8; l++)
                    {
                        ushort segment4 = data.GetSegment(l);
                        if (segment4 == 0)
                        {
                            continue;
                        }
                        NetInfo info3 = instance2.m_segments.m_buffer[segment4].Info;
                        // Segments without an Info are ignored for the tint.
                        if (!(info3 == null))
                        {
                            if ((info3.m_vehicleTypes & VehicleInfo.VehicleType.Tram) != 0)
                            {
                                flag2 = true;
                            }
                            if ((info3.m_vehicleTypes & VehicleInfo.VehicleType.Trolleybus) != 0)
                            {
                                flag3 = true;
                            }
                        }
                    }
                    // Tram again takes priority over trolleybus, as in the segment colour.
                    if (flag2)
                    {
                        return Color.Lerp(Singleton<InfoManager>.instance.m_properties.m_neutralColor, Singleton<TransportManager>.instance.m_properties.m_transportColors[6], 0.15f);
                    }
                    if (flag3)
                    {
                        return Color.Lerp(Singleton<InfoManager>.instance.m_properties.m_neutralColor, Singleton<TransportManager>.instance.m_properties.m_transportColors[14], 0.15f);
                    }
                    return Singleton<InfoManager>.instance.m_properties.m_neutralColor;
                }
            case InfoManager.InfoMode.Maintenance:
                // Average condition is shown only if every attached segment with an Info has a
                // RoadBaseAI that reports a need for maintenance. One segment that is not a road,
                // or does not need maintenance, makes the node neutral.
                if (subInfoMode == InfoManager.SubInfoMode.WaterPower)
                {
                    NetManager instance5 = Singleton<NetManager>.instance;
                    int num14 = 0;
                    int num15 = 0;
                    bool flag6 = true;
                    for (int num16 = 0; num16 < 8; num16++)
                    {
                        ushort segment6 = data.GetSegment(num16);
                        if (segment6 != 0)
                        {
                            num14 += instance5.m_segments.m_buffer[segment6].m_condition;
                            num15++;
                            NetInfo info5 = instance5.m_segments.m_buffer[segment6].Info;
                            if (info5 != null)
                            {
                                RoadBaseAI roadBaseAI = info5.m_netAI as RoadBaseAI;
                                if (roadBaseAI == null || !roadBaseAI.NeedMaintanceNode(nodeID, ref data, segment6, ref instance5.m_segments.m_buffer[segment6]))
                                {
                                    flag6 = false;
                                }
                            }
                        }
                    }
                    if (flag6)
                    {
                        if (num15 > 0)
                        {
                            // The average counts all attached segments, including any without an
                            // Info.
                            num14 /= num15;
                        }
                        return Color.Lerp(Singleton<InfoManager>.instance.m_properties.m_modeProperties[(int)infoMode].m_negativeColor, Singleton<InfoManager>.instance.m_properties.m_modeProperties[(int)infoMode].m_targetColor, Mathf.Clamp01((float)num14 * (1f / 255f)));
                    }
                    return Singleton<InfoManager>.instance.m_properties.m_neutralColor;
                }
                {
                    // Outside the sub mode the node's own coverage is divided by 254, the same
                    // scale as the segment's two-node average. 255 clamps to 1, the bad colour,
                    // and at least one attached car road is required.
                    NetManager instance5 = Singleton<NetManager>.instance;
                    bool flag7 = false;
                    for (int num28 = 0; num28 < 8; num28++)
                    {
                        ushort segment7 = data.GetSegment(num28);
                        if (segment7 != 0)
                        {
                            NetInfo info6 = instance5.m_segments.m_buffer[segment7].Info;
                            if (info6 != null && (info6.m_vehicleTypes & VehicleInfo.VehicleType.Car) != 0)
                            {
                                flag7 = true;
                            }
                        }
                    }
                    if (flag7)
                    {
                        return Color.Lerp(Singleton<CoverageManager>.instance.m_properties.m_goodCoverage, Singleton<CoverageManager>.instance.m_properties.m_badCoverage, Mathf.Clamp01((int)data.m_coverage * 1f / 254f));
                    }
                    return Singleton<InfoManager>.instance.m_properties.m_neutralColor;
                }
            case InfoManager.InfoMode.Snow:
                // Needs some attached car segment and some snow-accumulating RoadBaseAI segment,
                // not necessarily the same one, before it shows the averaged wetness.
                if (subInfoMode == InfoManager.SubInfoMode.WaterPower)
                {
                    int num9 = 0;
                    NetManager instance4 = Singleton<NetManager>.instance;
                    int num16 = 0;
                    bool flag3 = false;
                    bool flag4 = false;
                    for (int num17 = 0; num17 < 8; num17++)
                    {
                        ushort segment8 = data.GetSegment(num17);
                        if (segment8 != 0)
                        {
                            num9 += instance4.m_segments.m_buffer[segment8].m_wetness;
                            num16++;
                            NetInfo info7 = instance4.m_segments.m_buffer[segment8].Info;
                            if (info7 != null)
                            {
                                if ((info7.m_vehicleTypes & VehicleInfo.VehicleType.Car) != 0)
                                {
                                    flag3 = true;
                                }
                                RoadBaseAI roadBaseAI = info7.m_netAI as RoadBaseAI;
                                if (roadBaseAI != null && roadBaseAI.m_accumulateSnow)
                                {
                                    flag4 = true;
                                }
                            }
                        }
                    }
                    if (num16 != 0)
                    {
                        num9 /= num16;
                    }
                    if (flag3 && flag4)
                    {
                        return Color.Lerp(Singleton<InfoManager>.instance.m_properties.m_modeProperties[(int)infoMode].m_targetColor, Singleton<InfoManager>.instance.m_properties.m_modeProperties[(int)infoMode].m_negativeColor, Mathf.Clamp01((float)num9 * (1f / 255f)));
                    }
                    return Singleton<InfoManager>.instance.m_properties.m_neutralColor;
                }
                {
                    NetManager instance4 = Singleton<NetManager>.instance;
                    bool flag4 = false;
                    for (int num28 = 0; num28 < 8; num28++)
                    {
                        ushort segment9 = data.GetSegment(num28);
                        if (segment9 != 0)
                        {
                            NetInfo info8 = instance4.m_segments.m_buffer[segment9].Info;
                            if (info8 != null && (info8.m_vehicleTypes & VehicleInfo.VehicleType.Car) != 0)
                            {
                                flag4 = true;
                            }
                        }
                    }
                    if (flag4)
                    {
                        return Color.Lerp(Singleton<CoverageManager>.instance.m_properties.m_goodCoverage, Singleton<CoverageManager>.instance.m_properties.m_badCoverage, Mathf.Clamp01((int)data.m_coverage * 1f / 254f));
                    }
                    return Singleton<InfoManager>.instance.m_properties.m_neutralColor;
                }
            case InfoManager.InfoMode.Destruction:
                {
                    // Any collapsed attached segment makes the whole node show the negative
                    // colour.
                    NetManager instance4 = Singleton<NetManager>.instance;
                    bool flag4 = false;
                    for (int num17 = 0; num17 < 8; num17++)
                    {
                        ushort segment9 = data.GetSegment(num17);
                        if (segment9 != 0 && (instance4.m_segments.m_buffer[segment9].m_flags & NetSegment.Flags.Collapsed) != 0)
                        {
                            flag4 = true;
                        }
                    }
                    if (flag4)
                    {
                        return Singleton<InfoManager>.instance.m_properties.m_modeProperties[(int)infoMode].m_negativeColor;
                    }
                    return Singleton<InfoManager>.instance.m_properties.m_neutralColor;
                }
            case InfoManager.InfoMode.Garbage:
            case InfoManager.InfoMode.FireSafety:
            case InfoManager.InfoMode.Education:
            case InfoManager.InfoMode.EscapeRoutes:
            case InfoManager.InfoMode.CrimeRate:
            case InfoManager.InfoMode.Health:
            case InfoManager.InfoMode.ParkMaintenance:
            case InfoManager.InfoMode.Post:
                return GetBaseColor(nodeID, ref data, infoMode, subInfoMode);
            case InfoManager.InfoMode.Financial:
                if (subInfoMode == InfoManager.SubInfoMode.WaterPower)
                {
                    return GetBaseColor(nodeID, ref data, infoMode, subInfoMode);
                }
                return base.GetColor(nodeID, ref data, infoMode, subInfoMode);
            default:
                return base.GetColor(nodeID, ref data, infoMode, subInfoMode);
        }
    }

    /// <summary>
    /// The node counterpart of the shared coverage colour: neutral unless some attached segment
    /// carries cars, and always neutral for the WaterPower sub mode of CrimeRate. There is no
    /// separate 255 check, because 255 / 254 clamps to the bad colour.
    /// </summary>
    private Color GetBaseColor(ushort nodeID, ref NetNode data, InfoManager.InfoMode infoMode, InfoManager.SubInfoMode subInfoMode)
    {
        NetManager instance = Singleton<NetManager>.instance;
        bool flag = false;
        for (int i = 0; i < 8; i++)
        {
            ushort segment = data.GetSegment(i);
            if (segment != 0)
            {
                NetInfo info = instance.m_segments.m_buffer[segment].Info;
                if (info != null && (info.m_vehicleTypes & VehicleInfo.VehicleType.Car) != 0)
                {
                    flag = true;
                }
            }
        }
        if (!flag || (infoMode == InfoManager.InfoMode.CrimeRate && subInfoMode == InfoManager.SubInfoMode.WaterPower))
        {
            return Singleton<InfoManager>.instance.m_properties.m_neutralColor;
        }
        return Color.Lerp(Singleton<CoverageManager>.instance.m_properties.m_goodCoverage, Singleton<CoverageManager>.instance.m_properties.m_badCoverage, Mathf.Clamp01((float)(int)data.m_coverage * 1f / 254f));
    }

    /// <summary>
    /// Gives the light or bollard indication for one segment end at a node. It starts from the
    /// node's long flags and a grey colour, which the delegated helper adjusts.
    /// </summary>
    public override void GetNodeState(ushort nodeID, ref NetNode nodeData, ushort segmentID, ref NetSegment segmentData, out NetNode.FlagsLong flags, out Color color)
    {
        flags = nodeData.flags;
        color = Color.gray.gamma;
        // Level crossings take precedence. Under lights, a pedestrian zone road segment still
        // shows bollard state. A node with bollards but no lights always shows bollard state.
        if ((nodeData.m_flags & NetNode.Flags.TrafficLights) != 0)
        {
            if ((nodeData.m_flags & NetNode.Flags.LevelCrossing) != 0)
            {
                TrainTrackBaseAI.GetLevelCrossingNodeState(nodeID, ref nodeData, segmentID, ref segmentData, ref flags, ref color);
            }
            else if (segmentData.Info.IsPedestrianZoneRoad())
            {
                PedestrianZoneRoadAI.GetBollardNodeState(nodeID, ref nodeData, segmentID, ref segmentData, ref flags, ref color);
            }
            else
            {
                GetTrafficLightNodeState(nodeID, ref nodeData, segmentID, ref segmentData, ref flags, ref color);
            }
        }
        else if ((nodeData.m_flags2 & NetNode.Flags2.PedestrianBollards) != 0)
        {
            PedestrianZoneRoadAI.GetBollardNodeState(nodeID, ref nodeData, segmentID, ref segmentData, ref flags, ref color);
        }
    }

    /// <summary>
    /// Encodes the lights in colour channels: green for the vehicle light, red during the
    /// transition frames, blue for the pedestrian light, and alpha fixed at 0.5. Channels not set
    /// keep the caller's initial value.
    /// </summary>
    public static void GetTrafficLightNodeState(ushort nodeID, ref NetNode nodeData, ushort segmentID, ref NetSegment segmentData, ref NetNode.FlagsLong flags, ref Color color)
    {
        // Samples 15 frames behind the reference frame and subtracts a per-node offset of (nodeID
        // << 8) / 32768, which is nodeID / 128. Node 256 is shifted 2 frames, which staggers nodes
        // in groups of 128 IDs, up to an offset of 511.
        uint num = SimulationManager.instance.m_referenceFrameIndex - 15u;
        uint num2 = (uint)(nodeID << 8) / 32768u;
        // num3 is the position, 0 to 255, within the current 256-frame light period; it times the
        // transitions below.
        uint num3 = (num - num2) & 0xFFu;
        RoadBaseAI.TrafficLightState vehicleLightState;
        RoadBaseAI.TrafficLightState pedestrianLightState;
        // The same staggered frame is passed in, so it also selects which state word is read.
        RoadBaseAI.GetTrafficLightState(nodeID, ref segmentData, num - num2, out vehicleLightState, out pedestrianLightState);
        color.a = 0.5f;
        switch (vehicleLightState)
        {
            case TrafficLightState.Green:
                color.g = 1f;
                break;
            case TrafficLightState.RedToGreen:
                // RedToGreen: green is cleared for the first 45 frames of the period, the red
                // channel is set for frames 45 to 59, and green is set from frame 60 on.
                if (num3 < 45u)
                {
                    color.g = 0f;
                }
                else if (num3 < 60u)
                {
                    color.r = 1f;
                }
                else
                {
                    color.g = 1f;
                }
                break;
            case TrafficLightState.Red:
                color.g = 0f;
                break;
            case TrafficLightState.GreenToRed:
                // GreenToRed sets the red channel for the first 45 frames, then clears green.
                if (num3 < 45u)
                {
                    color.r = 1f;
                }
                else
                {
                    color.g = 0f;
                }
                break;
        }
        switch (pedestrianLightState)
        {
            case TrafficLightState.Green:
                color.b = 1f;
                break;
            case TrafficLightState.RedToGreen:
                if (num3 < 45u)
                {
                    color.b = 0f;
                }
                else
                {
                    color.b = 1f;
                }
                break;
            case TrafficLightState.Red:
                color.b = 0f;
                break;
            case TrafficLightState.GreenToRed:
                // A pedestrian GreenToRed light blinks: during the first 45 frames, blue is set on
                // alternate 8-frame blocks where num3 / 8 is odd, such as frames 8 to 15 and 24 to
                // 31.
                if (num3 < 45u)
                {
                    if (((num3 / 8u) & 1u) == 1u)
                    {
                        color.b = 1f;
                    }
                }
                else
                {
                    color.b = 0f;
                }
                break;
        }
    }

    public override void CreateSegment(ushort segmentID, ref NetSegment data)
    {
        base.CreateSegment(segmentID, ref data);
    }

    /// <summary>
    /// When a road with both pedestrian and vehicle lanes is released, nearby buildings are queued
    /// for a road check before the base release, so they re-evaluate their access. UpdateLanes does
    /// the same after lane changes.
    /// </summary>
    public override void ReleaseSegment(ushort segmentID, ref NetSegment data)
    {
        if (m_info.m_hasPedestrianLanes)
        {
            if (m_info.m_hasForwardVehicleLanes || m_info.m_hasBackwardVehicleLanes)
            {
                CheckBuildings(segmentID, ref data);
            }
        }
        base.ReleaseSegment(segmentID, ref data);
    }

    public override void NodeLoaded(ushort nodeID, ref NetNode data, uint version)
    {
        base.NodeLoaded(nodeID, ref data, version);
        // Registers the loaded node in NetManager's tile index under this road's service and
        // sub-service.
        Singleton<NetManager>.instance.AddTileNode(data.m_position, m_info.m_class.m_service, m_info.m_class.m_subService);
    }

    /// <summary>
    /// Hit test for the icons drawn by RenderNode. It returns -1 for the traffic light button, slot
    /// + 1 (1 to 8) for a yield button, and 0 for a miss or when the view is not active;
    /// ClickNodeButton consumes these codes.
    /// </summary>
    public override int RayCastNodeButton(ushort nodeID, ref NetNode data, Segment3 ray)
    {
        if ((data.m_flags & NetNode.Flags.Junction) != 0 && Singleton<InfoManager>.instance.CurrentMode == InfoManager.InfoMode.TrafficRoutes && Singleton<InfoManager>.instance.CurrentSubMode == InfoManager.SubInfoMode.WaterPower)
        {
            float num = Vector3.Distance(ray.a, data.m_position);
            if (num < 1000f)
            {
                // Yield buttons are offered whenever the node has neither TrafficLights nor
                // OneWayIn. Unlike RenderNode, this does not call CanEnableYield or skip
                // pedestrian zone roads.
                bool flag = (data.m_flags & (NetNode.Flags.TrafficLights | NetNode.Flags.OneWayIn)) == NetNode.Flags.None;
                bool flag2 = CanEnableTrafficLights(nodeID, ref data);
                // The hit radius grows with ray origin distance, as 0.0675 * distance^0.65: about
                // 1.35 at 100 units and about 3.8 at 500 units.
                float num2 = 0.0675f * Mathf.Pow(num, 0.65f);
                // The light button is checked first, so it wins when it overlaps a yield button.
                if (flag2 && ray.DistanceSqr(data.m_position) < num2 * num2)
                {
                    return -1;
                }
                if (flag)
                {
                    NetManager instance = Singleton<NetManager>.instance;
                    float num3 = GetCollisionHalfWidth() * 0.75f;
                    for (int i = 0; i < 8; i++)
                    {
                        ushort segment = data.GetSegment(i);
                        if (segment == 0)
                        {
                            continue;
                        }
                        NetInfo info = instance.m_segments.m_buffer[segment].Info;
                        if ((info.m_vehicleTypes & (VehicleInfo.VehicleType.Car | VehicleInfo.VehicleType.Tram | VehicleInfo.VehicleType.Trolleybus)) != VehicleInfo.VehicleType.None)
                        {
                            bool flag3 = instance.m_segments.m_buffer[segment].m_startNode == nodeID;
                            bool flag4 = (instance.m_segments.m_buffer[segment].m_flags & NetSegment.Flags.Invert) != 0;
                            // This picks the same side as RenderNode, so a button is only hit
                            // where an icon is drawn.
                            if (flag3 == flag4 ? info.m_hasForwardVehicleLanes : info.m_hasBackwardVehicleLanes)
                            {
                                Vector3 vector = flag3 ? instance.m_segments.m_buffer[segment].m_startDirection : instance.m_segments.m_buffer[segment].m_endDirection;
                                Vector3 vector2 = data.m_position + vector * num3;
                                if (ray.DistanceSqr(vector2) < num2 * num2)
                                {
                                    return i + 1;
                                }
                            }
                        }
                    }
                }
            }
        }
        return 0;
    }

    /// <summary>
    /// Applies a click using RayCastNodeButton's codes, only for junctions while the same view and
    /// sub mode are active.
    /// </summary>
    public override void ClickNodeButton(ushort nodeID, ref NetNode data, int index)
    {
        if ((data.m_flags & NetNode.Flags.Junction) != 0 && Singleton<InfoManager>.instance.CurrentMode == InfoManager.InfoMode.TrafficRoutes && Singleton<InfoManager>.instance.CurrentSubMode == InfoManager.SubInfoMode.WaterPower)
        {
            if (index == -1)
            {
                // Toggles the lights and marks them custom so UpdateNodeFlags keeps the manual
                // choice. UpdateNodeFlags drops the custom mark again if the choice matches its
                // automatic rule, or removes both flags if CanEnableTrafficLights fails.
                data.m_flags ^= NetNode.Flags.TrafficLights;
                data.m_flags |= NetNode.Flags.CustomTrafficLights;
                UpdateNodeFlags(nodeID, ref data);
                Singleton<NetManager>.instance.m_yieldLights.Disable();

            }
            else if (index >= 1 && index <= 8 && (data.m_flags & (NetNode.Flags.TrafficLights | NetNode.Flags.OneWayIn)) == 0)
            {
                // Codes 1 to 8 map back to segment slots 0 to 7, and are accepted only while the
                // node has neither lights nor OneWayIn.
                ushort segment = data.GetSegment(index - 1);
                if (segment != 0)
                {
                    NetManager instance = Singleton<NetManager>.instance;
                    NetInfo info = instance.m_segments.m_buffer[segment].Info;
                    if ((info.m_vehicleTypes & (VehicleInfo.VehicleType.Car | VehicleInfo.VehicleType.Tram | VehicleInfo.VehicleType.Trolleybus)) != 0)
                    {
                        bool flag = instance.m_segments.m_buffer[segment].m_startNode == nodeID;
                        // Toggles YieldStart if the segment starts at this node and YieldEnd
                        // otherwise, the same bit that RenderNode reads.
                        NetSegment.Flags flags = flag ? NetSegment.Flags.YieldStart : NetSegment.Flags.YieldEnd;
                        instance.m_segments.m_buffer[segment].m_flags ^= flags;
                        // With loading true, UpdateLanes rebuilds the lane flags so the yield bit
                        // reaches the lanes, but returns before it notifies nearby nodes and
                        // buildings.
                        instance.m_segments.m_buffer[segment].UpdateLanes(segment, loading: true);
                        Singleton<NetManager>.instance.m_yieldLights.Disable();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Posts a one-off noise pollution wave when a segment is built or changes type, the amount
    /// being the change in noise it causes.
    /// </summary>
    public override void ManualActivation(ushort segmentID, ref NetSegment data, NetInfo oldInfo)
    {
        // Changing a pedestrian zone or public transport road into an ordinary road posts a fixed
        // Sad wave of 10 over the segment length, without comparing noise values.
        if (oldInfo != null && oldInfo.IsPedestrianZoneOrPublicTransportRoad() && (m_info == null || !m_info.IsPedestrianZoneOrPublicTransportRoad()))
        {
            NetManager instance = Singleton<NetManager>.instance;
            Vector3 position = instance.m_nodes.m_buffer[(int)data.m_startNode].m_position;
            Vector3 position2 = instance.m_nodes.m_buffer[(int)data.m_endNode].m_position;
            // The wave centre is the midpoint of the straight line between the two nodes, not the
            // segment's stored middle position.
            Vector3 position3 = (position + position2) * 0.5f;
            float num = Vector3.Distance(position, position2);
            Singleton<NotificationManager>.instance.AddWaveEvent(position3, NotificationEvent.Type.Sad, ImmaterialResourceManager.Resource.NoisePollution, 10f, num);
        }
        else
        {
            int noiseAccumulation = GetNoiseAccumulation(data.Info, data.m_middlePosition);
            if (noiseAccumulation != 0)
            {
                NetManager instance2 = Singleton<NetManager>.instance;
                Vector3 position4 = instance2.m_nodes.m_buffer[(int)data.m_startNode].m_position;
                Vector3 position5 = instance2.m_nodes.m_buffer[(int)data.m_endNode].m_position;
                Vector3 position6 = (position4 + position5) * 0.5f;
                float num2 = Vector3.Distance(position4, position5);
                // Noise scales with length over radius: accumulation 10 on an 80-unit segment with
                // radius 40 gives 20. The old type's value is subtracted the same way, so an old
                // road with 5 and radius 40 leaves 20 - 10 = 10.
                float num3 = (float)noiseAccumulation * num2 / m_noiseRadius;
                float b = Mathf.Max(num2, m_noiseRadius);
                if (oldInfo != null)
                {
                    // The old value comes from the out-parameter overload, which returns the raw
                    // setting without the park slow-driving reduction.
                    oldInfo.m_netAI.GetNoiseAccumulation(out var noiseAccumulation2, out var noiseRadius);
                    if (noiseAccumulation2 != 0)
                    {
                        num3 -= (float)noiseAccumulation2 * num2 / noiseRadius;
                        b = Mathf.Max(b, noiseRadius);
                    }
                }
                if (num3 != 0f)
                {
                    // A positive difference posts a Sad wave and a negative one a Happy wave, with
                    // the signed amount; a zero difference posts nothing.
                    Singleton<NotificationManager>.instance.AddWaveEvent(position6, (num3 > 0f) ? NotificationEvent.Type.Sad : NotificationEvent.Type.Happy, ImmaterialResourceManager.Resource.NoisePollution, num3, b);
                }
            }
        }
    }

    /// <summary>
    /// Removal posts the negative of the length-scaled amount used in ManualActivation as a Happy
    /// wave, over the segment length or the noise radius, whichever is larger.
    /// </summary>
    public override void ManualDeactivation(ushort segmentID, ref NetSegment data)
    {
        int noiseAccumulation = GetNoiseAccumulation(data.Info, data.m_middlePosition);
        if (noiseAccumulation != 0)
        {
            NetManager instance = Singleton<NetManager>.instance;
            Vector3 position = instance.m_nodes.m_buffer[(int)data.m_startNode].m_position;
            Vector3 position2 = instance.m_nodes.m_buffer[(int)data.m_endNode].m_position;
            Vector3 position3 = (position + position2) * 0.5f;
            float num = Vector3.Distance(position, position2);
            float num2 = (float)noiseAccumulation * num / m_noiseRadius;
            float newRadius = Mathf.Max(num, m_noiseRadius);
            Singleton<NotificationManager>.instance.AddWaveEvent(position3, NotificationEvent.Type.Happy, ImmaterialResourceManager.Resource.NoisePollution, 0f - num2, newRadius);
        }
    }

    /// <summary>
    /// Raw configured values, which ManualActivation uses for the type being replaced.
    /// </summary>
    public override void GetNoiseAccumulation(out int noiseAccumulation, out float noiseRadius)
    {
        noiseAccumulation = m_noiseAccumulation;
        noiseRadius = m_noiseRadius;
    }

    /// <summary>
    /// Noise at a position: the raw accumulation, reduced inside a park with the SlowDriving policy
    /// by dividing by the average road-transport lane speed over 0.16. Roads with highway rules
    /// skip the reduction.
    /// </summary>
    public int GetNoiseAccumulation(NetInfo info, Vector3 position)
    {
        int num = m_noiseAccumulation;
        if (num != 0 && !m_highwayRules)
        {
            byte park = Singleton<DistrictManager>.instance.GetPark(position);
            if (park != 0)
            {
                DistrictPolicies.Park parkPolicies = Singleton<DistrictManager>.instance.m_parks.m_buffer[park].m_parkPolicies;
                if ((parkPolicies & DistrictPolicies.Park.SlowDriving) != 0)
                {
                    float num2 = 0f;
                    int num3 = 0;
                    NetInfo.Lane[] lanes = info.m_lanes;
                    for (int i = 0; i < lanes.Length; i++)
                    {
                        NetInfo.Lane lane = lanes[i];
                        if ((lane.vehicleCategory & VehicleInfo.VehicleCategory.RoadTransport) != 0)
                        {
                            num2 += lane.m_speedLimit;
                            num3++;
                        }
                    }
                    // A road with no road-transport lanes sums to 0 and keeps its raw value, which
                    // also avoids dividing by zero.
                    if (num2 != 0f)
                    {
                        num2 /= (float)num3;
                        // With 10 and an average speed of 1.6 the result is 10 / (1.6 / 0.16) = 1,
                        // and an average of 0.8 gives 2. Speeds below 0.16 raise the noise, and
                        // the int cast truncates small results to 0.
                        num = (int)((float)num / (num2 / 0.16f));
                    }
                }
            }
        }
        return num;
    }

    public override void TrafficDirectionUpdated(ushort nodeID, ref NetNode data)
    {
        base.TrafficDirectionUpdated(nodeID, ref data);
        // After a direction change, this refreshes the Incoming and Outgoing flags of outside
        // connection buildings and the node's one-way flags.
        UpdateOutsideFlags(nodeID, ref data);
    }

    public override void GetNodeBuilding(ushort nodeID, ref NetNode data, out BuildingInfo building, out float heightOffset)
    {
        if ((data.m_flags & NetNode.Flags.Outside) != 0)
        {
            // Outside nodes get the connection building placed 2 units below the node.
            building = m_outsideConnection;
            heightOffset = -2f;
        }
        else
        {
            base.GetNodeBuilding(nodeID, ref data, out building, out heightOffset);
        }
    }

    public override bool WantTrafficLights()
    {
        return m_trafficLights;
    }

    /// <summary>
    /// Rejects nets whose car, tram or trolleybus support differs, which the XOR of the two masks
    /// detects. It also rejects RoadBaseAI pairs with different centre area widths; the base rule
    /// decides everything else.
    /// </summary>
    public override bool IsCombatible(NetInfo with)
    {
        if ((object)this == (object)with)
        {
            return true;
        }
        if (((m_info.m_vehicleTypes ^ with.m_vehicleTypes) & (VehicleInfo.VehicleType.Car | VehicleInfo.VehicleType.Tram | VehicleInfo.VehicleType.Trolleybus)) != VehicleInfo.VehicleType.None)
        {
            return false;
        }
        RoadBaseAI roadBaseAI = with.m_netAI as RoadBaseAI;
        if (roadBaseAI != null && m_centerAreaWidth != roadBaseAI.m_centerAreaWidth)
        {
            return false;
        }
        return base.IsCombatible(with);
    }

    /// <summary>
    /// Classifies each attached segment with an Info. It counts either a road-service segment or,
    /// failing that, a train track. Separately it counts pedestrian lanes, and either a pedestrian
    /// zone road or a public transport road. The last two are also counted in roadCount when their
    /// service is Road, so callers subtract both from roadCount to get ordinary roads.
    /// </summary>
    protected void CountRoads(ushort nodeID, ref NetNode data, out int roadCount, out int trackCount, out int pedestrianCount, out int pedestrianRoadCount, out int pedestrianPublicRoadCount)
    {
        roadCount = 0;
        trackCount = 0;
        pedestrianCount = 0;
        pedestrianRoadCount = 0;
        pedestrianPublicRoadCount = 0;
        NetManager instance = Singleton<NetManager>.instance;
        for (int i = 0; i < 8; i++)
        {
            ushort segment = data.GetSegment(i);
            if (segment != 0)
            {
                NetInfo info = instance.m_segments.m_buffer[segment].Info;
                if (info != null)
                {
                    if (info.m_class != null && info.m_class.m_service == ItemClass.Service.Road)
                    {
                        roadCount++;
                    }
                    else if ((info.m_vehicleTypes & VehicleInfo.VehicleType.Train) != VehicleInfo.VehicleType.None)
                    {
                        trackCount++;
                    }
                    if (info.m_hasPedestrianLanes)
                    {
                        pedestrianCount++;
                    }
                    if (info.IsPedestrianZoneRoad())
                    {
                        pedestrianRoadCount++;
                    }
                    else if (info.IsPublicTransportRoad())
                    {
                        pedestrianPublicRoadCount++;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Rules for the manual light button: junctions only; never where roads meet train tracks; not
    /// where a pedestrian zone road meets at most one ordinary road. A OneWayIn node qualifies only
    /// if some segment has pedestrian lanes.
    /// </summary>
    private bool CanEnableTrafficLights(ushort nodeID, ref NetNode data)
    {
        if ((data.m_flags & NetNode.Flags.Junction) == 0)
        {
            return false;
        }
        CountRoads(nodeID, ref data, out int roadCount, out int trackCount, out int pedestrianCount, out int pedestrianRoadCount, out int pedestrianPublicRoadCount);
        // Mixed road and track nodes are excluded because UpdateNodeFlags manages their lights
        // itself as level crossings.
        if (roadCount >= 1 && trackCount >= 1)
        {
            return false;
        }
        if (pedestrianRoadCount >= 1 && roadCount - pedestrianRoadCount - pedestrianPublicRoadCount <= 1)
        {
            return false;
        }
        if ((data.m_flags & NetNode.Flags.OneWayIn) == NetNode.Flags.None)
        {
            return true;
        }
        if (pedestrianCount != 0)
        {
            return true;
        }
        return false;
    }

    private bool CanEnableYield(ushort nodeID, ref NetNode data)
    {
        if ((data.m_flags & (NetNode.Flags.TrafficLights | NetNode.Flags.OneWayIn)) != NetNode.Flags.None)
        {
            return false;
        }
        CountRoads(nodeID, ref data, out int roadCount, out int _, out int _, out int pedestrianRoadCount, out int pedestrianPublicRoadCount);
        // At least two ordinary roads are required. A pedestrian zone road meeting one normal road
        // gives 2 - 1 - 0 = 1, so no yield.
        if (roadCount - pedestrianRoadCount - pedestrianPublicRoadCount <= 1)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Recomputes the node's long flags from its segments: level crossing, transition, traffic
    /// lights (automatic or custom), bollards and pedestrian street markers. It works on a local
    /// copy and writes data.flags once at the end, so reads of data.flags in between still see the
    /// value left by the base update.
    /// </summary>
    public override void UpdateNodeFlags(ushort nodeID, ref NetNode data)
    {
        base.UpdateNodeFlags(nodeID, ref data);
        NetNode.FlagsLong flags = data.flags;
        uint num = 0u;
        int num2 = 0;
        NetManager instance = Singleton<NetManager>.instance;
        int num3 = 0;
        int num4 = 0;
        int num5 = 0;
        // flag starts from this AI's wish and becomes true if any attached segment's AI wants
        // lights.
        bool flag = WantTrafficLights();
        bool flag2 = false;
        int num6 = 0;
        int num7 = 0;
        int num8 = 0;
        int num9 = 0;
        for (int i = 0; i < 8; i++)
        {
            ushort segment = data.GetSegment(i);
            if (segment == 0)
            {
                continue;
            }
            NetInfo info = instance.m_segments.m_buffer[segment].Info;
            if (info != null)
            {
                // One bit per class level gives num2, the number of distinct levels. Segments at
                // levels 0 and 1 set bits 1 and 2, so num2 = 2.
                uint num10 = 1u << (int)info.m_class.m_level;
                if ((num & num10) == 0)
                {
                    num |= num10;
                    num2++;
                }
                if (info.m_netAI.WantTrafficLights())
                {
                    flag = true;
                }
                // flag2 records that some attached segment differs from this road in whether it
                // carries cars.
                if (((info.m_vehicleTypes & VehicleInfo.VehicleType.Car) != VehicleInfo.VehicleType.None) != ((m_info.m_vehicleTypes & VehicleInfo.VehicleType.Car) != VehicleInfo.VehicleType.None))
                {
                    flag2 = true;
                }
                int backwardVehicleLaneCount = 0;
                int forwardVehicleLaneCount = 0;
                // Counts car, tram and trolleybus lanes on both sides. Which count feeds num3 and
                // num4 depends on whether this node is the segment's end node.
                instance.m_segments.m_buffer[segment].CountLanes(segment, NetInfo.LaneType.Vehicle | NetInfo.LaneType.TransportVehicle, VehicleInfo.VehicleType.Car | VehicleInfo.VehicleType.Tram | VehicleInfo.VehicleType.Trolleybus, VehicleInfo.VehicleCategory.All, ref backwardVehicleLaneCount, ref forwardVehicleLaneCount);
                if (instance.m_segments.m_buffer[segment].m_endNode == nodeID)
                {
                    // num3 counts approaches with lanes on the chosen side and num4 sums those
                    // lanes.
                    if (backwardVehicleLaneCount != 0)
                    {
                        num3++;
                        num4 += backwardVehicleLaneCount;
                    }
                }
                else if (forwardVehicleLaneCount != 0)
                {
                    num3++;
                    num4 += forwardVehicleLaneCount;
                }
                // num5 counts segments with any vehicle lanes at all.
                if (backwardVehicleLaneCount != 0 || forwardVehicleLaneCount != 0)
                {
                    num5++;
                }

                if (info.m_class.m_service == ItemClass.Service.Road)
                {
                    num6++;
                }
                else if ((info.m_vehicleTypes & VehicleInfo.VehicleType.Train) != VehicleInfo.VehicleType.None)
                {
                    num8++;
                }
                if (info.IsPedestrianZoneRoad())
                {
                    num7++;
                }
                else if (info.IsPublicTransportRoad())
                {
                    num9++;
                }
            }
        }
        // num11 is the number of ordinary roads: road-service segments that are neither pedestrian
        // zone nor public transport roads.
        int num11 = num6 - num7 - num9;
        // A node where roads meet tracks never keeps custom lights. Its lights depend only on the
        // track count.
        if (num6 >= 1 && num8 >= 1)
        {
            flags &= ~NetNode.FlagsLong.CustomTrafficLights;
            // Two or more track segments make a level crossing, which always gets lights. A single
            // track segment clears both flags.
            if (num6 >= 1 && num8 >= 2)
            {
                flags |= NetNode.FlagsLong.LevelCrossing | NetNode.FlagsLong.TrafficLights;
            }
            else
            {
                flags &= ~(NetNode.FlagsLong.LevelCrossing | NetNode.FlagsLong.TrafficLights);
            }
            // Transition is set when segments of at least two levels meet, or when car roads meet
            // segments without cars.
            if (num2 >= 2 || flag2)
            {
                flags |= NetNode.FlagsLong.Transition;
            }
            else
            {
                flags &= ~NetNode.FlagsLong.Transition;
            }
            if (num7 >= 1)
            {
                flags |= NetNode.FlagsLong.PedestrianBollards;
            }
            else
            {
                flags &= ~NetNode.FlagsLong.PedestrianBollards;
            }
        }
        else
        {
            flags &= ~NetNode.FlagsLong.LevelCrossing;
            if (num2 >= 2 || flag2)
            {
                flags |= NetNode.FlagsLong.Transition;
            }
            else
            {
                flags &= ~NetNode.FlagsLong.Transition;
            }
            if (flag)
            {
                // Automatic lights need more than two approaches counted in num3, or two such
                // approaches when at least three segments have vehicle lanes and they bring more
                // than six lanes. They also need the Junction flag and two ordinary roads. A
                // four-way crossing gives num3 = 4 and qualifies, while a T with num3 = 2, num5 =
                // 3 and num4 = 6 does not.
                flag = (num3 > 2 || (num3 >= 2 && num5 >= 3 && num4 > 6)) && (flags & NetNode.FlagsLong.Junction) != 0 && num11 >= 2;
            }
            if ((flags & NetNode.FlagsLong.CustomTrafficLights) != 0)
            {
                if (!CanEnableTrafficLights(nodeID, ref data))
                {
                    // A custom choice on a node that can no longer have manual lights is removed
                    // together with the lights.
                    flags &= ~(NetNode.FlagsLong.TrafficLights | NetNode.FlagsLong.CustomTrafficLights);
                }
                else if (flag == ((data.flags & NetNode.FlagsLong.TrafficLights) != 0))
                {
                    // The custom mark is kept only while the manual state differs from the
                    // automatic decision. Once they agree the mark is dropped, and later updates
                    // follow the rule again.
                    flags &= ~NetNode.FlagsLong.CustomTrafficLights;
                }
            }
            else if (flag)
            {
                flags |= NetNode.FlagsLong.TrafficLights;
            }
            else
            {
                flags &= ~NetNode.FlagsLong.TrafficLights;
            }
            // Bollards stand where at least one ordinary road meets a pedestrian zone or public
            // transport road.
            if (num11 >= 1 && (num7 + num9) >= 1)
            {
                flags |= NetNode.FlagsLong.PedestrianBollards;
            }
            else
            {
                flags &= ~NetNode.FlagsLong.PedestrianBollards;
            }
        }
        // num6 - num7 still counts public transport roads, so two public transport roads meeting
        // also set the transition, as does any special road meeting a track.
        if ((num7 >= 1 || num9 >= 1) && ((num6 - num7) >= 1 || num8 >= 1))
        {
            flags |= NetNode.FlagsLong.PedestrianStreetTransition;
        }
        else
        {
            flags &= ~NetNode.FlagsLong.PedestrianStreetTransition;
        }
        // RegularRoadEnd marks a bollard node where two or more pedestrian zone roads meet exactly
        // one road of another kind.
        if ((flags & NetNode.FlagsLong.PedestrianBollards) != 0 && num7 >= 2 && (num6 - num7) == 1)
        {
            flags |= NetNode.FlagsLong.RegularRoadEnd;
        }
        else
        {
            flags &= ~NetNode.FlagsLong.RegularRoadEnd;
        }
        data.flags = flags;
    }

    /// <summary>
    /// Unpacks one node end's lights. Bit 8 of the frame picks state word 0 or 1, so consecutive
    /// 256-frame periods alternate words. Bits 0 to 3 belong to the segment's start node and bits 4
    /// to 7 to its end node; within a nibble, bits 0 and 1 hold the vehicle light and bits 2 and 3
    /// the pedestrian light.
    /// </summary>
    public static void GetTrafficLightState(ushort nodeID, ref NetSegment segmentData, uint frame, out TrafficLightState vehicleLightState, out TrafficLightState pedestrianLightState)
    {
        int num;
        if (((frame >> 8) & 1u) == 0u)
        {
            num = segmentData.m_trafficLightState0;
        }
        else
        {
            num = segmentData.m_trafficLightState1;
        }
        if (segmentData.m_startNode == nodeID)
        {
            // Word 0x26 read at the start node gives nibble 6: vehicle 2 (Red) and pedestrian 1
            // (RedToGreen). At the end node it gives nibble 2: vehicle Red and pedestrian Green.
            num &= 15;
        }
        else
        {
            num = (num >> 4) & 15;
        }
        vehicleLightState = (TrafficLightState)(num & 3);
        pedestrianLightState = (TrafficLightState)(num >> 2);
    }

    /// <summary>
    /// Same unpacking, plus this end's waiting flags: TrafficStart or TrafficEnd for vehicles and
    /// CrossingStart or CrossingEnd for pedestrians.
    /// </summary>
    public static void GetTrafficLightState(ushort nodeID, ref NetSegment segmentData, uint frame, out TrafficLightState vehicleLightState, out TrafficLightState pedestrianLightState, out bool vehicles, out bool pedestrians)
    {
        int num;
        if (((frame >> 8) & 1u) == 0u)
        {
            num = segmentData.m_trafficLightState0;
        }
        else
        {
            num = segmentData.m_trafficLightState1;
        }
        if (segmentData.m_startNode == nodeID)
        {
            num &= 15;
            vehicles = (segmentData.m_flags & NetSegment.Flags.TrafficStart) != 0;
            pedestrians = (segmentData.m_flags & NetSegment.Flags.CrossingStart) != 0;
        }
        else
        {
            num = (num >> 4) & 15;
            vehicles = (segmentData.m_flags & NetSegment.Flags.TrafficEnd) != 0;
            pedestrians = (segmentData.m_flags & NetSegment.Flags.CrossingEnd) != 0;
        }
        vehicleLightState = (TrafficLightState)(num & 3);
        pedestrianLightState = (TrafficLightState)(num >> 2);
    }

    /// <summary>
    /// Bollard states share the same words in higher bits: bits 8 to 11 for the start node and 12
    /// to 15 for the end node, with enter in the low two bits and exit in the high two.
    /// </summary>
    public static void GetBollardState(ushort nodeID, ref NetSegment segmentData, uint frame, out TrafficLightState enterState, out TrafficLightState exitState)
    {
        int num;
        if (((frame >> 8) & 1u) == 0u)
        {
            num = segmentData.m_trafficLightState0;
        }
        else
        {
            num = segmentData.m_trafficLightState1;
        }
        if (segmentData.m_startNode == nodeID)
        {
            num = (num >> 8) & 15;
        }
        else
        {
            num = (num >> 12) & 15;
        }
        enterState = (TrafficLightState)(num & 3);
        exitState = (TrafficLightState)(num >> 2);
    }

    /// <summary>
    /// Same unpacking, plus the per-end enter and exit request flags from m_flags2.
    /// </summary>
    public static void GetBollardState(ushort nodeID, ref NetSegment segmentData, uint frame, out TrafficLightState enterState, out TrafficLightState exitState, out bool enter, out bool exit)
    {
        int num;
        if (((frame >> 8) & 1u) == 0u)
        {
            num = segmentData.m_trafficLightState0;
        }
        else
        {
            num = segmentData.m_trafficLightState1;
        }
        if (segmentData.m_startNode == nodeID)
        {
            num = (num >> 8) & 15;
            enter = (segmentData.m_flags2 & NetSegment.Flags2.BollardEnterStart) != 0;
            exit = (segmentData.m_flags2 & NetSegment.Flags2.BollardExitStart) != 0;
        }
        else
        {
            num = (num >> 12) & 15;
            enter = (segmentData.m_flags2 & NetSegment.Flags2.BollardEnterEnd) != 0;
            exit = (segmentData.m_flags2 & NetSegment.Flags2.BollardExitEnd) != 0;
        }
        enterState = (TrafficLightState)(num & 3);
        exitState = (TrafficLightState)(num >> 2);
    }

    /// <summary>
    /// Packs one end's lights into the word for the given frame's period and sets or clears that
    /// end's waiting flags. Only this end's nibble changes, so the other end and the bollard bits
    /// are preserved.
    /// </summary>
    public static void SetTrafficLightState(ushort nodeID, ref NetSegment segmentData, uint frame, TrafficLightState vehicleLightState, TrafficLightState pedestrianLightState, bool vehicles, bool pedestrians)
    {
        // The nibble is pedestrian << 2 | vehicle: pedestrian GreenToRed (3) with vehicle Green
        // (0) gives 12.
        int num = ((int)pedestrianLightState << 2) | (int)vehicleLightState;
        if (segmentData.m_startNode == nodeID)
        {
            if (((frame >> 8) & 1u) == 0u)
            {
                // -16 is ~0xF, which clears the start-node nibble before the new value is ORed in.
                segmentData.m_trafficLightState0 = (segmentData.m_trafficLightState0 & -16) | num;
            }
            else
            {
                segmentData.m_trafficLightState1 = (segmentData.m_trafficLightState1 & -16) | num;
            }
            if (vehicles)
            {
                segmentData.m_flags |= NetSegment.Flags.TrafficStart;
            }
            else
            {
                segmentData.m_flags &= ~NetSegment.Flags.TrafficStart;
            }
            if (pedestrians)
            {
                segmentData.m_flags |= NetSegment.Flags.CrossingStart;
            }
            else
            {
                segmentData.m_flags &= ~NetSegment.Flags.CrossingStart;
            }
        }
        else
        {
            if (((frame >> 8) & 1u) == 0u)
            {
                // -241 is ~0xF0, which clears the end-node nibble; the value is shifted into bits
                // 4 to 7.
                segmentData.m_trafficLightState0 = (segmentData.m_trafficLightState0 & -241) | (num << 4);
            }
            else
            {
                segmentData.m_trafficLightState1 = (segmentData.m_trafficLightState1 & -241) | (num << 4);
            }
            if (vehicles)
            {
                segmentData.m_flags |= NetSegment.Flags.TrafficEnd;
            }
            else
            {
                segmentData.m_flags &= ~NetSegment.Flags.TrafficEnd;
            }
            if (pedestrians)
            {
                segmentData.m_flags |= NetSegment.Flags.CrossingEnd;
            }
            else
            {
                segmentData.m_flags &= ~NetSegment.Flags.CrossingEnd;
            }
        }
    }

    /// <summary>
    /// Packs bollard states the same way, into bits 8 to 11 or 12 to 15 of the period's word, and
    /// sets or clears the per-end enter and exit flags in m_flags2.
    /// </summary>
    public static void SetBollardState(ushort nodeID, ref NetSegment segmentData, uint frame, TrafficLightState enterState, TrafficLightState exitState, bool enter, bool exit)
    {
        int num = ((int)exitState << 2) | (int)enterState;
        if (segmentData.m_startNode == nodeID)
        {
            if (((frame >> 8) & 1u) == 0u)
            {
                // -3841 is ~0xF00, which clears only the start-node bollard nibble.
                segmentData.m_trafficLightState0 = (segmentData.m_trafficLightState0 & -3841) | (num << 8);
            }
            else
            {
                segmentData.m_trafficLightState1 = (segmentData.m_trafficLightState1 & -3841) | (num << 8);
            }
            if (enter)
            {
                segmentData.m_flags2 |= NetSegment.Flags2.BollardEnterStart;
            }
            else
            {
                segmentData.m_flags2 &= ~NetSegment.Flags2.BollardEnterStart;
            }
            if (exit)
            {
                segmentData.m_flags2 |= NetSegment.Flags2.BollardExitStart;
            }
            else
            {
                segmentData.m_flags2 &= ~NetSegment.Flags2.BollardExitStart;
            }
        }
        else
        {
            if (((frame >> 8) & 1u) == 0u)
            {
                // -61441 is ~0xF000, which clears only the end-node bollard nibble.
                segmentData.m_trafficLightState0 = (segmentData.m_trafficLightState0 & -61441) | (num << 12);
            }
            else
            {
                segmentData.m_trafficLightState1 = (segmentData.m_trafficLightState1 & -61441) | (num << 12);
            }
            if (enter)
            {
                segmentData.m_flags2 |= NetSegment.Flags2.BollardEnterEnd;
            }
            else
            {
                segmentData.m_flags2 &= ~NetSegment.Flags2.BollardEnterEnd;
            }
            if (exit)
            {
                segmentData.m_flags2 |= NetSegment.Flags2.BollardExitEnd;
            }
            else
            {
                segmentData.m_flags2 &= ~NetSegment.Flags2.BollardExitEnd;
            }
        }
    }

    public override bool NodeModifyMask(ushort nodeID, ref NetNode data, ushort segment1, ushort segment2, int index, ref TerrainModify.Surface surface, ref TerrainModify.Heights heights, ref TerrainModify.Edges edges, ref float leftT, ref float rightT, ref float leftY, ref float rightY)
    {
        if (index == 0)
        {
            return base.NodeModifyMask(nodeID, ref data, segment1, segment2, index, ref surface, ref heights, ref edges, ref leftT, ref rightT, ref leftY, ref rightY);
        }
        // For highway-rules roads that create no pavement of their own, pass 1 paves the middle of
        // a level crossing. It returns false for later passes and for other nodes.
        if (index == 1 && !m_info.m_createPavement && m_highwayRules && (data.m_flags & NetNode.Flags.LevelCrossing) != 0)
        {
            surface = TerrainModify.Surface.PavementA;
            heights = TerrainModify.Heights.None;
            // The mask runs between the two pavement edges as fractions of the full width.
            // Pavement width 3 on half width 8 gives 3 / 16 = 0.1875 and 0.8125.
            leftT = m_info.m_pavementWidth / (m_info.m_halfWidth * 2f);
            rightT = 1f - m_info.m_pavementWidth / (m_info.m_halfWidth * 2f);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Per-step segment update: traffic and noise density, flooding, wetness or snow, wear and
    /// maintenance requests, district policy flags, noise emission, and guide and statistics hooks.
    /// Problems are rebuilt from a copy with Flood and Snow removed and written once at the end.
    /// </summary>
    public override void SimulationStep(ushort segmentID, ref NetSegment data)
    {
        base.SimulationStep(segmentID, ref data);
        SimulationManager instance = Singleton<SimulationManager>.instance;
        NetManager instance2 = Singleton<NetManager>.instance;
        Notification.ProblemStruct problemStruct = Notification.RemoveProblems(data.m_problems, Notification.Problem1.Flood | Notification.Problem1.Snow);
        // A failed access attempt is forgotten with a 1-in-16 chance per step, so the service
        // offers below can be retried.
        if ((data.m_flags & NetSegment.Flags.AccessFailed) != 0 && Singleton<SimulationManager>.instance.m_randomizer.Int32(16u) == 0)
        {
            data.m_flags &= ~NetSegment.Flags.AccessFailed;
        }
        float num = 0f;
        uint num2 = data.m_lanes;
        // Sums the lengths of vehicle and transport lanes other than bicycle lanes, walking the
        // segment's linked lane list alongside m_info.m_lanes.
        for (int i = 0; i < m_info.m_lanes.Length && num2 != 0; i++)
        {
            NetInfo.Lane lane = m_info.m_lanes[i];
            if ((lane.m_laneType & (NetInfo.LaneType.Vehicle | NetInfo.LaneType.TransportVehicle)) != 0 && (lane.m_vehicleType & ~VehicleInfo.VehicleType.Bicycle) != 0)
            {
                num += instance2.m_lanes.m_buffer[num2].m_length;
            }
            num2 = instance2.m_lanes.m_buffer[num2].m_nextLane;
        }
        int num3 = 0;
        int num4 = 0;
        // A saturated traffic buffer marks the segment Blocked. The build index is bumped only on
        // the change to Blocked, not on every blocked step.
        if (data.m_trafficBuffer == ushort.MaxValue)
        {
            if ((data.m_flags & NetSegment.Flags.Blocked) == 0)
            {
                data.m_flags |= NetSegment.Flags.Blocked;
                data.m_modifiedIndex = instance.m_currentBuildIndex++;
            }
        }
        else
        {
            data.m_flags &= ~NetSegment.Flags.Blocked;
            // The traffic target is a percentage of capacity: lanes of 100 units give a divisor of
            // 1600, and a buffer of 800 gives 800 * 100 / 1600 = 50. Noise uses a factor of 250
            // instead of 100, and both cap at 100. A zero total lane length leaves both targets at
            // 0.
            int num5 = Mathf.RoundToInt(num) * 16;
            if (num5 != 0)
            {
                num3 = (byte)Mathf.Min(data.m_trafficBuffer * 100 / num5, 100);
                num4 = (byte)Mathf.Min(data.m_noiseBuffer * 250 / num5, 100);
            }
        }
        // Both buffers are reset each step so the next step measures afresh.
        data.m_trafficBuffer = 0;
        data.m_noiseBuffer = 0;
        // Density moves toward the target by at most 5 per step, and noise by at most 2, so a jump
        // from 0 to 50 takes ten steps.
        if (num3 > data.m_trafficDensity)
        {
            data.m_trafficDensity = (byte)Mathf.Min(data.m_trafficDensity + 5, num3);
        }
        else if (num3 < data.m_trafficDensity)
        {
            data.m_trafficDensity = (byte)Mathf.Max(data.m_trafficDensity - 5, num3);
        }
        if (num4 > data.m_noiseDensity)
        {
            data.m_noiseDensity = (byte)Mathf.Min(data.m_noiseDensity + 2, num4);
        }
        else if (num4 < data.m_noiseDensity)
        {
            data.m_noiseDensity = (byte)Mathf.Max(data.m_noiseDensity - 2, num4);
        }
        Vector3 position = instance2.m_nodes.m_buffer[(int)data.m_startNode].m_position;
        Vector3 position2 = instance2.m_nodes.m_buffer[(int)data.m_endNode].m_position;
        Vector3 position3 = (position + position2) * 0.5f;
        bool flag = false;
        // Only roads not flagged Underground for their vehicles check flooding.
        if ((m_info.m_setVehicleFlags & Vehicle.Flags.Underground) == 0)
        {
            float num6 = Singleton<TerrainManager>.instance.WaterLevel(VectorUtils.XZ(position3));
            // Water more than 1 unit above the segment's midpoint floods it and adds a major
            // problem. Water merely above the midpoint only adds the Flood problem.
            if (num6 > position3.y + 1f && num6 > 0f)
            {
                flag = true;
                data.m_flags |= NetSegment.Flags.Flooded;
                problemStruct = Notification.AddProblems(problemStruct, Notification.Problem1.Flood | Notification.Problem1.MajorProblem);
                Vector3 min = data.m_bounds.min;
                Vector3 max = data.m_bounds.max;
                // Parked cars inside the segment bounds that stand in water are turned into
                // floating vehicles.
                FloodParkedCars(min.x, min.z, max.x, max.z);
            }
            else
            {
                data.m_flags &= ~NetSegment.Flags.Flooded;
                if (num6 > position3.y && num6 > 0f)
                {
                    flag = true;
                    problemStruct = Notification.AddProblems(problemStruct, Notification.Problem1.Flood);
                }
            }
        }
        DistrictManager instance3 = Singleton<DistrictManager>.instance;
        byte district = instance3.GetDistrict(position3);
        DistrictPolicies.CityPlanning cityPlanningPolicies = instance3.m_districts.m_buffer[district].m_cityPlanningPolicies;
        // The noise factor is taken from density before the studded tire policy adjusts it below.
        int num7 = 100 - (data.m_noiseDensity - 100) * (data.m_noiseDensity - 100) / 100;
        int num10;
        if ((m_info.m_vehicleTypes & VehicleInfo.VehicleType.Car) != 0)
        {
            if ((m_info.m_setVehicleFlags & Vehicle.Flags.Underground) == 0)
            {
                // A flooded, reachable and unblocked segment asks for flood water removal with a
                // 1-in-10 chance per step.
                if (flag && (data.m_flags & (NetSegment.Flags.AccessFailed | NetSegment.Flags.Blocked)) == 0 && instance.m_randomizer.Int32(10u) == 0)
                {
                    TransferManager.TransferOffer offer = new TransferManager.TransferOffer
                    {
                        Priority = 4,
                        NetSegment = segmentID,
                        Position = position3,
                        Amount = 1
                    };
                    Singleton<TransferManager>.instance.AddOutgoingOffer(TransferManager.TransferReason.FloodWater, offer);
                }
                // num10 is the new wetness. It stays equal to the old value on paths that change
                // nothing, and is reused for wear after the weather block.
                num10 = data.m_wetness;
                if (!instance2.m_treatWetAsSnow)
                {
                    if (flag)
                    {
                        num10 = 255;
                    }
                    else
                    {
                        // Drying rate grows with wetness: -((w + 63) >> 5) gives -1 at 0 and -9 at
                        // 255.
                        int num11 = -(num10 + 63 >> 5);
                        float num12 = Singleton<WeatherManager>.instance.SampleRainIntensity(position3, canIgnoreThreshold: false);
                        if (num12 != 0f)
                        {
                            // Rain adds a randomized amount of about rain * 40, capped near 10:
                            // intensity 0.1 gives 400, and a draw from 400 to 499 divided by 100
                            // adds 4.
                            int num13 = Mathf.RoundToInt(Mathf.Min(num12 * 4000f, 1000f));
                            num11 += instance.m_randomizer.Int32(num13, num13 + 99) / 100;
                        }
                        num10 = Mathf.Clamp(num10 + num11, 0, 255);
                    }
                }
                else if (m_accumulateSnow)
                {
                    // In snow mode, flooding sets snow to 128, and roads that do not accumulate
                    // snow keep their value.
                    if (flag)
                    {
                        num10 = 128;
                    }
                    else
                    {
                        float num14 = Singleton<WeatherManager>.instance.SampleRainIntensity(position3, canIgnoreThreshold: false);
                        if (num14 != 0f)
                        {
                            // Snowfall adds about intensity * 4 per step, so intensity 0.5 gives
                            // 200 and adds 2. The cap is 255 once the Snowplow feature is unlocked
                            // and 128 before.
                            int num15 = Mathf.RoundToInt(num14 * 400f);
                            int num16 = instance.m_randomizer.Int32(num15, num15 + 99) / 100;
                            if (Singleton<UnlockManager>.instance.Unlocked(UnlockManager.Feature.Snowplow))
                            {
                                num10 = Mathf.Min(num10 + num16, 255);
                            }
                            else
                            {
                                num10 = Mathf.Min(num10 + num16, 128);
                            }
                        }
                        else if (Singleton<SimulationManager>.instance.m_randomizer.Int32(4u) == 0)
                        {
                            // Without snowfall, snow melts by 1 with a 1-in-4 chance per step.
                            num10 = Mathf.Max(num10 - 1, 0);
                        }
                        // At 64 or more on a reachable, unblocked, dry segment, a 1-in-10 chance
                        // posts a snow removal offer with priority w / 50; 200 gives priority 4.
                        if (num10 >= 64 && (data.m_flags & (NetSegment.Flags.AccessFailed | NetSegment.Flags.Blocked | NetSegment.Flags.Flooded)) == 0 && instance.m_randomizer.Int32(10u) == 0)
                        {
                            TransferManager.TransferOffer offer2 = new TransferManager.TransferOffer
                            {
                                Priority = num10 / 50,
                                NetSegment = segmentID,
                                Position = position3,
                                Amount = 1
                            };
                            Singleton<TransferManager>.instance.AddOutgoingOffer(TransferManager.TransferReason.Snow, offer2);
                        }
                        if (num10 >= 192)
                        {
                            // Snow of 192 or more adds the Snow problem.
                            problemStruct = Notification.AddProblems(problemStruct, Notification.Problem1.Snow);
                        }
                        // The district's temporary snow total grows by this segment's snow each
                        // step it is processed.
                        instance3.m_districts.m_buffer[district].m_productionData.m_tempSnowCover += (uint)num10;
                    }
                }
                if (num10 != data.m_wetness)
                {
                    // A change of more than 10 updates the colour smoothly for the segment and
                    // both nodes. Smaller changes only set the global wetnessChanged counter.
                    if (Mathf.Abs(data.m_wetness - num10) > 10)
                    {
                        data.m_wetness = (byte)num10;
                        InstanceID id = InstanceID.Empty;
                        id.NetSegment = segmentID;
                        instance2.AddSmoothColor(id);
                        id.NetNode = data.m_startNode;
                        instance2.AddSmoothColor(id);
                        id.NetNode = data.m_endNode;
                        instance2.AddSmoothColor(id);
                    }
                    else
                    {
                        data.m_wetness = (byte)num10;
                        instance2.m_wetnessChanged = 256;
                    }
                }
            }
            if ((cityPlanningPolicies & DistrictPolicies.CityPlanning.StuddedTires) != 0)
            {
                // Studded tires raise the noise factor by half, rounding up: 75 becomes (225 + 1)
                // / 2 = 113. They also increase wear per unit of traffic.
                num7 = (num7 * 3 + 1) / 2;
                num10 = Mathf.Min(700, 50 + data.m_trafficDensity * 6);
            }
            else
            {
                // Wear rises with traffic: density 50 gives 250 normally (350 with studded tires),
                // so condition drops by 2 or 3 per step.
                num10 = Mathf.Min(500, 50 + data.m_trafficDensity * 4);
            }
            if (NeedMaintanceSegment(segmentID, ref data))
            {
                int num17 = instance.m_randomizer.Int32(num10, num10 + 99) / 100;
                data.m_condition = (byte)Mathf.Max(data.m_condition - num17, 0);
                // Below condition 192, a 1-in-20 chance posts a maintenance request; condition 100
                // gives priority (255 - 100) / 50 = 3.
                if (data.m_condition < 192 && (data.m_flags & (NetSegment.Flags.AccessFailed | NetSegment.Flags.Blocked | NetSegment.Flags.Flooded)) == 0 && instance.m_randomizer.Int32(20u) == 0)
                {
                    TransferManager.TransferOffer offer3 = new TransferManager.TransferOffer
                    {
                        Priority = (255 - data.m_condition) / 50,
                        NetSegment = segmentID,
                        Position = position3,
                        Amount = 1
                    };
                    Singleton<TransferManager>.instance.AddIncomingOffer(TransferManager.TransferReason.RoadMaintenance, offer3);
                }
            }
        }
        // District policies map onto segment flags, set or cleared on each step. Roads with
        // highway rules are left unchanged.
        if (!m_highwayRules)
        {
            if ((cityPlanningPolicies & DistrictPolicies.CityPlanning.HeavyTrafficBan) != 0)
            {
                data.m_flags |= NetSegment.Flags.HeavyBan;
            }
            else
            {
                data.m_flags &= ~NetSegment.Flags.HeavyBan;
            }
            if ((cityPlanningPolicies & DistrictPolicies.CityPlanning.BikeBan) != 0)
            {
                data.m_flags |= NetSegment.Flags.BikeBan;
            }
            else
            {
                data.m_flags &= ~NetSegment.Flags.BikeBan;
            }
            if ((cityPlanningPolicies & DistrictPolicies.CityPlanning.OldTown) != 0)
            {
                data.m_flags |= NetSegment.Flags.CarBan;
            }
            else
            {
                data.m_flags &= ~NetSegment.Flags.CarBan;
            }
            if ((cityPlanningPolicies & DistrictPolicies.CityPlanning.CombustionEngineBan) != 0)
            {
                data.m_flags |= NetSegment.Flags.WaitingPath;
            }
            else
            {
                data.m_flags &= ~NetSegment.Flags.WaitingPath;
            }
        }
        // Noise output is the park-adjusted accumulation times the density factor, which may
        // include the studded tire boost.
        num10 = GetNoiseAccumulation(data.Info, data.m_middlePosition) * num7 / 100;
        if (num10 != 0)
        {
            float num18 = Vector3.Distance(position, position2);
            // Noise points are spread evenly between the nodes, one per full noise radius of
            // length: 100 units at radius 40 gives two points, at 1/3 and 2/3. Segments shorter
            // than the radius emit none here; node SimulationStep emits at the node positions.
            int num19 = Mathf.FloorToInt(num18 / m_noiseRadius);
            for (int j = 0; j < num19; j++)
            {
                Vector3 position4 = Vector3.Lerp(position, position2, (float)(j + 1) / (float)(num19 + 1));
                Singleton<ImmaterialResourceManager>.instance.AddResource(ImmaterialResourceManager.Resource.NoisePollution, num10, position4, m_noiseRadius);
            }
        }
        // Hints at short-road congestion when a busy segment under 25 units joins two nodes with
        // ordinary traffic lights, not level crossings.
        if (data.m_trafficDensity >= 50 && data.m_averageLength < 25f && (instance2.m_nodes.m_buffer[(int)data.m_startNode].m_flags & (NetNode.Flags.LevelCrossing | NetNode.Flags.TrafficLights)) == NetNode.Flags.TrafficLights && (instance2.m_nodes.m_buffer[(int)data.m_endNode].m_flags & (NetNode.Flags.LevelCrossing | NetNode.Flags.TrafficLights)) == NetNode.Flags.TrafficLights)
        {
            GuideController properties = Singleton<GuideManager>.instance.m_properties;
            if (properties != null)
            {
                Singleton<NetManager>.instance.m_shortRoadTraffic.Activate(properties.m_shortRoadTraffic, segmentID, false);
            }
        }
        if ((data.m_flags & NetSegment.Flags.Collapsed) != 0)
        {
            GuideController properties2 = Singleton<GuideManager>.instance.m_properties;
            if (properties2 != null)
            {
                Singleton<NetManager>.instance.m_roadDestroyed.Activate(properties2.m_roadDestroyed, segmentID, false);
                Singleton<NetManager>.instance.m_roadDestroyed2.Activate(properties2.m_roadDestroyed2, m_info.m_class.m_service);
            }
            // The destroyed-length statistic is added only when bits 8 to 11 of the frame match
            // the low four bits of segmentID, once in every 16 periods of 256 frames.
            if ((instance.m_currentFrameIndex >> 8 & 0xF) == (segmentID & 0xF))
            {
                int num21 = Mathf.RoundToInt(data.m_averageLength);
                StatisticBase statisticBase = Singleton<StatisticsManager>.instance.Acquire<StatisticInt32>(StatisticType.DestroyedLength);
                statisticBase.Add(num21);
            }
        }
        data.m_problems = problemStruct;
    }

    /// <summary>
    /// Converts parked plain cars that stand in water within a world rectangle into spawned
    /// vehicles flagged Floating.
    /// </summary>
    public static void FloodParkedCars(float minX, float minZ, float maxX, float maxZ)
    {
        VehicleManager instance = Singleton<VehicleManager>.instance;
        CitizenManager instance2 = Singleton<CitizenManager>.instance;
        // The parked grid has 540 by 540 cells of 32 units with the origin at cell 270: x = 0
        // falls in cell 270, and bounds are clamped to 0 to 539.
        int num = Mathf.Max((int)(minX / 32f + 270f), 0);
        int num2 = Mathf.Max((int)(minZ / 32f + 270f), 0);
        int num3 = Mathf.Min((int)(maxX / 32f + 270f), 539);
        int num4 = Mathf.Min((int)(maxZ / 32f + 270f), 539);
        for (int i = num2; i <= num4; i++)
        {
            for (int j = num; j <= num3; j++)
            {
                ushort num5 = instance.m_parkedGrid[i * 540 + j];
                int num6 = 0;
                while (num5 != 0)
                {
                    VehicleInfo info = instance.m_parkedVehicles.m_buffer[num5].Info;
                    if (info.m_vehicleType == VehicleInfo.VehicleType.Car)
                    {
                        Vector3 position = instance.m_parkedVehicles.m_buffer[num5].m_position;
                        // The car is converted only if water is present at its own position and a
                        // moving vehicle can be created.
                        if (Singleton<TerrainManager>.instance.HasWater(VectorUtils.XZ(position)) && instance.CreateVehicle(out var vehicle, ref Singleton<SimulationManager>.instance.m_randomizer, info, position, TransferManager.TransferReason.None, transferToSource: false, transferToTarget: false))
                        {
                            // Copies the parked rotation into all four frames of the new vehicle,
                            // so every stored frame holds the parked pose.
                            Vehicle.Frame frameData = instance.m_vehicles.m_buffer[vehicle].m_frame0;
                            frameData.m_rotation = instance.m_parkedVehicles.m_buffer[num5].m_rotation;
                            instance.m_vehicles.m_buffer[vehicle].m_frame0 = frameData;
                            instance.m_vehicles.m_buffer[vehicle].m_frame1 = frameData;
                            instance.m_vehicles.m_buffer[vehicle].m_frame2 = frameData;
                            instance.m_vehicles.m_buffer[vehicle].m_frame3 = frameData;
                            info.m_vehicleAI.FrameDataUpdated(vehicle, ref instance.m_vehicles.m_buffer[vehicle], ref frameData);
                            instance.m_vehicles.m_buffer[vehicle].m_flags2 |= Vehicle.Flags2.Floating;
                            uint num7 = instance.m_parkedVehicles.m_buffer[num5].m_ownerCitizen;
                            // transferSize holds the low 16 bits of the owner citizen ID.
                            instance.m_vehicles.m_buffer[vehicle].m_transferSize = (ushort)(num7 & 0xFFFFu);
                            info.m_vehicleAI.TrySpawn(vehicle, ref instance.m_vehicles.m_buffer[vehicle]);
                            InstanceID id = InstanceID.Empty;
                            id.ParkedVehicle = num5;
                            InstanceID newInstance = InstanceID.Empty;
                            newInstance.Vehicle = vehicle;
                            // ChangeInstance passes references to the parked car on to the new
                            // vehicle.
                            Singleton<InstanceManager>.instance.ChangeInstance(id, newInstance);
                            // An owned car is handed to its citizen as their active vehicle and
                            // the parked link is cleared. An unowned parked car is released
                            // directly.
                            if (num7 != 0)
                            {
                                instance2.m_citizens.m_buffer[num7].SetParkedVehicle(num7, 0);
                                instance2.m_citizens.m_buffer[num7].SetVehicle(num7, vehicle, 0u);
                            }
                            else
                            {
                                instance.ReleaseParkedVehicle(num5);
                            }
                        }
                    }
                    num5 = instance.m_parkedVehicles.m_buffer[num5].m_nextGridParked;
                    // Guards against a corrupted grid list: after 32768 entries it logs and leaves
                    // the cell.
                    if (++num6 > 32768)
                    {
                        CODebugBase<LogChannel>.Error(LogChannel.Core, "Invalid list detected!\n" + Environment.StackTrace);
                        break;
                    }
                }
            }
        }
    }

    public override int GetMaintenanceCost(Vector3 startPos, Vector3 endPos)
    {
        int maintenanceCost = base.GetMaintenanceCost(startPos, endPos);
        Vector3 position = (startPos + endPos) * 0.5f;
        DistrictManager instance = Singleton<DistrictManager>.instance;
        byte district = instance.GetDistrict(position);
        DistrictPolicies.CityPlanning cityPlanningPolicies = instance.m_districts.m_buffer[(int)district].m_cityPlanningPolicies;
        if ((cityPlanningPolicies & DistrictPolicies.CityPlanning.StuddedTires) != 0)
        {
            // Studded tires raise the cost by a quarter, rounding: 100 becomes (500 + 3) / 4 =
            // 125, and 10 becomes 53 / 4 = 13.
            maintenanceCost = (maintenanceCost * 5 + 3) / 4;
        }
        return maintenanceCost;
    }

    /// <summary>
    /// Per-step node update: it runs the right light or bollard cycle, emits noise at the node and
    /// raises the not-connected hint.
    /// </summary>
    public override void SimulationStep(ushort nodeID, ref NetNode data)
    {
        base.SimulationStep(nodeID, ref data);
        // Level crossings use the train track cycle, other light nodes the traffic light cycle;
        // nodes with bollards and no lights run only the bollard cycle.
        if ((data.m_flags & NetNode.Flags.TrafficLights) != 0)
        {
            if ((data.m_flags & NetNode.Flags.LevelCrossing) != 0)
            {
                TrainTrackBaseAI.LevelCrossingSimulationStep(nodeID, ref data);
            }
            else
            {
                TrafficLightSimulationStep(nodeID, ref data);
            }
        }
        else if ((data.m_flags2 & NetNode.Flags2.PedestrianBollards) != 0)
        {
            PedestrianZoneRoadAI.BollardsSimulationStep(nodeID, ref data, null);
        }
        NetManager instance = Singleton<NetManager>.instance;
        int num = 0;
        // Node noise uses the same averaging and density factor as the node's NoisePollution
        // colour, emitted at the node position.
        int num2 = GetNoiseAccumulation(data.Info, data.m_position);
        if (num2 != 0)
        {
            int num3 = 0;
            for (int i = 0; i < 8; i++)
            {
                ushort segment = data.GetSegment(i);
                if (segment != 0)
                {
                    num += instance.m_segments.m_buffer[segment].m_noiseDensity;
                    num3++;
                }
            }
            if (num3 != 0)
            {
                num /= num3;
            }
        }
        int num4 = 100 - (num - 100) * (num - 100) / 100;
        num2 = num2 * num4 / 100;
        if (num2 != 0)
        {
            Singleton<ImmaterialResourceManager>.instance.AddResource(ImmaterialResourceManager.Resource.NoisePollution, num2, data.m_position, m_noiseRadius);
        }
        // The hint is raised only for Original nodes that have the RoadNotConnected problem.
        if ((data.m_problems & Notification.Problem1.RoadNotConnected).IsNotNone && (data.m_flags & NetNode.Flags.Original) != NetNode.Flags.None)
        {
            GuideController properties = Singleton<GuideManager>.instance.m_properties;
            if (properties != null)
            {
                instance.m_outsideNodeNotConnected.Activate(properties.m_outsideNotConnected, nodeID, Notification.Problem1.RoadNotConnected, false);
            }
        }
    }

    /// <summary>
    /// One step of the automatic traffic light controller. It reads each approach's state and
    /// waiting flags from the previous period, chooses at most two green vehicle approaches and
    /// which crosswalks turn green, and writes the result for the current period.
    /// </summary>
    public static void TrafficLightSimulationStep(ushort nodeID, ref NetNode data)
    {
        NetManager instance = Singleton<NetManager>.instance;
        uint currentFrameIndex = Singleton<SimulationManager>.instance.m_currentFrameIndex;
        // m_maxWaitTime packs three small counters: bits 0 and 1 hold how long the current green
        // was extended (num), bits 2 to 4 the vehicle rotation position (num2), and bits 5 to 7
        // the pedestrian rotation position (num3).
        int num = data.m_maxWaitTime & 3;
        int num2 = (data.m_maxWaitTime >> 2) & 7;
        int num3 = data.m_maxWaitTime >> 5;
        // num4 is a green approach with waiting vehicles and num5 the green approach. num6 and
        // num8 are the first red approach with waiting vehicles, overall and from rotation
        // position num2 on. num7 and num9 are the first waiting crosswalk, overall and from
        // position num3 on.
        int num4 = -1;
        int num5 = -1;
        int num6 = -1;
        int num7 = -1;
        int num8 = -1;
        int num9 = -1;
        // num10 and num11 are bit masks over slots 0 to 7. num12 counts approaches, num13 segments
        // with bits in num11, and num14 all present segments.
        int num10 = 0;
        int num11 = 0;
        int num12 = 0;
        int num13 = 0;
        int num14 = 0;
        for (int i = 0; i < 8; i++)
        {
            ushort segment = data.GetSegment(i);
            if (segment != 0)
            {
                int num15 = 0;
                int num16 = 0;
                instance.m_segments.m_buffer[segment].CountLanes(segment, NetInfo.LaneType.Vehicle | NetInfo.LaneType.TransportVehicle, VehicleInfo.VehicleType.Car | VehicleInfo.VehicleType.Tram | VehicleInfo.VehicleType.Trolleybus, VehicleInfo.VehicleCategory.All, ref num15, ref num16);
                bool num17 = instance.m_segments.m_buffer[segment].m_startNode == nodeID;
                // flag uses the second lane count when the segment starts here and the first when
                // it ends here; num18 uses the other one. Bits in num10 and num11 thus mark lanes
                // on each of the two sides relative to this node.
                bool flag = num17 ? (num16 != 0) : (num15 != 0);
                bool num18 = num17 ? (num15 != 0) : (num16 != 0);
                if (flag)
                {
                    num10 |= 1 << i;
                }
                if (num18)
                {
                    num11 |= 1 << i;
                    num13++;
                }
                // Reads the previous period's word (frame - 256), which the last step wrote,
                // together with this end's waiting flags.
                GetTrafficLightState(nodeID, ref instance.m_segments.m_buffer[segment], currentFrameIndex - 256u, out var vehicleLightState, out var pedestrianLightState, out var vehicles, out var pedestrians);
                if ((pedestrianLightState & TrafficLightState.Red) != 0 && pedestrians)
                {
                    if (num7 == -1)
                    {
                        num7 = i;
                    }
                    // num9 becomes the first waiting crosswalk at or after rotation position num3,
                    // where num14 counts every present segment before this one.
                    if (num9 == -1 && num14 >= num3)
                    {
                        num9 = i;
                    }
                }
                num14++;
                // Segments with no lanes on flag's side and no waiting vehicles take no part in
                // the vehicle rotation and are not counted in num12.
                if (!(flag || vehicles))
                {
                    continue;
                }
                // A light without the Red bit (Green or RedToGreen) marks the current green
                // approach num5, the last such slot if several. If vehicles are also waiting
                // there, it is num4.
                if ((vehicleLightState & TrafficLightState.Red) == 0)
                {
                    num5 = i;
                    if (vehicles)
                    {
                        num4 = i;
                    }
                }
                else if (vehicles)
                {
                    if (num6 == -1)
                    {
                        num6 = i;
                    }
                    // num8 becomes the first waiting red approach at or after rotation position
                    // num2, counted among approaches only.
                    if (num8 == -1 && num12 >= num2)
                    {
                        num8 = i;
                    }
                }
                num12++;
            }
        }
        // If nothing waits at or after the rotation position, the search wraps around to the first
        // waiting one.
        if (num8 == -1)
        {
            num8 = num6;
        }
        if (num9 == -1)
        {
            num9 = num7;
        }
        // If the current green approach still has waiting vehicles, green is held by cancelling
        // both candidates while num is 0 or 1, so green lasts at most two extra steps. num resets
        // to 0 when a new approach turns green.
        if (num5 != -1 && num4 != -1 && num <= 1)
        {
            num8 = -1;
            num9 = -1;
            num++;
        }
        // When both a vehicle and a pedestrian candidate exist, the crosswalk is dropped unless
        // the randomizer's Int32(3u) returns 0.
        if (num9 != -1 && num8 != -1 && Singleton<SimulationManager>.instance.m_randomizer.Int32(3u) != 0)
        {
            num9 = -1;
        }
        if (num8 != -1)
        {
            num5 = num8;
        }
        // A crosswalk and a vehicle green on the same segment conflict, so the crosswalk wins and
        // the vehicle green is cleared.
        if (num9 == num5)
        {
            num5 = -1;
        }
        Vector3 vector = Vector3.zero;
        if (num9 != -1)
        {
            ushort segment = data.GetSegment(num9);
            vector = instance.m_segments.m_buffer[segment].GetDirection(nodeID);
            // A green approach whose XZ direction opposes the crosswalk's (dot product below -0.5)
            // is cancelled.
            if (num5 != -1)
            {
                segment = data.GetSegment(num5);
                Vector3 direction = instance.m_segments.m_buffer[segment].GetDirection(nodeID);
                if (direction.x * vector.x + direction.z * vector.z < -0.5f)
                {
                    num5 = -1;
                }
            }
            // Without a green approach, the first other slot in num10 that does not oppose the
            // crosswalk direction is chosen.
            if (num5 == -1)
            {
                for (int j = 0; j < 8; j++)
                {
                    if (j != num9 && (num10 & (1 << j)) != 0)
                    {
                        segment = data.GetSegment(j);
                        if (segment != 0)
                        {
                            Vector3 direction2 = instance.m_segments.m_buffer[segment].GetDirection(nodeID);
                            if (direction2.x * vector.x + direction2.z * vector.z >= -0.5f)
                            {
                                num5 = j;
                                break;
                            }
                        }
                    }
                }
            }
        }
        int num20 = -1;
        Vector3 vector2 = Vector3.zero;
        Vector3 vector3 = Vector3.zero;
        if (num5 != -1)
        {
            ushort segment = data.GetSegment(num5);
            vector2 = instance.m_segments.m_buffer[segment].GetDirection(nodeID);
            // A second green approach is only sought when the green one has bits in both num10 and
            // num11.
            if ((num10 & num11 & (1 << num5)) != 0)
            {
                for (int k = 0; k < 8; k++)
                {
                    if (k != num5 && k != num9 && (num10 & num11 & (1 << k)) != 0)
                    {
                        segment = data.GetSegment(k);
                        if (segment != 0)
                        {
                            vector3 = instance.m_segments.m_buffer[segment].GetDirection(nodeID);
                            // A candidate must have bits in both masks, must not be the crosswalk
                            // segment, and must not oppose the crosswalk direction when one is
                            // set.
                            if (num9 == -1 || vector3.x * vector.x + vector3.z * vector.z >= -0.5f)
                            {
                                // With exactly two segments in num11, the other one is taken
                                // directly.
                                if (num13 == 2)
                                {
                                    num20 = k;
                                    break;
                                }
                                // Otherwise, only an approach pointing almost straight opposite
                                // the green one, with a dot product below -0.939692616, may share
                                // the green phase.
                                if (vector3.x * vector2.x + vector3.z * vector2.z < -0.939692616f)
                                {
                                    num20 = k;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }
        // Collects each segment's waiting vehicle flag for the bollard step below.
        bool[] array = new bool[8];
        for (int l = 0; l < 8; l++)
        {
            ushort segment = data.GetSegment(l);
            if (segment == 0)
            {
                continue;
            }
            GetTrafficLightState(nodeID, ref instance.m_segments.m_buffer[segment], currentFrameIndex - 256u, out var vehicleLightState, out var pedestrianLightState, out array[l], out var pedestrians);
            // Removing IsChanging completes last period's transitions: RedToGreen becomes Green
            // and GreenToRed becomes Red before the new state is chosen.
            vehicleLightState &= ~TrafficLightState.IsChanging;
            pedestrianLightState &= ~TrafficLightState.IsChanging;
            if (num5 == l || num20 == l)
            {
                // A chosen approach that is red starts turning green, resets the hold counter and
                // advances the vehicle rotation, wrapping at the approach count.
                if ((vehicleLightState & TrafficLightState.Red) != 0)
                {
                    vehicleLightState = TrafficLightState.RedToGreen;
                    num = 0;
                    if (++num2 >= num12)
                    {
                        num2 = 0;
                    }
                }
                // Crosswalks across a green approach start turning red.
                if ((pedestrianLightState & TrafficLightState.Red) == 0)
                {
                    pedestrianLightState = TrafficLightState.GreenToRed;
                }
            }
            else
            {
                // Approaches that were not chosen and are green start turning red.
                if ((vehicleLightState & TrafficLightState.Red) == 0)
                {
                    vehicleLightState = TrafficLightState.GreenToRed;
                }
                Vector3 direction = instance.m_segments.m_buffer[segment].GetDirection(nodeID);
                // A crosswalk turns red if its segment has bits in num11, is not the chosen
                // crosswalk, and faces opposite a green approach (dot product below -0.5). Every
                // other red crosswalk starts turning green and advances the pedestrian rotation,
                // wrapping at the segment count.
                if ((num11 & (1 << l)) != 0 && num9 != l && ((num5 != -1 && direction.x * vector2.x + direction.z * vector2.z < -0.5f) || (num20 != -1 && direction.x * vector3.x + direction.z * vector3.z < -0.5f)))
                {
                    if ((pedestrianLightState & TrafficLightState.Red) == 0)
                    {
                        pedestrianLightState = TrafficLightState.GreenToRed;
                    }
                }
                else if ((pedestrianLightState & TrafficLightState.Red) != 0)
                {
                    pedestrianLightState = TrafficLightState.RedToGreen;
                    if (++num3 >= num14)
                    {
                        num3 = 0;
                    }
                }
            }
            // Writes into the current period's word and clears the waiting flags, so the next step
            // only sees them if they are set again meanwhile.
            SetTrafficLightState(nodeID, ref instance.m_segments.m_buffer[segment], currentFrameIndex, vehicleLightState, pedestrianLightState, vehicles: false, pedestrians: false);
        }
        if ((data.flags & NetNode.FlagsLong.PedestrianBollards) != 0)
        {
            PedestrianZoneRoadAI.BollardsSimulationStep(nodeID, ref data, array);
        }
        // Repacks the three counters. num2 and num3 are kept below their wrap counts, and num
        // stays at most 2.
        data.m_maxWaitTime = (byte)((num3 << 5) | (num2 << 2) | num);
    }

    /// <summary>
    /// Rebuilds the connection problems and one-way flags of a node from its lane counts, and
    /// refreshes the traffic flags of outside connection buildings.
    /// </summary>
    public override void UpdateNode(ushort nodeID, ref NetNode data)
    {
        base.UpdateNode(nodeID, ref data);
        // The three connection problems are removed first and added again only if they still hold.
        Notification.ProblemStruct struct2 = Notification.RemoveProblems(data.m_problems, Notification.Problem1.RoadNotConnected | Notification.Problem1.TrackNotConnected | Notification.Problem1.NoTrolleybusWires);
        int _countForwardVehicleLanes = 0;
        int countBackwardVehicleLanes = 0;
        data.CountLanes(nodeID, (ushort)0, NetInfo.LaneType.Vehicle | NetInfo.LaneType.TransportVehicle, VehicleInfo.VehicleType.Car, VehicleInfo.VehicleCategory.All, true, ref _countForwardVehicleLanes, ref countBackwardVehicleLanes);
        // Outside connections report their lane directions to the attached building as Outgoing
        // and Incoming flags instead of raising problems.
        if ((data.m_flags & NetNode.Flags.Outside) != NetNode.Flags.None && data.m_building != 0)
        {
            BuildingManager instance = Singleton<BuildingManager>.instance;
            if (_countForwardVehicleLanes != 0)
            {
                instance.m_buildings.m_buffer[data.m_building].m_flags |= Building.Flags.Outgoing;
            }
            else
            {
                instance.m_buildings.m_buffer[data.m_building].m_flags &= ~Building.Flags.Outgoing;
            }
            if (countBackwardVehicleLanes != 0)
            {
                instance.m_buildings.m_buffer[data.m_building].m_flags |= Building.Flags.Incoming;
            }
            else
            {
                instance.m_buildings.m_buffer[data.m_building].m_flags &= ~Building.Flags.Incoming;
            }
        }
        else if ((_countForwardVehicleLanes != 0 && countBackwardVehicleLanes == 0) || (_countForwardVehicleLanes == 0 && countBackwardVehicleLanes != 0))
        {
            // A car road that only flows one way at this node is flagged as not connected.
            struct2 = Notification.AddProblems(struct2, Notification.Problem1.RoadNotConnected);
        }
        // Exactly one lane on a side sets the matching one-way flag; zero or two lanes clear it.
        if (_countForwardVehicleLanes == 1)
        {
            data.m_flags |= NetNode.Flags.OneWayOut;
        }
        else
        {
            data.m_flags &= ~NetNode.Flags.OneWayOut;
        }
        if (countBackwardVehicleLanes == 1)
        {
            data.m_flags |= NetNode.Flags.OneWayIn;
        }
        else
        {
            data.m_flags &= ~NetNode.Flags.OneWayIn;
        }
        // Tram and trolleybus continuity checks are skipped when the node forbids lane
        // connections.
        if ((data.m_flags & NetNode.Flags.ForbidLaneConnection) == 0)
        {
            int num = 0;
            _countForwardVehicleLanes = 0;
            countBackwardVehicleLanes = 0;
            NetManager instance2 = Singleton<NetManager>.instance;
            for (int i = 0; i < 8; i++)
            {
                ushort segment = data.GetSegment(i);
                if (segment == 0)
                {
                    continue;
                }
                int backwardVehicleLaneCount = 0;
                int forwardVehicleLaneCount = 0;
                instance2.m_segments.m_buffer[segment].CountLanes(segment, NetInfo.LaneType.Vehicle | NetInfo.LaneType.TransportVehicle, VehicleInfo.VehicleType.Tram, VehicleInfo.VehicleCategory.All, ref backwardVehicleLaneCount, ref forwardVehicleLaneCount);
                if (backwardVehicleLaneCount != 0 || forwardVehicleLaneCount != 0)
                {
                    num++;
                    // Each segment contributes at most 1 per direction, so the sums count
                    // segments, not lanes.
                    if (backwardVehicleLaneCount != 0)
                    {
                        backwardVehicleLaneCount = 1;
                    }
                    if (forwardVehicleLaneCount != 0)
                    {
                        forwardVehicleLaneCount = 1;
                    }
                    // Directions are flipped for segments that start here, so both sums are
                    // relative to this node.
                    if (instance2.m_segments.m_buffer[segment].m_endNode == nodeID)
                    {
                        _countForwardVehicleLanes += forwardVehicleLaneCount;
                        countBackwardVehicleLanes += backwardVehicleLaneCount;
                    }
                    else
                    {
                        _countForwardVehicleLanes += backwardVehicleLaneCount;
                        countBackwardVehicleLanes += forwardVehicleLaneCount;
                    }
                }
            }
            // Tram tracks are reported as not connected if they only flow one way through the node
            // or if only one tram segment reaches it, as at a dead end.
            if ((_countForwardVehicleLanes != 0 && countBackwardVehicleLanes == 0) || (_countForwardVehicleLanes == 0 && countBackwardVehicleLanes != 0) || num == 1)
            {
                struct2 = Notification.AddProblems(struct2, Notification.Problem1.TrackNotConnected);
            }
            num = 0;
            _countForwardVehicleLanes = 0;
            countBackwardVehicleLanes = 0;
            for (int j = 0; j < 8; j++)
            {
                ushort segment = data.GetSegment(j);
                if (segment == 0)
                {
                    continue;
                }
                int backwardVehicleLaneCount = 0;
                int forwardVehicleLaneCount = 0;
                instance2.m_segments.m_buffer[segment].CountLanes(segment, NetInfo.LaneType.Vehicle | NetInfo.LaneType.TransportVehicle, VehicleInfo.VehicleType.Trolleybus, VehicleInfo.VehicleCategory.All, ref backwardVehicleLaneCount, ref forwardVehicleLaneCount);
                if (backwardVehicleLaneCount != 0 || forwardVehicleLaneCount != 0)
                {
                    num++;
                    if (backwardVehicleLaneCount != 0)
                    {
                        backwardVehicleLaneCount = 1;
                    }
                    if (forwardVehicleLaneCount != 0)
                    {
                        forwardVehicleLaneCount = 1;
                    }
                    if (instance2.m_segments.m_buffer[segment].m_endNode == nodeID)
                    {
                        _countForwardVehicleLanes += forwardVehicleLaneCount;
                        countBackwardVehicleLanes += backwardVehicleLaneCount;
                    }
                    else
                    {
                        _countForwardVehicleLanes += backwardVehicleLaneCount;
                        countBackwardVehicleLanes += forwardVehicleLaneCount;
                    }
                }
            }
            // The trolleybus wire check uses the same rule as the tram check.
            if ((_countForwardVehicleLanes != 0 && countBackwardVehicleLanes == 0) || (_countForwardVehicleLanes == 0 && countBackwardVehicleLanes != 0) || num == 1)
            {
                struct2 = Notification.AddProblems(struct2, Notification.Problem1.NoTrolleybusWires);
            }
        }
        data.m_problems = struct2;
        if ((data.flags & NetNode.FlagsLong.PedestrianBollards) != 0)
        {
            PedestrianZoneRoadAI.UpdateBollards(nodeID, ref data);
        }
    }

    /// <summary>
    /// The lighter part of UpdateNode used after a direction change: it counts car, tram and
    /// trolleybus lanes, refreshes the building flags and one-way flags, and raises no problems.
    /// </summary>
    private void UpdateOutsideFlags(ushort nodeID, ref NetNode data)
    {
        int _countForwardVehicleLanes = 0;
        int countBackwardVehicleLanes = 0;
        data.CountLanes(nodeID, (ushort)0, NetInfo.LaneType.Vehicle | NetInfo.LaneType.TransportVehicle, VehicleInfo.VehicleType.Car | VehicleInfo.VehicleType.Tram | VehicleInfo.VehicleType.Trolleybus, VehicleInfo.VehicleCategory.All, true, ref _countForwardVehicleLanes, ref countBackwardVehicleLanes);
        if ((data.m_flags & NetNode.Flags.Outside) != NetNode.Flags.None && data.m_building != 0)
        {
            BuildingManager instance = Singleton<BuildingManager>.instance;
            if (_countForwardVehicleLanes != 0)
            {
                instance.m_buildings.m_buffer[data.m_building].m_flags |= Building.Flags.Outgoing;
            }
            else
            {
                instance.m_buildings.m_buffer[data.m_building].m_flags &= ~Building.Flags.Outgoing;
            }
            if (countBackwardVehicleLanes != 0)
            {
                instance.m_buildings.m_buffer[data.m_building].m_flags |= Building.Flags.Incoming;
            }
            else
            {
                instance.m_buildings.m_buffer[data.m_building].m_flags &= ~Building.Flags.Incoming;
            }
        }
        if (_countForwardVehicleLanes == 1)
        {
            data.m_flags |= NetNode.Flags.OneWayOut;
        }
        else
        {
            data.m_flags &= ~NetNode.Flags.OneWayOut;
        }
        if (countBackwardVehicleLanes == 1)
        {
            data.m_flags |= NetNode.Flags.OneWayIn;
        }
        else
        {
            data.m_flags &= ~NetNode.Flags.OneWayIn;
        }
    }

    /// <summary>
    /// Rebuilds a segment's lanes: lane curves from the four corners, turn direction flags, and
    /// first and last target indices from the lane counts at the far node, then the joined-junction
    /// flag. Unless loading, it also notifies nearby nodes and buildings.
    /// </summary>
    public override void UpdateLanes(ushort segmentID, ref NetSegment data, bool loading)
    {
        NetManager instance = Singleton<NetManager>.instance;
        // With the invertTraffic map setting, every lane gets the Inverted flag.
        bool flag = Singleton<SimulationManager>.instance.m_metaData.m_invertTraffic == SimulationMetaData.MetaBool.True;
        // The four corners: start and end, each on the left and right side; lanes are placed
        // between them.
        data.CalculateCorner(segmentID, heightOffset: true, start: true, leftSide: true, out var cornerPos, out var cornerDirection, out var smooth);
        data.CalculateCorner(segmentID, heightOffset: true, start: false, leftSide: true, out var cornerPos2, out var cornerDirection2, out var smooth2);
        data.CalculateCorner(segmentID, heightOffset: true, start: true, leftSide: false, out var cornerPos3, out var cornerDirection3, out smooth);
        data.CalculateCorner(segmentID, heightOffset: true, start: false, leftSide: false, out var cornerPos4, out var cornerDirection4, out smooth2);
        if ((data.m_flags & NetSegment.Flags.Invert) != 0)
        {
            // Corner angles are quantized to a byte. The factor 40.7436638 equals 256 / (2π),
            // mapping one full turn to 256 steps, and the corner order swaps for inverted
            // segments.
            data.m_cornerAngleStart = (byte)(Mathf.RoundToInt(Mathf.Atan2(cornerPos3.z - cornerPos.z, cornerPos3.x - cornerPos.x) * 40.7436638f) & 0xFF);
            data.m_cornerAngleEnd = (byte)(Mathf.RoundToInt(Mathf.Atan2(cornerPos2.z - cornerPos4.z, cornerPos2.x - cornerPos4.x) * 40.7436638f) & 0xFF);
        }
        else
        {
            data.m_cornerAngleStart = (byte)(Mathf.RoundToInt(Mathf.Atan2(cornerPos.z - cornerPos3.z, cornerPos.x - cornerPos3.x) * 40.7436638f) & 0xFF);
            data.m_cornerAngleEnd = (byte)(Mathf.RoundToInt(Mathf.Atan2(cornerPos4.z - cornerPos2.z, cornerPos4.x - cornerPos2.x) * 40.7436638f) & 0xFF);
        }
        int backwardVehicleLaneCount = 0;
        int forwardVehicleLaneCount = 0;
        int backwardVehicleLaneCount2 = 0;
        int forwardVehicleLaneCount2 = 0;
        int backwardVehicleLaneCount3 = 0;
        int forwardVehicleLaneCount3 = 0;
        bool flag2 = false;
        bool flag3 = false;
        // The six counts at the end node feed lanes leaving through it. By their use below, the
        // first three are the target counts behind the Left, Forward and Right flags, and the
        // fourth and sixth feed the one-way flags.
        instance.m_nodes.m_buffer[(int)data.m_endNode].CountLanes(data.m_endNode, segmentID, NetInfo.Direction.Forward, NetInfo.LaneType.Vehicle | NetInfo.LaneType.TransportVehicle, VehicleInfo.VehicleType.Car, VehicleInfo.VehicleCategory.All, -data.m_endDirection, false, ref backwardVehicleLaneCount, ref forwardVehicleLaneCount, ref backwardVehicleLaneCount2, ref forwardVehicleLaneCount2, ref backwardVehicleLaneCount3, ref forwardVehicleLaneCount3);
        // At non-junction nodes (End, Middle, Bend, Outside), lanes with no targets get Forward
        // (flag3) and lanes with targets lose all turn arrows (flag2).
        if ((instance.m_nodes.m_buffer[(int)data.m_endNode].m_flags & (NetNode.Flags.End | NetNode.Flags.Middle | NetNode.Flags.Bend | NetNode.Flags.Outside)) != 0)
        {
            if (backwardVehicleLaneCount + forwardVehicleLaneCount + backwardVehicleLaneCount2 == 0)
            {
                flag3 = true;
            }
            else
            {
                flag2 = true;
            }
        }
        int backwardVehicleLaneCount4 = 0;
        int forwardVehicleLaneCount4 = 0;
        int backwardVehicleLaneCount5 = 0;
        int forwardVehicleLaneCount5 = 0;
        int backwardVehicleLaneCount6 = 0;
        int forwardVehicleLaneCount6 = 0;
        bool flag4 = false;
        bool flag5 = false;
        instance.m_nodes.m_buffer[(int)data.m_startNode].CountLanes(data.m_startNode, segmentID, NetInfo.Direction.Forward, NetInfo.LaneType.Vehicle | NetInfo.LaneType.TransportVehicle, VehicleInfo.VehicleType.Car, VehicleInfo.VehicleCategory.All, -data.m_startDirection, false, ref backwardVehicleLaneCount4, ref forwardVehicleLaneCount4, ref backwardVehicleLaneCount5, ref forwardVehicleLaneCount5, ref backwardVehicleLaneCount6, ref forwardVehicleLaneCount6);
        if ((instance.m_nodes.m_buffer[(int)data.m_startNode].m_flags & (NetNode.Flags.End | NetNode.Flags.Middle | NetNode.Flags.Bend | NetNode.Flags.Outside)) != 0)
        {
            if (backwardVehicleLaneCount4 + forwardVehicleLaneCount4 + backwardVehicleLaneCount5 == 0)
            {
                flag5 = true;
            }
            else
            {
                flag4 = true;
            }
        }
        NetLane.Flags flags = NetLane.Flags.None;
        // One-way marks for each end. The Start and End names swap when the segment is inverted,
        // so they describe the lane direction rather than the stored node order.
        if (forwardVehicleLaneCount2 != 0 && backwardVehicleLaneCount == 0)
        {
            flags |= ((data.m_flags & NetSegment.Flags.Invert) != 0) ? NetLane.Flags.StartOneWayLeft : NetLane.Flags.EndOneWayLeft;
        }
        if (forwardVehicleLaneCount3 != 0 && backwardVehicleLaneCount2 == 0)
        {
            flags |= ((data.m_flags & NetSegment.Flags.Invert) != 0) ? NetLane.Flags.StartOneWayRight : NetLane.Flags.EndOneWayRight;
        }
        if (forwardVehicleLaneCount5 != 0 && backwardVehicleLaneCount4 == 0)
        {
            flags |= ((data.m_flags & NetSegment.Flags.Invert) != 0) ? NetLane.Flags.EndOneWayLeft : NetLane.Flags.StartOneWayLeft;
        }
        if (forwardVehicleLaneCount6 != 0 && backwardVehicleLaneCount5 == 0)
        {
            flags |= ((data.m_flags & NetSegment.Flags.Invert) != 0) ? NetLane.Flags.EndOneWayRight : NetLane.Flags.StartOneWayRight;
        }
        // Segment yield bits become lane yield bits, also swapped for inverted segments.
        if ((data.m_flags & NetSegment.Flags.YieldStart) != 0)
        {
            flags |= (((data.m_flags & NetSegment.Flags.Invert) != 0) ? NetLane.Flags.YieldEnd : NetLane.Flags.YieldStart);
        }
        if ((data.m_flags & NetSegment.Flags.YieldEnd) != 0)
        {
            flags |= (((data.m_flags & NetSegment.Flags.Invert) != 0) ? NetLane.Flags.YieldStart : NetLane.Flags.YieldEnd);
        }
        float num = 0f;
        float num2 = 0f;
        uint num3 = 0u;
        uint num4 = data.m_lanes;
        for (int i = 0; i < m_info.m_lanes.Length; i++)
        {
            // Missing lanes are created and appended to the linked list. If creation fails, the
            // remaining lanes are left unbuilt.
            if (num4 == 0)
            {
                if (!Singleton<NetManager>.instance.CreateLanes(out num4, ref Singleton<SimulationManager>.instance.m_randomizer, segmentID, 1))
                {
                    break;
                }
                if (num3 != 0)
                {
                    instance.m_lanes.m_buffer[num3].m_nextLane = num4;
                }
                else
                {
                    data.m_lanes = num4;
                }
            }
            NetInfo.Lane lane = m_info.m_lanes[i];
            // The lane's position across the width as a 0-to-1 fraction: position -4 on half width
            // 8 gives -4 / 16 + 0.5 = 0.25, which becomes 0.75 when inverted.
            float offset = lane.m_position / (m_info.m_halfWidth * 2f) + 0.5f;
            if ((data.m_flags & NetSegment.Flags.Invert) != 0)
            {
                offset = 1f - offset;
            }
            Vector3 startPos = cornerPos + (cornerPos3 - cornerPos) * offset;
            Vector3 startDir = Vector3.Lerp(cornerDirection, cornerDirection3, offset);
            Vector3 endPos = cornerPos2 + (cornerPos4 - cornerPos2) * offset;
            Vector3 endDir = Vector3.Lerp(cornerDirection2, cornerDirection4, offset);
            startPos.y += lane.m_verticalOffset;
            endPos.y += lane.m_verticalOffset;
            NetSegment.CalculateMiddlePoints(startPos, startDir, endPos, endDir, smooth, smooth2, out var middlePos, out var middlePos2);
            NetLane.Flags flags2 = (NetLane.Flags)instance.m_lanes.m_buffer[num4].m_flags;
            NetLane.Flags flags3 = flags;
            // Clears all flags this method derives, so stale turn and yield bits from a previous
            // update never survive.
            flags2 &= ~(NetLane.Flags.Forward | NetLane.Flags.Left | NetLane.Flags.Right | NetLane.Flags.Merge | NetLane.Flags.YieldStart | NetLane.Flags.YieldEnd | NetLane.Flags.StartOneWayLeft | NetLane.Flags.StartOneWayRight | NetLane.Flags.EndOneWayLeft | NetLane.Flags.EndOneWayRight);
            // A lane only keeps the yield bit of the end it arrives at: backward-only lanes drop
            // YieldEnd and forward-only lanes drop YieldStart. Monorail lanes drop both.
            if ((lane.m_finalDirection & (NetInfo.Direction.Forward | NetInfo.Direction.Backward)) == NetInfo.Direction.Backward)
            {
                flags3 &= ~NetLane.Flags.YieldEnd;
            }
            if ((lane.m_finalDirection & (NetInfo.Direction.Forward | NetInfo.Direction.Backward)) == NetInfo.Direction.Forward)
            {
                flags3 &= ~NetLane.Flags.YieldStart;
            }
            if ((lane.m_vehicleType & VehicleInfo.VehicleType.Monorail) != VehicleInfo.VehicleType.None)
            {
                flags3 &= ~(NetLane.Flags.YieldStart | NetLane.Flags.YieldEnd);
            }
            flags2 |= flags3;
            if (flag)
            {
                flags2 |= NetLane.Flags.Inverted;
            }
            else
            {
                flags2 &= ~NetLane.Flags.Inverted;
            }
            // Non-vehicle lanes get the full target range, 0 to 255.
            int num5 = 0;
            int num6 = 255;
            if ((lane.m_laneType & (NetInfo.LaneType.Vehicle | NetInfo.LaneType.TransportVehicle)) != 0)
            {
                // num7 is true when the lane's traffic heads toward the end node, which selects
                // that node's counts; otherwise the start node's counts are used.
                bool num7 = ((lane.m_finalDirection & NetInfo.Direction.Forward) != NetInfo.Direction.None) == ((data.m_flags & NetSegment.Flags.Invert) == 0);
                int num8 = num7 ? backwardVehicleLaneCount : backwardVehicleLaneCount4;
                int num9 = num7 ? forwardVehicleLaneCount : forwardVehicleLaneCount4;
                int num10 = num7 ? backwardVehicleLaneCount2 : backwardVehicleLaneCount5;
                int num11;
                int num12;
                // num11 is the lane's index among similar lanes counted from its left, and num12
                // from its right, mirrored for backward lanes.
                if ((lane.m_finalDirection & NetInfo.Direction.Forward) != NetInfo.Direction.None)
                {
                    num11 = lane.m_similarLaneIndex;
                    num12 = lane.m_similarLaneCount - lane.m_similarLaneIndex - 1;
                }
                else
                {
                    num11 = lane.m_similarLaneCount - lane.m_similarLaneIndex - 1;
                    num12 = lane.m_similarLaneIndex;
                }
                int num13 = num8 + num9 + num10;
                // The range starts empty, 255 to 0, and each min and max below widens it.
                num5 = 255;
                num6 = 0;
                if (num13 != 0)
                {
                    // Lanes only for categories that may turn any way get every direction
                    // available and no narrowed target range.
                    if ((lane.vehicleCategory & VehicleInfo.VehicleCategory.CanTurnAnyWay) != VehicleInfo.VehicleCategory.None && (lane.vehicleCategory & ~(VehicleInfo.VehicleCategory.PublicTransport | VehicleInfo.VehicleCategory.CityServices | VehicleInfo.VehicleCategory.Bicycle)) == 0)
                    {
                        if (num8 > 0)
                        {
                            flags2 |= NetLane.Flags.Left;
                        }
                        if (num10 > 0)
                        {
                            flags2 |= NetLane.Flags.Right;
                        }
                        if (num9 > 0)
                        {
                            flags2 |= NetLane.Flags.Forward;
                        }
                        if (lane.m_similarLaneCount > num13 && num13 > 0)
                        {
                            flags2 |= NetLane.Flags.Merge;
                        }
                        // Under highway rules, a lane that turns left but not forward, or one of
                        // several forward targets next to a single left one, is narrowed to one
                        // target. Right turns are handled the same way.
                        if (m_highwayRules)
                        {
                            if ((flags2 & NetLane.Flags.LeftRight) == NetLane.Flags.Left)
                            {
                                if ((flags2 & NetLane.Flags.Forward) == 0 || (num9 >= 2 && num8 == 1))
                                {
                                    num6 = Mathf.Min(num6, num5 + 1);
                                }
                            }
                            else if ((flags2 & NetLane.Flags.LeftRight) == NetLane.Flags.Right && ((flags2 & NetLane.Flags.Forward) == 0 || (num9 >= 2 && num10 == 1)))
                            {
                                num5 = Mathf.Max(num5, num6 - 1);
                            }
                        }
                    }
                    else if (lane.m_similarLaneCount > num13 && num13 > 0)
                    {
                        // With more lanes than targets, targets are spread proportionally. With 3
                        // lanes and 2 targets (1 left, 1 forward), the left lane gets 0 to 1 and
                        // Left, the middle 0 to 2 with Left and Forward, and the right lane 1 to 2
                        // with Forward.
                        num5 = (num13 * num11 / lane.m_similarLaneCount);
                        num6 = (num13 - num13 * num12 / lane.m_similarLaneCount);
                        flags2 |= NetLane.Flags.Merge;
                        if (num5 < num8)
                        {
                            flags2 |= NetLane.Flags.Left;
                        }
                        if (num13 - num6 < num10)
                        {
                            flags2 |= NetLane.Flags.Right;
                        }
                        if (num9 != 0 && num5 < num8 + num9 && num6 > num8)
                        {
                            flags2 |= NetLane.Flags.Forward;
                        }
                    }
                    else
                    {
                        int num14;
                        int num15;
                        // When lanes equal targets, each side reserves its own count of lanes.
                        // With fewer lanes, the reservations shrink in proportion to lanes /
                        // (targets + forward / 2).
                        if (lane.m_similarLaneCount >= num13)
                        {
                            num14 = num8;
                            num15 = num10;
                        }
                        else
                        {
                            // With 2 lanes and 2 left, 2 forward and 2 right targets, the divisor
                            // is 6 + 1 = 7, so both reservations are 2 * 2 / 7 = 0.
                            num14 = num8 * lane.m_similarLaneCount / (num13 + (num9 >> 1));
                            num15 = num10 * lane.m_similarLaneCount / (num13 + (num9 >> 1));
                        }
                        int num16 = num14;
                        int num17 = lane.m_similarLaneCount - num14 - num15;
                        int num18 = num15;
                        // When middle lanes exist, any side whose reservation fell short of its
                        // targets gets one extra edge lane: in the example, num16 and num18 both
                        // become 1.
                        if (num17 > 0)
                        {
                            if (num8 > num14)
                            {
                                num16++;
                            }
                            if (num10 > num15)
                            {
                                num18++;
                            }
                        }
                        if (num11 < num16)
                        {
                            // Left targets are split among the left lanes with ceiling division.
                            // In the example, lane 0 gets left targets 0 to 2.
                            int num19 = (num11 * num8 + num16 - 1) / num16;
                            int num20 = ((num11 + 1) * num8 + num16 - 1) / num16;
                            if (num20 > num19)
                            {
                                flags2 |= NetLane.Flags.Left;
                                num5 = Mathf.Min(num5, num19);
                                num6 = Mathf.Max(num6, num20);
                            }
                        }
                        if (num11 >= num14 && num12 >= num15 && num9 != 0)
                        {
                            if (lane.m_similarLaneCount > num13)
                            {
                                num14++;
                            }
                            // Forward targets are shared across the middle lanes. In the example,
                            // lane 0 gets 2 to 3 and lane 1 gets 3 to 4, both offset by the left
                            // target count.
                            int num21 = (num11 - num14) * num9 + num17 - 1;
                            int num22 = num8 + num21 / num17;
                            num21 = (num11 + 1 - num14) * num9 + num17 - 1;
                            int num23 = num8 + num21 / num17;
                            if (num23 > num22)
                            {
                                flags2 |= NetLane.Flags.Forward;
                                num5 = Mathf.Min(num5, num22);
                                num6 = Mathf.Max(num6, num23);
                            }
                        }
                        if (num12 < num18)
                        {
                            // Right targets are counted back from the total. In the example, lane
                            // 1 gets 4 to 6, so it ends with targets 3 to 6 and lane 0 with 0 to
                            // 3.
                            int num24 = (num12 + 1) * num10 + num18 - 1;
                            int num25 = num13 - num24 / num18;
                            num24 = num12 * num10 + num18 - 1;
                            int num26 = num13 - num24 / num18;
                            if (num26 > num25)
                            {
                                flags2 |= NetLane.Flags.Right;
                                num5 = Mathf.Min(num5, num25);
                                num6 = Mathf.Max(num6, num26);
                            }
                        }
                        if (m_highwayRules)
                        {
                            if ((flags2 & NetLane.Flags.LeftRight) == NetLane.Flags.Left)
                            {
                                if ((flags2 & NetLane.Flags.Forward) == 0 || (num9 >= 2 && num8 == 1))
                                {
                                    num6 = Mathf.Min(num6, num5 + 1);
                                }
                            }
                            else if ((flags2 & NetLane.Flags.LeftRight) == NetLane.Flags.Right && ((flags2 & NetLane.Flags.Forward) == 0 || (num9 >= 2 && num10 == 1)))
                            {
                                num5 = Mathf.Max(num5, num6 - 1);
                            }
                        }
                    }
                }
                if (num7)
                {
                    // This applies the non-junction rules chosen at the node this lane heads to.
                    if (flag2)
                    {
                        flags2 &= ~(NetLane.Flags.Left | NetLane.Flags.Forward | NetLane.Flags.Right);
                    }
                    else if (flag3)
                    {
                        flags2 |= NetLane.Flags.Forward;
                    }
                }
                else if (flag4)
                {
                    flags2 &= ~(NetLane.Flags.Left | NetLane.Flags.Forward | NetLane.Flags.Right);
                }
                else if (flag5)
                {
                    flags2 |= NetLane.Flags.Forward;
                }
            }
            // Stores the curve, the owning segment, the flags and the target range. UpdateLength's
            // result feeds the average length.
            instance.m_lanes.m_buffer[num4].m_bezier = new Bezier3(startPos, middlePos, middlePos2, endPos);
            instance.m_lanes.m_buffer[num4].m_segment = segmentID;
            instance.m_lanes.m_buffer[num4].m_flags = (ushort)flags2;
            instance.m_lanes.m_buffer[num4].m_firstTarget = (byte)num5;
            instance.m_lanes.m_buffer[num4].m_lastTarget = (byte)num6;
            num += instance.m_lanes.m_buffer[num4].UpdateLength();
            num2 += 1f;
            num3 = num4;
            num4 = instance.m_lanes.m_buffer[num4].m_nextLane;
        }
        if (num2 != 0f)
        {
            data.m_averageLength = num / num2;
        }
        else
        {
            data.m_averageLength = 0f;
        }
        bool any = false;
        // Lanes on segments under 11 units long between two junctions are marked JoinedJunction.
        if (data.m_averageLength < 11f && (instance.m_nodes.m_buffer[(int)data.m_startNode].m_flags & NetNode.Flags.Junction) != 0 && (instance.m_nodes.m_buffer[(int)data.m_endNode].m_flags & NetNode.Flags.Junction) != 0)
        {
            any = true;
        }
        num4 = data.m_lanes;
        for (int j = 0; j < m_info.m_lanes.Length && num4 != 0; j++)
        {
            // The mask -9 clears the value-8 bit on each pass, and JoinedJunction is added back
            // only when the short-segment condition holds.
            NetLane.Flags flags4 = (NetLane.Flags)(instance.m_lanes.m_buffer[num4].m_flags & -9);
            if (any)
            {
                flags4 |= NetLane.Flags.JoinedJunction;
            }
            instance.m_lanes.m_buffer[num4].m_flags = (ushort)flags4;
            num4 = instance.m_lanes.m_buffer[num4].m_nextLane;
        }
        // While loading, and for yield toggles, the method stops here, without notifying nearby
        // nodes or buildings.
        if (loading)
        {
            return;
        }
        // The node grid has 270 by 270 cells of 64 units centred on cell 135, and is searched 16
        // units beyond the segment bounds.
        int num27 = Mathf.Max((int)((data.m_bounds.min.x - 16f) / 64f + 135f), 0);
        int num28 = Mathf.Max((int)((data.m_bounds.min.z - 16f) / 64f + 135f), 0);
        int num29 = Mathf.Min((int)((data.m_bounds.max.x + 16f) / 64f + 135f), 269);
        int num30 = Mathf.Min((int)((data.m_bounds.max.z + 16f) / 64f + 135f), 269);
        for (int k = num28; k <= num30; k++)
        {
            for (int l = num27; l <= num29; l++)
            {
                ushort num31 = instance.m_nodeGrid[k * 270 + l];
                int num32 = 0;
                while (num31 != 0)
                {
                    NetInfo info = instance.m_nodes.m_buffer[(int)num31].Info;
                    Vector3 position = instance.m_nodes.m_buffer[(int)num31].m_position;
                    // The distance is negative only when the node lies within the bounds grown by
                    // 16 units on every side.
                    float num33 = Mathf.Max(Mathf.Max(data.m_bounds.min.x - 16f - position.x, data.m_bounds.min.z - 16f - position.z), Mathf.Max(position.x - data.m_bounds.max.x - 16f, position.z - data.m_bounds.max.z - 16f));
                    if (num33 < 0f)
                    {
                        info.m_netAI.NearbyLanesUpdated(num31, ref instance.m_nodes.m_buffer[(int)num31]);
                    }
                    num31 = instance.m_nodes.m_buffer[(int)num31].m_nextGridNode;
                    // Guards against a corrupted grid list.
                    if (++num32 >= 32768)
                    {
                        CODebugBase<LogChannel>.Error(LogChannel.Core, "Invalid list detected!\n" + Environment.StackTrace);
                        break;
                    }
                }
            }
        }
        if (m_info.m_hasPedestrianLanes)
        {
            if (m_info.m_hasForwardVehicleLanes || m_info.m_hasBackwardVehicleLanes)
            {
                CheckBuildings(segmentID, ref data);
            }
        }
    }

    /// <summary>
    /// Asks every building near the segment to check its road access again.
    /// </summary>
    public static void CheckBuildings(ushort segmentID, ref NetSegment data)
    {
        BuildingManager instance = Singleton<BuildingManager>.instance;
        // Searches building grid cells up to 80 units beyond the bounds, on the same 270-cell,
        // 64-unit grid as the node search.
        int num = Mathf.Max((int)((data.m_bounds.min.x - 80f) / 64f + 135f), 0);
        int num2 = Mathf.Max((int)((data.m_bounds.min.z - 80f) / 64f + 135f), 0);
        int num3 = Mathf.Min((int)((data.m_bounds.max.x + 80f) / 64f + 135f), 269);
        int num4 = Mathf.Min((int)((data.m_bounds.max.z + 80f) / 64f + 135f), 269);
        for (int i = num2; i <= num4; i++)
        {
            for (int j = num; j <= num3; j++)
            {
                ushort num5 = instance.m_buildingGrid[i * 270 + j];
                int num6 = 0;
                while (num5 != 0)
                {
                    Vector3 position = instance.m_buildings.m_buffer[num5].m_position;
                    // The building's height is set to the segment's middle height, so the check
                    // below ignores vertical distance.
                    position.y = data.m_middlePosition.y;
                    // 6400 is 80 squared: only buildings within 80 units of the segment bounds are
                    // queued.
                    if (data.m_bounds.SqrDistance(position) < 6400f)
                    {
                        instance.RoadCheckNeeded(num5);
                    }
                    num5 = instance.m_buildings.m_buffer[num5].m_nextGridBuilding;
                    if (++num6 >= 49152)
                    {
                        CODebugBase<LogChannel>.Error(LogChannel.Core, "Invalid list detected!\n" + Environment.StackTrace);
                        break;
                    }
                }
            }
        }
    }

    public override ToolBase.ToolErrors CheckBuildPosition(bool test, bool visualize, bool overlay, bool autofix, ref NetTool.ControlPoint startPoint, ref NetTool.ControlPoint middlePoint, ref NetTool.ControlPoint endPoint, out BuildingInfo ownerBuilding, out Vector3 ownerPosition, out Vector3 ownerDirection, out int productionRate)
    {
        return base.CheckBuildPosition(test, visualize, overlay, autofix, ref startPoint, ref middlePoint, ref endPoint, out ownerBuilding, out ownerPosition, out ownerDirection, out productionRate);
    }
    
    public override bool CanUpgradeTo(NetInfo info)
    {
        return base.CanUpgradeTo(info);
    }

    /// <summary>
    /// A failed upgrade shows the guide hint for upgrading existing roads, if guide properties
    /// exist; a success deactivates it.
    /// </summary>
    public override void UpgradeFailed()
    {
        GuideController properties = Singleton<GuideManager>.instance.m_properties;
        if (properties != null)
        {
            Singleton<NetManager>.instance.m_upgradeExistingRoad.Activate(properties.m_upgradeExistingRoad);
        }
    }

    public override void UpgradeSucceeded()
    {
        Singleton<NetManager>.instance.m_upgradeExistingRoad.Deactivate();
    }

    /// <summary>
    /// Collapses a segment after a disaster. Demolition goes to the base class; untouchable,
    /// already deleted or collapsed, and out-of-city segments are refused.
    /// </summary>
    public override bool CollapseSegment(ushort segmentID, ref NetSegment data, InstanceManager.Group group, bool demolish)
    {
        if (demolish)
        {
            return base.CollapseSegment(segmentID, ref data, group, demolish);
        }
        if ((data.m_flags & NetSegment.Flags.Untouchable) != NetSegment.Flags.None)
        {
            return false;
        }
        // Requires Created with neither Deleted nor Collapsed, so a segment collapses at most
        // once.
        if ((data.m_flags & (NetSegment.Flags.Created | NetSegment.Flags.Deleted | NetSegment.Flags.Collapsed)) != NetSegment.Flags.Created)
        {
            return false;
        }
        if (DefaultTool.IsOutOfCityArea(segmentID))
        {
            return false;
        }
        data.m_flags |= NetSegment.Flags.Collapsed;
        if (group != null)
        {
            ushort disaster = group.m_ownerInstance.Disaster;
            if (disaster != 0)
            {
                // The owning disaster's destroyed road length grows by the segment's rounded
                // average lane length.
                Singleton<DisasterManager>.instance.m_disasters.m_buffer[disaster].m_destroyedRoadLength += (uint)Mathf.RoundToInt(data.m_averageLength);
            }
        }
        ZoneManager instance = Singleton<ZoneManager>.instance;
        // Each of up to four zone blocks along the segment gets flag bit 4u.
        if (data.m_blockStartLeft != 0)
        {
            instance.m_blocks.m_buffer[data.m_blockStartLeft].m_flags |= 4u;
        }
        if (data.m_blockStartRight != 0)
        {
            instance.m_blocks.m_buffer[data.m_blockStartRight].m_flags |= 4u;
        }
        if (data.m_blockEndLeft != 0)
        {
            instance.m_blocks.m_buffer[data.m_blockEndLeft].m_flags |= 4u;
        }
        if (data.m_blockEndRight != 0)
        {
            instance.m_blocks.m_buffer[data.m_blockEndRight].m_flags |= 4u;
        }
        Notification.ProblemStruct problems = data.m_problems;
        // Problems are replaced, not added to: a collapsed segment reports only StructureDamaged
        // as a fatal problem.
        data.m_problems = Notification.Problem1.StructureDamaged | Notification.Problem1.FatalProblem;
        if (data.m_problems != problems)
        {
            Singleton<NetManager>.instance.UpdateSegmentNotifications(segmentID, problems, data.m_problems);
        }
        // The renderer and colours are refreshed so the collapse shows at once.
        Singleton<NetManager>.instance.UpdateSegmentRenderer(segmentID, updateGroup: true);
        Singleton<NetManager>.instance.UpdateSegmentColors(segmentID);
        return true;
    }

    /// <summary>
    /// Collapse caused by a parent object: it uses the same state test, disaster tally and zone
    /// block flags as CollapseSegment, without the untouchable or city-area checks, and leaves
    /// problems to UpdateSegmentFlags.
    /// </summary>
    public override void ParentCollapsed(ushort segmentID, ref NetSegment data, InstanceManager.Group group)
    {
        if ((data.m_flags & (NetSegment.Flags.Created | NetSegment.Flags.Deleted | NetSegment.Flags.Collapsed)) != NetSegment.Flags.Created)
        {
            return;
        }
        data.m_flags |= NetSegment.Flags.Collapsed;
        if (group != null)
        {
            ushort disaster = group.m_ownerInstance.Disaster;
            if (disaster != 0)
            {
                Singleton<DisasterManager>.instance.m_disasters.m_buffer[disaster].m_destroyedRoadLength += (uint)Mathf.RoundToInt(data.m_averageLength);
            }
        }
        ZoneManager instance = Singleton<ZoneManager>.instance;
        if (data.m_blockStartLeft != 0)
        {
            instance.m_blocks.m_buffer[data.m_blockStartLeft].m_flags |= 4u;
        }
        if (data.m_blockStartRight != 0)
        {
            instance.m_blocks.m_buffer[data.m_blockStartRight].m_flags |= 4u;
        }
        if (data.m_blockEndLeft != 0)
        {
            instance.m_blocks.m_buffer[data.m_blockEndLeft].m_flags |= 4u;
        }
        if (data.m_blockEndRight != 0)
        {
            instance.m_blocks.m_buffer[data.m_blockEndRight].m_flags |= 4u;
        }
        Singleton<NetManager>.instance.UpdateSegmentRenderer(segmentID, updateGroup: true);
        Singleton<NetManager>.instance.UpdateSegmentColors(segmentID);
    }

    public override void UpdateSegmentFlags(ushort segmentID, ref NetSegment data)
    {
        base.UpdateSegmentFlags(segmentID, ref data);
        // Collapsed segments that are not untouchable get the fatal damage problem again after
        // each flag update.
        if ((data.m_flags & (NetSegment.Flags.Collapsed | NetSegment.Flags.Untouchable)) == NetSegment.Flags.Collapsed)
        {
            Notification.ProblemStruct problems = data.m_problems;
            data.m_problems = Notification.Problem1.StructureDamaged | Notification.Problem1.FatalProblem;
            if (data.m_problems != problems)
            {
                Singleton<NetManager>.instance.UpdateSegmentNotifications(segmentID, problems, data.m_problems);
            }
        }
    }

    /// <summary>
    /// Bakes segment mesh data into vertex colours for combined rendering: blue carries the
    /// position along the segment, green a surface mask, and alpha whether surface maps are used.
    /// </summary>
    public override Color32 GetGroupVertexColor(NetInfo.Segment segmentInfo, int vertexIndex)
    {
        RenderGroup.MeshData data = segmentInfo.m_combinedLod.m_key.m_mesh.m_data;
        Vector3 vector = data.m_vertices[vertexIndex];
        // x is mapped from the half width to 0 to 1 across the road, and z from the segment length
        // to 0 to 1 along it.
        vector.x = vector.x * 0.5f / m_info.m_halfWidth + 0.5f;
        vector.z = vector.z / m_info.m_segmentLength + 0.5f;
        Color32 result;
        if (data.m_colors != null && data.m_colors.Length > vertexIndex)
        {
            result = data.m_colors[vertexIndex];
        }
        else
        {
            result = new Color32(byte.MaxValue, byte.MaxValue, byte.MaxValue, byte.MaxValue);
        }
        Vector3 vector2;
        if (data.m_normals != null && data.m_normals.Length > vertexIndex)
        {
            vector2 = data.m_normals[vertexIndex];
        }
        else
        {
            vector2 = Vector3.up;
        }
        result.b = (byte)Mathf.RoundToInt(vector.z * 255f);
        if (segmentInfo.m_requireSurfaceMaps)
        {
            // With surface maps, green marks vertices above y = -0.31 whose normals are not
            // pointing mostly up, excluding the outer 1% at each edge.
            if (vector.y > -0.31f && vector2.y < 0.8f && vector.x > 0.01f && vector.x < 0.99f)
            {
                result.g = byte.MaxValue;
            }
            else
            {
                result.g = 0;
            }
            result.a = byte.MaxValue;
        }
        else
        {
            // Without surface maps, green marks vertices whose normals do not point mostly down.
            if (vector2.y > -0.5f)
            {
                result.g = byte.MaxValue;
            }
            else
            {
                result.g = 0;
            }
            result.a = 0;
        }
        return result;
    }

    /// <summary>
    /// The node counterpart: blue comes from the caller's vOffset, clamped to a byte, instead of
    /// from the vertex position.
    /// </summary>
    public override Color32 GetGroupVertexColor(NetInfo.Node nodeInfo, int vertexIndex, float vOffset)
    {
        RenderGroup.MeshData data = nodeInfo.m_combinedLod.m_key.m_mesh.m_data;
        Vector3 vector = data.m_vertices[vertexIndex];
        vector.x = vector.x * 0.5f / m_info.m_halfWidth + 0.5f;
        Color32 result;
        if (data.m_colors != null && data.m_colors.Length > vertexIndex)
        {
            result = data.m_colors[vertexIndex];
        }
        else
        {
            result = new Color32(byte.MaxValue, byte.MaxValue, byte.MaxValue, byte.MaxValue);
        }
        Vector3 vector2;
        if (data.m_normals != null && data.m_normals.Length > vertexIndex)
        {
            vector2 = data.m_normals[vertexIndex];
        }
        else
        {
            vector2 = Vector3.up;
        }
        result.b = (byte)Mathf.Clamp(Mathf.RoundToInt(vOffset * 255f), 0, 255);
        if (nodeInfo.m_requireSurfaceMaps)
        {
            if (vector.y > -0.31f && vector2.y < 0.8f && vector.x > 0.01f && vector.x < 0.99f)
            {
                result.g = byte.MaxValue;
            }
            else
            {
                result.g = 0;
            }
            result.a = byte.MaxValue;
        }
        else
        {
            if (vector2.y > -0.5f)
            {
                result.g = byte.MaxValue;
            }
            else
            {
                result.g = 0;
            }
            result.a = 0;
        }
        return result;
    }

    /// <summary>
    /// Ray casts use the road's minimum height on both sides and 0 as the maximum.
    /// </summary>
    public override void GetRayCastHeights(ushort segmentID, ref NetSegment data, out float leftMin, out float rightMin, out float max)
    {
        leftMin = m_info.m_minHeight;
        rightMin = m_info.m_minHeight;
        max = 0f;
    }

    /// <summary>
    /// Roads without cars, roads that do not allow maintenance trucks, and highway-rules roads need
    /// no maintenance. A segment without an Info counts as needing it.
    /// </summary>
    public virtual bool NeedMaintanceSegment(ushort segmentID, ref NetSegment segment)
    {
        NetInfo info = segment.Info;
        if (info != null)
        {
            if ((info.m_vehicleTypes & VehicleInfo.VehicleType.Car) == 0)
            {
                return false;
            }
            if ((info.m_vehicleCategories & VehicleInfo.VehicleCategory.MaintenanceTruck) == 0)
            {
                return false;
            }
            if (m_highwayRules)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Applies the same test as NeedMaintanceSegment to the given segment; the node arguments are
    /// not consulted.
    /// </summary>
    public virtual bool NeedMaintanceNode(ushort nodeID, ref NetNode node, ushort segmentID, ref NetSegment segment)
    {
        NetInfo info = segment.Info;
        if (info != null)
        {
            if ((info.m_vehicleTypes & VehicleInfo.VehicleType.Car) == 0)
            {
                return false;
            }
            if ((info.m_vehicleCategories & VehicleInfo.VehicleCategory.MaintenanceTruck) == 0)
            {
                return false;
            }
            if (m_highwayRules)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Bends get the node's asymmetry flags, swapped between forward and backward when traffic is
    /// inverted.
    /// </summary>
    public override NetSegment.Flags GetBendFlags(ushort nodeID, ref NetNode nodeData)
    {
        NetSegment.Flags flags = NetSegment.Flags.Bend;
        if (Singleton<SimulationManager>.instance.m_metaData.m_invertTraffic == SimulationMetaData.MetaBool.True)
        {
            if ((nodeData.m_flags & NetNode.Flags.AsymForward) != 0)
            {
                flags |= NetSegment.Flags.AsymBackward;
            }
            if ((nodeData.m_flags & NetNode.Flags.AsymBackward) != 0)
            {
                flags |= NetSegment.Flags.AsymForward;
            }
        }
        else
        {
            if ((nodeData.m_flags & NetNode.Flags.AsymForward) != 0)
            {
                flags |= NetSegment.Flags.AsymForward;
            }
            if ((nodeData.m_flags & NetNode.Flags.AsymBackward) != 0)
            {
                flags |= NetSegment.Flags.AsymBackward;
            }
        }
        return flags;
    }

    public override string GetLocalizedTooltip()
    {
        string text = base.GetLocalizedTooltip();
        // Speed is shown as round(average lane speed * 10) * 5, so an average of 1.0 shows 50.
        text = TooltipHelper.Append(text, TooltipHelper.Format(LocaleFormatter.Speed, LocaleFormatter.FormatGeneric("AIINFO_SPEED", Mathf.RoundToInt(m_info.m_averageVehicleLaneSpeed * 10f) * 5)));
        return text;
    }

    public override float GetEndRadius()
    {
        // The end radius is the road's half width, capped at 8.
        return Mathf.Min(8f, m_info.m_halfWidth);
    }

    /// <summary>
    /// Draws one of 20 equally weighted cases. First names take 4, last names 8, combined first and
    /// last names 2, and district names 6.
    /// </summary>
    protected string GenerateStreetName(ref Randomizer r)
    {
        switch (r.Int32(20u))
        {
            case 0:
            case 1:
                {
                    uint num5 = Locale.Count("NAME_FEMALE_FIRST");
                    return Locale.Get("NAME_FEMALE_FIRST", r.Int32(num5));
                }
            case 2:
            case 3:
                {
                    uint num5 = Locale.Count("NAME_MALE_FIRST");
                    return Locale.Get("NAME_MALE_FIRST", r.Int32(num5));
                }
            case 4:
            case 5:
            case 6:
            case 7:
                {
                    uint num5 = Locale.Count("NAME_FEMALE_LAST");
                    string text2 = Locale.Get("NAME_FEMALE_LAST", r.Int32(num5));
                    // The placeholder is stripped from the last-name pattern so it stands alone.
                    return text2.Replace("{0}", string.Empty).Trim();
                }
            case 8:
            case 9:
            case 10:
            case 11:
                {
                    uint num5 = Locale.Count("NAME_MALE_LAST");
                    string text = Locale.Get("NAME_MALE_LAST", r.Int32(num5));
                    return text.Replace("{0}", string.Empty).Trim();
                }
            case 12:
                {
                    uint num = Locale.Count("NAME_FEMALE_FIRST");
                    uint num2 = Locale.Count("NAME_FEMALE_LAST");
                    string first = Locale.Get("NAME_FEMALE_FIRST", r.Int32(num));
                    string format = Locale.Get("NAME_FEMALE_LAST", r.Int32(num2));
                    // The first name fills the placeholder in the last-name pattern, in the same
                    // gender list.
                    return StringUtils.SafeFormat(format, first);
                }
            case 13:
                {
                    uint num = Locale.Count("NAME_MALE_FIRST");
                    uint num2 = Locale.Count("NAME_MALE_LAST");
                    string first = Locale.Get("NAME_MALE_FIRST", r.Int32(num));
                    string format = Locale.Get("NAME_MALE_LAST", r.Int32(num2));
                    return StringUtils.SafeFormat(format, first);
                }
            case 14:
            case 15:
            case 16:
            case 17:
            case 18:
            case 19:
                {
                    uint num5 = Locale.Count("DISTRICT_NAME");
                    return Locale.Get("DISTRICT_NAME", r.Int32(num5));
                }
            default:
                return string.Empty;
        }
    }
    public override bool IsHighway()
    {
        return m_highwayRules;
    }
}
