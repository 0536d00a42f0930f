// Stand-in for the UI toolkit's pivot maths.
using UnityEngine;

namespace ColossalFramework.UI
{
	public static class UIPivotExtensions
	{
		// The offset from the pivot to the upper-left corner in transform space (x right, y up).
		public static Vector3 UpperLeftToTransform(this UIPivotPoint pivot, Vector2 size, Vector2 arbitraryPivotOffset)
		{
			int column = (int)pivot % 3;
			int row = (int)pivot / 3;
			float x = -size.x * column * 0.5f - arbitraryPivotOffset.x;
			float y = size.y * row * 0.5f + arbitraryPivotOffset.y;
			return new Vector3(x, y, 0f);
		}
	}
}
