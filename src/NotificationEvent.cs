using ColossalFramework;
using UnityEngine;

/// <summary>
/// A short-lived icon over the map (taxes gained, a happy house, a level up...) that rises and
/// fades; the kinds also name the toggle icons the road tools draw. Queued by NotificationManager.
/// </summary>
public struct NotificationEvent
{
	public enum Type
	{
		GainHappiness,
		LoseHappiness,
		Happy,
		Sad,
		GainTaxes,
		LoseTaxes,
		PlayerLevelUp,
		PlayerLevelDown,
		Taxiway,
		TrafficLightsOn,
		TrafficLightsOff,
		YieldOn,
		YieldOff
	}

	public Type m_type;

	public Vector3 m_position;

	public float m_scale;

	/// <summary>
	/// Engine time (seconds) the icon appears.
	/// </summary>
	public float m_startTime;

	/// <summary>
	/// Queues one icon of a kind to be drawn this frame at a size (scale) and opacity (alpha).
	/// The kinds take the atlas slots after the three sets of problem icons.
	/// </summary>
	public static void RenderInstance(RenderManager.CameraInfo cameraInfo, Type type, Vector3 position, float scale, float alpha)
	{
		if (alpha <= 0f)
		{
			return;
		}
		NotificationManager.BufferedItem item = default(NotificationManager.BufferedItem);
		item.m_position = new Vector4(position.x, position.y, position.z, scale);
		item.m_params = new Vector4(0.1f, Mathf.Clamp01(alpha), 5f, 0f);
		item.m_distanceSqr = (cameraInfo != null) ? Vector3.SqrMagnitude(position - cameraInfo.m_position) : 0f;
		item.m_regionIndex = Notification.ProblemCount * 3 + (int)type;
		NotificationManager manager = Singleton<NotificationManager>.instance;
		lock (manager.m_bufferedItems)
		{
			manager.m_bufferedItems.Add(item);
		}
	}
}
