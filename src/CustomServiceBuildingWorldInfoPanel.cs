/*
 * Drives the info panel for a selected service building. It mirrors the building's production rate
 * in an on/off checkbox, offers a rebuild button when the building has collapsed, and lets the
 * player move the building with the building tool. Toggling and rebuilding are not applied from UI
 * handlers but queued with SimulationManager.AddAction, so they run as simulation actions.
 * Relocation spans several calls tied together by m_IsRelocating: OnRelocateBuilding subscribes to
 * the tool's completion event and swaps this panel for the moving panel, Update watches the tool
 * each frame, and RelocateCompleted or OnHide unsubscribe.
 */
using ColossalFramework;
using ColossalFramework.Globalization;
using ColossalFramework.UI;
using ICities;
using System;
using System.Collections;
using UnityEngine;

public partial class CustomServiceBuildingWorldInfoPanel : BuildingWorldInfoPanel
{
    private UICheckBox m_OnOff;
    /// <summary>
    /// Set when relocation starts; cleared by RelocateCompleted, by the moving panel's Close
    /// button, or by Update once the tool has stopped relocating.
    /// </summary>
    private bool m_IsRelocating;
    private UIPanel m_ActionPanel;
    private UIButton m_RebuildButton;
    private UIComponent m_MovingPanel;

    public UIComponent movingPanel
    {
        get
        {
            // The Close handler is attached only inside this null check, so one panel instance
            // wires it once; later reads return the cached reference.
            if (this.m_MovingPanel == null)
            {
                this.m_MovingPanel = UIView.Find("MovingPanel");
                ((UIButton)this.m_MovingPanel.Find<UIButton>("Close")).eventClick += new MouseEventHandler(this.OnMovingPanelCloseClicked);
                this.m_MovingPanel.Hide();
            }
            return this.m_MovingPanel;
        }
    }

    public bool isCityServiceEnabled
    {
        get
        {
            // Enabled means a nonzero production rate; with no manager or no selected building (id
            // 0) this reads false.
            if (Singleton<BuildingManager>.exists && this.m_InstanceID.Building != (ushort)0)
                return (int)Singleton<BuildingManager>.instance.m_buildings.m_buffer[(int)this.m_InstanceID.Building].m_productionRate != 0;
            return false;
        }
        set
        {
            if (!Singleton<SimulationManager>.exists || this.m_InstanceID.Building == (ushort)0)
                return;
            // Nothing changes on the building immediately: the new state reaches it when the
            // queued ToggleBuilding runs on a later simulation step.
            Singleton<SimulationManager>.instance.AddAction(this.ToggleBuilding(this.m_InstanceID.Building, value));
        }
    }

    protected override void Start()
    {
        base.Start();
        this.m_ActionPanel = this.Find<UIPanel>("ActionPanel");
        this.m_RebuildButton = this.Find<UIButton>("RebuildButton");
        // Hidden until UpdateBindings finds the building collapsed.
        this.m_RebuildButton.isVisible = false;
        this.m_OnOff = this.Find<UICheckBox>("On/Off");
        this.m_OnOff.eventCheckChanged += new PropertyChangedEventHandler<bool>(this.OnOnOffChanged);
    }

    private void OnOnOffChanged(UIComponent comp, bool value)
    {
        this.isCityServiceEnabled = value;
    }

    private bool IsDisasterServiceRequired()
    {
        ushort building = this.m_InstanceID.Building;
        // A collapsed building with m_levelUpProgress of 255 counts as ready to rebuild; any other
        // value means disaster services are still needed. CanRebuild uses the same 255 test.
        if ((int)building != 0)
            return (int)Singleton<BuildingManager>.instance.m_buildings.m_buffer[(int)building].m_levelUpProgress != (int)byte.MaxValue;
        return false;
    }

    protected override void UpdateBindings()
    {
        base.UpdateBindings();
        // Refresh picks one of three states: collapsed shows the rebuild button and hides the
        // action panel; burning hides the action panel and leaves the rebuild button as it was;
        // otherwise the action panel shows and the rebuild button hides.
        if (!Singleton<BuildingManager>.exists || this.m_InstanceID.Type != InstanceType.Building || this.m_InstanceID.Building == (ushort)0)
            return;
        ushort building = this.m_InstanceID.Building;
        BuildingManager instance = Singleton<BuildingManager>.instance;
        Building building1 = instance.m_buildings.m_buffer[(int)building];
        BuildingInfo info = building1.Info;
        BuildingAI buildingAi = info.m_buildingAI;
        if ((building1.m_flags & global::Building.Flags.Collapsed) != global::Building.Flags.None)
        {
            // The tooltip either explains why rebuilding is blocked or shows the price, which is
            // the relocation cost charged in OnRebuildClicked.
            this.m_RebuildButton.tooltip = this.IsDisasterServiceRequired() ? Locale.Get("CITYSERVICE_TOOLTIP_DISASTERSERVICEREQUIRED") : LocaleFormatter.FormatCost(buildingAi.GetRelocationCost(), false);
            this.m_RebuildButton.isVisible = Singleton<LoadingManager>.instance.SupportsExpansion(Expansion.NaturalDisasters);
            this.m_RebuildButton.isEnabled = this.CanRebuild();
            this.m_ActionPanel.isVisible = false;
        }
        else if ((int)building1.m_fireIntensity > 0)
        {
            this.m_ActionPanel.isVisible = false;
        }
        else
        {
            this.m_RebuildButton.isVisible = false;
            this.m_ActionPanel.isVisible = true;
        }
    }

