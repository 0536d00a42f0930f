using System;
using UnityEngine;

/// <summary>
/// The prefab of a kind of public transport line: its class and transport type, and where and
/// how its lines are placed.
/// </summary>
public class TransportInfo : PrefabInfo
{
	/// <summary>
	/// The values index TransportManager.m_passengers and TransportProperties' colours.
	/// </summary>
	public enum TransportType
	{
		Bus = 0,
		Metro = 1,
		Train = 2,
		Ship = 3,
		Airplane = 4,
		Taxi = 5,
		Tram = 6,
		EvacuationBus = 7,
		Monorail = 8,
		CableCar = 9,
		TouristBus = 11,
		Post = 13,
		Trolleybus = 14,
		Helicopter = 16
	}

	public ItemClass m_class;

	public TransportType m_transportType;

	// The kind of vehicle that serves its lines.
	public VehicleInfo.VehicleType m_vehicleType;

	public ItemClass.Placement m_placementStyle = ItemClass.Placement.Manual;

	// Where paths of this kind can be seen and placed.
	public ItemClass.Availability m_pathVisibility = ItemClass.Availability.All;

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
