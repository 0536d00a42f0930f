// Stand-in for the UI toolkit's dynamic font: glyphs are requested into its texture by text, size and style.
using System.Collections.Generic;
using UnityEngine;

namespace ColossalFramework.UI
{
	public class UIDynamicFont : UIFont
	{
		private readonly HashSet<string> m_Requested = new HashSet<string>();

		public override UIFontRenderer ObtainRenderer()
		{
			return new DynamicFontRenderer(this);
		}

		// Records the glyphs the text needs at that size and style (in the engine font too); a new glyph marks the font dirty.
		public void AddCharacterRequest(string characters, int size, FontStyle style)
		{
			if (string.IsNullOrEmpty(characters))
			{
				return;
			}
			if (baseFont != null)
			{
				baseFont.RequestCharactersInTexture(characters, size, style);
			}
			foreach (char c in characters)
			{
				if (m_Requested.Add(c + ":" + size + ":" + (int)style))
				{
					UIFontManager.Invalidate(this);
				}
			}
		}

		public class DynamicFontRenderer : UIFontRenderer
		{
			public DynamicFontRenderer(UIDynamicFont font) : base(font)
			{
			}

			// Where <sprite name> markup finds its sprites and puts their quads.
			public UITextureAtlas spriteAtlas { get; set; }

			public UIRenderData spriteBuffer { get; set; }

			protected override void RenderSprite(string spriteName, Vector3 position, float side)
			{
				if (spriteBuffer == null || spriteAtlas == null || spriteAtlas[spriteName] == null)
				{
					return;
				}
				AddQuad(spriteBuffer, position, side, side, defaultColor);
			}
		}
	}
}
