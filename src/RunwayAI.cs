/*
 * Network behaviour for segments and nodes that link to aircraft path lanes: it colours them in
 * the info views, simulates their traffic, noise and wetness, and chains their end nodes to a
 * plane lane. Created and loaded segments go into NetManager's service segment list, which is the
 * list UpdateLaneConnection searches, and are taken out again on release. Each segment simulation
 * step turns the traffic and noise buffers into densities, and that noise density then drives
 * pollution output and the noise view. Each end node records one lane in m_lane, and the nodes
 * sharing a lane form a singly linked list through m_nextLaneNode, with its head kept in the
 * lane's m_nodes.
 */
using System;
using ColossalFramework;
using ColossalFramework.Globalization;
using ColossalFramework.Math;
using ColossalFramework.Plugins;
using ColossalFramework.UI;
using ICities;
using UnityEngine;

public class RunwayAI : PlayerNetAI
{
		private static bool m_checkAirportBuildingReqs;

		/// <summary>
		/// Base noise strength, scaled by a density-dependent factor in the colour and simulation
		/// code; zero turns off noise output for both segments and nodes.
		/// </summary>
		public int m_noiseAccumulation = 10;

		/// <summary>
		/// Radius of each noise emission, and also the spacing that sets how many emission points
		/// fit along a segment.
		/// </summary>
		public float m_noiseRadius = 40f;

		public RunwayAI ()
		{
		}

		public override Color GetColor (ushort segmentID, ref NetSegment data, InfoManager.InfoMode infoMode, InfoManager.SubInfoMode subInfoMode)
		{
				switch (infoMode) {
						case InfoManager.InfoMode.None:
								Color result = this.m_info.m_color;
								// Alpha is (255 - wetness)/255, so a dry segment (0) is fully
								// opaque and a soaked one (255) fully transparent.
								result.a = (255 - (int)data.m_wetness) * 0.003921569f;
								return result;
						case InfoManager.InfoMode.NoisePollution:
								// Parabola peaking at density 100: density 100 gives 100, 50 gives
								// 75, 0 gives 0; with m_noiseAccumulation 10 and density 50 this
								// gives 10*75/100 = 7, shown as 8.75.
								int noiseFactor = 100 - (((int)data.m_noiseDensity) - 100) * (((int)data.m_noiseDensity) - 100) / 100;
								int accumulation = this.m_noiseAccumulation * noiseFactor / 100;
								return CommonBuildingAI.GetNoisePollutionColor((float)accumulation * 1.25f);
						case InfoManager.InfoMode.Destruction:
								if ((data.m_flags & NetSegment.Flags.Collapsed) != (NetSegment.Flags)0) {
										return Singleton<InfoManager>.instance.m_properties.m_modeProperties [(int)infoMode].m_negativeColor;
								}

								return Singleton<InfoManager>.instance.m_properties.m_neutralColor;
				}
				return base.GetColor (segmentID, ref data, infoMode, subInfoMode);
		}

