/*
 * Implements a tree tool with two modes. Single mode places one tree per click, or assigns the
 * selected tree to the tree lanes of the road segment under the cursor. Brush mode scatters or
 * removes trees across a brush-shaped area while a mouse button is held. OnToolLateUpdate captures
 * the mouse ray. SimulationStep raycasts with it, picks the tree variation, computes
 * m_placementErrors and runs the brush or continues a segment-upgrade drag. OnToolGUI queues
 * CreateTree, UpgradeSegment or CancelUpgrading with the simulation manager, and the render
 * methods draw previews from m_cachedPosition and m_treeInfo. m_upgradedSegments is used by the
 * frame callbacks and by queued actions alike, so every access takes its Monitor lock.
 */
using ColossalFramework;
using ColossalFramework.Globalization;
using ColossalFramework.Packaging;
using ColossalFramework.Plugins;
using ColossalFramework.Steamworks;
using ColossalFramework.Math;
using ColossalFramework.Threading;
using ColossalFramework.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using System.Threading;
using UnityEngine;

public class TreeTool : ToolBase
{
    /// <summary>
    /// Brush paints over an area using m_brush and m_brushSize. Single acts once per click at the
    /// raycast hit, either placing a tree or upgrading a segment.
    /// </summary>
    public enum Mode
    {
        Brush,
        Single
    }

    /// <summary>
    /// The selected tree. In Brush mode a null prefab makes the left button erase, like the right
    /// button.
    /// </summary>
    public TreeInfo m_prefab;

    public Mode m_mode;

    /// <summary>
    /// Passed to the tool controller by SetBrush. ApplyBrush reads the controller's sampled 64x64
    /// BrushData.
    /// </summary>
    public Texture2D m_brush;

    /// <summary>
    /// Scales the brush weight into a per-cell chance out of 10000 per simulation step. At 0.1 with
    /// full weight 1, the chance is 0.1*(1.2-0.2)*10000 = 1000, which is 10%.
    /// </summary>
    public float m_strength = 0.1f;

    /// <summary>
    /// Brush diameter in world units. ApplyBrush uses half of it as the radius when it picks grid
    /// cells.
    /// </summary>
    public float m_brushSize = 200f;

    public CursorInfo m_buildCursor;

    /// <summary>
    /// Shown instead of m_buildCursor while a segment is targeted or an upgrade drag is under way.
    /// </summary>
    public CursorInfo m_upgradeCursor;

    /// <summary>
    /// The m_prefab value last seen by SimulationStep. A mismatch means the selection changed and a
    /// new variation must be picked.
    /// </summary>
    private TreeInfo m_wasPrefab = null;

    /// <summary>
    /// The concrete variation that is previewed and placed. In the asset editor it is m_prefab
    /// itself.
    /// </summary>
    private TreeInfo m_treeInfo;

    /// <summary>
    /// Written by SimulationStep from the raycast. m_cachedPosition copies it each late update for
    /// rendering and the info label.
    /// </summary>
    private Vector3 m_mousePosition;

    private Ray m_mouseRay;

    private float m_mouseRayLength;

    private bool m_mouseLeftDown;

    private bool m_mouseRightDown;

    /// <summary>
    /// Pending until the first raycast result, then holds the flags from the last SimulationStep.
    /// </summary>
    [NonSerialized]
    private ToolErrors m_placementErrors;

    /// <summary>
    /// True when the raycast hit the object being edited in the asset editor. CreateTree copies it
    /// onto the new tree there.
    /// </summary>
    private bool m_fixedHeight;

    /// <summary>
    /// The segment under the cursor that is not yet upgraded in the current drag. Zero means none,
    /// so a left click places a tree instead.
    /// </summary>
    private ushort m_upgradeSegment;

    private Vector3 m_cachedPosition;

    /// <summary>
    /// False while the cursor is over UI or hidden. SimulationStep then reports RaycastFailed.
    /// </summary>
    private bool m_mouseRayValid;

    /// <summary>
    /// Previews use copies of this randomizer, so peeking at the next free tree slot does not
    /// advance it.
    /// </summary>
    private Randomizer m_randomizer;

    /// <summary>
    /// True from the first segment upgrade of a left-button drag until the button is released.
    /// While it is set, SimulationStep upgrades each new segment the cursor crosses.
    /// </summary>
    private bool m_upgrading;

    /// <summary>
    /// Segments already upgraded in the current drag. They are excluded as targets, so a segment is
    /// not reassigned repeatedly while the cursor rests on it.
    /// </summary>
    private HashSet<ushort> m_upgradedSegments;

    /// <summary>
    /// A snapshot of m_upgradedSegments taken under the lock, so RenderOverlay can iterate without
    /// holding the lock.
    /// </summary>
    private FastList<ushort> m_tempUpgraded;

