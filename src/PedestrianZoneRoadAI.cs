/*
 * Decides where bollards stand at nodes where a regular road meets pedestrian-zone roads, steps
 * their enter and exit states over time, and draws them as props. The road AI overrides hand
 * terrain masking, node state, connection and upgrade checks and activation to
 * PedestrianZoneRoadHelper, and always report this road as a pedestrian-zone road. UpdateBollards
 * builds a BollardData and stores it in the node's m_customData, which is the state the static
 * helpers share. RenderBollards builds that data on first use and tints the props with
 * GetBollardNodeState. GetStopOffset reads the same cached curve to find where a lane crosses the
 * bollard line, and BollardsSimulationStep writes the per-segment states that rendering later
 * reads.
 */
using ColossalFramework;
using ColossalFramework.Globalization;
using ColossalFramework.Math;
using ColossalFramework.Plugins;
using ColossalFramework.Threading;
using System;
using UnityEngine;

public class PedestrianZoneRoadAI : RoadAI
{
	/// <summary>
	/// The implicit values run from 0 to 3, so Enter | Exit equals Both. UpdateBollards builds the
	/// combined type by OR-ing the two flags onto Static (0).
	/// </summary>
	public enum BollardType
	{
		Static,
		Enter,
		Exit,
		Both
	}

	/// <summary>
	/// Cached bollard layout for one node: a curve across the mouth of the regular road plus
	/// parallel arrays of curve parameter, world position and type, each of length m_count.
	/// </summary>
	public struct BollardData
	{
		/// <summary>
		/// The regular road segment the bollards block; GetStopOffset and RenderBollards look its
		/// state up through this id.
		/// </summary>
		public ushort m_segment;

		public int m_count;

		public Bezier3 m_bezier;

		/// <summary>
		/// m_ts, m_bollardTypes and m_positions are indexed together, and SetT keeps m_ts and
		/// m_positions in step.
		/// </summary>
		public float[] m_ts;

		public BollardType[] m_bollardTypes;

		public Vector3[] m_positions;

		public PropInfo m_staticBollard;

		public PropInfo m_enterBollard;

		public PropInfo m_exitBollard;

		public PropInfo m_enterAndExitBollard;

		/// <summary>
		/// The prop set and spacing come from the given NetAI's GetBollards. The count is the curve
		/// length divided by the spacing, rounded up: length 9.3 with step 1 gives 10 bollards. A
		/// null NetAI or a false GetBollards result gives zero bollards and null props.
		/// </summary>
		public BollardData(ushort segment, Bezier3 bezier, float length, NetAI netAI)
		{
			float m_bollardStep;
			if (netAI != null && netAI.GetBollards(out m_staticBollard, out m_enterBollard, out m_exitBollard, out m_enterAndExitBollard, out m_bollardStep))
			{
				// A step of 0.1 or less yields no bollards, which also keeps a zero or negative
				// step out of the division.
				if (m_bollardStep > 0.1f)
				{
					m_count = Mathf.CeilToInt(length / m_bollardStep);
				}
				else
				{
					m_count = 0;
				}
			}
			else
			{
				m_count = 0;
				m_staticBollard = null;
				m_enterBollard = null;
				m_exitBollard = null;
				m_enterAndExitBollard = null;
			}
			m_segment = segment;
			m_bezier = bezier;
			// The arrays are always allocated, even with a count of zero, so loops over m_count
			// and array reads stay in bounds.
			m_ts = new float[m_count];
			m_positions = new Vector3[m_count];
			m_bollardTypes = new BollardType[m_count];
		}

		/// <summary>
		/// Clamps t into [0, 1] before caching the point, so an offset slightly outside the curve
		/// still lands on one of its ends. The index must be below m_count.
		/// </summary>
		public void SetT(int index, float t)
		{
			t = Mathf.Clamp01(t);
			m_ts[index] = t;
			m_positions[index] = m_bezier.Position(t);
		}

		/// <summary>
		/// Types are never reset from Static (0), only OR-ed. A bollard near no matching lane
		/// connection therefore keeps the static prop, and one near connections in both directions
		/// gets the combined prop.
		/// </summary>
		public PropInfo GetBollardProp(int i)
		{
			switch (m_bollardTypes[i])
			{
			case BollardType.Enter:
				return m_enterBollard;
			case BollardType.Exit:
				return m_exitBollard;
			case BollardType.Both:
				return m_enterAndExitBollard;
			case BollardType.Static:
				return m_staticBollard;
			default:
				return m_staticBollard;
			}
		}
	}

	/// <summary>
	/// These four props and the step are per-asset settings, and GetBollards hands them to
	/// BollardData.
	/// </summary>
	[CustomizableProperty("Static Bollard", "Properties")]
	public PropInfo m_staticBollard;

	[CustomizableProperty("Enter Bollard", "Properties")]
	public PropInfo m_enterBollard;

	[CustomizableProperty("Exit Bollard", "Properties")]
	public PropInfo m_exitBollard;

	[CustomizableProperty("Enter&Exit Bollard", "Properties")]
	public PropInfo m_enterAndExitBollard;

	/// <summary>
	/// Spacing between bollards along the node's bollard curve, in the same units as the curve
	/// length.
	/// </summary>
	[CustomizableProperty("Bollard Step", "Properties")]
	public float m_bollardStep = 1f;

	public override bool IsPedestrianZoneRoad()
	{
		return true;
	}

