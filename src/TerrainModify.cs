using System;
using System.Collections.Generic;
using ColossalFramework;
using UnityEngine;

/// <summary>
/// Changes the nets, zones and tools make to the ground: areas marked for an update (heights,
/// surface, zoning), and the update pass in which the owners of those areas lay their quads on
/// the ground (flattened or raised heights, painted pavement, gravel, ruins, clipped terrain, zone
/// colours) for the terrain renderer.
/// </summary>
public static class TerrainModify
{
	/// <summary>
	/// Surface paint bits; Clip is bit 0, so the other bits are the mask 254.
	/// </summary>
	[Flags]
	public enum Surface
	{
		None = 0,
		Clip = 1,
		PavementA = 2,
		PavementB = 4,
		Gravel = 8,
		Ruined = 16
	}

	[Flags]
	public enum Heights
	{
		None = 0,
		PrimaryLevel = 1,
		PrimaryMax = 2,
		SecondaryMin = 4,
		BlockHeight = 8
	}

	/// <summary>
	/// The quad edges (a-b, b-c, c-d, d-a) that are blended into the ground around them.
	/// </summary>
	[Flags]
	public enum Edges
	{
		None = 0,
		AB = 1,
		BC = 2,
		CD = 4,
		DA = 8,
		All = 15
	}

	private static readonly object s_lock = new object();

	private static TerrainArea s_heightArea;

	private static TerrainArea s_surfaceArea;

	private static TerrainArea s_zoneArea;

	/// <summary>
	/// Marks the rectangle for the next update pass: its heights, its surface, its zoning, or
	/// any of them.
	/// </summary>
	public static void UpdateArea(float minX, float minZ, float maxX, float maxZ, bool heights, bool surface, bool zones)
	{
		lock (s_lock)
		{
			if (heights)
			{
				Grow(ref s_heightArea, minX, minZ, maxX, maxZ);
			}
			if (surface)
			{
				Grow(ref s_surfaceArea, minX, minZ, maxX, maxZ);
			}
			if (zones)
			{
				Grow(ref s_zoneArea, minX, minZ, maxX, maxZ);
			}
		}
	}

	/// <summary>
	/// Marks a rectangle of height grid vertices (1081 per row, 16 units apart, centred) whose raw
	/// heights a tool edited; what stands on them refits in the next update pass.
	/// </summary>
	public static void UpdateArea(int minX, int minZ, int maxX, int maxZ, bool corner, bool heights, bool zero)
	{
		minX = Mathf.Clamp(minX, 0, 1080);
		minZ = Mathf.Clamp(minZ, 0, 1080);
		maxX = Mathf.Clamp(maxX, 0, 1080);
		maxZ = Mathf.Clamp(maxZ, 0, 1080);
		UpdateArea((minX - 540) * 16f, (minZ - 540) * 16f, (maxX - 540) * 16f, (maxZ - 540) * 16f, corner || heights || zero, false, false);
	}

	private static void Grow(ref TerrainArea area, float minX, float minZ, float maxX, float maxZ)
	{
		if (area == null)
		{
			area = new TerrainArea();
			area.m_min = new Vector3(minX, 0f, minZ);
			area.m_max = new Vector3(maxX, 0f, maxZ);
			return;
		}
		area.m_min = new Vector3(Mathf.Min(area.m_min.x, minX), 0f, Mathf.Min(area.m_min.z, minZ));
		area.m_max = new Vector3(Mathf.Max(area.m_max.x, maxX), 0f, Mathf.Max(area.m_max.z, maxZ));
	}

	// The quads are the ground's paint and shape for the terrain renderer, which the engine here
	// does not have: they are not kept.
	public static void ApplyQuad(Vector3 a, Vector3 b, Vector3 c, Vector3 d, Edges edges, Heights heights, Surface surface)
	{
	}

	public static void ApplyQuad(Vector2 a, Vector2 b, Vector2 c, Vector2 d, ItemClass.Zone zone, bool occupied, float angle, Vector2 origin, Vector2 xDir, Vector2 zDir, int x1, int x2, int z1, int z2)
	{
	}

	/// <summary>
	/// Runs one update pass over the marked areas: the terrain's users lay their quads again
	/// (TerrainUpdated), then hear that the pass is over (AfterTerrainUpdate). False when nothing
	/// was marked.
	/// </summary>
	public static bool UpdateMarkedAreas()
	{
		TerrainArea heightArea;
		TerrainArea surfaceArea;
		TerrainArea zoneArea;
		lock (s_lock)
		{
			heightArea = s_heightArea;
			surfaceArea = s_surfaceArea;
			zoneArea = s_zoneArea;
			if (heightArea == null && surfaceArea == null && zoneArea == null)
			{
				return false;
			}
			s_heightArea = null;
			s_surfaceArea = null;
			s_zoneArea = null;
		}
		heightArea = heightArea ?? Empty();
		surfaceArea = surfaceArea ?? Empty();
		zoneArea = zoneArea ?? Empty();
		List<ITerrainManager> managers = new List<ITerrainManager>();
		if (Singleton<NetManager>.exists)
		{
			managers.Add(Singleton<NetManager>.instance);
		}
		if (Singleton<ZoneManager>.exists)
		{
			managers.Add(Singleton<ZoneManager>.instance);
		}
		if (Singleton<BuildingManager>.exists && Singleton<BuildingManager>.instance is ITerrainManager buildings)
		{
			managers.Add(buildings);
		}
		foreach (ITerrainManager manager in managers)
		{
			manager.TerrainUpdated(heightArea, surfaceArea, zoneArea);
		}
		foreach (ITerrainManager manager in managers)
		{
			manager.AfterTerrainUpdate(heightArea, surfaceArea, zoneArea);
		}
		return true;
	}

	// An area with min far above max: no rectangle overlaps it and a union with it is the other
	// rectangle.
	private static TerrainArea Empty()
	{
		TerrainArea area = new TerrainArea();
		area.m_min = new Vector3(100000f, 0f, 100000f);
		area.m_max = new Vector3(-100000f, 0f, -100000f);
		return area;
	}
}