    protected override void Awake()
    {
        base.Awake();
        // The tick count is cast to int, which keeps only its low 32 bits, as the seed.
        this.m_randomizer = new Randomizer((int)System.DateTime.Now.Ticks);
        this.m_upgradedSegments = new System.Collections.Generic.HashSet<ushort>();
        this.m_tempUpgraded = new FastList<ushort>();
    }

    protected override void OnToolGUI(Event e)
    {
        // A press is counted only outside the UI. Releases are handled anywhere, so letting go
        // over a panel still clears the flags.
        if (!this.m_toolController.IsInsideUI && e.type == UnityEngine.EventType.MouseDown)
        {
            if (e.button == 0)
            {
                this.m_mouseLeftDown = true;
                // In Brush mode a click only sets the flags, and SimulationStep applies the brush
                // while they are held.
                if (this.m_mode == Mode.Single && this.m_prefab != null)
                {
                    // The choice uses the target found by the last SimulationStep: no segment and
                    // no drag means place a tree.
                    if (!this.m_upgrading && this.m_upgradeSegment == 0)
                    {
                        Singleton<SimulationManager>.instance.AddAction(this.CreateTree());
                    }
                    else
                    {
                        Singleton<SimulationManager>.instance.AddAction(this.UpgradeSegment());
                    }
                }
            }
            else if (e.button == 1)
            {
                this.m_mouseRightDown = true;
            }
        }
        else if (e.type == UnityEngine.EventType.MouseUp)
        {
            if (e.button == 0)
            {
                this.m_mouseLeftDown = false;

                // Each left release ends any upgrade drag and empties the set, so the same
                // segments can be upgraded again later.
                Singleton<SimulationManager>.instance.AddAction(this.CancelUpgrading());
            }
            else if (e.button == 1)
            {
                this.m_mouseRightDown = false;
            }
        }
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        this.ToolCursor = this.m_buildCursor;
        this.m_toolController.ClearColliding();
        this.m_placementErrors = ToolErrors.Pending;
        if (this.m_mode == Mode.Brush)
        {
            this.m_toolController.SetBrush(this.m_brush, this.m_mousePosition, this.m_brushSize);
        }
        else
        {
            this.m_toolController.SetBrush(null, Vector3.zero, 1f);
        }
        // Enabling the tool starts with no drag in progress and no segments remembered.
        m_upgrading = false;
        // Retries TryEnter with a timeout until the lock is obtained, which amounts to a blocking
        // wait.
        while (!Monitor.TryEnter(this.m_upgradedSegments, SimulationManager.SYNCHRONIZE_TIMEOUT))
        {
        }
        try
        {
            this.m_upgradedSegments.Clear();
        }
        finally
        {
            Monitor.Exit(this.m_upgradedSegments);
        }
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        this.ToolCursor = null;
        this.m_toolController.SetBrush(null, Vector3.zero, 1f);
        this.m_mouseLeftDown = false;
        this.m_mouseRightDown = false;
        this.m_placementErrors = ToolErrors.Pending;
        this.m_mouseRayValid = false;
        // Disabling clears all input and drag state, so re-enabling does not resume a drag.
        this.m_upgrading = false;
        while (!Monitor.TryEnter(this.m_upgradedSegments, SimulationManager.SYNCHRONIZE_TIMEOUT))
        {
        }
        try
        {
            this.m_upgradedSegments.Clear();
        }
        finally
        {
            Monitor.Exit(this.m_upgradedSegments);
        }
    }

    public override void RenderGeometry(RenderManager.CameraInfo cameraInfo)
    {
        // Read once into a local, because SimulationStep can replace m_treeInfo.
        TreeInfo prefab = this.m_treeInfo;
        // The ghost tree is drawn only when placement is valid and no segment is targeted or being
        // upgraded.
        if (this.m_mode == TreeTool.Mode.Single && prefab != null && this.m_placementErrors == ToolBase.ToolErrors.None && !this.m_toolController.IsInsideUI && Cursor.visible && !m_upgrading && m_upgradeSegment == 0)
        {
            // A copy of the randomizer peeks at the next free tree slot. Its id seeds randomizer2,
            // matching the derivation CheckPlacementErrors uses for that id.
            Randomizer randomizer = this.m_randomizer;
            uint nextObject = Singleton<TreeManager>.instance.m_trees.NextFreeItem(ref randomizer);
            Randomizer randomizer2 = new Randomizer(nextObject);
            // Int32(10000) yields 0..9999, mapped across the scale range. For example, min 0.8,
            // max 1.2 and a draw of 5000 give 0.8+5000*0.4*0.0001 = 1.0.
            float scale = prefab.m_minScale + (float)randomizer2.Int32(10000u) * (prefab.m_maxScale - prefab.m_minScale) * 0.0001f;
            float brightness = prefab.m_minBrightness + (float)randomizer2.Int32(10000u) * (prefab.m_maxBrightness - prefab.m_minBrightness) * 0.0001f;
            TreeInstance.RenderInstance(null, prefab, this.m_cachedPosition, scale, brightness, RenderManager.DefaultColorLocation);
        }
        base.RenderGeometry(cameraInfo);
    }

