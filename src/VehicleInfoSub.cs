/*
 * Takes the sub mesh's mesh and material from its own game object, then derives its render
 * distances from the mesh's bounds, both at initialization and on a level-of-detail refresh.
 */
using UnityEngine;

/// <summary>
/// Extra mesh of a vehicle (a part shown only under some flags or variations).
/// </summary>
public class VehicleInfoSub : VehicleInfoBase
{
	public override void InitializePrefab()
	{
		base.InitializePrefab();
		MeshFilter filter = GetComponent<MeshFilter>();
		if (filter != null && filter.sharedMesh != null)
		{
			m_mesh = filter.sharedMesh;
			m_material = GetComponent<Renderer>().sharedMaterial;
			if (m_material == null)
			{
				// A mesh with no material stops initialization with an error instead of leaving
				// the sub mesh half set.
				throw new PrefabException(this, "Material missing");
			}
			InitMeshInfo(MeshSize(m_mesh));
		}
	}

	public override void DestroyPrefab()
	{
		DestroyMeshInfo();
		base.DestroyPrefab();
	}

	public override void RefreshLevelOfDetail()
	{
		if (m_mesh != null)
		{
			RefreshLevelOfDetail(MeshSize(m_mesh));
		}
	}

	private static Vector3 MeshSize(Mesh mesh)
	{
		// The bounds size feeds RefreshLevelOfDetail, which uses only its longest side.
		RenderGroup.MeshData data = new RenderGroup.MeshData(mesh);
		data.UpdateBounds();
		return data.m_bounds.size;
	}
}
