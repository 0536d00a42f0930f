// Stand-in for the engine's LayerMask: the engine's built-in layers, and the project's named layers given the free slots (8..31) as the code names them.
using System.Collections.Generic;

namespace UnityEngine
{
	public struct LayerMask
	{
		static readonly Dictionary<string, int> s_layers = new Dictionary<string, int>
		{
			{ "Default", 0 }, { "TransparentFX", 1 }, { "Ignore Raycast", 2 }, { "Water", 4 }, { "UI", 5 }
		};
		static int s_nextUserLayer = 8;

		public static int NameToLayer(string layerName)
		{
			if (string.IsNullOrEmpty(layerName))
			{
				return -1;
			}
			lock (s_layers)
			{
				if (!s_layers.TryGetValue(layerName, out int layer))
				{
					if (s_nextUserLayer > 31)
					{
						return -1;
					}
					layer = s_nextUserLayer++;
					s_layers[layerName] = layer;
				}
				return layer;
			}
		}
	}
}
