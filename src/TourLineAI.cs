/*
 * Simulates tour lines: each segment's stored path is walked node by node to score how attractive
 * and how little-covered the places it passes are, and that score becomes the segment's
 * m_trafficBuffer. Tour coverage is handled two ways along the same walk: CheckPullValue adds a
 * TourCoverage resource around each node on every step, while PathCopied and ReleaseSegment push a
 * +100 or -100 change onto nearby buildings through ManualResourceChange. Node steps count the
 * on-tour citizens that target the node into the line's temporary passenger counts.
 */
using ColossalFramework;
using ColossalFramework.Math;
using System;
using UnityEngine;

public class TourLineAI : TransportLineAI
{
	/// <summary>
	/// Used both as the coverage falloff radius around path nodes and as the scale for step
	/// lengths; a value of zero or less turns the coverage changes off.
	/// </summary>
	public float m_tourRadius = 100f;

	public override void SimulationStep(ushort segmentID, ref NetSegment data)
	{
		base.SimulationStep(segmentID, ref data);
		// A failed path sets AccessFailed and zeroes the traffic buffer; a path still waiting sets
		// AccessFailed but keeps the last buffer; only a ready path is scored.
		if ((data.m_flags & NetSegment.Flags.PathFailed) != 0)
		{
			data.m_flags |= NetSegment.Flags.AccessFailed;
			data.m_trafficBuffer = 0;
		}
		else if ((data.m_flags & NetSegment.Flags.WaitingPath) != 0)
		{
			data.m_flags |= NetSegment.Flags.AccessFailed;
		}
		else
		{
			CheckPullValue(segmentID, ref data);
		}
	}

	public override void SimulationStep(ushort nodeID, ref NetNode data)
	{
		base.SimulationStep(nodeID, ref data);
		// frame & 0xFFF is the position in a 4096-frame cycle, so counting runs only on the last
		// 256 frames of each cycle (3840 to 4095).
		if ((Singleton<SimulationManager>.instance.m_currentFrameIndex & 0xFFF) < 3840)
		{
			return;
		}
		ushort transportLine = data.m_transportLine;
		if (transportLine != 0)
		{
			TransportManager transportManager = Singleton<TransportManager>.instance;
			CitizenManager citizenManager = Singleton<CitizenManager>.instance;
			ushort citizenInstance = data.m_targetCitizens;
			int count = 0;
			// The node's m_targetCitizens list is linked through m_nextTargetInstance; only
			// instances flagged OnTour that have a citizen are counted, once as tourist or
			// resident and once by age group.
			while (citizenInstance != 0)
			{
				if ((citizenManager.m_instances.m_buffer[citizenInstance].m_flags & CitizenInstance.Flags.OnTour) != 0)
				{
					uint citizen = citizenManager.m_instances.m_buffer[citizenInstance].m_citizen;
					if (citizen != 0)
					{
						if ((citizenManager.m_citizens.m_buffer[citizen].m_flags & Citizen.Flags.Tourist) != 0)
						{
							transportManager.m_lines.m_buffer[transportLine].m_passengers.m_touristPassengers.m_tempCount++;
						}
						else
						{
							transportManager.m_lines.m_buffer[transportLine].m_passengers.m_residentPassengers.m_tempCount++;
						}
						switch (Citizen.GetAgeGroup(citizenManager.m_citizens.m_buffer[citizen].Age))
						{
						case Citizen.AgeGroup.Child:
							transportManager.m_lines.m_buffer[transportLine].m_passengers.m_childPassengers.m_tempCount++;
							break;
						case Citizen.AgeGroup.Teen:
							transportManager.m_lines.m_buffer[transportLine].m_passengers.m_teenPassengers.m_tempCount++;
							break;
						case Citizen.AgeGroup.Young:
							transportManager.m_lines.m_buffer[transportLine].m_passengers.m_youngPassengers.m_tempCount++;
							break;
						case Citizen.AgeGroup.Adult:
							transportManager.m_lines.m_buffer[transportLine].m_passengers.m_adultPassengers.m_tempCount++;
							break;
						case Citizen.AgeGroup.Senior:
							transportManager.m_lines.m_buffer[transportLine].m_passengers.m_seniorPassengers.m_tempCount++;
							break;
						}
					}
				}
				citizenInstance = citizenManager.m_instances.m_buffer[citizenInstance].m_nextTargetInstance;
				// More than 65536 steps means the list is invalid, so it is logged and the walk
				// ends.
				if (++count > 65536)
				{
					CODebugBase<LogChannel>.Error(LogChannel.Core, "Invalid list detected!\n" + Environment.StackTrace);
					break;
				}
			}
		}
	}

