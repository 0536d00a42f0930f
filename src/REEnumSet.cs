/*
 * Edits an enum field with a drop-down of the enum's names. Initialize sets the label, fills the
 * list and selects the field's current name. Closing the drop-down parses the selected name back,
 * stores it with SetValue and copies it to the trigger button's caption.
 */
using System;
using System.Reflection;
using ColossalFramework.UI;

public class REEnumSet : REPropertySet
{
    public UILabel m_Label;

    public UIDropDown m_DropDown;

    protected override void Initialize(object target, FieldInfo targetField, string labelText)
    {
        component.Disable();
        m_Label.text = labelText; 
        Type fieldType = targetField.FieldType;
        m_DropDown.items = Enum.GetNames(fieldType);
        // A field value with no matching name, such as a combination of flags, gets a null name
        // from Enum.GetName.
        m_DropDown.selectedValue = Enum.GetName(fieldType, targetField.GetValue(target));
        UpdateButton();
        component.Enable();
    }

    protected override bool Validate(object target, FieldInfo targetField)
    {
        return target != null && targetField != null && targetField.FieldType.IsEnum;
    }
    
    private void OnEnable()
    {
        if (m_DropDown != null)
        {
            m_DropDown.eventDropdownClose += DropdownClose;
        }
    }
    
    private void OnDisable()
    {
        if (m_DropDown != null)
        {
            m_DropDown.eventDropdownClose -= DropdownClose;
        }
    }
    
    private void DropdownClose(UIDropDown dropdown, UIListBox popup, ref bool overridden)
    {
        SetValue(Enum.Parse(m_TargetField.FieldType, m_DropDown.selectedValue, true));
        UpdateButton();
    }

    private void UpdateButton()
    {
        ((UIButton)m_DropDown.triggerButton).text = m_DropDown.selectedValue;
    }
}
