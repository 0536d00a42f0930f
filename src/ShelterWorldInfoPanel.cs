/*
 * Drives the info panel for a shelter building. Each refresh reads the selected building's record
 * from the BuildingManager buffer to fill its labels, thumbnail, service icon and three supply
 * bars. Player actions go back through actions queued on the SimulationManager: the on/off
 * checkbox maps to the production rate, and the evacuation button maps to the emptying state.
 * Relocation hands the building to the BuildingTool and fades this panel out behind a shared
 * moving panel. Update then watches each frame until the tool's completion callback reopens the
 * panel on the building's new ID. The route buttons start or remove the evacuation bus line tied
 * to the building.
 */
using ColossalFramework;
using ColossalFramework.Globalization;
using ColossalFramework.Plugins;
using ColossalFramework.UI;
using System;
using System.Collections;
using UnityEngine;

public class ShelterWorldInfoPanel : BuildingWorldInfoPanel
{
    #region Fields

    private UIButton m_MoveButton;
    private UIComponent m_MovingPanel;
    private UILabel m_Type;
    private UILabel m_Status;
    private UILabel m_Upkeep;
    private UISprite m_Thumbnail;
    private UILabel m_BuildingInfo;
    private UILabel m_BuildingDesc;
    private UISprite m_BuildingService;
    private UILabel m_ProgressLabelWater;
    private UILabel m_ProgressLabelFood;
    private UILabel m_ProgressLabelPower;
    private UIProgressBar m_ProgressBarWater;
    private UIProgressBar m_ProgressBarFood;
    private UIProgressBar m_ProgressBarPower;
    private UICheckBox m_OnOff;
    /// <summary>
    /// Set by OnRelocateBuilding and cleared by the moving panel's close button, by Update's cancel
    /// check or by RelocateCompleted. OnHide reads it to decide whether the completion handler is
    /// still subscribed.
    /// </summary>
    private bool m_IsRelocating = false;

    UIButton m_EvacButton;
    /// <summary>
    /// Text colours applied by RefreshEvacButton: m_EvacColor when isEvacuating reports false,
    /// m_ReleaseColor when it reports true.
    /// </summary>
    public Color m_EvacColor;
    public Color m_ReleaseColor;

    #endregion

    #region Properties

    /// <summary>
    /// Looks up the shared "MovingPanel" by name on first access only, hooks its Close button and
    /// hides it. Later calls return the cached reference, so the close handler is attached once.
    /// </summary>
    public UIComponent movingPanel
    {
        get
        {
            if (m_MovingPanel == null)
            {
                m_MovingPanel = UIView.Find("MovingPanel");
                ((UIComponent)m_MovingPanel.Find<UIButton>("Close")).eventClick += this.OnMovingPanelCloseClicked;
                m_MovingPanel.Hide();
            }
            return m_MovingPanel;
        }
    }

    /// <summary>
    /// Enabled means a non-zero production rate; with no BuildingManager or building ID 0 it
    /// reports false. The setter does not change the building itself but queues ToggleBuilding on
    /// the simulation thread, so the getter can return the old value until that action has run.
    /// </summary>
    public bool isCityServiceEnabled
    {
        get
        {
            if (Singleton<BuildingManager>.exists && m_InstanceID.Building != 0)
            {
                return !(Singleton<BuildingManager>.instance.m_buildings.m_buffer[m_InstanceID.Building].m_productionRate == 0);
            }
            return false;
        }
        set
        {
            if (Singleton<SimulationManager>.exists && m_InstanceID.Building != 0)
            {
                Singleton<SimulationManager>.instance.AddAction(ToggleBuilding(m_InstanceID.Building, value));
            }
        }
    }

    /// <summary>
    /// Runs as a queued simulation action: sets the rate to 100 for on or 0 for off through the
    /// building's own AI. The buffer entry is passed by ref, so the AI edits the stored record.
    /// </summary>
    private IEnumerator ToggleBuilding(ushort id, bool value)
    {
        if (Singleton<BuildingManager>.exists)
        {
            BuildingInfo info = Singleton<BuildingManager>.instance.m_buildings.m_buffer[id].Info;
            info.m_buildingAI.SetProductionRate(id, ref Singleton<BuildingManager>.instance.m_buildings.m_buffer[id], value ? (byte)100 : (byte)0);
        }

        yield return 0;

        yield break;
    }

