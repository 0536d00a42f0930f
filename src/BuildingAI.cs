using System;
using ColossalFramework;
using ColossalFramework.DataBinding;
using ColossalFramework.Globalization;
using ColossalFramework.Math;
using UnityEngine;

/// <summary>
/// Behaviour of one building kind: how it is drawn, placed, created, stepped and released, and
/// what it tells the panels. The base is a plain building that does nothing on its own.
/// </summary>
public class BuildingAI : PrefabAI
{
	/// <summary>
	/// A point of the lot where vehicles of some categories appear (or vanish), and where they head.
	/// </summary>
	[Serializable]
	public struct SpawnPoint
	{
		public Vector3 m_position;

		public Vector3 m_target;

		public VehicleInfo.VehicleCategory vehicleCategory;
	}

	[NonSerialized]
	public BuildingInfo m_info;

	/// <summary>
	/// Whether the guide may point out a placed building of this kind that nothing uses.
	/// </summary>
	public virtual bool EnableNotUsedGuide()
	{
		return false;
	}

	/// <summary>
	/// Wonders are unique landmark buildings.
	/// </summary>
	public virtual bool IsWonder()
	{
		return false;
	}

	/// <summary>
	/// The prefab is being set up: m_info is set and the info's own parts are ready.
	/// </summary>
	public virtual void InitializePrefab()
	{
	}

	public virtual void DestroyPrefab()
	{
	}

	// ---- Drawing ----

	/// <summary>
	/// Draws the finished building: its meshes and its props.
	/// </summary>
	public virtual void RenderInstance(RenderManager.CameraInfo cameraInfo, ushort buildingID, ref Building data, int layerMask, ref RenderManager.Instance instance)
	{
		if (instance.m_dataInt0 != m_info.m_prefabDataIndex || instance.m_dataMatrix0.m33 != 1f || instance.m_dataMatrix0.GetColumn(3) != new Vector4(data.m_position.x, data.m_position.y, data.m_position.z, 1f))
		{
			RefreshInstance(m_info, cameraInfo, buildingID, ref data, layerMask, ref instance, false);
		}
		instance.m_dataColor0 = GetColor(buildingID, ref data, Singleton<InfoManager>.instance.CurrentMode, Singleton<InfoManager>.instance.CurrentSubMode);
		RenderMeshes(cameraInfo, buildingID, ref data, layerMask, ref instance);
		RenderProps(cameraInfo, buildingID, ref data, layerMask, ref instance, true, true);
	}

	/// <summary>
	/// Takes the instance over for a prefab: its transforms (m_dataMatrix0 the lot, m_dataMatrix1
	/// the mesh) and the ground heights, in 1/64 units, under the props that follow the ground
	/// (extra data 0..) and the garbage bins (64..71). requireHeightMap samples every prop.
	/// </summary>
	protected void RefreshInstance(BuildingInfo info, RenderManager.CameraInfo cameraInfo, ushort buildingID, ref Building data, int layerMask, ref RenderManager.Instance instance, bool requireHeightMap)
	{
		instance.m_dataInt0 = info.m_prefabDataIndex;
		Quaternion rotation = Quaternion.AngleAxis(data.m_angle * 57.29578f, Vector3.down);
		instance.m_position = Building.CalculateMeshPosition(info, data.m_position, data.m_angle, data.Length);
		instance.m_rotation = rotation;
		instance.m_dataMatrix0 = Matrix4x4.TRS(data.m_position, rotation, Vector3.one);
		instance.m_dataMatrix1 = Matrix4x4.TRS(instance.m_position, rotation, Vector3.one);
		Vector4 colorLocation = RenderManager.GetColorLocation(buildingID);
		instance.m_dataVector3.x = colorLocation.x;
		instance.m_dataVector3.y = colorLocation.y;
		TerrainManager terrain = Singleton<TerrainManager>.instance;
		if (info.m_props != null)
		{
			for (int i = 0; i < info.m_props.Length; i++)
			{
				BuildingInfo.Prop prop = info.m_props[i];
				if (prop.m_fixedHeight && !requireHeightMap && !info.m_requireHeightMap)
				{
					continue;
				}
				Vector3 position = instance.m_dataMatrix1.MultiplyPoint(prop.m_position);
				instance.m_extraData.SetUShort(i, HeightToUShort(terrain.SampleDetailHeight(position)));
			}
		}
		Randomizer r = new Randomizer(buildingID);
		PropInfo bin = Singleton<PropManager>.instance.GetRandomPropInfo(ref r, ItemClass.Service.Garbage);
		if ((object)bin != null)
		{
			for (int j = 0; j < 8; j++)
			{
				PropInfo variation = bin.GetVariation(ref r);
				r.Int32(10000u);
				r.Int32(10000u);
				variation.GetColor(ref r);
				Vector3 local = new Vector3((r.Int32(10000u) * 0.0001f - 0.5f) * data.Width * 4f, 0f, r.Int32(10000u) * 0.0001f - 0.5f + data.Length * 4f);
				Vector3 position = instance.m_dataMatrix0.MultiplyPoint(local);
				instance.m_extraData.SetUShort(64 + j, HeightToUShort(terrain.SampleDetailHeight(position)));
			}
		}
	}

	private static ushort HeightToUShort(float height)
	{
		return (ushort)Mathf.Clamp(Mathf.RoundToInt(height * 64f), 0, 65535);
	}

