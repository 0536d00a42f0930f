// Stand-in for the UI toolkit's base component: a node of the component tree, kept on the engine's GameObjects (nothing draws).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ColossalFramework.UI
{
	public class UIComponent : MonoBehaviour
	{
		protected int m_ZOrder = -1;
		[SerializeField] protected Vector2 m_Size;
		protected Vector3 m_RelativePosition;
		protected bool m_IsVisible = true;
		protected bool m_IsEnabled = true;
		protected bool m_IsInteractive = true;
		protected Color32 m_Color = new Color32(255, 255, 255, 255);
		protected float m_Opacity = 1f;
		protected string m_Tooltip;
		protected string m_TooltipLocaleID;
		protected UIComponent m_TooltipBox;
		protected UITextureAtlas m_Atlas;
		protected UIPivotPoint m_Pivot;
		protected UIAnchorStyle m_Anchor = UIAnchorStyle.Top | UIAnchorStyle.Left;
		protected string m_CachedName;

		public event MouseEventHandler eventClick;
		public event MouseEventHandler eventMouseDown;
		/// <summary>
		/// This stub never raises eventMouseEnter, eventMouseLeave or eventKeyDown, while the
		/// framework raises them from mouse and keyboard input.
		/// </summary>
		public event MouseEventHandler eventMouseEnter;
		public event MouseEventHandler eventMouseLeave;
		public event MouseEventHandler eventMouseWheel;
		public event FocusEventHandler eventGotFocus;
		public event KeyPressHandler eventKeyDown;
		public event PropertyChangedEventHandler<bool> eventVisibilityChanged;
		public event PropertyChangedEventHandler<Vector2> eventSizeChanged;
		// The relative position, as x and y, after a move.
		public event PropertyChangedEventHandler<Vector2> eventPositionChanged;
		public event PropertyChangedEventHandler<int> eventZOrderChanged;
		// Raised by the controls that hold a selection (tab strip, tab container, list box, drop-down).
		public event PropertyChangedEventHandler<int> eventSelectedIndexChanged;
		// Raised while the pointer rests on the component with its tooltip shown; no pointer exists here.
		public event MouseEventHandler eventTooltipHover;

		public object objectUserData { get; set; }

		public string stringUserData { get; set; }

		public Vector2 arbitraryPivotOffset { get; set; }

		public bool playAudioEvents { get; set; }

		public bool clipChildren { get; set; }

		public UITooltipAnchor tooltipAnchor { get; set; }

		public RectOffset padding { get; set; } = new RectOffset();

		// Nothing tracks a pointer here, so no component ever has the mouse over it.
		public bool containsMouse => false;

		public UIComponent parent
		{
			get
			{
				Transform p = transform.parent;
				return p != null ? p.GetComponent<UIComponent>() : null;
			}
		}

		// The children are the UI components on the child GameObjects, ordered by zOrder.
		public IList<UIComponent> components => ChildrenOf(transform);

		public int childCount => components.Count;

		internal static List<UIComponent> ChildrenOf(Transform t)
		{
			List<UIComponent> list = new List<UIComponent>();
			for (int i = 0; i < t.childCount; i++)
			{
				UIComponent c = t.GetChild(i).GetComponent<UIComponent>();
				if (c != null)
				{
					list.Add(c);
				}
			}
			// Stable: equal orders keep their sibling order.
			List<UIComponent> sorted = new List<UIComponent>(list.Count);
			foreach (UIComponent c in list)
			{
				int at = sorted.Count;
				while (at > 0 && sorted[at - 1].m_ZOrder > c.m_ZOrder)
				{
					at--;
				}
				sorted.Insert(at, c);
			}
			return sorted;
		}

		internal static void Renumber(List<UIComponent> siblings)
		{
			for (int i = 0; i < siblings.Count; i++)
			{
				siblings[i].SetZOrderValue(i);
			}
		}

		public string cachedName
		{
			get { return m_CachedName ?? name; }
			set { m_CachedName = value; }
		}

		public bool isVisibleSelf => m_IsVisible;

		public bool isVisible
		{
			get { return m_IsVisible && (parent == null || parent.isVisible); }
			set
			{
				if (value == m_IsVisible)
				{
					return;
				}
				m_IsVisible = value;
				if (!value && hasFocus)
				{
					Unfocus();
				}
				OnVisibilityChanged();
			}
		}

		public bool isEnabled
		{
			get { return m_IsEnabled && (parent == null || parent.isEnabled); }
			set
			{
				if (value == m_IsEnabled)
				{
					return;
				}
				m_IsEnabled = value;
				if (!value && hasFocus)
				{
					Unfocus();
				}
				OnIsEnabledChanged();
			}
		}

		/// <summary>
		/// In this stub the flag is only stored and nothing checks it, so SimulateClick still
		/// reaches a non-interactive component; in the framework a non-interactive component takes
		/// no mouse input.
		/// </summary>
		public bool isInteractive
		{
			get { return m_IsInteractive; }
			set { m_IsInteractive = value; }
		}

		private bool hasFocus => UIView.activeComponent == this;

		public Vector2 size
		{
			get { return m_Size; }
			set
			{
				value = new Vector2(Mathf.Max(0f, value.x), Mathf.Max(0f, value.y));
				if (value == m_Size)
				{
					return;
				}
				m_Size = value;
				OnSizeChanged();
			}
		}

		public float width
		{
			get { return m_Size.x; }
			set { size = new Vector2(value, m_Size.y); }
		}

		public float height
		{
			get { return m_Size.y; }
			set { size = new Vector2(m_Size.x, value); }
		}

		// Position in pixels from the parent's top-left corner, y growing downwards.
		public Vector3 relativePosition
		{
			get { return m_RelativePosition; }
			set { SetRelativePosition(value); }
		}

		// The relative position with y growing upwards, as a transform's.
		public Vector3 position
		{
			get { return new Vector3(m_RelativePosition.x, -m_RelativePosition.y, m_RelativePosition.z); }
			set { SetRelativePosition(new Vector3(value.x, -value.y, value.z)); }
		}

		public Vector3 transformPosition
		{
			get { return transform.position; }
			set { transform.position = value; }
		}

		// Position in pixels from the view's top-left corner.
		public Vector3 absolutePosition
		{
			get
			{
				UIComponent p = parent;
				return p != null ? p.absolutePosition + m_RelativePosition : m_RelativePosition;
			}
			set
			{
				UIComponent p = parent;
				SetRelativePosition(p != null ? value - p.absolutePosition : value);
			}
		}

		public Color32 color
		{
			get { return m_Color; }
			set { m_Color = value; }
		}

		public float opacity
		{
			get { return m_Opacity; }
			set { m_Opacity = Mathf.Clamp01(value); }
		}

		public UIPivotPoint pivot
		{
			get { return m_Pivot; }
			set { m_Pivot = value; }
		}

		public UIAnchorStyle anchor
		{
			get { return m_Anchor; }
			set { m_Anchor = value; }
		}

		public UITextureAtlas atlas
		{
			get
			{
				UIComponent p = parent;
				return m_Atlas ?? (p != null ? p.atlas : null);
			}
			set { m_Atlas = value; }
		}

		public string tooltip
		{
			get { return m_Tooltip; }
			set { m_Tooltip = value; }
		}

		public string tooltipLocaleID
		{
			get { return m_TooltipLocaleID; }
			set
			{
				m_TooltipLocaleID = value;
				m_Tooltip = string.IsNullOrEmpty(value) ? null : ColossalFramework.Globalization.Locale.Get(value);
			}
		}

		public UIComponent tooltipBox
		{
			get { return m_TooltipBox; }
			set { m_TooltipBox = value; }
		}

		// Index among the parent's children (or among the view's top-level components); higher is in front.
		public int zOrder
		{
			get { return Siblings().IndexOf(this); }
			set
			{
				List<UIComponent> siblings = Siblings();
				if (!siblings.Remove(this))
				{
					return;
				}
				siblings.Insert(Mathf.Clamp(value, 0, siblings.Count), this);
				Renumber(siblings);
			}
		}

		public int forceZOrder
		{
			set { zOrder = value; }
		}

		private List<UIComponent> Siblings()
		{
			Transform p = transform.parent;
			return p != null ? ChildrenOf(p) : new List<UIComponent> { this };
		}

		public UIView GetUIView()
		{
			Transform t = transform;
			while (t != null)
			{
				UIView view = t.GetComponent<UIView>();
				if (view != null)
				{
					return view;
				}
				t = t.parent;
			}
			return null;
		}

		public void Show()
		{
			isVisible = true;
		}

		public void Show(bool bringToFront)
		{
			isVisible = true;
			if (bringToFront)
			{
				BringToFront();
			}
		}

		public void Hide()
		{
			isVisible = false;
		}

		public void Enable()
		{
			isEnabled = true;
		}

		public void Disable()
		{
			isEnabled = false;
		}

		public void BringToFront()
		{
			zOrder = int.MaxValue;
		}

		// Puts a child at that place among the children (clamped); callers reach it by reflection.
		private void SetComponentIndex(UIComponent child, int index)
		{
			if (child != null && child.transform.parent == transform)
			{
				child.zOrder = index;
			}
		}

		public void Focus()
		{
			if (!isEnabled || !isVisible)
			{
				return;
			}
			UIComponent previous = UIView.activeComponent;
			if (previous == this)
			{
				return;
			}
			UIView.activeComponent = this;
			if (previous != null)
			{
				previous.OnLostFocus(new UIFocusEventParameter(previous, this, previous));
			}
			OnGotFocus(new UIFocusEventParameter(this, this, previous));
		}

		public void Unfocus()
		{
			if (UIView.activeComponent != this)
			{
				return;
			}
			UIView.activeComponent = null;
			OnLostFocus(new UIFocusEventParameter(this, null, this));
		}

		public void RefreshTooltip()
		{
			if (m_TooltipBox != null && !string.IsNullOrEmpty(m_Tooltip))
			{
				UITextComponent text = m_TooltipBox as UITextComponent;
				if (text != null)
				{
					text.text = m_Tooltip;
				}
			}
		}

		// Fires the click as a press on the component would: only an enabled component takes it.
		public void SimulateClick()
		{
			if (!isEnabled)
			{
				return;
			}
			eventMouseDown?.Invoke(this, new UIMouseEventParameter(this));
			UIMouseEventParameter p = new UIMouseEventParameter(this);
			OnClick(p);
			// The click goes up to the parents' click handlers, with this component as its source.
			for (UIComponent c = parent; c != null && !p.used; c = c.parent)
			{
				c.eventClick?.Invoke(c, p);
			}
		}

		public T AddUIComponent<T>() where T : UIComponent
		{
			return (T)AddUIComponent(typeof(T));
		}

		public UIComponent AddUIComponent(Type type)
		{
			GameObject go = new GameObject(type.Name);
			go.transform.SetParent(transform);
			UIComponent child = (UIComponent)go.AddComponent(type);
			AttachChild(child);
			return child;
		}

		public UIComponent AttachUIComponent(GameObject go)
		{
			UIComponent child = go.GetComponent<UIComponent>();
			if (child == null)
			{
				return null;
			}
			go.transform.SetParent(transform);
			AttachChild(child);
			return child;
		}

		public void RemoveUIComponent(UIComponent child)
		{
			if (child == null || child.transform.parent != transform)
			{
				return;
			}
			child.transform.SetParent(null);
		}

		// A new child goes in front of its siblings.
		private void AttachChild(UIComponent child)
		{
			int front = -1;
			foreach (UIComponent c in components)
			{
				if (c != child)
				{
					front = Mathf.Max(front, c.m_ZOrder);
				}
			}
			child.SetZOrderValue(front + 1);
			OnComponentAdded(child);
		}

		protected virtual void OnComponentAdded(UIComponent child)
		{
		}

		// Breadth-first over the whole subtree, so the nearest component of that name wins.
		public T Find<T>(string searchName) where T : UIComponent
		{
			Queue<UIComponent> queue = new Queue<UIComponent>(components);
			while (queue.Count > 0)
			{
				UIComponent c = queue.Dequeue();
				if (c == null)
				{
					continue;
				}
				T match = c as T;
				if (match != null && c.name == searchName)
				{
					return match;
				}
				foreach (UIComponent grandChild in c.components)
				{
					queue.Enqueue(grandChild);
				}
			}
			return null;
		}

		public UIComponent Find(string searchName)
		{
			return Find<UIComponent>(searchName);
		}

		public void FitChildren()
		{
			FitChildrenHorizontally();
			FitChildrenVertically();
		}

		public void CenterToParent()
		{
			UIComponent p = parent;
			UIView view = GetUIView();
			Vector2 area = p != null ? p.size : (view != null ? view.GetScreenResolution() : new Vector2(Screen.width, Screen.height));
			relativePosition = new Vector3(Mathf.Round((area.x - width) * 0.5f), Mathf.Round((area.y - height) * 0.5f), m_RelativePosition.z);
		}

		public void FitChildrenHorizontally()
		{
			FitChildrenHorizontally(0f);
		}

		public void FitChildrenHorizontally(float padding)
		{
			float right = 0f;
			foreach (UIComponent c in components)
			{
				if (c != null && c.isVisibleSelf)
				{
					right = Mathf.Max(right, c.relativePosition.x + c.width);
				}
			}
			width = right + padding;
		}

		public void FitChildrenVertically()
		{
			FitChildrenVertically(0f);
		}

		public void FitChildrenVertically(float padding)
		{
			float bottom = 0f;
			foreach (UIComponent c in components)
			{
				if (c != null && c.isVisibleSelf)
				{
					bottom = Mathf.Max(bottom, c.relativePosition.y + c.height);
				}
			}
			height = bottom + padding;
		}

		// The ray comes from the view's camera through a screen point; the component is hit when that
		// point falls inside its rectangle (screen y grows upwards, the view's downwards).
		public bool Raycast(Ray ray)
		{
			if (!isVisible)
			{
				return false;
			}
			UIView view = GetUIView();
			Vector2 origin = new Vector2(ray.origin.x, ray.origin.y);
			Vector2 gui = view != null ? view.ScreenPointToGUI(origin) : new Vector2(origin.x, Screen.height - origin.y);
			Vector3 p = absolutePosition;
			float x = gui.x;
			float y = gui.y;
			return x >= p.x && x <= p.x + m_Size.x && y >= p.y && y <= p.y + m_Size.y;
		}

		private void SetRelativePosition(Vector3 value)
		{
			if (value == m_RelativePosition)
			{
				return;
			}
			m_RelativePosition = value;
			eventPositionChanged?.Invoke(this, new Vector2(value.x, value.y));
		}

		private void SetZOrderValue(int value)
		{
			if (value == m_ZOrder)
			{
				return;
			}
			m_ZOrder = value;
			eventZOrderChanged?.Invoke(this, value);
		}

		protected virtual void OnClick(UIMouseEventParameter p)
		{
			eventClick?.Invoke(this, p);
		}

		protected void OnSelectedIndexChanged(int index)
		{
			eventSelectedIndexChanged?.Invoke(this, index);
		}

		protected virtual void OnVisibilityChanged()
		{
			eventVisibilityChanged?.Invoke(this, m_IsVisible);
		}

		protected virtual void OnIsEnabledChanged()
		{
		}

		protected virtual void OnSizeChanged()
		{
			eventSizeChanged?.Invoke(this, m_Size);
		}

		protected virtual void OnGotFocus(UIFocusEventParameter p)
		{
			eventGotFocus?.Invoke(this, p);
		}

		protected virtual void OnLostFocus(UIFocusEventParameter p)
		{
		}

		protected virtual void OnMouseWheel(UIMouseEventParameter p)
		{
			eventMouseWheel?.Invoke(this, p);
		}

		protected virtual void OnDestroy()
		{
			if (UIView.activeComponent == this)
			{
				UIView.activeComponent = null;
			}
		}
	}
}
