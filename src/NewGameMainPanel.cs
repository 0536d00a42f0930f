/*
 * Runs the new-game panel. Each time the panel becomes visible, the map tab is enabled only if
 * maps exist, and the panel is centered and focused. Hiding the panel hands focus back to the main
 * menu. Escape and OnClosed hide it through the UI library with result -1.
 */
using ColossalFramework.Globalization;
using ColossalFramework.UI;
using UnityEngine;

public class NewGameMainPanel : ToolsModifierControl
{
    private UIButton m_chooseMap;
    
    private void Start()
    {
        // Refresh relies on this lookup having run in Start before the panel is first shown.
        m_chooseMap = Find<UIButton>("TabChooseMap");
    }
    
    private void OnVisibilityChanged(UIComponent comp, bool visible)
    {
        if (visible)
        {
            Refresh();
            component.CenterToParent();
            component.Focus();
        }
        else
        {
            MainMenu.SetFocus();
        }
    }

    private void Refresh()
    {
        m_chooseMap.isEnabled = SaveHelper.AreThereMaps();

        if (!m_chooseMap.isEnabled)
        {
            // The explanatory tooltip is only set when no maps exist.
            m_chooseMap.tooltip = Locale.Get("NEWGAME_NOMAPS");
        }
    }
    
    public void OnClosed()
    {
        UIView.library.Hide("NewGamePanel", -1);
    }

    public void OnKeyDown(UIComponent comp, UIKeyEventParameter p)
    {
        if (p.used == false && p.keycode == KeyCode.Escape)
        {
            OnClosed();
            p.Use();
        }
    }
}
