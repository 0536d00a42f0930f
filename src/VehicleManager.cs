using System;
using ColossalFramework;
using ColossalFramework.IO;
using ColossalFramework.Math;
using UnityEngine;

/// <summary>
/// The vehicles of the city, moving and parked. Parked cars are also kept in a grid of 540 x 540
/// cells of 32 units centred on the origin, chained through VehicleParked.m_nextGridParked.
/// </summary>
public class VehicleManager : SimulationManagerBase<VehicleManager, MonoBehaviour>, ISimulationManager
{
	public const int MAX_VEHICLE_COUNT = 16384;

	public const int MAX_PARKED_COUNT = 32768;

	private const int PARKEDGRID_RESOLUTION = 540;

	private const float PARKEDGRID_CELL_SIZE = 32f;

	public Array16<Vehicle> m_vehicles;

	public Array16<VehicleParked> m_parkedVehicles;

	public ushort[] m_parkedGrid;

	/// <summary>
	/// Vehicles created and not yet released.
	/// </summary>
	public int m_vehicleCount;

	/// <summary>
	/// Share of the vehicles on the map that were moving at the last count, in percent (100 with
	/// none on the map).
	/// </summary>
	public uint m_lastTrafficFlow = 100u;

	private int m_parkedCount;

	// Parked cars marked by UpdateParkedVehicles, one bit each, settled by the next step.
	private ulong[] m_updatedParked;

	private bool m_parkedUpdated;

	/// <summary>
	/// Every created vehicle (its frames kept as the last one) and parked car; the parked grid is
	/// rebuilt on load.
	/// </summary>
	public class Data : IDataContainer
	{
		public void Serialize(DataSerializer s)
		{
			VehicleManager instance = Singleton<VehicleManager>.instance;
			Vehicle[] vehicles = instance.m_vehicles.m_buffer;
			EncodedArray.UInt flags = EncodedArray.UInt.BeginWrite(s);
			for (int i = 1; i < vehicles.Length; i++)
			{
				flags.Write((uint)vehicles[i].m_flags);
			}
			flags.EndWrite();
			for (int i = 1; i < vehicles.Length; i++)
			{
				if (vehicles[i].m_flags == Vehicle.Flags.None)
				{
					continue;
				}
				s.WriteUInt8((uint)vehicles[i].m_flags2);
				s.WriteUInt16(vehicles[i].m_infoIndex);
				s.WriteUInt16(vehicles[i].m_leadingVehicle);
				s.WriteVector3(vehicles[i].GetLastFramePosition());
				s.WriteUInt8(vehicles[i].m_transferType);
				s.WriteUInt16(vehicles[i].m_transferSize);
				s.WriteUInt16(vehicles[i].m_sourceBuilding);
				s.WriteUInt16(vehicles[i].m_targetBuilding);
				s.WriteUInt16(vehicles[i].m_nextOwnVehicle);
				s.WriteUInt16(vehicles[i].m_nextGuestVehicle);
				s.WriteUInt16(vehicles[i].m_transportLine);
				s.WriteUInt16(vehicles[i].m_nextLineVehicle);
			}
			VehicleParked[] parked = instance.m_parkedVehicles.m_buffer;
			EncodedArray.UShort parkedFlags = EncodedArray.UShort.BeginWrite(s);
			for (int i = 1; i < parked.Length; i++)
			{
				parkedFlags.Write((ushort)parked[i].m_flags);
			}
			parkedFlags.EndWrite();
			for (int i = 1; i < parked.Length; i++)
			{
				if (parked[i].m_flags != VehicleParked.Flags.None)
				{
					s.WriteUInt16(parked[i].m_infoIndex);
					s.WriteUInt32(parked[i].m_ownerCitizen);
					s.WriteVector3(parked[i].m_position);
					s.WriteFloat(parked[i].m_rotation.x);
					s.WriteFloat(parked[i].m_rotation.y);
					s.WriteFloat(parked[i].m_rotation.z);
					s.WriteFloat(parked[i].m_rotation.w);
				}
			}
		}

