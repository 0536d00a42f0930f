// Stand-in for the engine's Renderer: holds its material; draws nothing.
namespace UnityEngine
{
	public class Renderer : Component
	{
		public Material sharedMaterial { get; set; }
	}
}
