/*
 * Edits a float field through a labelled text field. Formatting and parsing both use the
 * LocaleManager culture, so the decimal separator that is shown is the one accepted back.
 */
using System.Globalization;
using System.Reflection;
using ColossalFramework.Globalization;
using ColossalFramework.UI;

public class REFloatSet : REPropertySet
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
        float result;
        // Text the locale's parser rejects, such as "1,5" where the separator is a point, leaves
        // the field unchanged; NumberStyles.Float allows signs, a decimal point and exponents but
        // not thousands separators.
        if (float.TryParse(value, NumberStyles.Float, LocaleManager.cultureInfo, out result))
        {
            SetValue(result);
        }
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
            object tmp = targetField.GetValue(target);
            if (tmp is float)
            {
                // Floats are written with the locale's number format so that they round-trip
                // through TextSubmitted.
                float val = (float) tmp;
                ((UITextComponent)m_Input).text = val.ToString(LocaleManager.cultureInfo.NumberFormat);
            }
            else
            {
                ((UITextComponent)m_Input).text = targetField.GetValue(target).ToString();
            }
        }
        component.Enable();
    }

    protected override bool Validate(object target, FieldInfo targetField)
    {
        return target != null && targetField != null && targetField.FieldType == typeof(float);
    }
}