		public void Deserialize(DataSerializer s)
		{
			VehicleManager instance = Singleton<VehicleManager>.instance;
			Vehicle[] vehicles = instance.m_vehicles.m_buffer;
			instance.m_vehicles.ClearUnused();
			instance.m_vehicleCount = 0;
			EncodedArray.UInt flags = EncodedArray.UInt.BeginRead(s);
			for (int i = 1; i < vehicles.Length; i++)
			{
				vehicles[i] = default(Vehicle);
				vehicles[i].m_flags = (Vehicle.Flags)flags.Read();
			}
			flags.EndRead();
			for (int i = 1; i < vehicles.Length; i++)
			{
				if (vehicles[i].m_flags == Vehicle.Flags.None)
				{
					instance.m_vehicles.ReleaseItem((ushort)i);
					continue;
				}
				vehicles[i].m_flags2 = (Vehicle.Flags2)s.ReadUInt8();
				vehicles[i].m_infoIndex = (ushort)s.ReadUInt16();
				vehicles[i].m_leadingVehicle = (ushort)s.ReadUInt16();
				Vehicle.Frame frame = new Vehicle.Frame(s.ReadVector3(), Quaternion.identity);
				vehicles[i].m_frame0 = frame;
				vehicles[i].m_frame1 = frame;
				vehicles[i].m_frame2 = frame;
				vehicles[i].m_frame3 = frame;
				vehicles[i].m_transferType = (byte)s.ReadUInt8();
				vehicles[i].m_transferSize = (ushort)s.ReadUInt16();
				vehicles[i].m_sourceBuilding = (ushort)s.ReadUInt16();
				vehicles[i].m_targetBuilding = (ushort)s.ReadUInt16();
				vehicles[i].m_nextOwnVehicle = (ushort)s.ReadUInt16();
				vehicles[i].m_nextGuestVehicle = (ushort)s.ReadUInt16();
				vehicles[i].m_transportLine = (ushort)s.ReadUInt16();
				vehicles[i].m_nextLineVehicle = (ushort)s.ReadUInt16();
				instance.m_vehicleCount++;
			}
			VehicleParked[] parked = instance.m_parkedVehicles.m_buffer;
			instance.m_parkedVehicles.ClearUnused();
			instance.m_parkedCount = 0;
			Array.Clear(instance.m_parkedGrid, 0, instance.m_parkedGrid.Length);
			Array.Clear(instance.m_updatedParked, 0, instance.m_updatedParked.Length);
			EncodedArray.UShort parkedFlags = EncodedArray.UShort.BeginRead(s);
			for (int i = 1; i < parked.Length; i++)
			{
				parked[i] = default(VehicleParked);
				parked[i].m_flags = (VehicleParked.Flags)parkedFlags.Read();
			}
			parkedFlags.EndRead();
			for (int i = 1; i < parked.Length; i++)
			{
				if (parked[i].m_flags == VehicleParked.Flags.None)
				{
					instance.m_parkedVehicles.ReleaseItem((ushort)i);
					continue;
				}
				parked[i].m_infoIndex = (ushort)s.ReadUInt16();
				parked[i].m_ownerCitizen = s.ReadUInt32();
				parked[i].m_position = s.ReadVector3();
				parked[i].m_rotation = new Quaternion(s.ReadFloat(), s.ReadFloat(), s.ReadFloat(), s.ReadFloat());
				int cell = GridCell(parked[i].m_position);
				parked[i].m_nextGridParked = instance.m_parkedGrid[cell];
				instance.m_parkedGrid[cell] = (ushort)i;
				instance.m_parkedCount++;
			}
		}

		/// <summary>
		/// The buildings' own and guest vehicle lists are not saved with the buildings: each vehicle
		/// joins them again once every manager is read.
		/// </summary>
		public void AfterDeserialize(DataSerializer s)
		{
			Vehicle[] vehicles = Singleton<VehicleManager>.instance.m_vehicles.m_buffer;
			Building[] buildings = Singleton<BuildingManager>.instance.m_buildings.m_buffer;
			for (int i = 1; i < vehicles.Length; i++)
			{
				if (vehicles[i].m_sourceBuilding != 0)
				{
					vehicles[i].m_nextOwnVehicle = buildings[vehicles[i].m_sourceBuilding].m_ownVehicles;
					buildings[vehicles[i].m_sourceBuilding].m_ownVehicles = (ushort)i;
				}
				if (vehicles[i].m_targetBuilding != 0)
				{
					vehicles[i].m_nextGuestVehicle = buildings[vehicles[i].m_targetBuilding].m_guestVehicles;
					buildings[vehicles[i].m_targetBuilding].m_guestVehicles = (ushort)i;
				}
			}
		}
	}

