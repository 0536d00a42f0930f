// Stand-in for the engine's MeshFilter: holds the mesh of its object.
namespace UnityEngine
{
	public sealed class MeshFilter : Component
	{
		public Mesh sharedMesh { get; set; }
	}
}
