// Stand-in for the UI toolkit's panel: a background sprite and, with autoLayout, children laid out in a row or column.
using UnityEngine;

namespace ColossalFramework.UI
{
	public class UIPanel : UIComponent
	{
		private bool m_AutoLayout;
		private LayoutDirection m_AutoLayoutDirection;
		private RectOffset m_AutoLayoutPadding = new RectOffset();

		public string backgroundSprite { get; set; }

		public bool autoLayout
		{
			get { return m_AutoLayout; }
			set { m_AutoLayout = value; Layout(); }
		}

		public LayoutDirection autoLayoutDirection
		{
			get { return m_AutoLayoutDirection; }
			set { m_AutoLayoutDirection = value; Layout(); }
		}

		public RectOffset autoLayoutPadding
		{
			get { return m_AutoLayoutPadding; }
			set { m_AutoLayoutPadding = value ?? new RectOffset(); Layout(); }
		}

		protected override void OnComponentAdded(UIComponent child)
		{
			base.OnComponentAdded(child);
			Layout();
		}

		// Visible children follow one another in zOrder, each with the padding around it.
		private void Layout()
		{
			if (!m_AutoLayout)
			{
				return;
			}
			float along = 0f;
			foreach (UIComponent c in components)
			{
				if (!c.isVisibleSelf)
				{
					continue;
				}
				if (m_AutoLayoutDirection == LayoutDirection.Horizontal)
				{
					c.relativePosition = new Vector3(along + m_AutoLayoutPadding.left, m_AutoLayoutPadding.top, c.relativePosition.z);
					along += m_AutoLayoutPadding.left + c.width + m_AutoLayoutPadding.right;
				}
				else
				{
					c.relativePosition = new Vector3(m_AutoLayoutPadding.left, along + m_AutoLayoutPadding.top, c.relativePosition.z);
					along += m_AutoLayoutPadding.top + c.height + m_AutoLayoutPadding.bottom;
				}
			}
		}
	}
}
