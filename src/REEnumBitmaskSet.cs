/*
 * Edits a flags enum field as a checkbox drop-down with one entry per single-bit value. Initialize
 * and DropdownClose pick the enum's underlying type and dispatch to generic helpers. Those helpers
 * do their bit arithmetic through Or, And and Minus, because generic parameters have no bitwise
 * operators. Each entry stores its flag as user data; closing the drop-down ORs the checked
 * entries into a value for SetValue and refreshes the button caption and tooltip. For three
 * building and vehicle flag enums, entries are filtered and renamed by EditorUserFlagAttribute
 * against the AI type of the prefab being edited.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using ColossalFramework;
using ColossalFramework.Globalization;
using ColossalFramework.UI;

public class REEnumBitmaskSet : REPropertySet
{
    public UILabel m_Label;

    public UICheckboxDropDown m_DropDown;

    protected override void Initialize(object target, FieldInfo targetField, string labelText)
    {
        component.Disable();
        if (m_Label != null && labelText != null)
        {
            m_Label.text = labelText;
        }

        m_DropDown.Clear();

        // Underlying types other than int, long, uint and ulong fall through, leaving the
        // just-cleared drop-down empty.
        var type = System.Enum.GetUnderlyingType(targetField.FieldType);
        if (type == typeof(int))
            Initialize<int>(target, targetField);
        else if (type == typeof(long))
            Initialize<long>(target, targetField);
        else if (type == typeof(uint))
            Initialize<uint>(target, targetField);
        else if (type == typeof(ulong))
            Initialize<ulong>(target, targetField);

        component.Enable();
    }

    void Initialize<T>(object target, FieldInfo targetField)
        where T : struct, IConvertible, IEquatable<T>
    {
        var type = targetField.FieldType;
        // The field value is boxed as the enum type, and unboxing it to T works because the
        // runtime allows unboxing an enum to its underlying type; the foreach below relies on the
        // same rule.
        var prefabFlags = (T)targetField.GetValue(target);
        bool requiresUserFlag = RequiresUserFlag(type);

        foreach (T flag in System.Enum.GetValues(type))
        {
            if (!IsUniqueFlag(flag))
                continue;

            // For the filtered enums, a flag with no attribute allowing the edited prefab is
            // hidden unless it is already set on the field, so existing bits stay visible and can
            // be cleared.
            if (requiresUserFlag && !UserFlagSupported(flag, type) &&
                And(prefabFlags, flag).Equals(default(T)))
                continue;

            string name;
            if (requiresUserFlag)
                name = GetUserFlagName(flag);
            else
                name = System.Enum.GetName(type, flag);

            m_DropDown.AddItem(name, !And(prefabFlags, flag).Equals(default(T)));
            // Each entry is checked when its bit is set in the field, and its user data keeps the
            // flag so GetFlags can rebuild the value without parsing names.
            m_DropDown.SetItemUserData(m_DropDown.GetIndex(name), flag);
        }

        UpdateDropdownButton<T>();
    }

    protected override bool Validate(object target, FieldInfo targetField)
    {
        return target != null && targetField != null && targetField.FieldType.IsEnum;
    }

    private void OnEnable()
    {
        if (m_DropDown != null)
        {
            m_DropDown.eventAfterDropdownClose += DropdownClose;
        }
    }

    private void OnDisable()
    {
        if (m_DropDown != null)
        {
            m_DropDown.eventAfterDropdownClose -= DropdownClose;
        }
    }

    private void DropdownClose(UICheckboxDropDown checkboxdropdown)
    {
        var type = System.Enum.GetUnderlyingType(this.m_TargetField.FieldType);

        if (type == typeof(int))
        {
            SetValue(GetFlags<int>());
            UpdateDropdownButton<int>();
        }
        else if (type == typeof(long))
        {
            SetValue(GetFlags<long>());
            UpdateDropdownButton<long>();
        }
        else if (type == typeof(uint))
        {
            SetValue(GetFlags<uint>());
            UpdateDropdownButton<uint>();
        }
        else if (type == typeof(ulong))
        {
            SetValue(GetFlags<ulong>());
            UpdateDropdownButton<ulong>();
        }
    }

    // is the flag unique, i.e porwers of two.
    bool IsUniqueFlag<T>(T flag)
        where T : struct, IConvertible, IEquatable<T>
    {
        // x & (x - 1) clears the lowest set bit, so the result is zero only for a single-bit
        // value: 8 & 7 = 0 is accepted, 12 & 11 = 8 is rejected, and zero is excluded up front.
        return (!flag.Equals(default(T)) && And(flag, Minus(flag)).Equals(default(T)));
    }

    bool RequiresUserFlag(Type type)
    {
        // Only these three enum types take the user-flag path; every other enum lists each
        // single-bit value under its enum name.
        if (type == typeof(Building.Flags) ||
            type == typeof(Building.Flags2) ||
            type == typeof(Vehicle.Flags))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// A flag is supported only if one of its EditorUserFlagAttribute instances allows the edited
    /// prefab's AI type. With no attribute, no prefab being edited, or no PrefabAI component, the
    /// result is false.
    /// </summary>
    bool UserFlagSupported<T>(T flag, Type type)
        where T : struct, IConvertible, IEquatable<T>
    {
        var name = System.Enum.GetName(type, flag);
        var members = type.GetMember(name);

        var attribute = members[0].GetCustomAttributes(typeof(EditorUserFlagAttribute), false);
        if (attribute.Length > 0)
        {
            var prefabInfo = Singleton<ToolManager>.instance.m_properties.m_editPrefabInfo;
            var prefabAI = prefabInfo != null ? prefabInfo.GetComponent<PrefabAI>() : null;
            var prefabType = prefabAI != null ? prefabAI.GetType() : null;
            bool userFlagSupported = false;
            if (prefabType != null)
            {
                foreach (var attr in attribute)
                {
                    if (((EditorUserFlagAttribute)attr).isAllowed(prefabType))
                        userFlagSupported = true;
                }
            }
            return userFlagSupported;
        }

        return false;
    }

    string GetUserFlagName<T>(T flag)
        where T : struct, IConvertible, IEquatable<T>
    {
        var type = this.m_TargetField.FieldType;
        var name = System.Enum.GetName(type, flag);
        var members = type.GetMember(name);

        var attribute = members[0].GetCustomAttributes(typeof(EditorUserFlagAttribute), false);
        // The enum name is the default. Each attribute that allows the current prefab's AI type
        // replaces it, so with several matches the last one's displayName wins.
        string displayName = System.Enum.GetName(type, flag);
        if (attribute.Length > 0)
        {
            var prefabInfo = Singleton<ToolManager>.instance.m_properties.m_editPrefabInfo;
            var prefabAI = prefabInfo != null ? prefabInfo.GetComponent<PrefabAI>() : null;
            var prefabType = prefabAI != null ? prefabAI.GetType() : null;
            if (prefabType != null)
            {
                foreach (var attr in attribute)
                {
                    var att = (EditorUserFlagAttribute)attr;
                    if (att.isAllowed(prefabType))
                        displayName = att.displayName;
                }
            }
        }

        return displayName;
    }

    /// <summary>
    /// Starts from zero and ORs in the user data of every checked entry; an entry without user data
    /// adds nothing. With entries for 1, 2 and 4 and the first and last checked, the result is 5.
    /// </summary>
    T GetFlags<T>()
        where T : struct, IConvertible, IEquatable<T>
    {
        var flag = default(T); // None
        int i = 0;
        int length = m_DropDown.items.Length;
        while (i < length)
        {
            if (m_DropDown.GetChecked(i))
            {
                var data = m_DropDown.GetItemUserData(i);
                flag = Or(flag, (data != null ? (T)data : default(T)));
            }
            i++;
        }

        return flag;
    }

    /// <summary>
    /// Reads the flags from the checkbox states rather than from the field, so the caption matches
    /// what is checked.
    /// </summary>
    private void UpdateDropdownButton<T>()
        where T : struct, IConvertible, IEquatable<T>
    {
        var flag = GetFlags<T>();
        var uiButton = (UIButton)this.m_DropDown.triggerButton;

        if (flag.Equals(default(T))) // "None"
        {
            uiButton.text = "None";
            uiButton.tooltip = "None";
        }
        else if (IsUniqueFlag(flag))  // powers of two
        {
            var type = this.m_TargetField.FieldType;
            if (RequiresUserFlag(type))
                uiButton.text = GetUserFlagName(flag);
            else
                uiButton.text = System.Enum.GetName(this.m_TargetField.FieldType, flag);

            uiButton.tooltip = uiButton.text;
        }
        else  // mixed flags
        {
            // For a combination such as 5, the caption becomes "Mixed" and the tooltip lists the
            // name of each single-bit value set in it, one per line, here those of 1 and 4.
            var tooltips = new List<string>();
            var selectedFlags = GetFlags<T>();

            foreach (T item in Enum.GetValues(this.m_TargetField.FieldType))
            {
                if (selectedFlags.Equals(item))  // single item
                {
                    uiButton.text = GetUserFlagName(item);
                    uiButton.tooltip = uiButton.text;
                }

                if (IsUniqueFlag(item))  // group of items
                {
                    if (!And(selectedFlags, item).Equals(default(T)))
                        tooltips.Add(GetUserFlagName(item));
                }
            }

            uiButton.text = "Mixed";
            if (tooltips.Count != 0)
                uiButton.tooltip = string.Join("\n", tooltips.ToArray());
        }        
    }

	/// <summary>
	/// Converts both operands to the primitive type T is known to be, combines them and boxes the
	/// result back to T; for any other T it returns zero.
	/// </summary>
	static T Or<T>(T x, T y)
		where T : struct, IConvertible, IEquatable<T>
	{
		var result = default(T);
		if (typeof(T) == typeof(int))
			result = (T)(object)(x.ToInt32(null) | y.ToInt32(null));
		else if (typeof(T) == typeof(long))
			result = (T)(object)(x.ToInt64(null) | y.ToInt64(null));
		else if (typeof(T) == typeof(uint))
			result = (T)(object)(x.ToUInt32(null) | y.ToUInt32(null));
		else if (typeof(T) == typeof(ulong))
			result = (T)(object)(x.ToUInt64(null) | y.ToUInt64(null));
		return result;
	}

	/// <summary>
	/// Same dispatch as Or; callers compare the result with zero to test whether a flag bit is
	/// present.
	/// </summary>
	static T And<T>(T x, T y)
		where T : struct, IConvertible, IEquatable<T>
	{
		var result = default(T);
		if (typeof(T) == typeof(int))
			result = (T)(object)(x.ToInt32(null) & y.ToInt32(null));
		else if (typeof(T) == typeof(long))
			result = (T)(object)(x.ToInt64(null) & y.ToInt64(null));
		else if (typeof(T) == typeof(uint))
			result = (T)(object)(x.ToUInt32(null) & y.ToUInt32(null));
		else if (typeof(T) == typeof(ulong))
			result = (T)(object)(x.ToUInt64(null) & y.ToUInt64(null));
		return result;
	}

 	/// <summary>
 	/// Subtracts one for IsUniqueFlag's x &amp; (x - 1) test. For uint or ulong a zero would wrap,
 	/// but IsUniqueFlag rejects zero before calling this.
 	/// </summary>
 	static T Minus<T>(T x)
		where T : struct, IConvertible, IEquatable<T>
	{
        var result = default(T);
		if (typeof(T) == typeof(int))
            return (T)(object)(x.ToInt32(null) - 1);
        else if (typeof(T) == typeof(long))
			return (T)(object)(x.ToInt64(null) - 1);
		else if (typeof(T) == typeof(uint))
			return (T)(object)(x.ToUInt32(null) - 1);
		else if (typeof(T) == typeof(ulong))
			return (T)(object)(x.ToUInt64(null) - 1);
		return result;
	}
}