	public override void RenderOverlay(RenderManager.CameraInfo cameraInfo)
	{
		TreeInfo treeInfo = this.m_treeInfo;
		if (this.m_mode == TreeTool.Mode.Single && treeInfo != null && !this.m_toolController.IsInsideUI && Cursor.visible)
		{
            NetManager instance = Singleton<NetManager>.instance;
            // Copies the set under the lock so the loops below work on a private list.
            m_tempUpgraded.Clear();
            while (!Monitor.TryEnter(m_upgradedSegments, SimulationManager.SYNCHRONIZE_TIMEOUT))
            {
            }
            try
            {
                foreach (ushort item in m_upgradedSegments)
                {
                    m_tempUpgraded.Add(item);
                }
            }
            finally
            {
                Monitor.Exit(m_upgradedSegments);
            }
            // Three cases follow. With nothing upgraded and no target, the tree footprint is
            // drawn. With segments upgraded in this drag, they are drawn with a neutral colour.
            // Otherwise the targeted segment is drawn in a colour that reflects the errors.
            if (m_tempUpgraded.m_size == 0 && m_upgradeSegment == 0)
            {
                Color toolColor = this.GetToolColor(false, this.m_placementErrors != ToolBase.ToolErrors.None);
                this.m_toolController.RenderColliding(cameraInfo, toolColor, toolColor, toolColor, toolColor, 0, 0);
                Randomizer randomizer = this.m_randomizer;
                uint nextObject = Singleton<TreeManager>.instance.m_trees.NextFreeItem(ref randomizer);
                Randomizer randomizer2 = new Randomizer(nextObject);
                float scale = treeInfo.m_minScale + (float)randomizer2.Int32(10000u) * (treeInfo.m_maxScale - treeInfo.m_minScale) * 0.0001f;
                TreeTool.RenderOverlay(cameraInfo, treeInfo, this.m_cachedPosition, scale, toolColor);
            }
            else if (m_tempUpgraded.m_size > 0)
            {
                Color toolColor4 = this.GetToolColor(false, false);
                for (int i = 0; i < m_tempUpgraded.m_size; i++)
                {
                    ushort num4 = m_tempUpgraded.m_buffer[i];
                    NetTool.RenderOverlay(cameraInfo, ref instance.m_segments.m_buffer[(int)num4], toolColor4, toolColor4);
                }
            }
            else
            {
                Color toolColor5 = GetToolColor(false, this.m_placementErrors != ToolBase.ToolErrors.None);
                NetTool.RenderOverlay(cameraInfo, ref Singleton<NetManager>.instance.m_segments.m_buffer[(int)m_upgradeSegment], toolColor5, toolColor5);
            }
        }
        base.RenderOverlay(cameraInfo);
    }

    public static void RenderOverlay(RenderManager.CameraInfo cameraInfo, TreeInfo info, Vector3 position, float scale, Color color)
    {
        if (info == null)
        {
            return;
        }
        // The radius is the larger horizontal footprint size times scale. The circle is limited to
        // 100 units above and below the position.
        float num = Mathf.Max(info.m_generatedInfo.m_size.x, info.m_generatedInfo.m_size.z) * scale;
        Singleton<ToolManager>.instance.m_drawCallData.m_overlayCalls++;
        Singleton<RenderManager>.instance.OverlayEffect.DrawCircle(cameraInfo, color, position, num, position.y - 100f, position.y + 100f, false, true);
    }

    public static void CheckOverlayAlpha(TreeInfo info, float scale, ref float alpha)
    {
        if (info == null)
        {
            return;
        }
        float num = Mathf.Max(info.m_generatedInfo.m_size.x, info.m_generatedInfo.m_size.z) * scale * 0.5f;
        // Caps alpha at 2/sqrt(half-size), never above 2. For example, size 8 at scale 1 gives
        // half-size 4, sqrt 2, so alpha is at most 1.
        alpha = Mathf.Min(alpha, 2f / Mathf.Max(1f, Mathf.Sqrt(num)));
    }

	protected override void OnToolUpdate()
    {
        TreeInfo prefab = this.m_treeInfo;
        if (prefab == null)
        {
            return;
        }
        if (!this.m_toolController.IsInsideUI && Cursor.visible)
        {
            // The cost label appears only in game mode, for a nonzero cost, when no segment is
            // targeted. The value is divided by 100 for display, so 1500 shows as 15.
            int num = prefab.GetConstructionCost();
            if (!m_upgrading && m_upgradeSegment == 0 && (this.m_toolController.m_mode & ItemClass.Availability.Game) != ItemClass.Availability.None && num != 0)
            {
                string text = StringUtils.SafeFormat(Locale.Get("TOOL_CONSTRUCTION_COST"), num / 100);
                this.ShowToolInfo(true, text, this.m_cachedPosition);
            }
            else
            {
                this.ShowToolInfo(true, null, this.m_cachedPosition);
            }
        }
        else
        {
            this.ShowToolInfo(false, null, this.m_cachedPosition);
        }
        // The upgrade cursor signals that a click will change a segment's trees rather than place
        // a tree.
        this.ToolCursor = ((!m_upgrading && m_upgradeSegment == 0) ? m_buildCursor : m_upgradeCursor);
    }

