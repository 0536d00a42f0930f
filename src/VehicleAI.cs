using System;
using ColossalFramework;

/// <summary>
/// Behaviour of one vehicle kind; subclasses drive, load and report. The base keeps the vehicle
/// in its source building's list of own vehicles and its target building's list of guests.
/// </summary>
public class VehicleAI : PrefabAI
{
	[NonSerialized]
	public VehicleInfo m_info;

	/// <summary>
	/// Category used when the asset sets none.
	/// </summary>
	public virtual VehicleInfo.VehicleCategory vehicleCategory
	{
		get
		{
			return VehicleInfo.VehicleCategory.None;
		}
	}

	/// <summary>
	/// Whom the vehicle belongs to; a vehicle kind without owners gives Empty.
	/// </summary>
	public virtual InstanceID GetOwnerID(ushort vehicleID, ref Vehicle data)
	{
		return InstanceID.Empty;
	}

	/// <summary>
	/// Height the editor preview is raised by.
	/// </summary>
	public virtual float GetEditorVerticalOffset()
	{
		return 0f;
	}

	/// <summary>
	/// What the vehicle carries (size) and can carry (max); a kind without a hold carries what its
	/// transfer put in it, and that is all it holds.
	/// </summary>
	public virtual void GetSize(ushort vehicleID, ref Vehicle data, out int size, out int max)
	{
		size = data.m_transferSize;
		max = data.m_transferSize;
	}

	/// <summary>
	/// Passengers or goods aboard for the info panels: the locale key of what is counted, the count
	/// and the room; a kind that carries nobody has no room.
	/// </summary>
	public virtual void GetBufferStatus(ushort vehicleID, ref Vehicle data, out string localeKey, out int current, out int max)
	{
		localeKey = "Default";
		current = 0;
		max = 0;
	}

	/// <summary>
	/// How far along its route the vehicle is (current of total); false for a kind without a
	/// route.
	/// </summary>
	public virtual bool GetProgressStatus(ushort vehicleID, ref Vehicle data, out float current, out float max)
	{
		current = 0f;
		max = 0f;
		return false;
	}

	/// <summary>
	/// Makes sourceBuilding the vehicle's home: it leaves the old source's own vehicles and joins
	/// the new one's.
	/// </summary>
	public virtual void SetSource(ushort vehicleID, ref Vehicle data, ushort sourceBuilding)
	{
		Building[] buildings = Singleton<BuildingManager>.instance.m_buildings.m_buffer;
		if (data.m_sourceBuilding != 0)
		{
			VehicleManager.RemoveFromList(vehicleID, ref buildings[data.m_sourceBuilding].m_ownVehicles, VehicleManager.ListKind.Own);
		}
		data.m_sourceBuilding = sourceBuilding;
		if (sourceBuilding != 0)
		{
			data.m_nextOwnVehicle = buildings[sourceBuilding].m_ownVehicles;
			buildings[sourceBuilding].m_ownVehicles = vehicleID;
		}
	}

	/// <summary>
	/// Sends the vehicle to targetBuilding (0: no target): it leaves the old target's guests and
	/// joins the new one's.
	/// </summary>
	public virtual void SetTarget(ushort vehicleID, ref Vehicle data, ushort targetBuilding)
	{
		Building[] buildings = Singleton<BuildingManager>.instance.m_buildings.m_buffer;
		if (data.m_targetBuilding != 0)
		{
			VehicleManager.RemoveFromList(vehicleID, ref buildings[data.m_targetBuilding].m_guestVehicles, VehicleManager.ListKind.Guest);
		}
		data.m_targetBuilding = targetBuilding;
		if (targetBuilding != 0)
		{
			data.m_nextGuestVehicle = buildings[targetBuilding].m_guestVehicles;
			buildings[targetBuilding].m_guestVehicles = vehicleID;
		}
	}

	/// <summary>
	/// Takes on a matched transfer: the vehicle carries material and heads for the offer's
	/// building.
	/// </summary>
	public virtual void StartTransfer(ushort vehicleID, ref Vehicle data, TransferManager.TransferReason material, TransferManager.TransferOffer offer)
	{
		data.m_transferType = (byte)material;
		ushort building = offer.Building;
		if (building != 0)
		{
			SetTarget(vehicleID, ref data, building);
		}
	}

	/// <summary>
	/// Puts the vehicle on the map; false when it can't be placed yet.
	/// </summary>
	public virtual bool TrySpawn(ushort vehicleID, ref Vehicle vehicleData)
	{
		vehicleData.m_flags |= Vehicle.Flags.Spawned;
		return true;
	}

	/// <summary>
	/// Told when someone sets the vehicle's frames directly; the latest frame becomes frameData.
	/// </summary>
	public virtual void FrameDataUpdated(ushort vehicleID, ref Vehicle vehicleData, ref Vehicle.Frame frameData)
	{
		switch (vehicleData.m_lastFrame & 3)
		{
		case 0:
			vehicleData.m_frame0 = frameData;
			break;
		case 1:
			vehicleData.m_frame1 = frameData;
			break;
		case 2:
			vehicleData.m_frame2 = frameData;
			break;
		default:
			vehicleData.m_frame3 = frameData;
			break;
		}
	}
}
