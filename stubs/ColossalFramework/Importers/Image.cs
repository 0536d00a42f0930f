// Stand-in for the framework's image: pixels held in memory, resampled, or turned into an engine texture.
using System;
using UnityEngine;

namespace ColossalFramework.Importers
{
	public class Image
	{
		public enum BufferFileFormat
		{
			PNG
		}

		private Color32[] m_pixels;

		// Rows bottom to top, as the engine's textures keep them.
		public Image(int width, int height, TextureFormat format, Color32[] pixels)
		{
			if (pixels == null || pixels.Length != width * height)
			{
				throw new ArgumentException("Expected " + width * height + " pixels");
			}
			this.width = width;
			this.height = height;
			this.format = format;
			m_pixels = (Color32[])pixels.Clone();
		}

		// Copies the pixels of a readable texture (an unreadable one gives a clear image of its size).
		public Image(Texture texture)
		{
			width = texture.width;
			height = texture.height;
			Texture2D texture2D = texture as Texture2D;
			format = texture2D != null ? texture2D.format : TextureFormat.RGBA32;
			Color32[] pixels = texture2D?.GetPixels32();
			m_pixels = pixels != null && pixels.Length == width * height ? pixels : new Color32[width * height];
		}

		public int width { get; private set; }

		public int height { get; private set; }

		public TextureFormat format { get; private set; }

		public Color32[] GetPixels()
		{
			return (Color32[])m_pixels.Clone();
		}

		// Resamples to the new size (bilinear).
		public void Resize(int newWidth, int newHeight)
		{
			if (newWidth <= 0 || newHeight <= 0)
			{
				throw new ArgumentException("Image size must be positive");
			}
			Color32[] result = new Color32[newWidth * newHeight];
			for (int y = 0; y < newHeight; y++)
			{
				float sy = height == 1 ? 0f : (y + 0.5f) * height / newHeight - 0.5f;
				int y0 = Mathf.Clamp(Mathf.FloorToInt(sy), 0, height - 1);
				int y1 = Mathf.Min(y0 + 1, height - 1);
				float fy = Mathf.Clamp01(sy - y0);
				for (int x = 0; x < newWidth; x++)
				{
					float sx = width == 1 ? 0f : (x + 0.5f) * width / newWidth - 0.5f;
					int x0 = Mathf.Clamp(Mathf.FloorToInt(sx), 0, width - 1);
					int x1 = Mathf.Min(x0 + 1, width - 1);
					float fx = Mathf.Clamp01(sx - x0);
					Color32 top = Mix(m_pixels[y0 * width + x0], m_pixels[y0 * width + x1], fx);
					Color32 bottom = Mix(m_pixels[y1 * width + x0], m_pixels[y1 * width + x1], fx);
					result[y * newWidth + x] = Mix(top, bottom, fy);
				}
			}
			width = newWidth;
			height = newHeight;
			m_pixels = result;
		}

		public Texture2D CreateTexture()
		{
			return CreateTexture(false);
		}

		// A new engine texture holding the pixels (linear: colour values are not sRGB).
		public Texture2D CreateTexture(bool linear)
		{
			Texture2D texture = new Texture2D(width, height, TextureFormat.RGBA32, false, linear);
			texture.SetPixels32(m_pixels);
			texture.Apply();
			return texture;
		}

		private static Color32 Mix(Color32 a, Color32 b, float t)
		{
			return new Color32((byte)(a.r + (b.r - a.r) * t + 0.5f), (byte)(a.g + (b.g - a.g) * t + 0.5f), (byte)(a.b + (b.b - a.b) * t + 0.5f), (byte)(a.a + (b.a - a.a) * t + 0.5f));
		}
	}
}