	protected override void OnToolLateUpdate()
    {
        Vector3 mousePosition = Input.mousePosition;
        // The ray and its far-plane length are stored for the next SimulationStep's raycast.
        this.m_mouseRay = Camera.main.ScreenPointToRay(mousePosition);
        this.m_mouseRayLength = Camera.main.farClipPlane;
        // Evaluated every frame so SimulationStep ignores the ray while the cursor is over the UI.
        m_mouseRayValid = (!this.m_toolController.IsInsideUI && Cursor.visible);
        if (this.m_mode == Mode.Brush)
        {
            this.m_toolController.SetBrush(this.m_brush, this.m_mousePosition, this.m_brushSize);
        }
        else
        {
            this.m_toolController.SetBrush(null, Vector3.zero, 1f);
        }
        // Rendering and the info label use this copy, taken once per frame, rather than the field
        // SimulationStep writes.
        this.m_cachedPosition = this.m_mousePosition;
        ToolBase.OverrideInfoMode = false;
    }

    /// <summary>
    /// Runs as a queued simulation action. The body executes on the first MoveNext, so conditions
    /// are checked again at that point.
    /// </summary>
    private IEnumerator CreateTree()
    {
        if (this.m_placementErrors == ToolBase.ToolErrors.None)
        {
            bool getValue = true;
            // Money is charged only in game mode. The tree is created only if FetchResource
            // returns the full cost, or the cost is zero.
            bool flag = (Singleton<ToolManager>.instance.m_properties.m_mode & ItemClass.Availability.Game) != ItemClass.Availability.None;
            if (flag)
            {
                int constructionCost = this.m_treeInfo.GetConstructionCost();
                getValue = (constructionCost == 0 || constructionCost == Singleton<EconomyManager>.instance.FetchResource(EconomyManager.Resource.Construction, constructionCost, this.m_treeInfo.m_class));
            }
            uint num;
            // The tool's own randomizer is passed by ref, so it advances and the next preview uses
            // a new slot.
            if (getValue && Singleton<TreeManager>.instance.CreateTree(out num, ref this.m_randomizer, this.m_treeInfo, this.m_mousePosition, true))
            {
                // In the asset editor the variation stays fixed and the height flag is stored.
                // Elsewhere a new variation is picked for the next tree.
                if ((Singleton<ToolManager>.instance.m_properties.m_mode & ItemClass.Availability.AssetEditor) != ItemClass.Availability.None)
                {
                    Singleton<TreeManager>.instance.m_trees.m_buffer[num].FixedHeight = this.m_fixedHeight;
                }
                else
                {
                    this.m_treeInfo = this.m_prefab.GetVariation(ref this.m_randomizer);
                }
                TreeTool.DispatchPlacementEffect(this.m_mousePosition, false);
            }
        }
        yield return 0;
        yield break;
    }

    /// <summary>
    /// A wrapper so a click can queue the upgrade, while SimulationStep calls UpgradeSegmentImpl
    /// directly during a drag.
    /// </summary>
    private IEnumerator UpgradeSegment()
    {
        UpgradeSegmentImpl();
        yield return 0;
        yield break;
    }

    private void UpgradeSegmentImpl()
    {
        if (this.m_placementErrors == ToolBase.ToolErrors.None)
        {
            // Starts the drag. Later SimulationSteps upgrade further segments until
            // CancelUpgrading clears this.
            this.m_upgrading = true;
            NetManager instance = Singleton<NetManager>.instance;
            // Sets the segment's lane tree to the selected prefab itself, not the variation, and
            // refreshes its renderer.
            instance.m_segments.m_buffer[(int)this.m_upgradeSegment].TreeInfo = this.m_prefab;
            instance.UpdateSegmentRenderer(this.m_upgradeSegment, true);
            TreeTool.DispatchPlacementEffect(this.m_mousePosition, false);

            while (!Monitor.TryEnter(this.m_upgradedSegments, SimulationManager.SYNCHRONIZE_TIMEOUT))
            {
            }
            try
            {
                // Once recorded here, the segment is no longer picked as m_upgradeSegment in this
                // drag.
                this.m_upgradedSegments.Add(this.m_upgradeSegment);
            }
            finally
            {
                Monitor.Exit(this.m_upgradedSegments);
            }
        }
    }

