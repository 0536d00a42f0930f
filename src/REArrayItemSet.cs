/*
 * Base for controls that edit one element of an array held in a field of an object. SetTarget runs
 * the overridable Validate and, only if it passes, stores the target and field before the index,
 * because the index setter reads the array through them to label the row and call Initialize.
 * Subclasses hook their inputs in OnEnable and OnDisable and call SetValue, which writes into the
 * array and raises EventPropertyChanged. The delete button raises EventDelete with this item.
 */
using System;
using System.Reflection;
using ColossalFramework.Globalization;
using ColossalFramework.UI;
using UnityEngine;

public class REArrayItemSet : UICustomControl
{
    public UILabel m_Label;

    public UIButton m_DeteleButton;

    public event ArrayItemHandle EventDelete;

    public event PropertyChangedHandler EventPropertyChanged;

    private FieldInfo m_TargetField;

    private object m_Target;

    private int m_Index;

    public FieldInfo targetField
    {
        get
        {
            return m_TargetField;
        }
        private set
        {
            m_TargetField = value;
        }
    }

    public object target
    {
        get
        {
            return m_Target;
        }
        private set
        {
            m_Target = value;
        }
    }

    public int index
    {
        get
        {
            return m_Index;
        }
        private set
        {
            m_Index = value;
            // Shown numbers are one-based: index 0 is labelled "Element #1".
            m_Label.text = "Element #" + (m_Index + 1);
            Array array = (Array)targetField.GetValue(target);
            Initialize(array.GetValue(index));
        }
    }

    protected virtual void OnEnable()
    {
        if (m_DeteleButton != null)
        {
            m_DeteleButton.eventClick += OnDeleteButtonClick;
        }
    }

    protected virtual void OnDisable()
    {
        if (m_DeteleButton != null)
        {
            m_DeteleButton.eventClick -= OnDeleteButtonClick;
        }
    }

    public void SetTarget(object target, int index, FieldInfo targetField)
    {
        if (Validate(target, targetField, index))
        {
            this.target = target;
            this.targetField = targetField;
            this.index = index;
        }
    }

    protected virtual void Initialize(object value)
    {
    }

    protected virtual bool Validate(object target, FieldInfo targetField, int index)
    {
        // Fails for a null target or field, a field that is not an array, a null array, or an
        // index at or past the array's length.
        bool result = target != null && targetField != null && targetField.FieldType.IsArray;
        if (result)
        {
            Array array = (Array)targetField.GetValue(target);
            if (array == null)
            {
                result = false;
            }
            else if (index >= array.Length)
            {
                result = false;
            }
        }
        return result;
    }

    protected void SetValue(object value)
    {
        if (m_Target != null && m_TargetField != null)
        {
            Array array = (Array)m_TargetField.GetValue(m_Target);
            // The array is read again on each write, so the bound check uses its current length;
            // an index past the end drops the value without raising the event.
            if (m_Index < array.Length)
            {
                array.SetValue(value, m_Index);
                if (EventPropertyChanged != null)
                {
                    EventPropertyChanged();
                }
            }
        }
    }

    protected void OnPropertyChanged()
    {
        if (EventPropertyChanged != null)
        {
            EventPropertyChanged();
        }
    }

    private void OnDeleteButtonClick(UIComponent c, UIMouseEventParameter e)
    {
        if (EventDelete != null)
        {
            EventDelete(this);
        }
    }

    /// <summary>
    /// Signature of EventDelete, which passes the item whose delete button was clicked.
    /// </summary>
    public delegate void ArrayItemHandle(REArrayItemSet item);

    public delegate void PropertyChangedHandler();
}
