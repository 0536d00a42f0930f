// Stand-in for the UI toolkit's event handler delegates.
using UnityEngine;

namespace ColossalFramework.UI
{
	public delegate void MouseEventHandler(UIComponent component, UIMouseEventParameter eventParam);

	public delegate void KeyPressHandler(UIComponent component, UIKeyEventParameter eventParam);

	public delegate void FocusEventHandler(UIComponent component, UIFocusEventParameter eventParam);

	public delegate void PropertyChangedEventHandler<T>(UIComponent component, T value);
}