		public override Color GetColor (ushort nodeID, ref NetNode data, InfoManager.InfoMode infoMode, InfoManager.SubInfoMode subInfoMode)
		{
				switch (infoMode) {
						case InfoManager.InfoMode.None:
								// The node takes the average wetness of its connected segments
								// over all eight slots; with none connected it stays 0 and draws
								// opaque.
								int wetness = 0;
								NetManager instance = Singleton<NetManager>.instance;
								int segmentCount = 0;
								for (int i = 0; i < 8; i++) {
										ushort segment = data.GetSegment (i);
										if (segment != 0) {
												wetness += (int)instance.m_segments.m_buffer [(int)segment].m_wetness;
												segmentCount++;
										}
								}
								if (segmentCount != 0) {
										wetness /= segmentCount;
								}
								Color result = this.m_info.m_color;
								result.a = (255 - wetness) * 0.003921569f;
								return result;
						case InfoManager.InfoMode.NoisePollution:
								int noiseDensity = 0;
								// With zero accumulation the average is skipped; density 0 then
								// gives factor 0 and a colour for 0 noise.
								if (this.m_noiseAccumulation != 0) {
										NetManager instance2 = Singleton<NetManager>.instance;
										int noiseSegmentCount = 0;
										for (int j = 0; j < 8; j++) {
												ushort segment2 = data.GetSegment (j);
												if (segment2 != 0) {
														noiseDensity += (int)instance2.m_segments.m_buffer [(int)segment2].m_noiseDensity;
														noiseSegmentCount++;
												}
										}
										if (noiseSegmentCount != 0) {
												noiseDensity /= noiseSegmentCount;
										}
								}
								int noiseFactor = 100 - (noiseDensity - 100) * (noiseDensity - 100) / 100;
								int accumulation = this.m_noiseAccumulation * noiseFactor / 100;
								return CommonBuildingAI.GetNoisePollutionColor((float)accumulation * 1.25f);
						case InfoManager.InfoMode.Destruction:
								{
										NetManager instance3 = Singleton<NetManager>.instance;
										bool collapsed = false;
										// A single collapsed segment among the eight slots is
										// enough to mark the node as collapsed.
										for (int k = 0; k < 8; k++) {
												ushort segment3 = data.GetSegment (k);
												if (segment3 != 0 && (instance3.m_segments.m_buffer [(int)segment3].m_flags & NetSegment.Flags.Collapsed) != (NetSegment.Flags)0) {
														collapsed = true;
												}
										}
										if (collapsed) {
												return Singleton<InfoManager>.instance.m_properties.m_modeProperties [(int)infoMode].m_negativeColor;
										}

										return Singleton<InfoManager>.instance.m_properties.m_neutralColor;
								}
				}
				return base.GetColor (nodeID, ref data, infoMode, subInfoMode);
		}

		public override void CreateSegment (ushort segmentID, ref NetSegment data)
		{
				base.CreateSegment (segmentID, ref data);
				// Registering here puts the segment in the list that UpdateLaneConnection scans
				// for the nearest aircraft path.
				Singleton<NetManager>.instance.AddServiceSegment (segmentID, this.m_info.m_class.m_service, this.m_info.m_class.m_subService);
				Singleton<DistrictManager>.instance.RefreshAirportBuildingRequirements ();
		}

		/// <summary>
		/// Loaded segments are registered the same way as new ones; data saved before version
		/// 114012 also runs UpdateSegment so the End flag is set.
		/// </summary>
		public override void SegmentLoaded (ushort segmentID, ref NetSegment data, uint version)
		{
				base.SegmentLoaded (segmentID, ref data, version);
				Singleton<NetManager>.instance.AddServiceSegment (segmentID, this.m_info.m_class.m_service, this.m_info.m_class.m_subService);
				if (version < 114012u) {
						this.UpdateSegment (segmentID, ref data);
				}
		}

		public override void ReleaseSegment (ushort segmentID, ref NetSegment data)
		{
				// Unregistered before the base release so later lane searches cannot find a
				// released segment.
				Singleton<NetManager>.instance.RemoveServiceSegment (segmentID, this.m_info.m_class.m_service, this.m_info.m_class.m_subService);
				base.ReleaseSegment (segmentID, ref data);
				Singleton<DistrictManager>.instance.RefreshAirportBuildingRequirements ();
		}

		public override float GetNodeInfoPriority (ushort segmentID, ref NetSegment data)
		{
				// Half width plus 1000, so a wider segment still ranks above a narrower one of
				// this kind, and both sit above any priority below 1000.
				return this.m_info.m_halfWidth + 1000f;
		}

		public override bool DisplayTempSegment ()
		{
				return false;
		}

