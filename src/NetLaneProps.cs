/*
 * Describes a set of prop or tree placements for a lane, each with flag rules and placement
 * parameters held in customizable fields. Node conditions are stored as two enum fields (Flags and
 * Flags2) for each rule on the start and end nodes. The four FlagsLong properties merge each pair
 * through NetNode.GetFlags and split a merged value back through NetNode.GetFlagParts. CheckFlags
 * reads those merged properties, so any change to the stored pairs is seen on the next check.
 */
using System;
using ColossalFramework.Globalization;
using UnityEngine;

[Serializable]
public class NetLaneProps : ScriptableObject
{
	[CustomizableProperty("Props")]
	public NetLaneProps.Prop[] m_props;

	public enum ColorMode
	{
		Default,
		StartState,
		EndState
	}

	[Serializable]
	public class Prop
	{
		[CustomizableProperty("Probability")]
		public int m_probability = 100;

		[BitMask, CustomizableProperty("Flags Required")]
		public NetLane.Flags m_flagsRequired;

		[BitMask, CustomizableProperty("Flags Forbidden")]
		public NetLane.Flags m_flagsForbidden;

		[BitMask, CustomizableProperty("Start Flags Required")]
		public NetNode.Flags m_startFlagsRequired;

		[BitMask, CustomizableProperty("Start Flags Required 2")]
		public NetNode.Flags2 m_startFlagsRequired2;

		[BitMask, CustomizableProperty("Start Flags Forbidden")]
		public NetNode.Flags m_startFlagsForbidden;

		[BitMask, CustomizableProperty("Start Flags Forbidden 2")]
		public NetNode.Flags2 m_startFlagsForbidden2;

		[BitMask, CustomizableProperty("End Flags Required")]
		public NetNode.Flags m_endFlagsRequired;

		[BitMask, CustomizableProperty("End Flags Required 2")]
		public NetNode.Flags2 m_endFlagsRequired2;

		[BitMask, CustomizableProperty("End Flags Forbidden")]
		public NetNode.Flags m_endFlagsForbidden;

		[BitMask, CustomizableProperty("End Flags Forbidden 2")]
		public NetNode.Flags2 m_endFlagsForbidden2;

		[CustomizableProperty("Color Mode")]
		public NetLaneProps.ColorMode m_colorMode;

		public PropInfo m_prop;

		public TreeInfo m_tree;

		[CustomizableProperty("Position")]
		public Vector3 m_position;

		[CustomizableProperty("Angle")]
		public float m_angle;

		[CustomizableProperty("Segment Offset")]
		public float m_segmentOffset;

		[CustomizableProperty("Repeat Distance")]
		public float m_repeatDistance;

		[CustomizableProperty("Min Length")]
		public float m_minLength;

		[CustomizableProperty("Corner Angle")]
		public float m_cornerAngle;

		[CustomizableProperty("Upgradable")]
		public bool m_upgradable;

		/// <summary>
		/// Marked NonSerialized, so this field and m_finalTree are not saved with the asset and
		/// start unset on load; nothing in this class assigns them.
		/// </summary>
		[NonSerialized]
		public PropInfo m_finalProp;

		[NonSerialized]
		public TreeInfo m_finalTree;

		/// <summary>
		/// Computed on each read from the two stored fields, and assigning writes both fields, so
		/// the property has no storage of its own; the other three properties follow the same
		/// pattern.
		/// </summary>
		public NetNode.FlagsLong startFlagsRequired
		{
			get
			{
				return NetNode.GetFlags(this.m_startFlagsRequired, this.m_startFlagsRequired2);
			}
			set
			{
				NetNode.GetFlagParts(value, out this.m_startFlagsRequired, out this.m_startFlagsRequired2);
			}
		}

		public NetNode.FlagsLong startFlagsForbidden
		{
			get
			{
				return NetNode.GetFlags(this.m_startFlagsForbidden, this.m_startFlagsForbidden2);
			}
			set
			{
				NetNode.GetFlagParts(value, out this.m_startFlagsForbidden, out this.m_startFlagsForbidden2);
			}
		}

		public NetNode.FlagsLong endFlagsRequired
		{
			get
			{
				return NetNode.GetFlags(this.m_endFlagsRequired, this.m_endFlagsRequired2);
			}
			set
			{
				NetNode.GetFlagParts(value, out this.m_endFlagsRequired, out this.m_endFlagsRequired2);
			}
		}

		public NetNode.FlagsLong endFlagsForbidden
		{
			get
			{
				return NetNode.GetFlags(this.m_endFlagsForbidden, this.m_endFlagsForbidden2);
			}
			set
			{
				NetNode.GetFlagParts(value, out this.m_endFlagsForbidden, out this.m_endFlagsForbidden2);
			}
		}

		/// <summary>
		/// Each test passes only when every required bit is set and no forbidden bit is set, and
		/// masks of zero accept any flags. Example: with required A and forbidden B, lane flags A|C
		/// give (A|B)&amp;(A|C) = A, a match, while flags A|B give A|B, which fails. A bit listed
		/// as both required and forbidden counts as required.
		/// </summary>
		public bool CheckFlags(NetLane.Flags laneFlags, NetNode.FlagsLong startFlags, NetNode.FlagsLong endFlags)
		{
			// Lane flags are checked first, then the start node, then the end node, returning
			// false at the first mismatch.
			if (((this.m_flagsRequired | this.m_flagsForbidden) & laneFlags) != this.m_flagsRequired)
			{
				return false;
			}
			if (((this.startFlagsRequired | this.startFlagsForbidden) & startFlags) != this.startFlagsRequired)
			{
				return false;
			}
			if (((this.endFlagsRequired | this.endFlagsForbidden) & endFlags) != this.endFlagsRequired)
			{
				return false;
			}
			return true;
		}
	}
}