	/// <summary>
	/// Draws the main mesh and the sub meshes its flags allow, near ones in full and far ones
	/// queued into their prefab's far batch.
	/// </summary>
	public virtual void RenderMeshes(RenderManager.CameraInfo cameraInfo, ushort buildingID, ref Building data, int layerMask, ref RenderManager.Instance instance)
	{
		if (m_info.m_mesh != null && (layerMask & (1 << m_info.m_prefabDataLayer)) != 0)
		{
			m_info.m_rendered = true;
			if (cameraInfo == null || cameraInfo.CheckRenderDistance(instance.m_position, m_info.m_minLodDistance))
			{
				SetRenderParameters(cameraInfo, buildingID, ref data, instance.m_position, instance.m_rotation, instance.m_dataVector0, instance.m_dataVector3, instance.m_dataColor0);
			}
			else
			{
				QueueLod(cameraInfo, m_info, instance.m_dataMatrix1);
			}
		}
		if (m_info.m_subMeshes == null)
		{
			return;
		}
		for (int i = 0; i < m_info.m_subMeshes.Length; i++)
		{
			BuildingInfo.MeshInfo sub = m_info.m_subMeshes[i];
			if (sub.m_subInfo != null && sub.CheckFlags(data.m_flags, data.m_flags2))
			{
				Matrix4x4 matrix = Matrix4x4.TRS(sub.m_position, Quaternion.AngleAxis(sub.m_angle, Vector3.down), Vector3.one);
				RenderMesh(cameraInfo, ref data, m_info, sub.m_subInfo, matrix, ref instance);
			}
		}
	}

	/// <summary>
	/// Draws the building's mesh at a place with its state (construction, fire, abandonment), its
	/// slot in the colour map and its colour.
	/// </summary>
	public virtual void SetRenderParameters(RenderManager.CameraInfo cameraInfo, ushort buildingID, ref Building data, Vector3 position, Quaternion rotation, Vector4 buildingState, Vector4 objectIndex, Color color)
	{
		if (m_info.m_mesh == null || m_info.m_material == null)
		{
			return;
		}
		BuildingManager manager = Singleton<BuildingManager>.instance;
		MaterialPropertyBlock block = manager.m_materialBlock;
		block.Clear();
		block.SetVector(manager.ID_BuildingState, buildingState);
		block.SetVector(manager.ID_ObjectIndex, objectIndex);
		block.SetColor(manager.ID_Color, color);
		manager.m_drawCallData.m_defaultCalls++;
		Graphics.DrawMesh(m_info.m_mesh, Matrix4x4.TRS(position, rotation, Vector3.one), m_info.m_material, m_info.m_prefabDataLayer, null, 0, block);
	}

	/// <summary>
	/// Draws an extra mesh (sub mesh, rubble, scaffold) placed by matrix in the frame of the
	/// building's mesh, with the instance's state and colour.
	/// </summary>
	public static void RenderMesh(RenderManager.CameraInfo cameraInfo, ref Building data, BuildingInfo info, BuildingInfoBase subInfo, Matrix4x4 matrix, ref RenderManager.Instance instance)
	{
		subInfo.m_rendered = true;
		Matrix4x4 world = instance.m_dataMatrix1 * matrix;
		Vector3 position = world.MultiplyPoint(Vector3.zero);
		if (cameraInfo != null && !cameraInfo.CheckRenderDistance(position, subInfo.m_minLodDistance))
		{
			QueueLod(cameraInfo, subInfo, world);
			return;
		}
		if (subInfo.m_mesh == null || subInfo.m_material == null)
		{
			return;
		}
		BuildingManager manager = Singleton<BuildingManager>.instance;
		MaterialPropertyBlock block = manager.m_materialBlock;
		block.Clear();
		block.SetVector(manager.ID_BuildingState, instance.m_dataVector0);
		block.SetVector(manager.ID_ObjectIndex, instance.m_dataVector3);
		block.SetColor(manager.ID_Color, instance.m_dataColor0);
		manager.m_drawCallData.m_defaultCalls++;
		Graphics.DrawMesh(subInfo.m_mesh, world, subInfo.m_material, info.m_prefabDataLayer, null, 0, block);
	}

	private static void QueueLod(RenderManager.CameraInfo cameraInfo, BuildingInfoBase info, Matrix4x4 matrix)
	{
		if (info.m_lodMesh == null)
		{
			return;
		}
		Vector3 position = matrix.MultiplyPoint(Vector3.zero);
		info.m_lodLocations[info.m_lodCount++] = matrix;
		info.m_lodMin = Vector3.Min(info.m_lodMin, position);
		info.m_lodMax = Vector3.Max(info.m_lodMax, position);
		if (info.m_lodCount == BuildingInfoBase.LOD_BATCH_SIZE)
		{
			Building.RenderLod(cameraInfo, info);
		}
	}

	/// <summary>
	/// Draws the lot's props and trees that the building's length allows and their chance picks;
	/// renderFixed and renderNonfixed choose the props at fixed heights and those on the ground.
	/// </summary>
	public void RenderProps(RenderManager.CameraInfo cameraInfo, ushort buildingID, ref Building data, int layerMask, ref RenderManager.Instance instance, bool renderFixed, bool renderNonfixed)
	{
		RenderProps(cameraInfo, buildingID, ref data, layerMask, ref instance, renderFixed, renderNonfixed, false);
	}

	/// <summary>
	/// The props of a collapsed building: what stands on its lot, the trees burnt dark.
	/// </summary>
	public void RenderDestroyedProps(RenderManager.CameraInfo cameraInfo, ushort buildingID, ref Building data, int layerMask, ref RenderManager.Instance instance, bool renderFixed, bool renderNonfixed)
	{
		RenderProps(cameraInfo, buildingID, ref data, layerMask, ref instance, renderFixed, renderNonfixed, true);
	}