		public override void UpdateNodeFlags (ushort nodeID, ref NetNode data)
		{
				base.UpdateNodeFlags (nodeID, ref data);
				// The mask leaves out Transition, so that flag is worked out again on every call:
				// it is set only when some connected segment's info creates pavement.
				NetNode.Flags flags = data.m_flags & (NetNode.Flags.CustomTrafficLights|NetNode.Flags.AsymBackward|NetNode.Flags.AsymForward|NetNode.Flags.DisableOnlyMiddle|NetNode.Flags.Collapsed|NetNode.Flags.Electricity|NetNode.Flags.Heating|NetNode.Flags.OneWayIn|NetNode.Flags.TrafficLights|NetNode.Flags.OneWayOut|NetNode.Flags.LevelCrossing|NetNode.Flags.Underground|NetNode.Flags.ForbidLaneConnection|NetNode.Flags.Sewage|NetNode.Flags.Water|NetNode.Flags.Ambiguous|NetNode.Flags.OnGround|NetNode.Flags.Fixed|NetNode.Flags.Double|NetNode.Flags.Temporary|NetNode.Flags.Outside|NetNode.Flags.Untouchable|NetNode.Flags.Moveable|NetNode.Flags.Junction|NetNode.Flags.Bend|NetNode.Flags.Middle|NetNode.Flags.End|NetNode.Flags.Disabled|NetNode.Flags.Original|NetNode.Flags.Deleted|NetNode.Flags.Created);
				NetManager instance = Singleton<NetManager>.instance;
				for (int i = 0; i < 8; i++) {
						ushort segment = data.GetSegment (i);
						if (segment != 0) {
								NetInfo info = instance.m_segments.m_buffer [(int)segment].Info;
								if (info != null && info.m_createPavement) {
										flags |= NetNode.Flags.Transition;
								}
						}
				}
				data.m_flags = flags;
		}

