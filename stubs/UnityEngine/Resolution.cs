// Stand-in for the engine's Resolution (a display mode).
namespace UnityEngine
{
	public struct Resolution
	{
		public int width { get; set; }
		public int height { get; set; }

		public override string ToString() => width + " x " + height;
	}
}
