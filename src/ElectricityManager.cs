using ColossalFramework;
using ColossalFramework.IO;
using UnityEngine;

/// <summary>
/// The power grid: each cell of a 256 × 256 grid holds the charge that power reaching it left
/// there; buildings draw from the cell they stand on, and a cell with charge is powered. No properties object of its own is read, so the
/// properties slot holds a plain MonoBehaviour.
/// </summary>
public class ElectricityManager : SimulationManagerBase<ElectricityManager, MonoBehaviour>, ISimulationManager
{
	private const int ELECTRICITYGRID_RESOLUTION = 256;

	private const float ELECTRICITYGRID_CELL_SIZE = 38.4f;

	private int[] m_charge;

	private bool m_electricityMapVisible;

	public bool ElectricityMapVisible
	{
		get
		{
			return m_electricityMapVisible;
		}
		set
		{
			m_electricityMapVisible = value;
		}
	}

	public class Data : IDataContainer
	{
		public void Serialize(DataSerializer s)
		{
			int[] charge = Singleton<ElectricityManager>.instance.m_charge;
			for (int i = 0; i < charge.Length; i++)
			{
				s.WriteInt32(charge[i]);
			}
		}

		public void Deserialize(DataSerializer s)
		{
			int[] charge = Singleton<ElectricityManager>.instance.m_charge;
			for (int i = 0; i < charge.Length; i++)
			{
				charge[i] = s.ReadInt32();
			}
		}

		public void AfterDeserialize(DataSerializer s)
		{
		}
	}

	protected override void Awake()
	{
		base.Awake();
		m_charge = new int[ELECTRICITYGRID_RESOLUTION * ELECTRICITYGRID_RESOLUTION];
	}

	private static int GetCell(Vector3 position)
	{
		int x = Mathf.Clamp((int)(position.x / ELECTRICITYGRID_CELL_SIZE + ELECTRICITYGRID_RESOLUTION * 0.5f), 0, ELECTRICITYGRID_RESOLUTION - 1);
		int z = Mathf.Clamp((int)(position.z / ELECTRICITYGRID_CELL_SIZE + ELECTRICITYGRID_RESOLUTION * 0.5f), 0, ELECTRICITYGRID_RESOLUTION - 1);
		return z * ELECTRICITYGRID_RESOLUTION + x;
	}

	/// <summary>
	/// Draws up to rate (and no more than max) from the cell at position; returns what it got.
	/// </summary>
	public int TryFetchElectricity(Vector3 position, int rate, int max)
	{
		if (rate <= 0 || max <= 0)
		{
			return 0;
		}
		int cell = GetCell(position);
		int fetched = Mathf.Min(Mathf.Min(rate, max), m_charge[cell]);
		m_charge[cell] -= fetched;
		return fetched;
	}

	public void CheckElectricity(Vector3 position, out bool electricity)
	{
		electricity = m_charge[GetCell(position)] > 0;
	}

	public override void GetData(FastList<IDataContainer> data)
	{
		base.GetData(data);
		data.Add(new Data());
	}
}
