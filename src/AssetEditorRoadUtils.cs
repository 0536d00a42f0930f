/*
 * Builds, copies, refreshes and tears down road network prefabs (NetInfo) for an asset editor,
 * reaching their elevated, bridge, slope and tunnel variants and pillar buildings through
 * reflection on the net AI. InstantiatePrefab deep-copies a template: lanes, segments, nodes,
 * meshes, materials and textures, plus each elevation variant. That gives the copy its own objects
 * to edit. ReleaseRoad later destroys those same objects and deregisters the prefabs.
 * RefreshNetsCoroutine re-initializes a prefab and its variants after edits, then re-updates every
 * placed node and segment on the simulation thread. Elevation failures are reported in a modal
 * panel. The array helpers grow or shrink a reflected array field by rebuilding it.
 */
using System;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using ColossalFramework;
using ColossalFramework.Globalization;
using ColossalFramework.Plugins;
using ColossalFramework.Steamworks;
using ColossalFramework.Importers;
using ColossalFramework.Threading;
using ColossalFramework.UI;
using ICities;

/// <summary>
/// Static helpers with no state of their own; all shared state lives in the game's singletons and
/// prefab collection.
/// </summary>
public static class AssetEditorRoadUtils
{
    /// <summary>
    /// Names of the mesh and material fields found on NetInfo.Segment and NetInfo.Node, kept as
    /// strings for reflective lookups.
    /// </summary>
    public static readonly string kMeshField = "m_mesh";
    public static readonly string kLodMeshField = "m_lodMesh";
    public static readonly string kMaterialField = "m_material";
    public static readonly string kLodMaterialField = "m_lodMaterial";

    #region GetDLCMask

    /// <summary>
    /// Unions the required expansion and modder pack bits of the net, each of its four elevation
    /// variants that exists, and every pillar building found by GetPillars. Bits are only ever ORed
    /// in, so the result is the set of all content packs any part of the road needs.
    /// </summary>
    public static void GetDLCMask(
        NetInfo info,
        out SteamHelper.ExpansionBitMask expansionMask,
        out SteamHelper.ModderPackBitMask modderPackMask
    )
    {
        // Net mask
        SteamHelper.ExpansionBitMask infoExpansionMask;
        SteamHelper.ModderPackBitMask infoModderPackMask;
        // Seeds both outputs with the base net's own mask, including its lane props and trees;
        // later steps can only add bits.
        GetElevationDLCMask(
            info,
            out infoExpansionMask,
            out infoModderPackMask
        );
        expansionMask = infoExpansionMask;
        modderPackMask = infoModderPackMask;

        // Elevated info mask
        var elevatedInfo = TryGetElevated(info);
        // Each variant is optional, and a null from the reflective lookup simply leaves the
        // running masks unchanged.
        if (elevatedInfo != null)
        {
            GetElevationDLCMask(
                elevatedInfo,
                out infoExpansionMask,
                out infoModderPackMask
            );
            expansionMask |= infoExpansionMask;
            modderPackMask |= infoModderPackMask;
        }

        // Bridge info mask
        var bridgeInfo = TryGetBridge(info);
        if (bridgeInfo != null)
        {
            GetElevationDLCMask(
                bridgeInfo,
                out infoExpansionMask,
                out infoModderPackMask
            );
            expansionMask |= infoExpansionMask;
            modderPackMask |= infoModderPackMask;
        }

        // Slope info mask
        var slopeInfo = TryGetSlope(info);
        if (slopeInfo != null)
        {
            GetElevationDLCMask(
                slopeInfo,
                out infoExpansionMask,
                out infoModderPackMask
            );
            expansionMask |= infoExpansionMask;
            modderPackMask |= infoModderPackMask;
        }

        // Tunnel info mask
        var tunnelInfo = TryGetTunnel(info);
        if (tunnelInfo != null)
        {
            GetElevationDLCMask(
                tunnelInfo,
                out infoExpansionMask,
                out infoModderPackMask
            );
            expansionMask |= infoExpansionMask;
            modderPackMask |= infoModderPackMask;
        }

        // Pillar mask
        var pillars = GetPillars(info);
        // GetPillars already walks all variants, so pillars used only by the bridge or tunnel
        // version also contribute their bits.
        foreach (BuildingInfo pillar in pillars)
        {
            expansionMask |= pillar.m_requiredExpansion;
            modderPackMask |= pillar.m_requiredModderPack;
        }
    }

