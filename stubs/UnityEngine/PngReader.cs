// Reads PNG files (8-bit grey, grey+alpha, RGB, RGBA and palette images, not interlaced) into RGBA pixels, top row first.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
	internal static class PngReader
	{
		static readonly byte[] s_signature = { 137, 80, 78, 71, 13, 10, 26, 10 };

		public static bool TryRead(byte[] data, out int width, out int height, out Color32[] pixels)
		{
			width = 0;
			height = 0;
			pixels = null;
			try
			{
				return Read(data, out width, out height, out pixels);
			}
			catch (Exception ex) when (ex is InvalidDataException || ex is IndexOutOfRangeException || ex is ArgumentException || ex is EndOfStreamException)
			{
				return false;
			}
		}

		static bool Read(byte[] data, out int width, out int height, out Color32[] pixels)
		{
			width = 0;
			height = 0;
			pixels = null;
			if (data == null || data.Length < 8)
			{
				return false;
			}
			for (int i = 0; i < 8; i++)
			{
				if (data[i] != s_signature[i])
				{
					return false;
				}
			}
			int bitDepth = 0, colorType = 0, interlace = 0;
			byte[] palette = null;
			byte[] paletteAlpha = null;
			MemoryStream idat = new MemoryStream();
			int pos = 8;
			while (pos + 8 <= data.Length)
			{
				int len = (data[pos] << 24) | (data[pos + 1] << 16) | (data[pos + 2] << 8) | data[pos + 3];
				string type = System.Text.Encoding.ASCII.GetString(data, pos + 4, 4);
				int body = pos + 8;
				if (type == "IHDR")
				{
					width = (data[body] << 24) | (data[body + 1] << 16) | (data[body + 2] << 8) | data[body + 3];
					height = (data[body + 4] << 24) | (data[body + 5] << 16) | (data[body + 6] << 8) | data[body + 7];
					bitDepth = data[body + 8];
					colorType = data[body + 9];
					interlace = data[body + 12];
				}
				else if (type == "PLTE")
				{
					palette = new byte[len];
					Array.Copy(data, body, palette, 0, len);
				}
				else if (type == "tRNS")
				{
					paletteAlpha = new byte[len];
					Array.Copy(data, body, paletteAlpha, 0, len);
				}
				else if (type == "IDAT")
				{
					idat.Write(data, body, len);
				}
				else if (type == "IEND")
				{
					break;
				}
				pos = body + len + 4;
			}
			if (bitDepth != 8 || interlace != 0 || width <= 0 || height <= 0)
			{
				return false;
			}
			int channels;
			switch (colorType)
			{
			case 0: channels = 1; break;
			case 2: channels = 3; break;
			case 3: channels = 1; break;
			case 4: channels = 2; break;
			case 6: channels = 4; break;
			default: return false;
			}
			if (colorType == 3 && palette == null)
			{
				return false;
			}
			int stride = width * channels;
			byte[] raw = new byte[(stride + 1) * height];
			idat.Position = 0;
			using (ZLibStream z = new ZLibStream(idat, CompressionMode.Decompress))
			{
				int read = 0;
				while (read < raw.Length)
				{
					int n = z.Read(raw, read, raw.Length - read);
					if (n <= 0)
					{
						return false;
					}
					read += n;
				}
			}
			byte[] img = new byte[stride * height];
			for (int y = 0; y < height; y++)
			{
				int filter = raw[y * (stride + 1)];
				int src = y * (stride + 1) + 1;
				int dst = y * stride;
				for (int x = 0; x < stride; x++)
				{
					int a = x >= channels ? img[dst + x - channels] : 0;
					int b = y > 0 ? img[dst - stride + x] : 0;
					int c = x >= channels && y > 0 ? img[dst - stride + x - channels] : 0;
					int v = raw[src + x];
					switch (filter)
					{
					case 1: v += a; break;
					case 2: v += b; break;
					case 3: v += (a + b) >> 1; break;
					case 4: v += Paeth(a, b, c); break;
					}
					img[dst + x] = (byte)v;
				}
			}
			pixels = new Color32[width * height];
			for (int i = 0; i < pixels.Length; i++)
			{
				int p = i * channels;
				switch (colorType)
				{
				case 0: pixels[i] = new Color32(img[p], img[p], img[p], 255); break;
				case 2: pixels[i] = new Color32(img[p], img[p + 1], img[p + 2], 255); break;
				case 4: pixels[i] = new Color32(img[p], img[p], img[p], img[p + 1]); break;
				case 6: pixels[i] = new Color32(img[p], img[p + 1], img[p + 2], img[p + 3]); break;
				case 3:
					int idx = img[p];
					byte alpha = paletteAlpha != null && idx < paletteAlpha.Length ? paletteAlpha[idx] : (byte)255;
					pixels[i] = new Color32(palette[idx * 3], palette[idx * 3 + 1], palette[idx * 3 + 2], alpha);
					break;
				}
			}
			return true;
		}

		static int Paeth(int a, int b, int c)
		{
			int p = a + b - c;
			int pa = Math.Abs(p - a);
			int pb = Math.Abs(p - b);
			int pc = Math.Abs(p - c);
			if (pa <= pb && pa <= pc)
			{
				return a;
			}
			return pb <= pc ? b : c;
		}
	}
}
