using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using ColossalFramework;
using ColossalFramework.IO;
using ColossalFramework.Math;
using ColossalFramework.UI;
using UnityEngine;

/// <summary>
/// The scene object that holds the tools; its mode tells the game from the editors. It hands
/// ToolManager its properties, switches the current tool, keeps the brush the current tool paints
/// with and the items the last placement test collided with.
/// </summary>
public class ToolController : MonoBehaviour
{
	private const int BRUSH_RESOLUTION = 64;

	public ItemClass.Availability m_mode = ItemClass.Availability.Game;

	/// <summary>
	/// In the asset editor: the prefab being edited, and the template it was made from.
	/// </summary>
	[NonSerialized]
	public PrefabInfo m_editPrefabInfo;

	[NonSerialized]
	public PrefabInfo m_templatePrefabInfo;

	/// <summary>
	/// In the asset editor: props and trees may be placed through each other.
	/// </summary>
	[NonSerialized]
	public bool m_disablePropCollisions;

	private ToolBase m_currentTool;

	private Texture2D m_brush;

	private Vector3 m_brushPosition;

	private float m_brushSize = 1f;

	private float[] m_brushData = new float[BRUSH_RESOLUTION * BRUSH_RESOLUTION];

	// BeginColliding hands out the first pair to one test at a time; EndColliding copies what the
	// test marked into the second pair, which RenderColliding draws.
	private readonly object m_collidingLock = new object();

	private ulong[] m_collidingSegments1 = new ulong[NetManager.MAX_SEGMENT_COUNT >> 6];

	private ulong[] m_collidingBuildings1 = new ulong[BuildingManager.MAX_BUILDING_COUNT >> 6];

	private ulong[] m_collidingSegments2 = new ulong[NetManager.MAX_SEGMENT_COUNT >> 6];

	private ulong[] m_collidingBuildings2 = new ulong[BuildingManager.MAX_BUILDING_COUNT >> 6];

	/// <summary>
	/// The one enabled tool. Setting another disables every other tool on this object, enables
	/// the new one and lets it force its info view again.
	/// </summary>
	public ToolBase CurrentTool
	{
		get
		{
			return m_currentTool;
		}
		set
		{
			if (m_currentTool == value)
			{
				return;
			}
			ToolBase.OverrideInfoMode = false;
			m_currentTool = value;
			ToolBase[] tools = GetComponents<ToolBase>();
			for (int i = 0; i < tools.Length; i++)
			{
				if (tools[i] != value && tools[i].enabled)
				{
					tools[i].enabled = false;
				}
			}
			if (value != null)
			{
				value.enabled = true;
			}
		}
	}

	/// <summary>
	/// The pointer is over the interface (or a modal panel takes the input), so the tools don't
	/// act on the world.
	/// </summary>
	public bool IsInsideUI
	{
		get
		{
			if (UIView.HasModalInput())
			{
				return true;
			}
			UIComponent active = UIView.activeComponent;
			return active != null && active.isVisible && active.containsMouse;
		}
	}

	/// <summary>
	/// The brush's strength, 64 by 64 rows of 0 to 1; all zero when no brush is set.
	/// </summary>
	public float[] BrushData
	{
		get
		{
			return m_brushData;
		}
	}

	private void Awake()
	{
		// Tools set up on this object stay off until one is chosen.
		ToolBase[] tools = GetComponents<ToolBase>();
		for (int i = 0; i < tools.Length; i++)
		{
			tools[i].enabled = false;
		}
		if (Application.isPlaying)
		{
			Singleton<LoadingManager>.instance.QueueLoadingAction(InitializeProperties());
		}
	}

	private IEnumerator InitializeProperties()
	{
		Singleton<LoadingManager>.instance.m_loadingProfilerMain.BeginLoading("ToolController");
		Singleton<ToolManager>.instance.InitializeProperties(this);
		Singleton<LoadingManager>.instance.m_loadingProfilerMain.EndLoading();
		yield return 0;
	}

	private void OnDestroy()
	{
		if (Application.isPlaying && Singleton<ToolManager>.exists)
		{
			Singleton<ToolManager>.instance.DestroyProperties(this);
		}
	}

	/// <summary>
	/// Sets the brush the current tool paints with at the position; the strength map is worked
	/// out again only when the texture changes.
	/// </summary>
	public void SetBrush(Texture2D brush, Vector3 brushPosition, float brushSize)
	{
		m_brushPosition = brushPosition;
		m_brushSize = brushSize;
		if (brush == m_brush)
		{
			return;
		}
		m_brush = brush;
		float[] data = new float[BRUSH_RESOLUTION * BRUSH_RESOLUTION];
		if (brush != null && brush.width > 0 && brush.height > 0)
		{
			for (int z = 0; z < BRUSH_RESOLUTION; z++)
			{
				int y = Mathf.Min(brush.height - 1, (z * brush.height + brush.height / 2) / BRUSH_RESOLUTION);
				for (int x = 0; x < BRUSH_RESOLUTION; x++)
				{
					int px = Mathf.Min(brush.width - 1, (x * brush.width + brush.width / 2) / BRUSH_RESOLUTION);
					data[z * BRUSH_RESOLUTION + x] = Mathf.Clamp01(brush.GetPixel(px, y).a);
				}
			}
		}
		m_brushData = data;
	}