    public void OnRebuildClicked()
    {
        ushort buildingID = this.m_InstanceID.Building;
        if ((int)buildingID == 0)
            return;
        Singleton<SimulationManager>.instance.AddAction((System.Action)(() =>
        {
            BuildingManager instance = Singleton<BuildingManager>.instance;
            BuildingInfo info = instance.m_buildings.m_buffer[(int)buildingID].Info;
            // Re-checked inside the action because the building may have been rebuilt or removed
            // between the click and the queued action running; without it the cost would be
            // charged with nothing collapsed.
            if ((object)info == null || (instance.m_buildings.m_buffer[(int)buildingID].m_flags & global::Building.Flags.Collapsed) == global::Building.Flags.None)
                return;
            int relocationCost = info.m_buildingAI.GetRelocationCost();
            Singleton<EconomyManager>.instance.FetchResource(EconomyManager.Resource.Construction, relocationCost, info.m_class);
            Vector3 position = instance.m_buildings.m_buffer[(int)buildingID].m_position;
            float angle = instance.m_buildings.m_buffer[(int)buildingID].m_angle;
            // Passing the existing id relocates the main building in place, so it keeps its id and
            // only sub-buildings are created anew.
            this.RebuildBuilding(info, position, angle, buildingID, info.m_fixedHeight);
            if (info.m_subBuildings != null && info.m_subBuildings.Length != 0)
            {
                Matrix4x4 matrix4x4 = new Matrix4x4();
                // Building angles are radians; the factor converts to degrees for
                // Quaternion.AngleAxis. Sub-building positions are local to the parent, so this
                // matrix maps them into world space.
                matrix4x4.SetTRS(position, Quaternion.AngleAxis((float)((double)angle * 57.2957801818848), Vector3.down), Vector3.one);
                for (int layer = 0; layer < info.m_subBuildings.Length; ++layer)
                {
                    BuildingInfo buildingInfo = info.m_subBuildings[layer].m_buildingInfo;
                    Vector3 vector3 = matrix4x4.MultiplyPoint(info.m_subBuildings[layer].m_position);
                    // Sub-building angles are stored in degrees; converted to radians and added to
                    // the parent's, so 90 degrees on a parent at 0.5 rad gives about 2.07 rad.
                    float newAngle = info.m_subBuildings[layer].m_angle * ((float)Math.PI / 180f) + angle;
                    bool fixedHeight = info.m_subBuildings[layer].m_fixedHeight;
                    ushort buildingID1 = this.RebuildBuilding(buildingInfo, vector3, newAngle, (ushort)0, fixedHeight);
                    // Links form a chain, not a star: with sub-buildings A and B, main.sub = A,
                    // A.parent = main, then A.sub = B, B.parent = A. If a creation returns 0 the
                    // link is skipped and the next one attaches to the last building that was
                    // created.
                    if ((int)buildingID != 0 && (int)buildingID1 != 0)
                    {
                        instance.m_buildings.m_buffer[(int)buildingID].m_subBuilding = buildingID1;
                        instance.m_buildings.m_buffer[(int)buildingID1].m_parentBuilding = buildingID;
                        instance.m_buildings.m_buffer[(int)buildingID1].m_flags |= global::Building.Flags.Untouchable;
                        buildingID = buildingID1;
                    }
                }
            }
        }));
    }

    private IEnumerator ToggleBuilding(ushort id, bool value)
    {
        if (Singleton<BuildingManager>.exists)
        {
            BuildingInfo info = Singleton<BuildingManager>.instance.m_buildings.m_buffer[(int)id].Info;
            // 100 is full production and 0 switches the building off; the single yield ends the
            // action after one step.
            info.m_buildingAI.SetProductionRate(id, ref Singleton<BuildingManager>.instance.m_buildings.m_buffer[(int)id], value ? (byte)100 : (byte)0);
        }
        yield return (object)0;
    }