	private void RenderProps(RenderManager.CameraInfo cameraInfo, ushort buildingID, ref Building data, int layerMask, ref RenderManager.Instance instance, bool renderFixed, bool renderNonfixed, bool destroyed)
	{
		if (m_info.m_props == null)
		{
			return;
		}
		int length = data.Length;
		bool active = (data.m_flags & Building.Flags.Active) != 0;
		for (int i = 0; i < m_info.m_props.Length; i++)
		{
			BuildingInfo.Prop prop = m_info.m_props[i];
			Randomizer r = new Randomizer((buildingID << 6) | prop.m_index);
			if (r.Int32(100u) >= prop.m_probability || length < prop.m_requiredLength)
			{
				continue;
			}
			if (!(prop.m_fixedHeight ? renderFixed : renderNonfixed))
			{
				continue;
			}
			PropInfo propInfo = prop.m_finalProp;
			TreeInfo treeInfo = prop.m_finalTree;
			if ((object)propInfo != null)
			{
				propInfo = propInfo.GetVariation(ref r);
				float scale = propInfo.m_minScale + r.Int32(10000u) * (propInfo.m_maxScale - propInfo.m_minScale) * 0.0001f;
				Color color = propInfo.GetColor(ref r);
				if ((layerMask & (1 << propInfo.m_prefabDataLayer)) == 0)
				{
					continue;
				}
				Vector3 position = PropPosition(prop, i, ref instance);
				if (cameraInfo != null && !cameraInfo.CheckRenderDistance(position, propInfo.m_maxRenderDistance))
				{
					continue;
				}
				InstanceID id = default(InstanceID);
				id.SetBuildingProp(buildingID, i);
				float angle = data.m_angle + prop.m_angle * ((float)Math.PI / 180f);
				PropInstance.RenderInstance(cameraInfo, propInfo, id, position, scale, angle, color, instance.m_dataVector3, active);
			}
			else if ((object)treeInfo != null)
			{
				treeInfo = treeInfo.GetVariation(ref r);
				float scale = treeInfo.m_minScale + r.Int32(10000u) * (treeInfo.m_maxScale - treeInfo.m_minScale) * 0.0001f;
				if ((layerMask & (1 << treeInfo.m_prefabDataLayer)) == 0)
				{
					continue;
				}
				Vector3 position = PropPosition(prop, i, ref instance);
				float brightness = destroyed ? 0f : 1f;
				TreeInstance.RenderInstance(cameraInfo, treeInfo, position, scale, brightness, instance.m_dataVector3);
			}
		}
	}

	private Vector3 PropPosition(BuildingInfo.Prop prop, int index, ref RenderManager.Instance instance)
	{
		Vector3 position = instance.m_dataMatrix1.MultiplyPoint(prop.m_position);
		if (!prop.m_fixedHeight || m_info.m_requireHeightMap)
		{
			position.y = instance.m_extraData.GetUShort(index) * 0.015625f;
		}
		return position;
	}

	/// <summary>
	/// The building's colour in the info view shown (mode None is its own colour): supplies
	/// missing, garbage and crime show towards the view's negative colour.
	/// </summary>
	public virtual Color GetColor(ushort buildingID, ref Building data, InfoManager.InfoMode infoMode, InfoManager.SubInfoMode subInfoMode)
	{
		if (infoMode == InfoManager.InfoMode.None)
		{
			return Color.white;
		}
		InfoProperties properties = Singleton<InfoManager>.instance.m_properties;
		if (properties == null)
		{
			return Color.gray;
		}
		if (properties.m_modeProperties == null || (int)infoMode >= properties.m_modeProperties.Length)
		{
			return properties.m_neutralColor;
		}
		InfoProperties.ModeProperties mode = properties.m_modeProperties[(int)infoMode];
		switch (infoMode)
		{
			case InfoManager.InfoMode.Electricity:
				return (data.m_electricityProblemTimer != 0) ? mode.m_negativeColor : mode.m_activeColor;
			case InfoManager.InfoMode.Water:
				return (data.m_waterProblemTimer != 0) ? mode.m_negativeColor : mode.m_activeColor;
			case InfoManager.InfoMode.Heating:
				return (data.m_heatingProblemTimer != 0) ? mode.m_negativeColor : mode.m_activeColor;
			case InfoManager.InfoMode.Garbage:
				return Color.Lerp(mode.m_targetColor, mode.m_negativeColor, Mathf.Clamp01(data.m_garbageBuffer / 3000f));
			case InfoManager.InfoMode.CrimeRate:
				return Color.Lerp(mode.m_targetColor, mode.m_negativeColor, (data.m_citizenCount == 0) ? 0f : Mathf.Clamp01(data.m_crimeBuffer / (data.m_citizenCount * 100f)));
			default:
				return properties.m_neutralColor;
		}
	}

	/// <summary>
	/// Colour of a vertex of a far mesh in a render group: the mesh's own (baseVertex: of the
	/// foundation mesh).
	/// </summary>
	public virtual Color32 GetGroupVertexColor(ushort buildingID, ref Building data, BuildingInfoBase info, int vertexIndex, bool baseVertex)
	{
		RenderGroup.MeshData mesh = baseVertex ? info.m_lodMeshBase : info.m_lodMeshData;
		if (mesh == null || mesh.m_colors == null || vertexIndex >= mesh.m_colors.Length)
		{
			return new Color32(255, 255, 255, 255);
		}
		return mesh.m_colors[vertexIndex];
	}

	/// <summary>
	/// Whether the building joins the shared far meshes of its render group.
	/// </summary>
	public virtual bool CanUseGroupMesh(ushort buildingID, ref Building buildingData)
	{
		return m_info.m_lodMeshData != null;
	}

	/// <summary>
	/// Counts what the building adds to a render group layer: its far mesh (the rubble's when
	/// collapsed) with the foundation, or nothing when it draws alone.
	/// </summary>
	public virtual bool CalculateGroupData(ushort buildingID, ref Building data, int layer, ref int vertexCount, ref int triangleCount, ref int objectCount, ref RenderGroup.VertexArrays vertexArrays)
	{
		if (m_info.m_prefabDataLayer != layer)
		{
			return false;
		}
		if (!CanUseGroupMesh(buildingID, ref data))
		{
			return true;
		}
		BuildingInfoBase info = ((data.m_flags & Building.Flags.Collapsed) != 0) ? m_info.m_collapsedInfo : m_info;
		if (info == null || info.m_lodMeshData == null)
		{
			return true;
		}
		AddGroupCounts(info.m_lodMeshData, ref vertexCount, ref triangleCount, ref vertexArrays);
		if (info.m_lodMeshBase != null && data.m_baseHeight >= 3)
		{
			AddGroupCounts(info.m_lodMeshBase, ref vertexCount, ref triangleCount, ref vertexArrays);
		}
		objectCount++;
		return true;
	}

