/*
 * Edits one bool element of an array field through a checkbox. SetTarget in the base class
 * validates the target, and its index setter then calls Initialize to show the element. Each later
 * check change is passed to SetValue, which writes the element back into the array.
 */
using System.Reflection;
using ColossalFramework.Globalization;
using ColossalFramework.UI;
using UnityEngine;

public class REArrayItemBool : REArrayItemSet
{
    public UICheckBox m_Input;

    protected override void OnEnable()
    {
        base.OnEnable();
        if (m_Input != null)
        {
            m_Input.eventCheckChanged += CheckChanged;
        }
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        if (m_Input != null)
        {
            m_Input.eventCheckChanged -= CheckChanged;
        }
    }

    private void CheckChanged(UIComponent component, bool value)
    {
        SetValue(value);
    }

    protected override void Initialize(object value)
    {
        component.Disable();
        if (m_Input != null)
        {
            if (value is bool)
            {
                m_Input.isChecked = (bool)value;
            }
            else
            {
                // Anything other than a boxed bool shows as unchecked.
                m_Input.isChecked = false;
            }
        }
        component.Enable();
    }

    protected override bool Validate(object target, FieldInfo targetField, int index)
    {
        return base.Validate(target, targetField, index) && (targetField.FieldType.GetElementType() == typeof(bool));
    }
}
