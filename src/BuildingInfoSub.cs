using UnityEngine;

/// <summary>
/// Extra mesh of a building (a part, a variation, rubble): it takes its mesh and material from
/// its own object.
/// </summary>
public class BuildingInfoSub : BuildingInfoBase
{
	public override void InitializePrefab()
	{
		base.InitializePrefab();
		MeshFilter filter = GetComponent<MeshFilter>();
		if (filter != null && filter.sharedMesh != null)
		{
			m_mesh = filter.sharedMesh;
			Renderer renderer = GetComponent<Renderer>();
			m_material = (renderer != null) ? renderer.sharedMaterial : null;
			if (m_material == null)
			{
				throw new PrefabException(this, "Material missing");
			}
		}
	}
}
