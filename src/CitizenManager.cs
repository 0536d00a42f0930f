/*
 * Keeps three pooled buffers of people, units and walking instances, and keeps the links between
 * them and the buildings in step. CreateUnits builds a building's unit chain and ReleaseUnits
 * tears it down; that teardown releases the households of home units through ReleaseCitizen, which
 * in turn releases the person's instance through ReleaseCitizenInstance. Instances join and leave
 * the buildings' chains only through CitizenAI.LinkSource and LinkTarget. Saving writes the flags
 * of every slot, then the prefab indices of used instances, then the fields of used slots only;
 * loading reads the same blocks in the same order and then rebuilds the building chains in
 * AfterDeserialize.
 */
using System;
using ColossalFramework;
using ColossalFramework.IO;
using ColossalFramework.Math;
using UnityEngine;

/// <summary>
/// The people of the city (m_citizens), the units of five places that tie them to homes, jobs,
/// visits and vehicles (m_units, chained per building), and the people and animals that are out
/// and about (m_instances). Index 0 of each buffer stands for "none".
/// </summary>
public class CitizenManager : SimulationManagerBase<CitizenManager, MonoBehaviour>, ISimulationManager
{
	/// <summary>
	/// Citizen IDs are saved as 24-bit values, and 1048576 (2^20) slots fit in that width.
	/// </summary>
	public const int MAX_CITIZEN_COUNT = 1048576;

	/// <summary>
	/// Unit IDs are also saved in 24 bits (the m_nextUnit link), and 524288 is 2^19.
	/// </summary>
	public const int MAX_UNIT_COUNT = 524288;

	/// <summary>
	/// Instance IDs are ushort, so 65536 slots cover every value; the count also bounds the chain
	/// walks in LinkSource and LinkTarget.
	/// </summary>
	public const int MAX_INSTANCE_COUNT = 65536;

	public Array32<Citizen> m_citizens;

	public Array32<CitizenUnit> m_units;

	public Array16<CitizenInstance> m_instances;

	protected override void Awake()
	{
		base.Awake();
		m_citizens = new Array32<Citizen>(MAX_CITIZEN_COUNT);
		m_units = new Array32<CitizenUnit>(MAX_UNIT_COUNT);
		m_instances = new Array16<CitizenInstance>(MAX_INSTANCE_COUNT);
		// Takes one item from each fresh pool so that no real person, unit or instance is given
		// the index that every reference reads as none.
		m_citizens.CreateItem(out uint _);
		m_units.CreateItem(out uint _);
		m_instances.CreateItem(out ushort _);
	}

