/*
 * Lets the user pick a prefab reference for one field of a target object, or for one slot of an
 * array field, through the SelectReference panel. Initialize stores the target, field, filter,
 * optional AI type and array index, then shows the current reference's name on the select button.
 * With the LaneProps filter it works instead on four fixed fields of the target. A picked prop or
 * tree goes into m_prop or m_tree, and the other three fields are cleared. Selecting and deleting
 * both update the button text and raise EventReferenceSelected.
 */
using System;
using System.Reflection;
using ColossalFramework.UI;
using UnityEngine;

public class RERefSet : UICustomControl
{
	public delegate void ReferenceSelectedHandler();

	private static readonly string kPropField = "m_prop";

	private static readonly string kTreeField = "m_tree";

	private static readonly string kFinalPropField = "m_finalProp";

	private static readonly string kFinalTreeField = "m_finalTree";

	public UILabel m_Label;

	public UIButton m_SelectButton;

	public UIButton m_DeteleButton;

	private FieldInfo m_Field;

	private object m_Target;

	private AssetImporterAssetTemplate.Filter m_Filter;

	/// <summary>
	/// This is the slot read and written when m_Field is an array. It is ignored for other fields.
	/// </summary>
	private int m_Index;

	private Type m_FilterAI;

	public event ReferenceSelectedHandler EventReferenceSelected;

	private void OnEnable()
	{
		if (m_SelectButton != null)
		{
			m_SelectButton.eventClick += SelectReference;
		}
		if (m_DeteleButton != null)
		{
			m_DeteleButton.eventClick += OnDeleteReference;
		}
	}

	private void OnDisable()
	{
		if (m_SelectButton != null)
		{
			m_SelectButton.eventClick -= SelectReference;
		}
		if (m_DeteleButton != null)
		{
			m_DeteleButton.eventClick -= OnDeleteReference;
		}
	}

	private void OnDeleteReference(UIComponent comp, UIMouseEventParameter param)
	{
		if (m_Filter == AssetImporterAssetTemplate.Filter.LaneProps)
		{
			// All four lane-prop fields are nulled, so neither a prop nor a tree reference
			// remains.
			m_Target.GetType().GetField(kPropField).SetValue(m_Target, null);
			m_Target.GetType().GetField(kTreeField).SetValue(m_Target, null);
			m_Target.GetType().GetField(kFinalPropField).SetValue(m_Target, null);
			m_Target.GetType().GetField(kFinalTreeField).SetValue(m_Target, null);
		}
		else
		{
			SetValue(null);
		}
		RefreshText();
		if (this.EventReferenceSelected != null)
		{
			this.EventReferenceSelected();
		}
	}

	public void Initialize(string label, object target, FieldInfo field, AssetImporterAssetTemplate.Filter filter, Type filterAI = null, int index = 0)
	{
		if (m_Label != null)
		{
			m_Label.text = label;
		}
		m_Target = target;
		m_Field = field;
		m_Filter = filter;
		m_FilterAI = filterAI;
		m_Index = index;
		RefreshText();
	}

	private void RefreshText()
	{
		if (m_Filter == AssetImporterAssetTemplate.Filter.LaneProps)
		{
			object value = m_Target.GetType().GetField(kPropField).GetValue(m_Target);
			if (value != null)
			{
				// The button shows the prop's name first, then the tree's name, and "New prop"
				// when both are empty.
				m_SelectButton.text = ((UnityEngine.Object)value).name;
				return;
			}
			value = m_Target.GetType().GetField(kTreeField).GetValue(m_Target);
			if (value != null)
			{
				m_SelectButton.text = ((UnityEngine.Object)value).name;
				return;
			}
			m_SelectButton.text = "New prop";
		}
		else
		{
			object value2 = GetValue();
			if (value2 != null)
			{
				m_SelectButton.text = ((UnityEngine.Object)value2).name;
			}
			else
			{
				m_SelectButton.text = "New object";
			}
		}
	}

	private void SelectReference(UIComponent c = null, UIMouseEventParameter e = null)
	{
		AssetImporterAssetTemplate refSelectPanel = GetRefSelectPanel();
		// The panel is reset, refiltered and given this control's callback each time, so the next
		// selection is delivered here.
		refSelectPanel.Reset();
		refSelectPanel.RefreshWithFilter(m_Filter, m_FilterAI);
		refSelectPanel.ReferenceCallback = OnReferenceSelected;
		refSelectPanel.component.Show();
		refSelectPanel.component.BringToFront();
	}

	private void OnReferenceSelected(PrefabInfo info)
	{
		GetRefSelectPanel().component.Hide();
		// Cancelling or picking nothing only hides the panel. The field stays unchanged and no
		// event is raised.
		if (!(info != null))
		{
			return;
		}
		if (m_Filter == AssetImporterAssetTemplate.Filter.LaneProps)
		{
			// Under LaneProps, a PrefabInfo that is neither a prop nor a tree changes no field,
			// but the button text and the event still follow.
			if (info is PropInfo)
			{
				m_Target.GetType().GetField(kPropField).SetValue(m_Target, info);
				m_Target.GetType().GetField(kTreeField).SetValue(m_Target, null);
				m_Target.GetType().GetField(kFinalPropField).SetValue(m_Target, null);
				m_Target.GetType().GetField(kFinalTreeField).SetValue(m_Target, null);
			}
			else if (info is TreeInfo)
			{
				m_Target.GetType().GetField(kPropField).SetValue(m_Target, null);
				m_Target.GetType().GetField(kTreeField).SetValue(m_Target, info);
				m_Target.GetType().GetField(kFinalPropField).SetValue(m_Target, null);
				m_Target.GetType().GetField(kFinalTreeField).SetValue(m_Target, null);
			}
		}
		else
		{
			SetValue(info);
		}
		m_SelectButton.text = info.name;
		if (this.EventReferenceSelected != null)
		{
			this.EventReferenceSelected();
		}
	}

	private void SetValue(object value)
	{
		// Writes into the existing array at m_Index without replacing the array. An index outside
		// the array throws.
		if (m_Field.FieldType.IsArray)
		{
			((Array)m_Field.GetValue(m_Target)).SetValue(value, m_Index);
		}
		else
		{
			m_Field.SetValue(m_Target, value);
		}
	}

	private object GetValue()
	{
		if (m_Field.FieldType.IsArray)
		{
			return ((Array)m_Field.GetValue(m_Target)).GetValue(m_Index);
		}
		return m_Field.GetValue(m_Target);
	}

	private AssetImporterAssetTemplate GetRefSelectPanel()
	{
		UIComponent uIComponent = UIView.Find("SelectReference");
		if (!(uIComponent != null))
		{
			return null;
		}
		return uIComponent.GetComponent<AssetImporterAssetTemplate>();
	}
}
