// Stand-in for the UI toolkit's texture sprite: a texture and its own copy of the material it is drawn with.
using UnityEngine;

namespace ColossalFramework.UI
{
	public class UITextureSprite : UIComponent
	{
		public Material m_Material;
		private Material m_RenderMaterial;
		private Texture m_Texture;

		public event PropertyChangedEventHandler<Texture> eventTextureChanged;

		public Texture texture
		{
			get { return m_Texture; }
			set
			{
				if (value == m_Texture)
				{
					return;
				}
				m_Texture = value;
				eventTextureChanged?.Invoke(this, value);
			}
		}

		// Made from the sprite's material on first use, so changes stay on this sprite.
		public Material renderMaterial
		{
			get
			{
				if (m_RenderMaterial == null && m_Material != null)
				{
					m_RenderMaterial = new Material(m_Material);
				}
				return m_RenderMaterial;
			}
		}
	}
}