    #endregion

    #region Callbacks

    /// <summary>
    /// Resolves child controls by name once, after base.Start. Only the evacuation button and the
    /// On/Off checkbox get handlers here; RelocateAction is only enabled or disabled later, in
    /// UpdateBindings.
    /// </summary>
    protected override void Start()
    {
        base.Start();

        m_Type = base.Find<UILabel>("Type");
        m_Status = base.Find<UILabel>("Status");
        m_Upkeep = base.Find<UILabel>("Upkeep");
        m_Thumbnail = base.Find<UISprite>("Thumbnail");
        m_BuildingInfo = base.Find<UILabel>("Info");
        m_BuildingDesc = base.Find<UILabel>("Desc");
        m_BuildingService = base.Find<UISprite>("Service");
        m_ProgressLabelWater = base.Find<UILabel>("ProgressLabelWater");
        m_ProgressLabelFood = base.Find<UILabel>("ProgressLabelFood");
        m_ProgressLabelPower = base.Find<UILabel>("ProgressLabelPower");
        m_ProgressBarWater = base.Find<UIProgressBar>("ProgressBarWater");
        m_ProgressBarFood = base.Find<UIProgressBar>("ProgressBarFood");
        m_ProgressBarPower = base.Find<UIProgressBar>("ProgressBarPower");

        m_EvacButton = base.Find<UIButton>("EvacButton");
        m_EvacButton.eventClicked += OnEvacButtonClicked; ;

        m_MoveButton = base.Find<UIButton>("RelocateAction");

        m_OnOff = base.Find<UICheckBox>("On/Off");
        m_OnOff.eventCheckChanged += OnOnOffCheck;
    }

    /// <summary>
    /// Forwards the checkbox value to the setter, which queues the change rather than applying it
    /// immediately.
    /// </summary>
    void OnOnOffCheck(UIComponent comp, bool value)
    {
        this.isCityServiceEnabled = value;
    }

    #endregion

    #region Controls

    /// <summary>
    /// The getter reports true while the Downgrading flag is clear. The setter queues
    /// ToggleEmptying with the negated value. Example: the flag is set, so the getter returns
    /// false; a click then sets true, which calls SetEmptying with false.
    /// </summary>
    public bool isEvacuating
    {
        get
        {
            if (Singleton<BuildingManager>.exists && m_InstanceID.Building != 0)
            {
                return (Singleton<BuildingManager>.instance.m_buildings.m_buffer[m_InstanceID.Building].m_flags & Building.Flags.Downgrading) == Building.Flags.None;
            }
            return false;
        }
        set
        {
            if (Singleton<SimulationManager>.exists && m_InstanceID.Building != 0)
            {
                Singleton<SimulationManager>.instance.AddAction(ToggleEmptying(m_InstanceID.Building, !value));
            }
        }
    }

    /// <summary>
    /// Same pattern as ToggleBuilding: runs on the simulation thread and passes the buffer entry by
    /// ref to the AI's SetEmptying.
    /// </summary>
    private IEnumerator ToggleEmptying(ushort id, bool value)
    {
        if (Singleton<BuildingManager>.exists)
        {
            BuildingInfo info = Singleton<BuildingManager>.instance.m_buildings.m_buffer[id].Info;
            info.m_buildingAI.SetEmptying(id, ref Singleton<BuildingManager>.instance.m_buildings.m_buffer[id], value);
        }

        yield return 0;

        yield break;
    }

    #endregion

    /// <summary>
    /// The toggle is queued, so this immediate refresh may still read the old flags. UpdateBindings
    /// also calls RefreshEvacButton, so the label catches up on a later refresh.
    /// </summary>
    void OnEvacButtonClicked(UIComponent component, UIMouseEventParameter eventParam)
    {
        this.isEvacuating = !this.isEvacuating;
        this.RefreshEvacButton();
    }

