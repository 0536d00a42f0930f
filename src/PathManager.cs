/*
 * Owns a fixed pool of 262144 path units and writes the used ones into saves through the nested
 * Data container, which reads the singleton's buffer when it runs. Awake creates the pool, and
 * GetData hands out a fresh Data for each save. WaitForAllPaths blocks its caller on a lock until
 * the count of queued path-finds falls to zero.
 */
using System;
using System.Threading;
using ColossalFramework;
using ColossalFramework.IO;
using UnityEngine;

/// <summary>
/// Holds the units of the paths found for lines and travellers, and lets the loading wait until
/// no path-find is queued. No properties object of its own is read, so the properties slot holds
/// a plain MonoBehaviour.
/// </summary>
public class PathManager : SimulationManagerBase<PathManager, MonoBehaviour>, ISimulationManager
{
	private const int MAX_PATHUNIT_COUNT = 262144;

	[NonSerialized]
	public Array32<PathUnit> m_pathUnits;

	private readonly object m_queueLock = new object();

	// Path-finds asked for and not done yet.
	private int m_queuedPathFindCount;

	public class Data : IDataContainer
	{
		public void Serialize(DataSerializer s)
		{
			// Each slot from 1 writes its flags. A used slot then adds its count, its next unit
			// and, for each position, the segment, offset and lane, so a used unit with 2
			// positions writes 3 + 2×3 = 9 values.
			PathUnit[] units = Singleton<PathManager>.instance.m_pathUnits.m_buffer;
			for (int i = 1; i < units.Length; i++)
			{
				s.WriteUInt8(units[i].m_simulationFlags);
				if (units[i].m_simulationFlags != 0)
				{
					s.WriteUInt8(units[i].m_positionCount);
					s.WriteUInt32(units[i].m_nextPathUnit);
					for (int j = 0; j < units[i].m_positionCount; j++)
					{
						units[i].GetPosition(j, out PathUnit.Position position);
						s.WriteUInt16(position.m_segment);
						s.WriteUInt8(position.m_offset);
						s.WriteUInt8(position.m_lane);
					}
				}
			}
		}

		public void Deserialize(DataSerializer s)
		{
			// Fields are read in exactly the order Serialize writes them. Each slot is reset to
			// default first, and a slot read with zero flags is given back to the pool through
			// ReleaseItem.
			PathManager instance = Singleton<PathManager>.instance;
			PathUnit[] units = instance.m_pathUnits.m_buffer;
			instance.m_pathUnits.ClearUnused();
			for (int i = 1; i < units.Length; i++)
			{
				units[i] = default(PathUnit);
				units[i].m_simulationFlags = (byte)s.ReadUInt8();
				if (units[i].m_simulationFlags != 0)
				{
					units[i].m_positionCount = (byte)s.ReadUInt8();
					units[i].m_nextPathUnit = s.ReadUInt32();
					for (int j = 0; j < units[i].m_positionCount; j++)
					{
						PathUnit.Position position;
						position.m_segment = (ushort)s.ReadUInt16();
						position.m_offset = (byte)s.ReadUInt8();
						position.m_lane = (byte)s.ReadUInt8();
						SetPosition(ref units[i], j, position);
					}
				}
				else
				{
					instance.m_pathUnits.ReleaseItem((uint)i);
				}
			}
		}

		public void AfterDeserialize(DataSerializer s)
		{
		}

		/// <summary>
		/// Index 11 and every higher index all land in m_position11.
		/// </summary>
		private static void SetPosition(ref PathUnit unit, int index, PathUnit.Position position)
		{
			switch (index)
			{
				case 0:
					unit.m_position00 = position;
					break;
				case 1:
					unit.m_position01 = position;
					break;
				case 2:
					unit.m_position02 = position;
					break;
				case 3:
					unit.m_position03 = position;
					break;
				case 4:
					unit.m_position04 = position;
					break;
				case 5:
					unit.m_position05 = position;
					break;
				case 6:
					unit.m_position06 = position;
					break;
				case 7:
					unit.m_position07 = position;
					break;
				case 8:
					unit.m_position08 = position;
					break;
				case 9:
					unit.m_position09 = position;
					break;
				case 10:
					unit.m_position10 = position;
					break;
				default:
					unit.m_position11 = position;
					break;
			}
		}
	}

	protected override void Awake()
	{
		base.Awake();
		m_pathUnits = new Array32<PathUnit>(MAX_PATHUNIT_COUNT);
		// The id of this first item is thrown away; the loops in Data begin at slot 1.
		m_pathUnits.CreateItem(out uint _);
	}

	/// <summary>
	/// Blocks until every queued path-find is done, so data isn't read or replaced under it.
	/// </summary>
	public void WaitForAllPaths()
	{
		lock (m_queueLock)
		{
			while (m_queuedPathFindCount > 0)
			{
				// Monitor.Wait gives up the lock while waiting and takes it back before the count
				// is checked again. It returns only after another thread pulses m_queueLock.
				Monitor.Wait(m_queueLock);
			}
		}
	}

	public override void GetData(FastList<IDataContainer> data)
	{
		base.GetData(data);
		data.Add(new Data());
	}
}