	/// <summary>
	/// Every person, unit and instance in use, slot for slot. The buildings' chains of leaving and
	/// arriving instances are not saved with the buildings: the instances join them again once
	/// every manager is read.
	/// </summary>
	public class Data : IDataContainer
	{
		/// <summary>
		/// Deserialize must read these blocks in exactly this order and width. The flags come first
		/// because they decide which slots have a record in every later block.
		/// </summary>
		public void Serialize(DataSerializer s)
		{
			CitizenManager instance = Singleton<CitizenManager>.instance;
			Citizen[] citizens = instance.m_citizens.m_buffer;
			CitizenUnit[] units = instance.m_units.m_buffer;
			CitizenInstance[] instances = instance.m_instances.m_buffer;
			// Flags are written for every slot, used or not. The blocks after this one write
			// fields only for slots whose flags are not None.
			EncodedArray.UInt citizenFlags = EncodedArray.UInt.BeginWrite(s);
			for (int i = 1; i < citizens.Length; i++)
			{
				citizenFlags.Write((uint)citizens[i].m_flags);
			}
			citizenFlags.EndWrite();
			EncodedArray.UShort unitFlags = EncodedArray.UShort.BeginWrite(s);
			for (int i = 1; i < units.Length; i++)
			{
				unitFlags.Write((ushort)units[i].m_flags);
			}
			unitFlags.EndWrite();
			EncodedArray.UInt instanceFlags = EncodedArray.UInt.BeginWrite(s);
			for (int i = 1; i < instances.Length; i++)
			{
				instanceFlags.Write((uint)instances[i].m_flags);
			}
			instanceFlags.EndWrite();
			// The prefab indices of used instances are written in slot order, so the reader can
			// hand them back to the same slots.
			PrefabCollection<CitizenInfo>.BeginSerialize(s);
			for (int i = 1; i < instances.Length; i++)
			{
				if (instances[i].m_flags != CitizenInstance.Flags.None)
				{
					PrefabCollection<CitizenInfo>.Serialize(instances[i].m_infoIndex);
				}
			}
			PrefabCollection<CitizenInfo>.EndSerialize(s);
			for (int i = 1; i < citizens.Length; i++)
			{
				if (citizens[i].m_flags != Citizen.Flags.None)
				{
					s.WriteUInt8((uint)citizens[i].m_location);
					s.WriteUInt8((uint)citizens[i].m_education);
					s.WriteUInt8(citizens[i].m_age);
					s.WriteUInt16(citizens[i].m_homeBuilding);
					s.WriteUInt16(citizens[i].m_workBuilding);
					s.WriteUInt16(citizens[i].m_visitBuilding);
					s.WriteUInt16(citizens[i].m_instance);
					s.WriteUInt16(citizens[i].m_vehicle);
					s.WriteUInt16(citizens[i].m_parkedVehicle);
				}
			}
			for (int i = 1; i < units.Length; i++)
			{
				if (units[i].m_flags != CitizenUnit.Flags.None)
				{
					// Only the unit's own link is written; the building's head link lives in the
					// building's data.
					s.WriteUInt24(units[i].m_nextUnit);
					s.WriteUInt16(units[i].m_building);
					s.WriteUInt16(units[i].m_vehicle);
					for (int j = 0; j < 5; j++)
					{
						s.WriteUInt24(units[i].GetCitizen(j));
					}
				}
			}
			for (int i = 1; i < instances.Length; i++)
			{
				if (instances[i].m_flags != CitizenInstance.Flags.None)
				{
					// The building IDs are written, but not the next-instance links. Those are
					// rebuilt after load, so a saved link can never point into a chain that
					// changed.
					s.WriteUInt24(instances[i].m_citizen);
					s.WriteUInt16(instances[i].m_sourceBuilding);
					s.WriteUInt16(instances[i].m_targetBuilding);
				}
			}
		}

