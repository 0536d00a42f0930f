using ColossalFramework.Math;
using UnityEngine;

/// <summary>
/// Draws the flat overlays projected on the ground (tool brushes, selection quads, arrows,
/// district areas) between minY and maxY. The engine here has no renderer, so nothing is drawn.
/// </summary>
public class OverlayEffect
{
	public void DrawQuad(RenderManager.CameraInfo cameraInfo, Color color, Quad3 quad, float minY, float maxY, bool renderLimits, bool alphaBlend)
	{
	}

	public void DrawQuad(RenderManager.CameraInfo cameraInfo, Texture2D texture, Color color, Quad3 quad, float minY, float maxY, bool renderLimits, bool alphaBlend)
	{
	}

	public void DrawCircle(RenderManager.CameraInfo cameraInfo, Color color, Vector3 center, float size, float minY, float maxY, bool renderLimits, bool alphaBlend)
	{
	}

	/// <summary>
	/// Draws a material's pass over the ground inside bounds.
	/// </summary>
	public void DrawEffect(RenderManager.CameraInfo cameraInfo, Material material, int pass, Bounds bounds)
	{
	}
}
