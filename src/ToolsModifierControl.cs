using ColossalFramework.UI;
using UnityEngine;

/// <summary>
/// Base of the controls that work with the tools and the info views. The shared objects are
/// looked up on first use and kept.
/// </summary>
public class ToolsModifierControl : UICustomControl
{
	private static ToolController m_ToolController;

	private static ToolsModifierControl m_InfoViewsPanel;

	public static ToolController toolController
	{
		get
		{
			if (m_ToolController == null)
			{
				m_ToolController = Object.FindObjectOfType<ToolController>();
			}
			return m_ToolController;
		}
	}

	/// <summary>
	/// The info views panel, found by its component name.
	/// </summary>
	public static ToolsModifierControl infoViewsPanel
	{
		get
		{
			if (m_InfoViewsPanel == null)
			{
				UIComponent panel = UIView.Find("InfoViewsPanel");
				m_InfoViewsPanel = (panel != null) ? panel.GetComponent<ToolsModifierControl>() : null;
			}
			return m_InfoViewsPanel;
		}
	}

	public bool isVisible
	{
		get
		{
			return base.component.isVisible;
		}
	}
}
