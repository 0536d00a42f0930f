/*
 * Edits one enum element of an array field with a drop-down that lists the enum's names.
 * Initialize fills the list from the array's element type and selects the element's current name.
 * When the drop-down closes, the selected name is parsed back into an enum value, written with
 * SetValue, and copied to the trigger button's caption.
 */
using System;
using System.Reflection;
using ColossalFramework.UI;

public class REArrayItemEnum : REArrayItemSet
{
    public UIDropDown m_DropDown;

    protected override void OnEnable()
    {
        base.OnEnable();
        if (m_DropDown != null)
        {
            m_DropDown.eventDropdownClose += DropdownClose;
        }
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        if (m_DropDown != null)
        {
            m_DropDown.eventDropdownClose -= DropdownClose;
        }
    }

    private void DropdownClose(UIDropDown dropdown, UIListBox popup, ref bool overridden)
    {
        // Parsing ignores case, and the names come from Enum.GetNames on the same element type, so
        // they match its members.
        SetValue(Enum.Parse(targetField.FieldType.GetElementType(), m_DropDown.selectedValue, true));
        UpdateButton();
    }

    private void UpdateButton()
    {
        ((UIButton)m_DropDown.triggerButton).text = m_DropDown.selectedValue;
    }

    protected override void Initialize(object value)
    {
        component.Disable();
        Type type = targetField.FieldType.GetElementType();
        m_DropDown.items = Enum.GetNames(type);
        m_DropDown.selectedValue = Enum.GetName(type, value);
        UpdateButton();
        component.Enable();
    }   

    protected override bool Validate(object target, FieldInfo targetField, int index)
    {
        return base.Validate(target, targetField, index) && targetField.FieldType.GetElementType().IsEnum;
    }
}
