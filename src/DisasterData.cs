using System;
using UnityEngine;

/// <summary>
/// One disaster: its kind, where it strikes and how hard, its stage, and what it destroyed.
/// </summary>
public struct DisasterData
{
	[Flags]
	public enum Flags : ushort
	{
		None = 0,
		Created = 1,
		Deleted = 2,
		// Started, not yet striking.
		Emerging = 4,
		Active = 8,
		Finished = 16,
		Detected = 32,
		Located = 64,
		// Big enough for the city to be warned and the camera to follow it.
		Significant = 128,
		// Started by itself (at random or by hand), not by something else's damage.
		SelfTrigger = 256
	}

	public Flags m_flags;

	public ushort m_infoIndex;

	public Vector3 m_targetPosition;

	public float m_angle;

	// 10 to 100.
	public byte m_intensity;

	public uint m_startFrame;

	public uint m_activationFrame;

	public uint m_collapsedCount;

	public uint m_destroyedRoadLength;

	public DisasterInfo Info
	{
		get
		{
			return PrefabCollection<DisasterInfo>.GetPrefab(m_infoIndex);
		}
		set
		{
			m_infoIndex = (ushort)Mathf.Clamp(value != null ? value.m_prefabDataIndex : 0, 0, 65535);
		}
	}
}
