using System.Reflection;
using ColossalFramework.UI;

/// <summary>
/// The button under an array group of the road editor: a click appends a new element to the array
/// field of the target and reports the element and its index.
/// </summary>
public class RoadEditorAddButton : UICustomControl
{
	public delegate void ObjectAddedHandler(RoadEditorAddButton button, object obj, int index);

	private object m_Target;

	private FieldInfo m_Field;

	public event ObjectAddedHandler EventObjectAdded;

	public object target
	{
		get
		{
			return m_Target;
		}
		set
		{
			m_Target = value;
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
		}
	}

	private void OnEnable()
	{
		if (component != null)
		{
			component.eventClick += OnClick;
		}
	}

	private void OnDisable()
	{
		if (component != null)
		{
			component.eventClick -= OnClick;
		}
	}

	private void OnClick(UIComponent comp, UIMouseEventParameter p)
	{
		if (m_Target == null || m_Field == null)
		{
			return;
		}
		int index;
		object obj = AssetEditorRoadUtils.AddArrayElement(m_Target, m_Field, out index);
		if (index >= 0 && EventObjectAdded != null)
		{
			EventObjectAdded(this, obj, index);
		}
	}
}
