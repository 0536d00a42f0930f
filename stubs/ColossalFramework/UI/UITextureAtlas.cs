// Stand-in for the UI toolkit's texture atlas: named sprites with their pixel sizes, and the atlas material.
using System.Collections.Generic;
using UnityEngine;

namespace ColossalFramework.UI
{
	public class UITextureAtlas : ScriptableObject
	{
		public Material m_Material;
		public List<SpriteInfo> m_Sprites = new List<SpriteInfo>();

		public Material material
		{
			get { return m_Material; }
			set { m_Material = value; }
		}

		public string[] spriteNames
		{
			get
			{
				string[] names = new string[m_Sprites.Count];
				for (int i = 0; i < names.Length; i++)
				{
					names[i] = m_Sprites[i].name;
				}
				return names;
			}
		}

		// The sprite of that name, or null.
		public SpriteInfo this[string spriteName]
		{
			get
			{
				if (string.IsNullOrEmpty(spriteName))
				{
					return null;
				}
				foreach (SpriteInfo sprite in m_Sprites)
				{
					if (sprite.name == spriteName)
					{
						return sprite;
					}
				}
				return null;
			}
		}

		public class SpriteInfo
		{
			public string name;
			public Vector2 pixelSize;
			// The sprite's own pixels, as it was added to the atlas.
			public Texture2D texture;
		}
	}
}