	private static void AddGroupCounts(RenderGroup.MeshData mesh, ref int vertexCount, ref int triangleCount, ref RenderGroup.VertexArrays vertexArrays)
	{
		vertexCount += mesh.m_vertices.Length;
		triangleCount += mesh.m_triangles.Length;
		vertexArrays |= mesh.VertexArrayMask() | RenderGroup.VertexArrays.Colors | RenderGroup.VertexArrays.Uvs2 | RenderGroup.VertexArrays.Uvs3 | RenderGroup.VertexArrays.Uvs4;
	}

	/// <summary>
	/// Writes the far mesh into the group's buffers (relative to groupPosition) and widens the
	/// group's bounds and distances by the lot; the props widen them too.
	/// </summary>
	public virtual void PopulateGroupData(ushort buildingID, ref Building buildingData, ref float height, int groupX, int groupZ, int layer, ref int vertexIndex, ref int triangleIndex, Vector3 groupPosition, RenderGroup.MeshData data, ref Vector3 min, ref Vector3 max, ref float maxRenderDistance, ref float maxInstanceDistance)
	{
		height = m_info.m_size.y;
		if (m_info.m_prefabDataLayer == layer)
		{
			Quaternion rotation = Quaternion.AngleAxis(buildingData.m_angle * 57.29578f, Vector3.down);
			Vector3 half = new Vector3(buildingData.Width * 4f, 0f, buildingData.Length * 4f);
			for (int corner = 0; corner < 4; corner++)
			{
				Vector3 offset = new Vector3(((corner & 1) == 0) ? -half.x : half.x, 0f, ((corner & 2) == 0) ? -half.z : half.z);
				Vector3 point = buildingData.m_position + rotation * offset;
				min = Vector3.Min(min, new Vector3(point.x, buildingData.m_position.y - buildingData.m_baseHeight, point.z));
				max = Vector3.Max(max, new Vector3(point.x, buildingData.m_position.y + m_info.m_size.y, point.z));
			}
			maxRenderDistance = Mathf.Max(maxRenderDistance, 20000f);
			maxInstanceDistance = Mathf.Max(maxInstanceDistance, m_info.m_minLodDistance);
			if (m_info.m_lodMeshData != null && CanUseGroupMesh(buildingID, ref buildingData))
			{
				buildingData.CalculateMeshPosition(out Vector3 meshPosition, out Quaternion meshRotation);
				Matrix4x4 matrix = Matrix4x4.TRS(meshPosition - groupPosition, meshRotation, Vector3.one);
				Vector4 colorLocation = RenderManager.GetColorLocation(buildingID);
				WriteGroupMesh(buildingID, ref buildingData, m_info, m_info.m_lodMeshData, false, matrix, groupPosition, new Vector2(colorLocation.x, colorLocation.y), data, ref vertexIndex, ref triangleIndex);
				if (m_info.m_lodMeshBase != null && buildingData.m_baseHeight >= 3)
				{
					WriteGroupMesh(buildingID, ref buildingData, m_info, m_info.m_lodMeshBase, true, matrix, groupPosition, new Vector2(colorLocation.x, colorLocation.y), data, ref vertexIndex, ref triangleIndex);
				}
			}
		}
		PopulatePropGroupData(buildingID, ref buildingData, true, true, groupX, groupZ, layer, ref vertexIndex, ref triangleIndex, groupPosition, data, ref min, ref max, ref maxRenderDistance, ref maxInstanceDistance);
	}

	private void WriteGroupMesh(ushort buildingID, ref Building buildingData, BuildingInfoBase info, RenderGroup.MeshData mesh, bool baseMesh, Matrix4x4 matrix, Vector3 groupPosition, Vector2 colorLocation, RenderGroup.MeshData data, ref int vertexIndex, ref int triangleIndex)
	{
		for (int i = 0; i < mesh.m_triangles.Length; i++)
		{
			data.m_triangles[triangleIndex++] = mesh.m_triangles[i] + vertexIndex;
		}
		RenderGroup.VertexArrays arrays = mesh.VertexArrayMask();
		TerrainManager terrain = Singleton<TerrainManager>.instance;
		for (int j = 0; j < mesh.m_vertices.Length; j++)
		{
			Vector3 vertex = mesh.m_vertices[j];
			if (baseMesh)
			{
				vertex.y *= buildingData.m_baseHeight;
			}
			Vector3 position = matrix.MultiplyPoint(vertex);
			if (info.m_requireHeightMap)
			{
				position.y = vertex.y + terrain.SampleDetailHeight(position + groupPosition);
			}
			data.m_vertices[vertexIndex] = position;
			data.m_normals[vertexIndex] = ((arrays & RenderGroup.VertexArrays.Normals) != 0) ? matrix.MultiplyVector(mesh.m_normals[j]) : Vector3.up;
			if ((arrays & RenderGroup.VertexArrays.Tangents) != 0)
			{
				Vector4 tangent = mesh.m_tangents[j];
				Vector3 turned = matrix.MultiplyVector(tangent);
				data.m_tangents[vertexIndex] = new Vector4(turned.x, turned.y, turned.z, tangent.w);
			}
			else
			{
				data.m_tangents[vertexIndex] = new Vector4(1f, 0f, 0f, 1f);
			}
			data.m_uvs[vertexIndex] = ((arrays & RenderGroup.VertexArrays.Uvs) != 0) ? mesh.m_uvs[j] : Vector2.zero;
			data.m_colors[vertexIndex] = GetGroupVertexColor(buildingID, ref buildingData, info, j, baseMesh);
			data.m_uvs2[vertexIndex] = colorLocation;
			data.m_uvs3[vertexIndex] = ((arrays & RenderGroup.VertexArrays.Uvs3) != 0) ? mesh.m_uvs3[j] : Vector2.zero;
			data.m_uvs4[vertexIndex] = ((arrays & RenderGroup.VertexArrays.Uvs4) != 0) ? mesh.m_uvs4[j] : Vector2.zero;
			vertexIndex++;
		}
	}

