// Stand-in for the UI toolkit's view: the root of a component tree, the focus, the modal stack and the panels library (nothing draws).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ColossalFramework.UI
{
	public class UIView : MonoBehaviour
	{
		public delegate void ModalPoppedReturnCallback(UIComponent component, int result);

		// The height of the GUI space in pixels; its width follows the screen's aspect.
		private const float kFixedHeight = 1080f;

		private static readonly List<UIView> s_Views = new List<UIView>();
		private static readonly List<UIComponent> s_ModalStack = new List<UIComponent>();
		private static UIDynamicPanels s_Library;
		private UIComponent m_PanelsLibraryModalEffect;

		public static UIDynamicPanels library => s_Library;

		public static UIComponent activeComponent { get; set; }

		public Camera uiCamera => GetComponent<Camera>();

		public float inputScale => Screen.height > 0 ? Screen.height / kFixedHeight : 1f;

		// The dimmed backdrop the library puts behind a modal panel; made on first use.
		public UIComponent panelsLibraryModalEffect
		{
			get
			{
				if (m_PanelsLibraryModalEffect == null)
				{
					GameObject go = new GameObject("PanelsLibraryModalEffect");
					go.transform.SetParent(transform);
					m_PanelsLibraryModalEffect = go.AddComponent<UIPanel>();
					m_PanelsLibraryModalEffect.size = GetScreenResolution();
					m_PanelsLibraryModalEffect.isVisible = false;
				}
				return m_PanelsLibraryModalEffect;
			}
		}

		protected virtual void Awake()
		{
			s_Views.Add(this);
			if (s_Library == null)
			{
				s_Library = new UIDynamicPanels();
			}
		}

		protected virtual void OnDestroy()
		{
			s_Views.Remove(this);
			if (s_Views.Count == 0)
			{
				s_Library = null;
			}
		}

		public static UIView GetAView()
		{
			for (int i = 0; i < s_Views.Count; i++)
			{
				if (s_Views[i] != null)
				{
					return s_Views[i];
				}
			}
			return null;
		}

		// Shows or hides every view at once.
		public static void Show(bool visible)
		{
			foreach (UIView view in s_Views)
			{
				if (view != null)
				{
					view.gameObject.SetActive(visible);
				}
			}
		}

		public static UIComponent Find(string name)
		{
			return Find<UIComponent>(name);
		}

		public static T Find<T>(string name) where T : UIComponent
		{
			foreach (UIView view in s_Views)
			{
				if (view != null)
				{
					T found = view.FindUIComponent<T>(name);
					if (found != null)
					{
						return found;
					}
				}
			}
			return null;
		}

		// Breadth-first over the view's tree.
		public T FindUIComponent<T>(string name) where T : UIComponent
		{
			Queue<UIComponent> queue = new Queue<UIComponent>(UIComponent.ChildrenOf(transform));
			while (queue.Count > 0)
			{
				UIComponent c = queue.Dequeue();
				T match = c as T;
				if (match != null && c.name == name)
				{
					return match;
				}
				foreach (UIComponent child in c.components)
				{
					queue.Enqueue(child);
				}
			}
			return null;
		}

		// No exception panel is built into the toolkit: a forwarded exception goes to the log.
		public static void ForwardException(Exception e)
		{
			Debug.LogException(e);
		}

		public static void PushModal(UIComponent component)
		{
			PushModal(component, null);
		}

		public static void PushModal(UIComponent component, ModalPoppedReturnCallback callback)
		{
			if (component == null)
			{
				throw new ArgumentNullException(nameof(component));
			}
			s_ModalStack.Add(component);
			s_ModalCallbacks[component] = callback;
		}

		private static readonly Dictionary<UIComponent, ModalPoppedReturnCallback> s_ModalCallbacks = new Dictionary<UIComponent, ModalPoppedReturnCallback>();

		// Pops the top modal; its callback, if any, gets 0.
		public static UIComponent PopModal()
		{
			if (s_ModalStack.Count == 0)
			{
				return null;
			}
			UIComponent component = s_ModalStack[s_ModalStack.Count - 1];
			PopModal(component, 0);
			return component;
		}

		// Takes the component off the modal stack, wherever it is, and hands the result to its callback.
		internal static void PopModal(UIComponent component, int result)
		{
			if (!s_ModalStack.Remove(component))
			{
				return;
			}
			ModalPoppedReturnCallback callback;
			if (s_ModalCallbacks.TryGetValue(component, out callback))
			{
				s_ModalCallbacks.Remove(component);
			}
			callback?.Invoke(component, result);
		}

		public static bool HasModalInput()
		{
			return s_ModalStack.Count > 0;
		}

		public static UIComponent GetModalComponent()
		{
			return s_ModalStack.Count > 0 ? s_ModalStack[s_ModalStack.Count - 1] : null;
		}

		public Vector2 GetScreenResolution()
		{
			float aspect = Screen.height > 0 ? (float)Screen.width / Screen.height : 16f / 9f;
			return new Vector2(Mathf.Round(kFixedHeight * aspect), kFixedHeight);
		}

		// World units per GUI pixel: the GUI space is two units high.
		public float PixelsToUnits()
		{
			return 2f / kFixedHeight;
		}

		// Screen pixels (y up) to GUI pixels (y down, fixed height).
		public Vector2 ScreenPointToGUI(Vector2 screenPoint)
		{
			float scale = inputScale;
			return new Vector2(screenPoint.x / scale, (Screen.height - screenPoint.y) / scale);
		}

		public Vector2 WorldPointToGUI(Camera camera, Vector3 worldPoint)
		{
			Vector3 screen = camera != null ? camera.WorldToScreenPoint(worldPoint) : worldPoint;
			return ScreenPointToGUI(new Vector2(screen.x, screen.y));
		}
	}
}