    private void RefreshEvacButton()
    {
        if (this.isEvacuating)
        {
            m_EvacButton.text = Locale.Get("SHELTER_RELEASE");
            m_EvacButton.tooltip = Locale.Get("SHELTER_RELEASE_TOOLTIP");
            m_EvacButton.textColor = m_ReleaseColor;
            m_EvacButton.focusedTextColor = m_ReleaseColor;
        }
        else
        {
            m_EvacButton.text = Locale.Get("SHELTER_EVACUATE");
            m_EvacButton.tooltip = Locale.Get("SHELTER_EVACUATE_TOOLTIP");
            m_EvacButton.textColor = m_EvacColor;
            m_EvacButton.focusedTextColor = m_EvacColor;
        }
    }

    void OnMovingPanelCloseClicked(UIComponent comp, UIMouseEventParameter p)
    {
        m_IsRelocating = false;

        ToolsModifierControl.GetTool<BuildingTool>().CancelRelocate();
    }

    /// <summary>
    /// Clears the camera target and fades this panel's opacity from 1 to 0 over 0.33 seconds, then
    /// hides it through the UI library by this class's type name. At the same time the moving panel
    /// shows "BUILDING_MOVING" formatted with the building name.
    /// </summary>
    void TempHide()
    {
        ToolsModifierControl.cameraController.ClearTarget();

        ValueAnimator.Animate("Relocating", delegate (float val)
        {
            component.opacity = val;
        }, new AnimatedFloat(1f, 0f, 0.33f), delegate
        {
            UIView.library.Hide(GetType().Name);
        });

        movingPanel.Find<UILabel>("MovingLabel").text = LocaleFormatter.FormatGeneric("BUILDING_MOVING", new object[] { this.buildingName });
        movingPanel.Show();
    }

    /// <summary>
    /// Reverses TempHide: hides the moving panel, reopens this panel at the given position and
    /// target, and fades its opacity from 0 to 1 under the same "Relocating" animation key.
    /// </summary>
    public void TempShow(Vector3 worldPosition, InstanceID instanceID)
    {
        movingPanel.Hide();

        Show<ShelterWorldInfoPanel>(worldPosition, instanceID);

        ValueAnimator.Animate("Relocating", delegate (float val)
        {
            component.opacity = val;
        }, new AnimatedFloat(0f, 1f, 0.33f));
    }

    /// <summary>
    /// While relocating, the moving panel is shown again whenever the BuildingTool is current, the
    /// target is valid, the tool has a relocate ID and the panel is hidden. If the target is no
    /// longer valid, or the tool's m_relocate has dropped to 0, it resets the toolbar, hides the
    /// moving panel and ends relocation. If no BuildingTool is current and the target is still
    /// valid, neither branch runs and relocation stays active.
    /// </summary>
    private void Update()
    {
        if (m_IsRelocating)
        {
            BuildingTool currentTool = ToolsModifierControl.GetCurrentTool<BuildingTool>();
            if (currentTool != null && this.IsValidTarget() && currentTool.m_relocate != 0 && !movingPanel.isVisible)
            {
                movingPanel.Show();
            }
            else if (!this.IsValidTarget() || (currentTool != null && currentTool.m_relocate == 0))
            {
                ToolsModifierControl.mainToolbar.ResetLastTool();
                movingPanel.Hide();
                m_IsRelocating = false;
            }
        }
    }

    /// <summary>
    /// Unsubscribes itself first, so each OnRelocateBuilding subscription fires once. It adopts
    /// newID unless newID is empty. If the building is still valid and the BuildingTool is still
    /// current, it switches to the DefaultTool and reopens the panel at the building. The height is
    /// raised by 0.8 of the y of the third value GetPosition returns: for example, a y of 20 lifts
    /// the panel by 16. If the target is gone, it hides the moving panel, restores the default tool
    /// if the BuildingTool was current, and closes the panel.
    /// </summary>
    private void RelocateCompleted(InstanceID newID)
    {
        if (ToolsModifierControl.GetTool<BuildingTool>() != null)
        {
            ToolsModifierControl.GetTool<BuildingTool>().m_relocateCompleted -= this.RelocateCompleted;
        }
        m_IsRelocating = false;
        if (!newID.IsEmpty)
        {
            m_InstanceID = newID;
        }
        if (this.IsValidTarget())
        {
            BuildingTool buildingTool = ToolsModifierControl.GetTool<BuildingTool>();
            if (buildingTool == ToolsModifierControl.GetCurrentTool<BuildingTool>())
            {
                ToolsModifierControl.SetTool<DefaultTool>();
                Vector3 position;
                Quaternion quaternion;
                Vector3 vector;
                if (InstanceManager.GetPosition(this.m_InstanceID, out position, out quaternion, out vector))
                {
                    position.y += vector.y * 0.8f;
                }
                this.TempShow(position, this.m_InstanceID);
            }
        }
        else
        {
            movingPanel.Hide();
            BuildingTool currentTool = ToolsModifierControl.GetTool<BuildingTool>();
            if (currentTool == ToolsModifierControl.GetCurrentTool<BuildingTool>())
            {
                ToolsModifierControl.SetTool<DefaultTool>();
            }
            this.Hide();
        }
    }

