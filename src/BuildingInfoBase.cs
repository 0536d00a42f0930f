using System;
using UnityEngine;

/// <summary>
/// Meshes, materials and the far (LOD) batch shared by a building and its sub meshes. Far
/// copies are queued in m_lodLocations and drawn together by Building.RenderLod.
/// </summary>
public class BuildingInfoBase : PrefabInfo
{
	public const int LOD_BATCH_SIZE = 8;

	public BuildingInfoGen m_generatedInfo;

	public BuildingInfo.MeshInfo[] m_subMeshes;

	public float m_minLodDistance = 100f;

	public bool m_requireHeightMap;

	public bool m_requireWaterMap;

	public bool m_generatedRequireHeightMap;

	[NonSerialized]
	public int m_prefabDataLayer;

	[NonSerialized]
	public Mesh m_mesh;

	[NonSerialized]
	public Material m_material;

	[NonSerialized]
	public Mesh m_generatedMesh;

	[NonSerialized]
	public Material m_extraMaterial;

	[NonSerialized]
	public Mesh m_lodMesh;

	[NonSerialized]
	public Material m_lodMaterial;

	[NonSerialized]
	public RenderGroup.MeshData m_lodMeshData;

	[NonSerialized]
	public RenderGroup.MeshData m_lodMeshBase;

	[NonSerialized]
	public bool m_hasLodData;

	[NonSerialized]
	public bool m_rendered;

	[NonSerialized]
	public int m_lodCount;

	[NonSerialized]
	public Matrix4x4[] m_lodLocations = new Matrix4x4[LOD_BATCH_SIZE];

	[NonSerialized]
	public Vector3 m_lodMin = new Vector3(100000f, 100000f, 100000f);

	[NonSerialized]
	public Vector3 m_lodMax = new Vector3(-100000f, -100000f, -100000f);

	[NonSerialized]
	public Texture m_lodHeightMap;

	[NonSerialized]
	public Vector4 m_lodHeightMapping;

	[NonSerialized]
	public Vector4 m_lodSurfaceMapping;

	[NonSerialized]
	public Texture m_lodWaterHeightMap;

	[NonSerialized]
	public Vector4 m_lodWaterHeightMapping;

	[NonSerialized]
	public Vector4 m_lodWaterSurfaceMapping;

	/// <summary>
	/// Keeps the far mesh's geometry for the group batches, its texture coordinates moved into
	/// the given rectangle of the shared atlases; with atlases the far material draws from them.
	/// </summary>
	public void InitMeshData(Rect atlasRect, Texture2D rgbAtlas, Texture2D xysAtlas, Texture2D aciAtlas)
	{
		if (m_lodMesh == null)
		{
			m_lodMeshData = null;
			return;
		}
		RenderGroup.MeshData data = new RenderGroup.MeshData(m_lodMesh);
		if (data.m_uvs != null)
		{
			for (int i = 0; i < data.m_uvs.Length; i++)
			{
				Vector2 uv = data.m_uvs[i];
				data.m_uvs[i] = new Vector2(atlasRect.x + uv.x * atlasRect.width, atlasRect.y + uv.y * atlasRect.height);
			}
		}
		data.UpdateBounds();
		m_lodMeshData = data;
		if (m_lodMaterial != null && rgbAtlas != null)
		{
			BuildingManager manager = ColossalFramework.Singleton<BuildingManager>.instance;
			m_lodMaterial.SetTexture(manager.ID_MainTex, rgbAtlas);
			if (xysAtlas != null)
			{
				m_lodMaterial.SetTexture(manager.ID_XYSMap, xysAtlas);
			}
			if (aciAtlas != null)
			{
				m_lodMaterial.SetTexture(manager.ID_ACIMap, aciAtlas);
			}
		}
	}
}