		public override void SimulationStep (ushort segmentID, ref NetSegment data)
		{
				base.SimulationStep (segmentID, ref data);
				NetManager instance = Singleton<NetManager>.instance;
				float laneLength = 0f;
				uint laneID = data.m_lanes;
				// Walks the segment's lane chain alongside the info lane array and sums the
				// lengths of vehicle lanes; the walk stops early if the chain runs out first.
				for (int i = 0; i < this.m_info.m_lanes.Length && laneID != 0u; i++) {
						NetInfo.Lane lane = this.m_info.m_lanes [i];
						if (lane.m_laneType == NetInfo.LaneType.Vehicle) {
								laneLength += instance.m_lanes.m_buffer [(int)((UIntPtr)laneID)].m_length;
						}
						laneID = instance.m_lanes.m_buffer [(int)((UIntPtr)laneID)].m_nextLane;
				}
				// Capacity is the rounded lane length times 16; for example 200 gives 3200.
				int capacity = Mathf.RoundToInt (laneLength) << 4;
				int traffic = 0;
				int noise = 0;
				if (capacity != 0) {
						// Both values are percentages of capacity capped at 100; noise is weighted
						// 2.5 times higher, so with capacity 3200 a noise buffer of 1600 gives
						// 125, capped to 100. With zero capacity both stay 0.
						traffic = (int)((byte)Mathf.Min ((int)data.m_trafficBuffer * 100 / capacity, 100));
						noise = (int)((byte)Mathf.Min ((int)data.m_noiseBuffer * 250 / capacity, 100));
				}
				// The buffers only cover a single step, so they are cleared once they have been
				// read.
				data.m_trafficBuffer = 0;
				data.m_noiseBuffer = 0;
				// Traffic density moves toward the target by at most 5 per step (40 toward 100
				// becomes 45), and noise density by at most 2, which smooths out spikes.
				if (traffic > (int)data.m_trafficDensity) {
						data.m_trafficDensity = (byte)Mathf.Min ((int)(data.m_trafficDensity + 5), traffic);
				} else if (traffic < (int)data.m_trafficDensity) {
						data.m_trafficDensity = (byte)Mathf.Max ((int)(data.m_trafficDensity - 5), traffic);
				}
				if (noise > (int)data.m_noiseDensity) {
						data.m_noiseDensity = (byte)Mathf.Min ((int)(data.m_noiseDensity + 2), noise);
				} else if (noise < (int)data.m_noiseDensity) {
						data.m_noiseDensity = (byte)Mathf.Max ((int)(data.m_noiseDensity - 2), noise);
				}
				Vector3 position = instance.m_nodes.m_buffer [(int)data.m_startNode].m_position;
				Vector3 position2 = instance.m_nodes.m_buffer [(int)data.m_endNode].m_position;
				Vector3 center = (position + position2) * 0.5f;
				bool underWater = false;
				// Only the midpoint between the two nodes is tested against the water level.
				float waterLevel = Singleton<TerrainManager>.instance.WaterLevel (VectorUtils.XZ (center));
				if (waterLevel > center.y) {
						underWater = true;
				}
				int wetness = (int)data.m_wetness;
				// When wetness is treated as snow, this step leaves the value unchanged.
				if (!instance.m_treatWetAsSnow) {
						if (underWater) {
								wetness = 255;
						} else {
								// Drying is faster when wet: 255 loses (318>>5) = 9 per step and 0
								// loses 1, which the clamp then holds at 0.
								int wetnessDelta = -(wetness + 63 >> 5);
								float rainIntensity = Singleton<WeatherManager>.instance.SampleRainIntensity (center, false);
								if (rainIntensity != 0f) {
										// Rain adds up to about 10 per step: intensity times 4000
										// is capped at 1000, then a random value starting at that
										// amount is divided by 100. Full rain against 255 wetness
										// gives a net +1.
										int rainAmount = Mathf.RoundToInt (Mathf.Min (rainIntensity * 4000f, 1000f));
										wetnessDelta += Singleton<SimulationManager>.instance.m_randomizer.Int32 (rainAmount, rainAmount + 99) / 100;
								}
								wetness = Mathf.Clamp (wetness + wetnessDelta, 0, 255);
						}
				}
				if (wetness != (int)data.m_wetness) {
						// A jump of more than 10 asks for a smooth colour transition on the
						// segment and both end nodes. Smaller changes only set NetManager's
						// m_wetnessChanged marker.
						if (Mathf.Abs ((int)data.m_wetness - wetness) > 10) {
								data.m_wetness = (byte)wetness;
								InstanceID empty = InstanceID.Empty;
								empty.NetSegment = segmentID;
								instance.AddSmoothColor (empty);
								empty.NetNode = data.m_startNode;
								instance.AddSmoothColor (empty);
								empty.NetNode = data.m_endNode;
								instance.AddSmoothColor (empty);
						} else {
								data.m_wetness = (byte)wetness;
								instance.m_wetnessChanged = 256;
						}
				}
				int noiseFactor = 100 - (((int)data.m_noiseDensity) - 100) * (((int)data.m_noiseDensity) - 100) / 100;
				int noiseAmount = this.m_noiseAccumulation * noiseFactor / 100;
				if (noiseAmount != 0) {
						float length = Vector3.Distance (position, position2);
						// Spreads count = floor(length / radius) emission points evenly between
						// the two nodes, never on them. For example, length 130 and radius 40 give
						// 3 points at 1/4, 1/2 and 3/4. A segment shorter than the radius emits
						// nothing here, and only the node step emits at the ends.
						int count = Mathf.FloorToInt (length / this.m_noiseRadius);
						for (int j = 0; j < count; j++) {
								Vector3 position3 = Vector3.Lerp (position, position2, (float)(j + 1) / (float)(count + 1));
								Singleton<ImmaterialResourceManager>.instance.AddResource (ImmaterialResourceManager.Resource.NoisePollution, noiseAmount, position3, this.m_noiseRadius);
						}
				}
		}

		public override void SimulationStep (ushort nodeID, ref NetNode data)
		{
				base.SimulationStep (nodeID, ref data);
				// Nodes emit one noise source at their own position, using the averaged density of
				// their connected segments through the same parabola as the segments.
				int noiseDensity = 0;
				if (this.m_noiseAccumulation != 0) {
						NetManager instance = Singleton<NetManager>.instance;
						int segmentCount = 0;
						for (int i = 0; i < 8; i++) {
								ushort segment = data.GetSegment (i);
								if (segment != 0) {
										noiseDensity += (int)instance.m_segments.m_buffer [(int)segment].m_noiseDensity;
										segmentCount++;
								}
						}
						if (segmentCount != 0) {
								noiseDensity /= segmentCount;
						}
				}
				int noiseFactor = 100 - (noiseDensity - 100) * (noiseDensity - 100) / 100;
				int noiseAmount = this.m_noiseAccumulation * noiseFactor / 100;
				if (noiseAmount != 0) {
						Singleton<ImmaterialResourceManager>.instance.AddResource (ImmaterialResourceManager.Resource.NoisePollution, noiseAmount, data.m_position, this.m_noiseRadius);
				}
		}

