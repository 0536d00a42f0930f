// Stand-in for the UI toolkit's sprite: a named sprite of the atlas; a new name fires eventSpriteNameChanged.
using UnityEngine;

namespace ColossalFramework.UI
{
	public class UISprite : UIComponent
	{
		private string m_SpriteName;
		private float m_FillAmount = 1f;

		public event PropertyChangedEventHandler<string> eventSpriteNameChanged;

		public UISpriteFlip flip { get; set; }

		public string spriteName
		{
			get { return m_SpriteName; }
			set
			{
				if (value == m_SpriteName)
				{
					return;
				}
				m_SpriteName = value;
				eventSpriteNameChanged?.Invoke(this, value);
			}
		}

		public float fillAmount
		{
			get { return m_FillAmount; }
			set { m_FillAmount = Mathf.Clamp01(value); }
		}
	}
}
