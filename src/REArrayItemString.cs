/*
 * Edits one string element of an array field through a text field. Initialize shows the element,
 * and every submitted text is written back with SetValue.
 */
using System.Reflection;
using ColossalFramework.Globalization;
using ColossalFramework.UI;

public class REArrayItemString : REArrayItemSet
{
    public UITextField m_Input;

    protected override void OnEnable()
    {
        base.OnEnable();
        if (m_Input != null)
        {
            m_Input.eventTextSubmitted += TextSubmitted;
        }
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        if (m_Input != null)
        {
            m_Input.eventTextSubmitted -= TextSubmitted;
        }
    }

    private void TextSubmitted(UIComponent component, string value)
    {
        // No parsing is needed, so submitting empty text stores an empty string rather than null.
        SetValue(value);
    }

    protected override void Initialize(object value)
    {
        component.Disable();
        if (m_Input != null)
        {
            // A null element fails the type test and is shown as empty text.
            if (value is string)
            {
                m_Input.text = (string)value;
            }
            else
            {
                m_Input.text = (value != null) ? value.ToString() : string.Empty;
            }
        }
        component.Enable();
    }

    protected override bool Validate(object target, FieldInfo targetField, int index)
    {
        // Requires the element type to be exactly string, so arrays of other reference types are
        // rejected.
        return base.Validate(target, targetField, index) && (targetField.FieldType.GetElementType() == typeof(string));
    }
}