		public override void UpdateNode (ushort nodeID, ref NetNode data)
		{
				base.UpdateNode (nodeID, ref data);
		}

		public override void UpdateSegment (ushort segmentID, ref NetSegment data)
		{
				// The End flag is copied from the start node, or from the end node when the
				// segment is inverted, so the segment's End flag follows its logical first node.
				base.UpdateSegment (segmentID, ref data);
				ushort node;
				if ((data.m_flags & NetSegment.Flags.Invert) == (NetSegment.Flags)0) {
						node = data.m_startNode;
				} else {
						node = data.m_endNode;
				}
				if ((Singleton<NetManager>.instance.m_nodes.m_buffer [(int)node].m_flags & NetNode.Flags.End) != (NetNode.Flags)0) {
						data.m_flags |= NetSegment.Flags.End;
				} else {
						data.m_flags &= ~NetSegment.Flags.End;
				}
		}

		public override void UpdateLaneConnection (ushort nodeID, ref NetNode data)
		{
				// Only non-temporary end nodes connect to a lane; other nodes keep whatever they
				// have.
				if ((data.m_flags & (NetNode.Flags.Temporary | NetNode.Flags.End)) == NetNode.Flags.End) {
						uint laneID = 0u;
						byte offset = 0;
						// A lane already used by the far end of the same straight chain is reused
						// first. The nearest-path search runs only if no such lane is found, and
						// if connections are forbidden laneID stays 0, which drops any existing
						// link below.
						if ((data.m_flags & NetNode.Flags.ForbidLaneConnection) == NetNode.Flags.None && !this.GetOppositeEndLaneConnection (nodeID, ref data, out laneID, out offset)) {
								NetManager instance = Singleton<NetManager>.instance;
								ushort segment = 0;
								// Squared distance start of 1e10, so paths farther than 1e5 units
								// are never chosen.
								float minDistanceSqr = 1E+10f;
								FastList<ushort> serviceSegments = instance.GetServiceSegments (this.m_info.m_class.m_service, this.m_info.m_class.m_subService);
								for (int i = 0; i < serviceSegments.m_size; i++) {
										ushort segmentID = serviceSegments.m_buffer [i];
										NetInfo info = instance.m_segments.m_buffer [(int)segmentID].Info;
										if (info.m_class.m_layer == ItemClass.Layer.AirplanePaths) {
												ushort startNode = instance.m_segments.m_buffer [(int)segmentID].m_startNode;
												ushort endNode = instance.m_segments.m_buffer [(int)segmentID].m_endNode;
												Segment3 line;
												line.a = instance.m_nodes.m_buffer [(int)startNode].m_position;
												line.b = instance.m_nodes.m_buffer [(int)endNode].m_position;
												// The distance is measured to the straight line
												// between the path's nodes, not to its curve.
												float distanceSqr = line.DistanceSqr (data.m_position);
												if (distanceSqr < minDistanceSqr) {
														segment = segmentID;
														minDistanceSqr = distanceSqr;
												}
										}
								}
								Vector3 position;
								int laneIndex;
								float laneOffset;
								if (segment != 0 && instance.m_segments.m_buffer [(int)segment].GetClosestLanePosition (data.m_position, NetInfo.LaneType.Vehicle, VehicleInfo.VehicleType.Plane, VehicleInfo.VehicleCategory.All, out position, out laneID, out laneIndex, out laneOffset)) {
										// The lane's 0..1 position becomes a byte: 0.25 becomes
										// 64.
										offset = (byte)Mathf.Clamp (Mathf.RoundToInt (laneOffset * 255f), 0, 255);
								}
						}
						// The link is rewritten only when the lane changes; the old link has to be
						// removed before the new one is added, because AddLaneConnection
						// overwrites m_nextLaneNode.
						if (laneID != data.m_lane) {
								if (data.m_lane != 0u) {
										this.RemoveLaneConnection (nodeID, ref data);
								}
								if (laneID != 0u) {
										this.AddLaneConnection (nodeID, ref data, laneID, offset);
								}
						}
				}
		}