		/// <summary>
		/// Every slot is reset to default before its flags are set. An unused slot therefore keeps
		/// nothing from the level that was loaded before.
		/// </summary>
		public void Deserialize(DataSerializer s)
		{
			CitizenManager instance = Singleton<CitizenManager>.instance;
			Citizen[] citizens = instance.m_citizens.m_buffer;
			CitizenUnit[] units = instance.m_units.m_buffer;
			CitizenInstance[] instances = instance.m_instances.m_buffer;
			EncodedArray.UInt citizenFlags = EncodedArray.UInt.BeginRead(s);
			for (int i = 1; i < citizens.Length; i++)
			{
				citizens[i] = default(Citizen);
				citizens[i].m_flags = (Citizen.Flags)citizenFlags.Read();
			}
			citizenFlags.EndRead();
			EncodedArray.UShort unitFlags = EncodedArray.UShort.BeginRead(s);
			for (int i = 1; i < units.Length; i++)
			{
				units[i] = default(CitizenUnit);
				units[i].m_flags = (CitizenUnit.Flags)unitFlags.Read();
			}
			unitFlags.EndRead();
			EncodedArray.UInt instanceFlags = EncodedArray.UInt.BeginRead(s);
			for (int i = 1; i < instances.Length; i++)
			{
				instances[i] = default(CitizenInstance);
				instances[i].m_flags = (CitizenInstance.Flags)instanceFlags.Read();
			}
			instanceFlags.EndRead();
			// Runs once all flags are known and before any fields are read. Slots loaded with no
			// flags go back to the pools, and the used ones stay taken.
			instance.FreeEmptySlots();
			PrefabCollection<CitizenInfo>.BeginDeserialize(s);
			for (int i = 1; i < instances.Length; i++)
			{
				if (instances[i].m_flags != CitizenInstance.Flags.None)
				{
					instances[i].m_infoIndex = (ushort)PrefabCollection<CitizenInfo>.Deserialize(true);
				}
			}
			PrefabCollection<CitizenInfo>.EndDeserialize(s);
			// Only slots with flags read a record, mirroring the writer; a mismatch would shift
			// every record after it.
			for (int i = 1; i < citizens.Length; i++)
			{
				if (citizens[i].m_flags != Citizen.Flags.None)
				{
					citizens[i].m_location = (Citizen.Location)s.ReadUInt8();
					citizens[i].m_education = (Citizen.Education)s.ReadUInt8();
					citizens[i].m_age = (byte)s.ReadUInt8();
					citizens[i].m_homeBuilding = (ushort)s.ReadUInt16();
					citizens[i].m_workBuilding = (ushort)s.ReadUInt16();
					citizens[i].m_visitBuilding = (ushort)s.ReadUInt16();
					citizens[i].m_instance = (ushort)s.ReadUInt16();
					citizens[i].m_vehicle = (ushort)s.ReadUInt16();
					citizens[i].m_parkedVehicle = (ushort)s.ReadUInt16();
				}
			}
			for (int i = 1; i < units.Length; i++)
			{
				if (units[i].m_flags != CitizenUnit.Flags.None)
				{
					units[i].m_nextUnit = s.ReadUInt24();
					units[i].m_building = (ushort)s.ReadUInt16();
					units[i].m_vehicle = (ushort)s.ReadUInt16();
					for (int j = 0; j < 5; j++)
					{
						units[i].SetCitizen(j, s.ReadUInt24());
					}
				}
			}
			for (int i = 1; i < instances.Length; i++)
			{
				if (instances[i].m_flags != CitizenInstance.Flags.None)
				{
					instances[i].m_citizen = s.ReadUInt24();
					instances[i].m_sourceBuilding = (ushort)s.ReadUInt16();
					instances[i].m_targetBuilding = (ushort)s.ReadUInt16();
				}
			}
		}

		/// <summary>
		/// Runs after every manager is read, so the buildings these IDs refer to are loaded.
		/// </summary>
		public void AfterDeserialize(DataSerializer s)
		{
			CitizenInstance[] instances = Singleton<CitizenManager>.instance.m_instances.m_buffer;
			for (int i = 1; i < instances.Length; i++)
			{
				ushort source = instances[i].m_sourceBuilding;
				ushort target = instances[i].m_targetBuilding;
				// Zeroing the building IDs first makes the Link calls skip their removal walk and
				// only push the instance onto the head of the new building's chain. Unused slots
				// have no buildings, so linking them changes nothing.
				instances[i].m_sourceBuilding = 0;
				instances[i].m_targetBuilding = 0;
				// Instances are pushed in rising slot order, so each chain ends up reversed.
				// Example: instances 3 and 7 leaving building 5 give head 7, then 7 to 3, then 3
				// to 0.
				CitizenAI.LinkSource((ushort)i, ref instances[i], source);
				CitizenAI.LinkTarget((ushort)i, ref instances[i], target);
			}
		}
	}

	/// <summary>
	/// A new level starts with nobody in it.
	/// </summary>
	public override void EarlyUpdateData()
	{
		base.EarlyUpdateData();
		// The clear also wipes slot 0; FreeEmptySlots still never releases it.
		Array.Clear(m_citizens.m_buffer, 0, m_citizens.m_buffer.Length);
		Array.Clear(m_units.m_buffer, 0, m_units.m_buffer.Length);
		Array.Clear(m_instances.m_buffer, 0, m_instances.m_buffer.Length);
		FreeEmptySlots();
	}

