// Stand-in for the UI toolkit's key event parameter.
using UnityEngine;

namespace ColossalFramework.UI
{
	public class UIKeyEventParameter : UIComponentEventParameter
	{
		public UIKeyEventParameter(UIComponent source, KeyCode keycode, char character, bool shift) : base(source)
		{
			this.keycode = keycode;
			this.character = character;
			this.shift = shift;
		}

		public KeyCode keycode { get; private set; }

		public char character { get; private set; }

		public bool shift { get; private set; }
	}
}
