// Stand-in for the UI toolkit's label: text with display settings; an auto-sized label measures its text.
using UnityEngine;

namespace ColossalFramework.UI
{
	public class UILabel : UITextComponent
	{
		private bool m_AutoSize;
		private bool m_AutoHeight;
		private bool m_WordWrap;

		public UIHorizontalAlignment textAlignment { get; set; }

		public bool useGradient { get; set; }

		public Color32 bottomColor { get; set; }

		public bool useDropShadow { get; set; }

		public Color32 dropShadowColor { get; set; }

		public Vector2 dropShadowOffset { get; set; }

		public string backgroundSprite { get; set; }

		public bool autoSize
		{
			get { return m_AutoSize; }
			set { m_AutoSize = value; Fit(); }
		}

		public bool autoHeight
		{
			get { return m_AutoHeight; }
			set { m_AutoHeight = value; Fit(); }
		}

		public bool wordWrap
		{
			get { return m_WordWrap; }
			set { m_WordWrap = value; Fit(); }
		}

		protected override void OnTextChanged()
		{
			Fit();
			base.OnTextChanged();
		}

		private void Fit()
		{
			if (!m_AutoSize && !m_AutoHeight)
			{
				return;
			}
			using (UIFontRenderer renderer = ObtainRenderer())
			{
				renderer.pixelRatio = 1f;
				renderer.wordWrap = m_WordWrap;
				renderer.multiLine = true;
				renderer.maxSize = m_AutoSize ? new Vector2(float.MaxValue, float.MaxValue) : new Vector2(width, float.MaxValue);
				Vector2 measured = renderer.MeasureString(m_Text);
				size = m_AutoSize ? measured : new Vector2(width, measured.y);
			}
		}
	}
}
