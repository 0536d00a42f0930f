using System;
using ColossalFramework;

/// <summary>
/// Vehicle picker of one transport line, chosen by lineID: reads the line's chosen vehicle model
/// and changes it on the simulation thread (null picks at random again).
/// </summary>
public class PublicTransportLineVehicleSelector : VehicleSelector
{
	private ushort m_lineID;

	public ushort lineID
	{
		get
		{
			return m_lineID;
		}
		set
		{
			m_lineID = value;
		}
	}

	protected override VehicleInfo GetVehicleInfo()
	{
		int prefabIndex;
		if (m_lineID == 0 || !Singleton<TransportManager>.instance.TryGetSelectedLineVehicle(m_lineID, out prefabIndex))
		{
			return null;
		}
		return PrefabCollection<VehicleInfo>.GetPrefab((uint)prefabIndex);
	}

	protected override FastList<Item> GetCompatibleVehicles()
	{
		return Singleton<TransportManager>.instance.m_lines.m_buffer[m_lineID].GetCompatibleVehiclesList(m_lineID, fastList);
	}

	protected override void ReplaceVehicles(VehicleInfo info)
	{
		ushort line = m_lineID;
		if (line == 0)
		{
			return;
		}
		Singleton<SimulationManager>.instance.AddAction((Action)delegate
		{
			Singleton<TransportManager>.instance.AssignSelectedLineVehicle(line, (info == null) ? (-1) : info.m_prefabDataIndex);
		});
	}
}