	/// <summary>
	/// Always succeeds. A null prop is still returned, and RenderBollards then skips bollards of
	/// that type.
	/// </summary>
	public override bool GetBollards(out PropInfo staticBollard, out PropInfo enterBollard, out PropInfo exitBollard, out PropInfo enterAndExitBollard, out float bollardStep)
	{
		staticBollard = m_staticBollard;
		enterBollard = m_enterBollard;
		exitBollard = m_exitBollard;
		enterAndExitBollard = m_enterAndExitBollard;
		bollardStep = m_bollardStep;
		return true;
	}

	/// <summary>
	/// The helper edits the ref parameters first, so the base mask is computed from the values it
	/// has already changed.
	/// </summary>
	public override bool NodeModifyMask(ushort nodeID, ref NetNode data, ushort segment1, ushort segment2, int index, ref TerrainModify.Surface surface, ref TerrainModify.Heights heights, ref TerrainModify.Edges edges, ref float leftT, ref float rightT, ref float leftY, ref float rightY)
	{
		PedestrianZoneRoadHelper.NodeModifyMask(nodeID, ref data, segment1, segment2, index, ref surface, ref heights, ref edges, ref leftT, ref rightT, ref leftY, ref rightY);
		return base.NodeModifyMask(nodeID, ref data, segment1, segment2, index, ref surface, ref heights, ref edges, ref leftT, ref rightT, ref leftY, ref rightY);
	}

	/// <summary>
	/// Pass 0 trims pavement edges at junction or transition ends, pass 1 draws all edges without
	/// PavementA, and any other index returns false.
	/// </summary>
	public override bool SegmentModifyMask(ushort segmentID, ref NetSegment data, int index, ref TerrainModify.Surface surface, ref TerrainModify.Heights heights, ref TerrainModify.Edges edges, ref float left, ref float right, ref float leftStartY, ref float rightStartY, ref float leftEndY, ref float rightEndY)
	{
		switch (index)
		{
		case 0:
		{
			NetManager instance = Singleton<NetManager>.instance;
			// The start node governs edge DA and the end node edge BC. Both nodes are checked
			// independently, so both edges can be cleared.
			if ((instance.m_nodes.m_buffer[data.m_startNode].m_flags & (NetNode.Flags.Junction | NetNode.Flags.Transition)) != 0)
			{
				PedestrianZoneRoadHelper.CountRoads(ref instance.m_nodes.m_buffer[data.m_startNode], segmentID, segmentID, out var pedestrianCount, out var otherCount);
				// The pavement edge at that end is dropped when no other pedestrian-zone road, or
				// two or more other roads, meet this segment at the junction.
				if (pedestrianCount == 0 || otherCount >= 2)
				{
					edges &= ~TerrainModify.Edges.DA;
				}
			}
			if ((instance.m_nodes.m_buffer[data.m_endNode].m_flags & (NetNode.Flags.Junction | NetNode.Flags.Transition)) != 0)
			{
				PedestrianZoneRoadHelper.CountRoads(ref instance.m_nodes.m_buffer[data.m_endNode], segmentID, segmentID, out var pedestrianCount2, out var otherCount2);
				if (pedestrianCount2 == 0 || otherCount2 >= 2)
				{
					edges &= ~TerrainModify.Edges.BC;
				}
			}
			return true;
		}
		// The second pass restores every edge and removes PavementA from the surface.
		case 1:
			edges = TerrainModify.Edges.All;
			surface &= ~TerrainModify.Surface.PavementA;
			return true;
		default:
			return false;
		}
	}

	public override void GetNodeState(ushort nodeID, ref NetNode nodeData, ushort segmentID, ref NetSegment segmentData, out NetNode.FlagsLong flags, out Color color)
	{
		PedestrianZoneRoadHelper.GetNodeState(nodeID, ref nodeData, segmentID, ref segmentData, out flags, out color);
	}

	/// <summary>
	/// Errors are OR-ed, so a failure from either the base check or the pedestrian-zone check
	/// blocks the connection.
	/// </summary>
	public override ToolBase.ToolErrors CanConnectTo(ushort nodeID, ushort segmentID, ulong[] segmentMask)
	{
		ToolBase.ToolErrors toolErrors = base.CanConnectTo(nodeID, segmentID, segmentMask);
		toolErrors |= PedestrianZoneRoadHelper.CanConnectTo(nodeID, segmentID);
		return toolErrors;
	}

	/// <summary>
	/// Errors are combined the same way as in CanConnectTo.
	/// </summary>
	public override ToolBase.ToolErrors CanUpgradeFrom(ushort segment)
	{
		ToolBase.ToolErrors toolErrors = base.CanUpgradeFrom(segment);
		toolErrors |= PedestrianZoneRoadHelper.CanUpgradeFrom(segment);
		return toolErrors;
	}

	/// <summary>
	/// Clamps the corner offset to at least 8. A configured 5 becomes 8, while 12 stays 12.
	/// </summary>
	public override float GetMinCornerOffset(ushort segmentID, ref NetSegment segmentData, ushort nodeID, ref NetNode nodeData)
	{
		return Mathf.Max(m_info.m_minCornerOffset, 8f);
	}

	public override bool NeedMaintanceSegment(ushort segmentID, ref NetSegment segment)
	{
		return false;
	}

	/// <summary>
	/// Requests node maintenance only for a pedestrian-street transition that is not a regular-road
	/// end and joins at least three segments. Segment maintenance is always refused.
	/// </summary>
	public override bool NeedMaintanceNode(ushort nodeID, ref NetNode node, ushort segmentID, ref NetSegment segment)
	{
		if ((node.flags & NetNode.FlagsLong.PedestrianStreetTransition) != 0 && (node.flags & NetNode.FlagsLong.RegularRoadEnd) == 0 && node.CountSegments() >= 3)
		{
			return true;
		}
		return false;
	}

