/*
 * Shows a button with the icon of the current vehicle. Clicking it builds a popup list with a
 * "random" entry first, then every compatible vehicle, each made from a template item. Subclasses
 * supply the current vehicle, the list of compatible vehicles and the action that applies a
 * choice; this base class only handles display and input. Picking an entry reports the change to
 * PopsManager, calls ReplaceVehicles, redraws the button and hides the popup. The popup also
 * closes on a click outside it or when m_Root is hidden. Awake must run before any click, because
 * it resolves the child controls and creates the list.
 */
using ColossalFramework;
using ColossalFramework.Globalization;
using ColossalFramework.UI;
using System.Reflection;
using UnityEngine;

public abstract class VehicleSelector : UICustomControl
{
    public UIComponent m_Root;

    private UIButton m_VehicleSprite;
    private UIButton m_VehicleSelector;

    private UITemplateList<UIButton> m_VehiclesList;

    private UIPanel m_VehicleSelectorPanel;
    private UIScrollablePanel m_VehicleSelectorScrollablePanel;

    /// <summary>
    /// Static, so one list is shared by every selector instance, and each Awake replaces it with a
    /// new empty list.
    /// </summary>
    private static FastList<Item> m_FastList;

    public static FastList<Item> fastList => m_FastList;

    /// <summary>
    /// Static and shared across instances. PopulateVehicleTemplate overwrites it for every non-null
    /// vehicle it lists, so after the popup is built it holds the type of the last listed vehicle,
    /// which OnVehicleSelected then reports.
    /// </summary>
    private static string m_vehicleType;

    private void Awake()
    {
        m_VehicleSprite = Find<UIButton>("VehicleSprite");
        m_VehicleSelector = Find<UIButton>("VehicleSelector");
        m_VehicleSelector.eventClicked += OnVehicleSelectorClicked;
        m_Root.eventVisibilityChanged += OnVisibilityChanged;

        m_VehicleSelectorPanel = Find<UIPanel>("VehicleSelectorPanel");
        m_VehicleSelectorScrollablePanel = m_VehicleSelectorPanel.Find<UIScrollablePanel>("VehicleSelectorScrollablePanel");
        m_VehiclesList = new UITemplateList<UIButton>(m_VehicleSelectorScrollablePanel, "VehicleTemplate");
        m_FastList = new FastList<Item>();
        UpdateVehicleButton();
    }

    private void OnVisibilityChanged(UIComponent uiComponent, bool value)
    {
        if (!value)
        {
            ClosePopup();
        }
    }

    public void Refresh()
    {
        UpdateVehicleButton();
    }

    private void UpdateVehicleButton()
    {
        var vehicleInfo = GetVehicleInfo();

        UpdateSprite(m_VehicleSprite, vehicleInfo, true);
        // The service building selector gets no tooltip here. Other selectors show the localized
        // random-vehicle text when the vehicle is null, or the vehicle's title otherwise.
        if (!(this is ServiceBuildingVehicleSelector))
        {
            m_VehicleSelector.tooltip = vehicleInfo == null ? Locale.Get("PUBLICTRANSPORTDETAILPANEL_RANDOMVEHICLE") : vehicleInfo.GetUncheckedLocalizedTitle();
        }
    }

    private void UpdateSprite(UIButton button, VehicleInfo vehicleInfo, bool enabled)
    {
        if (button == null)
        {
            return;
        }

        button.atlas = vehicleInfo == null ? m_VehicleSelectorPanel.atlas : vehicleInfo.m_Atlas;
        // A null vehicle stands for the random choice and uses the "Random" sprite from the
        // panel's atlas. A vehicle whose thumbnail is blank or only whitespace falls back to the
        // generic citizen vehicle icon.
        button.normalFgSprite = vehicleInfo == null ? "Random" : string.IsNullOrEmpty(vehicleInfo.m_Thumbnail.Trim()) ? "IconCitizenVehicle" : vehicleInfo.m_Thumbnail;

        // If the chosen atlas lacks the sprite, both atlas and sprite are reset to the generic
        // icon on the panel atlas.
        if (HelperUtils.IsSpriteInvalid(button.atlas, button.normalFgSprite))
        {
            button.atlas = m_VehicleSelectorPanel.atlas;
            button.normalFgSprite = "IconCitizenVehicle";
        }

        // Only disabled entries are dimmed; enabled ones keep the opacity they already have.
        if (!enabled)
        {
            button.opacity = 0.25f;
        }
    }

    private void OnVehicleSelectorClicked(UIComponent component, UIMouseEventParameter eventParam)
    {
        var services = GetCompatibleVehicles();

        // Counts the selectable vehicles. The random entry is enabled only when there are two or
        // more, so with exactly one selectable vehicle "random" is added disabled.
        var count = 0;
        for (var i = 0; i < services.m_size; i++)
        {
            if (services[i].m_selectable)
            {
                count++;
            }
        }

        m_VehiclesList.Clear();

        PopulateVehicleTemplate(null, count > 1);
        for (var i = 0; i < services.m_size; i++)
        {
            var info = PrefabCollection<VehicleInfo>.GetLoaded(services[i].m_prefabIndex);
            PopulateVehicleTemplate(info, services[i].m_selectable);
        }

        // Each row is 50 units tall, and the list height is capped at 300 when there are more than
        // six rows; then 36 is added. For example, 4 rows give 236 and 9 rows give 336.
        float height = 50f * m_VehiclesList.items.Count;
        if (m_VehiclesList.items.Count > 6)
        {
            height = 300f;
        }

        m_VehicleSelectorPanel.height = height;
        m_VehicleSelectorPanel.height += 36f;

        // With six or fewer rows, the scrollable area and every row are set to a fixed width of
        // 346.
        if (m_VehiclesList.items.Count <= 6)
        {
            m_VehicleSelectorScrollablePanel.width = 346f;

            for (var i = 0; i < m_VehiclesList.items.Count; i++)
            {
                m_VehiclesList.items[i].width = 346;
            }
        }

        var isServiceBuildingSelector = this as ServiceBuildingVehicleSelector != null;
        // The popup is placed relative to this control: offset up and to the left for the service
        // building selector, to the right otherwise.
        m_VehicleSelectorPanel.absolutePosition = this.component.absolutePosition + (isServiceBuildingSelector ? new Vector3(-284, 57) : new Vector3(64, 0));
        if (m_Root != null)
        {
            m_VehicleSelectorPanel.transform.parent = m_Root.transform;
        }

        OpenPopup();
    }

