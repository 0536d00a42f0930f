/*
 * Edits one float element of an array field through a text field. Initialize writes the element's
 * ToString text into the field. Each submitted text that float.TryParse accepts is stored with
 * SetValue; text it rejects leaves the element unchanged.
 */
using System.Reflection;
using ColossalFramework.Globalization;
using ColossalFramework.UI;

public class REArrayItemFloat : REArrayItemSet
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
        float result;
        // This overload parses with the current culture, unlike the LocaleManager culture used by
        // the single-field float editor.
        if (float.TryParse(value, out result))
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
        return base.Validate(target, targetField, index) && (targetField.FieldType.GetElementType() == typeof(float));
    }
}