	public override void ManualActivation(ushort segmentID, ref NetSegment data, NetInfo oldInfo)
	{
		PedestrianZoneRoadHelper.ManualActivation(segmentID, ref data, oldInfo);
	}

	/// <summary>
	/// Steps the enter and exit bollard state of every segment slot on the node. Each change passes
	/// through a transition state instead of jumping straight between Red and Green. vehicleExist
	/// is indexed by segment slot and may be null or shorter than the slot count.
	/// </summary>
	public static void BollardsSimulationStep(ushort nodeID, ref NetNode data, bool[] vehicleExist = null)
	{
		NetManager instance = Singleton<NetManager>.instance;
		uint currentFrameIndex = Singleton<SimulationManager>.instance.m_currentFrameIndex;
		for (int i = 0; i < 8; i++)
		{
			ushort segment = data.GetSegment(i);
			if (segment == 0)
			{
				continue;
			}
			bool isPedestrianZone = instance.m_segments.m_buffer[segment].Info.IsPedestrianZoneRoad();
			bool isRegularRoadEnd = (data.flags & NetNode.FlagsLong.RegularRoadEnd) != 0;
			// At a regular-road-end node only non-pedestrian segments are animated. At other nodes
			// only pedestrian-zone segments are. Every other segment is forced open.
			if (isPedestrianZone != isRegularRoadEnd)
			{
				// Both reads use the frame index 256 behind the current one. The first gives the
				// states currently in force, and the second gives whether entering and exiting are
				// allowed.
				RoadBaseAI.GetBollardState(nodeID, ref instance.m_segments.m_buffer[segment], currentFrameIndex - 256u, out var enterSegmentState, out var exitSegmentState);
				RoadBaseAI.GetBollardState(nodeID, ref instance.m_segments.m_buffer[segment], currentFrameIndex - 256u, out var enterState, out var exitState, out var enterAllowed, out var exitAllowed);
				// The target state is plain Green or Red from the allowed flags. The state values
				// returned by the second read are discarded.
				enterState = (!enterAllowed) ? RoadBaseAI.TrafficLightState.Red : RoadBaseAI.TrafficLightState.Green;
				exitState = (!exitAllowed) ? RoadBaseAI.TrafficLightState.Red : RoadBaseAI.TrafficLightState.Green;
				// With traffic lights, the vehicle light can only open the exit further. It opens
				// only when a vehicle is flagged in this slot, or when the light is turning red
				// and the exit would otherwise be Red.
				if ((data.m_flags & NetNode.Flags.TrafficLights) != 0)
				{
					RoadBaseAI.GetTrafficLightState(nodeID, ref instance.m_segments.m_buffer[segment], currentFrameIndex, out var vehicleLightState, out var _);
					switch (vehicleLightState)
					{
					case RoadBaseAI.TrafficLightState.Green:
						if (vehicleExist != null && i < vehicleExist.Length && vehicleExist[i])
						{
							exitState = RoadBaseAI.TrafficLightState.Green;
						}
						break;
					case RoadBaseAI.TrafficLightState.RedToGreen:
						if (vehicleExist != null && i < vehicleExist.Length && vehicleExist[i] && (exitState == RoadBaseAI.TrafficLightState.Red || exitState == RoadBaseAI.TrafficLightState.GreenToRed))
						{
							exitState = RoadBaseAI.TrafficLightState.RedToGreen;
						}
						break;
					case RoadBaseAI.TrafficLightState.GreenToRed:
						if (exitState == RoadBaseAI.TrafficLightState.Red)
						{
							exitState = RoadBaseAI.TrafficLightState.GreenToRed;
						}
						break;
					}
				}
				// Moves the target one step from the state in force. From Green, a Red target
				// becomes GreenToRed, and on the next step from GreenToRed it settles to Red. From
				// Red, a Green target becomes RedToGreen and then Green.
				switch (enterSegmentState)
				{
				case RoadBaseAI.TrafficLightState.Green:
					switch (enterState)
					{
					case RoadBaseAI.TrafficLightState.Red:
						enterState = RoadBaseAI.TrafficLightState.GreenToRed;
						break;
					case RoadBaseAI.TrafficLightState.RedToGreen:
						enterState = RoadBaseAI.TrafficLightState.Green;
						break;
					}
					break;
				case RoadBaseAI.TrafficLightState.GreenToRed:
					switch (enterState)
					{
					case RoadBaseAI.TrafficLightState.GreenToRed:
						enterState = RoadBaseAI.TrafficLightState.Red;
						break;
					case RoadBaseAI.TrafficLightState.RedToGreen:
						enterState = RoadBaseAI.TrafficLightState.Green;
						break;
					}
					break;
				case RoadBaseAI.TrafficLightState.Red:
					if (enterState == RoadBaseAI.TrafficLightState.Green)
					{
						enterState = RoadBaseAI.TrafficLightState.RedToGreen;
					}
					if (enterState == RoadBaseAI.TrafficLightState.GreenToRed)
					{
						enterState = RoadBaseAI.TrafficLightState.Red;
					}
					break;
				case RoadBaseAI.TrafficLightState.RedToGreen:
					switch (enterState)
					{
					case RoadBaseAI.TrafficLightState.RedToGreen:
						enterState = RoadBaseAI.TrafficLightState.Green;
						break;
					case RoadBaseAI.TrafficLightState.GreenToRed:
						enterState = RoadBaseAI.TrafficLightState.Red;
						break;
					}
					break;
				}
				// The exit state follows the same transition table as the enter state.
				switch (exitSegmentState)
				{
				case RoadBaseAI.TrafficLightState.Green:
					switch (exitState)
					{
					case RoadBaseAI.TrafficLightState.Red:
						exitState = RoadBaseAI.TrafficLightState.GreenToRed;
						break;
					case RoadBaseAI.TrafficLightState.RedToGreen:
						exitState = RoadBaseAI.TrafficLightState.Green;
						break;
					}
					break;
				case RoadBaseAI.TrafficLightState.GreenToRed:
					switch (exitState)
					{
					case RoadBaseAI.TrafficLightState.GreenToRed:
						exitState = RoadBaseAI.TrafficLightState.Red;
						break;
					case RoadBaseAI.TrafficLightState.RedToGreen:
						exitState = RoadBaseAI.TrafficLightState.Green;
						break;
					}
					break;
				case RoadBaseAI.TrafficLightState.Red:
					if (exitState == RoadBaseAI.TrafficLightState.Green)
					{
						exitState = RoadBaseAI.TrafficLightState.RedToGreen;
					}
					if (exitState == RoadBaseAI.TrafficLightState.GreenToRed)
					{
						exitState = RoadBaseAI.TrafficLightState.Red;
					}
					break;
				case RoadBaseAI.TrafficLightState.RedToGreen:
					switch (exitState)
					{
					case RoadBaseAI.TrafficLightState.RedToGreen:
						exitState = RoadBaseAI.TrafficLightState.Green;
						break;
					case RoadBaseAI.TrafficLightState.GreenToRed:
						exitState = RoadBaseAI.TrafficLightState.Red;
						break;
					}
					break;
				}
				// Written at the current frame index, so the next step that reads 256 frames back
				// sees this result as the state in force.
				RoadBaseAI.SetBollardState(nodeID, ref instance.m_segments.m_buffer[segment], currentFrameIndex, enterState, exitState, enter: false, exit: false);
			}
			else
			{
				RoadBaseAI.SetBollardState(nodeID, ref instance.m_segments.m_buffer[segment], currentFrameIndex, RoadBaseAI.TrafficLightState.Green, RoadBaseAI.TrafficLightState.Green, enter: false, exit: false);
			}
		}
	}