	/// <summary>
	/// Every slot without flags is free again; index 0 stays taken.
	/// </summary>
	private void FreeEmptySlots()
	{
		m_citizens.ClearUnused();
		m_units.ClearUnused();
		m_instances.ClearUnused();
		// The loop stops before 0, so slot 0 is never released, even though its flags are None
		// after a clear.
		for (uint i = MAX_CITIZEN_COUNT - 1; i != 0; i--)
		{
			if (m_citizens.m_buffer[i].m_flags == Citizen.Flags.None)
			{
				m_citizens.ReleaseItem(i);
			}
		}
		for (uint i = MAX_UNIT_COUNT - 1; i != 0; i--)
		{
			if (m_units.m_buffer[i].m_flags == CitizenUnit.Flags.None)
			{
				m_units.ReleaseItem(i);
			}
		}
		// An int counter is used because a ushort counter starting at 65535 would only be cast
		// back for the call.
		for (int i = MAX_INSTANCE_COUNT - 1; i != 0; i--)
		{
			if (m_instances.m_buffer[i].m_flags == CitizenInstance.Flags.None)
			{
				m_instances.ReleaseItem((ushort)i);
			}
		}
	}

	public override void GetData(FastList<IDataContainer> data)
	{
		base.GetData(data);
		data.Add(new Data());
	}

	/// <summary>
	/// Makes the units for a building (or a vehicle's passengers) in one chain: enough units of
	/// five places for each count, homes first, then jobs, visits, passengers and students.
	/// On failure nothing is kept and firstUnit is 0.
	/// </summary>
	public bool CreateUnits(out uint firstUnit, ref Randomizer randomizer, int building, ushort vehicle, int homeCount, int workCount, int visitCount, int passengerCount, int studentCount)
	{
		firstUnit = 0u;
		uint last = 0u;
		CitizenUnit.Flags[] kinds = { CitizenUnit.Flags.Home, CitizenUnit.Flags.Work, CitizenUnit.Flags.Visit, CitizenUnit.Flags.Vehicle, CitizenUnit.Flags.Student };
		int[] counts = { homeCount, workCount, visitCount, passengerCount, studentCount };
		for (int k = 0; k < kinds.Length; k++)
		{
			// A rounding-up division gives one unit per five places. Example: 12 homes give
			// (12+4)/5 = 3 units, and 0 or a negative count gives none.
			int unitCount = (Mathf.Max(0, counts[k]) + 4) / 5;
			for (int i = 0; i < unitCount; i++)
			{
				// A failure releases the units made so far; they hold no citizens yet, so they are
				// only freed. If the very first unit fails, firstUnit is still 0 and nothing is
				// released.
				if (!m_units.CreateItem(out uint unit, ref randomizer))
				{
					ReleaseUnits(firstUnit);
					firstUnit = 0u;
					return false;
				}
				// The slot starts from a clean struct, so no citizen or next link survives from an
				// earlier use. Each unit carries exactly one kind flag beside Created.
				m_units.m_buffer[unit] = default(CitizenUnit);
				m_units.m_buffer[unit].m_flags = CitizenUnit.Flags.Created | kinds[k];
				m_units.m_buffer[unit].m_building = (ushort)building;
				m_units.m_buffer[unit].m_vehicle = vehicle;
				// last is tracked so each new unit is appended, which keeps the chain in the order
				// of the kinds array.
				if (last == 0)
				{
					firstUnit = unit;
				}
				else
				{
					m_units.m_buffer[last].m_nextUnit = unit;
				}
				last = unit;
			}
		}
		return true;
	}

