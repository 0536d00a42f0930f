// Stand-in for the engine's Graphics: there is no renderer, so draws are dropped; Blit copies pixels.
namespace UnityEngine
{
	public static class Graphics
	{
		public static void DrawMesh(Mesh mesh, Vector3 position, Quaternion rotation, Material material, int layer, Camera camera, int submeshIndex, MaterialPropertyBlock properties)
		{
		}

		public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera, int submeshIndex, MaterialPropertyBlock properties)
		{
		}

		public static void DrawMeshNow(Mesh mesh, Vector3 position, Quaternion rotation)
		{
		}

		public static void DrawMeshNow(Mesh mesh, Matrix4x4 matrix)
		{
		}

		// Copies the source's pixels into the destination, scaled to its size (nearest texel).
		public static void Blit(Texture source, RenderTexture dest)
		{
			if ((object)source == null || (object)dest == null)
			{
				return;
			}
			dest.CopyScaled(source);
		}
	}
}
