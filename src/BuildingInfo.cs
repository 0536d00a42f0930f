using System;
using ColossalFramework;
using ColossalFramework.Globalization;
using UnityEngine;

/// <summary>
/// Prefab of a building: its lot in cells, how it is placed, its class, the nets, props, sub
/// buildings and sub meshes that come with it, and the AI component beside it.
/// </summary>
public class BuildingInfo : BuildingInfoBase
{
	/// <summary>
	/// How a zoned lot faces the roads: the front only, or a corner with a side road on the left
	/// or the right.
	/// </summary>
	public enum ZoningMode
	{
		Straight,
		CornerLeft,
		CornerRight
	}

	public enum PlacementMode
	{
		Roadside,
		Shoreline,
		OnWater,
		OnGround,
		PathsideOrGround
	}

	/// <summary>
	/// An extra mesh drawn with the building while its flags allow it.
	/// </summary>
	[Serializable]
	public class MeshInfo
	{
		public BuildingInfoBase m_subInfo;

		public Building.Flags m_flagsRequired;

		public Building.Flags m_flagsForbidden;

		public Building.Flags2 m_flagsRequired2;

		public Building.Flags2 m_flagsForbidden2;

		public Vector3 m_position;

		public float m_angle;

		public bool CheckFlags(Building.Flags flags, Building.Flags2 flags2)
		{
			return (flags & (m_flagsRequired | m_flagsForbidden)) == m_flagsRequired && (flags2 & (m_flagsRequired2 | m_flagsForbidden2)) == m_flagsRequired2;
		}
	}

	/// <summary>
	/// A building placed together with this one, at a position and angle in its frame.
	/// </summary>
	[Serializable]
	public class SubInfo
	{
		public BuildingInfo m_buildingInfo;

		public Vector3 m_position;

		public float m_angle;

		public bool m_fixedHeight;
	}

	/// <summary>
	/// A net (road, path, track) laid with the building along the given node positions.
	/// </summary>
	[Serializable]
	public class PathInfo
	{
		public NetInfo m_netInfo;

		public Vector3[] m_nodes;
	}

	/// <summary>
	/// A prop or tree standing on the lot, drawn with the building.
	/// </summary>
	[Serializable]
	public class Prop
	{
		public PropInfo m_prop;

		public TreeInfo m_tree;

		[NonSerialized]
		public PropInfo m_finalProp;

		[NonSerialized]
		public TreeInfo m_finalTree;

		public Vector3 m_position;

		public float m_angle;

		public int m_probability = 100;

		public bool m_fixedHeight;

		/// <summary>
		/// The prop shows only on lots at least this many cells long.
		/// </summary>
		public int m_requiredLength;

		/// <summary>
		/// Place of the prop in the list, seeding its random choices.
		/// </summary>
		[NonSerialized]
		public int m_index;
	}

	public ItemClass m_class;

	public ItemClass.Placement m_placementStyle = ItemClass.Placement.Manual;

	public ItemClass.Availability m_availableIn = ItemClass.Availability.All;

	public PlacementMode m_placementMode;

	public ZoningMode m_zoningMode;

	public int m_cellWidth = 1;

	public int m_cellLength = 1;

	public bool m_circular;

	public bool m_fixedHeight;

	public bool m_clipTerrain;

	/// <summary>
	/// Highest the ground may stand above or below the mesh of a building that follows it.
	/// </summary>
	public float m_maxHeightOffset = 2f;

	/// <summary>
	/// The surface each lot cell paints (width times length cells, row by row).
	/// </summary>
	public TerrainModify.Surface[] m_cellSurfaces;

	public bool m_hasPedestrianPaths;

	public PropInfo.DoorType m_doorMask;

	public MilestoneInfo m_UnlockMilestone;

	public bool m_dontSpawnNormally;

	public bool m_AssetEditorTemplate;

	public bool m_AssetEditorPillarTemplate;

	public GameObject m_lodObject;

	public PathInfo[] m_paths;

	public SubInfo[] m_subBuildings;

	public Prop[] m_props;

	[NonSerialized]
	public BuildingAI m_buildingAI;

	/// <summary>
	/// Size of the mesh (height in y), from the generated data.
	/// </summary>
	[NonSerialized]
	public Vector3 m_size;

	/// <summary>
	/// Height up to which things collide with the building: its own and its sub meshes'.
	/// </summary>
	[NonSerialized]
	public float m_collisionHeight;

	/// <summary>
	/// Kinds of vehicle that park on the building's own nets.
	/// </summary>
	[NonSerialized]
	public VehicleInfo.VehicleType m_hasParkingSpaces;

	[NonSerialized]
	public bool m_anyMeshRequireWaterMap;

	[NonSerialized]
	public BuildingInfoSub m_collapsedInfo;

