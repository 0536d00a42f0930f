// Stand-in for the engine's Mesh: vertex and index arrays held in memory (copies in and out, as the engine does); never drawn.
using System;

namespace UnityEngine
{
	public sealed class Mesh : Object
	{
		Vector3[] m_Vertices = new Vector3[0];
		Vector3[] m_Normals = new Vector3[0];
		Vector4[] m_Tangents = new Vector4[0];
		Vector2[] m_Uv = new Vector2[0];
		Color[] m_Colors = new Color[0];
		int[] m_Triangles = new int[0];
		Bounds m_Bounds;

		public Mesh()
		{
		}

		public int vertexCount => m_Vertices.Length;

		public Vector3[] vertices
		{
			get => (Vector3[])m_Vertices.Clone();
			set
			{
				// Unlike the engine, which logs an error and refuses a vertex array smaller than
				// the one the current triangles reference, this stub takes any array and keeps the
				// old indices.
				m_Vertices = value == null ? new Vector3[0] : (Vector3[])value.Clone();
				RecalculateBounds();
			}
		}

		public Vector3[] normals
		{
			get => (Vector3[])m_Normals.Clone();
			set => m_Normals = PerVertex(value, "normals");
		}

		public Vector4[] tangents
		{
			get => (Vector4[])m_Tangents.Clone();
			set => m_Tangents = PerVertex(value, "tangents");
		}

		public Vector2[] uv
		{
			get => (Vector2[])m_Uv.Clone();
			set => m_Uv = PerVertex(value, "uv");
		}

		public Color[] colors
		{
			get => (Color[])m_Colors.Clone();
			set => m_Colors = PerVertex(value, "colors");
		}

		public Color32[] colors32
		{
			get
			{
				Color32[] result = new Color32[m_Colors.Length];
				for (int i = 0; i < result.Length; i++)
				{
					result[i] = m_Colors[i];
				}
				return result;
			}
			set
			{
				Color32[] src = PerVertex(value, "colors32");
				m_Colors = new Color[src.Length];
				for (int i = 0; i < src.Length; i++)
				{
					m_Colors[i] = src[i];
				}
			}
		}

		// Indices must name existing vertices; setting them recomputes the bounds, as the engine does.
		public int[] triangles
		{
			get => (int[])m_Triangles.Clone();
			set
			{
				int[] t = value ?? new int[0];
				if (t.Length % 3 != 0)
				{
					Debug.LogError("Failed setting triangles. The number of supplied triangle indices must be a multiple of 3.");
					return;
				}
				foreach (int i in t)
				{
					if (i < 0 || i >= m_Vertices.Length)
					{
						Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices.");
						return;
					}
				}
				m_Triangles = (int[])t.Clone();
				RecalculateBounds();
			}
		}

		public Bounds bounds
		{
			get => m_Bounds;
			set => m_Bounds = value;
		}

		public void Clear()
		{
			m_Vertices = new Vector3[0];
			m_Normals = new Vector3[0];
			m_Tangents = new Vector4[0];
			m_Uv = new Vector2[0];
			m_Colors = new Color[0];
			m_Triangles = new int[0];
			m_Bounds = default(Bounds);
		}

		void RecalculateBounds()
		{
			if (m_Vertices.Length == 0)
			{
				m_Bounds = default(Bounds);
				return;
			}
			Vector3 min = m_Vertices[0];
			Vector3 max = m_Vertices[0];
			foreach (Vector3 v in m_Vertices)
			{
				min = Vector3.Min(min, v);
				max = Vector3.Max(max, v);
			}
			m_Bounds.SetMinMax(min, max);
		}

		// Per-vertex arrays must match the vertex count (or be empty), else the engine refuses them.
		T[] PerVertex<T>(T[] value, string what)
		{
			if (value == null || value.Length == 0)
			{
				return new T[0];
			}
			if (value.Length != m_Vertices.Length)
			{
				Debug.LogError("Mesh." + what + " is out of bounds. The supplied array needs to be the same size as the Mesh.vertices array.");
				// A wrong-length array empties the channel here; the engine logs the same error
				// but leaves the channel's old data in place.
				return Array.Empty<T>();
			}
			return (T[])value.Clone();
		}

		internal override Object CloneData()
		{
			Mesh copy = (Mesh)base.CloneData();
			copy.m_Vertices = (Vector3[])m_Vertices.Clone();
			copy.m_Normals = (Vector3[])m_Normals.Clone();
			copy.m_Tangents = (Vector4[])m_Tangents.Clone();
			copy.m_Uv = (Vector2[])m_Uv.Clone();
			copy.m_Colors = (Color[])m_Colors.Clone();
			copy.m_Triangles = (int[])m_Triangles.Clone();
			return copy;
		}
	}
}
