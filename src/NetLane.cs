using System;
using ColossalFramework;
using ColossalFramework.Math;
using UnityEngine;

/// <summary>
/// One lane of a segment: its curve and length, its flags, and the chain to the segment's next
/// lane. Instances live in the NetManager lane buffer and are addressed by uint ID; 0 means none.
/// </summary>
public struct NetLane
{
	/// <summary>
	/// Stored in the ushort m_flags, so every value fits in 16 bits.
	/// </summary>
	[Flags]
	public enum Flags
	{
		None = 0,
		Created = 1,
		Deleted = 2,
		Inverted = 4,
		JoinedJunction = 8,
		Forward = 16,
		Left = 32,
		Right = 64,
		LeftRight = 96,
		Merge = 128,
		Stop = 256,
		Stop2 = 512,
		YieldStart = 1024,
		YieldEnd = 2048,
		StartOneWayLeft = 4096,
		StartOneWayRight = 8192,
		EndOneWayLeft = 16384,
		EndOneWayRight = 32768
	}

	public Bezier3 m_bezier;

	public float m_length;

	public uint m_nextLane;

	public ushort m_segment;

	public ushort m_flags;

	/// <summary>
	/// Head of the list of nodes placed on this lane, linked through NetNode.m_nextLaneNode.
	/// </summary>
	public ushort m_nodes;

	public byte m_firstTarget;

	public byte m_lastTarget;

	/// <summary>
	/// Measures the curve in 16 straight steps, stores and returns the length.
	/// </summary>
	public float UpdateLength()
	{
		float length = 0f;
		Vector3 previous = m_bezier.a;
		for (int i = 1; i <= 16; i++)
		{
			Vector3 point = m_bezier.Position(i / 16f);
			length += Vector3.Distance(previous, point);
			previous = point;
		}
		m_length = length;
		return length;
	}

	public Vector3 CalculatePosition(float laneOffset)
	{
		return m_bezier.Position(laneOffset);
	}

	/// <summary>
	/// The point on the lane nearest to the given one, and its offset along the lane (0..1):
	/// a coarse walk in 16 steps, then halving the step around the best one.
	/// </summary>
	public void GetClosestPosition(Vector3 point, out Vector3 position, out float laneOffset)
	{
		float best = 0f;
		float bestDistance = float.MaxValue;
		for (int i = 0; i <= 16; i++)
		{
			float t = i / 16f;
			float distance = (m_bezier.Position(t) - point).sqrMagnitude;
			if (distance < bestDistance)
			{
				bestDistance = distance;
				best = t;
			}
		}
		float step = 1f / 32f;
		for (int j = 0; j < 8; j++)
		{
			float lower = Mathf.Max(0f, best - step);
			float upper = Mathf.Min(1f, best + step);
			float lowerDistance = (m_bezier.Position(lower) - point).sqrMagnitude;
			float upperDistance = (m_bezier.Position(upper) - point).sqrMagnitude;
			if (lowerDistance < bestDistance)
			{
				bestDistance = lowerDistance;
				best = lower;
			}
			if (upperDistance < bestDistance)
			{
				bestDistance = upperDistance;
				best = upper;
			}
			step *= 0.5f;
		}
		position = m_bezier.Position(best);
		laneOffset = best;
	}

	// Where one placed copy of a lane prop stands, along the lane from its start (t) and across.
	private struct Placement
	{
		public Vector3 m_position;

		public float m_angle;

		public bool m_atStart;
	}

	// Each prop is placed once in the middle of the lane (moved by its segment offset), or, with
	// a repeat distance, at every step along the lane. On an inverted lane the positions run from
	// the other end and the sideways offset flips.
	private int GetPlacements(NetLaneProps.Prop prop, bool invert, Placement[] placements)
	{
		if (m_length < prop.m_minLength || m_length < 0.001f)
		{
			return 0;
		}
		int count = 1;
		if (prop.m_repeatDistance > 1f)
		{
			count = Mathf.Max(1, Mathf.FloorToInt((m_length + prop.m_repeatDistance * 0.5f) / prop.m_repeatDistance));
		}
		count = Mathf.Min(count, placements.Length);
		float side = invert ? -prop.m_position.x : prop.m_position.x;
		for (int i = 0; i < count; i++)
		{
			float t = (count == 1) ? (0.5f + (prop.m_segmentOffset * 0.5f)) : ((i + 0.5f) / count);
			t = Mathf.Clamp01(t + prop.m_position.z / m_length);
			if (invert)
			{
				t = 1f - t;
			}
			Vector3 position = m_bezier.Position(t);
			Vector3 direction = VectorUtils.NormalizeXZ(m_bezier.Tangent(t));
			if (invert)
			{
				direction = -direction;
			}
			position += new Vector3(direction.z, 0f, -direction.x) * side;
			position.y += prop.m_position.y;
			placements[i].m_position = position;
			placements[i].m_angle = Mathf.Atan2(direction.z, direction.x) + prop.m_angle * 0.017453292f;
			placements[i].m_atStart = (t < 0.5f) != invert;
		}
		return count;
	}