	/// <summary>
	/// Quarter turns (bits 0 to 3) the rubble mesh may take.
	/// </summary>
	[NonSerialized]
	public int m_collapsedRotations;

	[NonSerialized]
	public BuildingTypeGuide m_notUsedGuide;

	/// <summary>
	/// Kept across games: whether the player has ever unlocked this building.
	/// </summary>
	[NonSerialized]
	public SavedBool m_unlocked;

	[NonSerialized]
	public bool m_alreadyUnlocked;

	public override void InitializePrefab()
	{
		base.InitializePrefab();
		if (m_class == null)
		{
			throw new PrefabException(this, "Class missing");
		}
		if (m_cellWidth < 1 || m_cellLength < 1)
		{
			throw new PrefabException(this, "Invalid lot size");
		}
		m_prefabDataLayer = base.gameObject.layer;
		MeshFilter filter = GetComponent<MeshFilter>();
		if (filter != null && filter.sharedMesh != null)
		{
			m_mesh = filter.sharedMesh;
			Renderer renderer = GetComponent<Renderer>();
			m_material = (renderer != null) ? renderer.sharedMaterial : null;
		}
		if (m_lodObject != null)
		{
			MeshFilter lodFilter = m_lodObject.GetComponent<MeshFilter>();
			if (lodFilter != null)
			{
				m_lodMesh = lodFilter.sharedMesh;
			}
			Renderer lodRenderer = m_lodObject.GetComponent<Renderer>();
			if (lodRenderer != null)
			{
				m_lodMaterial = lodRenderer.sharedMaterial;
			}
		}
		if (m_generatedInfo == null)
		{
			m_generatedInfo = ScriptableObject.CreateInstance<BuildingInfoGen>();
			if (m_mesh != null)
			{
				Bounds bounds = m_mesh.bounds;
				m_generatedInfo.m_min = bounds.min;
				m_generatedInfo.m_max = bounds.max;
				m_generatedInfo.m_size = bounds.size;
			}
			else
			{
				m_generatedInfo.m_size = new Vector3(m_cellWidth * 8f, 0f, m_cellLength * 8f);
				m_generatedInfo.m_min = new Vector3(m_cellWidth * -4f, 0f, m_cellLength * -4f);
				m_generatedInfo.m_max = new Vector3(m_cellWidth * 4f, 0f, m_cellLength * 4f);
			}
		}
		m_size = m_generatedInfo.m_size;
		m_collisionHeight = m_size.y;
		m_anyMeshRequireWaterMap = m_requireWaterMap;
		if (m_subMeshes != null)
		{
			for (int i = 0; i < m_subMeshes.Length; i++)
			{
				BuildingInfoBase sub = m_subMeshes[i].m_subInfo;
				if (sub == null)
				{
					throw new PrefabException(this, "Sub mesh missing");
				}
				sub.InitializePrefab();
				if (sub.m_generatedInfo != null)
				{
					m_collisionHeight = Mathf.Max(m_collisionHeight, m_subMeshes[i].m_position.y + sub.m_generatedInfo.m_size.y);
				}
				m_anyMeshRequireWaterMap |= sub.m_requireWaterMap;
			}
		}
		if (m_props != null)
		{
			for (int j = 0; j < m_props.Length; j++)
			{
				m_props[j].m_index = j;
				m_props[j].m_finalProp = m_props[j].m_prop;
				m_props[j].m_finalTree = m_props[j].m_tree;
			}
		}
		m_hasParkingSpaces = VehicleInfo.VehicleType.None;
		if (m_paths != null)
		{
			for (int k = 0; k < m_paths.Length; k++)
			{
				NetInfo net = m_paths[k].m_netInfo;
				if (net == null)
				{
					throw new PrefabException(this, "Path net missing");
				}
				if (net.m_hasParkingSpaces)
				{
					m_hasParkingSpaces |= VehicleInfo.VehicleType.Car;
				}
			}
		}
		if (m_buildingAI == null)
		{
			m_buildingAI = GetComponent<BuildingAI>();
			if (m_buildingAI == null)
			{
				throw new PrefabException(this, "Building AI missing");
			}
			m_buildingAI.m_info = this;
			m_buildingAI.InitializeAI();
			m_buildingAI.InitializePrefab();
		}
		if (!m_isCustomContent && m_UnlockMilestone != null && m_unlocked == null)
		{
			m_unlocked = new SavedBool(base.gameObject.name + "_Unlocked", Settings.userGameState, false, true);
		}
	}

	public override void DestroyPrefab()
	{
		if (m_buildingAI != null)
		{
			m_buildingAI.DestroyPrefab();
			m_buildingAI.ReleaseAI();
			m_buildingAI = null;
		}
		m_collapsedInfo = null;
		m_notUsedGuide = null;
		base.DestroyPrefab();
	}

