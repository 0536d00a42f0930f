using System;
using UnityEngine;

/// <summary>
/// Batches the static geometry of one map cell (of 45 x 45); MeshData is one mesh's geometry kept
/// on the CPU. m_layersDirty holds the layers whose batch must be built again.
/// </summary>
public class RenderGroup
{
	/// <summary>
	/// Which vertex arrays a batched mesh carries.
	/// </summary>
	[Flags]
	public enum VertexArrays
	{
		None = 0,
		Vertices = 1,
		Normals = 2,
		Tangents = 4,
		Uvs = 8,
		Colors = 16,
		Triangles = 32,
		Uvs2 = 64,
		Uvs3 = 128,
		Uvs4 = 256
	}

	public int m_x;

	public int m_z;

	/// <summary>
	/// Layers drawn from this group in the current frame.
	/// </summary>
	public int m_layersRendered;

	/// <summary>
	/// Layers whose objects are drawn one by one (near the camera) rather than batched.
	/// </summary>
	public int m_instanceMask;

	internal int m_layersDirty;

	internal RenderGroup(int x, int z)
	{
		m_x = x;
		m_z = z;
	}

	public class MeshData
	{
		public Vector3[] m_vertices;

		public Vector3[] m_normals;

		public Vector4[] m_tangents;

		public Vector2[] m_uvs;

		public Vector2[] m_uvs2;

		public Vector2[] m_uvs3;

		public Vector2[] m_uvs4;

		public Color32[] m_colors;

		public int[] m_triangles;

		public Bounds m_bounds;

		public MeshData(Mesh mesh)
		{
			m_vertices = mesh.vertices;
			m_normals = mesh.normals;
			m_tangents = mesh.tangents;
			m_uvs = mesh.uv;
			m_colors = mesh.colors32;
			m_triangles = mesh.triangles;
		}

		/// <summary>
		/// The vertex arrays this mesh has (non-empty).
		/// </summary>
		public VertexArrays VertexArrayMask()
		{
			VertexArrays mask = VertexArrays.None;
			mask |= Has(m_vertices) ? VertexArrays.Vertices : VertexArrays.None;
			mask |= Has(m_normals) ? VertexArrays.Normals : VertexArrays.None;
			mask |= Has(m_tangents) ? VertexArrays.Tangents : VertexArrays.None;
			mask |= Has(m_uvs) ? VertexArrays.Uvs : VertexArrays.None;
			mask |= Has(m_colors) ? VertexArrays.Colors : VertexArrays.None;
			mask |= Has(m_triangles) ? VertexArrays.Triangles : VertexArrays.None;
			mask |= Has(m_uvs2) ? VertexArrays.Uvs2 : VertexArrays.None;
			mask |= Has(m_uvs3) ? VertexArrays.Uvs3 : VertexArrays.None;
			mask |= Has(m_uvs4) ? VertexArrays.Uvs4 : VertexArrays.None;
			return mask;
		}

		private static bool Has(Array array)
		{
			return array != null && array.Length != 0;
		}

		/// <summary>
		/// Bounds of the vertices; empty at the origin when there are none.
		/// </summary>
		public void UpdateBounds()
		{
			if (m_vertices == null || m_vertices.Length == 0)
			{
				m_bounds = new Bounds(Vector3.zero, Vector3.zero);
				return;
			}
			Vector3 min = m_vertices[0];
			Vector3 max = m_vertices[0];
			for (int i = 1; i < m_vertices.Length; i++)
			{
				min = Vector3.Min(min, m_vertices[i]);
				max = Vector3.Max(max, m_vertices[i]);
			}
			m_bounds = new Bounds((min + max) * 0.5f, max - min);
		}
	}
}
