/*
 * Appends the mesh data that one network node adds to a render group, choosing one of three paths
 * from the node's flags. Junctions are drawn in two passes. The first emits direct-connect pieces
 * that bridge pairs of nearly opposite connected segments. The second emits one piece per segment,
 * curving toward that segment's left and right neighbours. End nodes get a cap built from their
 * segment's two corners, and bend nodes get a curved piece between their two segments, drawn with
 * segment meshes and node meshes. The first junction pass writes per-slot directions into the
 * node's simulation buffers, and GetCenterPositions turns them into centre positions that the
 * second pass reads back.
 */
using System;
using ColossalFramework;
using ColossalFramework.Globalization;
using ColossalFramework.Math;
using UnityEngine;
public partial struct NetNode
{
	/// <summary>
	/// Mask used in each direct-connect filter below: a node mesh with a non-zero connect group
	/// passes only if its group, the partner info's connect group and this mask share a bit.
	/// </summary>
	private const NetInfo.ConnectGroup DirectConnectGroupMask = (NetInfo.ConnectGroup)268374015;

	/// <summary>
	/// Entry point for one node and one layer. vertexIndex and triangleIndex are handed by ref to
	/// every overload and to Notification, so each call continues where the last one stopped. min,
	/// max and the two distances are only widened here, never reset, so the caller seeds them
	/// before a group is built. requireSurfaceMaps is passed through by ref to each mesh overload.
	/// </summary>
	public void PopulateGroupData(ushort nodeID, int groupX, int groupZ, int layer, ref int vertexIndex, ref int triangleIndex, Vector3 groupPosition, RenderGroup.MeshData data, ref Vector3 min, ref Vector3 max, ref float maxRenderDistance, ref float maxInstanceDistance, ref bool requireSurfaceMaps)
	{
		// The node's own prefab info. It drives the layer tests and the whole end and bend paths,
		// while the junction passes mostly take meshes from each segment's info.
		NetInfo info = this.Info;
		// Problem icons are added only on the notification layer and never for Temporary nodes.
		// This does not set rendered, so an icon alone does not widen the bounds or distances at
		// the end.
		if (this.m_problems.IsNotNone && layer == Singleton<NotificationManager>.instance.m_notificationLayer && (this.m_flags & NetNode.Flags.Temporary) == NetNode.Flags.None)
		{
			Vector3 position = this.m_position;
			// The icon position is raised above the node position by the prefab's m_maxHeight.
			position.y += info.m_maxHeight;
			Notification.PopulateGroupData(this.m_problems, position, 1f, groupX, groupZ, ref vertexIndex, ref triangleIndex, groupPosition, data, ref min, ref max, ref maxRenderDistance, ref maxInstanceDistance);
		}
		// Set by whichever path finds meshes to emit; it gates the bounds and distance update at
		// the end.
		bool rendered = false;
		NetManager instance = Singleton<NetManager>.instance;
		// Junction path. Slots 0 to 7 are read with GetSegment, and a zero ID marks an empty slot
		// that is skipped in every loop.
		if ((this.m_flags & NetNode.Flags.Junction) != NetNode.Flags.None)
		{
			for (int i = 0; i < 8; i++)
			{
				ushort segment = this.GetSegment(i);
				if (segment != 0)
				{
					NetInfo segmentInfo = instance.m_segments.m_buffer[segment].Info;
					ItemClass connectionClass = segmentInfo.GetConnectionClass();
					// Picks the segment's start direction if this node is its start node,
					// otherwise its end direction; the partner's direction is chosen the same way.
					Vector3 direction = ((nodeID == instance.m_segments.m_buffer[segment].m_startNode) ? instance.m_segments.m_buffer[segment].m_startDirection : instance.m_segments.m_buffer[segment].m_endDirection);
					// Largest XZ dot with any connecting partner. It stays -1 if nothing connects,
					// which makes this slot's stored delta direction zero after the loop.
					float maxDot = -1f;
					for (int j = 0; j < 8; j++)
					{
						ushort otherSegment = this.GetSegment(j);
						if (otherSegment != 0 && otherSegment != segment)
						{
							NetInfo otherInfo = instance.m_segments.m_buffer[otherSegment].Info;
							ItemClass otherConnectionClass = otherInfo.GetConnectionClass();
							// Layer filter: the pair counts only if the node's info or either
							// segment's info has this layer's bit, e.g. layer 3 tests mask 8.
							if (((info.m_netLayers | segmentInfo.m_netLayers | otherInfo.m_netLayers) & (1 << layer)) != 0)
							{
								// Two segments connect when they share a service and, if either
								// one is restricted to its own connection group, their connect
								// groups overlap.
								bool connects = connectionClass.m_service == otherConnectionClass.m_service;
								connects = connects && ((!segmentInfo.m_onlySameConnectionGroup && !otherInfo.m_onlySameConnectionGroup) || (segmentInfo.m_connectGroup & otherInfo.m_connectGroup) != 0);
								// Either side's m_nodeConnectGroups overlapping the other side's
								// m_connectGroup also makes them connect, which bypasses the
								// service and group checks above.
								connects = connects || (segmentInfo.m_nodeConnectGroups & otherInfo.m_connectGroup) != 0;
								connects = connects || (otherInfo.m_nodeConnectGroups & segmentInfo.m_connectGroup) != 0;
								if (connects)
								{
									Vector3 otherDirection = ((nodeID == instance.m_segments.m_buffer[otherSegment].m_startNode) ? instance.m_segments.m_buffer[otherSegment].m_startDirection : instance.m_segments.m_buffer[otherSegment].m_endDirection);
									// Dot product in the XZ plane only, so height differences do
									// not affect it; e.g. (1,0) against (-1,0) gives -1.
									float dot = direction.x * otherDirection.x + direction.z * otherDirection.z;
									// maxDot collects every connecting partner before the j > i
									// filter, so it is complete for slot i when the inner loop
									// ends.
									maxDot = Mathf.Max(maxDot, dot);
									// A side wants a direct renderer if its info requires one and
									// it either has no node connect groups or they include the
									// partner's connect group.
									bool segmentDirect = segmentInfo.m_requireDirectRenderers && (segmentInfo.m_nodeConnectGroups == 0 || (segmentInfo.m_nodeConnectGroups & otherInfo.m_connectGroup) != 0);
									bool otherDirect = otherInfo.m_requireDirectRenderers && (otherInfo.m_nodeConnectGroups == 0 || (otherInfo.m_nodeConnectGroups & segmentInfo.m_connectGroup) != 0);
									// j > i handles each unordered pair once, so a pair is not
									// emitted a second time with its roles swapped.
									if (j > i && (segmentDirect || otherDirect))
									{
										// Pairs are bridged only when they run close to straight
										// through. Example: if the smaller m_maxTurnAngleCos is
										// 0.5, turnLimit is -0.49, so dot -0.8 passes and dot 0 (a
										// right angle) does not.
										float turnLimit = 0.01f - Mathf.Min(segmentInfo.m_maxTurnAngleCos, otherInfo.m_maxTurnAngleCos);
										if (dot < turnLimit)
										{
											float segmentPriority;
											if (segmentDirect)
											{
												segmentPriority = segmentInfo.m_netAI.GetNodeInfoPriority(segment, ref instance.m_segments.m_buffer[segment]);
											}
											else
											{
												// A side that is not direct gets -1E+08, so it loses
												// to any real priority and the direct side supplies
												// the meshes.
												segmentPriority = -1E+08f;
											}
											float otherPriority;
											if (otherDirect)
											{
												otherPriority = otherInfo.m_netAI.GetNodeInfoPriority(otherSegment, ref instance.m_segments.m_buffer[otherSegment]);
											}
											else
											{
												otherPriority = -1E+08f;
											}
											// The higher GetNodeInfoPriority decides whose node
											// meshes bridge the pair, and a tie goes to slot i's
											// segment. The two branches mirror each other: they
											// differ in which info supplies meshes and which end
											// gets resized.
											if (segmentPriority >= otherPriority)
											{
												if (segmentInfo.m_nodes != null && segmentInfo.m_nodes.Length != 0)
												{
													// rendered is set as soon as the winning info has
													// node meshes, even if the filter below rejects
													// every one of them.
													rendered = true;
													float vScale = segmentInfo.m_netAI.GetVScale();
													Vector3 startLeft = Vector3.zero;
													Vector3 startRight = Vector3.zero;
													Vector3 endLeft = Vector3.zero;
													Vector3 endRight = Vector3.zero;
													Vector3 startLeftDir = Vector3.zero;
													Vector3 startRightDir = Vector3.zero;
													Vector3 endLeftDir = Vector3.zero;
													Vector3 endRightDir = Vector3.zero;
													bool isStart = instance.m_segments.m_buffer[segment].m_startNode == nodeID;
													bool smooth;
													// The fourth argument false fills the Left variables
													// and true fills the Right ones. For the partner the
													// flag is reversed, so its corners are paired the
													// other way round across the node.
													instance.m_segments.m_buffer[segment].CalculateCorner(segment, true, isStart, false, out startLeft, out startLeftDir, out smooth);
													instance.m_segments.m_buffer[segment].CalculateCorner(segment, true, isStart, true, out startRight, out startRightDir, out smooth);
													isStart = instance.m_segments.m_buffer[otherSegment].m_startNode == nodeID;
													instance.m_segments.m_buffer[otherSegment].CalculateCorner(otherSegment, true, isStart, true, out endLeft, out endLeftDir, out smooth);
													instance.m_segments.m_buffer[otherSegment].CalculateCorner(otherSegment, true, isStart, false, out endRight, out endRightDir, out smooth);
													// Resizes the partner's end so its width matches the
													// rendering segment. Example: halfWidth 8 here and 4
													// on the partner gives 8/4*0.5-0.5 = 0.5, so each
													// end corner moves out by half the span and the span
													// doubles. Equal widths give 0 and leave the corners
													// unchanged.
													Vector3 widthOffset = (endRight - endLeft) * (segmentInfo.m_halfWidth / otherInfo.m_halfWidth * 0.5f - 0.5f);
													endLeft -= widthOffset;
													endRight += widthOffset;
													Vector3 leftMiddle1;
													Vector3 leftMiddle2;
													// Two middle control points are computed for each
													// side, with the corner directions passed negated.
													NetSegment.CalculateMiddlePoints(startLeft, -startLeftDir, endLeft, -endLeftDir, true, true, out leftMiddle1, out leftMiddle2);
													Vector3 rightMiddle1;
													Vector3 rightMiddle2;
													NetSegment.CalculateMiddlePoints(startRight, -startRightDir, endRight, -endRightDir, true, true, out rightMiddle1, out rightMiddle2);
													// The left matrix takes the left curve first and the
													// right curve second, and the right matrix swaps
													// them; both also receive groupPosition and vScale.
													Matrix4x4 leftMatrix = NetSegment.CalculateControlMatrix(startLeft, leftMiddle1, leftMiddle2, endLeft, startRight, rightMiddle1, rightMiddle2, endRight, groupPosition, vScale);
													Matrix4x4 rightMatrix = NetSegment.CalculateControlMatrix(startRight, rightMiddle1, rightMiddle2, endRight, startLeft, leftMiddle1, leftMiddle2, endLeft, groupPosition, vScale);
													// Inverse half-width and inverse length of the
													// rendering info, e.g. halfWidth 8 and length 64
													// give 0.0625 and 0.015625.
													Vector4 meshScale = new Vector4(0.5f / segmentInfo.m_halfWidth, 1f / segmentInfo.m_segmentLength, 1f, 1f);
													Vector4 colorStart;
													Vector4 colorEnd;
													// With junction blending, both colour halves use the
													// node's colour location. Otherwise the start comes
													// from this segment's location and the end from the
													// partner's.
													if (NetNode.BlendJunction(nodeID))
													{
														colorStart = RenderManager.GetColorLocation(86016U + nodeID);
														colorEnd = colorStart;
													}
													else
													{
														colorStart = RenderManager.GetColorLocation(49152U + segment);
														colorEnd = RenderManager.GetColorLocation(49152U + otherSegment);
													}
													// x and y come from the start location and z and w
													// from the end location. w is overwritten by wind
													// speed for meshes that require it.
													Vector4 color = new Vector4(colorStart.x, colorStart.y, colorEnd.x, colorEnd.y);
													// Adds OnSegmentStart or OnSegmentEnd for slot i's
													// segment. Start node and not inverted gives Start,
													// start node and inverted gives End, end node and
													// not inverted gives End, and end node and inverted
													// gives Start.
													NetNode.FlagsLong nodeFlags = this.flags;
													if (instance.m_segments.m_buffer[segment].m_startNode == nodeID)
													{
														if ((instance.m_segments.m_buffer[segment].m_flags & NetSegment.Flags.Invert) == NetSegment.Flags.None)
														{
															nodeFlags |= NetNode.FlagsLong.OnSegmentStart;
														}
														else
														{
															nodeFlags |= NetNode.FlagsLong.OnSegmentEnd;
														}
													}
													else if (instance.m_segments.m_buffer[segment].m_endNode == nodeID)
													{
														if ((instance.m_segments.m_buffer[segment].m_flags & NetSegment.Flags.Invert) == NetSegment.Flags.None)
														{
															nodeFlags |= NetNode.FlagsLong.OnSegmentEnd;
														}
														else
														{
															nodeFlags |= NetNode.FlagsLong.OnSegmentStart;
														}
													}
													for (int k = 0; k < segmentInfo.m_nodes.Length; k++)
													{
														NetInfo.Node node = segmentInfo.m_nodes[k];
														// A mesh qualifies when it is on this layer, has a
														// combined LOD and is direct-connect. Its connect
														// group must also be zero or share a masked bit with
														// the partner's group, and its flag and tag checks
														// must pass against the partner's info.
														if (node.m_layer == layer && node.m_combinedLod != null && node.m_directConnect && (node.m_connectGroup == 0 || (node.m_connectGroup & otherInfo.m_connectGroup & DirectConnectGroupMask) != 0) && node.CheckFlags(nodeFlags) && node.CheckTags(nodeID, ref this, instance.m_segments.m_buffer[otherSegment].Info))
														{
															// Per-mesh copies, so one mesh's wind speed or
															// mirrored scale does not leak into the next mesh.
															Vector4 nodeColor = color;
															Vector4 nodeMeshScale = meshScale;
															if (node.m_requireWindSpeed)
															{
																nodeColor.w = Singleton<WeatherManager>.instance.GetWindSpeed(this.m_position);
															}
															if ((node.m_connectGroup & NetInfo.ConnectGroup.Oneway) != 0)
															{
																// Forward means the node is the segment's start and
																// the segment is not inverted, or the node is its
																// end and the segment is inverted.
																bool segmentForward = instance.m_segments.m_buffer[segment].m_startNode == nodeID == ((instance.m_segments.m_buffer[segment].m_flags & NetSegment.Flags.Invert) == NetSegment.Flags.None);
																// If the partner's forward and backward vehicle lane
																// flags differ, or the mesh is Directional, a pair
																// with the same forward value is skipped.
																if (otherInfo.m_hasBackwardVehicleLanes != otherInfo.m_hasForwardVehicleLanes || (node.m_connectGroup & NetInfo.ConnectGroup.Directional) != 0)
																{
																	bool otherForward = instance.m_segments.m_buffer[otherSegment].m_startNode == nodeID == ((instance.m_segments.m_buffer[otherSegment].m_flags & NetSegment.Flags.Invert) == NetSegment.Flags.None);
																	if (segmentForward == otherForward)
																	{
																		continue;
																	}
																}
																// A forward segment needs OnewayStart. Otherwise
																// OnewayEnd is needed, and the mesh's x and y scales
																// are negated to mirror it.
																if (segmentForward)
																{
																	if ((node.m_connectGroup & NetInfo.ConnectGroup.OnewayStart) == 0)
																	{
																		continue;
																	}
																}
																else
																{
																	if ((node.m_connectGroup & NetInfo.ConnectGroup.OnewayEnd) == 0)
																	{
																		continue;
																	}
																	nodeMeshScale.x = -nodeMeshScale.x;
																	nodeMeshScale.y = -nodeMeshScale.y;
																}
															}
															// Two-matrix overload, fed with the winning info's
															// control matrices, scale and colour.
															this.PopulateGroupData(segmentInfo, node, leftMatrix, rightMatrix, nodeMeshScale, nodeColor, ref vertexIndex, ref triangleIndex, data, ref requireSurfaceMaps);
														}
													}
												}
											}
											else if (otherInfo.m_nodes != null && otherInfo.m_nodes.Length != 0)
											{
												// The partner's priority is higher, so its node
												// meshes bridge the pair, and the width adjustment
												// moves to this segment's corners.
												rendered = true;
												float vScale = otherInfo.m_netAI.GetVScale();
												Vector3 startLeft = Vector3.zero;
												Vector3 startRight = Vector3.zero;
												Vector3 endLeft = Vector3.zero;
												Vector3 endRight = Vector3.zero;
												Vector3 startLeftDir = Vector3.zero;
												Vector3 startRightDir = Vector3.zero;
												Vector3 endLeftDir = Vector3.zero;
												Vector3 endRightDir = Vector3.zero;
												bool isStart = instance.m_segments.m_buffer[segment].m_startNode == nodeID;
												bool smooth;
												instance.m_segments.m_buffer[segment].CalculateCorner(segment, true, isStart, false, out startLeft, out startLeftDir, out smooth);
												instance.m_segments.m_buffer[segment].CalculateCorner(segment, true, isStart, true, out startRight, out startRightDir, out smooth);
												isStart = instance.m_segments.m_buffer[otherSegment].m_startNode == nodeID;
												instance.m_segments.m_buffer[otherSegment].CalculateCorner(otherSegment, true, isStart, true, out endLeft, out endLeftDir, out smooth);
												instance.m_segments.m_buffer[otherSegment].CalculateCorner(otherSegment, true, isStart, false, out endRight, out endRightDir, out smooth);
												// Same width rule applied at this segment's end.
												// Example: partner halfWidth 4 against 8 here gives
												// 4/8*0.5-0.5 = -0.25, so each corner moves in by a
												// quarter and the span halves.
												Vector3 widthOffset = (startRight - startLeft) * (otherInfo.m_halfWidth / segmentInfo.m_halfWidth * 0.5f - 0.5f);
												startLeft -= widthOffset;
												startRight += widthOffset;
												Vector3 leftMiddle1;
												Vector3 leftMiddle2;
												NetSegment.CalculateMiddlePoints(startLeft, -startLeftDir, endLeft, -endLeftDir, true, true, out leftMiddle1, out leftMiddle2);
												Vector3 rightMiddle1;
												Vector3 rightMiddle2;
												NetSegment.CalculateMiddlePoints(startRight, -startRightDir, endRight, -endRightDir, true, true, out rightMiddle1, out rightMiddle2);
												Matrix4x4 leftMatrix = NetSegment.CalculateControlMatrix(startLeft, leftMiddle1, leftMiddle2, endLeft, startRight, rightMiddle1, rightMiddle2, endRight, groupPosition, vScale);
												Matrix4x4 rightMatrix = NetSegment.CalculateControlMatrix(startRight, rightMiddle1, rightMiddle2, endRight, startLeft, leftMiddle1, leftMiddle2, endLeft, groupPosition, vScale);
												// Scale is taken from the partner's info because its
												// meshes are the ones emitted.
												Vector4 meshScale = new Vector4(0.5f / otherInfo.m_halfWidth, 1f / otherInfo.m_segmentLength, 1f, 1f);
												Vector4 colorStart;
												Vector4 colorEnd;
												if (NetNode.BlendJunction(nodeID))
												{
													colorStart = RenderManager.GetColorLocation(86016U + nodeID);
													colorEnd = colorStart;
												}
												else
												{
													colorStart = RenderManager.GetColorLocation(49152U + segment);
													colorEnd = RenderManager.GetColorLocation(49152U + otherSegment);
												}
												Vector4 color = new Vector4(colorStart.x, colorStart.y, colorEnd.x, colorEnd.y);
												NetNode.FlagsLong nodeFlags = this.flags;
												if (instance.m_segments.m_buffer[segment].m_startNode == nodeID)
												{
													if ((instance.m_segments.m_buffer[segment].m_flags & NetSegment.Flags.Invert) == NetSegment.Flags.None)
													{
														nodeFlags |= NetNode.FlagsLong.OnSegmentStart;
													}
													else
													{
														nodeFlags |= NetNode.FlagsLong.OnSegmentEnd;
													}
												}
												else if (instance.m_segments.m_buffer[segment].m_endNode == nodeID)
												{
													if ((instance.m_segments.m_buffer[segment].m_flags & NetSegment.Flags.Invert) == NetSegment.Flags.None)
													{
														nodeFlags |= NetNode.FlagsLong.OnSegmentEnd;
													}
													else
													{
														nodeFlags |= NetNode.FlagsLong.OnSegmentStart;
													}
												}
												for (int k = 0; k < otherInfo.m_nodes.Length; k++)
												{
													NetInfo.Node node = otherInfo.m_nodes[k];
													// Same filter as the other branch, but the connect
													// group and tag checks are made against slot i's
													// segment info.
													if (node.m_layer == layer && node.m_combinedLod != null && node.m_directConnect && (node.m_connectGroup == 0 || (node.m_connectGroup & segmentInfo.m_connectGroup & DirectConnectGroupMask) != 0) && node.CheckFlags(nodeFlags) && node.CheckTags(nodeID, ref this, instance.m_segments.m_buffer[segment].Info))
													{
														Vector4 nodeColor = color;
														Vector4 nodeMeshScale = meshScale;
														if (node.m_requireWindSpeed)
														{
															nodeColor.w = Singleton<WeatherManager>.instance.GetWindSpeed(this.m_position);
														}
														if ((node.m_connectGroup & NetInfo.ConnectGroup.Oneway) != 0)
														{
															// Mirrored one-way rule: the partner's forward value
															// decides. A forward partner needs OnewayStart and
															// gets the negated scale, and a backward one needs
															// OnewayEnd.
															bool otherForward = instance.m_segments.m_buffer[otherSegment].m_startNode == nodeID == ((instance.m_segments.m_buffer[otherSegment].m_flags & NetSegment.Flags.Invert) == NetSegment.Flags.None);
															if (segmentInfo.m_hasBackwardVehicleLanes != segmentInfo.m_hasForwardVehicleLanes || (node.m_connectGroup & NetInfo.ConnectGroup.Directional) != 0)
															{
																bool segmentForward = instance.m_segments.m_buffer[segment].m_startNode == nodeID == ((instance.m_segments.m_buffer[segment].m_flags & NetSegment.Flags.Invert) == NetSegment.Flags.None);
																if (segmentForward == otherForward)
																{
																	continue;
																}
															}
															if (otherForward)
															{
																if ((node.m_connectGroup & NetInfo.ConnectGroup.OnewayStart) == 0)
																{
																	continue;
																}
																nodeMeshScale.x = -nodeMeshScale.x;
																nodeMeshScale.y = -nodeMeshScale.y;
															}
															else
															{
																if ((node.m_connectGroup & NetInfo.ConnectGroup.OnewayEnd) == 0)
																{
																	continue;
																}
															}
														}
														this.PopulateGroupData(otherInfo, node, leftMatrix, rightMatrix, nodeMeshScale, nodeColor, ref vertexIndex, ref triangleIndex, data, ref requireSurfaceMaps);
													}
												}
											}
										}
									}
								}
							}
						}
					}
					// Stores this slot's direction scaled by 2 + 2*maxDot for GetCenterPositions.
					// A straight-through partner (maxDot -1) gives length 0, a right-angle one (0)
					// gives length 2, and no partner also gives 0. Empty slots are not written
					// here and keep their earlier contents.
					this.m_deltaDirBufferSimulation[i] = direction * (2f + maxDot * 2f);
				}
			}
			// Runs after every slot's delta direction is stored, and fills m_posBufferSimulation,
			// which the segment pass below reads as centres.
			this.GetCenterPositions(nodeID, this.m_deltaDirBufferSimulation, this.m_posBufferSimulation);
			for (int m = 0; m < 8; m++)
			{
				// Sets the height of all eight positions to the node height plus
				// m_heightOffset/64, e.g. an offset of 64 adds 1.
				this.m_posBufferSimulation[m].y = this.m_position.y + (float)this.m_heightOffset * 0.015625f;
			}
			// Second junction pass. It runs only if the node's own info is on this layer and
			// requires segment renderers, and gives each segment its own piece reaching toward its
			// neighbours.
			if ((info.m_netLayers & (1 << layer)) != 0 && info.m_requireSegmentRenderers)
			{
				for (int n = 0; n < 8; n++)
				{
					ushort segment = this.GetSegment(n);
					if (segment != 0)
					{
						NetInfo segmentInfo = instance.m_segments.m_buffer[segment].Info;
						if (segmentInfo.m_nodes != null && segmentInfo.m_nodes.Length != 0)
						{
							rendered = true;
							float vScale = segmentInfo.m_netAI.GetVScale();
							Vector3 cornerLeft = Vector3.zero;
							Vector3 cornerRight = Vector3.zero;
							Vector3 cornerLeftDir = Vector3.zero;
							Vector3 cornerRightDir = Vector3.zero;
							Vector3 leftTargetA = Vector3.zero;
							Vector3 leftTargetB = Vector3.zero;
							Vector3 leftTargetDirA = Vector3.zero;
							Vector3 leftTargetDirB = Vector3.zero;
							Vector3 rightTargetA = Vector3.zero;
							Vector3 rightTargetB = Vector3.zero;
							Vector3 rightTargetDirA = Vector3.zero;
							Vector3 rightTargetDirB = Vector3.zero;
							Matrix4x4 leftMatrix;
							Matrix4x4 rightMatrix;
							Matrix4x4 leftMatrix2;
							Matrix4x4 rightMatrix2;
							Vector4 meshScale;
							Vector4 centerPos;
							Vector4 sideScale;
							NetSegment netSegment = instance.m_segments.m_buffer[segment];
							ItemClass connectionClass = segmentInfo.GetConnectionClass();
							Vector3 direction = ((nodeID == netSegment.m_startNode) ? netSegment.m_startDirection : netSegment.m_endDirection);
							// Scores start at -4, below any reachable score, so the first
							// candidate always claims both sides.
							float leftDot = -4f;
							float rightDot = -4f;
							ushort leftSegment = 0;
							ushort rightSegment = 0;
							for (int k = 0; k < 8; k++)
							{
								ushort otherSegment = this.GetSegment(k);
								if (otherSegment != 0 && otherSegment != segment)
								{
									NetInfo otherInfo = instance.m_segments.m_buffer[otherSegment].Info;
									ItemClass otherConnectionClass = otherInfo.GetConnectionClass();
									// Same service and group test as the first pass, but without
									// the layer test or the m_nodeConnectGroups alternatives.
									if (connectionClass.m_service == otherConnectionClass.m_service && ((!segmentInfo.m_onlySameConnectionGroup && !otherInfo.m_onlySameConnectionGroup) || (segmentInfo.m_connectGroup & otherInfo.m_connectGroup) != 0))
									{
										NetSegment otherNetSegment = instance.m_segments.m_buffer[otherSegment];
										Vector3 otherDirection = ((nodeID == otherNetSegment.m_startNode) ? otherNetSegment.m_startDirection : otherNetSegment.m_endDirection);
										float dot = direction.x * otherDirection.x + direction.z * otherDirection.z;
										// The sign of the XZ cross product puts the candidate on
										// one side. On that side it scores its dot (-1 to 1), and
										// on the other side -2 - dot (-3 to -1). A same-side
										// candidate therefore always beats an opposite-side one,
										// and among opposite-side candidates the smallest dot
										// wins. Example: a single candidate with dot 0.2 becomes
										// left (0.2) and also right (-2.2).
										if (otherDirection.z * direction.x - otherDirection.x * direction.z < 0f)
										{
											if (dot > leftDot)
											{
												leftDot = dot;
												leftSegment = otherSegment;
											}
											dot = -2f - dot;
											if (dot > rightDot)
											{
												rightDot = dot;
												rightSegment = otherSegment;
											}
										}
										else
										{
											if (dot > rightDot)
											{
												rightDot = dot;
												rightSegment = otherSegment;
											}
											dot = -2f - dot;
											if (dot > leftDot)
											{
												leftDot = dot;
												leftSegment = otherSegment;
											}
										}
									}
								}
							}
							bool isStart = netSegment.m_startNode == nodeID;
							bool smooth;
							netSegment.CalculateCorner(segment, true, isStart, false, out cornerLeft, out cornerLeftDir, out smooth);
							netSegment.CalculateCorner(segment, true, isStart, true, out cornerRight, out cornerRightDir, out smooth);
							// The scoring sets both sides from any connecting candidate, so this
							// branch runs whenever at least one other segment connects. Otherwise
							// the curves are built back onto this segment's own corners, as in the
							// end-node path.
							if (leftSegment != 0 && rightSegment != 0)
							{
								// Pavement share of the half-width, halved: pavement 3 on
								// halfWidth 8 gives 0.1875. It is then averaged with the
								// neighbour's share.
								float leftPavement = segmentInfo.m_pavementWidth / segmentInfo.m_halfWidth * 0.5f;
								float leftWidthScale = 1f;
								if (leftSegment != 0)
								{
									NetSegment leftNetSegment = instance.m_segments.m_buffer[leftSegment];
									NetInfo leftInfo = leftNetSegment.Info;
									isStart = leftNetSegment.m_startNode == nodeID;
									// The neighbour's corners are taken right then left, into A
									// and B, so A pairs with this segment's left corner.
									leftNetSegment.CalculateCorner(leftSegment, true, isStart, true, out leftTargetA, out leftTargetDirA, out smooth);
									leftNetSegment.CalculateCorner(leftSegment, true, isStart, false, out leftTargetB, out leftTargetDirB, out smooth);
									float leftInfoPavement = leftInfo.m_pavementWidth / leftInfo.m_halfWidth * 0.5f;
									leftPavement = (leftPavement + leftInfoPavement) * 0.5f;
									// Ratio of this half-width to the mean of both half-widths: 8
									// here and 4 on the neighbour give 16/12, about 1.33; equal
									// widths give 1.
									leftWidthScale = 2f * segmentInfo.m_halfWidth / (segmentInfo.m_halfWidth + leftInfo.m_halfWidth);
								}
								float rightPavement = segmentInfo.m_pavementWidth / segmentInfo.m_halfWidth * 0.5f;
								float rightWidthScale = 1f;
								if (rightSegment != 0)
								{
									NetSegment rightNetSegment = instance.m_segments.m_buffer[rightSegment];
									NetInfo rightInfo = rightNetSegment.Info;
									isStart = rightNetSegment.m_startNode == nodeID;
									rightNetSegment.CalculateCorner(rightSegment, true, isStart, true, out rightTargetA, out rightTargetDirA, out smooth);
									rightNetSegment.CalculateCorner(rightSegment, true, isStart, false, out rightTargetB, out rightTargetDirB, out smooth);
									float rightInfoPavement = rightInfo.m_pavementWidth / rightInfo.m_halfWidth * 0.5f;
									rightPavement = (rightPavement + rightInfoPavement) * 0.5f;
									rightWidthScale = 2f * segmentInfo.m_halfWidth / (segmentInfo.m_halfWidth + rightInfo.m_halfWidth);
								}
								Vector3 middleA1;
								Vector3 middleA2;
								// Four curves: the left corner to the left neighbour's A corner
								// and the right corner to its B corner, then the same two toward
								// the right neighbour.
								NetSegment.CalculateMiddlePoints(cornerLeft, -cornerLeftDir, leftTargetA, -leftTargetDirA, true, true, out middleA1, out middleA2);
								Vector3 middleB1;
								Vector3 middleB2;
								NetSegment.CalculateMiddlePoints(cornerRight, -cornerRightDir, leftTargetB, -leftTargetDirB, true, true, out middleB1, out middleB2);
								Vector3 middleC1;
								Vector3 middleC2;
								NetSegment.CalculateMiddlePoints(cornerLeft, -cornerLeftDir, rightTargetA, -rightTargetDirA, true, true, out middleC1, out middleC2);
								Vector3 middleD1;
								Vector3 middleD2;
								NetSegment.CalculateMiddlePoints(cornerRight, -cornerRightDir, rightTargetB, -rightTargetDirB, true, true, out middleD1, out middleD2);
								// Each matrix repeats one curve for both of its inputs, unlike the
								// direct-connect matrices, which pair a left curve with a right
								// curve.
								leftMatrix = NetSegment.CalculateControlMatrix(cornerLeft, middleA1, middleA2, leftTargetA, cornerLeft, middleA1, middleA2, leftTargetA, groupPosition, vScale);
								rightMatrix = NetSegment.CalculateControlMatrix(cornerRight, middleB1, middleB2, leftTargetB, cornerRight, middleB1, middleB2, leftTargetB, groupPosition, vScale);
								leftMatrix2 = NetSegment.CalculateControlMatrix(cornerLeft, middleC1, middleC2, rightTargetA, cornerLeft, middleC1, middleC2, rightTargetA, groupPosition, vScale);
								rightMatrix2 = NetSegment.CalculateControlMatrix(cornerRight, middleD1, middleD2, rightTargetB, cornerRight, middleD1, middleD2, rightTargetB, groupPosition, vScale);
								// z is 0.5 minus the pavement share and w is the share itself,
								// e.g. 0.3125 and 0.1875 for pavement 3 on halfWidth 8.
								meshScale = new Vector4(0.5f / segmentInfo.m_halfWidth, 1f / segmentInfo.m_segmentLength, 0.5f - segmentInfo.m_pavementWidth / segmentInfo.m_halfWidth * 0.5f, segmentInfo.m_pavementWidth / segmentInfo.m_halfWidth * 0.5f);
								// Centre is this slot's buffered position, offset by
								// groupPosition. Its w becomes the mean of the four matrices' m33
								// entries.
								centerPos = this.m_posBufferSimulation[n] - groupPosition;
								centerPos.w = (leftMatrix.m33 + rightMatrix.m33 + leftMatrix2.m33 + rightMatrix2.m33) * 0.25f;
								// Left pavement share and width ratio go in x and y, right ones in
								// z and w.
								sideScale = new Vector4(leftPavement, leftWidthScale, rightPavement, rightWidthScale);
							}
							else
							{
								// With no neighbour, this slot's buffer entry is moved to the XZ
								// midpoint of the segment's two corners before it is read as the
								// centre.
								this.m_posBufferSimulation[n].x = (cornerLeft.x + cornerRight.x) * 0.5f;
								this.m_posBufferSimulation[n].z = (cornerLeft.z + cornerRight.z) * 0.5f;
								// Targets are this segment's own corners crossed over, so each
								// curve runs from one corner to the other. The middle points are
								// pushed backward and forward along the corner directions to make
								// two curves per corner.
								leftTargetA = cornerRight;
								leftTargetB = cornerLeft;
								leftTargetDirA = cornerRightDir;
								leftTargetDirB = cornerLeftDir;
								// The end radius is scaled by about 4/3 to set how far the control
								// points are pushed.
								float endRadius = info.m_netAI.GetEndRadius() * 1.33333337f;
								Vector3 leftBack = cornerLeft - cornerLeftDir * endRadius;
								Vector3 leftTargetBack = leftTargetA - leftTargetDirA * endRadius;
								Vector3 rightBack = cornerRight - cornerRightDir * endRadius;
								Vector3 rightTargetBack = leftTargetB - leftTargetDirB * endRadius;
								Vector3 leftFront = cornerLeft + cornerLeftDir * endRadius;
								Vector3 leftTargetFront = leftTargetA + leftTargetDirA * endRadius;
								Vector3 rightFront = cornerRight + cornerRightDir * endRadius;
								Vector3 rightTargetFront = leftTargetB + leftTargetDirB * endRadius;
								leftMatrix = NetSegment.CalculateControlMatrix(cornerLeft, leftBack, leftTargetBack, leftTargetA, cornerLeft, leftBack, leftTargetBack, leftTargetA, groupPosition, vScale);
								rightMatrix = NetSegment.CalculateControlMatrix(cornerRight, rightFront, rightTargetFront, leftTargetB, cornerRight, rightFront, rightTargetFront, leftTargetB, groupPosition, vScale);
								leftMatrix2 = NetSegment.CalculateControlMatrix(cornerLeft, leftFront, leftTargetFront, leftTargetA, cornerLeft, leftFront, leftTargetFront, leftTargetA, groupPosition, vScale);
								rightMatrix2 = NetSegment.CalculateControlMatrix(cornerRight, rightBack, rightTargetBack, leftTargetB, cornerRight, rightBack, rightTargetBack, leftTargetB, groupPosition, vScale);
								// Row 3 of each of the four matrices gains 0.2 in every entry
								// before centerPos.w averages their m33.
								leftMatrix.SetRow(3, leftMatrix.GetRow(3) + new Vector4(0.2f, 0.2f, 0.2f, 0.2f));
								rightMatrix.SetRow(3, rightMatrix.GetRow(3) + new Vector4(0.2f, 0.2f, 0.2f, 0.2f));
								leftMatrix2.SetRow(3, leftMatrix2.GetRow(3) + new Vector4(0.2f, 0.2f, 0.2f, 0.2f));
								rightMatrix2.SetRow(3, rightMatrix2.GetRow(3) + new Vector4(0.2f, 0.2f, 0.2f, 0.2f));
								meshScale = new Vector4(0.5f / segmentInfo.m_halfWidth, 1f / segmentInfo.m_segmentLength, 0.5f - segmentInfo.m_pavementWidth / segmentInfo.m_halfWidth * 0.5f, segmentInfo.m_pavementWidth / segmentInfo.m_halfWidth * 0.5f);
								centerPos = this.m_posBufferSimulation[n] - groupPosition;
								centerPos.w = (leftMatrix.m33 + rightMatrix.m33 + leftMatrix2.m33 + rightMatrix2.m33) * 0.25f;
								// Without neighbours, both sides get this segment's own pavement
								// share and a width ratio of 1.
								sideScale = new Vector4(segmentInfo.m_pavementWidth / segmentInfo.m_halfWidth * 0.5f, 1f, segmentInfo.m_pavementWidth / segmentInfo.m_halfWidth * 0.5f, 1f);
							}
							Vector4 colorStart;
							Vector4 colorEnd;
							// When not blended, the colours pair this segment's location with the
							// node's location rather than with a neighbour's.
							if (NetNode.BlendJunction(nodeID))
							{
								colorStart = RenderManager.GetColorLocation(86016U + nodeID);
								colorEnd = colorStart;
							}
							else
							{
								colorStart = RenderManager.GetColorLocation(49152U + segment);
								colorEnd = RenderManager.GetColorLocation(86016U + nodeID);
							}
							Vector4 color = new Vector4(colorStart.x, colorStart.y, colorEnd.x, colorEnd.y);
							for (int k = 0; k < segmentInfo.m_nodes.Length; k++)
							{
								NetInfo.Node node = segmentInfo.m_nodes[k];
								// Only meshes that are not direct-connect are emitted here,
								// checked against the node's flags without OnSegmentStart or
								// OnSegmentEnd added.
								if (node.m_layer == layer && !node.m_directConnect && node.m_combinedLod != null && node.CheckFlags(this.flags) && node.CheckTags(nodeID, ref this, instance.m_segments.m_buffer[segment].Info))
								{
									Vector4 nodeColor = color;
									if (node.m_requireWindSpeed)
									{
										nodeColor.w = Singleton<WeatherManager>.instance.GetWindSpeed(this.m_position);
									}
									// Four-matrix overload, which also takes the centre and side
									// scales.
									this.PopulateGroupData(segmentInfo, node, leftMatrix, rightMatrix, leftMatrix2, rightMatrix2, meshScale, centerPos, sideScale, nodeColor, ref vertexIndex, ref triangleIndex, data, ref requireSurfaceMaps);
								}
							}
						}
					}
				}
			}
		}
		else if ((info.m_netLayers & (1 << layer)) != 0)
		{
			// End-node path, for nodes without the Junction flag whose info is on this layer.
			if ((this.m_flags & NetNode.Flags.End) != NetNode.Flags.None)
			{
				if (info.m_nodes != null && info.m_nodes.Length != 0)
				{
					rendered = true;
					// vScale for end caps is the AI's value divided by 1.5.
					float vScale = info.m_netAI.GetVScale() / 1.5f;
					Vector3 cornerLeft = Vector3.zero;
					Vector3 cornerRight = Vector3.zero;
					Vector3 endLeft = Vector3.zero;
					Vector3 endRight = Vector3.zero;
					Vector3 cornerLeftDir = Vector3.zero;
					Vector3 cornerRightDir = Vector3.zero;
					Vector3 endLeftDir = Vector3.zero;
					Vector3 endRightDir = Vector3.zero;
					bool extended = false;
					ushort lastSegment = 0;
					// Corners are recomputed for each occupied slot, so the last occupied slot
					// supplies the corners and lastSegment.
					for (int i = 0; i < 8; i++)
					{
						ushort segment = this.GetSegment(i);
						if (segment != 0)
						{
							NetSegment netSegment = instance.m_segments.m_buffer[segment];
							bool isStart = netSegment.m_startNode == nodeID;
							bool smooth;
							netSegment.CalculateCorner(segment, true, isStart, false, out cornerLeft, out cornerLeftDir, out smooth);
							netSegment.CalculateCorner(segment, true, isStart, true, out cornerRight, out cornerRightDir, out smooth);
							if (extended)
							{
								endLeftDir = -cornerLeftDir;
								endRightDir = -cornerRightDir;
								cornerLeftDir.y = 0.25f;
								cornerRightDir.y = 0.25f;
								endLeftDir.y = -5f;
								endRightDir.y = -5f;
								endLeft = cornerLeft - cornerLeftDir * 10f + endLeftDir * 10f;
								endRight = cornerRight - cornerRightDir * 10f + endRightDir * 10f;
							}
							else
							{
								// Crosses the corners over so that each cap curve runs from one
								// corner to the other.
								endLeft = cornerRight;
								endRight = cornerLeft;
								endLeftDir = cornerRightDir;
								endRightDir = cornerLeftDir;
							}
							lastSegment = segment;
						}
					}
					if (extended)
					{
						Vector3 leftMiddle1;
						Vector3 leftMiddle2;
						NetSegment.CalculateMiddlePoints(cornerLeft, -cornerLeftDir, endLeft, -endLeftDir, true, true, out leftMiddle1, out leftMiddle2);
						Vector3 rightMiddle1;
						Vector3 rightMiddle2;
						NetSegment.CalculateMiddlePoints(cornerRight, -cornerRightDir, endRight, -endRightDir, true, true, out rightMiddle1, out rightMiddle2);
						Matrix4x4 leftMatrix = NetSegment.CalculateControlMatrix(cornerLeft, leftMiddle1, leftMiddle2, endLeft, cornerRight, rightMiddle1, rightMiddle2, endRight, groupPosition, vScale);
						Matrix4x4 rightMatrix = NetSegment.CalculateControlMatrix(cornerRight, rightMiddle1, rightMiddle2, endRight, cornerLeft, leftMiddle1, leftMiddle2, endLeft, groupPosition, vScale);
						Vector4 meshScale = new Vector4(0.5f / info.m_halfWidth, 1f / info.m_segmentLength, 1f, 1f);
						Vector4 colorLocation = RenderManager.GetColorLocation(86016U + nodeID);
						Vector4 color = new Vector4(colorLocation.x, colorLocation.y, colorLocation.x, colorLocation.y);
						if (info.m_segments != null && info.m_segments.Length != 0)
						{
							for (int k = 0; k < info.m_segments.Length; k++)
							{
								NetInfo.Segment segmentMesh = info.m_segments[k];
								bool turnAround;
								if (segmentMesh.m_layer == layer && segmentMesh.CheckFlags(NetSegment.Flags.Bend | (instance.m_segments.m_buffer[lastSegment].m_flags & NetSegment.Flags.Collapsed), out turnAround) && segmentMesh.m_combinedLod != null)
								{
									Vector4 segmentColor = color;
									if (segmentMesh.m_requireWindSpeed)
									{
										segmentColor.w = Singleton<WeatherManager>.instance.GetWindSpeed(this.m_position);
									}
									NetSegment.PopulateGroupData(info, segmentMesh, leftMatrix, rightMatrix, meshScale, segmentColor, ref vertexIndex, ref triangleIndex, groupPosition, data, ref requireSurfaceMaps);
								}
							}
						}
					}
					else
					{
						// Cap curves use the same backward and forward construction as a junction
						// segment without neighbours.
						float endRadius = info.m_netAI.GetEndRadius() * 1.33333337f;
						Vector3 leftBack = cornerLeft - cornerLeftDir * endRadius;
						Vector3 endLeftBack = endLeft - endLeftDir * endRadius;
						Vector3 rightBack = cornerRight - cornerRightDir * endRadius;
						Vector3 endRightBack = endRight - endRightDir * endRadius;
						Vector3 leftFront = cornerLeft + cornerLeftDir * endRadius;
						Vector3 endLeftFront = endLeft + endLeftDir * endRadius;
						Vector3 rightFront = cornerRight + cornerRightDir * endRadius;
						Vector3 endRightFront = endRight + endRightDir * endRadius;
						Matrix4x4 leftMatrix = NetSegment.CalculateControlMatrix(cornerLeft, leftBack, endLeftBack, endLeft, cornerLeft, leftBack, endLeftBack, endLeft, groupPosition, vScale);
						Matrix4x4 rightMatrix = NetSegment.CalculateControlMatrix(cornerRight, rightFront, endRightFront, endRight, cornerRight, rightFront, endRightFront, endRight, groupPosition, vScale);
						Matrix4x4 leftMatrix2 = NetSegment.CalculateControlMatrix(cornerLeft, leftFront, endLeftFront, endLeft, cornerLeft, leftFront, endLeftFront, endLeft, groupPosition, vScale);
						Matrix4x4 rightMatrix2 = NetSegment.CalculateControlMatrix(cornerRight, rightBack, endRightBack, endRight, cornerRight, rightBack, endRightBack, endRight, groupPosition, vScale);
						leftMatrix.SetRow(3, leftMatrix.GetRow(3) + new Vector4(0.2f, 0.2f, 0.2f, 0.2f));
						rightMatrix.SetRow(3, rightMatrix.GetRow(3) + new Vector4(0.2f, 0.2f, 0.2f, 0.2f));
						leftMatrix2.SetRow(3, leftMatrix2.GetRow(3) + new Vector4(0.2f, 0.2f, 0.2f, 0.2f));
						rightMatrix2.SetRow(3, rightMatrix2.GetRow(3) + new Vector4(0.2f, 0.2f, 0.2f, 0.2f));
						Vector4 meshScale = new Vector4(0.5f / info.m_halfWidth, 1f / info.m_segmentLength, 0.5f - info.m_pavementWidth / info.m_halfWidth * 0.5f, info.m_pavementWidth / info.m_halfWidth * 0.5f);
						// Centre is the node position offset by groupPosition and raised by
						// m_heightOffset/64. Its w is replaced by the m33 average on the next
						// line.
						Vector4 centerPos = new Vector4(this.m_position.x - groupPosition.x, this.m_position.y - groupPosition.y + (float)this.m_heightOffset * 0.015625f, this.m_position.z - groupPosition.z, 0f);
						centerPos.w = (leftMatrix.m33 + rightMatrix.m33 + leftMatrix2.m33 + rightMatrix2.m33) * 0.25f;
						Vector4 sideScale = new Vector4(info.m_pavementWidth / info.m_halfWidth * 0.5f, 1f, info.m_pavementWidth / info.m_halfWidth * 0.5f, 1f);
						// Both colour halves come from lastSegment's colour location.
						Vector4 colorLocation = RenderManager.GetColorLocation(49152U + lastSegment);
						Vector4 color = new Vector4(colorLocation.x, colorLocation.y, colorLocation.x, colorLocation.y);
						NetNode.FlagsLong nodeFlags = this.flags;
						// Only the first occupied slot adds OnSegmentStart or OnSegmentEnd, using
						// the same table as the junction path; the break stops after it.
						for (int i = 0; i < 8; i++)
						{
							ushort segment = this.GetSegment(i);
							if (segment != 0)
							{
								if (instance.m_segments.m_buffer[segment].m_startNode == nodeID)
								{
									if ((instance.m_segments.m_buffer[segment].m_flags & NetSegment.Flags.Invert) == NetSegment.Flags.None)
									{
										nodeFlags |= NetNode.FlagsLong.OnSegmentStart;
									}
									else
									{
										nodeFlags |= NetNode.FlagsLong.OnSegmentEnd;
									}
								}
								else if (instance.m_segments.m_buffer[segment].m_endNode == nodeID)
								{
									if ((instance.m_segments.m_buffer[segment].m_flags & NetSegment.Flags.Invert) == NetSegment.Flags.None)
									{
										nodeFlags |= NetNode.FlagsLong.OnSegmentEnd;
									}
									else
									{
										nodeFlags |= NetNode.FlagsLong.OnSegmentStart;
									}
								}
								break;
							}
						}
						for (int k = 0; k < info.m_nodes.Length; k++)
						{
							NetInfo.Node node = info.m_nodes[k];
							// Only meshes that are not direct-connect are used for end caps,
							// checked against the flags with the segment-end bit added.
							if (node.m_layer == layer && node.CheckFlags(nodeFlags) && node.m_combinedLod != null && !node.m_directConnect)
							{
								Vector4 nodeColor = color;
								if (node.m_requireWindSpeed)
								{
									nodeColor.w = Singleton<WeatherManager>.instance.GetWindSpeed(this.m_position);
								}
								this.PopulateGroupData(info, node, leftMatrix, rightMatrix, leftMatrix2, rightMatrix2, meshScale, centerPos, sideScale, nodeColor, ref vertexIndex, ref triangleIndex, data, ref requireSurfaceMaps);
							}
						}
					}
				}
			}
			else if ((this.m_flags & NetNode.Flags.Bend) != NetNode.Flags.None)
			{
				// The bend path runs if the info has either segment meshes or node meshes.
				if ((info.m_segments != null && info.m_segments.Length != 0) || (info.m_nodes != null && info.m_nodes.Length != 0))
				{
					float vScale = info.m_netAI.GetVScale();
					Vector3 startLeft = Vector3.zero;
					Vector3 startRight = Vector3.zero;
					Vector3 endLeft = Vector3.zero;
					Vector3 endRight = Vector3.zero;
					Vector3 startLeftDir = Vector3.zero;
					Vector3 startRightDir = Vector3.zero;
					Vector3 endLeftDir = Vector3.zero;
					Vector3 endRightDir = Vector3.zero;
					ushort firstSegment = 0;
					ushort secondSegment = 0;
					bool firstFound = false;
					int segmentCount = 0;
					for (int i = 0; i < 8; i++)
					{
						ushort segment = this.GetSegment(i);
						if (segment != 0)
						{
							NetSegment netSegment = instance.m_segments.m_buffer[segment];
							// Slot order decides the roles. The first segment takes the start side
							// only if this node is its end. Otherwise it takes the end side, and
							// the next segment takes the start side. Example: if A starts here and
							// B ends here, B is the start side and A the end side. Any later
							// segment overwrites the end side.
							bool isFirst = ++segmentCount == 1;
							bool isStart = netSegment.m_startNode == nodeID;
							bool smooth;
							if ((!isFirst && !firstFound) || (isFirst && !isStart))
							{
								netSegment.CalculateCorner(segment, true, isStart, false, out startLeft, out startLeftDir, out smooth);
								netSegment.CalculateCorner(segment, true, isStart, true, out startRight, out startRightDir, out smooth);
								firstFound = true;
								firstSegment = segment;
							}
							else
							{
								// End-side corners are taken with the flag reversed, as for a
								// direct-connect partner.
								netSegment.CalculateCorner(segment, true, isStart, true, out endLeft, out endLeftDir, out smooth);
								netSegment.CalculateCorner(segment, true, isStart, false, out endRight, out endRightDir, out smooth);
								secondSegment = segment;
							}
						}
					}
					Vector3 leftMiddle1;
					Vector3 leftMiddle2;
					NetSegment.CalculateMiddlePoints(startLeft, -startLeftDir, endLeft, -endLeftDir, true, true, out leftMiddle1, out leftMiddle2);
					Vector3 rightMiddle1;
					Vector3 rightMiddle2;
					NetSegment.CalculateMiddlePoints(startRight, -startRightDir, endRight, -endRightDir, true, true, out rightMiddle1, out rightMiddle2);
					Matrix4x4 leftMatrix = NetSegment.CalculateControlMatrix(startLeft, leftMiddle1, leftMiddle2, endLeft, startRight, rightMiddle1, rightMiddle2, endRight, groupPosition, vScale);
					Matrix4x4 rightMatrix = NetSegment.CalculateControlMatrix(startRight, rightMiddle1, rightMiddle2, endRight, startLeft, leftMiddle1, leftMiddle2, endLeft, groupPosition, vScale);
					Vector4 meshScale = new Vector4(0.5f / info.m_halfWidth, 1f / info.m_segmentLength, 1f, 1f);
					// Both colour halves use the node's colour location.
					Vector4 colorLocation = RenderManager.GetColorLocation(86016U + nodeID);
					Vector4 color = new Vector4(colorLocation.x, colorLocation.y, colorLocation.x, colorLocation.y);
					if (info.m_segments != null && info.m_segments.Length != 0)
					{
						for (int k = 0; k < info.m_segments.Length; k++)
						{
							NetInfo.Segment segmentMesh = info.m_segments[k];
							bool turnAround;
							// Segment meshes are tested against GetBendFlags for this node and are
							// skipped when m_disableBendNodes is set. turnAround from CheckFlags
							// negates the x and y scale.
							if (segmentMesh.m_layer == layer && segmentMesh.CheckFlags(info.m_netAI.GetBendFlags(nodeID, ref this), out turnAround) && segmentMesh.m_combinedLod != null && !segmentMesh.m_disableBendNodes)
							{
								Vector4 segmentColor = color;
								Vector4 segmentMeshScale = meshScale;
								if (segmentMesh.m_requireWindSpeed)
								{
									segmentColor.w = Singleton<WeatherManager>.instance.GetWindSpeed(this.m_position);
								}
								if (turnAround)
								{
									segmentMeshScale.x = -segmentMeshScale.x;
									segmentMeshScale.y = -segmentMeshScale.y;
								}
								// Unlike the junction and end paths, rendered is set here only
								// when a mesh is actually emitted.
								rendered = true;
								NetSegment.PopulateGroupData(info, segmentMesh, leftMatrix, rightMatrix, segmentMeshScale, segmentColor, ref vertexIndex, ref triangleIndex, groupPosition, data, ref requireSurfaceMaps);
							}
						}
					}
					if (info.m_nodes != null && info.m_nodes.Length != 0)
					{
						for (int k = 0; k < info.m_nodes.Length; k++)
						{
							NetInfo.Node node = info.m_nodes[k];
							// Direct-connect node meshes are matched against the node info's own
							// connect group and the mask.
							if (node.m_connectGroup == 0 || (node.m_connectGroup & info.m_connectGroup & DirectConnectGroupMask) != 0)
							{
								if (node.m_layer == layer && node.CheckFlags(this.flags) && node.m_combinedLod != null && node.m_directConnect)
								{
									Vector4 nodeColor = color;
									Vector4 nodeMeshScale = meshScale;
									if (node.m_requireWindSpeed)
									{
										nodeColor.w = Singleton<WeatherManager>.instance.GetWindSpeed(this.m_position);
									}
									if ((node.m_connectGroup & NetInfo.ConnectGroup.Oneway) != 0)
									{
										// Unlike the junction path, same-direction segments are
										// skipped for every one-way mesh, with no lane check. A
										// forward first segment needs OnewayStart; otherwise
										// OnewayEnd is needed, with the x and y scale negated.
										bool firstForward = instance.m_segments.m_buffer[firstSegment].m_startNode == nodeID == ((instance.m_segments.m_buffer[firstSegment].m_flags & NetSegment.Flags.Invert) == NetSegment.Flags.None);
										bool secondForward = instance.m_segments.m_buffer[secondSegment].m_startNode == nodeID == ((instance.m_segments.m_buffer[secondSegment].m_flags & NetSegment.Flags.Invert) == NetSegment.Flags.None);
										if (firstForward == secondForward)
										{
											continue;
										}
										if (firstForward)
										{
											if ((node.m_connectGroup & NetInfo.ConnectGroup.OnewayStart) == 0)
											{
												continue;
											}
										}
										else
										{
											if ((node.m_connectGroup & NetInfo.ConnectGroup.OnewayEnd) == 0)
											{
												continue;
											}
											nodeMeshScale.x = -nodeMeshScale.x;
											nodeMeshScale.y = -nodeMeshScale.y;
										}
									}
									rendered = true;
									this.PopulateGroupData(info, node, leftMatrix, rightMatrix, nodeMeshScale, nodeColor, ref vertexIndex, ref triangleIndex, data, ref requireSurfaceMaps);
								}
							}
						}
					}
				}
			}
		}
		if (rendered)
		{
			// Bounds grow by the node's stored m_bounds, and the distances are raised to at least
			// 30000 and 1000.
			min = Vector3.Min(min, this.m_bounds.min);
			max = Vector3.Max(max, this.m_bounds.max);
			maxRenderDistance = Mathf.Max(maxRenderDistance, 30000f);
			maxInstanceDistance = Mathf.Max(maxInstanceDistance, 1000f);
		}
	}
}
