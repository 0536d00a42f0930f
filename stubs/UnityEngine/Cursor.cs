// Stand-in for the engine's Cursor: no pointer device; visibility holds what is set.
namespace UnityEngine
{
	public static class Cursor
	{
		public static bool visible { get; set; } = true;
	}
}