    /// <summary>
    /// Starts from the net's own requirement bits and ORs in those of every prop and tree placed on
    /// any lane. Missing lane arrays, lane props, prop lists and empty prop or tree slots are
    /// skipped rather than treated as errors.
    /// </summary>
    private static void GetElevationDLCMask(
        NetInfo info,
        out SteamHelper.ExpansionBitMask expansionMask,
        out SteamHelper.ModderPackBitMask modderPackMask
    )
    {
        expansionMask = info.m_requiredExpansion;
        modderPackMask = info.m_requiredModderPack;

        if (info.m_lanes != null)
        {
            foreach (var lane in info.m_lanes)
            {
                if (lane.m_laneProps != null && lane.m_laneProps.m_props != null)
                {
                    foreach (var prop in lane.m_laneProps.m_props)
                    {
                        // A lane prop entry can hold a prop, a tree, both or neither; each present
                        // one is checked independently.
                        PropInfo propInfo = prop.m_prop;
                        if (propInfo != null)
                        {
                            expansionMask |= propInfo.m_requiredExpansion;
                            modderPackMask |= propInfo.m_requiredModderPack;
                        }

                        TreeInfo treeInfo = prop.m_tree;
                        if (treeInfo != null)
                        {
                            expansionMask |= treeInfo.m_requiredExpansion;
                            modderPackMask |= treeInfo.m_requiredModderPack;
                        }
                    }
                }
            }
        }
    }

    #endregion GetDLCMask

    #region GetPillar

    /// <summary>
    /// Collects the pillar-like buildings of the net and of every existing elevation variant into
    /// one set. The HashSet drops duplicates, so a pillar shared by several variants appears once.
    /// </summary>
    public static HashSet<BuildingInfo> GetPillars(NetInfo info)
    {
        var pillars = new HashSet<BuildingInfo>();

        AddElevationPillars(info, pillars);

        var elevatedInfo = TryGetElevated(info);
        if (elevatedInfo != null)
        {
            AddElevationPillars(elevatedInfo, pillars);
        }

        var bridgeInfo = TryGetBridge(info);
        if (bridgeInfo != null)
        {
            AddElevationPillars(bridgeInfo, pillars);
        }

        var slopeInfo = TryGetSlope(info);
        if (slopeInfo != null)
        {
            AddElevationPillars(slopeInfo, pillars);
        }

        var tunnelInfo = TryGetTunnel(info);
        if (tunnelInfo != null)
        {
            AddElevationPillars(tunnelInfo, pillars);
        }

        return pillars;
    }

    /// <summary>
    /// Uses m_netAI directly, and looks up several candidate building fields by name, because
    /// different AI subclasses declare different ones. A field missing on the concrete AI type is
    /// silently ignored by TryAddPillarToList.
    /// </summary>
    private static void AddElevationPillars(NetInfo info, HashSet<BuildingInfo> pillars)
    {
        NetAI netAI = info.m_netAI;
        if (netAI != null)
        {
            const string kBridgePillarField      = "m_bridgePillarInfo";  // BuildingInfo
            const string kMiddlePillarField      = "m_middlePillarInfo";  // BuildingInfo
            const string kBridgePillar2Field     = "m_bridgePillarInfo2"; // BuildingInfo
            const string kBridgePillar3Field     = "m_bridgePillarInfo3"; // BuildingInfo
            const string kPylonField             = "m_pylonInfo";         // BuildingInfo
            const string kPowerPoleField         = "m_powerPoleInfo";     // BuildingInfo
            const string kPowerHouseField        = "m_powerHouse";        // BuildingInfo
            const string kNodeBuildingField      = "m_nodeBuilding";      // BuildingInfo

            // Standard
            TryAddPillarToList(netAI, kBridgePillarField,  pillars);
            TryAddPillarToList(netAI, kMiddlePillarField,  pillars);
            TryAddPillarToList(netAI, kBridgePillar2Field, pillars);
            TryAddPillarToList(netAI, kBridgePillar3Field, pillars);

            // Cable bridge
            TryAddPillarToList(netAI, kPylonField,         pillars);

            // Power
            TryAddPillarToList(netAI, kPowerPoleField,     pillars);
            TryAddPillarToList(netAI, kPowerHouseField,    pillars);
            TryAddPillarToList(netAI, kNodeBuildingField,  pillars);
        }
    }

    /// <summary>
    /// GetField with the name alone finds only public fields. The value's runtime type must be
    /// exactly BuildingInfo, not a subclass, to be added as a single entry. An array whose element
    /// type is BuildingInfo has each element added in turn; any other value, or a null one, adds
    /// nothing.
    /// </summary>
    private static void TryAddPillarToList(object target, string fieldName, HashSet<BuildingInfo> pillars)
    {
        FieldInfo field = target.GetType().GetField(fieldName);
        if (field != null)
        {
            object value = field.GetValue(target);
            if (value != null)
            {
                Type fieldType = value.GetType();

                // Single
                if ((object)fieldType == (object)typeof(BuildingInfo))
                {
                    pillars.Add((BuildingInfo)value);
                }
                // Multiple
                else if (fieldType.IsArray && fieldType.GetElementType() == typeof(BuildingInfo))
                {
                    Array array = (Array)value;

                    foreach (object element in array)
                    {
                        pillars.Add((BuildingInfo)element);
                    }
                }
            }
        }
    }

    #endregion GetPillar

    #region GetName

