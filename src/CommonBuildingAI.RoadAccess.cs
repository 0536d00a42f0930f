/*
 * Handles buildings that are under construction or collapsed, and works out road and vehicle
 * access, terrain height limits and job titles. When a render group is built, PopulateGroupData
 * adds bounds and props for a building under construction. For a collapsed one it writes a scaled,
 * randomly turned collapsed LOD mesh into the shared group buffers. Completed buildings go to the
 * base class. When park membership changes, CheckRoadAccess probes a sidewalk point and
 * FindRoadAccess scans the segment grid for the nearest usable road. CheckVehicleAccess then sets
 * the pedestrian-zone problem, which is sent to the notification manager only when the problem set
 * changed.
 */
using System;
using System.Linq;
using ColossalFramework;
using ColossalFramework.Math;
using UnityEngine;

public partial class CommonBuildingAI : BuildingAI {
	public override void PopulateGroupData(ushort buildingID, ref Building buildingData, ref float height, int groupX, int groupZ, int layer, ref int vertexIndex, ref int triangleIndex, Vector3 groupPosition, RenderGroup.MeshData data, ref Vector3 min, ref Vector3 max, ref float maxRenderDistance, ref float maxInstanceDistance)
	{
		// True when Completed is missing or Collapsed is set. Completed|Collapsed masks to both
		// flags, which differs from Completed, so it enters. Completed alone is equal, so it falls
		// to the base class.
		if ((buildingData.m_flags & (Building.Flags.Completed | Building.Flags.Collapsed)) != Building.Flags.Completed)
		{
			if ((buildingData.m_flags & Building.Flags.Collapsed) != Building.Flags.None)
			{
				// If the prefab has no collapsed info, nothing is written and height is left
				// unchanged.
				BuildingInfoBase buildingInfoBase = m_info.m_collapsedInfo;
				if (buildingInfoBase != null)
				{
					height = buildingInfoBase.m_generatedInfo.m_size.y;
					if (m_info.m_prefabDataLayer == layer)
					{
						int width = buildingData.Width;
						int length = buildingData.Length;
						// vector is the building's local x axis and vector2 its perpendicular,
						// each 8 units long, one per footprint cell. The four corners are the
						// position plus or minus half the width and length in cells along them.
						// For a width of 2 that is 8 units each side.
						Vector3 vector = new Vector3(Mathf.Cos(buildingData.m_angle), 0f, Mathf.Sin(buildingData.m_angle)) * 8f;
						Vector3 vector2 = new Vector3(vector.z, 0f, 0f - vector.x);
						Vector3 vector3 = buildingData.m_position - (float)width * 0.5f * vector - (float)length * 0.5f * vector2;
						Vector3 vector4 = buildingData.m_position + (float)width * 0.5f * vector - (float)length * 0.5f * vector2;
						Vector3 vector5 = buildingData.m_position + (float)width * 0.5f * vector + (float)length * 0.5f * vector2;
						Vector3 vector6 = buildingData.m_position - (float)width * 0.5f * vector + (float)length * 0.5f * vector2;
						// The axis-aligned box around the rotated footprint is taken so the group
						// bounds cover any building angle.
						float x = Mathf.Min(Mathf.Min(vector3.x, vector4.x), Mathf.Min(vector5.x, vector6.x));
						float z = Mathf.Min(Mathf.Min(vector3.z, vector4.z), Mathf.Min(vector5.z, vector6.z));
						float x2 = Mathf.Max(Mathf.Max(vector3.x, vector4.x), Mathf.Max(vector5.x, vector6.x));
						float z2 = Mathf.Max(Mathf.Max(vector3.z, vector4.z), Mathf.Max(vector5.z, vector6.z));
						// The bottom is lowered by m_baseHeight so the foundation fits. The top
						// uses the normal prefab height, not the collapsed one.
						min = Vector3.Min(min, new Vector3(x, buildingData.m_position.y - (float)(int)buildingData.m_baseHeight, z));
						max = Vector3.Max(max, new Vector3(x2, buildingData.m_position.y + m_info.m_size.y, z2));
						// These distances are shared across the group and are only raised here,
						// never lowered.
						maxRenderDistance = Mathf.Max(maxRenderDistance, 20000f);
						maxInstanceDistance = Mathf.Max(maxInstanceDistance, 1000f);
						if (m_info.m_buildingAI.CanUseGroupMesh(buildingID, ref buildingData))
						{
							// Seeding with the building ID makes the rotation the same each time
							// the group is rebuilt. num is 0 to 3. If that rotation is not allowed
							// in m_collapsedRotations it steps once to the next, so 3 becomes 0.
							// The next one is not checked again.
							ColossalFramework.Math.Randomizer randomizer = new ColossalFramework.Math.Randomizer((int)buildingID);
							int num = randomizer.Int32(4u);
							if (((1 << num) & m_info.m_collapsedRotations) == 0)
							{
								num = (num + 1 & 3);
							}
							Vector3 min2 = m_info.m_generatedInfo.m_min;
							Vector3 max2 = m_info.m_generatedInfo.m_max;
							// Half the footprint size in units, because cells * 8 / 2 = cells * 4.
							float a = (float)width * 4f;
							float a2 = (float)length * 4f;
							float num2 = Building.CalculateLocalMeshOffset(m_info, length);
							// The generated bounds are grown by 4 units and shifted by the local
							// mesh offset on z, then clamped to the footprint half-extents.
							min2 = Vector3.Max(min2 - new Vector3(4f, 0f, 4f + num2), new Vector3(0f - a, 0f, 0f - a2));
							max2 = Vector3.Min(max2 + new Vector3(4f, 0f, 4f - num2), new Vector3(a, 0f, a2));
							Vector3 vector7 = (min2 + max2) * 0.5f;
							Vector3 vector8 = max2 - min2;
							// Each axis is scaled so the collapsed mesh fills the clamped box. For
							// odd rotations (90 or 270 degrees) the x and z extents swap. Max(1,
							// ...) keeps a near-zero mesh size from blowing up the scale.
							float x3 = ((num & 1) == 0 ? vector8.x : vector8.z) / Mathf.Max(1f, buildingInfoBase.m_generatedInfo.m_size.x);
							float y = ((num & 1) == 0 ? vector8.z : vector8.x) / Mathf.Max(1f, buildingInfoBase.m_generatedInfo.m_size.z);
							Quaternion quaternion = Quaternion.AngleAxis((float)num * 90f, Vector3.down);
							// Local transform: move to the box centre (z plus the mesh offset),
							// turn about the down axis, then scale.
							Matrix4x4 matrix4x = Matrix4x4.TRS(new Vector3(vector7.x, 0f, vector7.z + num2), quaternion, new Vector3(x3, 1f, y));
							if (buildingInfoBase.m_lodMeshData != null)
							{
								Vector3 pos;
								Quaternion q;
								buildingData.CalculateMeshPosition(out pos, out q);
								// The building's mesh placement is applied on top. It is made
								// relative to groupPosition because group vertices are stored
								// relative to the group origin.
								Matrix4x4 matrix4x2 = Matrix4x4.TRS(pos - groupPosition, q, Vector3.one) * matrix4x;
								// Colour lookup uses the parent building only when there is one
								// and no info view is active. Otherwise it uses this building.
								ushort num3 = (buildingData.m_parentBuilding == 0 || Singleton<InfoManager>.instance.CurrentMode != InfoManager.InfoMode.None) ? buildingID : Building.FindParentBuilding(buildingID);
								Vector4 colorLocation = RenderManager.GetColorLocation(num3);
								Vector2 uv3 = new Vector2(colorLocation.x, colorLocation.y);
								int[] triangles = buildingInfoBase.m_lodMeshData.m_triangles;
								int num4 = triangles.Length;
								// Mesh triangle indices are local, so vertexIndex is added to
								// each. This has to happen before the vertex loop moves
								// vertexIndex forward, or the indices would point past this mesh.
								for (int i = 0; i < num4; i++)
								{
									int[] triangles2 = data.m_triangles;
									int num5 = triangleIndex++;
									triangles2[num5] = triangles[i] + vertexIndex;
								}
								RenderGroup.VertexArrays vertexArrays = buildingInfoBase.m_lodMeshData.VertexArrayMask();
								Vector3[] vertices = buildingInfoBase.m_lodMeshData.m_vertices;
								Vector3[] normals = buildingInfoBase.m_lodMeshData.m_normals;
								Vector4[] tangents = buildingInfoBase.m_lodMeshData.m_tangents;
								Vector2[] uvs = buildingInfoBase.m_lodMeshData.m_uvs;
								Vector2[] uvs2 = buildingInfoBase.m_lodMeshData.m_uvs3;
								Vector2[] uvs3 = buildingInfoBase.m_lodMeshData.m_uvs4;
								Color32[] colors = buildingInfoBase.m_lodMeshData.m_colors;
								int num6 = vertices.Length;
								for (int j = 0; j < num6; j++)
								{
									// The last argument is false for the main LOD mesh and true
									// for the base mesh below.
									Color32 groupVertexColor = m_info.m_buildingAI.GetGroupVertexColor(buildingID, ref buildingData, buildingInfoBase, j, false);
									Vector3 vector9 = vertices[j];
									Vector3 vector10 = matrix4x2.MultiplyPoint(vector9);
									// With a height map, the transformed y is replaced by the
									// vertex's local y plus the terrain height sampled at its
									// world position (group-relative plus groupPosition).
									if (buildingInfoBase.m_requireHeightMap)
									{
										vector10.y = vector9.y + Singleton<TerrainManager>.instance.SampleDetailHeight(vector10 + groupPosition);
									}
									data.m_vertices[vertexIndex] = vector10;
									// When the mesh lacks an array, defaults are written: an up
									// normal, a +x tangent with w = 1, and a zero UV. This keeps
									// every group buffer slot filled.
									if ((vertexArrays & RenderGroup.VertexArrays.Normals) != 0)
									{
										data.m_normals[vertexIndex] = matrix4x2.MultiplyVector(normals[j]);
									}
									else
									{
										data.m_normals[vertexIndex] = new Vector3(0f, 1f, 0f);
									}
									if ((vertexArrays & RenderGroup.VertexArrays.Tangents) != 0)
									{
										Vector4 vector11 = tangents[j];
										// MultiplyVector ignores w, so only xyz are rotated and
										// the tangent's w component is kept.
										Vector3 vector12 = matrix4x2.MultiplyVector(vector11);
										vector11.x = vector12.x;
										vector11.y = vector12.y;
										vector11.z = vector12.z;
										data.m_tangents[vertexIndex] = vector11;
									}
									else
									{
										data.m_tangents[vertexIndex] = new Vector4(1f, 0f, 0f, 1f);
									}
									if ((vertexArrays & RenderGroup.VertexArrays.Uvs) != 0)
									{
										data.m_uvs[vertexIndex] = uvs[j];
									}
									else
									{
										data.m_uvs[vertexIndex] = Vector2.zero;
									}
									data.m_colors[vertexIndex] = groupVertexColor;
									// Each vertex of this building carries the same colour
									// location in uv2.
									data.m_uvs2[vertexIndex] = uv3;
									Color32 color = colors[j];
									Vector2 zw = uvs3[j];
									// For vertices coloured with r and g at 255 and b at most 5,
									// the x of the fourth UV set is negated. All other vertices
									// pass it unchanged.
									if (color.r == 255 && color.g == 255 && color.b <= 5)
									{
										zw.x = 0f - zw.x;
									}
									// uvs2 holds the mesh's m_uvs3 and uvs3 holds its m_uvs4, so
									// each set lands in the slot with the same index.
									data.m_uvs3[vertexIndex] = uvs2[j];
									data.m_uvs4[vertexIndex] = zw;
									vertexIndex++;
								}
								// The base mesh is added only for foundations at least 3 units
								// high. It reuses the same transform and index-offset steps as the
								// main mesh.
								if (buildingInfoBase.m_lodMeshBase != null && buildingData.m_baseHeight >= 3)
								{
									triangles = buildingInfoBase.m_lodMeshBase.m_triangles;
									num4 = triangles.Length;
									for (int k = 0; k < num4; k++)
									{
										int[] triangles3 = data.m_triangles;
										int num7 = triangleIndex++;
										triangles3[num7] = triangles[k] + vertexIndex;
									}
									vertexArrays = buildingInfoBase.m_lodMeshBase.VertexArrayMask();
									vertices = buildingInfoBase.m_lodMeshBase.m_vertices;
									normals = buildingInfoBase.m_lodMeshBase.m_normals;
									tangents = buildingInfoBase.m_lodMeshBase.m_tangents;
									uvs = buildingInfoBase.m_lodMeshBase.m_uvs;
									uvs2 = buildingInfoBase.m_lodMeshBase.m_uvs3;
									uvs3 = buildingInfoBase.m_lodMeshBase.m_uvs4;
									colors = buildingInfoBase.m_lodMeshBase.m_colors;
									num6 = vertices.Length;
									for (int l = 0; l < num6; l++)
									{
										Color32 groupVertexColor2 = m_info.m_buildingAI.GetGroupVertexColor(buildingID, ref buildingData, buildingInfoBase, l, true);
										Vector3 vector13 = vertices[l];
										// Base vertices are stretched vertically by m_baseHeight,
										// so a local y of 1 becomes 5 for a base height of 5.
										vector13.y *= (float)(int)buildingData.m_baseHeight;
										Vector3 vector14 = matrix4x2.MultiplyPoint(vector13);
										if (buildingInfoBase.m_requireHeightMap)
										{
											vector14.y = vector13.y + Singleton<TerrainManager>.instance.SampleDetailHeight(vector14 + groupPosition);
										}
										data.m_vertices[vertexIndex] = vector14;
										if ((vertexArrays & RenderGroup.VertexArrays.Normals) != 0)
										{
											data.m_normals[vertexIndex] = matrix4x2.MultiplyVector(normals[l]);
										}
										else
										{
											data.m_normals[vertexIndex] = new Vector3(0f, 1f, 0f);
										}
										if ((vertexArrays & RenderGroup.VertexArrays.Tangents) != 0)
										{
											Vector4 vector15 = tangents[l];
											Vector3 vector16 = matrix4x2.MultiplyVector(vector15);
											vector15.x = vector16.x;
											vector15.y = vector16.y;
											vector15.z = vector16.z;
											data.m_tangents[vertexIndex] = vector15;
										}
										else
										{
											data.m_tangents[vertexIndex] = new Vector4(1f, 0f, 0f, 1f);
										}
										if ((vertexArrays & RenderGroup.VertexArrays.Uvs) != 0)
										{
											Vector2 vector17 = uvs[l];
											// The UV v is scaled by the same factor so the texture
											// repeats rather than stretches along the taller base.
											vector17.y *= (float)(int)buildingData.m_baseHeight;
											data.m_uvs[vertexIndex] = vector17;
										}
										else
										{
											data.m_uvs[vertexIndex] = Vector2.zero;
										}
										data.m_colors[vertexIndex] = groupVertexColor2;
										data.m_uvs2[vertexIndex] = uv3;
										Color32 color2 = colors[l];
										Vector2 zw2 = uvs3[l];
										if (color2.r == 255 && color2.g == 255 && color2.b <= 5)
										{
											zw2.x = 0f - zw2.x;
										}
										data.m_uvs3[vertexIndex] = uvs2[l];
										data.m_uvs4[vertexIndex] = zw2;
										vertexIndex++;
									}
								}
							}
						}
					}
				}
			}
			else
			{
				// A building under construction only widens the group bounds with the same
				// footprint box as above. It adds no mesh of its own, just the props below.
				if (m_info.m_prefabDataLayer == layer)
				{
					int width2 = buildingData.Width;
					int length2 = buildingData.Length;
					Vector3 vector18 = new Vector3(Mathf.Cos(buildingData.m_angle), 0f, Mathf.Sin(buildingData.m_angle)) * 8f;
					Vector3 vector19 = new Vector3(vector18.z, 0f, 0f - vector18.x);
					Vector3 vector20 = buildingData.m_position - (float)width2 * 0.5f * vector18 - (float)length2 * 0.5f * vector19;
					Vector3 vector21 = buildingData.m_position + (float)width2 * 0.5f * vector18 - (float)length2 * 0.5f * vector19;
					Vector3 vector22 = buildingData.m_position + (float)width2 * 0.5f * vector18 + (float)length2 * 0.5f * vector19;
					Vector3 vector23 = buildingData.m_position - (float)width2 * 0.5f * vector18 + (float)length2 * 0.5f * vector19;
					float x4 = Mathf.Min(Mathf.Min(vector20.x, vector21.x), Mathf.Min(vector22.x, vector23.x));
					float z6 = Mathf.Min(Mathf.Min(vector20.z, vector21.z), Mathf.Min(vector22.z, vector23.z));
					float x5 = Mathf.Max(Mathf.Max(vector20.x, vector21.x), Mathf.Max(vector22.x, vector23.x));
					float z7 = Mathf.Max(Mathf.Max(vector20.z, vector21.z), Mathf.Max(vector22.z, vector23.z));
					min = Vector3.Min(min, new Vector3(x4, buildingData.m_position.y - (float)(int)buildingData.m_baseHeight, z6));
					max = Vector3.Max(max, new Vector3(x5, buildingData.m_position.y + m_info.m_size.y, z7));
					maxRenderDistance = Mathf.Max(maxRenderDistance, 20000f);
					maxInstanceDistance = Mathf.Max(maxInstanceDistance, 1000f);
				}
				PopulatePropGroupData(buildingID, ref buildingData, true, false, groupX, groupZ, layer, ref vertexIndex, ref triangleIndex, groupPosition, data, ref min, ref max, ref maxRenderDistance, ref maxInstanceDistance);
			}
		}
		else
		{
			base.PopulateGroupData(buildingID, ref buildingData, ref height, groupX, groupZ, layer, ref vertexIndex, ref triangleIndex, groupPosition, data, ref min, ref max, ref maxRenderDistance, ref maxInstanceDistance);
		}
	}