    /// <summary>
    /// Returns the id of the relocated or newly created building, or 0 when creation fails. A
    /// nonzero id moves that building; zero creates one, sets FixedHeight if asked and advances the
    /// build index. Notices, coverage and the placement effect follow only on success.
    /// </summary>
    private ushort RebuildBuilding(BuildingInfo info, Vector3 position, float angle, ushort buildingID, bool fixedHeight)
    {
        ushort buildingID1 = (ushort)0;
        bool flag = false;
        if ((int)buildingID != 0)
        {
            Singleton<BuildingManager>.instance.RelocateBuilding(buildingID, position, angle);
            buildingID1 = buildingID;
            flag = true;
        }
        else if (Singleton<BuildingManager>.instance.CreateBuilding(out buildingID1, ref Singleton<SimulationManager>.instance.m_randomizer, info, position, angle, 0, Singleton<SimulationManager>.instance.m_currentBuildIndex))
        {
            if (fixedHeight)
                Singleton<BuildingManager>.instance.m_buildings.m_buffer[(int)buildingID1].m_flags |= global::Building.Flags.FixedHeight;
            ++Singleton<SimulationManager>.instance.m_currentBuildIndex;
            flag = true;
        }
        if (flag)
        {
            int publicServiceIndex = ItemClass.GetPublicServiceIndex(info.m_class.m_service);
            // An index of -1 means the service is not a public service, so guide notices and
            // coverage are left alone.
            if (publicServiceIndex != -1)
            {
                Singleton<BuildingManager>.instance.m_buildingDestroyed2.Disable();
                Singleton<GuideManager>.instance.m_serviceNotUsed[publicServiceIndex].Disable();
                Singleton<GuideManager>.instance.m_serviceNeeded[publicServiceIndex].Deactivate();
                Singleton<CoverageManager>.instance.CoverageUpdated(info.m_class.m_service, info.m_class.m_subService, info.m_class.m_level);
            }
            BuildingTool.DispatchPlacementEffect(info, 0, position, angle, info.m_cellWidth, info.m_cellLength, false, false);
        }
        return buildingID1;
    }

    public void OnBudgetClicked()
    {
        // Does nothing while the economy feature is locked; otherwise opens the economy panel at
        // tab index 1 and closes this panel.
        if (!ToolsModifierControl.IsUnlocked(UnlockManager.Feature.Economy))
            return;
        ToolsModifierControl.mainToolbar.ShowEconomyPanel(1);
        this.Hide();
    }

    public bool CanRebuild()
    {
        ushort building = this.m_InstanceID.Building;
        if ((int)building != 0 && (int)Singleton<BuildingManager>.instance.m_buildings.m_buffer[(int)building].m_levelUpProgress == (int)byte.MaxValue)
        {
            BuildingInfo info = Singleton<BuildingManager>.instance.m_buildings.m_buffer[(int)building].Info;
            if (info != null)
            {
                int relocationCost = info.m_buildingAI.GetRelocationCost();
                // PeekResource returning the full amount means the funds cover the cost: cost 5000
                // and a peek of 5000 gives true, any smaller return gives false.
                if (Singleton<EconomyManager>.instance.PeekResource(EconomyManager.Resource.Construction, relocationCost) == relocationCost)
                    return true;
            }
        }
        return false;
    }

    public void OnRelocateBuilding()
    {
        // Subscribing happens before the tool switch so the completion callback reaches
        // RelocateCompleted.
        if (ToolsModifierControl.GetTool<BuildingTool>() != null)
            ToolsModifierControl.GetTool<BuildingTool>().m_relocateCompleted += new BuildingTool.RelocateCompleted(this.RelocateCompleted);
        ToolsModifierControl.keepThisWorldInfoPanel = true;
        BuildingTool buildingTool = ToolsModifierControl.SetTool<BuildingTool>();
        buildingTool.m_prefab = null;
        // A null prefab with m_relocate set to this building puts the tool in move mode for the
        // selected building.
        buildingTool.m_relocate = this.m_InstanceID.Building;
        this.m_IsRelocating = true;
        this.TempHide();
    }

    private void TempHide()
    {
        ToolsModifierControl.cameraController.ClearTarget();
        // Fades opacity from 1 to 0 over 0.33 seconds, then hides this panel by its type name; the
        // moving panel named after the building takes its place.
        ValueAnimator.Animate("Relocating", (Action<float>)(val => this.component.opacity = val), new AnimatedFloat(1f, 0.0f, 0.33f), (Action)(() => UIView.library.Hide(this.GetType().Name)));
        ((UITextComponent)this.movingPanel.Find<UILabel>("MovingLabel")).text = LocaleFormatter.FormatGeneric("BUILDING_MOVING", (object)this.buildingName);
        this.movingPanel.Show();
    }