	/// <summary>
	/// Sets color only when the node has the PedestrianBollards flag; otherwise the caller's color
	/// is left unchanged. flags is never touched.
	/// </summary>
	public static void GetBollardNodeState(ushort nodeID, ref NetNode nodeData, ushort segmentID, ref NetSegment segmentData, ref NetNode.FlagsLong flags, ref Color color)
	{
		if ((nodeData.m_flags2 & NetNode.Flags2.PedestrianBollards) != 0)
		{
			uint frameIndex = Singleton<SimulationManager>.instance.m_referenceFrameIndex - 15;
			// Staggers the animation phase per node: nodeID 300 gives 76800 / 32768 = 2 frames of
			// offset.
			uint frameOffset = (uint)(nodeID << 8) / 32768u;
			// The phase is masked to 0..255 and drives the ramp of transition states.
			uint phase = ((frameIndex - frameOffset) & 0xFF);
			float phaseValue = phase;
			float enterValue = 0.5f;
			float exitValue = 0.5f;
			RoadBaseAI.GetBollardState(nodeID, ref segmentData, frameIndex - frameOffset, out var enterAllowed, out var exitAllowed);
			switch (enterAllowed)
			{
			case RoadBaseAI.TrafficLightState.Green:
				enterValue = 1f;
				break;
			case RoadBaseAI.TrafficLightState.GreenToRed:
				// Transitions ramp between 0.5 and 1 over phase 0..90 and hold after that. At
				// phase 45, GreenToRed gives 0.75. Red is not listed and keeps 0.5.
				enterValue = 1f - Mathf.Clamp(phaseValue / 180f, 0f, 0.5f);
				break;
			case RoadBaseAI.TrafficLightState.RedToGreen:
				enterValue = 0.5f + Mathf.Clamp(phaseValue / 180f, 0f, 0.5f);
				break;
			}
			switch (exitAllowed)
			{
			case RoadBaseAI.TrafficLightState.Green:
				exitValue = 1f;
				break;
			case RoadBaseAI.TrafficLightState.GreenToRed:
				exitValue = 1f - Mathf.Clamp(phaseValue / 180f, 0f, 0.5f);
				break;
			case RoadBaseAI.TrafficLightState.RedToGreen:
				exitValue = 0.5f + Mathf.Clamp(phaseValue / 180f, 0f, 0.5f);
				break;
			}
			// Enter goes into the blue channel and exit into alpha. Red and green are zero.
			color = new Color(0f, 0f, enterValue, exitValue).gamma;
		}
	}