	/// <summary>
	/// Defaults allow the terrain to sit up to 255 below the mesh, with almost no upper limit.
	/// </summary>
	public override void GetTerrainLimits(ushort buildingID, ref Building data, Vector3 meshPosition, out float min, out float max)
	{
		min = meshPosition.y - 255f;
		max = 1000000f;
		// Height-mapped buildings placed on the ground or roadside are limited to
		// ±m_maxHeightOffset. For mesh y 60 and offset 10, that gives 50 to 70.
		if (m_info.m_requireHeightMap && (m_info.m_placementMode == BuildingInfo.PlacementMode.Roadside || m_info.m_placementMode == BuildingInfo.PlacementMode.OnGround || m_info.m_placementMode == BuildingInfo.PlacementMode.PathsideOrGround))
		{
			min = meshPosition.y - m_info.m_maxHeightOffset;
			max = meshPosition.y + m_info.m_maxHeightOffset;
		}
		// Applied last, so FixedHeight caps the top at the mesh height even after the range above.
		// In that example the range becomes 50 to 60.
		if ((data.m_flags & Building.Flags.FixedHeight) != Building.Flags.None)
		{
			max = meshPosition.y;
		}
	}

	public override void ParkAreaChanged(ushort buildingID, ref Building data, byte oldPark, byte newPark)
	{
		// Access is checked again before the base handling because the pedestrian-zone rules in
		// CheckVehicleAccess depend on which park the building is in.
		CheckRoadAccess(buildingID, ref data);
		base.ParkAreaChanged(buildingID, ref data, oldPark, newPark);
	}

