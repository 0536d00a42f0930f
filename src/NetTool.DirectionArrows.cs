/*
 * Runs the per-tick step of a network placement tool and gathers runway direction arrows.
 * SimulationStep picks a raycast path by mode: upgrade mode turns a hovered segment into three
 * fixed control points, while the other modes build the moving control point and refine it by
 * helper lines, grid, segment, shore, zone, angle and length snapping. It then prices the pending
 * build, publishes errors and cost under m_cacheLock, and in upgrade mode can apply the build at
 * once. Direction arrows are collected into the static m_directionArrowsBuffer by
 * RefreshDirectionArrows and TryAddDirectionArrows, and RenderDirectionArrows draws each entry in
 * both directions through RenderRoadAccessArrow.
 */
using System;
using System.Threading;
using ColossalFramework;
using ColossalFramework.Globalization;
using ColossalFramework.Math;
using ColossalFramework.Plugins;
using ColossalFramework.Serialization;
using UnityEngine;

public partial class NetTool : ToolBase
{
	/// <summary>
	/// Guide hints are updated first, from the prefab and mode alone. The control point then comes
	/// from the mouse ray, and the pending build is checked and priced. A null prefab ends the step
	/// before any of this.
	/// </summary>
	public override void SimulationStep()
	{
		NetTool.ControlPoint controlPoint = default(NetTool.ControlPoint);
		NetTool.ControlPoint controlPoint2 = default(NetTool.ControlPoint);
		NetInfo netInfo = this.m_prefab;
		if (netInfo == null)
		{
			return;
		}
		// The unused-options hint only applies to roads, public transport and beautification nets
		// in straight mode. Any other mode disables the hint if it is still active.
		if (this.m_mode == NetTool.Mode.Straight)
		{
			if (netInfo.m_class.m_service == ItemClass.Service.Road || netInfo.m_class.m_service == ItemClass.Service.PublicTransport || netInfo.m_class.m_service == ItemClass.Service.Beautification)
			{
				GuideController optionsGuide = GuideManager.instance.m_properties;
				if (optionsGuide != null)
				{
					NetManager.instance.m_optionsNotUsed.Activate(optionsGuide.m_roadOptionsNotUsed, netInfo.m_class.m_service);
				}
			}
		}
		else
		{
			ServiceTypeGuide optionsNotUsed = NetManager.instance.m_optionsNotUsed;
			if (optionsNotUsed != null && !optionsNotUsed.m_disabled)
			{
				optionsNotUsed.Disable();
			}
		}
		// At elevation 0, the unused-elevation hint shows only when the net's AI reports a real
		// range, so that max is greater than min. A non-zero elevation disables the hint.
		if (this.m_elevation == 0)
		{
			int minElevation;
			int maxElevation;
			netInfo.m_netAI.GetElevationLimits(out minElevation, out maxElevation);
			if (maxElevation > minElevation)
			{
				GuideController elevationGuide = GuideManager.instance.m_properties;
				if (elevationGuide != null)
				{
					NetManager.instance.m_elevationNotUsed.Activate(elevationGuide.m_elevationNotUsed, netInfo.m_class.m_service);
				}
			}
		}
		else
		{
			ServiceTypeGuide elevationNotUsed = NetManager.instance.m_elevationNotUsed;
			if (elevationNotUsed != null && !elevationNotUsed.m_disabled)
			{
				elevationNotUsed.Disable();
			}
		}
		// A net is one-way when it has vehicle lanes in exactly one direction. Its placement hint
		// appears only once at least one control point is placed.
		if (netInfo.m_hasForwardVehicleLanes || netInfo.m_hasBackwardVehicleLanes)
		{
			if (!netInfo.m_hasForwardVehicleLanes || !netInfo.m_hasBackwardVehicleLanes)
			{
				if (netInfo.m_class.m_service == ItemClass.Service.Road || netInfo.m_class.m_service == ItemClass.Service.PublicTransport || netInfo.m_class.m_service == ItemClass.Service.Beautification)
				{
					if (this.m_controlPointCount >= 1)
					{
						GuideController onewayGuide = GuideManager.instance.m_properties;
						if (onewayGuide != null)
						{
							NetManager.instance.m_onewayRoadPlacement.Activate(onewayGuide.m_onewayRoadPlacement);
						}
					}
				}
			}
		}
		if (this.m_mode == NetTool.Mode.Upgrade)
		{
			ServiceTypeGuide serviceTypeGuide = NetManager.instance.m_manualUpgrade;
			serviceTypeGuide.Deactivate();
		}
		else if (netInfo.m_class.m_service == ItemClass.Service.Road)
		{
			GuideController properties = GuideManager.instance.m_properties;
			if (properties != null)
			{
				NetManager.instance.m_visualAids.Activate(properties.m_visualAids);
			}
		}
		// This keeps the moving point as it was before this step. It is compared against the new
		// point further down to set m_lengthChanging.
		Vector3 position = this.m_controlPoints[this.m_controlPointCount].m_position;
		bool raycastFailed = false;
		bool repairingSegment = false;
		// Upgrade mode hits segments, not terrain or nodes. Every node flag is ignored, so only
		// segments that are not Untouchable can be picked.
		if (this.m_mode == NetTool.Mode.Upgrade)
		{
			NetManager instance = NetManager.instance;
			ToolBase.RaycastInput input = new ToolBase.RaycastInput(this.m_mouseRay, this.m_mouseRayLength);
			input.m_buildObject = netInfo;
			input.m_netService = new ToolBase.RaycastService(netInfo.m_class.m_service, netInfo.m_class.m_subService, netInfo.m_class.m_layer);
			input.m_ignoreTerrain = true;
			input.m_ignoreNodeFlags = NetNode.Flags.All;
			input.m_ignoreSegmentFlags = NetSegment.Flags.Untouchable;
			// In the transport, traffic, route and tour views, and in the default underground
			// view, the metro tunnel layer is added. That makes tunnels pickable there.
			if (InfoManager.instance.CurrentMode == InfoManager.InfoMode.Transport || InfoManager.instance.CurrentMode == InfoManager.InfoMode.Traffic || InfoManager.instance.CurrentMode == InfoManager.InfoMode.TrafficRoutes || InfoManager.instance.CurrentMode == InfoManager.InfoMode.Tours)
			{
				input.m_netService.m_itemLayers |= ItemClass.Layer.MetroTunnels;
			}
			else if (InfoManager.instance.CurrentMode == InfoManager.InfoMode.Underground && InfoManager.instance.CurrentSubMode == InfoManager.SubInfoMode.Default)
			{
				input.m_netService.m_itemLayers |= ItemClass.Layer.MetroTunnels;
			}
			ToolBase.RaycastOutput raycastOutput;
			if (this.m_mouseRayValid && ToolBase.RayCast(input, out raycastOutput))
			{
				bool flag = false;
				if (raycastOutput.m_netSegment != 0)
				{
					if ((instance.m_segments.m_buffer[(int)raycastOutput.m_netSegment].m_flags & NetSegment.Flags.Collapsed) != NetSegment.Flags.None)
					{
						flag = true;
					}
					NetInfo info = instance.m_segments.m_buffer[(int)raycastOutput.m_netSegment].Info;
					// A hit is dropped in three cases: its service or sub-service differs from the
					// prefab's, it was already upgraded in this drag, or earlier upgrades exist
					// and its collapsed state differs from m_repairing. The last case keeps one
					// drag to all repairs or all upgrades.
					if (info.m_class.m_service != netInfo.m_class.m_service || info.m_class.m_subService != netInfo.m_class.m_subService)
					{
						raycastOutput.m_netSegment = 0;
					}
					else if (this.m_upgradedSegments.Contains(raycastOutput.m_netSegment) || (this.m_upgradedSegments.Count != 0 && flag != this.m_repairing))
					{
						raycastOutput.m_netSegment = 0;
					}
				}
				if (raycastOutput.m_netSegment != 0)
				{
					// A collapsed segment is repaired with its own NetInfo instead of the prefab.
					// Later cost and node checks then use the existing net type.
					if (flag)
					{
						repairingSegment = true;
						netInfo = instance.m_segments.m_buffer[(int)raycastOutput.m_netSegment].Info;
					}
					controlPoint.m_node = instance.m_segments.m_buffer[(int)raycastOutput.m_netSegment].m_startNode;
					controlPoint.m_segment = 0;
					controlPoint.m_position = instance.m_nodes.m_buffer[(int)controlPoint.m_node].m_position;
					controlPoint.m_direction = instance.m_segments.m_buffer[(int)raycastOutput.m_netSegment].m_startDirection;
					controlPoint.m_elevation = instance.m_nodes.m_buffer[(int)controlPoint.m_node].m_elevation;
					// An underground node stores its elevation as a negative value in the control
					// point.
					if (instance.m_nodes.m_buffer[(int)controlPoint.m_node].Info.m_netAI.IsUnderground())
					{
						controlPoint.m_elevation = -controlPoint.m_elevation;
					}
					controlPoint.m_outside = ((instance.m_nodes.m_buffer[(int)controlPoint.m_node].m_flags & NetNode.Flags.Outside) > NetNode.Flags.None);
					controlPoint2.m_node = instance.m_segments.m_buffer[(int)raycastOutput.m_netSegment].m_endNode;
					controlPoint2.m_segment = 0;
					controlPoint2.m_position = instance.m_nodes.m_buffer[(int)controlPoint2.m_node].m_position;
					// The end control point takes the segment's end direction with its sign
					// flipped.
					controlPoint2.m_direction = -instance.m_segments.m_buffer[(int)raycastOutput.m_netSegment].m_endDirection;
					controlPoint2.m_elevation = instance.m_nodes.m_buffer[(int)controlPoint2.m_node].m_elevation;
					if (instance.m_nodes.m_buffer[(int)controlPoint2.m_node].Info.m_netAI.IsUnderground())
					{
						controlPoint2.m_elevation = -controlPoint2.m_elevation;
					}
					controlPoint2.m_outside = ((instance.m_nodes.m_buffer[(int)controlPoint2.m_node].m_flags & NetNode.Flags.Outside) > NetNode.Flags.None);
					NetTool.ControlPoint controlPoint3;
					controlPoint3.m_node = 0;
					controlPoint3.m_segment = raycastOutput.m_netSegment;
					// The middle point is set minNodeDistance + 1 along the start direction from
					// the start node. It carries the hovered segment's id, and its elevation is
					// the average of both ends.
					controlPoint3.m_position = controlPoint.m_position + controlPoint.m_direction * (netInfo.GetMinNodeDistance() + 1f);
					controlPoint3.m_direction = controlPoint.m_direction;
					controlPoint3.m_elevation = Mathf.Lerp(controlPoint.m_elevation, controlPoint2.m_elevation, 0.5f);
					controlPoint3.m_outside = false;
					this.m_controlPoints[0] = controlPoint;
					this.m_controlPoints[1] = controlPoint3;
					this.m_controlPoints[2] = controlPoint2;
					// Three points with count 2 form a full segment, so the pricing block below
					// treats the upgrade as a complete build.
					this.m_controlPointCount = 2;
				}
				else
				{
					this.m_controlPointCount = 0;
					this.m_controlPoints[this.m_controlPointCount] = default(NetTool.ControlPoint);
				}
			}
			else
			{
				this.m_controlPointCount = 0;
				this.m_controlPoints[this.m_controlPointCount] = default(NetTool.ControlPoint);
				raycastFailed = true;
			}
			// Upgrade mode never uses helper lines, so they are cleared whether or not a segment
			// was hit.
			NetTool.ClearHelperLines(NetTool.m_helperLines);
		}
		else
		{
			NetTool.ControlPoint controlPoint4 = default(NetTool.ControlPoint);
			float elevation = this.GetElevation(netInfo);
			NetNode.Flags ignoreNodeFlags;
			NetSegment.Flags ignoreSegmentFlags;
			// In curved or freeform mode with one point placed, the next point is a free middle
			// point. Every node and segment flag is ignored there, so it cannot attach to existing
			// nets. Every other case ignores only nodes that forbid lane connection and
			// Untouchable segments.
			if ((this.m_mode != NetTool.Mode.Curved && this.m_mode != NetTool.Mode.Freeform) || this.m_controlPointCount != 1)
			{
				ignoreNodeFlags = NetNode.Flags.ForbidLaneConnection;
				ignoreSegmentFlags = NetSegment.Flags.Untouchable;
			}
			else
			{
				ignoreNodeFlags = NetNode.Flags.All;
				ignoreSegmentFlags = NetSegment.Flags.All;
			}
			Building.Flags ignoreBuildingFlags;
			// Buildings can be snapped to only when the prefab snaps to building nodes. Otherwise
			// every building flag is ignored.
			if (netInfo.m_snapBuildingNodes)
			{
				ignoreBuildingFlags = Building.Flags.Untouchable;
			}
			else
			{
				ignoreBuildingFlags = Building.Flags.All;
			}
			// flag2 is true in the same info views that add metro tunnels in upgrade mode. It is
			// passed on to MakeControlPoint.
			bool flag2 = InfoManager.instance.CurrentMode == InfoManager.InfoMode.Transport || InfoManager.instance.CurrentMode == InfoManager.InfoMode.Traffic || InfoManager.instance.CurrentMode == InfoManager.InfoMode.TrafficRoutes || InfoManager.instance.CurrentMode == InfoManager.InfoMode.Tours;
			if (InfoManager.instance.CurrentMode == InfoManager.InfoMode.Underground && InfoManager.instance.CurrentSubMode == InfoManager.SubInfoMode.Default)
			{
				flag2 = true;
			}
			if (this.m_mouseRayValid && NetTool.MakeControlPoint(this.m_mouseRay, this.m_mouseRayLength, netInfo, false, ignoreNodeFlags, ignoreSegmentFlags, ignoreBuildingFlags, elevation, flag2, out controlPoint4))
			{
				Vector3 zero;
				Vector3 zero2;
				// RefreshHelperLines returns a snap position in zero and a snap direction in
				// zero2. With one point placed, the lines start from that point. Otherwise they
				// start from a point at the cursor position. Without helper snapping, zero is the
				// raw position and zero2 is zero, which later means there is no helper snap.
				if ((this.m_snap & NetTool.Snapping.HelperLine) != NetTool.Snapping.None)
				{
					bool outside = controlPoint4.m_node == 0 && controlPoint4.m_segment == 0 && !controlPoint4.m_outside;
					if (this.m_controlPointCount == 1)
					{
						NetTool.ControlPoint c = this.m_controlPoints[this.m_controlPointCount - 1];
						NetTool.RefreshHelperLines(NetTool.m_helperLines, c, controlPoint4, 1 << netInfo.m_prefabDataLayer, outside, out zero, out zero2);
					}
					else
					{
						NetTool.ControlPoint c2 = default(NetTool.ControlPoint);
						c2.m_position = controlPoint4.m_position;
						NetTool.RefreshHelperLines(NetTool.m_helperLines, c2, controlPoint4, 1 << netInfo.m_prefabDataLayer, outside, out zero, out zero2);
					}
				}
				else
				{
					zero = controlPoint4.m_position;
					zero2 = Vector3.zero;
					NetTool.ClearHelperLines(NetTool.m_helperLines);
				}
				// Direction arrows are rebuilt only while the prefab's AI is a TaxiwayAI.
				if (this.Prefab.m_netAI is TaxiwayAI)RefreshDirectionArrows(m_directionArrows);
				// flag3 means some snap has fixed the point. flag4 means it snapped onto an
				// existing segment, which skips the angle and length snapping below. flag5 means
				// the height still has to be taken from the terrain.
				bool flag3 = false;
				bool flag4 = false;
				bool flag5 = true;
				// Snapping below only runs for a free point, one with no node, no segment and not
				// outside. A hit on a node or segment counts as already snapped (flag3).
				if (controlPoint4.m_node == 0 && controlPoint4.m_segment == 0 && !controlPoint4.m_outside)
				{
					if (this.m_snap != NetTool.Snapping.None)
					{
						if (zero2 != Vector3.zero)
						{
							zero.y = NetSegment.SampleTerrainHeight(netInfo, zero, false, elevation);
							zero2.y = 0f;
							controlPoint4.m_position = zero;
							controlPoint4.m_direction = zero2;
							controlPoint4.m_direction.y = 0f;
							flag3 = true;
						}
						// In the asset editor, grid snapping shifts the grid by 4 on an axis whose
						// size is odd. For example, a width of 3 gives an x offset of 4, and an
						// even width gives none.
						if ((ToolManager.instance.m_properties.m_mode & ItemClass.Availability.AssetEditor) != ItemClass.Availability.None)
						{
							if (!flag3 && (this.m_snap & NetTool.Snapping.Grid) != NetTool.Snapping.None)
							{
								Vector3 zero3 = Vector3.zero;
								PrefabInfo editPrefabInfo = ToolManager.instance.m_properties.m_editPrefabInfo;
								if (editPrefabInfo != null)
								{
									if ((editPrefabInfo.GetWidth() & 1) != 0)
									{
										zero3.x += 4f;
									}
									if ((editPrefabInfo.GetLength() & 1) != 0)
									{
										zero3.z += 4f;
									}
								}
								NetTool.Snap(netInfo, ref controlPoint4.m_position, ref controlPoint4.m_direction, zero3, 0f);
								flag3 = true;
							}
						}
						else
						{
							// In game, the nearby segments are fetched once. They serve both the
							// segment snap and the zone block snap below.
							NetManager.instance.GetClosestSegments(controlPoint4.m_position, this.m_closeSegments, out this.m_closeSegmentCount);
							if (!flag3)
							{
								controlPoint4.m_direction = Vector3.zero;
							}
							// The segment snap makes up to five passes. Each pass takes the
							// closest snap under 128 among nearby segments and moves the point
							// there. The next pass starts from that new point, and a pass with
							// nothing under 128 stops the loop.
							if (ignoreNodeFlags != NetNode.Flags.All && (this.m_snap & NetTool.Snapping.Grid) != NetTool.Snapping.None)
							{
								Vector3 position2 = controlPoint4.m_position;
								Vector3 direction = controlPoint4.m_direction;
								float num = 128f;
								for (int i = 0; i < 5; i++)
								{
									for (int j = 0; j < this.m_closeSegmentCount; j++)
									{
										ushort num2 = this.m_closeSegments[j];
										NetInfo info = NetManager.instance.m_segments.m_buffer[(int)num2].Info;
										float num3;
										Vector3 vector;
										Vector3 vector2;
										if (info.m_netAI.Snap(num2, ref NetManager.instance.m_segments.m_buffer[(int)num2], netInfo, controlPoint4.m_position, controlPoint4.m_elevation, out num3, out vector, out vector2) && num3 < num)
										{
											num = num3;
											position2 = vector;
											direction = vector2;
											flag3 = true;
											flag4 = true;
										}
									}
									if (num < 128f)
									{
										controlPoint4.m_position = position2;
										controlPoint4.m_direction = direction;
										num = 128f;
									}
									else
									{
										break;
									}
								}
							}
							// Any snap so far keeps its snapped height, so flag5 goes false and
							// the terrain is not sampled again. Only this game branch clears
							// flag5. The asset editor grid snap still has its height resampled.
							if (flag3)
							{
								flag5 = false;
							}
							else
							{
								Vector3 position3;
								Vector3 rhs;
								float num4;
								// The shore snap calls GetShorePos twice within 50. The second
								// call starts from the first result to refine it. The point moves
								// only if both calls succeed, and its direction is the shore
								// direction flattened to XZ.
								if (netInfo.m_netAI.SnapShoreLine() && ignoreNodeFlags != NetNode.Flags.All && (this.m_snap & NetTool.Snapping.Grid) != NetTool.Snapping.None && TerrainManager.instance.GetShorePos(controlPoint4.m_position, 50f, out position3, out rhs, out num4))
								{
									Vector3 position4 = position3;
									if (TerrainManager.instance.GetShorePos(position4, 50f, out position3, out rhs, out num4))
									{
										controlPoint4.m_position = position3;
										controlPoint4.m_direction = VectorUtils.NormalizeXZ(rhs);
										flag3 = true;
									}
								}
								// Without any other snap, the point aligns to the closest zone
								// block found within 256 of the cursor among the nearby segments'
								// blocks. A block id of 0 means none was found.
								if (!flag3 && (this.m_snap & NetTool.Snapping.Grid) != NetTool.Snapping.None)
								{
									float num5 = 256f;
									ushort num6 = 0;
									for (int k = 0; k < this.m_closeSegmentCount; k++)
									{
										ushort num7 = this.m_closeSegments[k];
										NetManager.instance.m_segments.m_buffer[(int)num7].GetClosestZoneBlock(controlPoint4.m_position, ref num5, ref num6);
									}
									if (num6 != 0)
									{
										ZoneBlock zoneBlock = ZoneManager.instance.m_blocks.m_buffer[(int)num6];
										NetTool.Snap(netInfo, ref controlPoint4.m_position, ref controlPoint4.m_direction, zoneBlock.m_position, zoneBlock.m_angle);
										flag3 = true;
									}
								}
							}
						}
					}
					if (flag5)
					{
						controlPoint4.m_position.y = NetSegment.SampleTerrainHeight(netInfo, controlPoint4.m_position, false, controlPoint4.m_elevation);
					}
				}
				else
				{
					flag3 = true;
				}
				bool flag6 = false;
				// In freeform mode with two points, the middle point slides along its fixed
				// direction b. It goes to the spot equally far from the start point and the
				// cursor. For example, a cursor 10 away at a 45° angle to b gives a distance of
				// sqrt(0.5·100/(1 − cos 90°)) ≈ 7.07. The Max with 0.001 keeps the division finite
				// when the angle is near zero.
				if (this.m_controlPointCount == 2 && this.m_mode == NetTool.Mode.Freeform)
				{
					Vector3 a = controlPoint4.m_position - this.m_controlPoints[0].m_position;
					Vector3 b = this.m_controlPoints[1].m_direction;
					a.y = 0f;
					b.y = 0f;
					float num8 = Vector3.SqrMagnitude(a);
					a = Vector3.Normalize(a);
					float num9 = Mathf.Min(1.1780972f, Mathf.Acos(Vector3.Dot(a, b)));
					float num10 = Mathf.Sqrt(0.5f * num8 / Mathf.Max(0.001f, 1f - Mathf.Cos(3.1415927f - 2f * num9)));
					this.m_controlPoints[1].m_position = this.m_controlPoints[0].m_position + b * num10;
					controlPoint4.m_direction = controlPoint4.m_position - this.m_controlPoints[1].m_position;
					controlPoint4.m_direction.y = 0f;
					controlPoint4.m_direction.Normalize();
				}
				else if (this.m_controlPointCount != 0)
				{
					// The moving point's direction becomes the flat unit vector from the last
					// placed point to it.
					NetTool.ControlPoint controlPoint5 = this.m_controlPoints[this.m_controlPointCount - 1];
					controlPoint4.m_direction = controlPoint4.m_position - controlPoint5.m_position;
					controlPoint4.m_direction.y = 0f;
					controlPoint4.m_direction.Normalize();
					if (!flag4)
					{
						float minNodeDistance = netInfo.GetMinNodeDistance();
						minNodeDistance *= minNodeDistance;
						float num11 = minNodeDistance;
						NetTool.ControlPoint controlPoint6;
						// Angle snapping may turn the point and sets flag6 when it does. It also
						// returns a distance that is compared against the squared minimum node
						// distance just below.
						if ((this.m_snap & NetTool.Snapping.Angle) != NetTool.Snapping.None)
						{
							controlPoint6 = NetTool.SnapDirection(controlPoint4, controlPoint5, netInfo, out flag6, out minNodeDistance);
							controlPoint4 = controlPoint6;
						}
						else
						{
							controlPoint6 = controlPoint4;
						}
						// When the point sits on a segment and that distance is under the squared
						// minimum node distance, it is moved to the closest position on that
						// segment.
						if (controlPoint4.m_segment != 0 && minNodeDistance < num11)
						{
							NetSegment netSegment = NetManager.instance.m_segments.m_buffer[(int)controlPoint4.m_segment];
							controlPoint6.m_position = netSegment.GetClosestPosition(controlPoint4.m_position, controlPoint4.m_direction);
						}
						else if (controlPoint4.m_segment == 0 && controlPoint4.m_node == 0 && !controlPoint4.m_outside)
						{
							bool flag7 = false;
							// For a free point with a helper direction, the line from the last
							// point to the cursor is crossed with the helper line. The crossing is
							// used only if it lies within 7.5 of the cursor in XZ.
							if (zero2 != Vector3.zero)
							{
								Line2 left = new Line2(VectorUtils.XZ(controlPoint5.m_position), VectorUtils.XZ(controlPoint4.m_position));
								Line2 right = new Line2(VectorUtils.XZ(zero), VectorUtils.XZ(zero + zero2));
								float num12;
								float num13;
								if (left.Intersect(right, out num12, out num13))
								{
									zero += zero2 * num13;
									if (VectorUtils.LengthXZ(zero - controlPoint4.m_position) < 7.5f)
									{
										controlPoint6.m_position = zero;
										flag7 = true;
									}
								}
							}
							if (!flag7 && (this.m_snap & NetTool.Snapping.Length) != NetTool.Snapping.None)
							{
								float lengthSnap = netInfo.m_netAI.GetLengthSnap();
								// Length snapping rounds the XZ distance to whole multiples of the
								// AI's step, with at least one step. For example, a 50 distance
								// with an 8 step gives round(6.25) = 6, so the offset is scaled by
								// 48/50. Freeform mode, a zero step, and a point snapped elsewhere
								// without an angle snap are skipped.
								if (this.m_mode != NetTool.Mode.Freeform && (flag6 || !flag3) && lengthSnap != 0f)
								{
									Vector3 a2 = controlPoint4.m_position - controlPoint5.m_position;
									Vector3 vector3 = new Vector3(a2.x, 0f, a2.z);
									float magnitude = vector3.magnitude;
									// A distance under 0.001 would make the scale divide by almost
									// zero. The point is placed on the last point instead.
									if (magnitude < 0.001f)
									{
										controlPoint6.m_position = controlPoint5.m_position;
									}
									else
									{
										int num14 = Mathf.Max(1, Mathf.RoundToInt(magnitude / lengthSnap));
										controlPoint6.m_position = controlPoint5.m_position + a2 * ((float)num14 * lengthSnap / magnitude);
										// Nets with fixed height keep the cursor's y. All others
										// take the terrain height at the new position.
										if (netInfo.m_useFixedHeight)
										{
											controlPoint6.m_position.y = controlPoint4.m_position.y;
										}
										else
										{
											controlPoint6.m_position.y = NetSegment.SampleTerrainHeight(netInfo, controlPoint6.m_position, false, controlPoint6.m_elevation);
										}
									}
								}
							}
						}
						controlPoint4 = controlPoint6;
					}
				}
			}
			else
			{
				raycastFailed = true;
				NetTool.ClearHelperLines(NetTool.m_helperLines);
			}
			// The moving point is always written to the slot at m_controlPointCount, even after a
			// failed raycast. In that case it holds the default value.
			this.m_controlPoints[this.m_controlPointCount] = controlPoint4;
		}
		ToolBase.ToolErrors toolErrors;
		int num15;
		int productionRate;
		// Costs are charged only in game mode. In other modes, the cost published below is 0.
		bool optionMoney = (ToolManager.instance.m_properties.m_mode & ItemClass.Availability.Game) > ItemClass.Availability.None;
		if (this.m_controlPointCount == 2)
		{
			// A move of more than 1 unit (squared distance > 1) since the last step flags the
			// length as changing.
			if (Vector3.SqrMagnitude(position - this.m_controlPoints[this.m_controlPointCount].m_position) > 1f)
			{
				this.m_lengthChanging = true;
			}
			ushort num16;
			ushort num17;
			NetTool.ControlPoint c3 = this.m_controlPoints[this.m_controlPointCount - 2];
			NetTool.ControlPoint c4 = this.m_controlPoints[this.m_controlPointCount - 1];
			NetTool.ControlPoint p2 = this.m_controlPoints[this.m_controlPointCount];
			// With two points placed, the full segment is checked and priced by CreateNode. Every
			// control point that refers to an existing segment also adds its CanUpgradeFrom
			// errors.
			toolErrors = NetTool.CreateNode(netInfo, c3, c4, p2, NetTool.m_nodePositionsSimulation, 1000, true, false, true, optionMoney, false, this.m_switchingDir, 0, out num16, out num17, out num15, out productionRate);
			for (int l = 0; l < this.m_controlPoints.Length; l++)
			{
				if (this.m_controlPoints[l].m_segment != 0)
				{
					toolErrors |= netInfo.m_netAI.CanUpgradeFrom(this.m_controlPoints[l].m_segment);
				}
			}
			// When secondary control points exist, a second CreateNode is run for them. Its errors
			// are merged in and its cost is added to num15.
			if (this.GetSecondaryControlPoints(netInfo, ref c3, ref c4, ref p2))
			{
				int num18;
				toolErrors |= NetTool.CreateNode(netInfo, c3, c4, p2, NetTool.m_nodePositionsSimulation, 1000, true, false, true, optionMoney, false, this.m_switchingDir, 0, out num16, out num17, out num18, out productionRate);
				num15 += num18;
			}
		}
		else if (this.m_controlPointCount == 1)
		{
			if (Vector3.SqrMagnitude(position - this.m_controlPoints[this.m_controlPointCount].m_position) > 1f)
			{
				this.m_lengthChanging = true;
			}
			ushort num19;
			ushort num20;
			NetTool.ControlPoint controlPoint7 = this.m_controlPoints[1];
			// With one point placed, the preview is a straight segment through the midpoint of
			// points 0 and 1. This happens in non-curved modes, or when the moving point landed on
			// a node or segment. In curved and freeform modes with a free point, no preview is
			// built, so there are no errors and the cost is zero.
			if ((this.m_mode != NetTool.Mode.Curved && this.m_mode != NetTool.Mode.Freeform) || (controlPoint7.m_node != 0 || controlPoint7.m_segment != 0))
			{
				controlPoint7.m_node = 0;
				controlPoint7.m_segment = 0;
				controlPoint7.m_position = (this.m_controlPoints[0].m_position + this.m_controlPoints[1].m_position) * 0.5f;
				toolErrors = NetTool.CreateNode(netInfo, this.m_controlPoints[this.m_controlPointCount - 1], controlPoint7, this.m_controlPoints[this.m_controlPointCount], NetTool.m_nodePositionsSimulation, 1000, true, false, true, optionMoney, false, this.m_switchingDir, 0, out num19, out num20, out num15, out productionRate);
			}
			else
			{
				this.m_toolController.ClearColliding();
				toolErrors = ToolBase.ToolErrors.None;
				num15 = 0;
				productionRate = 0;
			}
		}
		else
		{
			this.m_toolController.ClearColliding();
			toolErrors = ToolBase.ToolErrors.None;
			num15 = 0;
			productionRate = 0;
		}
		if (raycastFailed)
		{
			toolErrors |= ToolBase.ToolErrors.RaycastFailed;
		}
		// This spins until m_cacheLock is taken. Errors, cost and production rate are then
		// published together under that lock.
		while (!Monitor.TryEnter(this.m_cacheLock, SimulationManager.SYNCHRONIZE_TIMEOUT))
		{
		}
		try
		{
			this.m_buildErrors = toolErrors;
			if (repairingSegment)
			{
				// A repair publishes the build cost with its sign flipped.
				this.m_constructionCost = ((!optionMoney) ? 0 : (-num15));
			}
			else
			{
				this.m_constructionCost = ((!optionMoney) ? 0 : num15);
			}
			this.m_productionRate = productionRate;
		}
		finally
		{
			Monitor.Exit(this.m_cacheLock);
		}
		// While an upgrade drag is active and the three points have no errors, the build is
		// applied in this same step.
		if (this.m_mode == NetTool.Mode.Upgrade && this.m_upgrading && this.m_controlPointCount == 2 && this.m_buildErrors == ToolBase.ToolErrors.None)
		{
			this.CreateNodeImpl(this.m_switchingDir);
		}
	}

