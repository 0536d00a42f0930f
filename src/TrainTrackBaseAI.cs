using ColossalFramework;
using UnityEngine;

/// <summary>
/// The AI shared by train tracks; it also runs the lights of level crossings where a road meets
/// a track.
/// </summary>
public class TrainTrackBaseAI : PlayerNetAI
{
	/// <summary>
	/// The light colour of a level crossing as the road side sees it: green when the road may
	/// cross, red while a train is let through.
	/// </summary>
	public static void GetLevelCrossingNodeState(ushort nodeID, ref NetNode nodeData, ushort segmentID, ref NetSegment segmentData, ref NetNode.FlagsLong flags, ref Color color)
	{
		uint frame = Singleton<SimulationManager>.instance.m_referenceFrameIndex - 15u;
		uint offset = (uint)(nodeID << 8) / 32768u;
		RoadBaseAI.GetTrafficLightState(nodeID, ref segmentData, frame - offset, out RoadBaseAI.TrafficLightState vehicleLightState, out RoadBaseAI.TrafficLightState pedestrianLightState);
		color.a = 0.5f;
		switch (vehicleLightState)
		{
		case RoadBaseAI.TrafficLightState.Green:
			color.g = 1f;
			break;
		case RoadBaseAI.TrafficLightState.GreenToRed:
			color.r = 1f;
			break;
		default:
			color.g = 0f;
			break;
		}
	}

	/// <summary>
	/// When a train asked for the crossing in the last window, the tracks get green and the roads
	/// red; otherwise the roads get green and the tracks red. A side that changes goes through
	/// its amber state first.
	/// </summary>
	public static void LevelCrossingSimulationStep(ushort nodeID, ref NetNode data)
	{
		NetManager instance = Singleton<NetManager>.instance;
		uint frame = Singleton<SimulationManager>.instance.m_currentFrameIndex;
		bool trainComing = false;
		for (int i = 0; i < 8; i++)
		{
			ushort segment = data.GetSegment(i);
			if (segment != 0 && IsTrack(instance.m_segments.m_buffer[segment].Info))
			{
				RoadBaseAI.GetTrafficLightState(nodeID, ref instance.m_segments.m_buffer[segment], frame - 256, out RoadBaseAI.TrafficLightState _, out RoadBaseAI.TrafficLightState _, out bool vehicles, out bool _);
				trainComing |= vehicles;
			}
		}
		for (int j = 0; j < 8; j++)
		{
			ushort segment = data.GetSegment(j);
			if (segment == 0)
			{
				continue;
			}
			bool track = IsTrack(instance.m_segments.m_buffer[segment].Info);
			RoadBaseAI.GetTrafficLightState(nodeID, ref instance.m_segments.m_buffer[segment], frame - 256, out RoadBaseAI.TrafficLightState old, out RoadBaseAI.TrafficLightState _);
			bool open = track == trainComing;
			RoadBaseAI.TrafficLightState state;
			if (open)
			{
				state = (old == RoadBaseAI.TrafficLightState.Red) ? RoadBaseAI.TrafficLightState.RedToGreen : RoadBaseAI.TrafficLightState.Green;
			}
			else
			{
				state = (old == RoadBaseAI.TrafficLightState.Green) ? RoadBaseAI.TrafficLightState.GreenToRed : RoadBaseAI.TrafficLightState.Red;
			}
			RoadBaseAI.SetTrafficLightState(nodeID, ref instance.m_segments.m_buffer[segment], frame, state, state, false, false);
		}
	}

	private static bool IsTrack(NetInfo info)
	{
		return info != null && (info.m_vehicleTypes & VehicleInfo.VehicleType.Train) != 0;
	}
}