	/// <summary>
	/// The props are drawn one by one; in the group they widen the bounds and the distance up to
	/// which the group is drawn.
	/// </summary>
	protected void PopulatePropGroupData(ushort buildingID, ref Building buildingData, bool renderFixed, bool renderNonfixed, int groupX, int groupZ, int layer, ref int vertexIndex, ref int triangleIndex, Vector3 groupPosition, RenderGroup.MeshData data, ref Vector3 min, ref Vector3 max, ref float maxRenderDistance, ref float maxInstanceDistance)
	{
		if (m_info.m_props == null)
		{
			return;
		}
		buildingData.CalculateMeshPosition(out Vector3 meshPosition, out Quaternion meshRotation);
		Matrix4x4 matrix = Matrix4x4.TRS(meshPosition, meshRotation, Vector3.one);
		for (int i = 0; i < m_info.m_props.Length; i++)
		{
			BuildingInfo.Prop prop = m_info.m_props[i];
			if (!(prop.m_fixedHeight ? renderFixed : renderNonfixed))
			{
				continue;
			}
			PropInfo propInfo = prop.m_finalProp;
			if ((object)propInfo == null || propInfo.m_prefabDataLayer != layer)
			{
				continue;
			}
			Vector3 position = matrix.MultiplyPoint(prop.m_position);
			min = Vector3.Min(min, position);
			max = Vector3.Max(max, position);
			maxRenderDistance = Mathf.Max(maxRenderDistance, propInfo.m_maxRenderDistance);
			maxInstanceDistance = Mathf.Max(maxInstanceDistance, propInfo.m_maxRenderDistance);
		}
	}