	public override void PathCopied(ushort segmentID, ref NetSegment data)
	{
		// A newly copied path adds coverage with delta +100 along its route.
		TourCoverageChanged(segmentID, ref data, 100);
	}

	public override void ReleaseSegment(ushort segmentID, ref NetSegment data)
	{
		ushort transportLine = Singleton<NetManager>.instance.m_nodes.m_buffer[data.m_startNode].m_transportLine;
		// Coverage is withdrawn with -100 only when the start node belongs to a line not flagged
		// Temporary; the base release runs in either case.
		if (transportLine != 0 && (Singleton<TransportManager>.instance.m_lines.m_buffer[transportLine].m_flags & TransportLine.Flags.Temporary) == TransportLine.Flags.None)
		{
			TourCoverageChanged(segmentID, ref data, -100);
		}
		base.ReleaseSegment(segmentID, ref data);
	}

	private void TourCoverageChanged(ushort segmentID, ref NetSegment data, int delta)
	{
		PathManager pathManager = Singleton<PathManager>.instance;
		NetManager netManager = Singleton<NetManager>.instance;
		ImmaterialResourceManager resourceManager = Singleton<ImmaterialResourceManager>.instance;
		uint pathUnit = data.m_path;
		Vector3 position = netManager.m_nodes.m_buffer[data.m_startNode].m_position;
		// Path units are chained through m_nextPathUnit; for each position the end node of its
		// segment becomes the next point, and the step length is measured in XZ from the previous
		// point, starting at the segment's start node.
		while (pathUnit != 0)
		{
			int positionCount = pathManager.m_pathUnits.m_buffer[pathUnit].m_positionCount;
			for (int i = 0; i < positionCount; i++)
			{
				if (!pathManager.m_pathUnits.m_buffer[pathUnit].GetPosition(i, out var pathPosition))
				{
					// If a position cannot be read, the walk stops and the changes already applied
					// stay in place.
					return;
				}
				ushort endNode = netManager.m_segments.m_buffer[pathPosition.m_segment].m_endNode;
				Vector3 nodePosition = netManager.m_nodes.m_buffer[endNode].m_position;
				float distance = VectorUtils.LengthXZ(nodePosition - position);
				if (m_tourRadius > 0f)
				{
					// The change at each node grows with step length and is clamped to ±|delta|:
					// with radius 100 and delta 100, a 40-unit step gives 40 and a 250-unit step
					// gives 100.
					int coverageDelta = Mathf.Clamp(Mathf.RoundToInt(distance * (float)delta / m_tourRadius), -Mathf.Abs(delta), Mathf.Abs(delta));
					TourCoverageChanged(nodePosition, coverageDelta);
				}
				position = nodePosition;
			}
			pathUnit = pathManager.m_pathUnits.m_buffer[pathUnit].m_nextPathUnit;
		}
	}

	private void TourCoverageChanged(Vector3 position, int delta)
	{
		BuildingManager instance = Singleton<BuildingManager>.instance;
		// Scans each 64-unit grid cell that overlaps the square of side twice the radius around
		// the position, clamped to the 270-cell grid.
		int minX = Mathf.Max((int)((position.x - m_tourRadius) / 64f + 135f), 0);
		int minZ = Mathf.Max((int)((position.z - m_tourRadius) / 64f + 135f), 0);
		int maxX = Mathf.Min((int)((position.x + m_tourRadius) / 64f + 135f), 269);
		int maxZ = Mathf.Min((int)((position.z + m_tourRadius) / 64f + 135f), 269);
		for (int i = minZ; i <= maxZ; i++)
		{
			for (int j = minX; j <= maxX; j++)
			{
				ushort building = instance.m_buildingGrid[i * 270 + j];
				int count = 0;
				while (building != 0)
				{
					Vector3 buildingPosition = instance.m_buildings.m_buffer[building].m_position;
					// Strength falls linearly from the full radius at the centre to 0 at the edge;
					// with radius 100, delta 40 and a building 25 away, strength is 75 and the
					// building gets round(40 × 75 / 100) = 30.
					float strength = m_tourRadius - VectorUtils.LengthXZ(buildingPosition - position);
					if (strength > 0f)
					{
						int delta2 = Mathf.RoundToInt((float)delta * strength / m_tourRadius);
						BuildingInfo info = instance.m_buildings.m_buffer[building].Info;
						info.m_buildingAI.ManualResourceChange(building, ref instance.m_buildings.m_buffer[building], ImmaterialResourceManager.Resource.TourCoverage, delta2);
					}
					building = instance.m_buildings.m_buffer[building].m_nextGridBuilding;
					// After 49152 buildings in one cell, the list is treated as invalid and that
					// cell is abandoned.
					if (++count >= 49152)
					{
						CODebugBase<LogChannel>.Error(LogChannel.Core, "Invalid list detected!\n" + Environment.StackTrace);
						break;
					}
				}
			}
		}
	}