	/// <summary>
	/// A direction is added to m_secondaryDirections only if its XZ dot product is at most 0.75
	/// with every primary direction and at most 0.995 with every secondary one. For example, d =
	/// (1,0,0) against a primary of (0.8,0,0.6) gives 0.8, so d is rejected.
	/// </summary>
	private static void TryAddSecondaryDirection (Vector3 d) {
       for (int i = 0; i < m_primaryDirections.m_size; i++) {
          Vector3 vector = m_primaryDirections.m_buffer[i].m_direction;
          if ((vector.x * d.x) + (vector.z * d.z) > 0.75f)
             return;
       }
       for (int j = 0; j < m_secondaryDirections.m_size; j++) {
          Vector3 vector2 = m_secondaryDirections.m_buffer[j];
          if ((vector2.x * d.x) + (vector2.z * d.z) > 0.995f)
             return;
       }
       m_secondaryDirections.Add(d);
    }
	
	/// <summary>
	/// Arrows are added only for a runway node with exactly two segments where the End-flag count
	/// is 1. Each of the node's 8 segment slots is then checked, and any segment with the End flag
	/// adds one arrow at the node.
	/// </summary>
	private static void TryAddDirectionArrows (ushort nodeID) {
        NetManager instance = NetManager.instance;
        int num = instance.m_nodes.m_buffer[(int)nodeID].CountSegments();
	    // Only runway nodes joining two segments get arrows
		if (instance.m_nodes.m_buffer[(int)nodeID].Info.m_netAI is AirportAreaRunwayAI && num == 2) {
           int num2 = instance.m_nodes.m_buffer[(int)nodeID].CountSegments(NetSegment.Flags.End, 0);
           if (1 == num2) {
              for (int i = 0; i < 8; i++) {
                 ushort segment = instance.m_nodes.m_buffer[(int)nodeID].GetSegment(i);
                 if ((instance.m_segments.m_buffer[(int)segment].m_flags & NetSegment.Flags.End) != NetSegment.Flags.None) {
				    if (instance.m_segments.m_buffer[(int)segment].m_endNode == nodeID) {
						// Direction arrows follow the segment's end direction
						m_directionArrowsBuffer.Add(new HelperDirection2 {
							 m_position = instance.m_nodes.m_buffer[(int)nodeID].m_position,
							 m_netInfo = instance.m_nodes.m_buffer[(int)nodeID].Info,
							 m_direction = instance.m_segments.m_buffer[(int)segment].m_endDirection,
							 m_id = 0
						});
					}
					else {
						// Direction arrows follow the segment's start direction
						m_directionArrowsBuffer.Add(new HelperDirection2 {
							 m_position = instance.m_nodes.m_buffer[(int)nodeID].m_position,
							 m_netInfo = instance.m_nodes.m_buffer[(int)nodeID].Info,
							 m_direction = instance.m_segments.m_buffer[(int)segment].m_startDirection,
							 m_id = 1
						});
					}
                 }
              }
           }
        }
     }
	 
	
	/// <summary>
	/// This reads the static buffer, not the list that RefreshDirectionArrows fills under its lock.
	/// Each entry is drawn twice, along its direction and along the opposite one.
	/// </summary>
	private void RenderDirectionArrows (RenderManager.CameraInfo cameraInfo, Color color) {
       for (int i = 0; i < m_directionArrowsBuffer.m_size; i++) {
		   // Render runway direction arrows for both directions
		   RenderRoadAccessArrow(cameraInfo, color, m_directionArrowsBuffer[i].m_position, m_directionArrowsBuffer[i].m_direction, m_directionArrowsBuffer[i].m_id==1);
		   RenderRoadAccessArrow(cameraInfo, color, m_directionArrowsBuffer[i].m_position, -m_directionArrowsBuffer[i].m_direction, m_directionArrowsBuffer[i].m_id==1);
       }
    }

	
	/// <summary>
	/// yDir is xDir turned 90° in the XZ plane. The quad is 16 long along xDir and spans offsets 24
	/// to 40 along −yDir. For example, xDir = (1,0,0) gives x from −8 to 8 and z from 24 to 40.
	/// Flipping swaps the corner order, so the texture turns 180° while the quad keeps its place.
	/// </summary>
	protected void RenderRoadAccessArrow(RenderManager.CameraInfo cameraInfo, Color color, Vector3 position, Vector3 xDir, bool flipped)
	{
		// Draws the direction arrow texture from GameAreaProperties as an overlay quad
		GameAreaProperties properties = GameAreaManager.instance.m_properties;
		// Nothing is drawn when GameAreaManager has no properties.
		if (properties != null)
		{
			Vector3 yDir = new Vector3(xDir.z, 0f, -xDir.x);
			float num = 3f;
			Quad3 quad;
			if (!flipped)
			{
				quad.a = position - xDir * 8f - ((num * 8f) + 16f) * yDir;
				quad.b = position - xDir * 8f - (num * 8f) * yDir;
				quad.c = position + xDir * 8f - (num * 8f) * yDir;
				quad.d = position + xDir * 8f - ((num * 8f) + 16f) * yDir;
			}
			else
			{
				quad.c = position - xDir * 8f - ((num * 8f) + 16f) * yDir;
				quad.d = position - xDir * 8f - (num * 8f) * yDir;
				quad.a = position + xDir * 8f - (num * 8f) * yDir;
				quad.b = position + xDir * 8f - ((num * 8f) + 16f) * yDir;
			}
			// The overlay call counter is raised before each quad is drawn.
			ToolManager.instance.m_drawCallData.m_overlayCalls++;
			RenderManager.instance.OverlayEffect.DrawQuad(cameraInfo, properties.m_directionArrow, color, quad, -10f, 1280f, false, true);
		}
	}

