/*
 * Shows a modal warning with a title and a message, and reports which button closed it. The id
 * overload looks up the title and body in the locale table; the other overload takes the strings
 * as given. SetMessage passes both strings to a data binding. OnOk closes with result 0 and
 * OnOpenInvestments with result 1, which reach the callback given when the panel was shown.
 */
using ColossalFramework.DataBinding;
using ColossalFramework.Globalization;
using ColossalFramework.UI;
using UnityEngine;

public class InvestmentWarningPanel : MenuPanel
{
    /// <summary>
    /// Data binding that pushes the title and message into the panel's labels; it may be absent, in
    /// which case SetMessage does nothing.
    /// </summary>
    private BindPropertyByKey m_Binding;

    protected override void Initialize()
    {
        base.Initialize();
        m_Binding = GetComponent<BindPropertyByKey>();
    }

    public static void ShowModal(string id, UIView.ModalPoppedReturnCallback callback)
    {
        ShowModal<InvestmentWarningPanel>(id, callback);
    }

    public static void ShowModal(string title, string message, UIView.ModalPoppedReturnCallback callback)
    {
        ShowModal<InvestmentWarningPanel>(title, message, callback);
    }

    public static void ShowModal<T>(string id, UIView.ModalPoppedReturnCallback callback) where T : InvestmentWarningPanel
    {
        T val = UIView.library.ShowModal<T>(typeof(T).Name, callback);
        string empty = string.Empty;
        // The body comes from the id's "Message" entry when one exists, otherwise from its "Text"
        // entry.
        empty = ((!Locale.Exists(id, "Message")) ? Locale.Get(id, "Text") : Locale.Get(id, "Message"));
        val.SetMessage(Locale.Get(id, "Title"), empty);
    }

    public static void ShowModal<T>(string title, string message, UIView.ModalPoppedReturnCallback callback) where T : InvestmentWarningPanel
    {
        UIView.library.ShowModal<T>(typeof(T).Name, callback).SetMessage(title, message);
    }

    public virtual void SetMessage(string title, string message)
    {
        if (m_Binding != null)
        {
            m_Binding.SetProperties(TooltipHelper.Format("title", title, "message", message));
        }
    }

    protected virtual void OnEnterFocus(UIComponent comp, UIFocusEventParameter p)
    {
        if (p.gotFocus == base.component)
        {
            // Gives the open-investments button focus, so Return and keyboard input act on it.
            UIButton uIButton = Find<UIButton>("OpenInvestments");
            uIButton.Focus();
        }
    }

    protected virtual void OnVisibilityChanged(UIComponent comp, bool visible)
    {
        if (visible)
        {
            base.component.Focus();
        }
    }

    protected virtual void OnKeyDown(UIComponent comp, UIKeyEventParameter p)
    {
        if (!p.used)
        {
            // Escape is treated as OK (result 0) and Return as opening investments (result 1).
            if (p.keycode == KeyCode.Escape)
            {
                p.Use();
                OnOk();
            }
            else if (p.keycode == KeyCode.Return)
            {
                p.Use();
                OnOpenInvestments();
            }
        }
    }

    public virtual void OnOk()
    {
        UIView.library.Hide(GetType().Name, 0);
    }

    public virtual void OnOpenInvestments()
    {
        UIView.library.Hide(GetType().Name, 1);
    }
}