	/// <summary>
	/// The lot while placing: its outline on the ground.
	/// </summary>
	public virtual void RenderBuildOverlay(RenderManager.CameraInfo cameraInfo, Color color, Vector3 position, float angle, Segment3 connectionSegment)
	{
		Vector3 right = new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle)) * (m_info.m_cellWidth * 4f);
		Vector3 forward = new Vector3(Mathf.Sin(angle), 0f, 0f - Mathf.Cos(angle)) * (m_info.m_cellLength * 4f);
		Quad3 quad = new Quad3(position - right - forward, position + right - forward, position + right + forward, position - right + forward);
		Singleton<ToolManager>.instance.m_drawCallData.m_overlayCalls++;
		Singleton<RenderManager>.instance.OverlayEffect.DrawQuad(cameraInfo, color, quad, position.y - 100f, position.y + 100f, false, true);
	}

	/// <summary>
	/// The building's part in a net overlay (a road being drawn next to it); the base has none.
	/// </summary>
	public virtual void RenderNetOverlay(ushort buildingID, ref Building data, RenderManager.CameraInfo cameraInfo, NetInfo netInfo, Color color)
	{
	}

	/// <summary>
	/// The nets that come with the building, as strips on the ground along their nodes.
	/// </summary>
	protected void RenderPathOverlay(RenderManager.CameraInfo cameraInfo, Color color, Vector3 position, float angle)
	{
		if (m_info.m_paths == null)
		{
			return;
		}
		Quaternion rotation = Quaternion.AngleAxis(angle * 57.29578f, Vector3.down);
		for (int i = 0; i < m_info.m_paths.Length; i++)
		{
			BuildingInfo.PathInfo path = m_info.m_paths[i];
			if (path.m_nodes == null || path.m_netInfo == null)
			{
				continue;
			}
			for (int j = 1; j < path.m_nodes.Length; j++)
			{
				Vector3 a = position + rotation * path.m_nodes[j - 1];
				Vector3 b = position + rotation * path.m_nodes[j];
				Vector3 dir = b - a;
				dir.y = 0f;
				if (dir.sqrMagnitude < 0.01f)
				{
					continue;
				}
				Vector3 side = new Vector3(dir.z, 0f, 0f - dir.x).normalized * path.m_netInfo.m_halfWidth;
				Quad3 quad = new Quad3(a - side, b - side, b + side, a + side);
				Singleton<ToolManager>.instance.m_drawCallData.m_overlayCalls++;
				Singleton<RenderManager>.instance.OverlayEffect.DrawQuad(cameraInfo, color, quad, Mathf.Min(a.y, b.y) - 10f, Mathf.Max(a.y, b.y) + 10f, false, true);
			}
		}
	}

	// ---- Sound ----

	public virtual void PlayAudio(AudioManager.ListenerInfo listenerInfo, ushort buildingID, ref Building data)
	{
		if ((data.m_flags & Building.Flags.Active) != 0)
		{
			PlayAudio(listenerInfo, buildingID, ref data, 1f);
		}
	}

	/// <summary>
	/// The working sound of the building at a volume; the engine here has no audio device, so
	/// nothing is played.
	/// </summary>
	protected void PlayAudio(AudioManager.ListenerInfo listenerInfo, ushort buildingID, ref Building data, float volume)
	{
	}

	/// <summary>
	/// A sound of the building heard within radius; as above, nothing is played.
	/// </summary>
	protected void PlayAudio(AudioManager.ListenerInfo listenerInfo, ushort buildingID, ref Building data, float volume, AudioInfo audioInfo, float radius)
	{
	}

	// ---- Life of a building ----

	/// <summary>
	/// A new building takes its level from the prefab's class.
	/// </summary>
	public virtual void CreateBuilding(ushort buildingID, ref Building data)
	{
		data.m_level = (byte)Mathf.Max(0, (int)m_info.m_class.m_level);
	}

	public virtual void BuildingLoaded(ushort buildingID, ref Building data, uint version)
	{
	}

	/// <summary>
	/// The manager releases the building's units, nets and vehicles; the kind adds its own.
	/// </summary>
	public virtual void ReleaseBuilding(ushort buildingID, ref Building data)
	{
	}

	public virtual void SimulationStep(ushort buildingID, ref Building data)
	{
	}

	/// <summary>
	/// The building stops working (turned off, collapsed, abandoned): it no longer counts as
	/// active.
	/// </summary>
	public virtual void BuildingDeactivated(ushort buildingID, ref Building data)
	{
		data.m_flags &= ~Building.Flags.Active;
	}

	public virtual void BuildingUpgraded(ushort buildingID, ref Building data)
	{
	}

	public virtual void BeginRelocating(ushort buildingID, ref Building data)
	{
	}

	public virtual void EndRelocating(ushort buildingID, ref Building data)
	{
	}

	/// <summary>
	/// The prefab the building becomes when upgraded; none by default.
	/// </summary>
	public virtual BuildingInfo GetUpgradeInfo(ushort buildingID, ref Building data)
	{
		return null;
	}

	/// <summary>
	/// Collapses the building (testOnly only asks whether it can): it stops working and falls over
	/// GetCollapseTime steps, keeping burnAmount of fire damage. Returns false for a building
	/// already down.
	/// </summary>
	public virtual bool CollapseBuilding(ushort buildingID, ref Building data, InstanceManager.Group group, bool testOnly, bool demolish, int burnAmount)
	{
		if ((data.m_flags & Building.Flags.Collapsed) != 0)
		{
			return false;
		}
		if (testOnly)
		{
			return true;
		}
		Building.Flags oldFlags = data.m_flags;
		BuildingDeactivated(buildingID, ref data);
		data.m_flags = (data.m_flags & ~(Building.Flags.Active | Building.Flags.Abandoned | Building.Flags.Upgrading | Building.Flags.Evacuating)) | Building.Flags.Collapsed;
		if (demolish)
		{
			data.m_flags |= Building.Flags.Demolishing;
		}
		data.m_fireIntensity = 0;
		Building.Frame frame = data.GetLastFrameData();
		frame.m_constructState = 255;
		frame.m_fireDamage = (byte)Mathf.Clamp(Mathf.Max(frame.m_fireDamage, burnAmount), 0, 255);
		data.SetFrameData(Singleton<SimulationManager>.instance.m_currentFrameIndex, frame);
		Notification.ProblemStruct problems = data.m_problems;
		data.m_problems = Notification.ProblemStruct.None;
		BuildingManager manager = Singleton<BuildingManager>.instance;
		manager.UpdateNotifications(buildingID, problems, data.m_problems);
		manager.UpdateBuildingRenderer(buildingID, true);
		manager.UpdateFlags(buildingID, oldFlags ^ data.m_flags);
		if (group != null)
		{
			InstanceID id = default(InstanceID);
			id.Building = buildingID;
			Singleton<InstanceManager>.instance.SetGroup(id, group);
		}
		return true;
	}

	/// <summary>
	/// The rubble from the common collection that best fits the lot (tall ones for a building
	/// over 20 high), and the quarter turns it may take.
	/// </summary>
	public virtual BuildingInfoSub FindCollapsedInfo(out int rotations)
	{
		rotations = 0;
		BuildingCommonCollection common = Singleton<BuildingManager>.instance.m_common;
		if (common == null)
		{
			return null;
		}
		BuildingInfoSub[] choices = (m_info.m_size.y > 20f && common.m_collapsedHigh != null && common.m_collapsedHigh.Length != 0) ? common.m_collapsedHigh : common.m_collapsedLow;
		return FindCollapsedInfo(choices, out rotations);
	}

	/// <summary>
	/// The rubble among infos that best fits the lot, and the quarter turns it may take.
	/// </summary>
	protected BuildingInfoSub FindCollapsedInfo(BuildingInfoSub[] infos, out int rotations)
	{
		return BuildingCommonCollection.FindCollapsedInfo(m_info.m_cellLength * 8f, m_info.m_cellWidth * 8f, out rotations, infos);
	}

	/// <summary>
	/// Finds whether the building stands by a road it needs; the base needs none.
	/// </summary>
	public virtual void CheckRoadAccess(ushort buildingID, ref Building data)
	{
	}

	/// <summary>
	/// The building was moved into another park area (0: none).
	/// </summary>
	public virtual void ParkAreaChanged(ushort buildingID, ref Building data, byte oldPark, byte newPark)
	{
		Singleton<BuildingManager>.instance.UpdateBuildingRenderer(buildingID, false);
	}

	/// <summary>
	/// How far the ground under the building may stand below and above its mesh.
	/// </summary>
	public virtual void GetTerrainLimits(ushort buildingID, ref Building data, Vector3 meshPosition, out float min, out float max)
	{
		min = meshPosition.y - 255f;
		max = 1000000f;
	}

	/// <summary>
	/// Sides of the lot (in its own frame) where decorations may stand.
	/// </summary>
	public virtual void GetDecorationDirections(out bool negX, out bool posX, out bool negZ, out bool posZ)
	{
		negX = true;
		posX = true;
		negZ = true;
		posZ = true;
	}

	/// <summary>
	/// Whether placing the building removes the zoning under it.
	/// </summary>
	public virtual bool ClearOccupiedZoning()
	{
		return false;
	}

	/// <summary>
	/// Radius around the building that the power grid reaches; none by default.
	/// </summary>
	public virtual float ElectricityGridRadius()
	{
		return 0f;
	}

	// ---- Placing ----

	/// <summary>
	/// The kind's own rules for a spot (the tool checks overlaps, area and money): water under
	/// the lot, or none where the building must stand on or by water. Gives the rate the
	/// building would work at and what it costs.
	/// </summary>
	public virtual ToolBase.ToolErrors CheckBuildPosition(ushort relocateID, ref Vector3 position, ref float angle, float waterHeight, float elevation, ref Segment3 connectionSegment, out int productionRate, out int constructionCost)
	{
		productionRate = 100;
		constructionCost = (relocateID != 0) ? GetRelocationCost() : GetConstructionCost();
		ToolBase.ToolErrors errors = ToolBase.ToolErrors.None;
		bool wet = waterHeight > position.y + 0.1f;
		switch (m_info.m_placementMode)
		{
			case BuildingInfo.PlacementMode.OnWater:
				if (!wet)
				{
					errors |= ToolBase.ToolErrors.ShoreNotFound;
				}
				else
				{
					position.y = waterHeight;
				}
				break;
			case BuildingInfo.PlacementMode.Shoreline:
			{
				if (wet)
				{
					errors |= ToolBase.ToolErrors.CannotBuildOnWater;
				}
				Vector3 front = position + new Vector3(Mathf.Sin(angle), 0f, 0f - Mathf.Cos(angle)) * (m_info.m_cellLength * 4f + 8f);
				TerrainManager terrain = Singleton<TerrainManager>.instance;
				if (terrain.SampleRawHeightSmoothWithWater(front, false, 0f) <= terrain.SampleRawHeightSmooth(front) + 0.1f)
				{
					errors |= ToolBase.ToolErrors.ShoreNotFound;
				}
				break;
			}
			default:
				if (wet)
				{
					errors |= ToolBase.ToolErrors.CannotBuildOnWater;
				}
				break;
		}
		return errors;
	}

	/// <summary>
	/// Cost of placing one, in hundredths of the configured money.
	/// </summary>
	public virtual int GetConstructionCost()
	{
		return 0;
	}

	/// <summary>
	/// Moving a building costs a fifth of building it.
	/// </summary>
	public virtual int GetRelocationCost()
	{
		return GetConstructionCost() / 5;
	}

	public virtual int GetMaintenanceCost()
	{
		return 0;
	}

	public virtual int GetWaterConsumption()
	{
		return 0;
	}

	public virtual int GetElectricityConsumption()
	{
		return 0;
	}

	/// <summary>
	/// The build button's cost and upkeep.
	/// </summary>
	public override string GetLocalizedTooltip()
	{
		return TooltipHelper.Format(LocaleFormatter.Cost, LocaleFormatter.FormatCost(GetConstructionCost(), false), LocaleFormatter.Upkeep, LocaleFormatter.FormatUpkeep(GetMaintenanceCost(), false));
	}

	/// <summary>
	/// The info view the building tool shows while placing; none by default.
	/// </summary>
	public virtual void GetPlacementInfoMode(out InfoManager.InfoMode mode, out InfoManager.SubInfoMode subMode, float elevation)
	{
		mode = InfoManager.InfoMode.None;
		subMode = InfoManager.SubInfoMode.Default;
	}

	/// <summary>
	/// Ground and noise pollution the building gives off.
	/// </summary>
	public virtual void GetPollutionAccumulation(out int ground, out int noise)
	{
		ground = 0;
		noise = 0;
	}

	/// <summary>
	/// The immaterial resources the building spreads, with their radii, for the placement view.
	/// </summary>
	public virtual ImmaterialResourceManager.ResourceData[] GetImmaterialResourceRadius(ushort buildingID, ref Building data)
	{
		return null;
	}

	/// <summary>
	/// The reach of the building's effect now (a tour's range...).
	/// </summary>
	public virtual float GetCurrentRange(ushort buildingID, ref Building data)
	{
		return 0f;
	}

	/// <summary>
	/// Heights (in the mesh frame) where the building blocks water; false for one that does not.
	/// </summary>
	public virtual bool GetWaterStructureCollisionRange(out float min, out float max)
	{
		min = 0f;
		max = 0f;
		return false;
	}

	/// <summary>
	/// A building of this kind has just been placed.
	/// </summary>
	public virtual void PlacementSucceeded()
	{
	}

	/// <summary>
	/// Whether the building kind is unlocked now.
	/// </summary>
	public virtual bool CheckUnlocking()
	{
		MilestoneInfo milestone = m_info.GetUnlockMilestone();
		return Singleton<UnlockManager>.instance.Unlocked(milestone);
	}

	/// <summary>
	/// An unlocked kind that should be built and is not is pointed out by its not-used guide.
	/// </summary>
	public virtual void UpdateGuide(GuideController guideController)
	{
		if (m_info.m_notUsedGuide == null || !EnableNotUsedGuide())
		{
			return;
		}
		BuildingManager manager = Singleton<BuildingManager>.instance;
		FastList<ushort> buildings = manager.GetServiceBuildings(m_info.m_class.m_service);
		for (int i = 0; i < buildings.m_size; i++)
		{
			if (manager.m_buildings.m_buffer[buildings.m_buffer[i]].Info == m_info)
			{
				m_info.m_notUsedGuide.Deactivate();
				return;
			}
		}
		m_info.m_notUsedGuide.Activate(guideController.m_buildingNotUsed, m_info);
	}

	/// <summary>
	/// The name a building gets when nobody named it; null lets the manager use the title.
	/// </summary>
	public virtual string GenerateName(ushort buildingID, InstanceID caller)
	{
		return null;
	}

	// ---- Working ----

	/// <summary>
	/// Sets how hard the building works, 0 to 100.
	/// </summary>
	public virtual void SetProductionRate(ushort buildingID, ref Building data, byte rate)
	{
		data.m_productionRate = rate;
	}

	/// <summary>
	/// The player switched the building on.
	/// </summary>
	protected virtual void ManualActivation(ushort buildingID, ref Building buildingData)
	{
	}

	/// <summary>
	/// The player switched the building off.
	/// </summary>
	protected virtual void ManualDeactivation(ushort buildingID, ref Building buildingData)
	{
	}

	/// <summary>
	/// Whether the building kind can be emptied (its goods taken elsewhere).
	/// </summary>
	public virtual bool CanBeEmptied()
	{
		return false;
	}

	public virtual bool CanBeEmptied(ushort buildingID, ref Building data)
	{
		return CanBeEmptied() && (data.m_flags & (Building.Flags.Completed | Building.Flags.Collapsed)) == Building.Flags.Completed;
	}

	/// <summary>
	/// Emptying is kept as the Downgrading flag; an emptied building is not filled at once.
	/// </summary>
	public virtual void SetEmptying(ushort buildingID, ref Building data, bool emptying)
	{
		if (!CanBeEmptied())
		{
			return;
		}
		Building.Flags oldFlags = data.m_flags;
		if (emptying)
		{
			data.m_flags = (data.m_flags | Building.Flags.Downgrading) & ~Building.Flags.Filling;
		}
		else
		{
			data.m_flags &= ~Building.Flags.Downgrading;
		}
		if (data.m_flags != oldFlags)
		{
			Singleton<BuildingManager>.instance.UpdateFlags(buildingID, oldFlags ^ data.m_flags);
		}
	}

	public virtual bool CanBeRelocated(ushort buildingID, ref Building data)
	{
		return false;
	}

	/// <summary>
	/// Whether the building hosts events of these types and groups.
	/// </summary>
	public virtual bool SupportEvents(EventManager.EventType types, EventManager.EventGroup groups)
	{
		return false;
	}

	/// <summary>
	/// The event the building holds after prevEvent and when it starts; false with none.
	/// </summary>
	public virtual bool FindNextEventInfo(ushort buildingID, EventInfo prevEvent, uint prevExpireFrame, out EventInfo nextEvent, out uint nextStartFrame)
	{
		nextEvent = null;
		nextStartFrame = 0u;
		return false;
	}

	/// <summary>
	/// How much of a material the building holds, and how much it can.
	/// </summary>
	public virtual void GetMaterialAmount(ushort buildingID, ref Building data, TransferManager.TransferReason material, out int amount, out int max)
	{
		amount = 0;
		max = 0;
	}

	/// <summary>
	/// Adds (or with a negative delta takes) a material; amountDelta comes back as what was moved.
	/// A building that keeps no material moves none.
	/// </summary>
	public virtual void ModifyMaterialBuffer(ushort buildingID, ref Building data, TransferManager.TransferReason material, ref int amountDelta)
	{
		amountDelta = 0;
	}

	/// <summary>
	/// A transfer the building offered was matched; a building that sends nothing lets it go.
	/// </summary>
	public virtual void StartTransfer(ushort buildingID, ref Building data, TransferManager.TransferReason material, TransferManager.TransferOffer offer)
	{
	}

	/// <summary>
	/// A citizen came in to visit.
	/// </summary>
	public virtual void VisitorEnter(ushort buildingID, ref Building data, uint citizen)
	{
	}

	/// <summary>
	/// Something nearby (a tour passing) changes a resource at the building by delta.
	/// </summary>
	public virtual void ManualResourceChange(ushort buildingID, ref Building data, ImmaterialResourceManager.Resource resource, int delta)
	{
		if (delta > 0)
		{
			Singleton<ImmaterialResourceManager>.instance.AddResource(resource, delta, data.m_position, Mathf.Max(data.Width, data.Length) * 8f);
		}
	}

	/// <summary>
	/// How an event's effect on a resource changes the building's (amount: the event's share);
	/// the base does not feel events.
	/// </summary>
	public virtual float GetEventImpact(ushort buildingID, ref Building data, ImmaterialResourceManager.Resource resource, float amount)
	{
		return 0f;
	}

	public virtual float GetEventImpact(ushort buildingID, ref Building data, NaturalResourceManager.Resource resource, float amount)
	{
		return 0f;
	}

	/// <summary>
	/// Where a vehicle leaving the building appears and heads: the sidewalk in front of the lot.
	/// </summary>
	public virtual void CalculateSpawnPosition(ushort buildingID, ref Building data, ref Randomizer randomizer, VehicleInfo info, out Vector3 position, out Vector3 target)
	{
		position = data.CalculateSidewalkPosition(0f, 2f);
		target = position;
	}

	/// <summary>
	/// Where a vehicle coming to the building stops: the sidewalk in front of the lot.
	/// </summary>
	public virtual void CalculateUnspawnPosition(ushort buildingID, ref Building data, ref Randomizer randomizer, VehicleInfo info, out Vector3 position, out Vector3 target)
	{
		position = data.CalculateSidewalkPosition(0f, 2f);
		target = position;
	}

	// ---- What the panels show ----

	public virtual string GetLocalizedStatus(ushort buildingID, ref Building data)
	{
		if ((data.m_flags & Building.Flags.Collapsed) != 0)
		{
			return Locale.Get("BUILDING_STATUS_COLLAPSED");
		}
		if ((data.m_flags & Building.Flags.Completed) == 0)
		{
			return Locale.Get("BUILDING_STATUS_UNDER_CONSTRUCTION");
		}
		return Locale.Get("BUILDING_STATUS_DEFAULT");
	}

	/// <summary>
	/// Figures of the building for its info panel; the base has none.
	/// </summary>
	public virtual string GetLocalizedStats(ushort buildingID, ref Building data)
	{
		return string.Empty;
	}

	public virtual string GetDebugString(ushort buildingID, ref Building data)
	{
		return StringUtils.SafeFormat("{0} #{1}\nFlags: {2}\nProblems: {3}\nProduction rate: {4}\nCitizens: {5}", m_info.gameObject.name, buildingID, data.m_flags, data.m_problems, data.m_productionRate, data.m_citizenCount);
	}

	/// <summary>
	/// Whether the consumption figures of the building are worth showing now.
	/// </summary>
	protected virtual bool ShowConsumption(ushort buildingID, ref Building data)
	{
		return (data.m_flags & (Building.Flags.Completed | Building.Flags.Collapsed)) == Building.Flags.Completed;
	}

	/// <summary>
	/// What the building gives (positive) or takes (negative) of a resource per week; the base
	/// neither gives nor takes.
	/// </summary>
	public virtual int GetResourceRate(ushort buildingID, ref Building data, NaturalResourceManager.Resource resource)
	{
		return 0;
	}

	public virtual int GetResourceRate(ushort buildingID, ref Building data, ImmaterialResourceManager.Resource resource)
	{
		return 0;
	}

	public virtual int GetResourceRate(ushort buildingID, ref Building data, EconomyManager.Resource resource)
	{
		if (resource == EconomyManager.Resource.Maintenance)
		{
			return -(GetMaintenanceCost() / 100) * data.m_productionRate / 100;
		}
		return 0;
	}

	public virtual int GetElectricityRate(ushort buildingID, ref Building data)
	{
		return -(GetElectricityConsumption() * data.m_productionRate / 100);
	}

	public virtual int GetWaterRate(ushort buildingID, ref Building data)
	{
		return -(GetWaterConsumption() * data.m_productionRate / 100);
	}

	public virtual int GetGarbageRate(ushort buildingID, ref Building data)
	{
		return 0;
	}
}