    /// <summary>
    /// The completion handler is only subscribed while relocating, so it is removed only in that
    /// case. Reading movingPanel here may also perform its first lookup.
    /// </summary>
    protected override void OnHide()
    {
        if (m_IsRelocating && ToolsModifierControl.GetTool<BuildingTool>() != null)
        {
            ToolsModifierControl.GetTool<BuildingTool>().m_relocateCompleted -= RelocateCompleted;
        }

        movingPanel.Hide();
    }

    /// <summary>
    /// Syncs the checkbox to the new building without firing OnOnOffCheck. The handler is detached
    /// while isChecked is set, so the value just read is not queued back as a ToggleBuilding
    /// action.
    /// </summary>
    protected override void OnSetTarget()
    {
        this.RefreshEvacButton();

        bool isCityServiceEnabled = this.isCityServiceEnabled;

        if (m_OnOff.isChecked != isCityServiceEnabled)
        {
            m_OnOff.eventCheckChanged -= OnOnOffCheck;
            m_OnOff.isChecked = isCityServiceEnabled;
            m_OnOff.eventCheckChanged += OnOnOffCheck;
        }

        base.OnSetTarget();
    }

    /// <summary>
    /// Runs only when the target is a building with a non-zero ID.
    /// </summary>
    protected override void UpdateBindings()
    {
        base.UpdateBindings();

        if (Singleton<BuildingManager>.exists && m_InstanceID.Type == InstanceType.Building && m_InstanceID.Building != 0)
        {
            ushort buildingID = m_InstanceID.Building;
            BuildingManager instance = Singleton<BuildingManager>.instance;
            BuildingInfo info = instance.m_buildings.m_buffer[buildingID].Info;
            BuildingAI ai = info.m_buildingAI;           
            ShelterAI shelterAI = ai as ShelterAI;

            m_Type.text = Singleton<BuildingManager>.instance.GetDefaultBuildingName(buildingID, InstanceID.Empty);
            m_Status.text = ai.GetLocalizedStatus(buildingID, ref instance.m_buildings.m_buffer[(int)m_InstanceID.Building]);
            m_Upkeep.text = LocaleFormatter.FormatUpkeep(ai.GetResourceRate(buildingID, ref instance.m_buildings.m_buffer[(int)buildingID], EconomyManager.Resource.Maintenance), false);

            m_Thumbnail.atlas = info.m_Atlas;
            m_Thumbnail.spriteName = info.m_Thumbnail;
            if (m_Thumbnail.atlas != null && !string.IsNullOrEmpty(m_Thumbnail.spriteName))
            {
                UITextureAtlas.SpriteInfo spriteInfo = m_Thumbnail.atlas[m_Thumbnail.spriteName];
                if (spriteInfo != null)
                {
                    m_Thumbnail.size = spriteInfo.pixelSize;
                }
            }
            m_BuildingDesc.text = info.GetLocalizedDescriptionShort();
            m_BuildingInfo.text = ai.GetLocalizedStats(buildingID, ref instance.m_buildings.m_buffer[buildingID]);

            // Disaster-service buildings are shown with the FireDepartment icon. A service of None
            // hides the icon; any other service picks sprite "ToolbarIcon" plus the service name,
            // with a MAIN_TOOL tooltip.
            ItemClass.Service service = info.GetService();
            if (service == ItemClass.Service.Disaster)
            {
                service = ItemClass.Service.FireDepartment;
            }
            if (service != ItemClass.Service.None)
            {
                string value = Utils.GetNameByValue<ItemClass.Service>(service, "Game");
                m_BuildingService.spriteName = "ToolbarIcon" + value;
                m_BuildingService.tooltip = Locale.Get("MAIN_TOOL", value);
            }
            m_BuildingService.isVisible = (service != ItemClass.Service.None);

            // The move button is enabled only when the building has an AI and that AI reports the
            // building can be relocated.
            m_MoveButton.isEnabled = ((ai != null)
                                      ? ai.CanBeRelocated(buildingID, ref instance.m_buildings.m_buffer[buildingID])
                                      : false);

            this.RefreshEvacButton();

            // The three status calls fill each bar's value and maximum. Each label is the rounded
            // percentage: water 37 of 50 gives 37/50*100 = 74. The float cast keeps the division
            // from truncating to 0.
            int value1, max1;
            int value2, max2;
            int value3, max3;
            shelterAI.GetWaterStatus(m_InstanceID.Building, ref instance.m_buildings.m_buffer[buildingID], out value1, out max1);
            shelterAI.GetFoodStatus(m_InstanceID.Building, ref instance.m_buildings.m_buffer[buildingID], out value2, out max2);
            shelterAI.GetElectricityStatus(m_InstanceID.Building, ref instance.m_buildings.m_buffer[buildingID], out value3, out max3);

            m_ProgressBarWater.value = value1;
            m_ProgressBarWater.maxValue = max1;
            m_ProgressLabelWater.text = Mathf.Round((float)value1 / max1 * 100).ToString();
            m_ProgressBarFood.value = value2;
            m_ProgressBarFood.maxValue = max2;
            m_ProgressLabelFood.text = Mathf.Round((float)value2 / max2 * 100).ToString();
            m_ProgressBarPower.value = value3;
            m_ProgressBarPower.maxValue = max3;
            m_ProgressLabelPower.text = Mathf.Round((float)value3 / max3 * 100).ToString();
        }
    }

