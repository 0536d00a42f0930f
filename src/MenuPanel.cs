/*
 * Base for menu panels. Awake hides the panel's component, and Start focuses it if it is visible.
 * OnClosed hides the panel through the UI library by its runtime class name with result -1, so
 * each subclass must be registered under its own class name. GoToMenu swaps the shared active menu
 * held by MainMenu. CreateMenuItem clones a template under a parent and, for buttons, sets the
 * label and stores the item name in stringUserData, which MainMenu.OnClick uses to pick the method
 * to call.
 */
using ColossalFramework;
using ColossalFramework.Globalization;
using ColossalFramework.UI;
using UnityEngine;

public abstract class MenuPanel : UICustomControl
{
    protected virtual void Awake()
    {
        component.Hide();
    }

    void Start()
    {
        Initialize();
    }

    protected virtual void Initialize()
    {
        if (component.isVisible)
        {
            component.Focus();
        }
    }

    public virtual void OnClosed()
    {
        UIView.library.Hide(GetType().Name, -1);
    }


    public static void GoToMenu(UIComponent comp)
    {
        // Depends on MainMenu having set m_CurrentlyActiveMenu in its Awake.
        MainMenu.m_CurrentlyActiveMenu.Hide();
        MainMenu.m_CurrentlyActiveMenu = comp;
        comp.Show();
        comp.Focus();
    }

    protected virtual UIComponent CreateMenuItem(string menuItemPrefab, string menuItemName, string localizedText)
    {
        return CreateMenuItem(menuItemPrefab, menuItemName, localizedText, component);
    }

    protected virtual UIComponent CreateMenuItem(string menuItemPrefab, string menuItemName, string localizedText, UIComponent parent)
    {
        GameObject menuItemTemplate = UITemplateManager.GetAsGameObject(menuItemPrefab);
        // Renaming the clone gives each menu item its own name under the parent.
        menuItemTemplate.name = menuItemName;
        UIComponent menuItem = (UIComponent)parent.AttachUIComponent(menuItemTemplate);
        UIButton menuButton = menuItem as UIButton;
        if (menuButton != null)
        {
            menuButton.text = localizedText;
            menuButton.stringUserData = menuItemName;
        }

        return (UIComponent)menuItem;
    }
}