	private void CheckPullValue(ushort segmentID, ref NetSegment data)
	{
		PathManager pathManager = Singleton<PathManager>.instance;
		NetManager netManager = Singleton<NetManager>.instance;
		ImmaterialResourceManager resourceManager = Singleton<ImmaterialResourceManager>.instance;
		uint pathUnit = data.m_path;
		int pullValue = 0;
		Vector3 position = netManager.m_nodes.m_buffer[data.m_startNode].m_position;
		while (pathUnit != 0)
		{
			int positionCount = pathManager.m_pathUnits.m_buffer[pathUnit].m_positionCount;
			for (int i = 0; i < positionCount; i++)
			{
				if (!pathManager.m_pathUnits.m_buffer[pathUnit].GetPosition(i, out var pathPosition))
				{
					// An unreadable path position marks access as failed and leaves
					// m_trafficBuffer unchanged for this step.
					data.m_flags |= NetSegment.Flags.AccessFailed;
					return;
				}
				ushort endNode = netManager.m_segments.m_buffer[pathPosition.m_segment].m_endNode;
				Vector3 nodePosition = netManager.m_nodes.m_buffer[endNode].m_position;
				float distance = VectorUtils.LengthXZ(nodePosition - position);
				resourceManager.CheckLocalResource(ImmaterialResourceManager.Resource.Attractiveness, nodePosition, out var attractiveness);
				resourceManager.CheckLocalResource(ImmaterialResourceManager.Resource.TourCoverage, nodePosition, out var coverage);
				// Coverage above 100 divides attractiveness down: attractiveness 50 at coverage
				// 200 becomes 25, while coverage of 100 or less leaves it whole.
				attractiveness = attractiveness * 100 / Mathf.Max(100, coverage);
				// Each node adds its adjusted attractiveness weighted by the rounded step length,
				// so longer legs count for more.
				pullValue += attractiveness * Mathf.RoundToInt(distance);
				if (m_tourRadius > 0f)
				{
					// Each node also adds up to 100 TourCoverage around itself, in proportion to
					// the step length over the radius.
					int coverageAmount = Mathf.Min(100, Mathf.RoundToInt(distance * 100f / m_tourRadius));
					resourceManager.AddResource(ImmaterialResourceManager.Resource.TourCoverage, coverageAmount, nodePosition, m_tourRadius);
				}
				position = nodePosition;
			}
			pathUnit = pathManager.m_pathUnits.m_buffer[pathUnit].m_nextPathUnit;
		}
		// If AccessFailed was already set, the mask keeps the listed flags and drops AccessFailed,
		// so a fully readable walk clears the flag and the buffer is updated only on a later step.
		if ((data.m_flags & NetSegment.Flags.AccessFailed) != 0)
		{
			data.m_flags &= (NetSegment.Flags.Untouchable | NetSegment.Flags.Collapsed | NetSegment.Flags.Deleted | NetSegment.Flags.Original | NetSegment.Flags.Invert | NetSegment.Flags.Created | NetSegment.Flags.End | NetSegment.Flags.Bend | NetSegment.Flags.WaitingPath | NetSegment.Flags.PathFailed | NetSegment.Flags.PathLength | NetSegment.Flags.TrafficStart | NetSegment.Flags.TrafficEnd | NetSegment.Flags.HeavyBan | NetSegment.Flags.CarBan | NetSegment.Flags.CrossingStart | NetSegment.Flags.CrossingEnd | NetSegment.Flags.StopLeft | NetSegment.Flags.StopRight | NetSegment.Flags.StopLeft2 | NetSegment.Flags.StopRight2 | NetSegment.Flags.Flooded | NetSegment.Flags.AsymForward | NetSegment.Flags.AsymBackward | NetSegment.Flags.CustomName | NetSegment.Flags.YieldStart | NetSegment.Flags.YieldEnd | NetSegment.Flags.NameVisible1 | NetSegment.Flags.NameVisible2 | NetSegment.Flags.Blocked | NetSegment.Flags.BikeBan);
		}
		else
		{
			// The buffer is the pull value divided by 100, rounded to nearest and clamped to the
			// ushort range: a pull of 12,345 gives (12,345 + 50) / 100 = 123.
			data.m_trafficBuffer = (ushort)Mathf.Clamp((pullValue + 50) / 100, 0, 65535);
		}
	}
}