	protected override void Awake()
	{
		base.Awake();
		m_vehicles = new Array16<Vehicle>(MAX_VEHICLE_COUNT);
		m_parkedVehicles = new Array16<VehicleParked>(MAX_PARKED_COUNT);
		m_parkedGrid = new ushort[PARKEDGRID_RESOLUTION * PARKEDGRID_RESOLUTION];
		m_updatedParked = new ulong[MAX_PARKED_COUNT / 64];
		// Index 0 stands for "none", so it is taken before anything else can be.
		m_vehicles.CreateItem(out ushort _);
		m_parkedVehicles.CreateItem(out ushort _);
	}

	/// <summary>
	/// Vehicles driving on the city's map now (a train or trailer chain counts once).
	/// </summary>
	public uint cityVehicleCount
	{
		get
		{
			Vehicle[] vehicles = m_vehicles.m_buffer;
			uint count = 0u;
			for (int i = 1; i < vehicles.Length; i++)
			{
				if ((vehicles[i].m_flags & (Vehicle.Flags.Created | Vehicle.Flags.Spawned)) == (Vehicle.Flags.Created | Vehicle.Flags.Spawned) && vehicles[i].m_leadingVehicle == 0)
				{
					count++;
				}
			}
			return count;
		}
	}

	/// <summary>
	/// Takes a vehicle of info at position, carrying type to the source or the target of its
	/// transfer; it is created but not spawned (its AI's TrySpawn puts it on the map). False when
	/// the buffer is full.
	/// </summary>
	public bool CreateVehicle(out ushort vehicle, ref Randomizer randomizer, VehicleInfo info, Vector3 position, TransferManager.TransferReason type, bool transferToSource, bool transferToTarget)
	{
		if (!m_vehicles.CreateItem(out vehicle, ref randomizer))
		{
			vehicle = 0;
			return false;
		}
		ref Vehicle data = ref m_vehicles.m_buffer[vehicle];
		data = default(Vehicle);
		data.m_flags = Vehicle.Flags.Created;
		if (transferToSource)
		{
			data.m_flags |= Vehicle.Flags.TransferToSource;
		}
		if (transferToTarget)
		{
			data.m_flags |= Vehicle.Flags.TransferToTarget;
		}
		data.Info = info;
		Vehicle.Frame frame = new Vehicle.Frame(position, Quaternion.identity);
		data.m_frame0 = frame;
		data.m_frame1 = frame;
		data.m_frame2 = frame;
		data.m_frame3 = frame;
		data.m_transferType = (byte)type;
		m_vehicleCount++;
		return true;
	}

	/// <summary>
	/// Frees a vehicle: it leaves its source's, its target's and its line's lists first.
	/// </summary>
	public void ReleaseVehicle(ushort vehicle)
	{
		ref Vehicle data = ref m_vehicles.m_buffer[vehicle];
		if (vehicle == 0 || data.m_flags == Vehicle.Flags.None)
		{
			return;
		}
		if (Singleton<BuildingManager>.exists)
		{
			Building[] buildings = Singleton<BuildingManager>.instance.m_buildings.m_buffer;
			if (data.m_sourceBuilding != 0)
			{
				RemoveFromList(vehicle, ref buildings[data.m_sourceBuilding].m_ownVehicles, ListKind.Own);
			}
			if (data.m_targetBuilding != 0)
			{
				RemoveFromList(vehicle, ref buildings[data.m_targetBuilding].m_guestVehicles, ListKind.Guest);
			}
		}
		if (data.m_transportLine != 0 && Singleton<TransportManager>.exists)
		{
			RemoveFromList(vehicle, ref Singleton<TransportManager>.instance.m_lines.m_buffer[data.m_transportLine].m_vehicles, ListKind.Line);
		}
		InstanceID id = InstanceID.Empty;
		id.Vehicle = vehicle;
		Singleton<InstanceManager>.instance.ReleaseInstance(id);
		data = default(Vehicle);
		m_vehicles.ReleaseItem(vehicle);
		m_vehicleCount--;
	}

	/// <summary>
	/// Frees a parked car: it leaves its grid cell, and its owner no longer has it parked.
	/// </summary>
	public void ReleaseParkedVehicle(ushort parked)
	{
		ref VehicleParked data = ref m_parkedVehicles.m_buffer[parked];
		if (parked == 0 || data.m_flags == VehicleParked.Flags.None)
		{
			return;
		}
		RemoveFromGrid(parked, ref data);
		uint owner = data.m_ownerCitizen;
		if (owner != 0 && Singleton<CitizenManager>.exists && Singleton<CitizenManager>.instance.m_citizens.m_buffer[owner].m_parkedVehicle == parked)
		{
			Singleton<CitizenManager>.instance.m_citizens.m_buffer[owner].m_parkedVehicle = 0;
		}
		InstanceID id = InstanceID.Empty;
		id.ParkedVehicle = parked;
		Singleton<InstanceManager>.instance.ReleaseInstance(id);
		m_updatedParked[parked >> 6] &= ~(1UL << (parked & 63));
		data = default(VehicleParked);
		m_parkedVehicles.ReleaseItem(parked);
		m_parkedCount--;
	}