		/// <summary>
		/// Follows segments with this node's info index in a nearly straight line to the next
		/// non-temporary end node and returns that node's lane and offset. The result is true only
		/// if that lane is nonzero.
		/// </summary>
		private bool GetOppositeEndLaneConnection (ushort nodeId, ref NetNode data, out uint laneID, out byte offset)
		{
				NetManager instance = Singleton<NetManager>.instance;
				ushort segmentID = 0;
				for (int i = 0; i < 8; i++) {
						ushort segment = data.GetSegment (i);
						if (segment != 0 && (int)instance.m_segments.m_buffer [(int)segment].m_infoIndex == (int)data.m_infoIndex) {
								segmentID = segment;
								break;
						}
				}
				ushort node = nodeId;
				int steps = 0;
				// The 100-step cap bounds the walk if the segments form a loop.
				while (segmentID != 0 && steps < 100) {
						ushort nextNode = (instance.m_segments.m_buffer [(int)segmentID].m_startNode != node) ? instance.m_segments.m_buffer [(int)segmentID].m_startNode : instance.m_segments.m_buffer [(int)segmentID].m_endNode;
						Vector2 direction = VectorUtils.XZ (instance.m_nodes.m_buffer [(int)nextNode].m_position - instance.m_nodes.m_buffer [(int)node].m_position).normalized;
						node = nextNode;
						if ((instance.m_nodes.m_buffer [(int)node].m_flags & (NetNode.Flags.Temporary | NetNode.Flags.End)) == NetNode.Flags.End) {
								laneID = instance.m_nodes.m_buffer [(int)node].m_lane;
								offset = instance.m_nodes.m_buffer [(int)node].m_laneOffset;
								return laneID != 0u;
						}
						ushort nextSegment = 0;
						for (int j = 0; j < 8; j++) {
								ushort segment2 = instance.m_nodes.m_buffer [(int)node].GetSegment (j);
								if (segment2 != 0 && segment2 != segmentID && (int)instance.m_segments.m_buffer [(int)segment2].m_infoIndex == (int)data.m_infoIndex) {
										ushort otherNode = (instance.m_segments.m_buffer [(int)segment2].m_startNode != node) ? instance.m_segments.m_buffer [(int)segment2].m_startNode : instance.m_segments.m_buffer [(int)segment2].m_endNode;
										Vector2 nextDirection = VectorUtils.XZ (instance.m_nodes.m_buffer [(int)otherNode].m_position - instance.m_nodes.m_buffer [(int)node].m_position).normalized;
										float dot = Vector2.Dot (direction, nextDirection);
										// A dot product above 0.9 accepts a turn of up to about 26
										// degrees from the previous direction; if no connected
										// segment qualifies, the walk ends with no result.
										if (dot > 0.9f) {
												nextSegment = segment2;
												break;
										}
								}
						}
						segmentID = nextSegment;
						steps++;
				}
				laneID = 0u;
				offset = 0;
				return false;
		}

		/// <summary>
		/// Pushes the node onto the front of the lane's node list. The caller has to make sure the
		/// node is not already in the list.
		/// </summary>
		private void AddLaneConnection (ushort nodeID, ref NetNode data, uint laneID, byte offset)
		{
				NetManager instance = Singleton<NetManager>.instance;
				data.m_lane = laneID;
				data.m_laneOffset = offset;
				data.m_nextLaneNode = instance.m_lanes.m_buffer [(int)((UIntPtr)data.m_lane)].m_nodes;
				instance.m_lanes.m_buffer [(int)((UIntPtr)data.m_lane)].m_nodes = nodeID;
		}

