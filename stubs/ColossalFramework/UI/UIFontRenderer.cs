// Stand-in for the UI toolkit's font renderer: lays text out with the font's metrics (every glyph half the
// font size wide, lines 1.2 sizes high), measures it and writes one quad per glyph into render buffers.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ColossalFramework.UI
{
	public class UIFontRenderer : IDisposable
	{
		/// <summary>
		/// Fixed ratios of the font size set every glyph's width and each line's height here; the
		/// toolkit's renderers measure each glyph from the font instead.
		/// </summary>
		private const float kGlyphWidth = 0.5f;
		private const float kLineHeight = 1.2f;

		private readonly UIFont m_Font;

		public UIFontRenderer(UIFont font)
		{
			m_Font = font;
			textScale = 1f;
			pixelRatio = 1f;
			defaultColor = new Color32(255, 255, 255, 255);
			maxSize = new Vector2(float.MaxValue, float.MaxValue);
		}

		public Color32 defaultColor { get; set; }

		public float textScale { get; set; }

		public float pixelRatio { get; set; }

		public bool processMarkup { get; set; }

		public bool multiLine { get; set; }

		public bool wordWrap { get; set; }

		public UIHorizontalAlignment textAlign { get; set; }

		public Vector2 maxSize { get; set; }

		public bool shadow { get; set; }

		public Color32 shadowColor { get; set; }

		public Vector2 shadowOffset { get; set; }

		public Vector3 vectorOffset { get; set; }

		private float fontSize => (m_Font != null ? m_Font.size : 16) * textScale * pixelRatio;

		private float glyphWidth => fontSize * kGlyphWidth;

		private float lineHeight => fontSize * kLineHeight;

		public float[] GetCharacterWidths(string text)
		{
			text = text ?? string.Empty;
			float[] widths = new float[text.Length];
			for (int i = 0; i < widths.Length; i++)
			{
				widths[i] = glyphWidth;
			}
			return widths;
		}

		public Vector2 MeasureString(string text)
		{
			List<string> lines = Layout(text);
			float w = 0f;
			foreach (string line in lines)
			{
				w = Mathf.Max(w, LineWidth(line));
			}
			return new Vector2(w, lines.Count * lineHeight);
		}

		// Writes each glyph's quad (and each <sprite>'s, where the renderer has a sprite buffer) at
		// vectorOffset, lines going down, each line aligned within maxSize.x.
		public void Render(string text, UIRenderData destination)
		{
			List<string> lines = Layout(text);
			float top = 0f;
			foreach (string line in lines)
			{
				float lineWidth = LineWidth(line);
				float x = 0f;
				if (maxSize.x < float.MaxValue)
				{
					if (textAlign == UIHorizontalAlignment.Center)
					{
						x = (maxSize.x - lineWidth) * 0.5f;
					}
					else if (textAlign == UIHorizontalAlignment.Right)
					{
						x = maxSize.x - lineWidth;
					}
				}
				foreach (string token in Tokens(line))
				{
					Vector3 at = vectorOffset + new Vector3(x, -top, 0f);
					if (IsSprite(token))
					{
						RenderSprite(SpriteName(token), at, fontSize);
						x += fontSize;
						continue;
					}
					foreach (char c in token)
					{
						if (!char.IsWhiteSpace(c))
						{
							Vector3 glyphAt = vectorOffset + new Vector3(x, -top, 0f);
							if (shadow)
							{
								AddQuad(destination, glyphAt + new Vector3(shadowOffset.x, -shadowOffset.y, 0f), glyphWidth, lineHeight, shadowColor);
							}
							AddQuad(destination, glyphAt, glyphWidth, lineHeight, defaultColor);
						}
						x += glyphWidth;
					}
				}
				top += lineHeight;
			}
		}

		protected virtual void RenderSprite(string spriteName, Vector3 position, float side)
		{
		}

		protected static void AddQuad(UIRenderData data, Vector3 topLeft, float w, float h, Color32 color)
		{
			int first = data.vertices.Count;
			data.vertices.Add(topLeft);
			data.vertices.Add(topLeft + new Vector3(w, 0f, 0f));
			data.vertices.Add(topLeft + new Vector3(w, -h, 0f));
			data.vertices.Add(topLeft + new Vector3(0f, -h, 0f));
			for (int i = 0; i < 4; i++)
			{
				data.colors.Add(color);
			}
			data.uvs.Add(new Vector2(0f, 1f));
			data.uvs.Add(new Vector2(1f, 1f));
			data.uvs.Add(new Vector2(1f, 0f));
			data.uvs.Add(new Vector2(0f, 0f));
			data.triangles.Add(first);
			data.triangles.Add(first + 1);
			data.triangles.Add(first + 3);
			data.triangles.Add(first + 3);
			data.triangles.Add(first + 1);
			data.triangles.Add(first + 2);
		}

		// Splits into lines at line breaks (when multi-line) and, when wrapping, at the last space that fits.
		private List<string> Layout(string text)
		{
			text = text ?? string.Empty;
			List<string> lines = new List<string>();
			string[] paragraphs = multiLine ? text.Replace("\r\n", "\n").Split('\n') : new[] { text.Replace("\r\n", " ").Replace('\n', ' ') };
			foreach (string paragraph in paragraphs)
			{
				if (!wordWrap)
				{
					lines.Add(paragraph);
					continue;
				}
				string current = string.Empty;
				foreach (string word in paragraph.Split(' '))
				{
					string candidate = current.Length == 0 ? word : current + " " + word;
					if (current.Length > 0 && LineWidth(candidate) > maxSize.x)
					{
						lines.Add(current);
						current = word;
					}
					else
					{
						current = candidate;
					}
				}
				lines.Add(current);
			}
			return lines;
		}

		private float LineWidth(string line)
		{
			float w = 0f;
			foreach (string token in Tokens(line))
			{
				w += IsSprite(token) ? fontSize : token.Length * glyphWidth;
			}
			return w;
		}

		// Plain runs and markup tags; tags other than <sprite name> take no room.
		private IEnumerable<string> Tokens(string line)
		{
			if (!processMarkup)
			{
				yield return line;
				yield break;
			}
			int i = 0;
			while (i < line.Length)
			{
				int open = line.IndexOf('<', i);
				int close = open >= 0 ? line.IndexOf('>', open) : -1;
				if (open < 0 || close < 0)
				{
					yield return line.Substring(i);
					yield break;
				}
				if (open > i)
				{
					yield return line.Substring(i, open - i);
				}
				string tag = line.Substring(open, close - open + 1);
				if (IsSprite(tag))
				{
					yield return tag;
				}
				i = close + 1;
			}
		}

		private static bool IsSprite(string token)
		{
			return token.StartsWith("<sprite ", StringComparison.Ordinal) && token.EndsWith(">", StringComparison.Ordinal);
		}

		private static string SpriteName(string token)
		{
			return token.Substring(8, token.Length - 9).Trim();
		}

		public void Dispose()
		{
		}
	}
}