	public VehicleInfo GetRandomVehicleInfo(ref Randomizer r, ItemClass.Service service, ItemClass.SubService subService, ItemClass.Level level)
	{
		return GetRandomVehicleInfo(ref r, service, subService, level, VehicleInfo.VehicleType.All);
	}

	/// <summary>
	/// One of the loaded vehicles of the class (and of one of the types), each as likely; trailers
	/// (placed with their engine) are never picked. Null when none fits.
	/// </summary>
	public VehicleInfo GetRandomVehicleInfo(ref Randomizer r, ItemClass.Service service, ItemClass.SubService subService, ItemClass.Level level, VehicleInfo.VehicleType type)
	{
		int loaded = PrefabCollection<VehicleInfo>.LoadedCount();
		int count = 0;
		for (int i = 0; i < loaded; i++)
		{
			if (Fits(PrefabCollection<VehicleInfo>.GetLoaded((uint)i), service, subService, level, type))
			{
				count++;
			}
		}
		if (count == 0)
		{
			return null;
		}
		int pick = r.Int32((uint)count);
		for (int i = 0; i < loaded; i++)
		{
			VehicleInfo info = PrefabCollection<VehicleInfo>.GetLoaded((uint)i);
			if (Fits(info, service, subService, level, type) && pick-- == 0)
			{
				return info;
			}
		}
		return null;
	}

	private static bool Fits(VehicleInfo info, ItemClass.Service service, ItemClass.SubService subService, ItemClass.Level level, VehicleInfo.VehicleType type)
	{
		return (object)info != null && info.m_class != null && info.m_placementStyle != ItemClass.Placement.Procedural && info.m_class.m_service == service && info.m_class.m_subService == subService && info.m_class.m_level == level && (info.m_vehicleType & type) != 0;
	}

	/// <summary>
	/// Parked cars in the rectangle settle again on the ground at the next step (the ground or what
	/// stood under them changed).
	/// </summary>
	public void UpdateParkedVehicles(float minX, float minZ, float maxX, float maxZ)
	{
		int x0 = Mathf.Max((int)(minX / PARKEDGRID_CELL_SIZE + PARKEDGRID_RESOLUTION / 2), 0);
		int z0 = Mathf.Max((int)(minZ / PARKEDGRID_CELL_SIZE + PARKEDGRID_RESOLUTION / 2), 0);
		int x1 = Mathf.Min((int)(maxX / PARKEDGRID_CELL_SIZE + PARKEDGRID_RESOLUTION / 2), PARKEDGRID_RESOLUTION - 1);
		int z1 = Mathf.Min((int)(maxZ / PARKEDGRID_CELL_SIZE + PARKEDGRID_RESOLUTION / 2), PARKEDGRID_RESOLUTION - 1);
		for (int z = z0; z <= z1; z++)
		{
			for (int x = x0; x <= x1; x++)
			{
				ushort parked = m_parkedGrid[z * PARKEDGRID_RESOLUTION + x];
				int guard = 0;
				while (parked != 0)
				{
					VehicleParked data = m_parkedVehicles.m_buffer[parked];
					if (data.m_position.x >= minX && data.m_position.x <= maxX && data.m_position.z >= minZ && data.m_position.z <= maxZ)
					{
						m_updatedParked[parked >> 6] |= 1UL << (parked & 63);
						m_parkedUpdated = true;
					}
					parked = data.m_nextGridParked;
					if (++guard > MAX_PARKED_COUNT)
					{
						CODebugBase<LogChannel>.Error(LogChannel.Core, "Invalid list detected!\n" + Environment.StackTrace);
						break;
					}
				}
			}
		}
	}

	/// <summary>
	/// Planes wear the city's airline when drawn; this manager draws nothing and keeps no livery,
	/// so a new airline leaves nothing to refresh here.
	/// </summary>
	public void AirlineModified()
	{
	}

	protected override void SimulationStepImpl(int subStep)
	{
		if (subStep == 0)
		{
			return;
		}
		if (m_parkedUpdated)
		{
			m_parkedUpdated = false;
			SettleParkedVehicles();
		}
		if ((Singleton<SimulationManager>.instance.m_currentFrameIndex & 255u) == 0)
		{
			CountTrafficFlow();
		}
	}