	public override void CheckRoadAccess(ushort buildingID, ref Building data)
	{
		// Stays false for collapsed buildings or when no road is found, which clears
		// NotInPedestrianZone.
		bool flag = false;
		if ((data.m_flags & Building.Flags.Collapsed) == Building.Flags.None)
		{
			Vector3 position;
			if (m_info.m_zoningMode == BuildingInfo.ZoningMode.CornerLeft)
			{
				// Corner buildings probe from the corner, shifted by half the width (width * 4
				// units). For a width of 3 that is 12 units. The probe sits 4 units out from the
				// front.
				position = data.CalculateSidewalkPosition((float)data.Width * 4f, 4f);
			}
			else if (m_info.m_zoningMode == BuildingInfo.ZoningMode.CornerRight)
			{
				position = data.CalculateSidewalkPosition((float)data.Width * -4f, 4f);
			}
			else
			{
				position = data.CalculateSidewalkPosition(0f, 4f);
			}
			ushort segmentID;
			if (FindRoadAccess(position, out segmentID))
			{
				// m_accessSegment is only written when a road is found. Otherwise it keeps its
				// previous value.
				data.m_accessSegment = segmentID;
				bool noAccess;
				// Only the pedestrian-zone result is used here. noAccess is discarded.
				CheckVehicleAccess(buildingID, ref data, data.m_position, segmentID, out noAccess, out flag);
			}
		}
		Notification.ProblemStruct problems = data.m_problems;
		if (flag)
		{
			data.m_problems = Notification.AddProblems(data.m_problems, Notification.Problem2.NotInPedestrianZone);
			CheckServicePoints(buildingID, ref data);
		}
		else
		{
			data.m_problems = Notification.RemoveProblems(data.m_problems, Notification.Problem2.NotInPedestrianZone);
			CheckServicePoints(buildingID, ref data);
		}
		// The manager is told only when the problems changed, and it gets both the old and the new
		// set.
		if (data.m_problems != problems)
		{
			Singleton<BuildingManager>.instance.UpdateNotifications(buildingID, problems, data.m_problems);
		}
	}

