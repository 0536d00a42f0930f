/*
 * Base for controls that edit one field of a target object through reflection. SetTarget keeps the
 * target only if the subclass's Validate accepts it; the base Validate rejects everything. It then
 * takes the label from the field's CustomizablePropertyAttribute and calls Initialize. SetValue,
 * AddToArray and OnPropertyChanged each raise EventPropertyChanged for listeners.
 */
using System.Reflection;
using ColossalFramework.UI;

public class REPropertySet : UICustomControl
{
	public delegate void PropertyChangedHandler();

	protected object m_Target;

	protected FieldInfo m_TargetField;

	public event PropertyChangedHandler EventPropertyChanged;

	public void SetTarget(object target, FieldInfo targetField)
	{
		if (Validate(target, targetField))
		{
			m_Target = target;
			m_TargetField = targetField;
			string labelText = string.Empty;
			CustomizablePropertyAttribute[] array = ((targetField != null) ? ((CustomizablePropertyAttribute[])targetField.GetCustomAttributes(typeof(CustomizablePropertyAttribute), inherit: true)) : new CustomizablePropertyAttribute[0]);
			// A field without the attribute is still accepted, but its label shows an error text.
			labelText = ((array.Length > 0) ? array[0].name : "Error: property not supported");
			Initialize(target, targetField, labelText);
		}
	}

	protected virtual void Initialize(object target, FieldInfo targetField, string labelText)
	{
	}

	protected virtual bool Validate(object target, FieldInfo targetField)
	{
		return false;
	}

	protected void SetValue(object value)
	{
		// The objects are compared by reference. A boxed int read from the field never equals a
		// newly boxed value, so value-type writes always go through and raise the event.
		if (m_Target != null && m_TargetField != null && m_TargetField.GetValue(m_Target) != value)
		{
			m_TargetField.SetValue(m_Target, value);
			if (this.EventPropertyChanged != null)
			{
				this.EventPropertyChanged();
			}
		}
	}

	protected void AddToArray(object value)
	{
		if (m_Target != null && m_TargetField != null && m_TargetField.FieldType.IsArray)
		{
			AssetEditorRoadUtils.AddArrayElement(m_Target, m_TargetField, out var _, value);
			if (this.EventPropertyChanged != null)
			{
				this.EventPropertyChanged();
			}
		}
	}

	protected void OnPropertyChanged()
	{
		if (this.EventPropertyChanged != null)
		{
			this.EventPropertyChanged();
		}
	}
}
