using ColossalFramework;
using UnityEngine;

/// <summary>
/// Drives drawing; the managers and prefabs hand it what to draw.
/// </summary>
public class RenderManager : Singleton<RenderManager>
{
	/// <summary>
	/// The camera a frame is drawn for.
	/// </summary>
	public class CameraInfo
	{
		public Vector3 m_position;
	}
}