	private bool FindRoadAccess(Vector3 position, out ushort segmentID)
	{
		// A 40-unit cube (±20) is built around the probe point.
		Bounds bounds = new Bounds(position, new Vector3(40f, 40f, 40f));
		// The segment grid is 270 by 270 cells of 64 units, centred on the origin, so the index is
		// coord / 64 + 135. The range is widened by 64 and clamped to 0 to 269. For x = 0 that
		// gives (-84 / 64 + 135) = 133 up to 136.
		int num = Mathf.Max((int)((bounds.min.x - 64f) / 64f + 135f), 0);
		int num2 = Mathf.Max((int)((bounds.min.z - 64f) / 64f + 135f), 0);
		int num3 = Mathf.Min((int)((bounds.max.x + 64f) / 64f + 135f), 269);
		int num4 = Mathf.Min((int)((bounds.max.z + 64f) / 64f + 135f), 269);
		NetManager instance = Singleton<NetManager>.instance;
		segmentID = 0;
		// Only segments scoring below 1 are accepted, and a strictly lower score is needed to
		// replace the current pick, so the first of equal scores wins.
		float num5 = 1f;
		for (int i = num2; i <= num4; i++)
		{
			for (int j = num; j <= num3; j++)
			{
				int num6 = 0;
				for (ushort num7 = instance.m_segmentGrid[i * 270 + j]; num7 != 0; num7 = instance.m_segments.m_buffer[num7].m_nextGridSegment)
				{
					// Each cell's segments form a linked list through m_nextGridSegment. A chain
					// longer than 36864 is treated as corrupt: it is logged, and only that cell is
					// abandoned.
					if (num6++ >= 36864)
					{
						CODebugBase<LogChannel>.Error(LogChannel.Core, "Invalid list detected!\n" + Environment.StackTrace);
						break;
					}
					NetInfo info = instance.m_segments.m_buffer[num7].Info;
					// Only surface-level road segments whose AI is a RoadBaseAI qualify.
					if (info.m_class.m_service != ItemClass.Service.Road || info.m_netAI.IsUnderground() || info.m_netAI.IsOverground() || !(info.m_netAI is RoadBaseAI))
					{
						continue;
					}
					if (info.IsPedestrianZoneOrPublicTransportRoad() && (instance.m_segments.m_buffer[num7].m_flags & NetSegment.Flags.Untouchable) != NetSegment.Flags.None)
					{
						continue;
					}
					// The segment needs pedestrian lanes and vehicle lanes in at least one
					// direction.
					if (!info.m_hasPedestrianLanes || (!info.m_hasForwardVehicleLanes && !info.m_hasBackwardVehicleLanes))
					{
						continue;
					}
					ushort startNode = instance.m_segments.m_buffer[num7].m_startNode;
					ushort endNode = instance.m_segments.m_buffer[num7].m_endNode;
					Vector3 position2 = instance.m_nodes.m_buffer[startNode].m_position;
					Vector3 position3 = instance.m_nodes.m_buffer[endNode].m_position;
					// Each value is at least 0 when that node lies outside the box grown by 64
					// units. The segment is skipped only if both nodes are outside, and then its
					// bounds must still cross the probe box.
					float num8 = Mathf.Max(bounds.min.x - 64f - position2.x, bounds.min.z - 64f - position2.z, position2.x - bounds.max.x - 64f, position2.z - bounds.max.z - 64f);
					float num9 = Mathf.Max(bounds.min.x - 64f - position3.x, bounds.min.z - 64f - position3.z, position3.x - bounds.max.x - 64f, position3.z - bounds.max.z - 64f);
					if (num8 >= 0f && num9 >= 0f)
					{
						continue;
					}
					if (!instance.m_segments.m_buffer[num7].m_bounds.Intersects(bounds))
					{
						continue;
					}
					Vector3 closestPosition;
					int laneIndex;
					float laneOffset;
					Vector3 position4;
					int num10;
					float t;
					// The closest car lane must exist and lie within 20 units, since 400 is 20
					// squared.
					if (!instance.m_segments.m_buffer[num7].GetClosestLanePosition(position, NetInfo.LaneType.Vehicle | NetInfo.LaneType.TransportVehicle, VehicleInfo.VehicleType.Car, VehicleInfo.VehicleCategory.RoadTransport, VehicleInfo.VehicleType.None, false, out closestPosition, out laneIndex, out laneOffset, out position4, out num10, out t))
					{
						continue;
					}
					float num11 = Vector3.SqrMagnitude(position - closestPosition);
					if (num11 >= 400f)
					{
						continue;
					}
					// The probe is projected in XZ onto the straight chord between the nodes. t2
					// is its position along start→end, clamped to the nearer endpoint outside 0 to
					// 1. vector5 runs from the probe to that point.
					Vector2 vector = VectorUtils.XZ(position);
					Vector2 vector2 = VectorUtils.XZ(position2);
					Vector2 vector3 = VectorUtils.XZ(position3);
					Vector2 vector4 = vector2 - vector3;
					Vector2 b = new Vector2(vector4.y, 0f - vector4.x);
					float t2;
					float u2;
					ColossalFramework.Math.Line2.Intersect(vector2, vector3, vector, vector + b, out t2, out u2);
					Vector2 vector5;
					if (t2 <= 0f)
					{
						vector5 = vector2 - vector;
					}
					else if (t2 >= 1f)
					{
						vector5 = vector3 - vector;
					}
					else
					{
						vector5 = vector3 * t2 + vector2 * (1f - t2) - vector;
					}
					// The score is the dot of the unnormalised chord with vector5. It is about 0
					// when the probe projects inside the segment, since vector5 is then
					// perpendicular. It grows with chord length and endpoint distance when
					// clamped.
					float num12 = Mathf.Abs(Vector2.Dot(vector4, vector5));
					if (num12 < num5)
					{
						segmentID = num7;
						num5 = num12;
					}
				}
			}
		}
		// Returns false, with segmentID 0, when no segment qualified.
		return segmentID != 0;
	}

