// Stand-in for the engine's Font: the glyphs requested into its texture (none are rasterised) and the texture-rebuilt event.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Font : Object
	{
		readonly HashSet<string> m_Glyphs = new HashSet<string>();

		public static event Action<Font> textureRebuilt;

		// A glyph not yet in the texture makes the engine rebuild it, which textureRebuilt announces once per request.
		public void RequestCharactersInTexture(string characters, int size, FontStyle style)
		{
			if (string.IsNullOrEmpty(characters))
			{
				return;
			}
			bool added = false;
			foreach (char c in characters)
			{
				added |= m_Glyphs.Add(c + ":" + size + ":" + (int)style);
			}
			if (added)
			{
				textureRebuilt?.Invoke(this);
			}
		}
	}
}
