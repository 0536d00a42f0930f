/*
 * Defines an attribute that can be placed several times on one field, holding an editable display
 * name and an optional list of types that isAllowed checks a given type against.
 */
using System;

[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
public class EditorUserFlagAttribute : Attribute
{
    private string m_DisplayName;
    private Type[] m_AllowedTypes;

    public EditorUserFlagAttribute(string displayName, params Type[] allowedTypes)
    {
        this.m_DisplayName = displayName;
        this.m_AllowedTypes = allowedTypes;
    }

    public string displayName
    {
        get
        {
            return this.m_DisplayName;
        }
        set
        {
            this.m_DisplayName = value;
        }
    }

    public bool isAllowed(Type type)
    {
        // A null or empty type list means there is no restriction, so every type passes.
        if (this.m_AllowedTypes == null || this.m_AllowedTypes.Length == 0)
        {
            return true;
        }
        foreach (Type allowedType in this.m_AllowedTypes)
        {
            // IsAssignableFrom accepts the listed type itself and any subclass or implementer of
            // it, and the first match ends the search.
            if (allowedType.IsAssignableFrom(type))
            {
                return true;
            }
        }
        return false;
    }
}