	protected void CheckVehicleAccess(ushort buildingID, ref Building data, Vector3 position, ushort segmentID, out bool noAccess, out bool noPedestrianZone)
	{
		noAccess = false;
		noPedestrianZone = false;
		// A segment can serve the building only if its vehicle categories include every required
		// category.
		NetInfo info = Singleton<NetManager>.instance.m_segments.m_buffer[segmentID].Info;
		VehicleInfo.VehicleCategory vehicleCategories = info.m_vehicleCategories;
		VehicleInfo.VehicleCategory requiredVehicleAccess = GetRequiredVehicleAccess(buildingID, ref data);
		if (GetUseServicePoint(buildingID, ref data))
		{
			byte park = Singleton<DistrictManager>.instance.GetPark(position);
			if (park != 0 && Singleton<DistrictManager>.instance.m_parks.m_buffer[park].IsPedestrianZone)
			{
				// Inside a pedestrian-zone park, cargo and garbage delivery are removed from the
				// requirement. noAccess then reflects only the remaining categories.
				requiredVehicleAccess &= ~(DistrictPark.kCargoDeliveryVehicles | DistrictPark.kGarbageDeliveryVehicles);
				noAccess = ((vehicleCategories & requiredVehicleAccess) != requiredVehicleAccess);
			}
			else
			{
				// Outside such a zone the requirement is split. Missing non-delivery categories
				// set noAccess. Missing cargo or garbage delivery sets noPedestrianZone. For
				// example, if cargo delivery is required and the road lacks it, only
				// noPedestrianZone is true.
				VehicleInfo.VehicleCategory vehicleCategory = requiredVehicleAccess & (DistrictPark.kCargoDeliveryVehicles | DistrictPark.kGarbageDeliveryVehicles);
				VehicleInfo.VehicleCategory vehicleCategory2 = requiredVehicleAccess & ~(DistrictPark.kCargoDeliveryVehicles | DistrictPark.kGarbageDeliveryVehicles);
				noAccess = ((vehicleCategories & vehicleCategory2) != vehicleCategory2);
				noPedestrianZone = ((vehicleCategories & vehicleCategory) != vehicleCategory);
			}
		}
		else
		{
			noAccess = ((vehicleCategories & requiredVehicleAccess) != requiredVehicleAccess);
		}
	}