    /// <summary>
    /// Subscribes to the completion event before switching tools. keepThisWorldInfoPanel is set
    /// before SetTool is called. The tool's prefab is cleared and m_relocate set to this building;
    /// Update and RelocateCompleted later check that same field.
    /// </summary>
    public void OnRelocateBuilding()
    {
        if(ToolsModifierControl.GetTool<BuildingTool>() != null)
        {
            ToolsModifierControl.GetTool<BuildingTool>().m_relocateCompleted += this.RelocateCompleted;
        }

        ToolsModifierControl.keepThisWorldInfoPanel = true;
        BuildingTool buildingTool = ToolsModifierControl.SetTool<BuildingTool>();
        buildingTool.m_prefab = null;
        buildingTool.m_relocate = m_InstanceID.Building;
        m_IsRelocating = true;

        TempHide();
    }

    /// <summary>
    /// Needs an evacuation bus TransportInfo and a non-zero building. Switches to the
    /// TransportTool, tied to this building. On the simulation thread it then starts editing the
    /// building's line and deactivates the escape routes.
    /// </summary>
    public void OnDrawRoute()
    {
        TransportInfo info = Singleton<TransportManager>.instance.GetTransportInfo(TransportInfo.TransportType.EvacuationBus);
        ushort buildingID = m_InstanceID.Building;

        if(info != null && buildingID != 0)
        {
            TransportTool tool = ToolsModifierControl.SetTool<TransportTool>() as TransportTool;

            if (tool != null)
            {
                tool.m_prefab = info;
                tool.m_building = buildingID;
                Singleton<SimulationManager>.instance.AddAction(() =>
                {
                    tool.StartEditingBuildingLine(info, buildingID);

                    Singleton<BuildingManager>.instance.m_escapeRoutes.Deactivate();
                });
            }
        }
    }

    /// <summary>
    /// The line lookup happens inside the queued action, so it reflects the state when the action
    /// runs. A result of 0 means no line, and nothing is released.
    /// </summary>
    public void OnDeleteRoute()
    {
        ushort buildingID = m_InstanceID.Building;

        if (buildingID != 0)
        {
            Singleton<SimulationManager>.instance.AddAction(() =>
            {
                ushort line = TransportTool.FindBuildingLine(buildingID);

                if (line != 0)
                {
                    Singleton<TransportManager>.instance.ReleaseLine(line);
                }
            });
        }
    }
}