	/// <summary>
	/// Rebuilds the node's bollard layout. It runs only for a node that joins at least two
	/// pedestrian-zone roads and at least one road-service segment, and it places the bollards
	/// across the first such road.
	/// </summary>
	public static void UpdateBollards(ushort nodeID, ref NetNode nodeData)
	{
		NetManager instance = Singleton<NetManager>.instance;
		ushort roadSegment = 0;
		int pedestrianCount = 0;
		NetInfo pedestrianInfo = null;
		// Keeps the first road-service, non-pedestrian segment and the info of the last
		// pedestrian-zone segment seen, whose AI supplies the props and spacing.
		for (int i = 0; i < 8; i++)
		{
			ushort segment = nodeData.GetSegment(i);
			if (segment != 0)
			{
				NetInfo info = instance.m_segments.m_buffer[segment].Info;
				if (info.IsPedestrianZoneRoad())
				{
					pedestrianInfo = info;
					pedestrianCount++;
				}
				else if (info.m_class.m_service == ItemClass.Service.Road && roadSegment == 0)
				{
					roadSegment = segment;
				}
			}
		}
		// When the node does not qualify, the cache is cleared, and RenderBollards and
		// GetStopOffset then skip it.
		if (roadSegment == 0 || pedestrianCount <= 1 || pedestrianInfo == null || pedestrianInfo.m_netAI == null)
		{
			nodeData.m_customData = null;
			return;
		}
		ushort leftSegment = instance.m_segments.m_buffer[roadSegment].GetLeftSegment(nodeID);
		ushort rightSegment = instance.m_segments.m_buffer[roadSegment].GetRightSegment(nodeID);
		// When the road has the same neighbour on both sides, the method returns without touching
		// m_customData, so any earlier layout stays.
		if (leftSegment == rightSegment)
		{
			return;
		}
		NetInfo roadInfo = instance.m_segments.m_buffer[roadSegment].Info;
		NetInfo leftInfo = instance.m_segments.m_buffer[leftSegment].Info;
		NetInfo rightInfo = instance.m_segments.m_buffer[rightSegment].Info;
		Bezier3 bezier = default(Bezier3);
		// The curve spans from the left neighbour's left corner to the right neighbour's right
		// corner at this node. Its inner control points come from the reversed corner directions.
		instance.m_segments.m_buffer[leftSegment].CalculateCorner(leftSegment, heightOffset: false, instance.m_segments.m_buffer[leftSegment].m_startNode == nodeID, leftSide: true, out bezier.a, out var leftTangent, out var _);
		instance.m_segments.m_buffer[rightSegment].CalculateCorner(rightSegment, heightOffset: false, instance.m_segments.m_buffer[rightSegment].m_startNode == nodeID, leftSide: false, out bezier.d, out var rightTangent, out var _);
		// Each end is pushed one unit sideways along the horizontal perpendicular of its corner
		// direction; (x, z) rotates to (z, -x) on the left and to (-z, x) on the right.
		bezier.a += new Vector3(leftTangent.z, 0f, 0f - leftTangent.x).normalized;
		bezier.d += new Vector3(0f - rightTangent.z, 0f, rightTangent.x).normalized;
		NetSegment.CalculateMiddlePoints(bezier.a, -leftTangent, bezier.d, -rightTangent, smoothStart: true, smoothEnd: true, out bezier.b, out bezier.c);
		instance.m_segments.m_buffer[roadSegment].CalculateCorner(roadSegment, heightOffset: false, instance.m_segments.m_buffer[roadSegment].m_startNode == nodeID, leftSide: true, out var leftCorner, out var leftCornerDirection, out var _);
		instance.m_segments.m_buffer[roadSegment].CalculateCorner(roadSegment, heightOffset: false, instance.m_segments.m_buffer[roadSegment].m_startNode == nodeID, leftSide: false, out var rightCorner, out var rightCornerDirection, out var _);
		Bezier2 curveXZ = Bezier2.XZ(bezier);
		float startT;
		float otherT;
		// The search ray reaches the road's end radius minus its pavement width, plus 5, so with
		// radius 8 and pavement 3 it is 10 long.
		float searchLength = Mathf.Max(roadInfo.m_netAI.GetEndRadius() - roadInfo.m_pavementWidth, 0f) + 5f;
		// Finds where the curve crosses a ray drawn back from the road's right corner. That
		// crossing is where the bollard row starts.
		bool startFound = curveXZ.Intersect(VectorUtils.XZ(rightCorner), VectorUtils.XZ(rightCorner - searchLength * rightCornerDirection), out startT, out otherT, 6);
		if (!startFound)
		{
			// When that ray misses, the search retries from a point one pavement width in from the
			// corner, with a ray 100 long.
			Vector3 startPoint = rightCorner + (leftCorner - rightCorner).normalized * roadInfo.m_pavementWidth;
			startFound = curveXZ.Intersect(VectorUtils.XZ(startPoint), VectorUtils.XZ(startPoint - 100f * rightCornerDirection), out startT, out otherT, 6);
		}
		bool endFound = curveXZ.Intersect(VectorUtils.XZ(leftCorner), VectorUtils.XZ(leftCorner - searchLength * leftCornerDirection), out var endT, out otherT, 6);
		if (!endFound)
		{
			Vector3 endPoint = leftCorner + (rightCorner - leftCorner).normalized * roadInfo.m_pavementWidth;
			endFound = curveXZ.Intersect(VectorUtils.XZ(endPoint), VectorUtils.XZ(endPoint - 100f * leftCornerDirection), out endT, out otherT, 6);
		}
		// A side whose search still fails keeps its original curve end (t of 0 or 1).
		bezier = bezier.Cut(startFound ? startT : 0f, endFound ? endT : 1f);
		Vector3 middle = bezier.Position(0.5f);
		// The length is approximated by two chords through the curve midpoint. It sets the count
		// only, not the positions.
		float length = Vector3.Distance(bezier.a, middle) + Vector3.Distance(middle, bezier.d);
		BollardData bollardData = new BollardData(roadSegment, bezier, length, pedestrianInfo.m_netAI);
		int count = bollardData.m_count;
		// Bollards sit at cell centres: count 4 gives step 0.25, offset 0.125, and t values 0.125,
		// 0.375, 0.625 and 0.875. With count 0 the loop does not run.
		float step = 1f / (float)count;
		float offset = (1f - step * (float)(count - 1)) * 0.5f;
		for (int j = 0; j < count; j++)
		{
			float bollardT = offset + step * (float)j;
			bollardData.SetT(j, bollardT);
		}
		// Each invert value XORs the segment's Invert flag with whether it starts at this node. It
		// decides whether lane directions are flipped so that all three segments are seen from the
		// node.
		bool roadInverted = (instance.m_segments.m_buffer[roadSegment].m_flags & NetSegment.Flags.Invert) != 0;
		bool roadStartsHere = instance.m_segments.m_buffer[roadSegment].m_startNode == nodeID;
		bool roadInvert = roadInverted != roadStartsHere;
		bool leftInverted = (instance.m_segments.m_buffer[leftSegment].m_flags & NetSegment.Flags.Invert) != 0;
		bool leftStartsHere = instance.m_segments.m_buffer[leftSegment].m_startNode == nodeID;
		bool leftInvert = leftInverted != leftStartsHere;
		bool rightInverted = (instance.m_segments.m_buffer[rightSegment].m_flags & NetSegment.Flags.Invert) != 0;
		bool rightStartsHere = instance.m_segments.m_buffer[rightSegment].m_startNode == nodeID;
		bool rightInvert = rightInverted != rightStartsHere;
		// Walks the road's lane list and its NetInfo lanes in step. The walk stops at whichever
		// ends first, so laneIndex always names the info of laneID.
		int laneIndex = 0;
		uint laneID = instance.m_segments.m_buffer[roadSegment].m_lanes;
		while (laneID != 0)
		{
			if (laneIndex >= roadInfo.m_lanes.Length)
			{
				break;
			}
			NetInfo.Lane lane = roadInfo.m_lanes[laneIndex];
			laneIndex++;
			// Only vehicle-carrying lanes for cars, trams or trolleybuses are considered, both
			// here and on the neighbours.
			if ((lane.m_laneType & (NetInfo.LaneType.Vehicle | NetInfo.LaneType.PublicTransport | NetInfo.LaneType.CargoVehicle | NetInfo.LaneType.TransportVehicle | NetInfo.LaneType.EvacuationTransport)) == 0)
			{
				laneID = instance.m_lanes.m_buffer[laneID].m_nextLane;
				continue;
			}
			if ((lane.m_vehicleType & (VehicleInfo.VehicleType.Car | VehicleInfo.VehicleType.Tram | VehicleInfo.VehicleType.Trolleybus)) == 0)
			{
				laneID = instance.m_lanes.m_buffer[laneID].m_nextLane;
				continue;
			}
			NetInfo.Direction laneDirection = (roadInvert ? NetInfo.InvertDirection(lane.m_finalDirection) : lane.m_finalDirection);
			Bezier3 laneBezier = instance.m_lanes.m_buffer[laneID].m_bezier;
			Vector3 laneEnd = (roadStartsHere ? laneBezier.a : laneBezier.d);
			// Points out of the segment at its node end (end minus adjacent control point), so the
			// connection curve leaves the lane heading into the junction.
			Vector3 laneEndDirection = (roadStartsHere ? (laneBezier.a - laneBezier.b) : (laneBezier.d - laneBezier.c)).normalized;
			int leftLaneIndex = 0;
			uint leftLaneID = instance.m_segments.m_buffer[leftSegment].m_lanes;
			while (leftLaneID != 0)
			{
				if (leftLaneIndex >= leftInfo.m_lanes.Length)
				{
					break;
				}
				NetInfo.Lane leftLane = leftInfo.m_lanes[leftLaneIndex];
				leftLaneIndex++;
				if ((leftLane.m_laneType & (NetInfo.LaneType.Vehicle | NetInfo.LaneType.PublicTransport | NetInfo.LaneType.CargoVehicle | NetInfo.LaneType.TransportVehicle | NetInfo.LaneType.EvacuationTransport)) == 0)
				{
					leftLaneID = instance.m_lanes.m_buffer[leftLaneID].m_nextLane;
					continue;
				}
				if ((leftLane.m_vehicleType & (VehicleInfo.VehicleType.Car | VehicleInfo.VehicleType.Tram | VehicleInfo.VehicleType.Trolleybus)) == 0)
				{
					leftLaneID = instance.m_lanes.m_buffer[leftLaneID].m_nextLane;
					continue;
				}
				if ((lane.m_vehicleType & leftLane.m_vehicleType) == 0)
				{
					leftLaneID = instance.m_lanes.m_buffer[leftLaneID].m_nextLane;
					continue;
				}
				// The emergency bit of either lane is added to both sides. Lanes then match when
				// they share a category or when either one carries emergency vehicles.
				VehicleInfo.VehicleCategory leftEmergency = (lane.vehicleCategory | leftLane.vehicleCategory) & VehicleInfo.VehicleCategory.Emergency;
				if (((lane.vehicleCategory | leftEmergency) & (leftLane.vehicleCategory | leftEmergency)) == 0)
				{
					leftLaneID = instance.m_lanes.m_buffer[leftLaneID].m_nextLane;
					continue;
				}
				// The neighbour's direction is taken opposite to the road's, so a shared bit means
				// traffic can pass from one lane to the other across the node.
				NetInfo.Direction leftLaneDirection = (leftInvert ? leftLane.m_finalDirection : NetInfo.InvertDirection(leftLane.m_finalDirection));
				if ((laneDirection & leftLaneDirection) == NetInfo.Direction.None)
				{
					leftLaneID = instance.m_lanes.m_buffer[leftLaneID].m_nextLane;
					continue;
				}
				Bezier3 leftLaneBezier = instance.m_lanes.m_buffer[leftLaneID].m_bezier;
				Vector3 leftLaneEnd = (leftStartsHere ? leftLaneBezier.a : leftLaneBezier.d);
				Vector3 leftLaneEndDirection = (leftStartsHere ? (leftLaneBezier.a - leftLaneBezier.b) : (leftLaneBezier.d - leftLaneBezier.c)).normalized;
				// The connection curve joins the road lane end to the neighbour lane end, and each
				// bollard is then tested against it.
				Bezier3 leftConnection = new Bezier3
				{
					a = laneEnd,
					d = leftLaneEnd
				};
				NetSegment.CalculateMiddlePoints(leftConnection.a, laneEndDirection, leftConnection.d, leftLaneEndDirection, smoothStart: true, smoothEnd: true, out leftConnection.b, out leftConnection.c);
				for (int k = 0; k < count; k++)
				{
					GetClosestPosition(leftConnection, bollardData.m_positions[k], out var closest, out var _);
					// Only bollards within 2 units of the connection (squared distance 4) take a
					// type from it. Farther ones are unchanged.
					if ((bollardData.m_positions[k] - closest).sqrMagnitude > 4f)
					{
						continue;
					}
					// A shared Forward bit marks the bollard Exit and a shared Backward bit marks
					// it Enter; both together give Both.
					if (((laneDirection & leftLaneDirection) & NetInfo.Direction.Forward) != 0)
					{
						bollardData.m_bollardTypes[k] |= BollardType.Exit;
					}
					if (((laneDirection & leftLaneDirection) & NetInfo.Direction.Backward) != 0)
					{
						bollardData.m_bollardTypes[k] |= BollardType.Enter;
					}
				}
				leftLaneID = instance.m_lanes.m_buffer[leftLaneID].m_nextLane;
			}
			// Right-neighbour lanes are matched by the same rules as the left, using the right
			// invert and corner data.
			int rightLaneIndex = 0;
			uint rightLaneID = instance.m_segments.m_buffer[rightSegment].m_lanes;
			while (rightLaneID != 0)
			{
				if (rightLaneIndex >= rightInfo.m_lanes.Length)
				{
					break;
				}
				NetInfo.Lane rightLane = rightInfo.m_lanes[rightLaneIndex];
				rightLaneIndex++;
				if ((rightLane.m_laneType & (NetInfo.LaneType.Vehicle | NetInfo.LaneType.PublicTransport | NetInfo.LaneType.CargoVehicle | NetInfo.LaneType.TransportVehicle | NetInfo.LaneType.EvacuationTransport)) == 0)
				{
					rightLaneID = instance.m_lanes.m_buffer[rightLaneID].m_nextLane;
					continue;
				}
				if ((rightLane.m_vehicleType & (VehicleInfo.VehicleType.Car | VehicleInfo.VehicleType.Tram | VehicleInfo.VehicleType.Trolleybus)) == 0)
				{
					rightLaneID = instance.m_lanes.m_buffer[rightLaneID].m_nextLane;
					continue;
				}
				if ((lane.m_vehicleType & rightLane.m_vehicleType) == 0)
				{
					rightLaneID = instance.m_lanes.m_buffer[rightLaneID].m_nextLane;
					continue;
				}
				VehicleInfo.VehicleCategory rightEmergency = (lane.vehicleCategory | rightLane.vehicleCategory) & VehicleInfo.VehicleCategory.Emergency;
				if (((lane.vehicleCategory | rightEmergency) & (rightLane.vehicleCategory | rightEmergency)) == 0)
				{
					rightLaneID = instance.m_lanes.m_buffer[rightLaneID].m_nextLane;
					continue;
				}
				NetInfo.Direction rightLaneDirection = (rightInvert ? rightLane.m_finalDirection : NetInfo.InvertDirection(rightLane.m_finalDirection));
				if ((laneDirection & rightLaneDirection) == NetInfo.Direction.None)
				{
					rightLaneID = instance.m_lanes.m_buffer[rightLaneID].m_nextLane;
					continue;
				}
				Bezier3 rightLaneBezier = instance.m_lanes.m_buffer[rightLaneID].m_bezier;
				Vector3 rightLaneEnd = (rightStartsHere ? rightLaneBezier.a : rightLaneBezier.d);
				Vector3 rightLaneEndDirection = (rightStartsHere ? (rightLaneBezier.a - rightLaneBezier.b) : (rightLaneBezier.d - rightLaneBezier.c)).normalized;
				Bezier3 rightConnection = new Bezier3
				{
					a = laneEnd,
					d = rightLaneEnd
				};
				NetSegment.CalculateMiddlePoints(rightConnection.a, laneEndDirection, rightConnection.d, rightLaneEndDirection, smoothStart: true, smoothEnd: true, out rightConnection.b, out rightConnection.c);
				for (int l = 0; l < count; l++)
				{
					GetClosestPosition(rightConnection, bollardData.m_positions[l], out var closest, out var _);
					if ((bollardData.m_positions[l] - closest).sqrMagnitude > 4f)
					{
						continue;
					}
					if (((laneDirection & rightLaneDirection) & NetInfo.Direction.Forward) != 0)
					{
						bollardData.m_bollardTypes[l] |= BollardType.Exit;
					}
					if (((laneDirection & rightLaneDirection) & NetInfo.Direction.Backward) != 0)
					{
						bollardData.m_bollardTypes[l] |= BollardType.Enter;
					}
				}
				rightLaneID = instance.m_lanes.m_buffer[rightLaneID].m_nextLane;
			}
			laneID = instance.m_lanes.m_buffer[laneID].m_nextLane;
		}
		// The struct is boxed into the node. Its arrays are references, so later unboxed copies
		// share the computed positions and types.
		nodeData.m_customData = bollardData;
	}

