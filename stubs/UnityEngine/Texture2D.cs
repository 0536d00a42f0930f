// Stand-in for the engine's Texture2D: pixels kept in memory at the format's precision; image files (decoded by StbImageSharp) can be loaded.
using System;
using StbImageSharp;

namespace UnityEngine
{
	public class Texture2D : Texture
	{
		TextureFormat m_Format;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true, false)
		{
		}

		public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height, format, mipmap, false)
		{
		}

		public Texture2D(int width, int height, TextureFormat format, bool mipmap, bool linear)
		{
			m_Format = format;
			Allocate(Math.Max(0, width), Math.Max(0, height));
		}

		public TextureFormat format => m_Format;

		public void SetPixel(int x, int y, Color color)
		{
			if (x >= 0 && y >= 0 && x < m_Width && y < m_Height)
			{
				m_Pixels[y * m_Width + x] = Store(color);
			}
		}

		// Coordinates outside wrap or clamp by wrapMode, as sampling does.
		public Color GetPixel(int x, int y)
		{
			if (m_Pixels.Length == 0)
			{
				return default(Color);
			}
			return m_Pixels[Wrap(y, m_Height) * m_Width + Wrap(x, m_Width)];
		}

		int Wrap(int v, int size)
		{
			if (wrapMode == TextureWrapMode.Clamp)
			{
				return v < 0 ? 0 : (v >= size ? size - 1 : v);
			}
			v %= size;
			return v < 0 ? v + size : v;
		}

		public Color[] GetPixels() => (Color[])m_Pixels.Clone();

		public Color32[] GetPixels32()
		{
			Color32[] result = new Color32[m_Pixels.Length];
			for (int i = 0; i < result.Length; i++)
			{
				result[i] = m_Pixels[i];
			}
			return result;
		}

		public void SetPixels32(Color32[] colors)
		{
			if (colors == null || colors.Length != m_Pixels.Length)
			{
				throw new UnityException("Texture2D.SetPixels32: size of data to be filled was larger than the texture.");
			}
			for (int i = 0; i < colors.Length; i++)
			{
				m_Pixels[i] = Store(colors[i]);
			}
		}

		// Uploads to the graphics device; there is none, the pixels stay as set.
		public void Apply()
		{
		}

		// Packs the textures into this one (resized to fit, at most maximumAtlasSize a side) and returns each one's
		// place as a rect in 0..1 texture space, in input order. Sources that do not fit at the largest size are
		// scaled down together until they do.
		public Rect[] PackTextures(Texture2D[] textures, int padding, int maximumAtlasSize)
		{
			int count = textures.Length;
			int[] w = new int[count];
			int[] h = new int[count];
			int maxSide = Math.Max(1, maximumAtlasSize);
			int[] px = new int[count];
			int[] py = new int[count];
			int atlasW = 0;
			int atlasH = 0;
			for (float scale = 1f; ; scale *= 0.5f)
			{
				for (int i = 0; i < count; i++)
				{
					Texture2D t = textures[i];
					w[i] = t == null ? 0 : Math.Max(t.m_Width == 0 ? 0 : 1, (int)(t.m_Width * scale));
					h[i] = t == null ? 0 : Math.Max(t.m_Height == 0 ? 0 : 1, (int)(t.m_Height * scale));
				}
				if (FindPacking(w, h, padding, maxSide, px, py, out atlasW, out atlasH) || scale < 1f / maxSide)
				{
					break;
				}
			}
			Allocate(atlasW, atlasH);
			Rect[] rects = new Rect[count];
			for (int i = 0; i < count; i++)
			{
				Texture2D t = textures[i];
				for (int y = 0; y < h[i]; y++)
				{
					int sy = y * t.m_Height / h[i];
					for (int x = 0; x < w[i]; x++)
					{
						int sx = x * t.m_Width / w[i];
						int dx = px[i] + x;
						int dy = py[i] + y;
						if (dx < atlasW && dy < atlasH)
						{
							m_Pixels[dy * atlasW + dx] = Store(t.m_Pixels[sy * t.m_Width + sx]);
						}
					}
				}
				rects[i] = atlasW == 0 || atlasH == 0 ? new Rect(0f, 0f, 0f, 0f)
					: new Rect((float)px[i] / atlasW, (float)py[i] / atlasH, (float)w[i] / atlasW, (float)h[i] / atlasH);
			}
			return rects;
		}

		// Tries power-of-two atlas sizes from small to maxSide (square, then twice as wide), shelf-packing the tallest sources first.
		static bool FindPacking(int[] w, int[] h, int padding, int maxSide, int[] px, int[] py, out int atlasW, out int atlasH)
		{
			int[] order = new int[w.Length];
			for (int i = 0; i < order.Length; i++)
			{
				order[i] = i;
			}
			Array.Sort(order, (a, b) => h[b] != h[a] ? h[b].CompareTo(h[a]) : a.CompareTo(b));
			for (int ah = 1; ah <= maxSide; ah *= 2)
			{
				for (int aw = ah; aw <= Math.Min(maxSide, ah * 2); aw *= 2)
				{
					if (Shelves(order, w, h, padding, aw, ah, px, py))
					{
						atlasW = aw;
						atlasH = ah;
						return true;
					}
				}
			}
			atlasW = maxSide;
			atlasH = maxSide;
			return false;
		}

		static bool Shelves(int[] order, int[] w, int[] h, int padding, int atlasW, int atlasH, int[] px, int[] py)
		{
			int x = 0;
			int y = 0;
			int shelf = 0;
			foreach (int i in order)
			{
				if (w[i] > atlasW || h[i] > atlasH)
				{
					return false;
				}
				if (x + w[i] > atlasW)
				{
					x = 0;
					y += shelf + padding;
					shelf = 0;
				}
				if (y + h[i] > atlasH)
				{
					return false;
				}
				px[i] = x;
				py[i] = y;
				x += w[i] + padding;
				shelf = Math.Max(shelf, h[i]);
			}
			return true;
		}

		// Copies a block of RenderTexture.active into this texture at (destX, destY).
		public void ReadPixels(Rect source, int destX, int destY)
		{
			RenderTexture rt = RenderTexture.active;
			if ((object)rt == null)
			{
				return;
			}
			int sx0 = (int)source.x;
			int sy0 = (int)source.y;
			for (int y = 0; y < (int)source.height; y++)
			{
				for (int x = 0; x < (int)source.width; x++)
				{
					int sx = sx0 + x;
					int sy = sy0 + y;
					if (sx < 0 || sy < 0 || sx >= rt.m_Width || sy >= rt.m_Height)
					{
						continue;
					}
					SetPixel(destX + x, destY + y, rt.m_Pixels[sy * rt.m_Width + sx]);
				}
			}
		}

		// Replaces size and pixels from image file data (PNG, JPG); false (texture unchanged) for data the decoder can't read.
		public bool LoadImage(byte[] data)
		{
			ImageResult image;
			try
			{
				image = ImageResult.FromMemory(data, ColorComponents.RedGreenBlueAlpha);
			}
			catch (Exception)
			{
				return false;
			}
			int w = image.Width;
			int h = image.Height;
			m_Format = TextureFormat.RGBA32;
			Allocate(w, h);
			for (int y = 0; y < h; y++)
			{
				for (int x = 0; x < w; x++)
				{
					int i = (y * w + x) * 4;
					m_Pixels[(h - 1 - y) * w + x] = new Color32(image.Data[i], image.Data[i + 1], image.Data[i + 2], image.Data[i + 3]);
				}
			}
			return true;
		}

		// Byte formats keep 8 bits per channel; Alpha8 keeps alpha only, RGB24 no alpha.
		Color Store(Color c)
		{
			switch (m_Format)
			{
			case TextureFormat.Alpha8:
				return new Color(1f, 1f, 1f, Q(c.a));
			case TextureFormat.RGB24:
			case TextureFormat.DXT1:
				return new Color(Q(c.r), Q(c.g), Q(c.b), 1f);
			default:
				return new Color(Q(c.r), Q(c.g), Q(c.b), Q(c.a));
			}
		}

		static float Q(float v) => (float)Math.Round(Mathf.Clamp01(v) * 255f) / 255f;
	}
}
