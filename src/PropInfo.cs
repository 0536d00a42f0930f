using System;
using ColossalFramework.Math;
using UnityEngine;

/// <summary>
/// The prefab of a prop (bins, lamps, signs, bollards...): its class, the range of scale each
/// prop draws from, its colours, the maps it needs to draw, and the variations placed in its
/// stead.
/// </summary>
public class PropInfo : PrefabInfo
{
	/// <summary>
	/// A prop that may stand in for this one, picked with a probability in percent.
	/// </summary>
	[Serializable]
	public class Variation
	{
		public PropInfo m_prop;

		[NonSerialized]
		public PropInfo m_finalProp;

		public int m_probability = 100;
	}

	/// <summary>
	/// What a building's door marker lets people do there.
	/// </summary>
	[Flags]
	public enum DoorType
	{
		None = 0,
		// People stand about at the door.
		HangAround = 1
	}

	public ItemClass m_class;

	public ItemClass.Availability m_availableIn = ItemClass.Availability.All;

	public ItemClass.Placement m_placementStyle = ItemClass.Placement.Manual;

	public float m_minScale = 1f;

	public float m_maxScale = 1f;

	public Color m_color0 = Color.white;

	public Color m_color1 = Color.white;

	public Color m_color2 = Color.white;

	public Color m_color3 = Color.white;

	public Variation[] m_variations;

	public float m_maxRenderDistance = 1000f;

	// The low detail model shown far away; a custom asset loads with it hidden.
	public GameObject m_lodObject;

	// Drawn following the ground's height map (decals), or the water's.
	public bool m_requireHeightMap;

	public bool m_requireWaterMap;

	[NonSerialized]
	public int m_prefabDataLayer;

	public override void InitializePrefab()
	{
		base.InitializePrefab();
		if (m_variations != null)
		{
			for (int i = 0; i < m_variations.Length; i++)
			{
				m_variations[i].m_finalProp = m_variations[i].m_prop;
			}
		}
	}

	/// <summary>
	/// Picks a variation by its probability (each draw of 0-99 below the running sum), or this
	/// prop when there are none or the draw falls past them all.
	/// </summary>
	public PropInfo GetVariation(ref Randomizer r)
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
				PropInfo prop = m_variations[i].m_finalProp ?? m_variations[i].m_prop;
				return prop ?? this;
			}
		}
		return this;
	}

	/// <summary>
	/// One of the four colours, drawn with r.
	/// </summary>
	public Color GetColor(ref Randomizer r)
	{
		switch (r.Int32(4u))
		{
			case 0:
				return m_color0;
			case 1:
				return m_color1;
			case 2:
				return m_color2;
			default:
				return m_color3;
		}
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