		/// <summary>
		/// Unlinks the node from its lane's list, whether it is the head or further in, then clears
		/// the node's lane fields even if it was not found.
		/// </summary>
		private void RemoveLaneConnection (ushort nodeID, ref NetNode data)
		{
				NetManager instance = Singleton<NetManager>.instance;
				ushort prevNode = 0;
				ushort node = instance.m_lanes.m_buffer [(int)((UIntPtr)data.m_lane)].m_nodes;
				int count = 0;
				while (node != 0) {
						if ((int)node == (int)nodeID) {
								if ((int)prevNode == 0) {
										instance.m_lanes.m_buffer [(int)((UIntPtr)data.m_lane)].m_nodes = data.m_nextLaneNode;
								} else {
										instance.m_nodes.m_buffer [(int)prevNode].m_nextLaneNode = data.m_nextLaneNode;
								}
								break;
						}
						prevNode = node;
						node = instance.m_nodes.m_buffer [(int)node].m_nextLaneNode;
						// A list longer than 32768 entries is treated as corrupt and logged, which
						// stops an endless loop on a cycle.
						if (++count > 32768) {
								CODebugBase<LogChannel>.Error (LogChannel.Core, "Invalid list detected!\n" + Environment.StackTrace);
								break;
						}
				}
				data.m_lane = 0u;
				data.m_laneOffset = 0;
				data.m_nextLaneNode = 0;
		}

		public override bool CollapseSegment (ushort segmentID, ref NetSegment data, InstanceManager.Group group, bool demolish)
		{
				// Only demolition collapses the segment; a collapse for any other reason returns
				// false and leaves it standing.
				if (demolish) {
						return base.CollapseSegment (segmentID, ref data, group, demolish);
				}
				return false;
		}

		public override void ParentCollapsed (ushort segmentID, ref NetSegment data, InstanceManager.Group group)
		{
				// Acts only when the flags are exactly Created among these three, so deleted or
				// already collapsed segments are skipped.
				if ((data.m_flags & (NetSegment.Flags.Created | NetSegment.Flags.Deleted | NetSegment.Flags.Collapsed)) != NetSegment.Flags.Created) {
						return;
				}
				data.m_flags |= NetSegment.Flags.Collapsed;
				Singleton<NetManager>.instance.UpdateSegmentRenderer (segmentID, true);
				Singleton<NetManager>.instance.UpdateSegmentColors (segmentID);
		}

		public override Color32 GetGroupVertexColor (NetInfo.Segment segmentInfo, int vertexIndex)
		{
				RenderGroup.MeshData meshData = segmentInfo.m_combinedLod.m_key.m_mesh.m_data;
				Vector3 vertex = meshData.m_vertices [vertexIndex];
				vertex.x = vertex.x * 0.5f / this.m_info.m_halfWidth + 0.5f;
				// Length position is mapped from -length/2..length/2 to 0..1 and stored in blue:
				// with length 64, z = -16 becomes 0.25, which is 64.
				vertex.z = vertex.z / this.m_info.m_segmentLength + 0.5f;
				Color32 color;
				if (meshData.m_colors != null && meshData.m_colors.Length > vertexIndex) {
						color = meshData.m_colors [vertexIndex];
				} else {
						// Meshes without per-vertex colours fall back to white before blue, green
						// and alpha are overwritten.
						color = new Color32 (255, 255, 255, 255);
				}
				color.b = (byte)Mathf.RoundToInt (vertex.z * 255f);
				color.g = 0;
				color.a = 255;
				return color;
		}

		public override Color32 GetGroupVertexColor (NetInfo.Node nodeInfo, int vertexIndex, float vOffset)
		{
				RenderGroup.MeshData meshData = nodeInfo.m_combinedLod.m_key.m_mesh.m_data;
				Color32 color;
				if (meshData.m_colors != null && meshData.m_colors.Length > vertexIndex) {
						color = meshData.m_colors [vertexIndex];
				} else {
						color = new Color32 (255, 255, 255, 255);
				}
				// Node meshes put the given vOffset in blue, clamped to 0..255.
				color.b = (byte)Mathf.Clamp (Mathf.RoundToInt (vOffset * 255f), 0, 255);
				color.g = 0;
				color.a = 255;
				return color;
		}

		public override void GetRayCastHeights (ushort segmentID, ref NetSegment data, out float leftMin, out float rightMin, out float max)
		{
				// All three ray cast heights are reported as zero.
				leftMin = 0f;
				rightMin = 0f;
				max = 0f;
		}
}