	/// <summary>
	/// Releases a chain of units: the households of a home unit leave the city, and the others
	/// lose their job, visit or ride there.
	/// </summary>
	public void ReleaseUnits(uint firstUnit)
	{
		uint unit = firstUnit;
		int guard = 0;
		while (unit != 0)
		{
			// The next link is read before the unit is wiped and released.
			uint next = m_units.m_buffer[unit].m_nextUnit;
			CitizenUnit.Flags flags = m_units.m_buffer[unit].m_flags;
			ushort building = m_units.m_buffer[unit].m_building;
			for (int i = 0; i < 5; i++)
			{
				uint citizen = m_units.m_buffer[unit].GetCitizen(i);
				if (citizen == 0)
				{
					continue;
				}
				// The checks go in the order Home, then Work or Student, then Visit, then Vehicle,
				// and the first matching flag decides what happens.
				if ((flags & CitizenUnit.Flags.Home) != 0)
				{
					// Only a person whose home is still this building leaves the city. Clearing
					// m_homeBuilding first makes ReleaseCitizen skip removing them from this
					// home's units, which are being torn down here anyway.
					if (m_citizens.m_buffer[citizen].m_homeBuilding == building)
					{
						m_citizens.m_buffer[citizen].m_homeBuilding = 0;
						ReleaseCitizen(citizen);
					}
				}
				else if ((flags & (CitizenUnit.Flags.Work | CitizenUnit.Flags.Student)) != 0)
				{
					// Work and Student units both free the person's m_workBuilding, and only while
					// it still names this building.
					if (m_citizens.m_buffer[citizen].m_workBuilding == building)
					{
						m_citizens.m_buffer[citizen].m_workBuilding = 0;
					}
				}
				else if ((flags & CitizenUnit.Flags.Visit) != 0)
				{
					if (m_citizens.m_buffer[citizen].m_visitBuilding == building)
					{
						m_citizens.m_buffer[citizen].m_visitBuilding = 0;
					}
				}
				else if ((flags & CitizenUnit.Flags.Vehicle) != 0)
				{
					// Passengers lose their vehicle without any building check.
					m_citizens.m_buffer[citizen].m_vehicle = 0;
				}
			}
			m_units.m_buffer[unit] = default(CitizenUnit);
			m_units.ReleaseItem(unit);
			unit = next;
			// The guard stops a chain that loops back on itself after MAX_UNIT_COUNT steps instead
			// of spinning forever.
			if (++guard > MAX_UNIT_COUNT)
			{
				CODebugBase<LogChannel>.Error(LogChannel.Core, "Invalid list detected!\n" + Environment.StackTrace);
				break;
			}
		}
	}

	/// <summary>
	/// A person leaves the city: out of the units of their buildings, their walking instance
	/// released, their slot freed.
	/// </summary>
	public void ReleaseCitizen(uint citizen)
	{
		// Slot 0 and already released people return at once, so a second release of the same ID
		// does nothing.
		if (citizen == 0 || (m_citizens.m_buffer[citizen].m_flags & Citizen.Flags.Created) == 0)
		{
			return;
		}
		Building[] buildings = Singleton<BuildingManager>.instance.m_buildings.m_buffer;
		ref Citizen data = ref m_citizens.m_buffer[citizen];
		if (data.m_homeBuilding != 0)
		{
			data.RemoveFromUnits(citizen, buildings[data.m_homeBuilding].m_citizenUnits, CitizenUnit.Flags.Home);
		}
		if (data.m_workBuilding != 0)
		{
			data.RemoveFromUnits(citizen, buildings[data.m_workBuilding].m_citizenUnits, CitizenUnit.Flags.Work | CitizenUnit.Flags.Student);
		}
		if (data.m_visitBuilding != 0)
		{
			data.RemoveFromUnits(citizen, buildings[data.m_visitBuilding].m_citizenUnits, CitizenUnit.Flags.Visit);
		}
		// m_instance is cleared before the call, so ReleaseCitizenInstance finds the link no
		// longer pointing at it and leaves this person alone.
		if (data.m_instance != 0)
		{
			ushort instance = data.m_instance;
			data.m_instance = 0;
			ReleaseCitizenInstance(instance);
		}
		m_citizens.m_buffer[citizen] = default(Citizen);
		m_citizens.ReleaseItem(citizen);
	}

