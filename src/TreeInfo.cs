using System;
using ColossalFramework.Math;
using UnityEngine;

/// <summary>
/// The prefab of a kind of tree: its class, the range of scale and brightness each tree draws
/// from, its generated size, its cost and the variations placed in its stead.
/// </summary>
public class TreeInfo : PrefabInfo
{
	/// <summary>
	/// A tree that may stand in for this one, picked with a probability in percent.
	/// </summary>
	[Serializable]
	public class Variation
	{
		public TreeInfo m_tree;

		[NonSerialized]
		public TreeInfo m_finalTree;

		public int m_probability = 100;
	}

	public ItemClass m_class;

	public ItemClass.Availability m_availableIn = ItemClass.Availability.All;

	public ItemClass.Placement m_placementStyle = ItemClass.Placement.Manual;

	public float m_minScale = 1f;

	public float m_maxScale = 1f;

	public float m_minBrightness = 1f;

	public float m_maxBrightness = 1f;

	public TreeInfoGen m_generatedInfo;

	public Variation[] m_variations;

	public int m_constructionCost = 10;

	[NonSerialized]
	public int m_prefabDataLayer;

	public override void InitializePrefab()
	{
		base.InitializePrefab();
		if (m_variations != null)
		{
			for (int i = 0; i < m_variations.Length; i++)
			{
				m_variations[i].m_finalTree = m_variations[i].m_tree;
			}
		}
	}

	/// <summary>
	/// Picks a variation by its probability (each draw of 0-99 below the running sum), or this
	/// tree when there are none or the draw falls past them all.
	/// </summary>
	public TreeInfo GetVariation(ref Randomizer r)
	{
		if (m_variations == null || m_variations.Length == 0)
		{
			return this;
		}
		int draw = r.Int32(100u);
		int sum = 0;
		for (int i = 0; i < m_variations.Length; i++)
		{
			sum += m_variations[i].m_probability;
			if (draw < sum)
			{
				TreeInfo tree = m_variations[i].m_finalTree ?? m_variations[i].m_tree;
				return tree ?? this;
			}
		}
		return this;
	}

	public int GetConstructionCost()
	{
		return m_constructionCost;
	}

	public override ItemClass.Service GetService()
	{
		return m_class != null ? m_class.m_service : base.GetService();
	}

	public override ItemClass.SubService GetSubService()
	{
		return m_class != null ? m_class.m_subService : base.GetSubService();
	}

	public override ItemClass.Level GetClassLevel()
	{
		return m_class != null ? m_class.m_level : base.GetClassLevel();
	}
}
