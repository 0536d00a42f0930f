using System;
using ColossalFramework;
using UnityEngine;

/// <summary>
/// Moves the main camera: it looks at m_currentPosition from m_currentAngle (x turns around the
/// up axis, y tilts down, in degrees) at a distance, and glides to a target when one is set.
/// </summary>
public class CameraController : MonoBehaviour
{
	public enum ViewMode
	{
		Normal,
		Info
	}

	// Half the side of the world the camera may look at unless it is unlimited.
	private const float WORLD_HALF_SIZE = 8640f;

	private const float TARGET_DISTANCE = 150f;

	/// <summary>
	/// Lets the camera leave the world's bounds and tilt freely.
	/// </summary>
	public bool m_unlimitedCamera;

	/// <summary>
	/// Steers with a game controller instead of mouse and keys.
	/// </summary>
	public bool m_analogController;

	[NonSerialized]
	public Vector3 m_currentPosition;

	[NonSerialized]
	public Vector2 m_currentAngle = new Vector2(90f, 45f);

	private float m_currentDistance = 1000f;

	private ViewMode m_viewMode;

	private bool m_hasTarget;

	private InstanceID m_targetInstance;

	private Vector3 m_targetPosition;

	private bool m_zoomIn;

	/// <summary>
	/// Glides to the instance (or to the position when the instance has none of its own), closer
	/// in when zoomIn is set.
	/// </summary>
	public void SetTarget(InstanceID id, Vector3 position, bool zoomIn)
	{
		m_targetInstance = id;
		m_targetPosition = position;
		m_zoomIn = zoomIn;
		m_hasTarget = true;
	}

	public void ClearTarget()
	{
		m_hasTarget = false;
		m_targetInstance = InstanceID.Empty;
	}

	public void SetViewMode(ViewMode mode)
	{
		m_viewMode = mode;
	}

	private void LateUpdate()
	{
		if (m_hasTarget)
		{
			Vector3 target = TargetPosition();
			float step = Mathf.Clamp01(Time.deltaTime * 4f);
			m_currentPosition = Vector3.Lerp(m_currentPosition, target, step);
			if (m_zoomIn)
			{
				m_currentDistance = Mathf.Lerp(m_currentDistance, TARGET_DISTANCE, step);
			}
		}
		if (!m_unlimitedCamera)
		{
			m_currentPosition.x = Mathf.Clamp(m_currentPosition.x, 0f - WORLD_HALF_SIZE, WORLD_HALF_SIZE);
			m_currentPosition.z = Mathf.Clamp(m_currentPosition.z, 0f - WORLD_HALF_SIZE, WORLD_HALF_SIZE);
			m_currentAngle.y = Mathf.Clamp(m_currentAngle.y, 5f, 90f);
		}
		Quaternion rotation = Quaternion.Euler(m_currentAngle.y, m_currentAngle.x, 0f);
		base.transform.rotation = rotation;
		base.transform.position = m_currentPosition - rotation * Vector3.forward * m_currentDistance;
	}

	// A building is followed where it stands now; anything else at the position it was given.
	private Vector3 TargetPosition()
	{
		ushort building = m_targetInstance.Building;
		if (building != 0 && Singleton<BuildingManager>.exists)
		{
			Building data = Singleton<BuildingManager>.instance.m_buildings.m_buffer[building];
			if ((data.m_flags & Building.Flags.Created) != 0)
			{
				return data.m_position;
			}
		}
		return m_targetPosition;
	}
}