    /// <summary>
    /// Gives a display name for a segment or node. The fallback is "New segment" or "New node" when
    /// it has no mesh or the mesh name is empty. Any other object yields an empty string.
    /// </summary>
    public static string GetMeshName(object obj)
    {
        if (obj is NetInfo.Segment)
        {
            NetInfo.Segment segment = obj as NetInfo.Segment;
            return (segment.m_mesh != null && !string.IsNullOrEmpty(segment.m_mesh.name)) ? segment.m_mesh.name : "New segment";
        }
        else if (obj is NetInfo.Node)
        {
            NetInfo.Node node = obj as NetInfo.Node;
            return (node.m_mesh != null && !string.IsNullOrEmpty(node.m_mesh.name)) ? node.m_mesh.name : "New node";
        }
        return string.Empty;
    }

    /// <summary>
    /// Returns the shader name of a segment or node material. Returns an empty string when the
    /// material or shader is missing or the object is neither type.
    /// </summary>
    public static string GetShaderName(object obj)
    {
        if (obj is NetInfo.Segment)
        {
            NetInfo.Segment segment = obj as NetInfo.Segment;
            if (segment.m_material != null && segment.m_material.shader != null)
            {
                return segment.m_material.shader.name;
            }
        }
        else if (obj is NetInfo.Node)
        {
            NetInfo.Node node = obj as NetInfo.Node;
            if (node.m_material != null && node.m_material.shader != null)
            {
                return node.m_material.shader.name;
            }
        }
        return string.Empty;
    }

    /// <summary>
    /// Null for anything other than a segment or node, so callers must handle a missing material.
    /// </summary>
    public static Material GetMaterial(object obj)
    {
        if (obj is NetInfo.Segment)
        {
            return (obj as NetInfo.Segment).m_material;
        }
        else if (obj is NetInfo.Node)
        {
            return (obj as NetInfo.Node).m_material;
        }
        return null;
    }

    #endregion GetName

    #region Format

    /// <summary>
    /// Pluralizes by appending "s" to the short type name, e.g. typeof(NetInfo.Lane) gives "Lanes".
    /// </summary>
    public static string FormatCollapsibleLabel(Type type)
    {
        return type.Name + "s";
    }

    #endregion Format

    #region Instantiate

    /// <summary>
    /// Produces an editable, fully owned copy of the template, including copies of its elevation
    /// variants. Prefabs are rebound and LODs rebuilt afterwards so the game sees the new infos.
    /// </summary>
    public static NetInfo InstantiatePrefab(NetInfo template)
    {
        NetInfo target = Instantiate(template);
        // The copy is additionally flagged as available in normal game mode, on top of whatever
        // the template allowed.
        target.m_availableIn |= ItemClass.Availability.Game;

        // Runs after Instantiate so the copy's AI fields, which still point at the template's
        // variants, are replaced with fresh clones.
        CopyAIProperties(template, target);

        PrefabCollection<NetInfo>.BindPrefabs();
        Singleton<NetManager>.instance.RebuildLods();
        return target;
    }

    /// <summary>
    /// Each of these four reads one public field of the net AI by name and returns it only if it
    /// holds a NetInfo; otherwise null.
    /// </summary>
    public static NetInfo TryGetElevated(NetInfo info)
    {
        return TryGetElevation(info, "m_elevatedInfo");
    }

    public static NetInfo TryGetBridge(NetInfo info)
    {
        return TryGetElevation(info, "m_bridgeInfo");
    }

    public static NetInfo TryGetSlope(NetInfo info)
    {
        return TryGetElevation(info, "m_slopeInfo");
    }

    public static NetInfo TryGetTunnel(NetInfo info)
    {
        return TryGetElevation(info, "m_tunnelInfo");
    }

