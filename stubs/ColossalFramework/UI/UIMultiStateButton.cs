// Stand-in for the UI toolkit's multi-state button: a click steps to the next state, each state with its sprites.
using System.Collections.Generic;

namespace ColossalFramework.UI
{
	public class UIMultiStateButton : UIButton
	{
		private readonly SpriteSetState m_ForegroundSprites = new SpriteSetState();
		private int m_ActiveStateIndex;

		public event PropertyChangedEventHandler<int> eventActiveStateIndexChanged;

		public SpriteSetState foregroundSprites => m_ForegroundSprites;

		public int activeStateIndex
		{
			get { return m_ActiveStateIndex; }
			set
			{
				int count = System.Math.Max(1, m_ForegroundSprites.Count);
				value = ((value % count) + count) % count;
				if (value == m_ActiveStateIndex)
				{
					return;
				}
				m_ActiveStateIndex = value;
				eventActiveStateIndexChanged?.Invoke(this, value);
			}
		}

		protected override void OnClick(UIMouseEventParameter p)
		{
			activeStateIndex = m_ActiveStateIndex + 1;
			base.OnClick(p);
		}

		public class SpriteSet
		{
			public string normal;
			public string hovered;
			public string pressed;
		}

		// Grows as states are reached by index.
		public class SpriteSetState
		{
			private readonly List<SpriteSet> m_Sets = new List<SpriteSet>();

			public int Count => m_Sets.Count;

			public SpriteSet this[int index]
			{
				get
				{
					while (m_Sets.Count <= index)
					{
						m_Sets.Add(new SpriteSet());
					}
					return m_Sets[index];
				}
			}
		}
	}
}