	/// <summary>
	/// Outlines the brush the current tool paints with, where it was last set.
	/// </summary>
	internal void RenderBrush(RenderManager.CameraInfo cameraInfo, Color color)
	{
		if (m_brush == null)
		{
			return;
		}
		Singleton<ToolManager>.instance.m_drawCallData.m_overlayCalls++;
		Singleton<RenderManager>.instance.OverlayEffect.DrawCircle(cameraInfo, color, m_brushPosition, m_brushSize, m_brushPosition.y - 100f, m_brushPosition.y + 100f, false, true);
	}

	/// <summary>
	/// Hands a placement test the cleared masks of segments and buildings it collides with; the
	/// test owns them until EndColliding.
	/// </summary>
	public void BeginColliding(out ulong[] collidingSegments, out ulong[] collidingBuildings)
	{
		Monitor.Enter(m_collidingLock);
		Array.Clear(m_collidingSegments1, 0, m_collidingSegments1.Length);
		Array.Clear(m_collidingBuildings1, 0, m_collidingBuildings1.Length);
		collidingSegments = m_collidingSegments1;
		collidingBuildings = m_collidingBuildings1;
	}

	/// <summary>
	/// Keeps what the test marked for drawing and frees the masks for the next test.
	/// </summary>
	public void EndColliding()
	{
		try
		{
			lock (m_collidingSegments2)
			{
				Array.Copy(m_collidingSegments1, m_collidingSegments2, m_collidingSegments1.Length);
				Array.Copy(m_collidingBuildings1, m_collidingBuildings2, m_collidingBuildings1.Length);
			}
		}
		finally
		{
			Monitor.Exit(m_collidingLock);
		}
	}

	public void ClearColliding()
	{
		lock (m_collidingSegments2)
		{
			Array.Clear(m_collidingSegments2, 0, m_collidingSegments2.Length);
			Array.Clear(m_collidingBuildings2, 0, m_collidingBuildings2.Length);
		}
	}

	/// <summary>
	/// Outlines what the last test collided with: what stands in the way in the important colours,
	/// ruins that building over clears in the others.
	/// </summary>
	public void RenderColliding(RenderManager.CameraInfo cameraInfo, Color importantSegmentColor, Color nonImportantSegmentColor, Color importantBuildingColor, Color nonImportantBuildingColor, ushort ignoreSegment, ushort ignoreBuilding)
	{
		ulong[] segments = new ulong[m_collidingSegments2.Length];
		ulong[] buildings = new ulong[m_collidingBuildings2.Length];
		lock (m_collidingSegments2)
		{
			Array.Copy(m_collidingSegments2, segments, segments.Length);
			Array.Copy(m_collidingBuildings2, buildings, buildings.Length);
		}
		if (Singleton<NetManager>.exists)
		{
			NetSegment[] buffer = Singleton<NetManager>.instance.m_segments.m_buffer;
			for (int i = 0; i < segments.Length; i++)
			{
				ulong bits = segments[i];
				while (bits != 0)
				{
					int bit = System.Numerics.BitOperations.TrailingZeroCount(bits);
					bits &= bits - 1;
					ushort segment = (ushort)((i << 6) | bit);
					if (segment != ignoreSegment)
					{
						NetTool.RenderOverlay(cameraInfo, ref buffer[segment], importantSegmentColor, nonImportantSegmentColor);
					}
				}
			}
		}
		if (Singleton<BuildingManager>.exists)
		{
			Building[] buffer = Singleton<BuildingManager>.instance.m_buildings.m_buffer;
			for (int i = 0; i < buildings.Length; i++)
			{
				ulong bits = buildings[i];
				while (bits != 0)
				{
					int bit = System.Numerics.BitOperations.TrailingZeroCount(bits);
					bits &= bits - 1;
					ushort building = (ushort)((i << 6) | bit);
					if (building != ignoreBuilding && (buffer[building].m_flags & Building.Flags.Created) != 0)
					{
						Color color = BuildingTool.IsImportant(ref buffer[building]) ? importantBuildingColor : nonImportantBuildingColor;
						RenderBuildingOverlay(cameraInfo, ref buffer[building], color);
					}
				}
			}
		}
	}