    private IEnumerator CancelUpgrading()
    {
        this.m_upgrading = false;

        while (!Monitor.TryEnter(this.m_upgradedSegments, SimulationManager.SYNCHRONIZE_TIMEOUT))
        {
        }
        try
        {
            this.m_upgradedSegments.Clear();
        }
        finally
        {
            Monitor.Exit(this.m_upgradedSegments);
        }

        yield return 0;
        yield break;
    }

    public static void DispatchPlacementEffect(Vector3 pos, bool bulldozing)
    {
        EffectInfo effectInfo;
        if (bulldozing)
        {
            effectInfo = TreeManager.instance.m_properties.m_bulldozeEffect;
        }
        else
        {
            effectInfo = TreeManager.instance.m_properties.m_placementEffect;
        }

        if (effectInfo != null)
        {
            EffectInfo.SpawnArea spawnArea = new EffectInfo.SpawnArea(pos, Vector3.up, 1f);
            Singleton<EffectManager>.instance.DispatchEffect(effectInfo, spawnArea, Vector3.zero, 0f, 1f, Singleton<AudioManager>.instance.DefaultGroup, 0u, true);
        }
    }

    public override void SimulationStep()
    {
        if (this.m_prefab == null)
        {
            this.m_wasPrefab = null;
            this.m_treeInfo = null;
            return;
        }
        // The variation is picked only when the selection changes or after a null. CreateTree
        // re-picks after each placement.
        if (this.m_treeInfo == null || this.m_wasPrefab != this.m_prefab)
        {
            this.m_wasPrefab = this.m_prefab;
            if ((Singleton<ToolManager>.instance.m_properties.m_mode & ItemClass.Availability.AssetEditor) != ItemClass.Availability.None)
            {
                this.m_treeInfo = this.m_prefab;
            }
            else
            {
                this.m_treeInfo = this.m_prefab.GetVariation(ref this.m_randomizer);
            }
        }
        ToolBase.RaycastInput raycastInput = new ToolBase.RaycastInput(this.m_mouseRay, this.m_mouseRayLength);
        // Nodes are never hit and untouchable segments are skipped, so the ray reaches terrain or
        // a segment that can be upgraded.
        raycastInput.m_ignoreNodeFlags = NetNode.Flags.All;
        raycastInput.m_ignoreSegmentFlags = NetSegment.Flags.Untouchable;
        if (this.m_mode == Mode.Single && (Singleton<ToolManager>.instance.m_properties.m_mode & ItemClass.Availability.AssetEditor) != ItemClass.Availability.None)
        {
            raycastInput.m_currentEditObject = true;
        }
        ulong[] collidingSegments;
        ulong[] collidingBuildings;
        // The colliding buffers filled by CheckPlacementErrors must be used between BeginColliding
        // and EndColliding. The finally block guarantees the end call.
        this.m_toolController.BeginColliding(out collidingSegments, out collidingBuildings);
        try
        {
            ToolBase.RaycastOutput raycastOutput;
            if (m_mouseRayValid && ToolBase.RayCast(raycastInput, out raycastOutput))
            {
                if (this.m_mode == TreeTool.Mode.Brush)
                {
                    this.m_mousePosition = raycastOutput.m_hitPos;
                    // Brush mode never sets None. It reports Pending when within the tree limit
                    // and TooManyObjects otherwise.
                    if (Singleton<TreeManager>.instance.CheckLimits())
                    {
                        this.m_placementErrors = ToolBase.ToolErrors.Pending;
                    }
                    else
                    {
                        this.m_placementErrors = ToolBase.ToolErrors.TooManyObjects;
                    }
                    // The brush works only when exactly one button is held. Holding both does
                    // nothing.
                    if (this.m_mouseLeftDown != this.m_mouseRightDown)
                    {
                        this.ApplyBrush();
                    }
                }
                else if (this.m_mode == TreeTool.Mode.Single)
                {
                    if (!raycastOutput.m_currentEditObject)
                    {
                        // Drops the hit to the terrain detail height unless the ray hit the edited
                        // object.
                        raycastOutput.m_hitPos.y = Singleton<TerrainManager>.instance.SampleDetailHeight(raycastOutput.m_hitPos);
                    }
                    Randomizer randomizer = this.m_randomizer;
                    uint nextObject = Singleton<TreeManager>.instance.m_trees.NextFreeItem(ref randomizer);
                    this.m_mousePosition = raycastOutput.m_hitPos;
                    this.m_fixedHeight = raycastOutput.m_currentEditObject;
                    this.m_placementErrors = ToolBase.ToolErrors.None;

                    // Cleared every step, so the target follows the cursor.
                    this.m_upgradeSegment = 0;
                    if (raycastOutput.m_netSegment != 0)
                    {
                        // A segment already upgraded in this drag leaves the target at zero and
                        // errors at None.
                        if (!this.m_upgradedSegments.Contains(raycastOutput.m_netSegment))
                        {
                            this.m_upgradeSegment = raycastOutput.m_netSegment;
                            if (!CanUpgradeLaneTrees(raycastOutput.m_netSegment))
                            {
                                this.m_placementErrors = ToolBase.ToolErrors.CannotUpgrade;
                            }
                        }
                    }
                    else if (!m_upgrading)
                    {
                        ToolBase.ToolErrors toolErrors = CheckPlacementErrors(this.m_treeInfo, raycastOutput.m_hitPos, raycastOutput.m_currentEditObject, nextObject, collidingSegments, collidingBuildings);
                        bool flag = (Singleton<ToolManager>.instance.m_properties.m_mode & ItemClass.Availability.Game) != ItemClass.Availability.None;
                        if (flag)
                        {
                            int constructionCost = this.m_treeInfo.GetConstructionCost();
                            // PeekResource checks funds without spending them. Money is only taken
                            // in CreateTree.
                            if (constructionCost != 0 && constructionCost != Singleton<EconomyManager>.instance.PeekResource(EconomyManager.Resource.Construction, constructionCost))
                            {
                                toolErrors |= ToolBase.ToolErrors.NotEnoughMoney;
                            }
                        }
                        if (!Singleton<TreeManager>.instance.CheckLimits())
                        {
                            toolErrors |= ToolBase.ToolErrors.TooManyObjects;
                        }
                        this.m_placementErrors = toolErrors;
                    }
                }
            }
            else
            {
                this.m_placementErrors = ToolBase.ToolErrors.RaycastFailed;
            }
        }
        finally
        {
            this.m_toolController.EndColliding();
        }

        // Continues a drag. A new eligible segment under the cursor is upgraded right away,
        // without another click.
        if (this.m_mode == TreeTool.Mode.Single && this.m_upgrading && this.m_upgradeSegment != 0 && this.m_placementErrors == ToolBase.ToolErrors.None)
        {
            UpgradeSegmentImpl();
        }
    }