	[ThreadStatic]
	private static Placement[] s_placements;

	private static Placement[] placementBuffer => s_placements ?? (s_placements = new Placement[256]);

	/// <summary>
	/// Caches the ground height under each prop of the lane in the segment's render data, so
	/// that pieces drawn only through their lanes set their props on the ground without sampling
	/// the terrain every frame.
	/// </summary>
	public void RefreshInstance(ushort segmentID, uint laneID, NetInfo.Lane laneInfo, float startAngle, float endAngle, bool invert, ref RenderManager.Instance data, ref int propIndex)
	{
		NetLaneProps laneProps = laneInfo.m_laneProps;
		if (laneProps == null || laneProps.m_props == null)
		{
			return;
		}
		bool reverse = invert != ((laneInfo.m_finalDirection & NetInfo.Direction.Both) == NetInfo.Direction.Backward);
		Placement[] placements = placementBuffer;
		for (int i = 0; i < laneProps.m_props.Length; i++)
		{
			int count = GetPlacements(laneProps.m_props[i], reverse, placements);
			for (int j = 0; j < count; j++)
			{
				float height = Singleton<TerrainManager>.instance.SampleDetailHeight(placements[j].m_position);
				data.m_extraData.SetUShort(propIndex++, (ushort)Mathf.Clamp(Mathf.RoundToInt(height * 64f), 0, 65535));
			}
		}
	}

	/// <summary>
	/// Draws the lane's props and trees whose flags match the lane and its end nodes. With
	/// propIndex 0 or more the cached ground heights of RefreshInstance are used.
	/// </summary>
	public void RenderInstance(RenderManager.CameraInfo cameraInfo, ushort segmentID, uint laneID, NetInfo.Lane laneInfo, NetNode.FlagsLong startFlags, NetNode.FlagsLong endFlags, Color startColor, Color endColor, float startAngle, float endAngle, bool invert, int layerMask, Vector4 objectIndex1, Vector4 objectIndex2, ref RenderManager.Instance data, ref int propIndex)
	{
		NetLaneProps laneProps = laneInfo.m_laneProps;
		if (laneProps == null || laneProps.m_props == null)
		{
			return;
		}
		bool reverse = invert != ((laneInfo.m_finalDirection & NetInfo.Direction.Both) == NetInfo.Direction.Backward);
		NetNode.FlagsLong laneStartFlags = reverse ? endFlags : startFlags;
		NetNode.FlagsLong laneEndFlags = reverse ? startFlags : endFlags;
		Placement[] placements = placementBuffer;
		for (int i = 0; i < laneProps.m_props.Length; i++)
		{
			NetLaneProps.Prop prop = laneProps.m_props[i];
			int count = GetPlacements(prop, reverse, placements);
			bool show = prop.CheckFlags((Flags)m_flags, laneStartFlags, laneEndFlags);
			Randomizer randomizer = new Randomizer((int)laneID + i);
			for (int j = 0; j < count; j++)
			{
				Vector3 position = placements[j].m_position;
				if (propIndex >= 0)
				{
					position.y = data.m_extraData.GetUShort(propIndex++) * 0.015625f + prop.m_position.y;
				}
				if (!show || randomizer.Int32(100u) >= prop.m_probability)
				{
					continue;
				}
				Vector4 objectIndex = placements[j].m_atStart ? objectIndex1 : objectIndex2;
				float angle = placements[j].m_angle + prop.m_cornerAngle * (placements[j].m_atStart ? startAngle : endAngle);
				if (prop.m_finalProp != null)
				{
					PropInfo variation = prop.m_finalProp.GetVariation(ref randomizer);
					if ((layerMask & (1 << variation.m_prefabDataLayer)) != 0)
					{
						Color color = (prop.m_colorMode == NetLaneProps.ColorMode.StartState) ? startColor : ((prop.m_colorMode == NetLaneProps.ColorMode.EndState) ? endColor : Color.white);
						InstanceID id = default(InstanceID);
						id.NetSegment = segmentID;
						PropInstance.RenderInstance(cameraInfo, variation, id, position, 1f, angle, color, objectIndex, true);
					}
				}
				if (prop.m_finalTree != null)
				{
					TreeInfo variation = prop.m_finalTree.GetVariation(ref randomizer);
					if ((layerMask & (1 << variation.m_prefabDataLayer)) != 0)
					{
						TreeInstance.RenderInstance(cameraInfo, variation, position, 1f, 1f, objectIndex);
					}
				}
			}
		}
	}

