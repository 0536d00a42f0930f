using System;
using UnityEngine;

/// <summary>
/// One prop placed on the map: its kind, position and angle; props in the same prop grid cell
/// are linked through m_nextGridProp.
/// </summary>
public struct PropInstance
{
	[Flags]
	public enum Flags : ushort
	{
		None = 0,
		Created = 1,
		Deleted = 2,
		FixedHeight = 4,
		// Something stands on the prop's spot; it is kept but not drawn or counted.
		Blocked = 8
	}

	public Flags m_flags;

	public ushort m_infoIndex;

	public ushort m_nextGridProp;

	public float m_angle;

	private Vector3 m_position;

	public Vector3 Position
	{
		get
		{
			return m_position;
		}
		set
		{
			m_position = value;
		}
	}

	public bool Blocked
	{
		get
		{
			return (m_flags & Flags.Blocked) != 0;
		}
		set
		{
			m_flags = value ? (m_flags | Flags.Blocked) : (m_flags & ~Flags.Blocked);
		}
	}

	public bool FixedHeight
	{
		get
		{
			return (m_flags & Flags.FixedHeight) != 0;
		}
		set
		{
			m_flags = value ? (m_flags | Flags.FixedHeight) : (m_flags & ~Flags.FixedHeight);
		}
	}

	/// <summary>
	/// Draws one prop for the instance id; the renderer is a plain stand-in, so this counts the
	/// draw call (props that need the height or water map are drawn by the map pass instead).
	/// </summary>
	public static void RenderInstance(RenderManager.CameraInfo cameraInfo, PropInfo info, InstanceID id, Vector3 position, float scale, float angle, Color color, Vector4 objectIndex, bool fixedHeight)
	{
		if ((object)info == null || scale <= 0f || info.m_requireHeightMap || info.m_requireWaterMap)
		{
			return;
		}
		ColossalFramework.Singleton<PropManager>.instance.m_drawCallData.m_defaultCalls++;
	}
}
