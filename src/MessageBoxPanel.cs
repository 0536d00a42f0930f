/*
 * Shows a modal message box. ShowModal opens the library panel with the caller's callback, then
 * SetValues fills the labels from locale entries keyed by localeID, with "Message" for the body
 * and "Title" for the caption. The format arguments are merged into the message with SafeFormat,
 * and showClose sets the close button's visibility when that button exists. Escape closes through
 * the base OnClosed with result -1, and Return calls OnOK, which hides with result 0. Focus on the
 * panel is handed to the Ok button.
 */
using ColossalFramework;
using ColossalFramework.Globalization;
using ColossalFramework.UI;
using UnityEngine;

public class MessageBoxPanel : MenuPanel
{
    public static void ShowModal(string localeID, UIView.ModalPoppedReturnCallback callback, bool showClose = false, params string[] format)
    {
        MessageBoxPanel messageBox = UIView.library.ShowModal<MessageBoxPanel>("MessageBoxPanel", callback);
        messageBox.SetValues(localeID, showClose, format);
    }

    private void SetValues(string localeID, bool showClose, params string[] format)
    {
        UILabel label = Find<UILabel>("Message");
        label.text = (StringUtils.SafeFormat (Locale.Get (localeID, "Message"), format));
        label = Find<UILabel>("Caption");
        label.text = Locale.Get(localeID, "Title");
        UIButton closeButton = Find<UIButton>("Close");
        if (closeButton != null)
        {
            closeButton.isVisible = showClose;
        }
    }

    private void OnEnterFocus(UIComponent comp, UIFocusEventParameter p)
    {
        // Reacts only when the panel itself gains focus, not a child, and then moves focus to Ok.
        if (p.gotFocus == component)
        {
            UIButton okButton = Find<UIButton>("Ok");           
            okButton.Focus();
        }
    }

    protected virtual void OnVisibilityChanged(UIComponent comp, bool visible)
    {
        if (visible)
        {
            component.Focus();
        }
    }

    protected virtual void OnKeyDown(UIComponent comp, UIKeyEventParameter p)
    {
        if (p.used == false)
        {
            if (p.keycode == KeyCode.Escape)
            {
                p.Use();
                OnClosed();
            }
            else if (p.keycode == KeyCode.Return)
            {
                p.Use();
                OnOK();
            }
        }
    }

    public virtual void OnOK()
    {
        UIView.library.Hide(GetType().Name, 0);
    }
}