	/// <summary>
	/// Sends a person (citizen 0: a person of no household) or animal out as an instance of a kind.
	/// </summary>
	public bool CreateCitizenInstance(out ushort instance, ref Randomizer randomizer, CitizenInfo info, uint citizen)
	{
		// On failure the out value is set to 0 whatever the pool wrote, so callers can test either
		// the result or the ID.
		if ((object)info == null || !m_instances.CreateItem(out instance, ref randomizer))
		{
			instance = 0;
			return false;
		}
		m_instances.m_buffer[instance] = default(CitizenInstance);
		m_instances.m_buffer[instance].m_flags = CitizenInstance.Flags.Created;
		// The setter stores the prefab's data index, clamped so that a negative index becomes 0.
		m_instances.m_buffer[instance].Info = info;
		m_instances.m_buffer[instance].m_citizen = citizen;
		if (citizen != 0)
		{
			// The person and the instance point at each other, and ReleaseCitizenInstance relies
			// on this pairing.
			m_citizens.m_buffer[citizen].m_instance = instance;
		}
		return true;
	}

	/// <summary>
	/// Takes an instance off the streets: out of its buildings' chains, off its person.
	/// </summary>
	public void ReleaseCitizenInstance(ushort instance)
	{
		if (instance == 0 || (m_instances.m_buffer[instance].m_flags & CitizenInstance.Flags.Created) == 0)
		{
			return;
		}
		ref CitizenInstance data = ref m_instances.m_buffer[instance];
		// Linking to building 0 takes the instance out of its current chain and leaves it in none.
		CitizenAI.LinkSource(instance, ref data, 0);
		CitizenAI.LinkTarget(instance, ref data, 0);
		uint citizen = data.m_citizen;
		// The person's link is cleared only if it still names this instance, so a person already
		// sent out again keeps the newer one.
		if (citizen != 0 && m_citizens.m_buffer[citizen].m_instance == instance)
		{
			m_citizens.m_buffer[citizen].m_instance = 0;
		}
		InstanceID id = default(InstanceID);
		id.CitizenInstance = instance;
		Singleton<InstanceManager>.instance.ReleaseInstance(id);
		// The slot is wiped before it is released, so a reused slot starts empty.
		m_instances.m_buffer[instance] = default(CitizenInstance);
		m_instances.ReleaseItem(instance);
	}

	/// <summary>
	/// A random kind of person of a service who looks as asked (a group's member), or null when
	/// no loaded kind fits.
	/// </summary>
	public CitizenInfo GetGroupCitizenInfo(ref Randomizer r, ItemClass.Service service, Citizen.Gender gender, Citizen.SubCulture subCulture, Citizen.AgePhase agePhase)
	{
		int count = PrefabCollection<CitizenInfo>.LoadedCount();
		int matches = 0;
		// Pass 0 counts the fitting kinds; pass 1 draws pick from r over that count and returns
		// the pick-th fit in loaded order. Example: three fits and pick 1 return the second. Both
		// passes assume the loaded set does not change between them.
		for (int pass = 0; pass < 2; pass++)
		{
			int pick = (pass == 1) ? r.Int32((uint)matches) : 0;
			for (int i = 0; i < count; i++)
			{
				CitizenInfo info = PrefabCollection<CitizenInfo>.GetLoaded((uint)i);
				if ((object)info == null || info.m_class == null || info.m_class.m_service != service || info.m_gender != gender || info.m_subCulture != subCulture || info.m_agePhase != agePhase)
				{
					continue;
				}
				if (pass == 0)
				{
					matches++;
				}
				else if (pick-- == 0)
				{
					return info;
				}
			}
			// No fits after the counting pass gives null, and no random number is drawn.
			if (matches == 0)
			{
				return null;
			}
		}
		return null;
	}

	/// <summary>
	/// Name of an instance nobody has named: the title of its kind.
	/// </summary>
	public string GetDefaultInstanceName(ushort instanceID)
	{
		// Info looks the prefab up from m_infoIndex, and a kind that is not loaded leaves the name
		// empty.
		CitizenInfo info = m_instances.m_buffer[instanceID].Info;
		return ((object)info != null) ? info.GetLocalizedTitle() : string.Empty;
	}
}
