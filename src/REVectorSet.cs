/*
 * Edits a Vector3 field reached by reflection through three text boxes, using the locale's number
 * format. Initialize fills the boxes from the field's current value. A submit in any box parses
 * all three and stores a new vector through SetValue. Handlers are added on enable and removed on
 * disable, so a disabled row ignores submits.
 */
using System.Globalization;
using System.Reflection;
using ColossalFramework.Globalization;
using ColossalFramework.UI;
using UnityEngine;

/// <summary>
/// Property row for a single Vector3 field, one text box per axis, parsed and shown with the
/// game's locale culture.
/// </summary>
public class REVectorSet : REPropertySet
{
	public UILabel m_Label;

	public UITextField m_X;

	public UITextField m_Y;

	public UITextField m_Z;

	private void OnEnable()
	{
		if (m_X != null)
		{
			m_X.eventTextSubmitted += TextSubmitted;
		}
		if (m_Y != null)
		{
			m_Y.eventTextSubmitted += TextSubmitted;
		}
		if (m_Z != null)
		{
			m_Z.eventTextSubmitted += TextSubmitted;
		}
	}

	private void OnDisable()
	{
		if (m_X != null)
		{
			m_X.eventTextSubmitted -= TextSubmitted;
		}
		if (m_Y != null)
		{
			m_Y.eventTextSubmitted -= TextSubmitted;
		}
		if (m_Z != null)
		{
			m_Z.eventTextSubmitted -= TextSubmitted;
		}
	}

	private void TextSubmitted(UIComponent component, string value)
	{
		// All three boxes must parse; one bad box leaves the stored vector as it was.
		float x, y, z;
		if (Parse(m_X, out x) && Parse(m_Y, out y) && Parse(m_Z, out z))
		{
			SetValue(new Vector3(x, y, z));
		}
	}

	private static bool Parse(UITextField field, out float value)
	{
		// The out value is set first because TryParse is skipped when the box is null.
		value = 0f;
		// Text is parsed with the locale's culture. With a comma-decimal culture, "1,5" gives 1.5
		// and "1.5" is rejected.
		return field != null && float.TryParse(field.text, NumberStyles.Float, LocaleManager.cultureInfo, out value);
	}

	protected override void Initialize(object target, FieldInfo targetField, string labelText)
	{
		component.Disable();
		if (m_Label != null)
		{
			m_Label.text = labelText;
		}
		// This unboxing cast throws unless the field holds a Vector3, which is the case Validate
		// accepts.
		Vector3 vector = (Vector3)targetField.GetValue(target);
		NumberFormatInfo format = LocaleManager.cultureInfo.NumberFormat;
		if (m_X != null)
		{
			m_X.text = vector.x.ToString(format);
		}
		if (m_Y != null)
		{
			m_Y.text = vector.y.ToString(format);
		}
		if (m_Z != null)
		{
			m_Z.text = vector.z.ToString(format);
		}
		component.Enable();
	}

	protected override bool Validate(object target, FieldInfo targetField)
	{
		// Only a non-null target whose field is of type Vector3 is accepted.
		return target != null && targetField != null && targetField.FieldType == typeof(Vector3);
	}
}