    /// <summary>
    /// Returns false for segment 0, a collapsed segment, a network without upgradable tree lanes,
    /// or a segment that already has the selected tree.
    /// </summary>
    private bool CanUpgradeLaneTrees(ushort segment)
    {
        NetManager instance = Singleton<NetManager>.instance;
        if (segment == 0 || (instance.m_segments.m_buffer[(int)segment].m_flags & NetSegment.Flags.Collapsed) != NetSegment.Flags.None)
        {
            return false;
        }
        NetInfo info = instance.m_segments.m_buffer[(int)segment].Info;
        if (!info.m_hasUpgradableTreeLanes)
        {
            return false;
        }
        TreeInfo treeInfo = instance.m_segments.m_buffer[(int)segment].TreeInfo;
        return treeInfo != m_prefab;
    }

    /// <summary>
    /// Tests a 0.6 by 0.6 square around the position, rising from the position's height to the
    /// scaled tree height. For example, a height of 10 at scale 1.2 gives maxY = y + 12.
    /// </summary>
    public static ToolErrors CheckPlacementErrors(TreeInfo info, Vector3 position, bool fixedHeight, uint id, ulong[] collidingSegmentBuffer, ulong[] collidingBuildingBuffer)
    {
        Randomizer randomizer = new Randomizer(id);
        float num = info.m_minScale + (float)randomizer.Int32(10000u) * (info.m_maxScale - info.m_minScale) * 0.0001f;
        float num2 = info.m_generatedInfo.m_size.y * num;
        float num3 = 3f / 10f;
        Vector2 p = VectorUtils.XZ(position);
        Quad2 quad = default(Quad2);
        quad.a = p + new Vector2(-num3, -num3);
        quad.b = p + new Vector2(-num3, num3);
        quad.c = p + new Vector2(num3, num3);
        quad.d = p + new Vector2(num3, -num3);
        float minY = position.y;
        float maxY = position.y + num2;
        ItemClass.CollisionType collisionType = ItemClass.CollisionType.Terrain;
        // Trees locked to the edited object's height are tested as elevated instead of against
        // terrain.
        if (fixedHeight)
        {
            collisionType = ItemClass.CollisionType.Elevated;
        }
        ToolBase.ToolErrors toolErrors = ToolBase.ToolErrors.None;
        // The disable setting skips only the prop and tree checks. Networks are always tested, and
        // buildings are tested outside the asset editor.
        if (!Singleton<ToolManager>.instance.m_properties.m_disablePropCollisions)
        {
            if (Singleton<PropManager>.instance.OverlapQuad(quad, minY, maxY, collisionType, 0, 0))
            {
                toolErrors |= ToolBase.ToolErrors.ObjectCollision;
            }
            if (Singleton<TreeManager>.instance.OverlapQuad(quad, minY, maxY, collisionType, 0, 0u))
            {
                toolErrors |= ToolBase.ToolErrors.ObjectCollision;
            }
        }
        if (Singleton<NetManager>.instance.OverlapQuad(quad, minY, maxY, collisionType, info.m_class.m_layer, 0, 0, 0, collidingSegmentBuffer))
        {
            toolErrors |= ToolBase.ToolErrors.ObjectCollision;
        }
        if ((Singleton<ToolManager>.instance.m_properties.m_mode & ItemClass.Availability.AssetEditor) == ItemClass.Availability.None && Singleton<BuildingManager>.instance.OverlapQuad(quad, minY, maxY, collisionType, info.m_class.m_layer, 0, 0, 0, collidingBuildingBuffer))
        {
            toolErrors |= ToolBase.ToolErrors.ObjectCollision;
        }
        // Water is sampled only at the centre point.
        if (Singleton<TerrainManager>.instance.HasWater(p))
        {
            toolErrors |= ToolBase.ToolErrors.CannotBuildOnWater;
        }
        if (Singleton<GameAreaManager>.instance.QuadOutOfArea(quad))
        {
            toolErrors |= ToolBase.ToolErrors.OutOfArea;
        }
        return toolErrors;
    }

