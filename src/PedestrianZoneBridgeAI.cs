/*
 * Makes a road bridge behave as a pedestrian-zone road: it reports itself as one, hands out its
 * configured bollard props, and shapes the terrain under its spans. Connection and upgrade checks
 * OR the helper's errors onto those from RoadBridgeAI. Node-state and activation handling go
 * entirely to PedestrianZoneRoadHelper. Terrain lowering is switched off for nodes and segments,
 * while NodeModifyMask and SegmentIterationModifyMask add pavement and levelling only near ends
 * that sit on the ground.
 */
using System;
using ColossalFramework;
using UnityEngine;

public class PedestrianZoneBridgeAI : RoadBridgeAI
{
	[CustomizableProperty("Static Bollard", "Properties")]
	public PropInfo m_staticBollard;

	[CustomizableProperty("Enter Bollard", "Properties")]
	public PropInfo m_enterBollard;

	[CustomizableProperty("Exit Bollard", "Properties")]
	public PropInfo m_exitBollard;

	[CustomizableProperty("Enter&Exit Bollard", "Properties")]
	public PropInfo m_enterAndExitBollard;

	[CustomizableProperty("Bollard Step", "Properties")]
	public float m_bollardStep = 1f;

	public override bool IsPedestrianZoneRoad()
	{
		return true;
	}

	/// <summary>
	/// Always returns true, so callers treat this network as having bollards; the out values are
	/// the inspector-set props, and any prop left unassigned comes back null.
	/// </summary>
	public override bool GetBollards(out PropInfo staticBollard, out PropInfo enterBollard, out PropInfo exitBollard, out PropInfo enterAndExitBollard, out float bollardStep)
	{
		staticBollard = this.m_staticBollard;
		enterBollard = this.m_enterBollard;
		exitBollard = this.m_exitBollard;
		enterAndExitBollard = this.m_enterAndExitBollard;
		bollardStep = this.m_bollardStep;
		return true;
	}

	public override bool NodeModifyMask(ushort nodeID, ref NetNode data, ushort segment1, ushort segment2, int index, ref TerrainModify.Surface surface, ref TerrainModify.Heights heights, ref TerrainModify.Edges edges, ref float leftT, ref float rightT, ref float leftY, ref float rightY)
	{
		// When both passed segments are the same and the node is on the ground, pavement is added
		// to the surface mask.
		if (segment1 == segment2 && (data.flags & NetNode.FlagsLong.OnGround) != NetNode.FlagsLong.None)
		{
			surface |= TerrainModify.Surface.PavementA;
		}
		if (this.m_info.m_lowerTerrain)
		{
			heights |= TerrainModify.Heights.PrimaryMax;
		}
		// The helper runs before the base call so that any cleared Clip bit and adjusted
		// leftT/rightT are what the base implementation sees.
		PedestrianZoneRoadHelper.NodeModifyMask(nodeID, ref data, segment1, segment2, index, ref surface, ref heights, ref edges, ref leftT, ref rightT, ref leftY, ref rightY);
		return base.NodeModifyMask(nodeID, ref data, segment1, segment2, index, ref surface, ref heights, ref edges, ref leftT, ref rightT, ref leftY, ref rightY);
	}

