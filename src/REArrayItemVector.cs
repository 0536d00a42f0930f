/*
 * Edits one Vector3 element of an array field with three text fields for x, y and z. Initialize
 * writes each component's text. A submit in any of the three fields re-reads all of them and
 * stores a new vector with SetValue, but only when all three parse.
 */
using System.Reflection;
using ColossalFramework.Globalization;
using ColossalFramework.UI;
using UnityEngine;

public class REArrayItemVector : REArrayItemSet
{
    public UITextField m_X;

    public UITextField m_Y;

    public UITextField m_Z;

    protected override void OnEnable()
    {
        base.OnEnable();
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

    protected override void OnDisable()
    {
        base.OnDisable();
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

    /// <summary>
    /// The submitted value is ignored in favour of reading all three fields, so one handler serves
    /// them all; if x is "1", y is "2" and z is "a", nothing is written.
    /// </summary>
    private void TextSubmitted(UIComponent component, string value)
    {        
        float x, y, z;
        if (
            float.TryParse(m_X.text, out x) && 
            float.TryParse(m_Y.text, out y) && 
            float.TryParse(m_Z.text, out z))
        {
            SetValue(new Vector3(x, y, z));
        }
    }

    protected override void Initialize(object value)
    {
        component.Disable();
        // A value that is not a Vector3 falls back to the zero vector.
        Vector3 vector = (value is Vector3) ? (Vector3)value : new Vector3();
        if (m_X != null)
        {
            m_X.text = vector.x.ToString();
        }
        if (m_Y != null)
        {
            m_Y.text = vector.y.ToString();
        }
        if (m_Z != null)
        {
            m_Z.text = vector.z.ToString();
        }
        component.Enable();
    }

    protected override bool Validate(object target, FieldInfo targetField, int index)
    {
        return base.Validate(target, targetField, index) && (targetField.FieldType.GetElementType() == typeof(Vector3));
    }
}