    /// <summary>
    /// Null info, no NetAI component, no such public instance field on the concrete AI type, or a
    /// non-NetInfo value all give null. Callers therefore treat null as "this road has no such
    /// variant".
    /// </summary>
    private static NetInfo TryGetElevation(NetInfo info, string fieldName)
    {
        if (info != null)
        {
            NetAI netAI = info.GetComponent<NetAI>();
            if (netAI != null)
            {
                FieldInfo field = netAI.GetType().GetField(fieldName, BindingFlags.Instance | BindingFlags.Public);
                if (field != null)
                {
                    object value = field.GetValue(netAI);
                    if (value != null && value is NetInfo)
                    {
                        return value as NetInfo;
                    }
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Grows an array field by one by building a new array, copying the old entries, appending the
    /// element and assigning the new array back. The new element is the caller's object if given,
    /// otherwise a ready-made default from CustomCreateDummyInstance, otherwise a
    /// parameterless-constructor instance. For a length 3 array the result has length 4 and
    /// newIndex is 3. A non-array field leaves target untouched, returns null and sets newIndex to
    /// -1.
    /// </summary>
    public static object AddArrayElement(object target, FieldInfo field, out int newIndex, object newObject = null)
    {
        Type fieldType = field.FieldType;
        if (fieldType.IsArray)
        {
            Type elementType = fieldType.GetElementType();

            Array oldArray = (Array)field.GetValue(target);

            // Copy array
            Array newArray = Array.CreateInstance(elementType, oldArray.Length + 1);
            Array.Copy(oldArray, newArray, oldArray.Length);
            if (newObject == null && !CustomCreateDummyInstance(elementType, out newObject))
            {
                newObject = Activator.CreateInstance(elementType);
            }
            newIndex = newArray.Length - 1;
            newArray.SetValue(newObject, newIndex);

            // Update
            field.SetValue(target, newArray);
            return newObject;
        }
        newIndex = -1;
        return null;
    }

    /// <summary>
    /// Supplies usable defaults for element types that need more than a bare constructor. A lane
    /// gets an empty prop list. A segment or node gets empty meshes and LOD meshes plus materials
    /// on the road shader. A few primitives and Vector3 get their zero values. Returns false for
    /// every other type so the caller falls back to Activator.
    /// </summary>
    private static bool CustomCreateDummyInstance(Type type, out object obj)
    {
        if (type == typeof(NetInfo.Lane))
        {
            NetInfo.Lane lane = new NetInfo.Lane();
            lane.m_laneProps = ScriptableObject.CreateInstance<NetLaneProps>();
            lane.m_laneProps.m_props = new NetLaneProps.Prop[0];
            obj = lane;
            return true;
        }

        // The shader is only looked up here, after the lane case, since only segments and nodes
        // use it.
        Shader stdShader = Shader.Find("Custom/Net/Road");
        if (type == typeof(NetInfo.Segment))
        {
            NetInfo.Segment segment = new NetInfo.Segment();
            segment.m_mesh = new Mesh();
            segment.m_material = new Material(stdShader);
            segment.m_lodMesh = new Mesh();
            segment.m_lodMaterial = new Material(stdShader);
            obj = segment;
            return true;
        }

        if (type == typeof(NetInfo.Node))
        {
            NetInfo.Node node = new NetInfo.Node();
            node.m_mesh = new Mesh();
            node.m_material = new Material(stdShader);
            node.m_lodMesh = new Mesh();
            node.m_lodMaterial = new Material(stdShader);
            obj = node;
            return true;
        }

        if (type == typeof(bool))
        {
            obj = false;
            return true;
        }

        if (type == typeof(string))
        {
            obj = string.Empty;
            return true;
        }
        if (type == typeof(float))
        {
            obj = 0f;
            return true;
        }

        if (type == typeof(int))
        {
            obj = 0;
            return true;
        }

        if (type == typeof(Vector3))
        {
            obj = default(Vector3);
            return true;
        }

        obj = null;
        return false;
    }

    /// <summary>
    /// Rebuilds the array without the given element and assigns it back to the field. Entries are
    /// compared by reference, so element must be the very object stored in the array. The new array
    /// is sized one shorter than the old one.
    /// </summary>
    public static void RemoveArrayElement(object element, object target, FieldInfo field)
    {
        // Copy array
        Array oldArray = field.GetValue(target) as Array;
        Array newArray = Array.CreateInstance(oldArray.GetType().GetElementType(), oldArray.Length - 1);

        int i = 0;
        foreach (var netSegment in oldArray)
        {
            if (netSegment != element)
            {
                newArray.SetValue(netSegment, i++);
            }
        }

        // Update
        field.SetValue(target, newArray);
    }

    /// <summary>
    /// Rebuilds the array without the entry at index by copying the part before it and the part
    /// after it. Example: length 5 with index 2 copies entries 0 and 1, then entries 3 and 4 into
    /// slots 2 and 3. For the last index only the first copy runs; for index 0 only the second.
    /// </summary>
    public static void RemoveArrayElementAt(object target, FieldInfo field, int index)
    {
        // Copy array
        Array oldArray = field.GetValue(target) as Array;
        Array newArray = Array.CreateInstance(oldArray.GetType().GetElementType(), oldArray.Length - 1);

        if (index > 0)
        {
            Array.Copy(oldArray, newArray, index);
        }
        if (index < newArray.Length)
        {
            Array.Copy(oldArray, index + 1, newArray, index, newArray.Length - index);
        }

        // Update
        field.SetValue(target, newArray);
    }

    /// <summary>
    /// One bit per variant that failed to initialize, so a single value can report several failing
    /// elevations at once.
    /// </summary>
    [Flags]
    public enum ElevationErrors
    {
        None     = 0,
        Basic    = 1 << 0,
        Elevated = 1 << 1,
        Bridge   = 1 << 2,
        Slope    = 1 << 3,
        Tunnel   = 1 << 4,
        Unknown  = 1 << 5
    }

    /// <summary>
    /// Re-initializes the prefab and each existing variant, recording a flag for each that threw.
    /// It waits for the LOD rebuild, then queues a simulation-thread action that updates every node
    /// and segment and refreshes terrain. It polls each frame until that action finishes, then
    /// refreshes net colors. Errors are shown at the end; a null info reports nothing.
    /// </summary>
    public static IEnumerator RefreshNetsCoroutine(NetInfo info)
    {
        ElevationErrors errors = ElevationErrors.None;
        if (info != null)
        {
            Debug.Log("Refreshing nets for " + info.gameObject.name);
            // A successful initialization contributes 0 (None), so only failures add bits.
            errors |= SafeInitializePrefab(info) ? 0 : ElevationErrors.Basic;
            NetInfo elevated = TryGetElevated(info);
            if (elevated != null)
            {
                errors |= SafeInitializePrefab(elevated) ? 0 : ElevationErrors.Elevated;
            }
            NetInfo bridge = TryGetBridge(info);
            if (bridge != null)
            {
                errors |= SafeInitializePrefab(bridge) ? 0 : ElevationErrors.Bridge;
            }
            NetInfo slope = TryGetSlope(info);
            if (slope != null)
            {
                errors |= SafeInitializePrefab(slope) ? 0 : ElevationErrors.Slope;
            }
            NetInfo tunnel = TryGetTunnel(info);
            if (tunnel != null)
            {
                errors |= SafeInitializePrefab(tunnel) ? 0 : ElevationErrors.Tunnel;
            }

            var netManager = Singleton<NetManager>.instance;
            yield return netManager.RebuildLods();

            // Only RoadAI-based nets get their zone blocks rebuilt below; other AIs skip that
            // step.
            var roadAI = info.GetAI() is RoadAI ? info.GetAI() as RoadAI : null;
            // Node and segment updates run as a SimulationManager action rather than directly in
            // the coroutine.
            var action = Singleton<SimulationManager>.instance.AddAction(() => {
                for (ushort i = 0; i < netManager.m_nodes.m_size; i++)
                {
                    netManager.UpdateNode(i);
                }
                for (ushort i = 0; i < netManager.m_segments.m_size; i++)
                {
                    // The local copy is only read; every change below is written through
                    // m_buffer[i] so the stored segment itself is updated.
                    var segment = netManager.m_segments.m_buffer[i];
                    netManager.UpdateSegment(i);

                    // Only created segments that use this very info have their zoning redone,
                    // since an edit to the road can change where zone blocks fit.
                    if (roadAI != null && (segment.m_flags & NetSegment.Flags.Created) != NetSegment.Flags.None && segment.Info == info)
                    {
                        var zoneManager = Singleton<ZoneManager>.instance;
                        // The four zone blocks are released and their ids zeroed before
                        // recreation, so the segment never keeps ids of blocks that no longer
                        // exist.
                        Singleton<ZoneManager>.instance.ReleaseBlock(segment.m_blockStartLeft);
                        Singleton<ZoneManager>.instance.ReleaseBlock(segment.m_blockStartRight);
                        Singleton<ZoneManager>.instance.ReleaseBlock(segment.m_blockEndLeft);
                        Singleton<ZoneManager>.instance.ReleaseBlock(segment.m_blockEndRight);
                        netManager.m_segments.m_buffer[i].m_blockStartLeft = 0;
                        netManager.m_segments.m_buffer[i].m_blockStartRight = 0;
                        netManager.m_segments.m_buffer[i].m_blockEndLeft = 0;
                        netManager.m_segments.m_buffer[i].m_blockEndRight = 0;

                        // With zoning disabled the segment is left with no blocks at all.
                        if (roadAI.m_enableZoning)
                        {
                            roadAI.CreateZoneBlocks(i, ref netManager.m_segments.m_buffer[i]);
                        }
                    }
                }
                // Refreshes terrain over the square from -500 to 500 on both horizontal axes.
                TerrainModify.UpdateArea(-500.0f, -500.0f, 500f, 500.0f, true, true, true);
            });
            // Yields one frame at a time until the simulation action has run or failed, so the
            // color updates see the updated nets.
            while (!action.completedOrFailed)
            {
                yield return null;
            }

            netManager.UpdateNodeColors();
            netManager.UpdateSegmentColors();
        }

        HandleErrors(errors);
    }

    /// <summary>
    /// Unknown is masked out of the check, so the modal appears only when at least one named
    /// elevation failed. It lists each failing elevation on its own line in a fixed order: basic,
    /// elevated, bridge, slope, tunnel.
    /// </summary>
    private static void HandleErrors(ElevationErrors errors)
    {
        if ((errors & (~ElevationErrors.Unknown)) != ElevationErrors.None)
        {
            var errorMessages = new List<string>();
            if (errors.IsFlagSet(ElevationErrors.Basic))
            {
                errorMessages.Add("basic");
            }
            if (errors.IsFlagSet(ElevationErrors.Elevated))
            {
                errorMessages.Add("elevated");
            }
            if (errors.IsFlagSet(ElevationErrors.Bridge))
            {
                errorMessages.Add("bridge");
            }
            if (errors.IsFlagSet(ElevationErrors.Slope))
            {
                errorMessages.Add("slope");
            }
            if (errors.IsFlagSet(ElevationErrors.Tunnel))
            {
                errorMessages.Add("tunnel");
            }

            var sb = new StringBuilder();
            sb.Append("Something in the following elevation(s) is preventing road from being initialized:");
            sb.Append("\n");
            foreach (string message in errorMessages)
            {
                sb.Append("- ");
                sb.Append(message);
                sb.Append("\n");
            }
            sb.Append("This will prevent the road from working properly. Try undoing your last changes to these elevations.");

            UIView.library.ShowModal<ExceptionPanel>("ExceptionPanel").SetMessage("Uh oh! Something went wrong.", sb.ToString(), true);
        }
    }

    /// <summary>
    /// Runs initialization, reference checks and LOD refresh, turning any exception into a logged
    /// false so one broken variant doesn't stop the others. A null info counts as success.
    /// </summary>
    private static bool SafeInitializePrefab(NetInfo info)
    {
        if (info != null)
        {
            try
            {
                info.InitializePrefab();
                info.CheckReferences();
                info.RefreshLevelOfDetail();
                return true;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Copies elevation variants only when both infos have a PlayerNetAI of the same concrete type,
    /// so the same public field names exist on both.
    /// </summary>
    private static void CopyAIProperties(NetInfo template, NetInfo target)
    {
        var templateAI = template.GetComponent<PlayerNetAI>();
        var targetAI = target.GetComponent<PlayerNetAI>();
        if (templateAI != null && targetAI != null && templateAI.GetType() == targetAI.GetType())
        {
            CopyElevation(templateAI, targetAI, "m_elevatedInfo");
            CopyElevation(templateAI, targetAI, "m_bridgeInfo");
            CopyElevation(templateAI, targetAI, "m_slopeInfo");
            CopyElevation(templateAI, targetAI, "m_tunnelInfo");
        }
    }

    /// <summary>
    /// Clones the template's variant and stores the clone on the target AI, so target and template
    /// never share a variant prefab. The clone's atlas and tooltip atlas are cleared.
    /// </summary>
    private static void CopyElevation(PlayerNetAI template, PlayerNetAI target, string fieldName)
    {
        FieldInfo field = template.GetType().GetField(fieldName, BindingFlags.Instance | BindingFlags.Public);
        if (field != null)
        {
            object value = field.GetValue(template);
            if (value != null && value is NetInfo)
            {
                NetInfo elevation = Instantiate(value as NetInfo);
                field.SetValue(target, elevation);
                elevation.m_Atlas = null;
                elevation.m_InfoTooltipAtlas = null;
            }
        }
    }

    /// <summary>
    /// Clones the prefab, then replaces its lane, segment and node arrays with new element objects.
    /// Only after that are meshes, materials and textures copied. InstantiateModel assigns into
    /// those fresh elements, so the template's own segments and nodes keep their original models.
    /// The clone is deactivated, given a unique name, marked uninitialized and registered under
    /// "Custom Assets" before its references and LODs are checked.
    /// </summary>
    private static NetInfo Instantiate(NetInfo template)
    {
        var target = UnityEngine.Object.Instantiate(template);
        target.name = template.name;

        InstantiateLanes(target);
        InstantiateSegments(target);
        InstantiateNodes(target);
        InstantiateModel(target);

        target.gameObject.SetActive(false);
        target.gameObject.name = GetUniqueNetInfoName(target.gameObject.name);
        // Cleared so InitializePrefabs runs its full setup on the clone.
        target.m_prefabInitialized = false;
        PrefabCollection<NetInfo>.InitializePrefabs("Custom Assets", target, null);
        target.CheckReferences();
        target.RefreshLevelOfDetail();

        return target;
    }

    /// <summary>
    /// Strips the name, then removes a trailing run of digits and appends the first counter with no
    /// loaded NetInfo of that name. For example "Road12" becomes "Road", then "Road0", or "Road1"
    /// if "Road0" exists. The loop stops before position 0, so the first character is always kept
    /// even if it is a digit.
    /// </summary>
    private static string GetUniqueNetInfoName(string name)
    {
        name = PackageHelper.StripName(name);

        int index = 0;
        for (int i = name.Length - 1; i > 0; i--)
        {
            int num;
            if (int.TryParse(name[i].ToString(), out num))
            {
                index = i;
            }
            else
            {
                break;
            }
        }
        if (index > 0)
        {
            name = name.Substring(0, index);
        }

        int counter = 0;
        while (PrefabCollection<NetInfo>.LoadedExists(name + counter))
        {
            ++counter;
        }
        return name + counter;
    }

    /// <summary>
    /// Each lane becomes a new object with its fields copied. Its lane props object is cloned and
    /// each prop entry replaced with a fresh copy. A lane with no props gets an empty prop list,
    /// matching what CustomCreateDummyInstance creates. A null lane array ends up as an empty one.
    /// </summary>
    private static void InstantiateLanes(NetInfo info)
    {
        int lanesLen = info.m_lanes != null ? info.m_lanes.Length : 0;
        NetInfo.Lane[] oldLanes = info.m_lanes;
        info.m_lanes = new NetInfo.Lane[lanesLen];
        for (int i = 0; i < lanesLen; i++)
        {
            info.m_lanes[i] = new NetInfo.Lane();
            CopyProperties(info.m_lanes[i], oldLanes[i]);

            var props = info.m_lanes[i].m_laneProps;
            if (props != null)
            {
                // props still refers to the original NetLaneProps, so it is the source for the
                // entry copies below.
                info.m_lanes[i].m_laneProps = UnityEngine.Object.Instantiate(props);

                int propsLen = props.m_props.Length;
                for (int j = 0; j < propsLen; j++)
                {
                    info.m_lanes[i].m_laneProps.m_props[j] = new NetLaneProps.Prop();
                    CopyProperties(info.m_lanes[i].m_laneProps.m_props[j], props.m_props[j]);
                }
            }
            else
            {
                info.m_lanes[i].m_laneProps = ScriptableObject.CreateInstance<NetLaneProps>();
                info.m_lanes[i].m_laneProps.m_props = new NetLaneProps.Prop[0];
            }
        }
    }

    /// <summary>
    /// Gives every node its own object with copied fields; a null node array becomes an empty
    /// array.
    /// </summary>
    private static void InstantiateNodes(NetInfo info)
    {
        int nodesLen = info.m_nodes != null ? info.m_nodes.Length : 0;
        NetInfo.Node[] oldNodes = info.m_nodes;
        info.m_nodes = new NetInfo.Node[nodesLen];
        for (int i = 0; i < nodesLen; i++)
        {
            info.m_nodes[i] = new NetInfo.Node();
            CopyProperties(info.m_nodes[i], oldNodes[i]);
        }
    }

    /// <summary>
    /// Same as for nodes: fresh segment objects with copied fields, and an empty array when there
    /// were none.
    /// </summary>
    private static void InstantiateSegments(NetInfo info)
    {
        int segmentsLen = info.m_segments != null ? info.m_segments.Length : 0;
        NetInfo.Segment[] oldSegments = info.m_segments;
        info.m_segments = new NetInfo.Segment[segmentsLen];
        for (int i = 0; i < segmentsLen; i++)
        {
            info.m_segments[i] = new NetInfo.Segment();
            CopyProperties(info.m_segments[i], oldSegments[i]);
        }
    }

    /// <summary>
    /// Shallow field-by-field copy of public instance fields. Array fields get a new array holding
    /// the same elements, so adding or removing entries on the copy leaves the origin's array
    /// unchanged. Any other field, including meshes and materials, is copied as a reference.
    /// </summary>
    private static void CopyProperties(object target, object origin)
    {
        var elementFields = target.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public);
        foreach (var elementField in elementFields)
        {
            if (elementField.FieldType.IsArray)
            {
                var oldArray = (Array)elementField.GetValue(origin);
                var newArray = Array.CreateInstance(oldArray.GetType().GetElementType(), oldArray.Length);
                Array.Copy(oldArray, newArray, oldArray.Length);
                elementField.SetValue(target, newArray);
            }
            else
            {
                elementField.SetValue(target, elementField.GetValue(origin));
            }
        }
    }

    #endregion Instantiate

    #region InstantiateModel

    /// <summary>
    /// Replaces the meshes and materials of every segment and node with copies; null arrays are
    /// skipped.
    /// </summary>
    private static void InstantiateModel(NetInfo info)
    {
        if (info != null)
        {
            var segments = info.m_segments;
            var nodes = info.m_nodes;
            if (segments != null)
            {
                foreach (var segment in segments)
                {
                    InstantiateModel(segment);
                }
            }
            if (nodes != null)
            {
                foreach (var node in nodes)
                {
                    InstantiateModel(node);
                }
            }
        }
    }

    private static void InstantiateModel(NetInfo.Segment segment)
    {
        segment.m_mesh = CopyMesh(segment.m_mesh);
        segment.m_material = CopyMaterial(segment.m_material);
        segment.m_lodMesh = CopyMesh(segment.m_lodMesh);
        segment.m_lodMaterial = CopyMaterial(segment.m_lodMaterial);
    }

    private static void InstantiateModel(NetInfo.Node node)
    {
        node.m_mesh = CopyMesh(node.m_mesh);
        node.m_material = CopyMaterial(node.m_material);
        node.m_lodMesh = CopyMesh(node.m_lodMesh);
        node.m_lodMaterial = CopyMaterial(node.m_lodMaterial);
    }

    /// <summary>
    /// Returns a renamed clone so the copy keeps the original mesh name, which GetMeshName shows;
    /// null stays null.
    /// </summary>
    public static Mesh CopyMesh(Mesh mesh)
    {
        if (mesh != null)
        {
            var copy = UnityEngine.Object.Instantiate(mesh);
            copy.name = mesh.name;
            return copy;
        }
        return null;
    }

    /// <summary>
    /// Clones the material under the same name, then replaces each of the three known texture slots
    /// the shader has with a new texture. Edits to the copy's textures therefore don't touch the
    /// source material's.
    /// </summary>
    public static Material CopyMaterial(Material material)
    {
        if (material != null)
        {
            var copy = UnityEngine.Object.Instantiate(material);
            copy.name = material.name;
            if (copy.HasProperty("_MainTex"))
            {
                InstantiateTexture(copy, "_MainTex");
            }
            if (copy.HasProperty("_XYSMap"))
            {
                InstantiateTexture(copy, "_XYSMap");
            }
            if (copy.HasProperty("_APRMap"))
            {
                InstantiateTexture(copy, "_APRMap");
            }
            return copy;
        }
        return null;
    }

    private static void InstantiateTexture(Material material, string sampler)
    {
        Texture texture = material.GetTexture(sampler);
        if (texture != null)
        {
            // Builds a new texture from the image data, passing true for every sampler except
            // _MainTex, and keeps the source's anisotropic filtering level.
            Texture textureCopy = new Image(texture).CreateTexture(sampler != "_MainTex");
            textureCopy.anisoLevel = texture.anisoLevel;
            material.SetTexture(sampler, textureCopy);
        }
    }

    #endregion InstantiateModel

    #region ReleaseModel

    /// <summary>
    /// Counterpart of InstantiateModel: destroys the meshes, materials and textures held by each
    /// segment and node of the info.
    /// </summary>
    public static void ReleaseModel(NetInfo info)
    {
        if (info != null)
        {
            var segments = info.m_segments;
            var nodes = info.m_nodes;
            if (segments != null)
            {
                foreach (var segment in segments)
                {
                    ReleaseModel(segment);
                }
            }
            if (nodes != null)
            {
                foreach (var node in nodes)
                {
                    ReleaseModel(node);
                }
            }
        }
    }

    /// <summary>
    /// Destroys both meshes, then both materials, whose textures are destroyed first in
    /// ReleaseMaterial.
    /// </summary>
    public static void ReleaseModel(NetInfo.Node node)
    {
        if (node != null)
        {
            ReleaseMesh(node.m_mesh);
            ReleaseMesh(node.m_lodMesh);
            ReleaseMaterial(node.m_material);
            ReleaseMaterial(node.m_lodMaterial);
        }
    }

    public static void ReleaseModel(NetInfo.Segment segment)
    {
        if (segment != null)
        {
            ReleaseMesh(segment.m_mesh);
            ReleaseMesh(segment.m_lodMesh);
            ReleaseMaterial(segment.m_material);
            ReleaseMaterial(segment.m_lodMaterial);
        }
    }

    private static void ReleaseMesh(Mesh mesh)
    {
        if (mesh != null)
        {
            UnityEngine.Object.Destroy(mesh);
        }
    }

    /// <summary>
    /// Textures in the three known slots are destroyed before the material, because once it is gone
    /// they can no longer be read from it.
    /// </summary>
    public static void ReleaseMaterial(Material material)
    {
        if (material != null)
        {
            if (material.HasProperty("_MainTex"))
            {
                ReleaseTexture(material, "_MainTex");
            }
            if (material.HasProperty("_XYSMap"))
            {
                ReleaseTexture(material, "_XYSMap");
            }
            if (material.HasProperty("_APRMap"))
            {
                ReleaseTexture(material, "_APRMap");
            }
            UnityEngine.Object.Destroy(material);
        }
    }

    private static void ReleaseTexture(Material material, string textureName)
    {
        if (material != null)
        {
            Texture texture = material.GetTexture(textureName);
            if (texture != null)
            {
                UnityEngine.Object.Destroy(texture);
            }
        }
    }

    #endregion ReleaseModel

    /// <summary>
    /// Tears down a road made by InstantiatePrefab together with its variants. Variants are looked
    /// up first, while the AI is still alive. Their models are released, all infos are deregistered
    /// from "Custom Assets" and prefabs are rebound. Only then are the game objects destroyed and
    /// LODs rebuilt.
    /// </summary>
    public static void ReleaseRoad(NetInfo info)
    {
        if (info != null)
        {
            var netInfos = new List<NetInfo> ();
            netInfos.Add(info);
            ReleaseModel(info);

            NetInfo elevatedInfo = TryGetElevated(info);
            NetInfo bridgeInfo = TryGetBridge(info);
            NetInfo slopeInfo = TryGetSlope(info);
            NetInfo tunnelInfo = TryGetTunnel(info);
            if (elevatedInfo != null)
            {
                netInfos.Add(elevatedInfo);
                ReleaseModel(elevatedInfo);
            }
            if (bridgeInfo != null)
            {
                netInfos.Add(bridgeInfo);
                ReleaseModel(bridgeInfo);
            }
            if (slopeInfo != null)
            {
                netInfos.Add(slopeInfo);
                ReleaseModel(slopeInfo);
            }
            if (tunnelInfo != null)
            {
                netInfos.Add(tunnelInfo);
                ReleaseModel(tunnelInfo);
            }
            // Deregistration happens before the game objects are destroyed, so the collection is
            // updated while the infos still exist.
            PrefabCollection<NetInfo>.DestroyPrefabs("Custom Assets", netInfos.ToArray(), null);
            PrefabCollection<NetInfo>.BindPrefabs();
            UnityEngine.Object.Destroy(info.gameObject);
            if (elevatedInfo != null)
            {
                UnityEngine.Object.Destroy(elevatedInfo.gameObject);
            }
            if (bridgeInfo != null)
            {
                UnityEngine.Object.Destroy(bridgeInfo.gameObject);
            }
            if (slopeInfo != null)
            {
                UnityEngine.Object.Destroy(slopeInfo.gameObject);
            }
            if (tunnelInfo != null)
            {
                UnityEngine.Object.Destroy(tunnelInfo.gameObject);
            }
            Singleton<NetManager>.instance.RebuildLods();
        }
    }
}
