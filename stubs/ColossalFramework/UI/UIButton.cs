// Stand-in for the UI toolkit's button: sprites per state, a state that fires its event, and clicks.
using UnityEngine;

namespace ColossalFramework.UI
{
	public class UIButton : UITextComponent
	{
		public enum ButtonState
		{
			Normal,
			Focused,
			Hovered,
			Pressed,
			Disabled
		}

		/// <summary>
		/// Nothing in this stub sets Hovered or Pressed, so the state only moves among Normal,
		/// Focused and Disabled; the framework's button also takes Hovered and Pressed from the
		/// mouse.
		/// </summary>
		private ButtonState m_State;

		public event MouseEventHandler eventClicked;
		public event PropertyChangedEventHandler<ButtonState> eventButtonStateChanged;

		public string normalBgSprite { get; set; }

		public string normalFgSprite { get; set; }

		public string hoveredFgSprite { get; set; }

		public string pressedFgSprite { get; set; }

		public string focusedFgSprite { get; set; }

		public string disabledFgSprite { get; set; }

		public Color32 hoveredColor { get; set; }

		public Color32 pressedColor { get; set; }

		public Color32 focusedColor { get; set; }

		public Color32 focusedTextColor { get; set; }

		public UIHorizontalAlignment horizontalAlignment { get; set; }

		public UIVerticalAlignment verticalAlignment { get; set; }

		public UIForegroundSpriteMode foregroundSpriteMode { get; set; }

		// Buttons of one group (or tab-strip buttons of one parent) keep a single focused member.
		public UIComponent group { get; set; }

		public bool tabStrip { get; set; }

		public ButtonState state
		{
			get { return m_State; }
			set
			{
				if (value == m_State)
				{
					return;
				}
				m_State = value;
				eventButtonStateChanged?.Invoke(this, value);
			}
		}

		protected override void OnClick(UIMouseEventParameter p)
		{
			base.OnClick(p);
			if (group != null || tabStrip)
			{
				UIComponent scope = group ?? parent;
				if (scope != null)
				{
					foreach (UIButton other in scope.GetComponentsInChildren<UIButton>())
					{
						if (other != this && other.state == ButtonState.Focused && (other.group == group || tabStrip))
						{
							other.state = ButtonState.Normal;
						}
					}
				}
				state = ButtonState.Focused;
			}
			eventClicked?.Invoke(this, p);
		}

		protected override void OnIsEnabledChanged()
		{
			state = isEnabled ? ButtonState.Normal : ButtonState.Disabled;
			base.OnIsEnabledChanged();
		}
	}
}
