// Stand-in for the UI toolkit's font: a pixel size, the engine font behind it and simple glyph metrics (nothing draws).
using UnityEngine;

namespace ColossalFramework.UI
{
	public class UIFont : MonoBehaviour
	{
		public int m_Size = 16;
		public Material m_Material;
		public Font m_BaseFont;

		public int size
		{
			get { return m_Size; }
			set { m_Size = Mathf.Max(1, value); }
		}

		public Material material
		{
			get { return m_Material; }
			set { m_Material = value; }
		}

		// The engine font the glyphs come from.
		public Font baseFont
		{
			get { return m_BaseFont; }
			set { m_BaseFont = value; }
		}

		public virtual UIFontRenderer ObtainRenderer()
		{
			return new UIFontRenderer(this);
		}
	}
}
