/*
 * Builds the terrain edits around a network node. For junctions it traces, for each connected
 * segment, a curved strip from that segment's end corner to a chosen neighbor's corner and fills
 * the area back to a computed center point, capping dead ends in clipping calls. For bends it
 * fills the strip between two curves joining the two segments' corners. UpdateJunctionTerrain
 * makes three passes over the node's eight segment slots: it picks neighbors and offset vectors,
 * then derives center points, then emits quads, sharing results through m_deltaDirBufferSimulation
 * and m_posBufferSimulation. All output goes through TerrainModify.ApplyQuad, with the net AI's
 * NodeModifyMask adjusting each batch, and quads whose bounds miss the min/max X-Z rectangle are
 * not emitted.
 */
using UnityEngine;
using ColossalFramework;
using ColossalFramework.Globalization;
using System;
using ColossalFramework.Plugins;
using ColossalFramework.Math;

public partial struct NetNode {
	/// <summary>
	/// Takes a clip rectangle (minX..maxX, minZ..maxZ), raise and flatten requests for the whole
	/// node, the surfaces the caller wants (surfaceMask) and the surfaces handled in this call
	/// (iterationMask). Surfaces are only added where iterationMask includes them, and Clip in
	/// iterationMask also narrows which segments count as connected.
	/// </summary>
	private void UpdateJunctionTerrain(ushort nodeID, float minX, float minZ, float maxX, float maxZ, bool baseRaiseTerrain, bool baseFlattenTerrain,
		TerrainModify.Surface surfaceMask, TerrainModify.Surface iterationMask) {
		NetInfo info = this.Info;
		// neighbors[i] holds the slot index of the segment that slot i's outer curve runs to, or
		// -1 when none qualifies.
		int[] neighbors = new int[8];
		int[] neighbors2 = new int[8];
		for (int i1 = 0; i1 < 8; i1++) {
			neighbors[i1] = -1;
			neighbors2[i1] = -1;
			ushort segment = this.GetSegment(i1);
			if (segment == 0) {
				continue;
			}
			NetSegment netSegment = ColossalFramework.Singleton<NetManager>.instance.m_segments.m_buffer[(int)segment];
			NetInfo info2 = netSegment.Info;
			// Segments that snap higher than the node's own net get no neighbor.
			if (info2 == null || info2.m_netAI.GetSnapElevation() > info.m_netAI.GetSnapElevation()) {
				continue;
			}
			ItemClass connectionClass = info2.GetConnectionClass();
			// The segment's direction at this node: the start direction if the node is the
			// segment's start, else the end direction.
			Vector3 vector = (nodeID != netSegment.m_startNode) ? netSegment.m_endDirection : netSegment.m_startDirection;
			// num is the best neighbor score so far and num2 the largest horizontal dot product
			// with a matching segment. For unit directions scores lie in -3..1, so -4 lets the
			// first candidate win, and -1 is the lowest possible dot product.
			float num = -4f;
			float num2 = -1f;
			for (int i2 = 0; i2 < 8; i2++) {
				ushort segment2 = this.GetSegment(i2);
				if (segment2 == 0 || segment2 == segment) {
					continue;
				}
				NetSegment netSegment2 = ColossalFramework.Singleton<NetManager>.instance.m_segments.m_buffer[(int)segment2];
				NetInfo info3 = netSegment2.Info;
				if (info3 == null || info3.m_netAI.GetSnapElevation() > info.m_netAI.GetSnapElevation()) {
					continue;
				}
				ItemClass connectionClass2 = info3.GetConnectionClass();
				bool flag = connectionClass.m_service == connectionClass2.m_service;
				// In clipping calls two segments must also share a connect group, unless neither
				// is restricted to its own group.
				if ((iterationMask & TerrainModify.Surface.Clip) != TerrainModify.Surface.None) {
					flag = (flag && ((!info2.m_onlySameConnectionGroup && !info3.m_onlySameConnectionGroup) || (info2.m_connectGroup & info3.m_connectGroup) != NetInfo.ConnectGroup.None));
				}
				if (!flag) {
					continue;
				}
				Vector3 vector2 = (nodeID != netSegment2.m_startNode) ? netSegment2.m_endDirection : netSegment2.m_startDirection;
				// Dot product in the X-Z plane only, ignoring height.
				float num3 = vector.x * vector2.x + vector.z * vector2.z;
				if (connectionClass.m_service == connectionClass2.m_service) {
					num2 = Mathf.Max(num2, num3);
				}
				// The cross product sign splits candidates by side. On the negative side the score
				// is the dot product itself; on the other side it becomes -2 - dot, so any
				// negative-side segment outranks every other one. E.g. dot 0.5 on the negative
				// side scores 0.5, while dot -0.5 on the other side scores -1.5.
				if (vector2.z * vector.x - vector2.x * vector.z < 0f) {
					if (num3 > num) {
						num = num3;
						neighbors[i1] = i2;
					}
				} else {
					num3 = -2f - num3;
					if (num3 > num) {
						num = num3;
						neighbors[i1] = i2;
					}
				}
			}
			// Offset factor 2 + 2*num2 grows as the nearest matching segment turns toward this
			// one. It is 0 for a straight continuation (dot -1) or when nothing matches, 2 at a
			// right angle and 4 for parallel directions.
			m_deltaDirBufferSimulation[i1] = vector * (2f + num2 * 2f);
		}
		NetManager instance = ColossalFramework.Singleton<NetManager>.instance;
		for (int i3 = 0; i3 < 8; i3++) {
			ushort segment3 = this.GetSegment(i3);
			if (segment3 == 0) {
				continue;
			}
			NetInfo info4 = instance.m_segments.m_buffer[(int)segment3].Info;
			int num4 = 1;
			ushort num5 = 0;
			// The center estimate starts at the node plus this slot's offset and adds the offsets
			// of every connected-class segment. num4 counts them including this one, and num5
			// remembers the first.
			m_posBufferSimulation[i3] = m_position + m_deltaDirBufferSimulation[i3];
			ItemClass connectionClass3 = info4.GetConnectionClass();
			for (int i4 = 0; i4 < 8; i4++) {
				ushort segment4 = this.GetSegment(i4);
				if (segment4 == 0 || segment4 == segment3) {
					continue;
				}
				NetInfo info5 = instance.m_segments.m_buffer[(int)segment4].Info;
				ItemClass connectionClass4 = info5.GetConnectionClass();
				bool flag2 = connectionClass3.m_service == connectionClass4.m_service;
				if ((iterationMask & TerrainModify.Surface.Clip) != TerrainModify.Surface.None) {
					flag2 = (flag2 && ((!info4.m_onlySameConnectionGroup && !info5.m_onlySameConnectionGroup) || (info4.m_connectGroup & info5.m_connectGroup) != NetInfo.ConnectGroup.None));
				}
				if (flag2) {
					m_posBufferSimulation[i3] += m_deltaDirBufferSimulation[i4];
					num4++;
					if (num4 == 2) {
						num5 = segment4;
					}
				}
			}
			// With exactly two connected segments the summed offsets are replaced. Two curves join
			// this segment's corners to the other's opposite corners, and the center becomes the
			// average of their midpoints (t = 0.5).
			if (num4 == 2) {
				Vector3 dir1 = Vector3.zero;
				Vector3 vector3 = Vector3.zero;
				Vector3 dir2 = Vector3.zero;
				Vector3 dir3 = Vector3.zero;
				Bezier3 bezier = default(Bezier3);
				Bezier3 bezier2 = default(Bezier3);
				bool startNode = (nodeID == instance.m_segments.m_buffer[(int)segment3].m_startNode);
				instance.m_segments.m_buffer[(int)segment3].CalculateCorner(segment3, true, startNode, false, out bezier.a, out dir1, out bool flag3);
				instance.m_segments.m_buffer[(int)segment3].CalculateCorner(segment3, true, startNode, true, out bezier2.a, out vector3, out flag3);
				bool startNode2 = (nodeID == instance.m_segments.m_buffer[(int)num5].m_startNode);
				instance.m_segments.m_buffer[(int)num5].CalculateCorner(num5, true, startNode2, true, out bezier.d, out dir2, out flag3);
				instance.m_segments.m_buffer[(int)num5].CalculateCorner(num5, true, startNode2, false, out bezier2.d, out dir3, out flag3);
				NetSegment.CalculateMiddlePoints(bezier.a, -dir1, bezier.d, -dir2, true, true, out bezier.b, out bezier.c);
				NetSegment.CalculateMiddlePoints(bezier2.a, -vector3, bezier2.d, -dir3, true, true, out bezier2.b, out bezier2.c);
				m_posBufferSimulation[i3] = (bezier.Position(0.5f) + bezier2.Position(0.5f)) * 0.5f;
			}
			// The center keeps the node's height however it was derived.
			m_posBufferSimulation[i3].y = m_position.y;
		}
		// Third pass: build each slot's outer curve and fill quads between it and the center.
		for (int i5 = 0; i5 < 8; i5++) {
			ushort segment5 = this.GetSegment(i5);
			if (segment5 == 0) {
				continue;
			}
			NetSegment netSegment3 = ColossalFramework.Singleton<NetManager>.instance.m_segments.m_buffer[(int)segment5];
			NetInfo info6 = netSegment3.Info;
			Bezier3 bezier3 = default(Bezier3);
			Segment3 line = default(Segment3);
			Vector3 dir4 = Vector3.zero;
			Vector3 vector4 = Vector3.zero;
			Vector3 dir5 = Vector3.zero;
			Vector3 vector5 = Vector3.zero;
			bool startNode3 = netSegment3.m_startNode == nodeID;
			// bezier3.a and line.a are this segment's two end corners, differing only in the side
			// flag.
			netSegment3.CalculateCorner(segment5, false, startNode3, false, out bezier3.a, out dir4, out bool flag4);
			netSegment3.CalculateCorner(segment5, false, startNode3, true, out line.a, out vector4, out flag4);
			// With a neighbor, bezier3 runs from this segment's corner to the neighbor's corner on
			// the facing side. line is reset to join the midpoints of each segment's corner pair,
			// and the strip between curve and line, bent through the center point, is filled.
			if (neighbors[i5] != -1) {
				ushort num6 = this.GetSegment(neighbors[i5]);
				NetSegment netSegment4 = ColossalFramework.Singleton<NetManager>.instance.m_segments.m_buffer[(int)num6];
				NetInfo info7 = netSegment4.Info;
				startNode3 = (netSegment4.m_startNode == nodeID);
				netSegment4.CalculateCorner(num6, false, startNode3, true, out bezier3.d, out dir5, out flag4);
				netSegment4.CalculateCorner(num6, false, startNode3, false, out line.b, out vector5, out flag4);
				NetSegment.CalculateMiddlePoints(bezier3.a, -dir4, bezier3.d, -dir5, true, true, out bezier3.b, out
					bezier3.c);
				line.a = (bezier3.a + line.a) * 0.5f;
				line.b = (bezier3.d + line.b) * 0.5f;
				// Bounds cover the curve, the inner line and the center; a slot entirely outside
				// the rectangle emits nothing.
				Vector3 vector6 = Vector3.Min(m_posBufferSimulation[i5], Vector3.Min(bezier3.Min(), line.Min()));
				Vector3 vector7 = Vector3.Max(m_posBufferSimulation[i5], Vector3.Max(bezier3.Max(), line.Max()));
				if (vector6.x > maxX || vector6.z > maxZ || minX > vector7.x || minZ > vector7.z) {
					continue;
				}
				float num7 = Vector3.Distance(bezier3.a, bezier3.b);
				float num8 = Vector3.Distance(bezier3.b, bezier3.c);
				float num9 = Vector3.Distance(bezier3.c, bezier3.d);
				// Unit vectors along the control polygon; lengths are floored at 0.1 so a
				// collapsed leg does not divide by zero.
				Vector3 vector8 = (bezier3.a - bezier3.b) * (1f / Mathf.Max(0.1f, num7));
				Vector3 vector9 = (bezier3.c - bezier3.b) * (1f / Mathf.Max(0.1f, num8));
				Vector3 vector10 = (bezier3.d - bezier3.c) * (1f / Mathf.Max(0.1f, num9));
				// For a straight control polygon this is -1, since vector8 points back toward a
				// while vector10 points forward.
				float num10 = Mathf.Min(Vector3.Dot(vector8, vector9), Vector3.Dot(vector9, vector10));
				// Step count is an eighth of the polygon length, capped by 50 - 50*num10, rounded
				// up, doubled and clamped, so it is always even and in 2..16. E.g. legs 10, 12 and
				// 10 on a straight polygon give min(4, 100) = 4, doubled to 8 steps. An even count
				// splits the strip evenly between the two segments.
				int num11 = Mathf.Clamp(Mathf.CeilToInt(Mathf.Min((num7 + num8 + num9) * 0.125f, 50f - num10 * 50f)) * 2, 2, 16);
				Vector3 vector11 = bezier3.a;
				Vector3 vector12 = line.a;
				int i6 = 1;
				while (i6 <= num11) {
					// Steps up to num11/2 use this segment's net and the rest use the neighbor's.
					NetInfo netInfo = (i6 <= (num11 >> 1)) ? info6 : info7;
					Vector3 vector13 = bezier3.Position((float)i6 / (float)num11);
					Vector3 vector14;
					// The inner edge walks from line.a to the center over the first half, where
					// the factor reaches 1 at the middle step, then from the center to line.b over
					// the second half.
					if (i6 <= (num11 >> 1)) {
						vector14 = line.a + (m_posBufferSimulation[i5] - line.a) * ((float)i6 / (float)num11 * 2f);
					} else {
						vector14 = m_posBufferSimulation[i5] + (line.b - m_posBufferSimulation[i5]) * ((float)i6 / (float)num11 * 2f - 1f);
					}
					bool nodeLowerTerrain = netInfo.m_netAI.GetNodeLowerTerrain();
					// Pavement, gravel, ruin and clipping from the step's net apply only if that
					// net does not lower node terrain or the node is on the ground. Flattening
					// applies if the net always flattens, or if it flattens ground nodes and the
					// node is on the ground.
					bool flag5 = netInfo.m_createPavement && (!nodeLowerTerrain || (this.m_flags & NetNode.Flags.OnGround) != NetNode.Flags.None);
					bool flag6 = netInfo.m_createGravel && (!nodeLowerTerrain || (this.m_flags & NetNode.Flags.OnGround) != NetNode.Flags.None);
					bool flag7 = netInfo.m_createRuining && (!nodeLowerTerrain || (this.m_flags & NetNode.Flags.OnGround) != NetNode.Flags.None);
					bool clipTerrain = netInfo.m_clipTerrain && (!nodeLowerTerrain || (this.m_flags & NetNode.Flags.OnGround) != NetNode.Flags.None) && netInfo.m_netAI.CanClipNodes();
					bool flag8 = netInfo.m_flattenTerrain || (netInfo.m_netAI.FlattenGroundNodes() && (this.m_flags & NetNode.Flags.OnGround) != NetNode.Flags.None);
					// Unshifted copies of this step's corners (previous outer, current outer,
					// current inner, previous inner) let each mask pass re-derive its band.
					Vector3 vector15 = vector11;
					Vector3 vector16 = vector13;
					Vector3 vector17 = vector14;
					Vector3 vector18 = vector12;
					TerrainModify.Heights heights = TerrainModify.Heights.None;
					TerrainModify.Surface surface = TerrainModify.Surface.None;
					// Raising starts from SecondaryMin heights alone and no surfaces.
					if (baseRaiseTerrain) {
						heights = TerrainModify.Heights.SecondaryMin;
					} else {
						if (baseFlattenTerrain || flag8) {
							heights |= TerrainModify.Heights.PrimaryLevel;
						}
						if (info.m_netAI.GetNodeLowerTerrain() || nodeLowerTerrain) {
							heights |= TerrainModify.Heights.PrimaryMax;
						}
						if (info.m_blockWater || netInfo.m_blockWater) {
							heights |= TerrainModify.Heights.BlockHeight;
						}
						// A surface is added only when this call handles it (iterationMask) and
						// either the caller asks for it or the net creates it. Either pavement bit
						// maps to PavementA.
						if ((iterationMask & (TerrainModify.Surface.PavementA | TerrainModify.Surface.PavementB)) != TerrainModify.Surface.None && ((surfaceMask & (TerrainModify.Surface.PavementA | TerrainModify.Surface.PavementB)) != TerrainModify.Surface.None || flag5)) {
							surface |= TerrainModify.Surface.PavementA;
						}
						if ((iterationMask & TerrainModify.Surface.Gravel) != TerrainModify.Surface.None && ((surfaceMask & TerrainModify.Surface.Gravel) != TerrainModify.Surface.None || flag6)) {
							surface |= TerrainModify.Surface.Gravel;
						}
						if ((iterationMask & TerrainModify.Surface.Ruined) != TerrainModify.Surface.None && ((surfaceMask & TerrainModify.Surface.Ruined) != TerrainModify.Surface.None || flag7)) {
							surface |= TerrainModify.Surface.Ruined;
						}
						if ((iterationMask & TerrainModify.Surface.Clip) != TerrainModify.Surface.None && ((surfaceMask & TerrainModify.Surface.Clip) != TerrainModify.Surface.None || clipTerrain)) {
							surface |= TerrainModify.Surface.Clip;
						}
					}
					TerrainModify.Edges edges = TerrainModify.Edges.All;
					float randomMin = 0f;
					float randomMax = 1f;
					float heightOffset = 0f;
					float heightOffset2 = 0f;
					// NodeModifyMask is called with increasing pass numbers until it returns
					// false. It may rewrite surface, heights, edge mask, band limits and height
					// offsets by ref, and values left by one pass carry into the next call.
					for (int i7 = 0; netInfo.m_netAI.NodeModifyMask(nodeID, ref this, segment5, num6, i7, ref surface, ref heights, ref edges, 
						ref randomMin, ref randomMax, ref heightOffset, ref heightOffset2); i7++) {
						// Passes whose band starts at 0.5 or more emit nothing.
						if (randomMin >= 0.5f) {
							continue;
						}
						TerrainModify.Edges quadEdges = TerrainModify.Edges.AB;
						// A non-default band, or any pass after the first, rebuilds the corners
						// from the saved copies, so earlier height offsets do not accumulate.
						if (randomMin != 0f || randomMax != 1f || i7 != 0) {
							if (randomMin != 0f) {
								// randomMin becomes a fraction along the outer-to-inner edge: t =
								// 2 * randomMin * halfWidth / edge length. E.g. randomMin 0.25
								// with halfWidth 8 and an edge of length 8 gives t = 0.5, halfway
								// across.
								float t = 2f * randomMin * netInfo.m_halfWidth / Vector3.Distance(vector15, vector18);
								float t2 = 2f * randomMin * netInfo.m_halfWidth / Vector3.Distance(vector16, vector17);
								vector11 = Vector3.Lerp(vector15, vector18, t);
								vector13 = Vector3.Lerp(vector16, vector17, t2);
							} else {
								vector11 = vector15;
								vector13 = vector16;
							}
							// An inner limit below 0.5 pulls the inner edge toward the outer curve
							// in the same way and adds CD to the quad's edges.
							if (randomMax < 0.5f) {
								quadEdges |= TerrainModify.Edges.CD;
								float t3 = 2f * randomMax * netInfo.m_halfWidth / Vector3.Distance(vector15, vector18);
								float t4 = 2f * randomMax * netInfo.m_halfWidth / Vector3.Distance(vector16, vector17);
								vector12 = Vector3.Lerp(vector15, vector18, t3);
								vector14 = Vector3.Lerp(vector16, vector17, t4);
							} else {
								vector12 = vector18;
								vector14 = vector17;
							}
						}
						vector11.y += heightOffset;
						vector12.y += heightOffset2;
						vector13.y += heightOffset;
						vector14.y += heightOffset2;
						Vector3 zero = Vector3.zero;
						Vector3 zero2 = Vector3.zero;
						// zero shifts the previous cross edge and zero2 the current one.
						if (baseRaiseTerrain) {
							zero.y += info.m_maxHeight;
							zero2.y += info.m_maxHeight;
						} else if (nodeLowerTerrain) {
							// When the node's own net lowers terrain, the whole strip sinks by the
							// step net's lower offset. On ground nodes, the first and last steps
							// also mark their end cross edges (DA and BC).
							if (info.m_netAI.GetNodeLowerTerrain()) {
								if ((this.m_flags & NetNode.Flags.OnGround) != NetNode.Flags.None) {
									if (i6 == 1) {
										quadEdges |= TerrainModify.Edges.DA;
									} else if (i6 == num11) {
										quadEdges |= TerrainModify.Edges.BC;
									}
								}
								zero.y += netInfo.m_netAI.GetTerrainLowerOffset();
								zero2.y += netInfo.m_netAI.GetTerrainLowerOffset();
							} else {
								// Otherwise only this side's net lowers. The first and last steps
								// first lay an unshifted quad carrying the surfaces, then clear
								// the surfaces for the lowered quad.
								if (i6 == 1) {
									TerrainModify.Edges edges2 = quadEdges | TerrainModify.Edges.DA;
									TerrainModify.ApplyQuad(vector11, vector13, vector14, vector12, edges2, TerrainModify.Heights.None, surface);
									surface = TerrainModify.Surface.None;
								} else if (i6 == num11) {
									TerrainModify.Edges edges3 = quadEdges | TerrainModify.Edges.BC;
									TerrainModify.ApplyQuad(vector11, vector13, vector14, vector12, edges3, TerrainModify.Heights.None, surface);
									surface = TerrainModify.Surface.None;
								}
								// The lowering shrinks toward the center: offset = |steps from the
								// middle| / num11 * lower offset. E.g. with num11 = 8, step 1 gets
								// 4/8 and 3/8, step 4 gets 1/8 and 0, and step 8 gets 3/8 and 4/8.
								zero.y += Mathf.Abs(i6 - 1 - (num11 >> 1)) * (1f / num11) * netInfo.m_netAI.GetTerrainLowerOffset();
								zero2.y += Mathf.Abs(i6 - (num11 >> 1)) * (1f / num11) * netInfo.m_netAI.GetTerrainLowerOffset();
							}
						}
						// The edge mask from NodeModifyMask filters the edges chosen here.
						quadEdges &= edges;
						TerrainModify.Surface surface2 = surface;
						// Quads with pavement also get gravel.
						if ((surface2 & TerrainModify.Surface.PavementA) != TerrainModify.Surface.None) {
							surface2 |= TerrainModify.Surface.Gravel;
						}
						TerrainModify.ApplyQuad(vector11 + zero, vector13 + zero2, vector14 + zero2, vector12 + zero, quadEdges, heights, surface2);
					}
					// The next step starts from this step's unshifted corners, not the
					// band-adjusted ones.
					vector11 = vector16;
					vector12 = vector17;
					i6 = 1 + i6;
				}
			} else if ((iterationMask & TerrainModify.Surface.Clip) != TerrainModify.Surface.None) {
				// Dead end in a clipping call: vector19 and vector20 are the two end corners, and
				// vector23..26 keep copies for re-deriving bands. vector21 and vector22 are set
				// later by one of the two cap shapes.
				Vector3 vector19 = bezier3.a;
				Vector3 vector20 = line.a;
				Vector3 vector21 = Vector3.zero;
				Vector3 vector22 = Vector3.zero;
				Vector3 vector23 = vector19;
				Vector3 vector24 = vector20;
				Vector3 vector25 = vector21;
				Vector3 vector26 = vector22;
				// Same flag rules as the junction case, for this segment's net alone. Here
				// surfaces need only surfaceMask plus the net's own flag.
				bool nodeLowerTerrain = info6.m_netAI.GetNodeLowerTerrain();
				bool flag9 = info6.m_createPavement && (!nodeLowerTerrain || (this.m_flags & NetNode.Flags.OnGround) != NetNode.Flags.None);
				bool flag10 = info6.m_createGravel && (!nodeLowerTerrain || (this.m_flags & NetNode.Flags.OnGround) != NetNode.Flags.None);
				bool flag11 = info6.m_createRuining && (!nodeLowerTerrain || (this.m_flags & NetNode.Flags.OnGround) != NetNode.Flags.None);
				bool clipTerrain2 = info6.m_clipTerrain && (!nodeLowerTerrain || (this.m_flags & NetNode.Flags.OnGround) != NetNode.Flags.None) && info6.m_netAI.CanClipNodes();
				bool flag12 = info6.m_flattenTerrain || (info6.m_netAI.FlattenGroundNodes() && (this.m_flags & NetNode.Flags.OnGround) != NetNode.Flags.None);
				TerrainModify.Heights heights2 = TerrainModify.Heights.None;
				TerrainModify.Surface surface3 = TerrainModify.Surface.None;
				if (baseRaiseTerrain) {
					heights2 = TerrainModify.Heights.SecondaryMin;
				} else {
					if (flag12) {
						heights2 |= TerrainModify.Heights.PrimaryLevel;
					}
					if (nodeLowerTerrain) {
						heights2 |= TerrainModify.Heights.PrimaryMax;
					}
					if (info6.m_blockWater) {
						heights2 |= TerrainModify.Heights.BlockHeight;
					}
					if ((surfaceMask & (TerrainModify.Surface.PavementA | TerrainModify.Surface.PavementB)) != TerrainModify.Surface.None && flag9) {
						surface3 |= TerrainModify.Surface.PavementA;
					}
					if ((surfaceMask & TerrainModify.Surface.Gravel) != TerrainModify.Surface.None && flag10) {
						surface3 |= TerrainModify.Surface.Gravel;
					}
					if ((surfaceMask & TerrainModify.Surface.Ruined) != TerrainModify.Surface.None && flag11) {
						surface3 |= TerrainModify.Surface.Ruined;
					}
					if ((surfaceMask & TerrainModify.Surface.Clip) != TerrainModify.Surface.None && clipTerrain2) {
						surface3 |= TerrainModify.Surface.Clip;
					}
				}
				TerrainModify.Edges edges4 = TerrainModify.Edges.All;
				float randomMin2 = 0f;
				float randomMax2 = 1f;
				float heightOffset3 = 0f;
				float heightOffset4 = 0f;
				// Both segment arguments are this segment, since there is no neighbor.
				for (int i8 = 0; info6.m_netAI.NodeModifyMask(nodeID, ref this, segment5, segment5, i8, ref surface3, ref heights2, ref edges4, 
					ref randomMin2, ref randomMax2, ref heightOffset3, ref heightOffset4); i8++) {
					// Band limits here are plain fractions along the corner-to-corner edge, not
					// scaled by half width.
					if (randomMin2 != 0f || randomMax2 != 1f || i8 != 0) {
						vector19 = Vector3.Lerp(vector23, vector24, randomMin2);
						vector20 = Vector3.Lerp(vector23, vector24, randomMax2);
						vector21 = Vector3.Lerp(vector25, vector26, randomMin2);
						vector22 = Vector3.Lerp(vector25, vector26, randomMax2);
					}
					vector19.y += heightOffset3;
					vector20.y += heightOffset4;
					vector21.y += heightOffset3;
					vector22.y += heightOffset4;
					// Nets without segment meshes get a quad that extends back from each corner,
					// against that corner's direction, by halfWidth + 2.
					if (info6.m_segments == null || info6.m_segments.Length == 0) {
						vector21 = vector19 - dir4 * (info6.m_halfWidth + 2f);
						vector22 = vector20 - vector4 * (info6.m_halfWidth + 2f);
						float num12 = Mathf.Min(new float[]
						{
							Mathf.Min(Mathf.Min(vector19.x, vector20.x), Mathf.Min(vector21.x, vector22.x))
						});
						float num13 = Mathf.Max(new float[]
						{
							Mathf.Max(Mathf.Max(vector19.x, vector20.x), Mathf.Max(vector21.x, vector22.x))
						});
						float num14 = Mathf.Min(new float[]
						{
							Mathf.Min(Mathf.Min(vector19.z, vector20.z), Mathf.Min(vector21.z, vector22.z))
						});
						float num15 = Mathf.Max(new float[]
						{
							Mathf.Max(Mathf.Max(vector19.z, vector20.z), Mathf.Max(vector21.z, vector22.z))
						});
						// The quad is emitted only if its X-Z bounds touch the clip rectangle.
						// Edges AB, BC and CD are set, and the corner edge DA only for lowered
						// nets on ground nodes.
						if (num12 <= maxX && num14 <= maxZ && minX <= num13 && minZ <= num15) {
							TerrainModify.Edges edges5 = TerrainModify.Edges.AB | TerrainModify.Edges.BC | TerrainModify.Edges.CD;
							if (nodeLowerTerrain && (this.m_flags & NetNode.Flags.OnGround) != NetNode.Flags.None) {
								edges5 |= TerrainModify.Edges.DA;
							}
							edges5 &= edges4;
							TerrainModify.Surface surface4 = surface3;
							if ((surface4 & TerrainModify.Surface.PavementA) != TerrainModify.Surface.None) {
								surface4 |= TerrainModify.Surface.Gravel;
							}
							Vector3 zero3 = Vector3.zero;
							if (baseRaiseTerrain) {
								zero3.y += info6.m_maxHeight;
							} else if (nodeLowerTerrain) {
								zero3.y += info6.m_netAI.GetTerrainLowerOffset();
							}
							TerrainModify.ApplyQuad(vector19 + zero3, vector21 + zero3, vector22 + zero3, vector20 + zero3, edges5, heights2, surface4);
						}
					} else {
						// Nets with meshes get a rounded cap: one cubic curve from corner vector19
						// to corner vector20 (copied into vector21), with both control points
						// pushed out against the corner directions by num16.
						vector21 = vector20;
						vector22 = vector19;
						dir5 = vector4;
						vector5 = dir4;
						// A control distance of 4/3 of the radius makes a cubic approximate a half
						// circle, and the 1.1 widens it by 10%. E.g. an end radius of 6 gives 8.8.
						float num16 = info6.m_netAI.GetEndRadius() * 1.3333334f * 1.1f;
						Vector3 vector31 = vector19 - dir4 * num16;
						Vector3 vector32 = vector21 - dir5 * num16;
						Vector3 vector33 = vector20 + vector4 * num16;
						Vector3 vector34 = vector22 + vector5 * num16;
						// The bounds also take in vector33 and vector34, points on the opposite
						// side of the corners.
						float num17 = Mathf.Min(Mathf.Min(Mathf.Min(vector19.x, vector20.x), Mathf.Min(vector31.x, vector33.x)), Mathf.Min(Mathf.Min(vector32.x, vector34.x), Mathf.Min(vector21.x, vector22.x)));
						float num18 = Mathf.Max(Mathf.Max(Mathf.Max(vector19.x, vector20.x), Mathf.Max(vector31.x, vector33.x)), Mathf.Max(Mathf.Max(vector32.x, vector34.x), Mathf.Max(vector21.x, vector22.x)));
						float num19 = Mathf.Min(Mathf.Min(Mathf.Min(vector19.z, vector20.z), Mathf.Min(vector31.z, vector33.z)), Mathf.Min(Mathf.Min(vector32.z, vector34.z), Mathf.Min(vector21.z, vector22.z)));
						float num20 = Mathf.Max(Mathf.Max(Mathf.Max(vector19.z, vector20.z), Mathf.Max(vector31.z, vector33.z)), Mathf.Max(Mathf.Max(vector32.z, vector34.z), Mathf.Max(vector21.z, vector22.z)));
						if (num17 <= maxX && num19 <= maxZ && minX <= num18 && minZ <= num20) {
							// Slice count is ceil(0.4 * halfWidth) clamped to 2..8; e.g. halfWidth
							// 8 gives 4.
							int num21 = Mathf.Clamp(Mathf.CeilToInt(info6.m_halfWidth * 0.4f), 2, 8);
							Vector3 vector35 = vector19;
							// Every slice shares the corner midpoint vector36 as its fourth
							// vertex, forming a fan. Each slice takes the previous curve point, a
							// half-step sample and the next sample, and only the curve-side edges
							// AB and BC are set.
							Vector3 vector36 = (vector19 + vector20) * 0.5f;
							for (int i9 = 1; i9 <= num21; i9++) {
								Vector3 vector37 = Bezier3.Position(vector19, vector31, vector32, vector21, (i9 - 0.5f) / num21);
								Vector3 vector38 = Bezier3.Position(vector19, vector31, vector32, vector21, (float)i9 / (float)num21);
								TerrainModify.Edges edges6 = TerrainModify.Edges.AB | TerrainModify.Edges.BC;
								edges6 &= edges4;
								TerrainModify.Surface surface5 = surface3;
								if ((surface5 & TerrainModify.Surface.PavementA) != TerrainModify.Surface.None) {
									surface5 |= TerrainModify.Surface.Gravel;
								}
								Vector3 zero4 = Vector3.zero;
								if (baseRaiseTerrain) {
									zero4.y += info6.m_maxHeight;
								} else if (nodeLowerTerrain) {
									zero4.y += info6.m_netAI.GetTerrainLowerOffset();
								}
								TerrainModify.ApplyQuad(vector35 + zero4, vector37 + zero4, vector38 + zero4, vector36 + zero4, edges6, heights2, surface5);
								vector35 = vector38;
							}
						}
					}
				}
			}
		}
	}
	/// <summary>
	/// Fills the terrain under a node joining two segments: two curves join the first segment's
	/// corners to the second's, and quads are laid between them. Any further valid segment replaces
	/// the second, and with fewer than two valid segments nothing is done.
	/// </summary>
	private void UpdateBendTerrain(ushort nodeID, float minX, float minZ, float maxX, float maxZ, bool raiseTerrain, bool flattenTerrain, TerrainModify.Surface surfaceMask) {
		NetInfo info = this.Info;
		Bezier3 bezier = default(Bezier3);
		Bezier3 bezier2 = default(Bezier3);
		Vector3 dir1 = Vector3.zero;
		Vector3 dir2 = Vector3.zero;
		Vector3 dir3 = Vector3.zero;
		Vector3 vector = Vector3.zero;
		ushort seg = 0;
		ushort seg2 = 0;
		int num = 0;
		for (int i1 = 0; i1 < 8; i1++) {
			ushort segment = this.GetSegment(i1);
			if (segment != 0) {
				NetSegment netSegment = ColossalFramework.Singleton<NetManager>.instance.m_segments.m_buffer[(int)segment];
				if (netSegment.Info != null) {
					bool startNode = netSegment.m_startNode == nodeID;
					bool flag;
					// num counts valid segments. The first supplies the start corners of both
					// curves and each later one the end corners, with sides crossed: the first
					// segment's false-side corner pairs with the other's true-side corner.
					if ((num = 1 + num) == 1) {
						seg = segment;
						netSegment.CalculateCorner(segment, false, startNode, false, out bezier.a, out dir1, out flag);
						netSegment.CalculateCorner(segment, false, startNode, true, out bezier2.a, out dir2, out flag);
					} else {
						seg2 = segment;
						netSegment.CalculateCorner(segment, false, startNode, true, out bezier.d, out dir3, out flag);
						netSegment.CalculateCorner(segment, false, startNode, false, out bezier2.d, out vector, out flag);
					}
				}
			}
		}
		if (seg2 == 0) {
			return;
		}
		// Saved end corners, from which each mask pass re-derives its band.
		Vector3 vector2 = bezier.a;
		Vector3 vector3 = bezier2.a;
		Vector3 vector4 = bezier.d;
		Vector3 vector5 = bezier2.d;
		TerrainModify.Heights heights = TerrainModify.Heights.None;
		TerrainModify.Surface surface = TerrainModify.Surface.None;
		// Here surfaces follow surfaceMask alone, and lowering comes from the node net's
		// m_lowerTerrain field.
		if (raiseTerrain) {
			heights = TerrainModify.Heights.SecondaryMin;
		} else {
			if (flattenTerrain) {
				heights |= TerrainModify.Heights.PrimaryLevel;
			}
			if (info.m_lowerTerrain) {
				heights |= TerrainModify.Heights.PrimaryMax;
			}
			if (info.m_blockWater) {
				heights |= TerrainModify.Heights.BlockHeight;
			}
			if ((surfaceMask & (TerrainModify.Surface.PavementA | TerrainModify.Surface.PavementB)) != TerrainModify.Surface.None) {
				surface |= TerrainModify.Surface.PavementA;
			}
			if ((surfaceMask & TerrainModify.Surface.Gravel) != TerrainModify.Surface.None) {
				surface |= TerrainModify.Surface.Gravel;
			}
			if ((surfaceMask & TerrainModify.Surface.Ruined) != TerrainModify.Surface.None) {
				surface |= TerrainModify.Surface.Ruined;
			}
			if ((surfaceMask & TerrainModify.Surface.Clip) != TerrainModify.Surface.None) {
				surface |= TerrainModify.Surface.Clip;
			}
		}
		TerrainModify.Edges edges = TerrainModify.Edges.All;
		float randomMin = 0f;
		float randomMax = 1f;
		float heightOffset = 0f;
		float heightOffset2 = 0f;
		for (int i2 = 0; info.m_netAI.NodeModifyMask(nodeID, ref this, seg, seg2, i2, ref surface, ref heights, ref edges, ref randomMin, ref randomMax, ref heightOffset, ref heightOffset2); i2++) {
			// Band limits are fractions across each end's corner pair: bezier runs along the
			// randomMin side and bezier2 along the randomMax side.
			if (randomMin != 0f || randomMax != 1f || i2 != 0) {
				bezier.a = Vector3.Lerp(vector2, vector3, randomMin);
				bezier2.a = Vector3.Lerp(vector2, vector3, randomMax);
				bezier.d = Vector3.Lerp(vector4, vector5, randomMin);
				bezier2.d = Vector3.Lerp(vector4, vector5, randomMax);
			}
			bezier.a.y += heightOffset;
			bezier2.a.y += heightOffset2;
			bezier.d.y += heightOffset;
			bezier2.d.y += heightOffset2;
			// Middle control points are recomputed each pass so the curves follow the shifted and
			// raised ends.
			NetSegment.CalculateMiddlePoints(bezier.a, -dir1, bezier.d, -dir3, true, true, out bezier.b, out bezier.c);
			NetSegment.CalculateMiddlePoints(bezier2.a, -dir2, bezier2.d, -vector, true, true, out bezier2.b, out bezier2.c);
			Vector3 vector6 = Vector3.Min(bezier.Min(), bezier2.Min());
			Vector3 vector7 = Vector3.Max(bezier.Max(), bezier2.Max());
			if (vector6.x <= maxX && vector6.z <= maxZ && minX <= vector7.x && minZ <= vector7.z) {
				float num2 = Vector3.Distance(bezier.a, bezier.b);
				float num3 = Vector3.Distance(bezier.b, bezier.c);
				float num4 = Vector3.Distance(bezier.c, bezier.d);
				float num5 = Vector3.Distance(bezier2.a, bezier2.b);
				float num6 = Vector3.Distance(bezier2.b, bezier2.c);
				float num7 = Vector3.Distance(bezier2.c, bezier2.d);
				Vector3 vector8 = (bezier.a - bezier.b) * (1f / Mathf.Max(0.1f, num2));
				Vector3 vector9 = (bezier.c - bezier.b) * (1f / Mathf.Max(0.1f, num3));
				Vector3 vector10 = (bezier.d - bezier.c) * (1f / Mathf.Max(0.1f, num4));
				// Only the first curve's shape sets the bend term, while the lengths of both
				// curves feed the step count.
				float num8 = Mathf.Min(Vector3.Dot(vector8, vector9), Vector3.Dot(vector9, vector10));
				num2 += num3 + num4;
				num5 += num6 + num7;
				// Step count is a quarter of the longer polygon length, capped by 100 - 100*num8,
				// rounded up and clamped to 1..16. E.g. lengths 40 and 36 with a straight first
				// curve give min(10, 200) = 10 steps.
				int num9 = Mathf.Clamp(Mathf.CeilToInt(Mathf.Min(Mathf.Max(num2, num5) * 0.25f, 100f - num8 * 100f)), 1, 16);
				Vector3 vector11 = bezier.a;
				Vector3 vector12 = bezier2.a;
				int num10 = 1;
				while (num10 <= num9) {
					Vector3 vector13 = bezier.Position((float)num10 / (float)num9);
					Vector3 vector14 = bezier2.Position((float)num10 / (float)num9);
					// A and B lie on the first curve and C and D on the second. The long sides AB
					// and CD are always set, and the end cross edges only for lowered nets on
					// ground nodes, at the first and last step.
					TerrainModify.Edges edges2 = TerrainModify.Edges.AB | TerrainModify.Edges.CD;
					if (info.m_lowerTerrain && (this.m_flags & NetNode.Flags.OnGround) != NetNode.Flags.None) {
						if (num10 == 1) {
							edges2 |= TerrainModify.Edges.DA;
						} else if (num10 == num9) {
							edges2 |= TerrainModify.Edges.BC;
						}
					}
					edges2 &= edges;
					TerrainModify.Surface surface2 = surface;
					if ((surface2 & TerrainModify.Surface.PavementA) != TerrainModify.Surface.None) {
						surface2 |= TerrainModify.Surface.Gravel;
					}
					Vector3 zero = Vector3.zero;
					// Raising adds the net's max height, and lowering adds its lower offset, to
					// all four corners.
					if (raiseTerrain) {
						zero.y += info.m_maxHeight;
					} else if (info.m_lowerTerrain) {
						zero.y += info.m_netAI.GetTerrainLowerOffset();
					}
					TerrainModify.ApplyQuad(vector11 + zero, vector13 + zero, vector14 + zero, vector12 + zero, edges2, heights, surface2);
					// Each quad starts where the previous one ended, so the strip has no gaps.
					vector11 = vector13;
					vector12 = vector14;
					num10 = 1 + num10;
				}
			}
		}
	}
}