	/// <summary>
	/// Draws bollards only at regular-road-end nodes, building the layout lazily when the node has
	/// none cached.
	/// </summary>
	public static void RenderBollards(ushort nodeID, ref NetNode nodeData, RenderManager.CameraInfo cameraInfo)
	{
		if ((nodeData.flags & NetNode.FlagsLong.RegularRoadEnd) == 0)
		{
			return;
		}
		NetManager instance = Singleton<NetManager>.instance;
		// A node that does not qualify stays without BollardData after the rebuild attempt, so
		// nothing is drawn and the rebuild is tried again on the next call.
		if (!(nodeData.m_customData is BollardData))
		{
			UpdateBollards(nodeID, ref nodeData);
			if (!(nodeData.m_customData is BollardData))
			{
				return;
			}
		}
		BollardData bollardData = (BollardData)nodeData.m_customData;
		// Gray is the fallback tint. GetBollardNodeState replaces it only when the node has the
		// PedestrianBollards flag.
		Color color = Color.gray.gamma;
		NetNode.FlagsLong flags = NetNode.FlagsLong.None;
		GetBollardNodeState(nodeID, ref nodeData, bollardData.m_segment, ref instance.m_segments.m_buffer[bollardData.m_segment], ref flags, ref color);
		for (int i = 0; i < bollardData.m_count; i++)
		{
			PropInfo bollardProp = bollardData.GetBollardProp(i);
			if (bollardProp != null)
			{
				InstanceID id = new InstanceID
				{
					NetNode = nodeID
				};
				// Each prop is drawn at its cached position with scale 1 and angle 0, with fixed
				// height, and tied to this node's instance id.
				PropInstance.RenderInstance(cameraInfo, bollardProp, id, bollardData.m_positions[i], 1f, 0f, color, default(Vector4), fixedHeight: true);
			}
		}
	}

