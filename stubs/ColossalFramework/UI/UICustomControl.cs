// Stand-in for the UI toolkit's custom control: a script beside a UI component that looks up that component's children.
using UnityEngine;

namespace ColossalFramework.UI
{
	public class UICustomControl : MonoBehaviour
	{
		public UIComponent component => GetComponent<UIComponent>();

		public T Find<T>(string name) where T : UIComponent
		{
			UIComponent c = component;
			return c != null ? c.Find<T>(name) : null;
		}

		public UIComponent Find(string name)
		{
			return Find<UIComponent>(name);
		}
	}
}