	private void SettleParkedVehicles()
	{
		TerrainManager terrain = Singleton<TerrainManager>.instance;
		for (int i = 0; i < m_updatedParked.Length; i++)
		{
			ulong bits = m_updatedParked[i];
			m_updatedParked[i] = 0UL;
			for (int bit = 0; bits != 0; bit++, bits >>= 1)
			{
				if ((bits & 1) != 0)
				{
					ref VehicleParked data = ref m_parkedVehicles.m_buffer[(i << 6) | bit];
					data.m_position.y = terrain.SampleDetailHeight(data.m_position);
				}
			}
		}
	}

	private void CountTrafficFlow()
	{
		Vehicle[] vehicles = m_vehicles.m_buffer;
		int onMap = 0;
		int moving = 0;
		for (int i = 1; i < vehicles.Length; i++)
		{
			Vehicle.Flags flags = vehicles[i].m_flags;
			if ((flags & (Vehicle.Flags.Created | Vehicle.Flags.Spawned)) == (Vehicle.Flags.Created | Vehicle.Flags.Spawned) && vehicles[i].m_leadingVehicle == 0)
			{
				onMap++;
				if ((flags & Vehicle.Flags.Stopped) == Vehicle.Flags.None)
				{
					moving++;
				}
			}
		}
		m_lastTrafficFlow = (onMap == 0) ? 100u : (uint)(moving * 100 / onMap);
	}

	private void RemoveFromGrid(ushort parked, ref VehicleParked data)
	{
		int cell = GridCell(data.m_position);
		ushort previous = 0;
		ushort current = m_parkedGrid[cell];
		int guard = 0;
		while (current != 0)
		{
			ushort next = m_parkedVehicles.m_buffer[current].m_nextGridParked;
			if (current == parked)
			{
				if (previous == 0)
				{
					m_parkedGrid[cell] = next;
				}
				else
				{
					m_parkedVehicles.m_buffer[previous].m_nextGridParked = next;
				}
				break;
			}
			previous = current;
			current = next;
			if (++guard > MAX_PARKED_COUNT)
			{
				CODebugBase<LogChannel>.Error(LogChannel.Core, "Invalid list detected!\n" + Environment.StackTrace);
				break;
			}
		}
		data.m_nextGridParked = 0;
	}

	private static int GridCell(Vector3 position)
	{
		int x = Mathf.Clamp((int)(position.x / PARKEDGRID_CELL_SIZE + PARKEDGRID_RESOLUTION / 2), 0, PARKEDGRID_RESOLUTION - 1);
		int z = Mathf.Clamp((int)(position.z / PARKEDGRID_CELL_SIZE + PARKEDGRID_RESOLUTION / 2), 0, PARKEDGRID_RESOLUTION - 1);
		return z * PARKEDGRID_RESOLUTION + x;
	}

	public override void GetData(FastList<IDataContainer> data)
	{
		base.GetData(data);
		data.Add(new Data());
	}

	internal enum ListKind
	{
		Own,
		Guest,
		Line
	}

	/// <summary>
	/// Unlinks a vehicle from a list that starts at head: a building's own vehicles
	/// (m_nextOwnVehicle), its guests (m_nextGuestVehicle) or a line's vehicles (m_nextLineVehicle).
	/// </summary>
	internal static void RemoveFromList(ushort vehicle, ref ushort head, ListKind kind)
	{
		Vehicle[] vehicles = Singleton<VehicleManager>.instance.m_vehicles.m_buffer;
		ushort previous = 0;
		ushort current = head;
		int guard = 0;
		while (current != 0)
		{
			ushort next = Next(ref vehicles[current], kind);
			if (current == vehicle)
			{
				if (previous == 0)
				{
					head = next;
				}
				else
				{
					Next(ref vehicles[previous], kind) = next;
				}
				break;
			}
			previous = current;
			current = next;
			if (++guard > MAX_VEHICLE_COUNT)
			{
				CODebugBase<LogChannel>.Error(LogChannel.Core, "Invalid list detected!\n" + Environment.StackTrace);
				break;
			}
		}
		Next(ref vehicles[vehicle], kind) = 0;
	}

	private static ref ushort Next(ref Vehicle data, ListKind kind)
	{
		switch (kind)
		{
		case ListKind.Own:
			return ref data.m_nextOwnVehicle;
		case ListKind.Guest:
			return ref data.m_nextGuestVehicle;
		default:
			return ref data.m_nextLineVehicle;
		}
	}
}
