// Stand-in for the UI toolkit's scrollable panel: a scroll position kept within the children's extent;
// a change fires eventScrollPositionChanged, and the mouse wheel scrolls by scrollWheelAmount.
using UnityEngine;

namespace ColossalFramework.UI
{
	public class UIScrollablePanel : UIComponent
	{
		private Vector2 m_ScrollPosition;

		public event PropertyChangedEventHandler<Vector2> eventScrollPositionChanged;

		public UIScrollbar horizontalScrollbar { get; set; }

		public UIScrollbar verticalScrollbar { get; set; }

		public RectOffset scrollPadding { get; set; } = new RectOffset();

		public RectOffset autoLayoutPadding { get; set; } = new RectOffset();

		public int scrollWheelAmount { get; set; } = 10;

		public Vector2 scrollPosition
		{
			get { return m_ScrollPosition; }
			set
			{
				Vector2 view = CalculateViewSize();
				Vector2 max = new Vector2(Mathf.Max(0f, view.x - width), Mathf.Max(0f, view.y - height));
				value = new Vector2(Mathf.Clamp(value.x, 0f, max.x), Mathf.Clamp(value.y, 0f, max.y));
				if (value == m_ScrollPosition)
				{
					return;
				}
				m_ScrollPosition = value;
				eventScrollPositionChanged?.Invoke(this, value);
			}
		}

		// The extent of the visible children, with the scroll padding.
		public Vector2 CalculateViewSize()
		{
			Vector2 extent = Vector2.zero;
			foreach (UIComponent c in components)
			{
				if (c.isVisibleSelf)
				{
					extent = new Vector2(Mathf.Max(extent.x, c.relativePosition.x + c.width), Mathf.Max(extent.y, c.relativePosition.y + c.height));
				}
			}
			return new Vector2(extent.x + scrollPadding.horizontal, extent.y + scrollPadding.vertical);
		}

		public void ScrollToBottom()
		{
			scrollPosition = new Vector2(m_ScrollPosition.x, float.MaxValue);
		}

		protected override void OnMouseWheel(UIMouseEventParameter p)
		{
			base.OnMouseWheel(p);
			if (!p.used)
			{
				scrollPosition = new Vector2(m_ScrollPosition.x, m_ScrollPosition.y - p.wheelDelta * scrollWheelAmount);
			}
		}
	}
}