	/// <summary>
	/// The static buffer is rebuilt from the start node of every segment in the plane transport
	/// service. A node that starts several of these segments is checked once for each of them, and
	/// every match adds its arrows. The result is then copied into the given list while its monitor
	/// is held.
	/// </summary>
	private static void RefreshDirectionArrows (FastList<HelperDirection2> arrows) {
       NetManager instance = NetManager.instance;
       m_directionArrowsBuffer.Clear();
	   // Get segments within the plane transport service
       FastList<ushort> serviceSegments = instance.GetServiceSegments(ItemClass.Service.PublicTransport, ItemClass.SubService.PublicTransportPlane);
       for (int i = 0; i < serviceSegments.m_size; i++) {
		   // Attempt to create a pair of direction arrows for each segment
          TryAddDirectionArrows (instance.m_segments.m_buffer[(int)serviceSegments[i]].m_startNode);
       }
       // This spins until the list's monitor is taken. The list is cleared and refilled in full
       // before the lock is released.
       while (!Monitor.TryEnter(arrows, SimulationManager.SYNCHRONIZE_TIMEOUT)) {
       }
       try {
          arrows.Clear();
          for (int j = 0; j < m_directionArrowsBuffer.m_size; j++) {
             HelperDirection2 helperDirection = m_directionArrowsBuffer.m_buffer[j];
             arrows.Add(helperDirection);
          }
       } finally {
          Monitor.Exit(arrows);
       }
    }
}
