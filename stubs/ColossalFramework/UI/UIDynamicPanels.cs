// Stand-in for the UI toolkit's panels library: panels found by name in the views, shown, hidden and shown as modals with a result callback.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ColossalFramework.UI
{
	public class UIDynamicPanels
	{
		private readonly List<UIComponent> m_Modals = new List<UIComponent>();

		public UIComponent Get(string name)
		{
			return UIView.Find(name);
		}

		public T Get<T>(string name) where T : MonoBehaviour
		{
			UIComponent panel = Get(name);
			return panel != null ? panel.GetComponent<T>() : null;
		}

		public UIComponent Show(string name)
		{
			return Show(name, true, false);
		}

		// A panel not (yet) in the views gives null, as the callers test.
		public UIComponent Show(string name, bool bringToFront, bool focus)
		{
			UIComponent panel = Get(name);
			if (panel == null)
			{
				return null;
			}
			panel.Show(bringToFront);
			if (focus)
			{
				panel.Focus();
			}
			return panel;
		}

		public T Show<T>(string name) where T : MonoBehaviour
		{
			return Show<T>(name, true, false);
		}

		public T Show<T>(string name, bool bringToFront, bool focus) where T : MonoBehaviour
		{
			UIComponent panel = Show(name, bringToFront, focus);
			return panel != null ? panel.GetComponent<T>() : null;
		}

		public UIComponent ShowModal(string name)
		{
			return ShowModal(name, null);
		}

		// Shows the panel in front of the modal backdrop; when the panel is hidden through Hide(name, result),
		// the callback gets the panel and that result.
		public UIComponent ShowModal(string name, UIView.ModalPoppedReturnCallback callback)
		{
			UIComponent panel = Require(name);
			UIView view = panel.GetUIView();
			if (view != null)
			{
				UIComponent effect = view.panelsLibraryModalEffect;
				effect.Show(true);
			}
			panel.Show(true);
			m_Modals.Add(panel);
			UIView.PushModal(panel, callback);
			panel.Focus();
			return panel;
		}

		public T ShowModal<T>(string name) where T : MonoBehaviour
		{
			return ShowModal(name, null).GetComponent<T>();
		}

		public T ShowModal<T>(string name, bool bringToFront) where T : MonoBehaviour
		{
			UIComponent panel = ShowModal(name, null);
			if (!bringToFront)
			{
				panel.zOrder = 0;
			}
			return panel.GetComponent<T>();
		}

		public T ShowModal<T>(string name, UIView.ModalPoppedReturnCallback callback) where T : MonoBehaviour
		{
			return ShowModal(name, callback).GetComponent<T>();
		}

		public UIComponent Hide(string name)
		{
			return Hide(name, 0);
		}

		// Hides the panel; when it is shown as a modal, its modal is popped and its callback gets the result.
		public UIComponent Hide(string name, int result)
		{
			UIComponent panel = Get(name);
			if (panel == null)
			{
				return null;
			}
			panel.Hide();
			if (m_Modals.Remove(panel))
			{
				UIView.PopModal(panel, result);
				UIView view = panel.GetUIView();
				if (view != null && m_Modals.Count == 0)
				{
					view.panelsLibraryModalEffect.Hide();
				}
			}
			return panel;
		}

		public T Hide<T>(string name) where T : MonoBehaviour
		{
			UIComponent panel = Hide(name, 0);
			return panel != null ? panel.GetComponent<T>() : null;
		}

		private UIComponent Require(string name)
		{
			UIComponent panel = Get(name);
			if (panel == null)
			{
				throw new InvalidOperationException("No panel named " + name + " in the UI views.");
			}
			return panel;
		}
	}
}
