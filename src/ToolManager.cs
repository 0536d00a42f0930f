using UnityEngine;

/// <summary>
/// Runs the current tool of the level's tool controller: its simulation step on the simulation
/// thread, its preview geometry and overlay in the frame's drawing.
/// </summary>
public class ToolManager : SimulationManagerBase<ToolManager, ToolController>, ISimulationManager, IRenderableManager
{
	private static readonly Color s_brushColor = new Color(1f, 1f, 1f, 0.25f);

	private ToolBase ActiveTool
	{
		get
		{
			ToolController properties = m_properties;
			if (properties == null)
			{
				return null;
			}
			ToolBase tool = properties.CurrentTool;
			return (tool != null && tool.enabled) ? tool : null;
		}
	}

	protected override void SimulationStepImpl(int subStep)
	{
		ToolBase tool = ActiveTool;
		if (tool != null)
		{
			tool.SimulationStep();
		}
	}

	protected override void EndRenderingImpl(RenderManager.CameraInfo cameraInfo)
	{
		ToolBase tool = ActiveTool;
		if (tool != null)
		{
			tool.RenderGeometry(cameraInfo);
		}
	}

	protected override void EndOverlayImpl(RenderManager.CameraInfo cameraInfo)
	{
		ToolBase tool = ActiveTool;
		if (tool != null)
		{
			tool.RenderOverlay(cameraInfo);
			m_properties.RenderBrush(cameraInfo, s_brushColor);
		}
	}
}
