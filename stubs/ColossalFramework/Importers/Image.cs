// Stand-in for the framework's image: pixels held in memory, resampled, turned into an engine texture or encoded as PNG.
using System;
using System.IO;
using System.IO.Compression;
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

		// The image as file bytes in that format.
		public byte[] GetFormattedImage(BufferFileFormat fileFormat)
		{
			using (MemoryStream output = new MemoryStream())
			{
				output.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
				byte[] header = new byte[13];
				PutUInt32(header, 0, (uint)width);
				PutUInt32(header, 4, (uint)height);
				header[8] = 8;
				header[9] = 6;
				WriteChunk(output, "IHDR", header);
				// PNG rows run top to bottom, each after a 0 (no filter) byte.
				byte[] raw = new byte[height * (width * 4 + 1)];
				int i = 0;
				for (int y = height - 1; y >= 0; y--)
				{
					raw[i++] = 0;
					for (int x = 0; x < width; x++)
					{
						Color32 c = m_pixels[y * width + x];
						raw[i++] = c.r;
						raw[i++] = c.g;
						raw[i++] = c.b;
						raw[i++] = c.a;
					}
				}
				using (MemoryStream compressed = new MemoryStream())
				{
					using (ZLibStream zlib = new ZLibStream(compressed, CompressionLevel.Optimal, true))
					{
						zlib.Write(raw, 0, raw.Length);
					}
					WriteChunk(output, "IDAT", compressed.ToArray());
				}
				WriteChunk(output, "IEND", new byte[0]);
				return output.ToArray();
			}
		}

		private static Color32 Mix(Color32 a, Color32 b, float t)
		{
			return new Color32((byte)(a.r + (b.r - a.r) * t + 0.5f), (byte)(a.g + (b.g - a.g) * t + 0.5f), (byte)(a.b + (b.b - a.b) * t + 0.5f), (byte)(a.a + (b.a - a.a) * t + 0.5f));
		}

		private static void WriteChunk(Stream output, string type, byte[] data)
		{
			byte[] length = new byte[4];
			PutUInt32(length, 0, (uint)data.Length);
			output.Write(length, 0, 4);
			byte[] typeBytes = System.Text.Encoding.ASCII.GetBytes(type);
			output.Write(typeBytes, 0, 4);
			output.Write(data, 0, data.Length);
			uint crc = Crc(Crc(0xFFFFFFFFu, typeBytes), data) ^ 0xFFFFFFFFu;
			byte[] crcBytes = new byte[4];
			PutUInt32(crcBytes, 0, crc);
			output.Write(crcBytes, 0, 4);
		}

		private static void PutUInt32(byte[] buffer, int offset, uint value)
		{
			buffer[offset] = (byte)(value >> 24);
			buffer[offset + 1] = (byte)(value >> 16);
			buffer[offset + 2] = (byte)(value >> 8);
			buffer[offset + 3] = (byte)value;
		}

		private static uint Crc(uint crc, byte[] data)
		{
			foreach (byte b in data)
			{
				crc ^= b;
				for (int k = 0; k < 8; k++)
				{
					crc = (crc & 1u) != 0 ? 0xEDB88320u ^ (crc >> 1) : crc >> 1;
				}
			}
			return crc;
		}
	}
}
