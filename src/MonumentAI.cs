using ColossalFramework.IO;
using UnityEngine;

/// <summary>
/// A unique landmark: it draws tourists (attractiveness), entertains the area around it and
/// makes some noise; how much follows its production rate.
/// </summary>
public class MonumentAI : PlayerBuildingAI
{
	/// <summary>
	/// Running total of one monument effect over a cycle: summed factor plus position weighted by
	/// each factor (BuildingManager turns it into the mean position at the cycle's end).
	/// </summary>
	public struct EffectData
	{
		public int m_factor;

		public Vector3 m_position;

		/// <summary>
		/// Deserialize reads the fields in this same order.
		/// </summary>
		public void Serialize(DataSerializer s)
		{
			s.WriteInt32(m_factor);
			s.WriteVector3(m_position);
		}

		public void Deserialize(DataSerializer s)
		{
			m_factor = s.ReadInt32();
			m_position = s.ReadVector3();
		}
	}

	public int m_attractivenessAccumulation = 100;

	public int m_entertainmentAccumulation = 100;

	public float m_entertainmentRadius = 400f;

	public int m_noiseAccumulation;

	public float m_noiseRadius = 100f;

	public virtual int GetAttractivenessAccumulation(ushort buildingID, ref Building data)
	{
		return (data.m_productionRate * m_attractivenessAccumulation + 99) / 100;
	}

	public virtual int GetEntertainmentAccumulation(ushort buildingID, ref Building data)
	{
		return (data.m_productionRate * m_entertainmentAccumulation + 99) / 100;
	}
}