	/// <summary>
	/// A collapsed lane keeps only its trees; its props are gone with the road.
	/// </summary>
	public void RenderDestroyedInstance(RenderManager.CameraInfo cameraInfo, ushort segmentID, uint laneID, NetInfo netInfo, NetInfo.Lane laneInfo, NetNode.FlagsLong startFlags, NetNode.FlagsLong endFlags, Color startColor, Color endColor, float startAngle, float endAngle, bool invert, int layerMask, Vector4 objectIndex1, Vector4 objectIndex2, ref RenderManager.Instance data, ref int propIndex)
	{
		NetLaneProps laneProps = laneInfo.m_laneProps;
		if (laneProps == null || laneProps.m_props == null)
		{
			return;
		}
		bool reverse = invert != ((laneInfo.m_finalDirection & NetInfo.Direction.Both) == NetInfo.Direction.Backward);
		Placement[] placements = placementBuffer;
		for (int i = 0; i < laneProps.m_props.Length; i++)
		{
			NetLaneProps.Prop prop = laneProps.m_props[i];
			int count = GetPlacements(prop, reverse, placements);
			Randomizer randomizer = new Randomizer((int)laneID + i);
			for (int j = 0; j < count; j++)
			{
				Vector3 position = placements[j].m_position;
				if (propIndex >= 0)
				{
					position.y = data.m_extraData.GetUShort(propIndex++) * 0.015625f + prop.m_position.y;
				}
				if (prop.m_finalTree == null || randomizer.Int32(100u) >= prop.m_probability)
				{
					continue;
				}
				TreeInfo variation = prop.m_finalTree.GetVariation(ref randomizer);
				if ((layerMask & (1 << variation.m_prefabDataLayer)) != 0)
				{
					TreeInstance.RenderInstance(cameraInfo, variation, position, 1f, 1f, placements[j].m_atStart ? objectIndex1 : objectIndex2);
				}
			}
		}
	}

	/// <summary>
	/// Lane props are drawn one by one, so a lane adds no vertices to the group mesh; laneResult
	/// tells whether any of its props shows (the group is then made for lane-only pieces). False
	/// as nothing is added.
	/// </summary>
	public bool CalculateGroupData(ushort segmentID, uint laneID, NetInfo.Lane laneInfo, bool destroyed, NetNode.FlagsLong startFlags, NetNode.FlagsLong endFlags, bool invert, int layer, ref int vertexCount, ref int triangleCount, ref int objectCount, ref RenderGroup.VertexArrays vertexArrays, ref bool laneResult)
	{
		NetLaneProps laneProps = laneInfo.m_laneProps;
		if (destroyed || laneProps == null || laneProps.m_props == null)
		{
			return false;
		}
		bool reverse = invert != ((laneInfo.m_finalDirection & NetInfo.Direction.Both) == NetInfo.Direction.Backward);
		for (int i = 0; i < laneProps.m_props.Length; i++)
		{
			NetLaneProps.Prop prop = laneProps.m_props[i];
			if ((prop.m_finalProp != null || prop.m_finalTree != null) && m_length >= prop.m_minLength && prop.CheckFlags((Flags)m_flags, reverse ? endFlags : startFlags, reverse ? startFlags : endFlags))
			{
				laneResult = true;
			}
		}
		return false;
	}

	/// <summary>
	/// Widens the group's bounds to the lane's props, so the group is kept while they can be
	/// seen.
	/// </summary>
	public void PopulateGroupData(ushort segmentID, uint laneID, NetInfo.Lane laneInfo, bool destroyed, NetNode.FlagsLong startFlags, NetNode.FlagsLong endFlags, float startAngle, float endAngle, bool invert, bool terrainHeight, int layer, ref int vertexIndex, ref int triangleIndex, Vector3 groupPosition, RenderGroup.MeshData data, ref Vector3 min, ref Vector3 max, ref float maxRenderDistance, ref float maxInstanceDistance, ref bool hasProps)
	{
		NetLaneProps laneProps = laneInfo.m_laneProps;
		if (destroyed || laneProps == null || laneProps.m_props == null)
		{
			return;
		}
		bool reverse = invert != ((laneInfo.m_finalDirection & NetInfo.Direction.Both) == NetInfo.Direction.Backward);
		Placement[] placements = placementBuffer;
		for (int i = 0; i < laneProps.m_props.Length; i++)
		{
			NetLaneProps.Prop prop = laneProps.m_props[i];
			if ((prop.m_finalProp == null && prop.m_finalTree == null) || !prop.CheckFlags((Flags)m_flags, reverse ? endFlags : startFlags, reverse ? startFlags : endFlags))
			{
				continue;
			}
			int count = GetPlacements(prop, reverse, placements);
			for (int j = 0; j < count; j++)
			{
				Vector3 position = placements[j].m_position - groupPosition;
				min = Vector3.Min(min, position);
				max = Vector3.Max(max, position);
				hasProps = true;
			}
		}
	}
}
