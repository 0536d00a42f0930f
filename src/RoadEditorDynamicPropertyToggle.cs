/*
 * Shows one element of an array field as a row whose caption is rebuilt from the element, its
 * owner object and the field. Each of the three setters calls Refresh, so setting them in any
 * order leaves the caption current once all are set. Clicks are only passed on as EventToggle or
 * EventDelete with this row, and the listener decides what opening or removing means. ToggleColor
 * tints the button to mark the selected row.
 */
using System;
using System.Reflection;
using ColossalFramework.UI;
using UnityEngine;

/// <summary>
/// One row for an element of an array field (a lane, segment, node or lane prop): its button opens
/// the element in the nested panel, its delete button asks for the element's removal. The caption
/// names the element and its place in the array.
/// </summary>
public class RoadEditorDynamicPropertyToggle : UICustomControl
{
	public delegate void ToggleHandler(RoadEditorDynamicPropertyToggle toggle);

	private static readonly Color32 kNormalColor = new Color32(255, 255, 255, 255);

	private static readonly Color32 kSelectedColor = new Color32(120, 190, 255, 255);

	public UIButton m_ToggleButton;

	public UIButton m_DeleteButton;

	private object m_TargetElement;

	private object m_TargetObject;

	private FieldInfo m_Field;

	public event ToggleHandler EventToggle;

	public event ToggleHandler EventDelete;

	public object targetElement
	{
		get
		{
			return m_TargetElement;
		}
		set
		{
			// Until the owner and field are also set, Refresh gives a caption without the array
			// number.
			m_TargetElement = value;
			Refresh();
		}
	}

	public object targetObject
	{
		get
		{
			return m_TargetObject;
		}
		set
		{
			m_TargetObject = value;
			Refresh();
		}
	}

	public FieldInfo field
	{
		get
		{
			return m_Field;
		}
		set
		{
			m_Field = value;
			Refresh();
		}
	}

	private void OnEnable()
	{
		if (m_ToggleButton != null)
		{
			m_ToggleButton.eventClick += OnToggleClick;
		}
		if (m_DeleteButton != null)
		{
			m_DeleteButton.eventClick += OnDeleteClick;
		}
	}

	private void OnDisable()
	{
		if (m_ToggleButton != null)
		{
			m_ToggleButton.eventClick -= OnToggleClick;
		}
		if (m_DeleteButton != null)
		{
			m_DeleteButton.eventClick -= OnDeleteClick;
		}
	}

	private void OnToggleClick(UIComponent comp, UIMouseEventParameter p)
	{
		if (EventToggle != null)
		{
			EventToggle(this);
		}
	}

	private void OnDeleteClick(UIComponent comp, UIMouseEventParameter p)
	{
		if (EventDelete != null)
		{
			EventDelete(this);
		}
	}

	public void ToggleColor(bool selected)
	{
		if (m_ToggleButton != null)
		{
			m_ToggleButton.color = selected ? kSelectedColor : kNormalColor;
		}
	}

	public void Refresh()
	{
		// Without a button or an element, the caption keeps its old text.
		if (m_ToggleButton == null || m_TargetElement == null)
		{
			return;
		}
		string text = Describe(m_TargetElement);
		// The field is read again on each refresh, so the number follows the array's current
		// order. If the element isn't found, or the field or owner is missing, the caption has no
		// number.
		Array array = (m_Field != null && m_TargetObject != null) ? m_Field.GetValue(m_TargetObject) as Array : null;
		int index = (array != null) ? Array.IndexOf(array, m_TargetElement) : -1;
		if (index >= 0)
		{
			// An element at index 2 gets the caption "#3 " followed by its description.
			text = "#" + (index + 1) + " " + text;
		}
		m_ToggleButton.text = text;
	}

	private static string Describe(object element)
	{
		if (element is NetInfo.Lane lane)
		{
			return lane.m_laneType + " lane at " + lane.m_position;
		}
		if (element is NetInfo.Segment || element is NetInfo.Node)
		{
			return AssetEditorRoadUtils.GetMeshName(element);
		}
		if (element is NetLaneProps.Prop prop)
		{
			if (prop.m_prop != null)
			{
				return prop.m_prop.name;
			}
			if (prop.m_tree != null)
			{
				return prop.m_tree.name;
			}
			// A prop that has neither a prop nor a tree set yet.
			return "New prop";
		}
		// Any other element type is named by its type name.
		return element.GetType().Name;
	}
}
