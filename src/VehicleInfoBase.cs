using System;
using UnityEngine;

/// <summary>
/// Mesh, materials and render distances shared by a vehicle and its sub meshes.
/// </summary>
public class VehicleInfoBase : PrefabInfo
{
	public VehicleInfoGen m_generatedInfo;

	public GameObject m_lodObject;

	[NonSerialized]
	public Mesh m_mesh;

	[NonSerialized]
	public Material m_material;

	[NonSerialized]
	public Mesh m_lodMesh;

	[NonSerialized]
	public Material m_lodMaterial;

	[NonSerialized]
	public RenderGroup.MeshData m_lodMeshData;

	[NonSerialized]
	public float m_maxRenderDistance;

	[NonSerialized]
	public float m_lodRenderDistance;

	protected void InitMeshInfo(Vector3 size)
	{
		RefreshLevelOfDetail(size);
	}

	protected void DestroyMeshInfo()
	{
		m_lodMeshData = null;
	}

	/// <summary>
	/// Seen from 100 units away per unit of the longest side, never less than 100; the LOD mesh
	/// takes over at a fifth of that.
	/// </summary>
	protected void RefreshLevelOfDetail(Vector3 size)
	{
		float longest = Mathf.Max(size.x, Mathf.Max(size.y, size.z));
		m_maxRenderDistance = Mathf.Max(100f, longest * 100f);
		m_lodRenderDistance = m_maxRenderDistance * 0.2f;
	}
}
