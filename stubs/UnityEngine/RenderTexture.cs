// Stand-in for the engine's RenderTexture: a pixel buffer that Blit writes and ReadPixels reads (no renderer draws into it).
using System.Collections.Generic;

namespace UnityEngine
{
	public class RenderTexture : Texture
	{
		static readonly List<RenderTexture> s_pool = new List<RenderTexture>();

		public RenderTexture(int width, int height, int depth)
			: this(width, height, depth, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Default)
		{
		}

		public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite)
		{
			Allocate(width, height);
			this.depth = depth;
			this.format = format;
		}

		public int depth { get; }
		public RenderTextureFormat format { get; }

		// The target that ReadPixels reads from.
		public static RenderTexture active { get; set; }

		// A pooled target of that size, reused after ReleaseTemporary.
		public static RenderTexture GetTemporary(int width, int height, int depthBuffer)
		{
			lock (s_pool)
			{
				for (int i = 0; i < s_pool.Count; i++)
				{
					RenderTexture rt = s_pool[i];
					if (rt && rt.width == width && rt.height == height && rt.depth == depthBuffer)
					{
						s_pool.RemoveAt(i);
						return rt;
					}
				}
			}
			return new RenderTexture(width, height, depthBuffer);
		}

		public static void ReleaseTemporary(RenderTexture temp)
		{
			if ((object)temp == null)
			{
				return;
			}
			lock (s_pool)
			{
				if (!s_pool.Contains(temp))
				{
					s_pool.Add(temp);
				}
			}
		}
	}
}
