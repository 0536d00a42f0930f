using System;
using UnityEngine;

/// <summary>
/// One tree on the map: its kind, position and state; trees in the same tree grid cell are
/// linked through m_nextGridTree.
/// </summary>
public struct TreeInstance
{
	[Flags]
	public enum Flags : ushort
	{
		None = 0,
		Created = 1,
		Deleted = 2,
		FixedHeight = 4,
		Hidden = 8
	}

	public Flags m_flags;

	public ushort m_infoIndex;

	public uint m_nextGridTree;

	private Vector3 m_position;

	// 0 while the tree doesn't stand (burned or not grown yet); 1 to 15 as it grows.
	private byte m_growState;

	public TreeInfo Info
	{
		get
		{
			return PrefabCollection<TreeInfo>.GetPrefab(m_infoIndex);
		}
		set
		{
			m_infoIndex = (ushort)Mathf.Clamp(value != null ? value.m_prefabDataIndex : 0, 0, 65535);
		}
	}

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

	public int GrowState
	{
		get
		{
			return m_growState;
		}
		set
		{
			m_growState = (byte)Mathf.Clamp(value, 0, 15);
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
	/// Draws one tree; the renderer is a plain stand-in, so this counts the draw call.
	/// </summary>
	public static void RenderInstance(RenderManager.CameraInfo cameraInfo, TreeInfo info, Vector3 position, float scale, float brightness, Vector4 objectIndex)
	{
		if ((object)info == null || scale <= 0f)
		{
			return;
		}
		TreeManager treeManager = ColossalFramework.Singleton<TreeManager>.instance;
		treeManager.m_drawCallData.m_defaultCalls++;
	}
}
