// Stand-in for the engine's Texture: a size, sampling settings and the pixels (bottom row first), kept in memory.
namespace UnityEngine
{
	public class Texture : Object
	{
		internal int m_Width;
		internal int m_Height;
		internal Color[] m_Pixels = new Color[0];

		public virtual int width => m_Width;
		public virtual int height => m_Height;

		public TextureWrapMode wrapMode { get; set; }
		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
		public int anisoLevel { get; set; } = 1;

		internal void Allocate(int w, int h)
		{
			m_Width = w;
			m_Height = h;
			m_Pixels = new Color[w * h];
		}

		// Fills this texture from another of any size, nearest texel.
		internal void CopyScaled(Texture source)
		{
			for (int y = 0; y < m_Height; y++)
			{
				int sy = source.m_Height == 0 ? 0 : y * source.m_Height / m_Height;
				for (int x = 0; x < m_Width; x++)
				{
					int sx = source.m_Width == 0 ? 0 : x * source.m_Width / m_Width;
					m_Pixels[y * m_Width + x] = source.m_Pixels.Length == 0 ? default(Color) : source.m_Pixels[sy * source.m_Width + sx];
				}
			}
		}

		internal override Object CloneData()
		{
			Texture copy = (Texture)base.CloneData();
			copy.m_Pixels = (Color[])m_Pixels.Clone();
			return copy;
		}
	}
}
