using ColossalFramework;
using ColossalFramework.UI;
using UnityEngine;

/// <summary>
/// Base of the panels that show one selected thing of the city (InstanceID). One world info panel
/// is shown at a time: showing one hides the others. While visible the panel refreshes its
/// bindings every frame.
/// </summary>
public class WorldInfoPanel : UICustomControl
{
	protected InstanceID m_InstanceID;

	/// <summary>
	/// The world point the panel was opened at.
	/// </summary>
	protected Vector3 m_WorldMousePosition;

	/// <summary>
	/// Shows or hides the routes of the target, where the panel has the button.
	/// </summary>
	protected UIButton m_ShowHideRoutesButton;

	private bool m_ListensToVisibility;

	protected virtual void Start()
	{
		m_ShowHideRoutesButton = Find<UIButton>("ShowHideRoutesButton");
		ListenToVisibility();
	}

	// LateUpdate, so that a panel's own Update (relocating, level-up) does not hide it.
	protected virtual void LateUpdate()
	{
		if (base.component.isVisible)
		{
			UpdateBindings();
		}
	}

	/// <summary>
	/// Shows the panel of that kind (found in the panels library by its type name) for the target;
	/// the other world info panels close.
	/// </summary>
	public static void Show<T>(Vector3 worldMousePosition, InstanceID instanceID) where T : WorldInfoPanel
	{
		T panel = UIView.library.Get<T>(typeof(T).Name);
		if (panel == null)
		{
			Debug.LogWarning("World info panel not found: " + typeof(T).Name);
			return;
		}
		panel.ShowAt(worldMousePosition, instanceID);
	}

	public static void Hide<T>() where T : WorldInfoPanel
	{
		T panel = UIView.library.Get<T>(typeof(T).Name);
		if (panel != null)
		{
			panel.Hide();
		}
	}

	public static void HideAllWorldInfoPanels()
	{
		WorldInfoPanel[] panels = Object.FindObjectsOfType<WorldInfoPanel>();
		for (int i = 0; i < panels.Length; i++)
		{
			if (panels[i].component != null && panels[i].component.isVisible)
			{
				panels[i].Hide();
			}
		}
	}

	/// <summary>
	/// The target of the world info panel shown now; empty when none is shown.
	/// </summary>
	public static InstanceID GetCurrentInstanceID()
	{
		WorldInfoPanel[] panels = Object.FindObjectsOfType<WorldInfoPanel>();
		for (int i = 0; i < panels.Length; i++)
		{
			if (panels[i].component != null && panels[i].component.isVisible)
			{
				return panels[i].m_InstanceID;
			}
		}
		return InstanceID.Empty;
	}

	public void SetTarget(InstanceID id)
	{
		m_InstanceID = id;
		OnSetTarget();
		UpdateBindings();
	}

	public void Hide()
	{
		ListenToVisibility();
		if (base.component != null)
		{
			base.component.Hide();
		}
	}

	/// <summary>
	/// The close button's handler.
	/// </summary>
	public void OnCloseButton()
	{
		Hide();
	}

	/// <summary>
	/// Click on a button that carries another instance (objectUserData): the camera goes to it,
	/// and a district or an area opens its own panel.
	/// </summary>
	public void OnTargetClick(UIComponent component, UIMouseEventParameter eventParam)
	{
		if (!(component.objectUserData is InstanceID))
		{
			return;
		}
		InstanceID id = (InstanceID)component.objectUserData;
		if (id.IsEmpty)
		{
			return;
		}
		Vector3 position;
		Quaternion rotation;
		Vector3 size;
		if (!InstanceManager.GetPosition(id, out position, out rotation, out size))
		{
			position = m_WorldMousePosition;
		}
		CameraController camera = ToolsModifierControl.cameraController;
		if (camera != null)
		{
			camera.SetTarget(id, position, false);
		}
		if (id.District != 0 || id.Park != 0)
		{
			DefaultTool.OpenWorldInfoPanel(id, position);
		}
	}

	/// <summary>
	/// Whether the target still exists (a building may have been removed meanwhile).
	/// </summary>
	protected virtual bool IsValidTarget()
	{
		if (m_InstanceID.IsEmpty)
		{
			return false;
		}
		if (m_InstanceID.Type == InstanceType.Building)
		{
			Vector3 position;
			Quaternion rotation;
			Vector3 size;
			return InstanceManager.GetPosition(m_InstanceID, out position, out rotation, out size);
		}
		return true;
	}

	/// <summary>
	/// Called when the panel hides.
	/// </summary>
	protected virtual void OnHide()
	{
	}

	protected virtual void OnVisibilityChanged(UIComponent component, bool isVisible)
	{
		if (!isVisible)
		{
			OnHide();
		}
	}

	/// <summary>
	/// Called when the target changes, for what does not change while it is shown.
	/// </summary>
	protected virtual void OnSetTarget()
	{
	}

	/// <summary>
	/// Refreshes what changes while the target is shown.
	/// </summary>
	protected virtual void UpdateBindings()
	{
	}

	/// <summary>
	/// Cuts the button's text (ending it with "...") until it fits in the button's parent.
	/// </summary>
	protected void ShortenTextToFitParent(UIButton button)
	{
		UIComponent parent = button.parent;
		if (parent == null || string.IsNullOrEmpty(button.text))
		{
			return;
		}
		float room = parent.width - button.relativePosition.x;
		using (UIFontRenderer renderer = button.ObtainRenderer())
		{
			if (renderer == null || renderer.MeasureString(button.text).x <= room)
			{
				return;
			}
			string text = button.text;
			while (text.Length > 0 && renderer.MeasureString(text + "...").x > room)
			{
				text = text.Substring(0, text.Length - 1);
			}
			button.text = text + "...";
		}
	}

	private void ShowAt(Vector3 worldMousePosition, InstanceID instanceID)
	{
		ListenToVisibility();
		WorldInfoPanel[] panels = Object.FindObjectsOfType<WorldInfoPanel>();
		for (int i = 0; i < panels.Length; i++)
		{
			if (panels[i] != this && panels[i].component != null && panels[i].component.isVisible)
			{
				panels[i].Hide();
			}
		}
		m_WorldMousePosition = worldMousePosition;
		SetTarget(instanceID);
		base.component.Show(true);
	}

	private void ListenToVisibility()
	{
		if (!m_ListensToVisibility && base.component != null)
		{
			m_ListensToVisibility = true;
			base.component.eventVisibilityChanged += OnVisibilityChanged;
		}
	}
}