	public string GetTitle(Citizen.Gender gender, Citizen.Education educationLevel, ushort workPlaceID, uint citizenID)
	{
		// The seed is workPlaceID + citizenID, so the same citizen at the same workplace always
		// gets the same title.
		ColossalFramework.Math.Randomizer randomizer = new ColossalFramework.Math.Randomizer(workPlaceID + citizenID);
		switch (gender)
		{
			case Citizen.Gender.Male:
				switch (educationLevel)
				{
					case Citizen.Education.Uneducated:
					{
						// A null or empty list gives an empty string, as does any gender or
						// education level not handled in the switches.
						if (m_uneducatedMaleJobs == null || m_uneducatedMaleJobs.Length == 0)
							return string.Empty;
						int num = randomizer.Int32((uint)m_uneducatedMaleJobs.Length);
						return m_uneducatedMaleJobs[num];
					}
					case Citizen.Education.OneSchool:
					{
						if (m_educatedMaleJobs == null || m_educatedMaleJobs.Length == 0)
							return string.Empty;
						int num = randomizer.Int32((uint)m_educatedMaleJobs.Length);
						return m_educatedMaleJobs[num];
					}
					case Citizen.Education.TwoSchools:
					{
						if (m_wellEducatedMaleJobs == null || m_wellEducatedMaleJobs.Length == 0)
							return string.Empty;
						int num = randomizer.Int32((uint)m_wellEducatedMaleJobs.Length);
						return m_wellEducatedMaleJobs[num];
					}
					case Citizen.Education.ThreeSchools:
					{
						if (m_highlyEducatedMaleJobs == null || m_highlyEducatedMaleJobs.Length == 0)
							return string.Empty;
						int num = randomizer.Int32((uint)m_highlyEducatedMaleJobs.Length);
						return m_highlyEducatedMaleJobs[num];
					}
				}

				break;
			case Citizen.Gender.Female:
				switch (educationLevel)
				{
					case Citizen.Education.Uneducated:
					{
						if (m_uneducatedFemaleJobs == null || m_uneducatedFemaleJobs.Length == 0)
							return string.Empty;
						int num = randomizer.Int32((uint)m_uneducatedFemaleJobs.Length);
						return m_uneducatedFemaleJobs[num];
					}
					case Citizen.Education.OneSchool:
					{
						if (m_educatedFemaleJobs == null || m_educatedFemaleJobs.Length == 0)
							return string.Empty;
						int num = randomizer.Int32((uint)m_educatedFemaleJobs.Length);
						return m_educatedFemaleJobs[num];
					}
					case Citizen.Education.TwoSchools:
					{
						if (m_wellEducatedFemaleJobs == null || m_wellEducatedFemaleJobs.Length == 0)
							return string.Empty;
						int num = randomizer.Int32((uint)m_wellEducatedFemaleJobs.Length);
						return m_wellEducatedFemaleJobs[num];
					}
					case Citizen.Education.ThreeSchools:
					{
						if (m_highlyEducatedFemaleJobs == null || m_highlyEducatedFemaleJobs.Length == 0)
							return string.Empty;
						int num = randomizer.Int32((uint)m_highlyEducatedFemaleJobs.Length);
						return m_highlyEducatedFemaleJobs[num];
					}
				}

				break;
		}

		return string.Empty;
	}

	public override void GetDecorationDirections(out bool negX, out bool posX, out bool negZ, out bool posZ)
	{
		negX = false;
		posX = false;
		negZ = false;
		// Only the positive z side is reported for decorations.
		posZ = true;
	}
}