	// The lot's outline on the ground: Width x Length cells of 8 units around the position.
	private static void RenderBuildingOverlay(RenderManager.CameraInfo cameraInfo, ref Building data, Color color)
	{
		Vector3 forward = new Vector3(0f - Mathf.Sin(data.m_angle), 0f, Mathf.Cos(data.m_angle));
		Vector3 right = new Vector3(forward.z, 0f, -forward.x);
		Vector3 halfWidth = right * (data.m_width * 4f);
		Vector3 halfLength = forward * (data.m_length * 4f);
		Quad3 quad;
		quad.a = data.m_position - halfWidth - halfLength;
		quad.b = data.m_position + halfWidth - halfLength;
		quad.c = data.m_position + halfWidth + halfLength;
		quad.d = data.m_position - halfWidth + halfLength;
		Singleton<ToolManager>.instance.m_drawCallData.m_overlayCalls++;
		Singleton<RenderManager>.instance.OverlayEffect.DrawQuad(cameraInfo, color, quad, data.m_position.y - 10f, data.m_position.y + 40f, false, true);
	}

	// The asset editor's decorations: what stands around the edited asset.
	private static string DecorationsPath
	{
		get
		{
			return Path.Combine(DataLocation.localApplicationData, "AssetEditorDecorations.txt");
		}
	}

	/// <summary>
	/// Runs on the simulation thread: writes the buildings (but the edited asset) and trees
	/// around the edited asset to the decorations file, one per line.
	/// </summary>
	public IEnumerator SaveDecorations()
	{
		List<string> lines = new List<string>();
		Building[] buildings = Singleton<BuildingManager>.instance.m_buildings.m_buffer;
		for (int i = 1; i < buildings.Length; i++)
		{
			if (IsDecorationBuilding((ushort)i))
			{
				lines.Add(string.Join(" ", "building", Number(buildings[i].m_position.x), Number(buildings[i].m_position.y), Number(buildings[i].m_position.z), Number(buildings[i].m_angle), buildings[i].Info.name));
			}
		}
		TreeInstance[] trees = Singleton<TreeManager>.instance.m_trees.m_buffer;
		for (int i = 1; i < trees.Length; i++)
		{
			if ((trees[i].m_flags & TreeInstance.Flags.Created) != 0 && trees[i].Info != null)
			{
				Vector3 position = trees[i].Position;
				lines.Add(string.Join(" ", "tree", Number(position.x), Number(position.y), Number(position.z), "0", trees[i].Info.name));
			}
		}
		File.WriteAllLines(DecorationsPath, lines);
		yield return 0;
	}

	/// <summary>
	/// Runs on the simulation thread: puts the decorations of the file in place of the present
	/// ones; lines naming a prefab that isn't loaded are skipped.
	/// </summary>
	public IEnumerator LoadDecorations()
	{
		string path = DecorationsPath;
		if (File.Exists(path))
		{
			BuildingManager buildingManager = Singleton<BuildingManager>.instance;
			TreeManager treeManager = Singleton<TreeManager>.instance;
			SimulationManager simulationManager = Singleton<SimulationManager>.instance;
			for (int i = 1; i < buildingManager.m_buildings.m_buffer.Length; i++)
			{
				if (IsDecorationBuilding((ushort)i))
				{
					buildingManager.ReleaseBuilding((ushort)i);
				}
			}
			for (int i = 1; i < treeManager.m_trees.m_buffer.Length; i++)
			{
				if ((treeManager.m_trees.m_buffer[i].m_flags & TreeInstance.Flags.Created) != 0)
				{
					treeManager.ReleaseTree((uint)i);
				}
			}
			foreach (string line in File.ReadAllLines(path))
			{
				string[] parts = line.Split(new char[] { ' ' }, 6);
				if (parts.Length < 6)
				{
					continue;
				}
				Vector3 position = new Vector3(Parse(parts[1]), Parse(parts[2]), Parse(parts[3]));
				if (parts[0] == "building")
				{
					BuildingInfo info = PrefabCollection<BuildingInfo>.FindLoaded(parts[5]);
					if (info != null && buildingManager.CreateBuilding(out ushort _, ref simulationManager.m_randomizer, info, position, Parse(parts[4]), 0, simulationManager.m_currentBuildIndex))
					{
						simulationManager.m_currentBuildIndex++;
					}
				}
				else if (parts[0] == "tree")
				{
					TreeInfo info = PrefabCollection<TreeInfo>.FindLoaded(parts[5]);
					if (info != null)
					{
						treeManager.CreateTree(out uint _, ref simulationManager.m_randomizer, info, position, false);
					}
				}
			}
		}
		yield return 0;
	}

	// A building of its own (not a part of another) that is not the edited asset.
	private bool IsDecorationBuilding(ushort building)
	{
		Building data = Singleton<BuildingManager>.instance.m_buildings.m_buffer[building];
		if ((data.m_flags & (Building.Flags.Created | Building.Flags.Deleted)) != Building.Flags.Created || data.m_parentBuilding != 0)
		{
			return false;
		}
		BuildingInfo info = data.Info;
		return info != null && info != m_editPrefabInfo;
	}

	private static string Number(float value)
	{
		return value.ToString("R", CultureInfo.InvariantCulture);
	}

	private static float Parse(string text)
	{
		float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out float value);
		return value;
	}
}
