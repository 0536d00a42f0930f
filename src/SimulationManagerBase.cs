using System;
using ColossalFramework;
using ColossalFramework.IO;
using UnityEngine;

/// <summary>
/// Common part of the game's managers: the live instance (Singleton), the scene's properties
/// object, the step timer and draw counts, and the hooks the simulation, renderer, audio and
/// terrain call. A derived manager overrides the *Impl hooks and the data stages it needs.
/// </summary>
public class SimulationManagerBase<TManager, TProperties> : Singleton<TManager> where TManager : MonoBehaviour where TProperties : MonoBehaviour
{
	/// <summary>
	/// The level's properties object; set while it is loaded (InitializeProperties), null otherwise.
	/// </summary>
	public TProperties m_properties;

	public DrawCallData m_drawCallData = new DrawCallData();

	private readonly ThreadProfiler m_simulationProfiler = new ThreadProfiler();

	protected virtual void Awake()
	{
	}

	public virtual void InitializeProperties(TProperties properties)
	{
		m_properties = properties;
	}

	/// <summary>
	/// Forgets the properties only if they are the ones in use, so a late teardown of an old level
	/// doesn't clear the new one's.
	/// </summary>
	public virtual void DestroyProperties(TProperties properties)
	{
		if (m_properties == properties)
		{
			m_properties = null;
		}
	}

	public string GetName()
	{
		return typeof(TManager).Name;
	}

	public ThreadProfiler GetSimulationProfiler()
	{
		return m_simulationProfiler;
	}

	public void SimulationStep(int subStep)
	{
		m_simulationProfiler.BeginStep();
		try
		{
			SimulationStepImpl(subStep);
		}
		finally
		{
			m_simulationProfiler.EndStep();
		}
	}

	protected virtual void SimulationStepImpl(int subStep)
	{
	}

	public virtual void EarlyUpdateData()
	{
	}

	public virtual void UpdateData(SimulationManager.UpdateMode mode)
	{
	}

	public virtual void LateUpdateData(SimulationManager.UpdateMode mode)
	{
	}

	/// <summary>
	/// Adds the containers that save this manager's state; SimulationManager.Data writes them in
	/// the order the managers add them.
	/// </summary>
	public virtual void GetData(FastList<IDataContainer> data)
	{
	}

	public DrawCallData GetDrawCallData()
	{
		return m_drawCallData;
	}

	/// <summary>
	/// Starts a camera's frame: the draw counts start again from zero.
	/// </summary>
	public void BeginRendering(RenderManager.CameraInfo cameraInfo)
	{
		m_drawCallData.m_defaultCalls = 0;
		m_drawCallData.m_lodCalls = 0;
		m_drawCallData.m_batchedCalls = 0;
		m_drawCallData.m_overlayCalls = 0;
		BeginRenderingImpl(cameraInfo);
	}

	protected virtual void BeginRenderingImpl(RenderManager.CameraInfo cameraInfo)
	{
	}

	public void EndRendering(RenderManager.CameraInfo cameraInfo)
	{
		EndRenderingImpl(cameraInfo);
	}

	protected virtual void EndRenderingImpl(RenderManager.CameraInfo cameraInfo)
	{
	}

	public void BeginOverlay(RenderManager.CameraInfo cameraInfo)
	{
		BeginOverlayImpl(cameraInfo);
	}

	protected virtual void BeginOverlayImpl(RenderManager.CameraInfo cameraInfo)
	{
	}

	public void EndOverlay(RenderManager.CameraInfo cameraInfo)
	{
		EndOverlayImpl(cameraInfo);
	}

	protected virtual void EndOverlayImpl(RenderManager.CameraInfo cameraInfo)
	{
	}

	public void UndergroundOverlay(RenderManager.CameraInfo cameraInfo)
	{
		UndergroundOverlayImpl(cameraInfo);
	}

	protected virtual void UndergroundOverlayImpl(RenderManager.CameraInfo cameraInfo)
	{
	}

	public void PlayAudio(AudioManager.ListenerInfo listenerInfo)
	{
		PlayAudioImpl(listenerInfo);
	}

	protected virtual void PlayAudioImpl(AudioManager.ListenerInfo listenerInfo)
	{
	}

	public virtual void CheckReferences()
	{
	}

	public virtual void InitRenderData()
	{
	}

	public virtual void TerrainUpdated(TerrainArea heightArea, TerrainArea surfaceArea, TerrainArea zoneArea)
	{
	}

	public virtual void AfterTerrainUpdate(TerrainArea heightArea, TerrainArea surfaceArea, TerrainArea zoneArea)
	{
	}

	/// <summary>
	/// Counts what this manager adds to a render group's batched mesh; false when it adds nothing.
	/// </summary>
	public virtual bool CalculateGroupData(int groupX, int groupZ, int layer, ref int vertexCount, ref int triangleCount, ref int objectCount, ref RenderGroup.VertexArrays vertexArrays)
	{
		return false;
	}

	public virtual void PopulateGroupData(int groupX, int groupZ, int layer, ref int vertexIndex, ref int triangleIndex, Vector3 groupPosition, RenderGroup.MeshData data, ref Vector3 min, ref Vector3 max, ref float maxRenderDistance, ref float maxInstanceDistance, ref bool requireSurfaceMaps)
	{
	}

	/// <summary>
	/// Takes item (whose own link is itemNext) out of a grid cell's list; next reads an item's
	/// link and setNext writes it. False when the list runs on for limit items (a broken list).
	/// </summary>
	protected static bool UnlinkFromGrid(ushort[] grid, int index, ushort item, ushort itemNext, Func<ushort, ushort> next, Action<ushort, ushort> setNext, int limit)
	{
		ushort previous = 0;
		ushort current = grid[index];
		int count = 0;
		while (current != 0)
		{
			if (current == item)
			{
				if (previous == 0)
				{
					grid[index] = itemNext;
				}
				else
				{
					setNext(previous, itemNext);
				}
				return true;
			}
			previous = current;
			current = next(current);
			if (++count >= limit)
			{
				return false;
			}
		}
		return true;
	}
}
