// Stand-in for the engine's SkinnedMeshRenderer (a renderer of an animated mesh; draws nothing).
namespace UnityEngine
{
	public class SkinnedMeshRenderer : Renderer
	{
	}
}