    private void PopulateVehicleTemplate(VehicleInfo vehicleInfo, bool enabled)
    {
        var uibutton = m_VehiclesList.AddItem();
        var sprite = uibutton.Find<UIButton>("SpriteButton");
        var name = uibutton.Find<UILabel>("NameLabel");

        UpdateSprite(sprite, vehicleInfo, enabled);
        sprite.foregroundSpriteMode = UIForegroundSpriteMode.Scale;

        name.text = vehicleInfo == null ? Locale.Get("PUBLICTRANSPORTDETAILPANEL_RANDOMVEHICLE") : vehicleInfo.GetUncheckedLocalizedTitle();
        // The stored VehicleInfo is what OnVehicleSelected reads back; null means random.
        uibutton.objectUserData = vehicleInfo;
        uibutton.eventClicked += OnVehicleSelected;

        if (!enabled)
        {
            uibutton.Disable();
        }

        // The entry equal to the current vehicle, including null for random, gets the highlight
        // sprites in both normal and disabled form.
        var currentVehicleInfo = GetVehicleInfo();
        if (currentVehicleInfo == vehicleInfo)
        {
            uibutton.normalFgSprite = "VehicleSelectorListItemHighlight";
            uibutton.disabledFgSprite = "VehicleSelectorListItemHighlightDisabled";
        }

        if (vehicleInfo != null)
        {
            m_vehicleType = GetTelemetryVehicleType(vehicleInfo);
        }
    }

    private static string GetTelemetryVehicleType(VehicleInfo info)
    {
        // Public transport vehicles are reported by sub-service, all others by service.
        if (info.GetService() == ItemClass.Service.PublicTransport)
        {
            return info.GetSubService().ToString();
        }

        return info.GetService().ToString();
    }

    private void OnVehicleSelected(UIComponent component, UIMouseEventParameter eventParam)
    {
        var uibutton = component as UIButton;
        var vehicleInfo = (VehicleInfo)uibutton.objectUserData;

        // Random is reported as "random", any other choice by its prefab name, before
        // ReplaceVehicles applies it.
        if (vehicleInfo != null)
        {
            Singleton<PopsManager>.instance.VehicleChange(m_vehicleType, vehicleInfo.name);
        }
        else
        {
            Singleton<PopsManager>.instance.VehicleChange(m_vehicleType, "random");
        }

        ReplaceVehicles(vehicleInfo);
        UpdateVehicleButton();

        ClosePopup();
    }

    private void OpenPopup()
    {
        m_VehicleSelector.normalBgSprite = "ButtonMenuFocused";
        // The selector button stays non-interactive while the popup is open; ClosePopup restores
        // its sprite and interactivity.
        m_VehicleSelector.isInteractive = false;
        m_VehicleSelectorPanel.BringToFront();
        // Calls the non-public UIComponent.SetComponentIndex through reflection on m_Root with
        // int.MaxValue to move the panel last among its siblings. This needs m_Root to be
        // non-null.
        typeof(UIComponent).GetMethod("SetComponentIndex", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(m_Root, new object[] { m_VehicleSelectorPanel, int.MaxValue });
        m_VehicleSelectorPanel.Show();
    }

    private void ClosePopup()
    {
        m_VehicleSelector.normalBgSprite = "ButtonMenu";
        m_VehicleSelector.isInteractive = true;

        m_VehicleSelectorPanel.Hide();
    }

    /// <summary>
    /// On a left mouse press while the popup is visible, casts a ray from the UI camera through the
    /// cursor and closes the popup unless the ray hits the panel.
    /// </summary>
    private void OnGUI()
    {
        if (!m_VehicleSelectorPanel.isVisible || !Input.GetMouseButtonDown(0))
        {
            return;
        }

        var aView = UIView.GetAView();
        if (aView == null)
        {
            return;
        }

        var uiCamera = aView.uiCamera;
        var ray = uiCamera.ScreenPointToRay(Input.mousePosition);
        if (m_VehicleSelectorPanel.Raycast(ray))
        {
            return;
        }

        ClosePopup();
    }

    /// <summary>
    /// Subclass hooks: the current vehicle (null means random), the vehicles to list, and how to
    /// apply a choice (null again meaning random).
    /// </summary>
    protected abstract VehicleInfo GetVehicleInfo();
    protected abstract FastList<Item> GetCompatibleVehicles();
    protected abstract void ReplaceVehicles(VehicleInfo info);

    protected VehicleSelector()
    {
    }

    /// <summary>
    /// One entry of the compatible list: a loaded VehicleInfo prefab index and whether it may be
    /// picked. Entries that can't be picked are still listed, but disabled.
    /// </summary>
    public struct Item
    {
        public uint m_prefabIndex;
        public bool m_selectable;
    }
}
