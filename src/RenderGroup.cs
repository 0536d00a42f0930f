using System;
using UnityEngine;

/// <summary>
/// Batches the static geometry of one map cell; MeshData is one mesh's geometry kept on the CPU.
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
		Triangles = 32
	}

	public class MeshData
	{
		public Vector3[] m_vertices;

		public Vector3[] m_normals;

		public Vector4[] m_tangents;

		public Vector2[] m_uvs;

		public Color[] m_colors;

		public int[] m_triangles;

		public Bounds m_bounds;

		public MeshData(Mesh mesh)
		{
			m_vertices = mesh.vertices;
			m_normals = mesh.normals;
			m_tangents = mesh.tangents;
			m_uvs = mesh.uv;
			m_colors = mesh.colors;
			m_triangles = mesh.triangles;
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