    public void TempShow(Vector3 worldPosition, InstanceID instanceID)
    {
        this.movingPanel.Hide();
        this.ShowPanel(worldPosition, instanceID);
        // Reverses TempHide: the moving panel goes away and this panel fades back in from 0 to 1.
        ValueAnimator.Animate("Relocating", (Action<float>)(val => this.component.opacity = val), new AnimatedFloat(0.0f, 1f, 0.33f));
    }

    protected virtual void ShowPanel(Vector3 worldPosition, InstanceID instanceID)
    {
        WorldInfoPanel.Show<CustomServiceBuildingWorldInfoPanel>(worldPosition, instanceID);
    }

    protected virtual void Update()
    {
        if (this.m_IsRelocating)
        {
            BuildingTool tool = ToolsModifierControl.GetCurrentTool<BuildingTool>();
            // While the tool is still moving a valid building, re-show the moving panel if it was
            // hidden and skip the rest of this frame.
            if ((UnityEngine.Object)tool != (UnityEngine.Object)null && this.IsValidTarget() && (tool.m_relocate != 0 && !this.movingPanel.isVisible))
            {
                this.movingPanel.Show();
                return;
            }
            // An invalid target, or a building tool no longer relocating, means the move ended
            // without RelocateCompleted, so the toolbar, moving panel and flag are reset here.
            if (!this.IsValidTarget() || (UnityEngine.Object)tool != (UnityEngine.Object)null && tool.m_relocate == 0)
            {
                ToolsModifierControl.mainToolbar.ResetLastTool();
                this.movingPanel.Hide();
                this.m_IsRelocating = false;
            }
        }
        if (!this.component.isVisible)
            return;
        bool isCityServiceEnabled = this.isCityServiceEnabled;
        if (this.m_OnOff.isChecked == isCityServiceEnabled)
            return;
        // Detaching the handler while syncing stops the change event from queuing a redundant
        // ToggleBuilding for a value the building already has.
        this.m_OnOff.eventCheckChanged -= new PropertyChangedEventHandler<bool>(this.OnOnOffChanged);
        this.m_OnOff.isChecked = isCityServiceEnabled;
        this.m_OnOff.eventCheckChanged += new PropertyChangedEventHandler<bool>(this.OnOnOffChanged);
    }

    private void OnMovingPanelCloseClicked(UIComponent comp, UIMouseEventParameter p)
    {
        this.m_IsRelocating = false;
        // Clearing the flag first lets Update skip its relocation checks once the tool cancels.
        ToolsModifierControl.GetTool<BuildingTool>().CancelRelocate();
    }

    private void RelocateCompleted(InstanceID newID)
    {
        // Unsubscribes first so a later move started elsewhere does not call back into this panel.
        if ((UnityEngine.Object)ToolsModifierControl.GetTool<BuildingTool>() != (UnityEngine.Object)null)
            ToolsModifierControl.GetTool<BuildingTool>().m_relocateCompleted -= new BuildingTool.RelocateCompleted(this.RelocateCompleted);
        this.m_IsRelocating = false;
        // An empty id keeps the old target.
        if (!newID.IsEmpty)
            this.m_InstanceID = newID;
        if (this.IsValidTarget())
        {
            BuildingTool tool = ToolsModifierControl.GetTool<BuildingTool>();
            if ((UnityEngine.Object)tool == (UnityEngine.Object)ToolsModifierControl.GetCurrentTool<BuildingTool>())
            {
                ToolsModifierControl.SetTool<DefaultTool>();
                Vector3 worldPosition;
                Quaternion orientation;
                Vector3 size;
                if (InstanceManager.GetPosition(this.m_InstanceID, out worldPosition, out orientation, out size))
                    worldPosition.y += size.y * 0.8f;
                this.TempShow(worldPosition, this.m_InstanceID);
            }
        }
        else
        {
            // The building is no longer a valid target, so both panels close and the default tool
            // is restored if the building tool is still active.
            this.movingPanel.Hide();
            BuildingTool tool = ToolsModifierControl.GetTool<BuildingTool>();
            if ((UnityEngine.Object)tool == (UnityEngine.Object)ToolsModifierControl.GetCurrentTool<BuildingTool>())
                ToolsModifierControl.SetTool<DefaultTool>();
            this.Hide();
        }
    }

    protected override void OnHide()
    {
        // Unsubscribes only while relocating, matching the subscription made in
        // OnRelocateBuilding.
        if (this.m_IsRelocating && (UnityEngine.Object)ToolsModifierControl.GetTool<BuildingTool>() != (UnityEngine.Object)null)
            ToolsModifierControl.GetTool<BuildingTool>().m_relocateCompleted -= new BuildingTool.RelocateCompleted(this.RelocateCompleted);
        this.movingPanel.Hide();
    }
}
