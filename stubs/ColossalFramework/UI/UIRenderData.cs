// Stand-in for the UI toolkit's render buffers: pooled vertex, normal, colour, uv and triangle lists.
using System.Collections.Generic;
using UnityEngine;

namespace ColossalFramework.UI
{
	/// <summary>
	/// Obtain reuses a released instance or builds one; Release clears its lists and returns it to
	/// the shared pool.
	/// </summary>
	public class UIRenderData
	{
		private static readonly Stack<UIRenderData> s_Pool = new Stack<UIRenderData>();

		public PoolList<Vector3> vertices { get; private set; }

		public PoolList<Vector3> normals { get; private set; }

		public PoolList<Color32> colors { get; private set; }

		public PoolList<Vector2> uvs { get; private set; }

		public PoolList<int> triangles { get; private set; }

		private UIRenderData()
		{
			vertices = PoolList<Vector3>.Obtain();
			normals = PoolList<Vector3>.Obtain();
			colors = PoolList<Color32>.Obtain();
			uvs = PoolList<Vector2>.Obtain();
			triangles = PoolList<int>.Obtain();
		}

		public static UIRenderData Obtain()
		{
			lock (s_Pool)
			{
				return s_Pool.Count > 0 ? s_Pool.Pop() : new UIRenderData();
			}
		}

		public void Release()
		{
			Clear();
			lock (s_Pool)
			{
				s_Pool.Push(this);
			}
		}

		public void Clear()
		{
			vertices.Clear();
			normals.Clear();
			colors.Clear();
			uvs.Clear();
			triangles.Clear();
		}
	}
}
