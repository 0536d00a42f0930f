using ColossalFramework;
using UnityEngine;

/// <summary>
/// Meshes that every building shares: the scaffold shown while building, and the rubble of
/// low and high buildings.
/// </summary>
public class BuildingCommonCollection : MonoBehaviour
{
	public BuildingInfoBase m_construction;

	public BuildingInfoSub[] m_collapsedLow;

	public BuildingInfoSub[] m_collapsedHigh;

	/// <summary>
	/// Every shared sub info, for the far batches.
	/// </summary>
	[System.NonSerialized]
	public FastList<BuildingInfoBase> m_subInfos;

	private void Awake()
	{
		m_subInfos = new FastList<BuildingInfoBase>();
		if (m_construction != null)
		{
			m_subInfos.Add(m_construction);
		}
		AddAll(m_collapsedLow);
		AddAll(m_collapsedHigh);
	}

	private void AddAll(BuildingInfoSub[] infos)
	{
		if (infos == null)
		{
			return;
		}
		for (int i = 0; i < infos.Length; i++)
		{
			if (infos[i] != null)
			{
				m_subInfos.Add(infos[i]);
			}
		}
	}

	/// <summary>
	/// The rubble whose footprint, turned by some quarter turn, is nearest to length x width
	/// (z by x). rotations is the mask of the quarter turns (bit n for n x 90 degrees) that fit
	/// best.
	/// </summary>
	public static BuildingInfoSub FindCollapsedInfo(float length, float width, out int rotations, BuildingInfoSub[] infos)
	{
		rotations = 0;
		BuildingInfoSub best = null;
		float bestError = float.MaxValue;
		if (infos == null)
		{
			return null;
		}
		for (int i = 0; i < infos.Length; i++)
		{
			BuildingInfoSub info = infos[i];
			if (info == null || info.m_generatedInfo == null)
			{
				continue;
			}
			Vector3 size = info.m_generatedInfo.m_size;
			float straight = Mathf.Abs(size.x - width) + Mathf.Abs(size.z - length);
			float turned = Mathf.Abs(size.z - width) + Mathf.Abs(size.x - length);
			float error = Mathf.Min(straight, turned);
			if (error < bestError)
			{
				bestError = error;
				best = info;
				rotations = 0;
				if (straight <= turned)
				{
					rotations |= 5;
				}
				if (turned <= straight)
				{
					rotations |= 10;
				}
			}
		}
		return best;
	}
}