    /// <summary>
    /// For each tree-grid cell under the brush, samples the brush weight and turns it into a chance
    /// out of 10000. It then either places a tree at a random point in the cell or removes trees
    /// listed in that cell.
    /// </summary>
    private void ApplyBrush()
    {
        float[] brushData = this.m_toolController.BrushData;
        float num = m_brushSize * 0.5f;
        float num2 = TreeManager.TREEGRID_CELL_SIZE;
        int num3 = TreeManager.TREEGRID_RESOLUTION;
        TreeInstance[] buffer = Singleton<TreeManager>.instance.m_trees.m_buffer;
        uint[] treeGrid = Singleton<TreeManager>.instance.m_treeGrid;
        float num4 = this.m_strength;
        Vector3 mousePosition = this.m_mousePosition;
        // The grid is centred on the origin, so a world coordinate maps to a cell index by
        // offsetting with half the resolution. Indices are clamped to the grid.
        int num5 = Mathf.Max((int)((mousePosition.x - num) / num2 + (float)num3 * 0.5f), 0);
        int num6 = Mathf.Max((int)((mousePosition.z - num) / num2 + (float)num3 * 0.5f), 0);
        int num7 = Mathf.Min((int)((mousePosition.x + num) / num2 + (float)num3 * 0.5f), num3 - 1);
        int num8 = Mathf.Min((int)((mousePosition.z + num) / num2 + (float)num3 * 0.5f), num3 - 1);
        Vector3 pos = default(Vector3);
        for (int i = num6; i <= num8; i++)
        {
            // Maps the cell centre into brush texel space 0..64, with -0.5 to align to texel
            // centres. A cell centred on the brush gives 31.5, blending texels 31 and 32 equally.
            float num9 = (((float)i - (float)num3 * 0.5f + 0.5f) * num2 - mousePosition.z + num) / this.m_brushSize * 64f - 0.5f;
            int num10 = Mathf.Clamp(Mathf.FloorToInt(num9), 0, 63);
            int num11 = Mathf.Clamp(Mathf.CeilToInt(num9), 0, 63);
            for (int j = num5; j <= num7; j++)
            {
                float num12 = (((float)j - (float)num3 * 0.5f + 0.5f) * num2 - mousePosition.x + num) / this.m_brushSize * 64f - 0.5f;
                int num13 = Mathf.Clamp(Mathf.FloorToInt(num12), 0, 63);
                int num14 = Mathf.Clamp(Mathf.CeilToInt(num12), 0, 63);
                // Four neighbouring texels, stored row-major with 64 per row, are blended
                // bilinearly below.
                float num15 = brushData[num10 * 64 + num13];
                float num16 = brushData[num10 * 64 + num14];
                float num17 = brushData[num11 * 64 + num13];
                float num18 = brushData[num11 * 64 + num14];
                float num19 = num15 + (num16 - num15) * (num12 - (float)num13);
                float num20 = num17 + (num18 - num17) * (num12 - (float)num13);
                float num21 = num19 + (num20 - num19) * (num9 - (float)num10);
                // Weights of 1/6 or less give a chance of zero or less, so the soft brush edge
                // does nothing.
                int num22 = (int)(num4 * (num21 * 1.2f - 0.2f) * 10000f);
                if (this.m_mouseLeftDown && this.m_prefab != null)
                {
                    if (this.m_randomizer.Int32(10000u) < num22)
                    {
                        TreeInfo treeInfo;
                        if ((Singleton<ToolManager>.instance.m_properties.m_mode & ItemClass.Availability.AssetEditor) != ItemClass.Availability.None)
                        {
                            treeInfo = this.m_prefab;
                        }
                        else
                        {
                            treeInfo = this.m_prefab.GetVariation(ref this.m_randomizer);
                        }
                        // A random point within the cell, measured from the cell's minimum corner.
                        pos.x = ((float)j - (float)num3 * 0.5f) * num2;
                        pos.z = ((float)i - (float)num3 * 0.5f) * num2;
                        pos.x += ((float)this.m_randomizer.Int32(10000u) + 0.5f) * (num2 / 10000f);
                        pos.z += ((float)this.m_randomizer.Int32(10000u) + 0.5f) * (num2 / 10000f);
                        pos.y = 0f;
                        float num23;
                        float num24;
                        pos.y = Singleton<TerrainManager>.instance.SampleDetailHeight(pos, out num23, out num24);
                        // The larger terrain slope must be below a random threshold up to 0.49995.
                        // Steeper ground lowers the chance, and slopes of 0.5 or more never get a
                        // tree.
                        if (Mathf.Max(Mathf.Abs(num23), Mathf.Abs(num24)) < (float)this.m_randomizer.Int32(10000u) * 0.00005f)
                        {
                            Randomizer randomizer = this.m_randomizer;
                            uint nextObject = Singleton<TreeManager>.instance.m_trees.NextFreeItem(ref randomizer);
                            Randomizer randomizer2 = new Randomizer(nextObject);
                            float num25 = this.m_treeInfo.m_minScale + (float)randomizer2.Int32(10000u) * (this.m_treeInfo.m_maxScale - this.m_treeInfo.m_minScale) * 0.0001f;
                            float num26 = this.m_treeInfo.m_generatedInfo.m_size.y * num25;
                            // A 9 by 9 square is tested against props, networks and buildings. A
                            // 16 by 16 square is tested against other trees, keeping brushed trees
                            // at least about 8 units from existing ones.
                            float num27 = 4.5f;
                            Vector2 p = VectorUtils.XZ(pos);
                            Quad2 quad = default(Quad2);
                            quad.a = p + new Vector2(-num27, -num27);
                            quad.b = p + new Vector2(-num27, num27);
                            quad.c = p + new Vector2(num27, num27);
                            quad.d = p + new Vector2(num27, -num27);
                            Quad2 quad2 = default(Quad2);
                            quad2.a = p + new Vector2(-8f, -8f);
                            quad2.b = p + new Vector2(-8f, 8f);
                            quad2.c = p + new Vector2(8f, 8f);
                            quad2.d = p + new Vector2(8f, -8f);
                            float minY = mousePosition.y;
                            float maxY = mousePosition.y + num26;
                            ItemClass.CollisionType collisionType = ItemClass.CollisionType.Terrain;
                            if (Singleton<PropManager>.instance.OverlapQuad(quad, minY, maxY, collisionType, 0, 0))
                            {
                                // Any overlap skips this cell for the current step. A later step
                                // may try a different random point.
                                continue;
                            }
                            if (Singleton<TreeManager>.instance.OverlapQuad(quad2, minY, maxY, collisionType, 0, 0u))
                            {
                                continue;
                            }
                            if (Singleton<NetManager>.instance.OverlapQuad(quad, minY, maxY, collisionType, treeInfo.m_class.m_layer, 0, 0, 0))
                            {
                                continue;
                            }
                            if (Singleton<BuildingManager>.instance.OverlapQuad(quad, minY, maxY, collisionType, treeInfo.m_class.m_layer, 0, 0, 0))
                            {
                                continue;
                            }
                            if (Singleton<TerrainManager>.instance.HasWater(p))
                            {
                                continue;
                            }
                            if (Singleton<GameAreaManager>.instance.QuadOutOfArea(quad))
                            {
                                continue;
                            }
                            uint num28;
                            if (Singleton<TreeManager>.instance.CreateTree(out num28, ref this.m_randomizer, treeInfo, pos, false))
                            {
                            }
                        }
                    }
                }
                else if (this.m_mouseRightDown || this.m_prefab == null)
                {
                    // Walks the cell's linked list of trees, saving the next link before a tree is
                    // released so the walk can continue.
                    uint num29 = treeGrid[i * num3 + j];
                    int num30 = 0;
                    while (num29 != 0u)
                    {
                        uint nextGridTree = buffer[num29].m_nextGridTree;
                        if (this.m_randomizer.Int32(10000u) < num22)
                        {
                            Singleton<TreeManager>.instance.ReleaseTree(num29);
                        }
                        num29 = nextGridTree;
                        // Stops after 262144 steps and logs an error, so a looping list cannot
                        // hang the simulation.
                        if (++num30 >= 262144)
                        {
                            CODebugBase<LogChannel>.Error(LogChannel.Core, "Invalid list detected!\n" + Environment.StackTrace);
                            break;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns the flags from the last SimulationStep.
    /// </summary>
    public override ToolBase.ToolErrors GetErrors()
    {
        return this.m_placementErrors;
    }
}
