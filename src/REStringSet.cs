/*
 * Binds a text box to a string field of a target object. Validate accepts only string-typed
 * fields, and Initialize shows the label and the current text. Each submitted text is passed
 * straight to SetValue without trimming or checking.
 */
using System.Reflection;
using ColossalFramework.UI;

public class REStringSet : REPropertySet
{
	public UILabel m_Label;

	public UITextField m_Input;

	private void OnEnable()
	{
		if (m_Input != null)
		{
			m_Input.eventTextSubmitted += TextSubmitted;
		}
	}

	private void OnDisable()
	{
		if (m_Input != null)
		{
			m_Input.eventTextSubmitted -= TextSubmitted;
		}
	}

	private void TextSubmitted(UIComponent component, string value)
	{
		// SetValue compares by reference, so resubmitting the same text can still write the field
		// and raise EventPropertyChanged.
		SetValue(value);
	}

	protected override void Initialize(object target, FieldInfo targetField, string labelText)
	{
		base.component.Disable();
		if (m_Label != null)
		{
			m_Label.text = labelText;
		}
		if (m_Input != null)
		{
			object value = targetField.GetValue(target);
			if (value is string)
			{
				m_Input.text = (string)value;
			}
			else
			{
				// Validate only allows string fields, so this branch runs only for a null value,
				// and then the box is left empty.
				m_Input.text = string.Empty;
			}
		}
		base.component.Enable();
	}

	protected override bool Validate(object target, FieldInfo targetField)
	{
		if (target != null && targetField != null && targetField.FieldType == typeof(string))
		{
			return true;
		}
		return false;
	}
}
