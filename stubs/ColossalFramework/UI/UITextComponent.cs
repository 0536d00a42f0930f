// Stand-in for the UI toolkit's text component base: text kept as set, or looked up from the locale by localeID.
using UnityEngine;
using ColossalFramework.Globalization;

namespace ColossalFramework.UI
{
	public class UITextComponent : UIInteractiveComponent
	{
		protected string m_Text = string.Empty;
		protected string m_LocaleID;
		protected UIFont m_Font;
		protected float m_TextScale = 1f;
		protected Color32 m_TextColor = new Color32(255, 255, 255, 255);

		public event PropertyChangedEventHandler<string> eventTextChanged;

		public string text
		{
			get { return m_Text; }
			set
			{
				value = value ?? string.Empty;
				if (value == m_Text)
				{
					return;
				}
				m_Text = value;
				OnTextChanged();
			}
		}

		// Setting an ID makes the component localized: its text becomes the locale's text for that ID.
		public string localeID
		{
			get { return m_LocaleID; }
			set
			{
				m_LocaleID = value;
				if (!string.IsNullOrEmpty(value))
				{
					text = Locale.Get(value);
				}
			}
		}

		public UIFont font
		{
			get { return m_Font; }
			set { m_Font = value; }
		}

		public float textScale
		{
			get { return m_TextScale; }
			set { m_TextScale = Mathf.Max(0.1f, value); }
		}

		public Color32 textColor
		{
			get { return m_TextColor; }
			set { m_TextColor = value; }
		}

		// A renderer set up with this component's font and text settings; the caller disposes it.
		public UIFontRenderer ObtainRenderer()
		{
			UIFontRenderer renderer = m_Font != null ? m_Font.ObtainRenderer() : new UIFontRenderer(null);
			UIView view = GetUIView();
			renderer.pixelRatio = view != null ? view.PixelsToUnits() : 1f;
			renderer.textScale = m_TextScale;
			renderer.defaultColor = m_TextColor;
			renderer.maxSize = size;
			return renderer;
		}

		protected virtual void OnTextChanged()
		{
			eventTextChanged?.Invoke(this, m_Text);
		}
	}
}
