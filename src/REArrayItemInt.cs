/*
 * Edits one int element of an array field through a text field: Initialize shows the element's
 * text, and submitted text is stored with SetValue only when int.TryParse accepts it.
 */
using System.Reflection;
using ColossalFramework.UI;

public class REArrayItemInt : REArrayItemSet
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
        int result;
        // Text that fails to parse, such as "12.5" or a number beyond the int range, is ignored
        // and the element keeps its old value.
        if (int.TryParse(value, out result))
        {
            SetValue(result);
        }
    }

    protected override void Initialize(object value)
    {
        component.Disable();
        if (m_Input != null)
        {
            m_Input.text = value.ToString();
        }
        component.Enable();
    }

    protected override bool Validate(object target, FieldInfo targetField, int index)
    {
        return base.Validate(target, targetField, index) && (targetField.FieldType.GetElementType() == typeof(int));
    }
}
