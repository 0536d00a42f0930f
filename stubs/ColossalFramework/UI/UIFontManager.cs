// Stand-in for the UI toolkit's font manager: keeps which fonts are dirty and asks listeners to re-request their glyphs.
using System;
using System.Collections.Generic;

namespace ColossalFramework.UI
{
	public static class UIFontManager
	{
		public delegate void RequestCharacterInfoHandler();

		private static readonly HashSet<UIFont> s_Dirty = new HashSet<UIFont>();
		private static bool s_Rebuilding;

		public static event RequestCharacterInfoHandler callbackRequestCharacterInfo;

		public static bool IsDirty(UIFont font)
		{
			return font != null && s_Dirty.Contains(font);
		}

		// Marks the font dirty and lets every listener request the glyphs it needs; the font is clean after.
		public static void Invalidate(UIFont font)
		{
			if (font == null)
			{
				return;
			}
			s_Dirty.Add(font);
			if (s_Rebuilding)
			{
				return;
			}
			s_Rebuilding = true;
			try
			{
				callbackRequestCharacterInfo?.Invoke();
			}
			finally
			{
				s_Rebuilding = false;
				s_Dirty.Remove(font);
			}
		}
	}
}