	/// <summary>
	/// Finds the point of the curve nearest to the given point in two stages. A coarse pass over 16
	/// chords comes first, then four halving refinement steps around the best parameter.
	/// </summary>
	private static void GetClosestPosition(Bezier3 bezier, Vector3 point, out Vector3 position, out float t)
	{
		float minDistance = 1E+11f;
		t = 0f;
		Vector3 previous = bezier.a;
		// u is the fraction along the chord, so a best match on chord i = 5 at u = 0.5 gives t =
		// (4 + 0.5) / 16 = 0.28125.
		for (int i = 1; i <= 16; i++)
		{
			Vector3 current = bezier.Position((float)i / 16f);
			float distance = Segment3.DistanceSqr(previous, current, point, out var u);
			if (distance < minDistance)
			{
				minDistance = distance;
				t = ((float)(i - 1) + u) / 16f;
			}
			previous = current;
		}
		// The step starts at 1/32 and halves each pass down to 1/256. t moves toward whichever
		// neighbouring chord is closer and stays clamped to [0, 1].
		float step = 2f / 64f;
		for (int j = 0; j < 4; j++)
		{
			Vector3 before = bezier.Position(Mathf.Max(0f, t - step));
			Vector3 middle = bezier.Position(t);
			Vector3 after = bezier.Position(Mathf.Min(1f, t + step));
			float u2;
			float distanceBefore = Segment3.DistanceSqr(before, middle, point, out u2);
			float u3;
			float distanceAfter = Segment3.DistanceSqr(middle, after, point, out u3);
			if (distanceBefore < distanceAfter)
			{
				t = Mathf.Max(0f, t - step * (1f - u2));
			}
			else
			{
				t = Mathf.Min(1f, t + step * u3);
			}
			step *= 0.5f;
		}
		position = bezier.Position(t);
	}

	/// <summary>
	/// Returns where along the given lane curve it crosses the bollard curve, scaled to 0..255. The
	/// result is 255 when the node has no layout, when neither path segment is the bollard road, or
	/// when the curves do not meet in plan view.
	/// </summary>
	public static byte GetStopOffset(ushort nodeID, ref NetNode nodeData, PathUnit.Position prevPos, uint prevLane, PathUnit.Position nextPosition, uint nextLane, Bezier3 bezier)
	{
		if (nodeData.m_customData is BollardData)
		{
			BollardData bollardData = (BollardData)nodeData.m_customData;
			if (prevPos.m_segment == bollardData.m_segment || nextPosition.m_segment == bollardData.m_segment)
			{
				Bezier2 bollardCurve = Bezier2.XZ(bollardData.m_bezier);
				Bezier2 laneCurve = Bezier2.XZ(bezier);
				if (laneCurve.Intersect(bollardCurve, out var t, out var _, 4))
				{
					// The cast truncates, so t = 0.5 gives 127.
					return (byte)(t * 255f);
				}
			}
		}
		return byte.MaxValue;
	}
}
