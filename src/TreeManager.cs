using System;
using ColossalFramework;
using ColossalFramework.IO;
using ColossalFramework.Math;
using UnityEngine;

/// <summary>
/// Holds the trees in a buffer with the 540 × 540 grid of 32-unit cells that finds them by
/// position; creates and releases them, tests for overlaps, keeps them on the ground and lets
/// brushed trees grow.
/// </summary>
public class TreeManager : SimulationManagerBase<TreeManager, TreeProperties>, ISimulationManager
{
	public const int MAX_TREE_COUNT = 262144;

	public const int TREEGRID_RESOLUTION = 540;

	public const float TREEGRID_CELL_SIZE = 32f;

	// Headroom kept below the buffer size, so that one brush stroke never runs the buffer dry.
	private const int LIMIT_MARGIN = 1000;

	private const int MAX_GROW_STATE = 15;

	[NonSerialized]
	public Array32<TreeInstance> m_trees;

	/// <summary>
	/// Heads of the tree lists of each grid cell, linked through TreeInstance.m_nextGridTree.
	/// </summary>
	[NonSerialized]
	public uint[] m_treeGrid;

	[NonSerialized]
	public int m_treeLayer;

	private int m_treeCount;

	public class Data : IDataContainer
	{
		public void Serialize(DataSerializer s)
		{
			TreeInstance[] trees = Singleton<TreeManager>.instance.m_trees.m_buffer;
			EncodedArray.UShort flags = EncodedArray.UShort.BeginWrite(s);
			for (int i = 1; i < trees.Length; i++)
			{
				flags.Write((ushort)trees[i].m_flags);
			}
			flags.EndWrite();
			for (int j = 1; j < trees.Length; j++)
			{
				if (trees[j].m_flags != TreeInstance.Flags.None)
				{
					s.WriteUInt16(trees[j].m_infoIndex);
					s.WriteVector3(trees[j].Position);
					s.WriteUInt8((uint)trees[j].GrowState);
				}
			}
		}

		public void Deserialize(DataSerializer s)
		{
			TreeManager instance = Singleton<TreeManager>.instance;
			TreeInstance[] trees = instance.m_trees.m_buffer;
			Array.Clear(instance.m_treeGrid, 0, instance.m_treeGrid.Length);
			instance.m_trees.ClearUnused();
			instance.m_treeCount = 0;
			EncodedArray.UShort flags = EncodedArray.UShort.BeginRead(s);
			for (int i = 1; i < trees.Length; i++)
			{
				trees[i] = default(TreeInstance);
				trees[i].m_flags = (TreeInstance.Flags)flags.Read();
			}
			flags.EndRead();
			for (int j = 1; j < trees.Length; j++)
			{
				if (trees[j].m_flags != TreeInstance.Flags.None)
				{
					trees[j].m_infoIndex = (ushort)s.ReadUInt16();
					trees[j].Position = s.ReadVector3();
					trees[j].GrowState = (int)s.ReadUInt8();
					instance.InitializeTree((uint)j, ref trees[j]);
				}
				else
				{
					instance.m_trees.ReleaseItem((uint)j);
				}
			}
		}

		public void AfterDeserialize(DataSerializer s)
		{
		}
	}

	protected override void Awake()
	{
		base.Awake();
		m_trees = new Array32<TreeInstance>(MAX_TREE_COUNT);
		m_treeGrid = new uint[TREEGRID_RESOLUTION * TREEGRID_RESOLUTION];
		m_trees.CreateItem(out uint _);
		m_treeLayer = LayerMask.NameToLayer("Trees");
	}

	private static int GetCell(float position)
	{
		return Mathf.Clamp((int)(position / TREEGRID_CELL_SIZE + TREEGRID_RESOLUTION * 0.5f), 0, TREEGRID_RESOLUTION - 1);
	}

	/// <summary>
	/// True while a tree more can be created.
	/// </summary>
	public bool CheckLimits()
	{
		return m_treeCount < MAX_TREE_COUNT - LIMIT_MARGIN;
	}

	/// <summary>
	/// Creates a tree of the given kind at position; the slot is drawn with randomizer, so a
	/// caller that peeked with NextFreeItem on a copy gets the slot it saw. A single tree (placed
	/// by hand) stands fully grown at once; brushed trees grow in.
	/// </summary>
	public bool CreateTree(out uint tree, ref Randomizer randomizer, TreeInfo info, Vector3 position, bool single)
	{
		if ((object)info == null || !CheckLimits() || !m_trees.CreateItem(out tree, ref randomizer))
		{
			tree = 0u;
			return false;
		}
		m_trees.m_buffer[tree] = default(TreeInstance);
		m_trees.m_buffer[tree].m_flags = TreeInstance.Flags.Created;
		m_trees.m_buffer[tree].Info = info;
		m_trees.m_buffer[tree].Position = position;
		m_trees.m_buffer[tree].GrowState = single ? MAX_GROW_STATE : 1;
		InitializeTree(tree, ref m_trees.m_buffer[tree]);
		return true;
	}

	private void InitializeTree(uint tree, ref TreeInstance data)
	{
		int cell = GetCell(data.Position.z) * TREEGRID_RESOLUTION + GetCell(data.Position.x);
		data.m_nextGridTree = m_treeGrid[cell];
		m_treeGrid[cell] = tree;
		m_treeCount++;
	}

