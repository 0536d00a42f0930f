/*
 * Shows a modal disclaimer and closes it with a result code for the caller's callback: 0 to
 * decline, 1 to accept, 2 to accept with "DontShow" ticked. ShowModal opens the panel, fills it,
 * and the keyboard and button handlers pick the code.
 */
using ColossalFramework.UI;
using UnityEngine;
public class DisclaimerPanel : MenuPanel
{
    public static void ShowModal(string localeID, bool check, UIView.ModalPoppedReturnCallback callback)
    {
        // The library creates and shows the panel first, and only then are the checkbox and
        // message filled in.
        var panel = UIView.library.ShowModal<DisclaimerPanel>("DisclaimerPanel", callback);
        panel.SetValues(localeID, check);
    }

    void SetValues(string localeID, bool check)
    {
        Find<UICheckBox>("DontShow").isChecked = check;
        Find<UILabel>("Message").text = ColossalFramework.Globalization.Locale.Get("DISCLAIMER_MESSAGE", localeID);
    }

    /// <summary>
    /// Moves focus from the panel onto its Ok button when the panel component itself receives
    /// focus.
    /// </summary>
    void OnEnterFocus(UIComponent comp, UIFocusEventParameter p)
    {
        if (p.gotFocus == component)
        {
            var okButton = Find<UIButton>("Ok");
            okButton.Focus();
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
        // Events already marked as used by another handler are ignored.
        if (p.used)
        {
            return;
        }

        // Use() marks the key as handled so other handlers that check p.used skip it.
        if (p.keycode == KeyCode.Escape)
        {
            p.Use();
            this.OnClosed();
            return;
        }

        if (p.keycode == KeyCode.Return)
        {
            p.Use();
            this.OnYes();
            return;
        }
    }

    public virtual void OnNo()
    {
        UIView.library.Hide(GetType().Name, 0);
    }

    public virtual void OnYes()
    {
        // A ticked "DontShow" closes with 2 and an unticked one with 1, so the callback can tell
        // whether to keep the agreement.
        if (Find<UICheckBox>("DontShow").isChecked)
        {
            UIView.library.Hide(GetType().Name, 2);
        }
        else
        {
            UIView.library.Hide(GetType().Name, 1);
        }
    }
}
