using System.Collections.Generic;
using ColossalFramework.UI;

/// <summary>
/// A group of road editor rows under a caption button; clicking the caption folds the rows away
/// or shows them again. Rows added to be kept at the end (the add button of an array) stay below
/// the rows added after them.
/// </summary>
public class RoadEditorCollapsiblePanel : UICustomControl
{
	public UIButton m_LabelButton;

	public UIComponent m_Container;

	private readonly List<UIComponent> m_KeptAtEnd = new List<UIComponent>();

	public UIButton LabelButton
	{
		get
		{
			return m_LabelButton;
		}
	}

	public UIComponent Container
	{
		get
		{
			return m_Container;
		}
	}

	private void OnEnable()
	{
		if (m_LabelButton != null)
		{
			m_LabelButton.eventClick += OnLabelClick;
		}
	}

	private void OnDisable()
	{
		if (m_LabelButton != null)
		{
			m_LabelButton.eventClick -= OnLabelClick;
		}
	}

	private void OnLabelClick(UIComponent comp, UIMouseEventParameter p)
	{
		m_Container.isVisible = !m_Container.isVisible;
	}

	public void AddComponent(UIComponent comp, bool keepAtEnd)
	{
		m_Container.AttachUIComponent(comp.gameObject);
		m_KeptAtEnd.RemoveAll(c => c == null || c.parent != m_Container);
		if (keepAtEnd)
		{
			m_KeptAtEnd.Add(comp);
			return;
		}
		int first = -1;
		foreach (UIComponent kept in m_KeptAtEnd)
		{
			int order = kept.zOrder;
			if (first < 0 || order < first)
			{
				first = order;
			}
		}
		if (first >= 0)
		{
			comp.zOrder = first;
		}
	}
}