	public void ReleaseTree(uint tree)
	{
		if (tree == 0 || tree >= m_trees.m_size || (m_trees.m_buffer[tree].m_flags & TreeInstance.Flags.Created) == 0)
		{
			return;
		}
		InstanceID id = InstanceID.Empty;
		id.Tree = tree;
		Singleton<InstanceManager>.instance.ReleaseInstance(id);
		Vector3 position = m_trees.m_buffer[tree].Position;
		int cell = GetCell(position.z) * TREEGRID_RESOLUTION + GetCell(position.x);
		uint previous = 0u;
		uint current = m_treeGrid[cell];
		int guard = 0;
		while (current != 0)
		{
			if (current == tree)
			{
				if (previous == 0)
				{
					m_treeGrid[cell] = m_trees.m_buffer[tree].m_nextGridTree;
				}
				else
				{
					m_trees.m_buffer[previous].m_nextGridTree = m_trees.m_buffer[tree].m_nextGridTree;
				}
				break;
			}
			previous = current;
			current = m_trees.m_buffer[current].m_nextGridTree;
			if (++guard >= MAX_TREE_COUNT)
			{
				CODebugBase<LogChannel>.Error(LogChannel.Core, "Invalid list detected!\n" + Environment.StackTrace);
				break;
			}
		}
		m_trees.m_buffer[tree] = default(TreeInstance);
		m_trees.ReleaseItem(tree);
		m_treeCount--;
	}

	/// <summary>
	/// True when a standing tree other than ignoreTree has its trunk inside the quad and its height
	/// (from its base to its scaled model height) within minY to maxY. Trees on the ground only
	/// collide with ground and elevated things, not with underground ones.
	/// </summary>
	public bool OverlapQuad(Quad2 quad, float minY, float maxY, ItemClass.CollisionType collisionType, int layer, uint ignoreTree)
	{
		if (collisionType == ItemClass.CollisionType.Underground)
		{
			return false;
		}
		Vector2 min = quad.Min();
		Vector2 max = quad.Max();
		int minX = GetCell(min.x);
		int minZ = GetCell(min.y);
		int maxX = GetCell(max.x);
		int maxZ = GetCell(max.y);
		for (int z = minZ; z <= maxZ; z++)
		{
			for (int x = minX; x <= maxX; x++)
			{
				uint tree = m_treeGrid[z * TREEGRID_RESOLUTION + x];
				int guard = 0;
				while (tree != 0)
				{
					if (tree != ignoreTree && m_trees.m_buffer[tree].GrowState != 0)
					{
						Vector3 position = m_trees.m_buffer[tree].Position;
						if (quad.Intersect(new Vector2(position.x, position.z)) && position.y <= maxY && position.y + GetHeight(tree) >= minY)
						{
							return true;
						}
					}
					tree = m_trees.m_buffer[tree].m_nextGridTree;
					if (++guard >= MAX_TREE_COUNT)
					{
						CODebugBase<LogChannel>.Error(LogChannel.Core, "Invalid list detected!\n" + Environment.StackTrace);
						break;
					}
				}
			}
		}
		return false;
	}

	// The model height at the tree's scale, which the tree's id draws as TreeTool previews it.
	private float GetHeight(uint tree)
	{
		TreeInfo info = m_trees.m_buffer[tree].Info;
		if ((object)info == null || info.m_generatedInfo == null)
		{
			return 0f;
		}
		Randomizer randomizer = new Randomizer(tree);
		float scale = info.m_minScale + randomizer.Int32(10000u) * (info.m_maxScale - info.m_minScale) * 0.0001f;
		return info.m_generatedInfo.m_size.y * scale;
	}

	/// <summary>
	/// Puts the trees of the area back on the ground after the ground changed there; trees with a
	/// fixed height stay where they are.
	/// </summary>
	public void UpdateTrees(float minX, float minZ, float maxX, float maxZ)
	{
		TerrainManager terrainManager = Singleton<TerrainManager>.instance;
		for (int z = GetCell(minZ); z <= GetCell(maxZ); z++)
		{
			for (int x = GetCell(minX); x <= GetCell(maxX); x++)
			{
				uint tree = m_treeGrid[z * TREEGRID_RESOLUTION + x];
				int guard = 0;
				while (tree != 0 && ++guard < MAX_TREE_COUNT)
				{
					Vector3 position = m_trees.m_buffer[tree].Position;
					if (!m_trees.m_buffer[tree].FixedHeight && position.x >= minX && position.x <= maxX && position.z >= minZ && position.z <= maxZ)
					{
						position.y = terrainManager.SampleDetailHeight(position);
						m_trees.m_buffer[tree].Position = position;
					}
					tree = m_trees.m_buffer[tree].m_nextGridTree;
				}
			}
		}
	}

	protected override void SimulationStepImpl(int subStep)
	{
		if (subStep == 0 || subStep == 1000)
		{
			return;
		}
		// A 1024th of the buffer a frame: trees that are growing grow a step.
		int frame = (int)(Singleton<SimulationManager>.instance.m_currentFrameIndex & 1023u);
		int start = frame * (MAX_TREE_COUNT >> 10);
		int end = start + (MAX_TREE_COUNT >> 10);
		TreeInstance[] trees = m_trees.m_buffer;
		for (int i = Mathf.Max(start, 1); i < end; i++)
		{
			if ((trees[i].m_flags & TreeInstance.Flags.Created) != 0 && trees[i].GrowState != 0 && trees[i].GrowState < MAX_GROW_STATE)
			{
				trees[i].GrowState++;
			}
		}
	}

	public override void GetData(FastList<IDataContainer> data)
	{
		base.GetData(data);
		data.Add(new Data());
	}
}
