/*
 * Edits a single bool field of an object with a labelled checkbox. Initialize sets the label and
 * copies the field's value into the checkbox, and each check change passes the new state to
 * SetValue.
 */
using System.Reflection;
using ColossalFramework.Globalization;
using ColossalFramework.UI;

public class REBoolSet : REPropertySet
{
    public UILabel m_Label;

    public UICheckBox m_Input;

    private void OnEnable()
    {
        if (m_Input != null)
        {
            m_Input.eventCheckChanged += CheckChanged;
        }
    }

    private void OnDisable()
    {
        if (m_Input != null)
        {
            m_Input.eventCheckChanged -= CheckChanged;
        }
    }

    private void CheckChanged(UIComponent component, bool value)
    {
        SetValue(value);
    }

    protected override void Initialize(object target, FieldInfo targetField, string labelText)
    {
        component.Disable();
        if (m_Label != null)
        {
            m_Label.text = labelText;
        }
        if (m_Input != null)
        {
            // Validate accepts only fields whose type is exactly bool, for which this unboxing
            // cast holds.
            m_Input.isChecked = (bool)targetField.GetValue(target);
        }
        component.Enable();
    }

    protected override bool Validate(object target, FieldInfo targetField)
    {
        return target != null && targetField != null && targetField.FieldType == typeof(bool);
    }
}
