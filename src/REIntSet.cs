/*
 * Binds a text box to an int, short or byte field of a target object found by reflection. The base
 * SetTarget calls Validate, which accepts only those three field types, and then calls Initialize
 * to show the label and the current value. On submit, the text is parsed as an int and clamped to
 * the field type's range and to any ValueRangeAttribute bounds. The result is written through
 * SetValue and echoed back, so the box shows the stored number rather than the typed one.
 */
using ColossalFramework.UI;
using UnityEngine;

public class REIntSet : REPropertySet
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
		// Without a ValueRangeAttribute the bounds fall back to the whole int range, so only the
		// field type's own clamp has any effect.
		ValueRangeAttribute[] array = (ValueRangeAttribute[])m_TargetField.GetCustomAttributes(typeof(ValueRangeAttribute), inherit: true);
		int num = ((array.Length > 0) ? array[0].min : int.MinValue);
		int num2 = ((array.Length > 0) ? array[0].max : int.MaxValue);
		if (m_TargetField.FieldType == typeof(int))
		{
			if (int.TryParse(value, out var result))
			{
				result = Mathf.Clamp(result, num, num2);
				SetValue(result);
				m_Input.text = result.ToString();
			}
		}
		else if (m_TargetField.FieldType == typeof(short))
		{
			if (int.TryParse(value, out var result2))
			{
				// Example: "40000" on a short field becomes 32767 here, and a ValueRange of 0 to
				// 100 then brings it to 100. Text that does not parse leaves both the field and
				// the box unchanged.
				result2 = Mathf.Clamp(result2, -32768, 32767);
				result2 = Mathf.Clamp(result2, num, num2);
				SetValue((short)result2);
				m_Input.text = result2.ToString();
			}
		}
		else if (m_TargetField.FieldType == typeof(byte) && int.TryParse(value, out var result3))
		{
			// The byte clamp comes before the cast, so "-5" stores 0 instead of wrapping around to
			// 251.
			result3 = Mathf.Clamp(result3, 0, 255);
			result3 = Mathf.Clamp(result3, num, num2);
			SetValue((byte)result3);
			m_Input.text = result3.ToString();
		}
	}

	protected override void Initialize(object target, global::System.Reflection.FieldInfo targetField, string labelText)
	{
		base.component.Disable();
		if (m_Label != null)
		{
			m_Label.text = labelText;
		}
		if (m_Input != null)
		{
			m_Input.text = targetField.GetValue(target).ToString();
		}
		base.component.Enable();
	}

	protected override bool Validate(object target, global::System.Reflection.FieldInfo targetField)
	{
		if (target != null && targetField != null)
		{
			return CheckType(targetField);
		}
		return false;
	}

	private bool CheckType(global::System.Reflection.FieldInfo targetField)
	{
		if (targetField.FieldType == typeof(int))
		{
			return true;
		}
		if (targetField.FieldType == typeof(short))
		{
			return true;
		}
		if (targetField.FieldType == typeof(byte))
		{
			return true;
		}
		return false;
	}
}