	public override bool SegmentIterationModifyMask(ushort segmentID, ref NetSegment data, int index, float startT, float endT, ref TerrainModify.Surface surface, ref TerrainModify.Heights heights)
	{
		// Only the first iteration shapes terrain; every other index reports false.
		if (index != 0)
		{
			return false;
		}
		NetManager instance = Singleton<NetManager>.instance;
		bool flag = (instance.m_nodes.m_buffer[(int)data.m_startNode].m_flags & NetNode.Flags.OnGround) != NetNode.Flags.None;
		bool flag2 = (instance.m_nodes.m_buffer[(int)data.m_endNode].m_flags & NetNode.Flags.OnGround) != NetNode.Flags.None;
		// Neither end is on the ground, so the span is fully elevated: no surface and no
		// levelling.
		if (!flag && !flag2)
		{
			surface = TerrainModify.Surface.None;
			heights &= ~TerrainModify.Heights.PrimaryLevel;
		}
		else if (flag)
		{
			// Start node grounded: pave the piece that begins at the node or ends within the first
			// 15% of the segment; only the piece touching the node (startT 0) is levelled.
			if (endT <= 0.15f || startT == 0f)
			{
				surface = TerrainModify.Surface.PavementA;
			}
			else
			{
				surface = TerrainModify.Surface.None;
			}
			if (startT == 0f)
			{
				heights |= TerrainModify.Heights.PrimaryLevel;
			}
			else
			{
				heights &= ~TerrainModify.Heights.PrimaryLevel;
			}
		}
		else if (flag2)
		{
			// Mirror of the start case: pave the piece that ends at the node or begins at 0.85 or
			// later, and level only the piece with endT 1.
			if (startT >= 0.85f || endT == 1f)
			{
				surface = TerrainModify.Surface.PavementA;
			}
			else
			{
				surface = TerrainModify.Surface.None;
			}
			if (endT == 1f)
			{
				heights |= TerrainModify.Heights.PrimaryLevel;
			}
			else
			{
				heights &= ~TerrainModify.Heights.PrimaryLevel;
			}
		}
		// Returns true even when both ends are elevated and the masks were cleared.
		return true;
	}

	public override void GetNodeState(ushort nodeID, ref NetNode nodeData, ushort segmentID, ref NetSegment segmentData, out NetNode.FlagsLong flags, out Color color)
	{
		PedestrianZoneRoadHelper.GetNodeState(nodeID, ref nodeData, segmentID, ref segmentData, out flags, out color);
	}

	public override ToolBase.ToolErrors CanConnectTo(ushort nodeID, ushort segmentID, ulong[] segmentMask)
	{
		ToolBase.ToolErrors toolErrors = base.CanConnectTo(nodeID, segmentID, segmentMask);
		toolErrors |= PedestrianZoneRoadHelper.CanConnectTo(nodeID, segmentID);
		return toolErrors;
	}

	public override ToolBase.ToolErrors CanUpgradeFrom(ushort segment)
	{
		ToolBase.ToolErrors toolErrors = base.CanUpgradeFrom(segment);
		toolErrors |= PedestrianZoneRoadHelper.CanUpgradeFrom(segment);
		return toolErrors;
	}

	public override float GetMinCornerOffset(ushort segmentID, ref NetSegment segmentData, ushort nodeID, ref NetNode nodeData)
	{
		// Corner offset never drops below 8; an info offset of 5 yields 8, one of 12 stays 12.
		return Mathf.Max(this.m_info.m_minCornerOffset, 8f);
	}

	public override bool GetNodeLowerTerrain()
	{
		return false;
	}

	public override bool GetSegmentLowerTerrain()
	{
		return false;
	}

	public override int GetMinSegmentTerrainParts()
	{
		// Asks for at least 16 terrain parts per segment; if split evenly, the pieces ending at
		// 0.0625 and 0.125 fall inside the 0.15 cut-off used above.
		return 16;
	}

	public override bool NeedMaintanceSegment(ushort segmentID, ref NetSegment segment)
	{
		return false;
	}

	public override bool NeedMaintanceNode(ushort nodeID, ref NetNode node, ushort segmentID, ref NetSegment segment)
	{
		// Only a pedestrian-street transition node that is not a regular road end and joins three
		// or more segments needs maintenance.
		return (node.flags & NetNode.FlagsLong.PedestrianStreetTransition) != NetNode.FlagsLong.None && (node.flags & NetNode.FlagsLong.RegularRoadEnd) == NetNode.FlagsLong.None && node.CountSegments() >= 3;
	}

	public override void ManualActivation(ushort segmentID, ref NetSegment data, NetInfo oldInfo)
	{
		PedestrianZoneRoadHelper.ManualActivation(segmentID, ref data, oldInfo);
	}
}
