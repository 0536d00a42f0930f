// Stand-in for the UI toolkit's layout and display enums.
using System;

namespace ColossalFramework.UI
{
	[Flags]
	public enum UIAnchorStyle
	{
		None = 0,
		Top = 1,
		Bottom = 2,
		Left = 4,
		Right = 8,
		CenterHorizontal = 16,
		CenterVertical = 32,
		Proportional = 64,
		All = Top | Bottom | Left | Right
	}

	public enum UIPivotPoint { TopLeft, TopCenter, TopRight, MiddleLeft, MiddleCenter, MiddleRight, BottomLeft, BottomCenter, BottomRight }

	public enum UIHorizontalAlignment { Left, Center, Right }

	public enum UIVerticalAlignment { Top, Middle, Bottom }

	[Flags]
	public enum UISpriteFlip { None = 0, FlipHorizontal = 1, FlipVertical = 2 }

	public enum UIForegroundSpriteMode { Fill, Scale, Stretch }

	public enum LayoutDirection { Horizontal, Vertical }

	public enum UITooltipAnchor { Floating, Anchored }
}