	/// <summary>
	/// The props' final choices are the props themselves; the AI checks what it refers to.
	/// </summary>
	public override void CheckReferences()
	{
		base.CheckReferences();
		if (m_props != null)
		{
			for (int i = 0; i < m_props.Length; i++)
			{
				m_props[i].m_finalProp = m_props[i].m_prop;
				m_props[i].m_finalTree = m_props[i].m_tree;
			}
		}
	}

	/// <summary>
	/// Before the far batches are drawn: a prefab counts as drawn this frame when it or one of
	/// its sub meshes has far copies waiting, so that the manager draws every waiting batch.
	/// </summary>
	public void UpdatePrefabInstances()
	{
		if (m_lodCount != 0)
		{
			m_rendered = true;
		}
		if (m_subMeshes == null)
		{
			return;
		}
		for (int i = 0; i < m_subMeshes.Length; i++)
		{
			BuildingInfoBase sub = m_subMeshes[i].m_subInfo;
			if (sub != null && sub.m_lodCount != 0)
			{
				sub.m_rendered = true;
				m_rendered = true;
			}
		}
	}

	/// <summary>
	/// Draws the building's mesh at a place with the animation values of a moving part
	/// (loadingState: 1 while a vehicle is loaded).
	/// </summary>
	public void SetRenderParameters(Vector3 position, Quaternion rotation, Vector4 buildingState, Vector4 objectIndex, int loadingState, Color color)
	{
		BuildingManager manager = Singleton<BuildingManager>.instance;
		MaterialPropertyBlock block = manager.m_materialBlock;
		block.Clear();
		block.SetVector(manager.ID_BuildingState, buildingState);
		block.SetVector(manager.ID_ObjectIndex, objectIndex);
		block.SetColor(manager.ID_Color, color);
		block.SetFloat(manager.ID_State, loadingState);
		DrawMesh(manager, position, rotation, block);
	}

	/// <summary>
	/// As above for a campus building: active (0 or 1), the animation id, whether the graduation
	/// is shown, and the colour it turns to.
	/// </summary>
	public void SetRenderParameters(ushort buildingID, Vector3 position, Quaternion rotation, Vector4 buildingState, Vector4 objectIndex, float active, int id, bool showGraduation, Color color, Color targetColor)
	{
		BuildingManager manager = Singleton<BuildingManager>.instance;
		MaterialPropertyBlock block = manager.m_materialBlock;
		block.Clear();
		block.SetVector(manager.ID_BuildingState, buildingState);
		block.SetVector(manager.ID_ObjectIndex, objectIndex);
		block.SetColor(manager.ID_Color, showGraduation ? targetColor : color);
		block.SetFloat(manager.ID_State, active);
		block.SetFloat(manager.ID_Speed, showGraduation ? id : 0f);
		DrawMesh(manager, position, rotation, block);
	}

	private void DrawMesh(BuildingManager manager, Vector3 position, Quaternion rotation, MaterialPropertyBlock block)
	{
		if (m_mesh == null || m_material == null)
		{
			return;
		}
		manager.m_drawCallData.m_defaultCalls++;
		Graphics.DrawMesh(m_mesh, Matrix4x4.TRS(position, rotation, Vector3.one), m_material, m_prefabDataLayer, null, 0, block);
	}

	public override PrefabAI GetAI()
	{
		return m_buildingAI;
	}

	public override ItemClass.Service GetService()
	{
		return (m_class != null) ? m_class.m_service : ItemClass.Service.None;
	}

	public override ItemClass.SubService GetSubService()
	{
		return (m_class != null) ? m_class.m_subService : ItemClass.SubService.None;
	}

	public override ItemClass.Level GetClassLevel()
	{
		return (m_class != null) ? m_class.m_level : ItemClass.Level.None;
	}

	public override int GetWidth()
	{
		return m_cellWidth;
	}

	public override int GetLength()
	{
		return m_cellLength;
	}

	public override int GetConstructionCost()
	{
		return (m_buildingAI != null) ? m_buildingAI.GetConstructionCost() : 0;
	}

	public override string GetUncheckedLocalizedTitle()
	{
		if (Locale.GetUnchecked("BUILDING_TITLE", base.gameObject.name, out string title))
		{
			return title;
		}
		return base.GetUncheckedLocalizedTitle();
	}

	/// <summary>
	/// The short description of the info panels; empty when the locale holds none.
	/// </summary>
	public string GetLocalizedDescriptionShort()
	{
		if (Locale.GetUnchecked("BUILDING_SHORT_DESC", base.gameObject.name, out string text))
		{
			return text;
		}
		return string.Empty;
	}
}
