/*
 * Keeps a set of problems as a two-word bit set and turns it into notification draw data.
 * ProblemStruct packs 62 problem bits plus the MajorProblem and FatalProblem severity flags into a
 * Problem1 word, and six more problem bits into a Problem2 word. Its operators and indexer let
 * callers address every problem by one flat index from 0 to 67. RenderInstance picks one set
 * problem per call, rotating with real time, and queues a NotificationManager.BufferedItem whose
 * region index encodes both severity and problem. PopulateGroupData instead adds per-cell,
 * per-problem totals to NotificationManager.m_groupData, while AddProblems and RemoveProblems
 * merge and clear sets so the severity flags stay consistent with the problem bits.
 */
using UnityEngine;
using ColossalFramework;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Static helpers, plus the ProblemStruct type and its two flag enums; the struct itself declares
/// no instance fields.
/// </summary>
public struct Notification
{
	/// <summary>
	/// Problem1Count stops at 62 because bits 62 and 63 hold the MajorProblem and FatalProblem
	/// flags. ProblemCount = 62 + 6.
	/// </summary>
	public const int Problem1Count = 62;
	public const int Problem2Count = 6;
	/// <summary>
	/// Besides bounding the flat index, ProblemCount is the width of each severity band in
	/// RenderInstance and the number of m_groupData slots per cell in PopulateGroupData.
	/// </summary>
	public const int ProblemCount = 68;

	/// <summary>
	/// Queues at most one icon for the set at the given position, choosing which problem to show
	/// from the current real time, so a set with several problems cycles through them once per
	/// second.
	/// </summary>
	public static void RenderInstance(RenderManager.CameraInfo cameraInfo, ProblemStruct problems, Vector3 position, float scale)
	{
		NotificationManager instance = Singleton<NotificationManager>.instance;
		// Count covers problem bits only, so a set holding nothing but a severity flag gives 0 and
		// draws nothing; this check also keeps the modulo below from dividing by zero.
		int num = problems.Count;
		if (num != 0)
		{
			// Parameters for a normal problem; major and fatal sets raise x to 0.2 and z to 6, and
			// y is the fade factor, which stays 1 when fading is off.
			Vector4 v = new Vector4(0.1f, 1f, 5f, 0f);
			// num2 selects one of three bands of 68 region indices: 0 for normal, 68 for major,
			// 136 for fatal. Fatal is tested first, so a set carrying both flags uses the fatal
			// band.
			int num2 = 0;
			if ((problems & ProblemStruct.Fatal).IsNotNone)
			{
				num2 = 136;
				v.x = 0.2f;
				v.z = 6f;
			}
			else if ((problems & ProblemStruct.Major).IsNotNone)
			{
				num2 = ProblemCount;
				v.x = 0.2f;
				v.z = 6f;
			}
			if (instance.FadeAwayNotifications)
			{
				// Squared distance scaled by 1e-6, squared again for a steeper falloff: at 500
				// units num3 is 0.25 and y is 1 - 0.0625 = 0.9375; at 1000 units or more y is 0.
				float num3 = Vector3.SqrMagnitude(cameraInfo.m_position - position) * 1E-06f;
				v.y = Mathf.Max(0f, 1f - num3 * num3);
			}
			// Chooses which set problem to show: with three set problems and 7.4 seconds elapsed,
			// 7 % 3 = 1 picks the second one in bit order.
			num = (int)Time.realtimeSinceStartup % num;
			// Walk all 68 problem positions in bit order, counting set bits down until the chosen
			// one is reached. Positions 62 to 67 are bits 0 to 5 of the second word; the Major and
			// Fatal flags are neither counted nor picked.
			for (int i = 0; i < ProblemCount; i++)
			{
				if (problems[i].IsNotNone)
				{
					if (num-- == 0)
					{
						NotificationManager.BufferedItem item = default(NotificationManager.BufferedItem);
						item.m_position = new Vector4(position.x, position.y, position.z, scale);
						item.m_params = v;
						item.m_distanceSqr = Vector3.SqrMagnitude(position - cameraInfo.m_position);
						// Example: Water (bit 2) in a major set gives region 68 + 2 = 70; the same
						// problem in a fatal set gives 138.
						item.m_regionIndex = num2 + i;
						instance.m_bufferedItems.Add(item);
						// Stops after the chosen problem, so each call queues exactly one item
						// when Count is not zero.
						break;
					}
				}
			}
		}
	}

	/// <summary>
	/// Leaves the vertex, triangle and object counts untouched and reports true.
	/// </summary>
	public static bool CalculateGroupData(ref int vertexCount, ref int triangleCount, ref int objectCount, ref RenderGroup.VertexArrays vertexArrays)
	{
		return true;
	}

	/// <summary>
	/// Widens the group's bounds and draw distances for every call, then, only when fading is off,
	/// adds this set's problems into the shared per-cell table in NotificationManager.m_groupData.
	/// </summary>
	public static void PopulateGroupData(ProblemStruct problems, Vector3 position, float scale, int groupX, int groupZ, ref int vertexIndex, ref int triangleIndex, Vector3 groupPosition, RenderGroup.MeshData data, ref Vector3 min, ref Vector3 max, ref float maxRenderDistance, ref float maxInstanceDistance)
	{
		// Bounds grow by 10 units on every axis around the position, whether or not any problem
		// bit is set.
		min = Vector3.Min(min, position - new Vector3(10f, 10f, 10f));
		max = Vector3.Max(max, position + new Vector3(10f, 10f, 10f));
		// These only raise the running maxima to at least 100000 and 1000; they never lower a
		// larger value already set.
		maxRenderDistance = Mathf.Max(maxRenderDistance, 100000f);
		maxInstanceDistance = Mathf.Max(maxInstanceDistance, 1000f);
		// With fading on, no per-cell totals are kept and only the bounds above change.
		if (Singleton<NotificationManager>.instance.FadeAwayNotifications)
		{
			return;
		}
		// 45 - num >> 1 parses as (45 - 25) >> 1 = 10, so the 25 by 25 table covers the central
		// groups: groupX 10 maps to column 0, 34 to column 24, and 9 or 35 fall outside and are
		// skipped.
		int num = 25;
		int num2 = 45 - num >> 1;
		groupX -= num2;
		groupZ -= num2;
		if (groupX >= 0 && groupZ >= 0 && groupX < num && groupZ < num)
		{
			// Each cell owns 68 consecutive slots, one per problem; cell (x 2, z 1) starts at (1 *
			// 25 + 2) * 68 = 1836.
			int num3 = (groupZ * num + groupX) * ProblemCount;
			for (int i = 0; i < ProblemCount; i++)
			{
				ProblemStruct problem = problems[i];
				if (problem.IsNotNone)
				{
					// The single problem bit takes on the whole set's severity flags, so the slot
					// learns whether this problem is shown as major or fatal.
					problem |= problems & (Problem1.MajorProblem | Problem1.FatalProblem);
					NotificationManager.GroupData groupData = Singleton<NotificationManager>.instance.m_groupData[num3 + i];
					// AddProblems keeps only the highest severity seen in the slot, so a fatal
					// entry is not diluted by later normal ones.
					groupData.m_problems = AddProblems(groupData.m_problems, problem);
					// Size sums the scales of all contributing sets and the min and max positions
					// enclose them; the entry is then stored back at the same slot.
					groupData.m_size += scale;
					groupData.m_minPos = Vector3.Min(groupData.m_minPos, position);
					groupData.m_maxPos = Vector3.Max(groupData.m_maxPos, position);
					Singleton<NotificationManager>.instance.m_groupData[num3 + i] = groupData;
				}
			}
		}
	}

	/// <summary>
	/// Merges two sets so the result holds only problems of the highest severity present: equal
	/// severities combine with OR, and a lower-severity side is dropped entirely.
	/// </summary>
	public static ProblemStruct AddProblems(ProblemStruct problems1, ProblemStruct problems2)
	{
		// A fatal second set replaces a non-fatal first set outright; e.g. Garbage|Major merged
		// with Fire|Fatal gives Fire|Fatal.
		if ((problems2 & ProblemStruct.Fatal).IsNotNone)
		{
			if ((problems1 & ProblemStruct.Fatal).IsNotNone)
			{
				return problems1 | problems2;
			}
			return problems2;
		}
		// A major second set loses to a fatal first set, joins a major one, and replaces a normal
		// one.
		if ((problems2 & ProblemStruct.Major).IsNotNone)
		{
			if ((problems1 & ProblemStruct.Fatal).IsNotNone)
			{
				return problems1;
			}
			if ((problems1 & ProblemStruct.Major).IsNotNone)
			{
				return problems1 | problems2;
			}
			return problems2;
		}
		// A plain second set only adds bits when the first is also plain; Garbage|Major merged
		// with Water stays Garbage|Major.
		if ((problems1 & ProblemStruct.MajorOrFatal).IsNotNone)
		{
			return problems1;
		}
		return problems1 | problems2;
	}

	/// <summary>
	/// Clears the problem bits of problems2 from problems1; severity flags in problems2 are
	/// ignored, so they cannot clear the severity of problems1.
	/// </summary>
	public static ProblemStruct RemoveProblems(ProblemStruct problems1, ProblemStruct problems2)
	{
		problems2 &= ProblemStruct.Mask;
		problems1 &= ~problems2;
		// When no problem bit is left, the leftover severity flags are dropped as well: Fire|Major
		// minus Fire gives None, not Major.
		if ((problems1 & ProblemStruct.Mask).IsNone)
		{
			problems1 = ProblemStruct.None;
		}
		return problems1;
	}

	/// <summary>
	/// Value type that holds problems in two 64-bit words; the flat index n means bit n of
	/// m_Problems1 for n below 62 and bit n - 62 of m_Problems2 for 62 to 67.
	/// </summary>
	public struct ProblemStruct : IEnumerable<ProblemStruct>, IEnumerable
	{
		/// <summary>
		/// Bits 0 to 61 are problems; bits 62 and 63 are the MajorProblem and FatalProblem severity
		/// flags.
		/// </summary>
		public Problem1 m_Problems1;

		/// <summary>
		/// Only bits 0 to 5 count as problems for Count, the indexer and the enumerator.
		/// </summary>
		public Problem2 m_Problems2;

		/// <summary>
		/// Counts set problem bits only, so severity flags and Problem2 bits above 5 add nothing;
		/// e.g. Fire|Water|Major counts 2.
		/// </summary>
		public int Count
		{
			get
			{
				if (IsNone)
				{
					return 0;
				}
				int num = 0;
				for (int i = 0; i < 62; i++)
				{
					if (((ulong)m_Problems1 & (ulong)(1L << i)) != 0L)
					{
						num++;
					}
				}
				for (int j = 0; j < 6; j++)
				{
					if (((ulong)m_Problems2 & (ulong)(1L << j)) != 0L)
					{
						num++;
					}
				}
				return num;
			}
		}

		/// <summary>
		/// Tests both whole words, severity bits included, so a set with only MajorProblem is not
		/// None even though its Count is 0.
		/// </summary>
		public bool IsNone => m_Problems1 == Problem1.None && m_Problems2 == Problem2.None;

		public bool IsNotNone => m_Problems1 != Problem1.None || m_Problems2 != Problem2.None;

		/// <summary>
		/// Reads the severity flag directly, independent of whether any problem bit is set.
		/// </summary>
		public bool IsMajor => (m_Problems1 & Problem1.MajorProblem) != 0;

		public bool IsFatal => (m_Problems1 & Problem1.FatalProblem) != 0;

		public ProblemStruct(Problem1 problem1, Problem2 problem2)
		{
			m_Problems1 = problem1;
			m_Problems2 = problem2;
		}

		public ProblemStruct(Problem1 problem)
		{
			m_Problems1 = problem;
			m_Problems2 = Problem2.None;
		}

		public ProblemStruct(Problem2 problem)
		{
			m_Problems1 = Problem1.None;
			m_Problems2 = problem;
		}

		/// <summary>
		/// Yields each set problem as its own single-bit ProblemStruct in flat index order, the
		/// same order RenderInstance walks; severity flags are never yielded.
		/// </summary>
		public IEnumerator<ProblemStruct> GetEnumerator()
		{
			for (int i = 0; i < 62; i++)
			{
				if (((ulong)m_Problems1 & (ulong)(1L << i)) != 0L)
				{
					yield return (Problem1)(1L << i);
				}
			}
			for (int j = 0; j < 6; j++)
			{
				if (((ulong)m_Problems2 & (ulong)(1L << j)) != 0L)
				{
					yield return (Problem2)(1L << j);
				}
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		/// <summary>
		/// Returns the single problem at a flat index, or None when that bit is clear; the result
		/// never carries severity flags.
		/// </summary>
		public ProblemStruct this[int index]
		{
			get
			{
				// Out-of-range indices give None rather than throwing.
				if (index < 0 || index >= ProblemCount)
				{
					return None;
				}
				if (index < 62)
				{
					return new ProblemStruct((Problem1)((1L << index) & (long)(ulong)m_Problems1));
				}
				// Index 63 maps to bit 1 of m_Problems2, which is PedestrianZoneHighCargoTraffic.
				return new ProblemStruct((Problem2)((1L << (index - 62)) & (long)(ulong)m_Problems2));
			}
		}

		public static Notification.ProblemStruct Major => new ProblemStruct(Problem1.MajorProblem);

		public static Notification.ProblemStruct Fatal => new ProblemStruct(Problem1.FatalProblem);

		/// <summary>
		/// Every bit except the two severity flags; in m_Problems2 all 64 bits are set, because ~
		/// flips whole words.
		/// </summary>
		public static Notification.ProblemStruct Mask => ~MajorOrFatal;

		public static Notification.ProblemStruct MajorOrFatal => new ProblemStruct(Problem1.MajorProblem | Problem1.FatalProblem);

		public static Notification.ProblemStruct None => default(ProblemStruct);

		/// <summary>
		/// Both words all ones, so All also includes the severity flags and the unused Problem2
		/// bits.
		/// </summary>
		public static Notification.ProblemStruct All => new ProblemStruct(Problem1.All, Problem2.All);

		/// <summary>
		/// Flips every bit of both words; ~None therefore equals All.
		/// </summary>
		public static ProblemStruct operator ~(ProblemStruct problem)
		{
			return new ProblemStruct
			{
				m_Problems1 = (Problem1)(~(long)problem.m_Problems1),
				m_Problems2 = (Problem2)(~(long)problem.m_Problems2)
			};
		}

		public static ProblemStruct operator &(ProblemStruct a, ProblemStruct b)
		{
			return new ProblemStruct
			{
				m_Problems1 = (a.m_Problems1 & b.m_Problems1),
				m_Problems2 = (a.m_Problems2 & b.m_Problems2)
			};
		}

		public static ProblemStruct operator |(ProblemStruct a, ProblemStruct b)
		{
			return new ProblemStruct
			{
				m_Problems1 = (a.m_Problems1 | b.m_Problems1),
				m_Problems2 = (a.m_Problems2 | b.m_Problems2)
			};
		}

		public static ProblemStruct operator ^(ProblemStruct a, ProblemStruct b)
		{
			return new ProblemStruct
			{
				m_Problems1 = (a.m_Problems1 ^ b.m_Problems1),
				m_Problems2 = (a.m_Problems2 ^ b.m_Problems2)
			};
		}

		/// <summary>
		/// ANDing with a Problem1 value always clears m_Problems2, whereas the | and ^ overloads
		/// for Problem1 keep m_Problems2 as it is.
		/// </summary>
		public static ProblemStruct operator &(ProblemStruct a, Problem1 b)
		{
			return new ProblemStruct
			{
				m_Problems1 = (a.m_Problems1 & b),
				m_Problems2 = Problem2.None
			};
		}

		/// <summary>
		/// Mirror of the Problem1 overload: the other word, here m_Problems1, comes out empty.
		/// </summary>
		public static ProblemStruct operator &(ProblemStruct a, Problem2 b)
		{
			return new ProblemStruct
			{
				m_Problems1 = Problem1.None,
				m_Problems2 = (a.m_Problems2 & b)
			};
		}

		public static ProblemStruct operator |(ProblemStruct a, Problem1 b)
		{
			return new ProblemStruct
			{
				m_Problems1 = (a.m_Problems1 | b),
				m_Problems2 = a.m_Problems2
			};
		}

		public static ProblemStruct operator |(ProblemStruct a, Problem2 b)
		{
			return new ProblemStruct
			{
				m_Problems1 = a.m_Problems1,
				m_Problems2 = (a.m_Problems2 | b)
			};
		}

		/// <summary>
		/// XOR with None leaves m_Problems2 unchanged, so only the first word is toggled.
		/// </summary>
		public static ProblemStruct operator ^(ProblemStruct a, Problem1 b)
		{
			return new ProblemStruct
			{
				m_Problems1 = (a.m_Problems1 ^ b),
				m_Problems2 = (a.m_Problems2 ^ Problem2.None)
			};
		}

		public static ProblemStruct operator ^(ProblemStruct a, Problem2 b)
		{
			return new ProblemStruct
			{
				m_Problems1 = (a.m_Problems1 ^ Problem1.None),
				m_Problems2 = (a.m_Problems2 ^ b)
			};
		}

		/// <summary>
		/// Sets are equal only when both words match bit for bit, severity flags included.
		/// </summary>
		public static bool operator ==(ProblemStruct a, ProblemStruct b)
		{
			if (a.m_Problems1 == b.m_Problems1)
			{
				return a.m_Problems2 == b.m_Problems2;
			}
			return false;
		}

		public static bool operator !=(ProblemStruct a, ProblemStruct b)
		{
			if (a.m_Problems1 == b.m_Problems1)
			{
				return !(a.m_Problems2 == b.m_Problems2);
			}
			return true;
		}

		/// <summary>
		/// Uses the flag enums' own names; a set with bits in both words joins the two lists with
		/// ", ".
		/// </summary>
		public override string ToString()
		{
			// "All" appears only when both words are entirely set; other values fall through to
			// the word-by-word names.
			if (m_Problems1 == Problem1.All && m_Problems2 == Problem2.All)
			{
				return "All";
			}
			if (m_Problems1 != Problem1.None)
			{
				if (m_Problems2 != Problem2.None)
				{
					return m_Problems1.ToString() + ", " + m_Problems2.ToString();
				}
				return m_Problems1.ToString();
			}
			if (m_Problems2 != Problem2.None)
			{
				return m_Problems2.ToString();
			}
			return "None";
		}

		/// <summary>
		/// Returns only m_Problems1, so any Problem2 bits are lost in this conversion.
		/// </summary>
		public static implicit operator Problem1(ProblemStruct problem)
		{
			return problem.m_Problems1;
		}

		/// <summary>
		/// Returns only m_Problems2; the problems and severity flags of the first word are lost.
		/// </summary>
		public static implicit operator Problem2(ProblemStruct problem)
		{
			return problem.m_Problems2;
		}

		/// <summary>
		/// Lets a single Problem1 or Problem2 value be used wherever a ProblemStruct is expected,
		/// with the other word empty.
		/// </summary>
		public static implicit operator ProblemStruct(Problem1 problem)
		{
			return new ProblemStruct(problem);
		}

		public static implicit operator ProblemStruct(Problem2 problem)
		{
			return new ProblemStruct(problem);
		}
	}

	/// <summary>
	/// Bit n is flat problem index n. Each problem carries four EnumPosition entries keyed Normal,
	/// Major, Fatal and Text.
	/// </summary>
	[Flags]
	public enum Problem1 : ulong
	{
		None = 0uL,
		/// <summary>
		/// Bit 0, flat index 0, so its regions in RenderInstance are 0, 68 and 136.
		/// </summary>
		[EnumPosition("Normal", "BuildingNotificationGarbagefirst", 0)]
		[EnumPosition("Major", "BuildingNotificationGarbage", 0)]
		[EnumPosition("Fatal", "BuildingNotificationAbandoned", 0)]
		[EnumPosition("Text", "Garbage", 0)]
		Garbage = 1uL,
		[EnumPosition("Normal", "BuildingNotificationElectricityFirst", 0)]
		[EnumPosition("Major", "BuildingNotificationElectricity", 0)]
		[EnumPosition("Fatal", "BuildingNotificationAbandoned", 0)]
		[EnumPosition("Text", "Electricity", 0)]
		Electricity = 2uL,
		[EnumPosition("Normal", "BuildingNotificationWaterFirst", 0)]
		[EnumPosition("Major", "BuildingNotificationWater", 0)]
		[EnumPosition("Fatal", "BuildingNotificationAbandoned", 0)]
		[EnumPosition("Text", "Water", 0)]
		Water = 4uL,
		[EnumPosition("Normal", "BuildingNotificationFire", 0)]
		[EnumPosition("Major", "BuildingNotificationFire", 0)]
		[EnumPosition("Fatal", "BuildingNotificationBurnedDown", 0)]
		[EnumPosition("Text", "Fire", 0)]
		Fire = 8uL,
		[EnumPosition("Normal", "BuildingNotificationSicknessDirtyWater", 0)]
		[EnumPosition("Major", "BuildingNotificationHealthcare", 0)]
		[EnumPosition("Fatal", "BuildingNotificationAbandoned", 0)]
		[EnumPosition("Text", "DirtyWater", 0)]
		DirtyWater = 16uL,
		[EnumPosition("Normal", "BuildingNotificationCrime", 0)]
		[EnumPosition("Major", "BuildingNotificationPolice", 0)]
		[EnumPosition("Fatal", "BuildingNotificationAbandoned", 0)]
		[EnumPosition("Text", "Crime", 0)]
		Crime = 32uL,
		[EnumPosition("Normal", "BuildingNotificationSicknessGroundPollution", 0)]
		[EnumPosition("Major", "BuildingNotificationHealthcare", 0)]
		[EnumPosition("Fatal", "BuildingNotificationAbandoned", 0)]
		[EnumPosition("Text", "Pollution", 0)]
		Pollution = 64uL,
		[EnumPosition("Normal", "BuildingNotificationOff", 0)]
		[EnumPosition("Major", "BuildingNotificationOff", 0)]
		[EnumPosition("Fatal", "BuildingNotificationOff", 0)]
		[EnumPosition("Text", "TurnedOff", 0)]
		TurnedOff = 128uL,
		[EnumPosition("Normal", "BuildingNotificationToofewServices", 0)]
		[EnumPosition("Major", "BuildingNotificationToofewServicesCritical", 0)]
		[EnumPosition("Fatal", "BuildingNotificationAbandoned", 0)]
		[EnumPosition("Text", "ToofewServices", 0)]
		TooFewServices = 0x100uL,
		[EnumPosition("Normal", "BuildingNotificationLandValueLow", 0)]
		[EnumPosition("Major", "BuildingNotificationAbouttoDowngrade", 0)]
		[EnumPosition("Fatal", "BuildingNotificationAbandoned", 0)]
		[EnumPosition("Text", "LandValueLow", 0)]
		LandValueLow = 0x200uL,
		[EnumPosition("Normal", "BuildingNotificationElectricityNotConnected", 0)]
		[EnumPosition("Major", "BuildingNotificationElectricityNotConnected", 0)]
		[EnumPosition("Fatal", "BuildingNotificationElectricityNotConnected", 0)]
		[EnumPosition("Text", "ElectricityNotConnected", 0)]
		ElectricityNotConnected = 0x400uL,
		[EnumPosition("Normal", "BuildingNotificationNoFuelFirst", 0)]
		[EnumPosition("Major", "BuildingNotificationNoFuel", 0)]
		[EnumPosition("Fatal", "BuildingNotificationNoFuel", 0)]
		[EnumPosition("Text", "NoFuel", 0)]
		NoFuel = 0x800uL,
		[EnumPosition("Normal", "BuildingNotificationRoadNotConnected", 0)]
		[EnumPosition("Major", "BuildingNotificationRoadNotConnected", 0)]
		[EnumPosition("Fatal", "BuildingNotificationRoadNotConnected", 0)]
		[EnumPosition("Text", "RoadNotConnected", 0)]
		RoadNotConnected = 0x1000uL,
		[EnumPosition("Normal", "BuildingNotificationWaterNotConnected", 0)]
		[EnumPosition("Major", "BuildingNotificationWaterNotConnected", 0)]
		[EnumPosition("Fatal", "BuildingNotificationWaterNotConnected", 0)]
		[EnumPosition("Text", "WaterNotConnected", 0)]
		WaterNotConnected = 0x2000uL,
		[EnumPosition("Normal", "BuildingNotificationSewageFirst", 0)]
		[EnumPosition("Major", "BuildingNotificationSewage", 0)]
		[EnumPosition("Fatal", "BuildingNotificationAbandoned", 0)]
		[EnumPosition("Text", "Sewage", 0)]
		Sewage = 0x4000uL,
		[EnumPosition("Normal", "BuildingNotificationSomeoneDied", 0)]
		[EnumPosition("Major", "BuildingNotificationDead", 0)]
		[EnumPosition("Fatal", "BuildingNotificationAbandoned", 0)]
		[EnumPosition("Text", "Death", 0)]
		Death = 0x8000uL,
		[EnumPosition("Normal", "BuildingNotificationLandfillFull", 0)]
		[EnumPosition("Major", "BuildingNotificationLandfillFull", 0)]
		[EnumPosition("Fatal", "BuildingNotificationLandfillFull", 0)]
		[EnumPosition("Text", "LandfillFull", 0)]
		LandfillFull = 0x10000uL,
		[EnumPosition("Normal", "NotificationLineNotConnected", 0)]
		[EnumPosition("Major", "NotificationLineNotConnected", 0)]
		[EnumPosition("Fatal", "NotificationLineNotConnected", 0)]
		[EnumPosition("Text", "LineNotConnected", 0)]
		LineNotConnected = 0x20000uL,
		[EnumPosition("Normal", "BuildingNotificationNoCustomersFirst", 0)]
		[EnumPosition("Major", "BuildingNotificationNoCustomers", 0)]
		[EnumPosition("Fatal", "BuildingNotificationAbandoned", 0)]
		[EnumPosition("Text", "NoCustomers", 0)]
		NoCustomers = 0x40000uL,
		[EnumPosition("Normal", "BuildingNotificationNoResources", 0)]
		[EnumPosition("Major", "BuildingNotificationNoResourcesCritical", 0)]
		[EnumPosition("Fatal", "BuildingNotificationAbandoned", 0)]
		[EnumPosition("Text", "NoResources", 0)]
		NoResources = 0x80000uL,
		[EnumPosition("Normal", "BuildingNotificationNotEnoughGoodsCommercialFirst", 0)]
		[EnumPosition("Major", "BuildingNotificationNotEnoughGoodsCommercial", 0)]
		[EnumPosition("Fatal", "BuildingNotificationAbandoned", 0)]
		[EnumPosition("Text", "NoGoods", 0)]
		NoGoods = 0x100000uL,
		[EnumPosition("Normal", "BuildingNotificationNoPlaceforGoodsFirst", 0)]
		[EnumPosition("Major", "BuildingNotificationNoPlaceforGoods", 0)]
		[EnumPosition("Fatal", "BuildingNotificationAbandoned", 0)]
		[EnumPosition("Text", "NoPlaceforGoods", 0)]
		NoPlaceforGoods = 0x200000uL,
		[EnumPosition("Normal", "BuildingNotificationNoWorkersIndustrial", 0)]
		[EnumPosition("Major", "BuildingNotificationNoWorkersIndustrialCritical", 0)]
		[EnumPosition("Fatal", "BuildingNotificationAbandoned", 0)]
		[EnumPosition("Text", "NoWorkers", 0)]
		NoWorkers = 0x400000uL,
		[EnumPosition("Normal", "BuildingNotificationNoEducatedWorkersCommercial", 0)]
		[EnumPosition("Major", "BuildingNotificationNoEducatedWorkersCommercialCritical", 0)]
		[EnumPosition("Fatal", "BuildingNotificationAbandoned", 0)]
		[EnumPosition("Text", "NoEducatedWorkers", 0)]
		NoEducatedWorkers = 0x800000uL,
		[EnumPosition("Normal", "BuildingNotificationSicknessNoise", 0)]
		[EnumPosition("Major", "BuildingNotificationHealthcare", 0)]
		[EnumPosition("Fatal", "BuildingNotificationAbandoned", 0)]
		[EnumPosition("Text", "Noise", 0)]
		Noise = 0x1000000uL,
		[EnumPosition("Normal", "BuildingNotificationLandfillEmptying", 0)]
		[EnumPosition("Major", "BuildingNotificationLandfillEmptying", 0)]
		[EnumPosition("Fatal", "BuildingNotificationLandfillEmptying", 0)]
		[EnumPosition("Text", "Emptying", 0)]
		Emptying = 0x2000000uL,
		[EnumPosition("Normal", "BuildingNotificationTaxesFirst", 0)]
		[EnumPosition("Major", "BuildingNotificationTaxes", 0)]
		[EnumPosition("Fatal", "BuildingNotificationAbandoned", 0)]
		[EnumPosition("Text", "TaxesTooHigh", 0)]
		TaxesTooHigh = 0x4000000uL,
		[EnumPosition("Normal", "BuildingNotificationEmptyingFinished", 0)]
		[EnumPosition("Major", "BuildingNotificationEmptyingFinished", 0)]
		[EnumPosition("Fatal", "BuildingNotificationEmptyingFinished", 0)]
		[EnumPosition("Text", "EmptyingFinished", 0)]
		EmptyingFinished = 0x8000000uL,
		[EnumPosition("Normal", "BuildingNotificationFloodedFirst", 0)]
		[EnumPosition("Major", "BuildingNotificationFlooded", 0)]
		[EnumPosition("Fatal", "BuildingNotificationAbandoned", 0)]
		[EnumPosition("Text", "Flood", 0)]
		Flood = 0x10000000uL,
		[EnumPosition("Normal", "BuildingNotificationSnow", 0)]
		[EnumPosition("Major", "BuildingNotificationSnow", 0)]
		[EnumPosition("Fatal", "BuildingNotificationSnow", 0)]
		[EnumPosition("Text", "Snow", 0)]
		Snow = 0x20000000uL,
		[EnumPosition("Normal", "BuildingNotificationDepotNotConnected", 0)]
		[EnumPosition("Major", "BuildingNotificationDepotNotConnected", 0)]
		[EnumPosition("Fatal", "BuildingNotificationDepotNotConnected", 0)]
		[EnumPosition("Text", "DepotNotConnected", 0)]
		DepotNotConnected = 0x40000000uL,
		[EnumPosition("Normal", "BuildingNotificationHeatingNotConnected", 0)]
		[EnumPosition("Major", "BuildingNotificationHeatingNotConnected", 0)]
		[EnumPosition("Fatal", "BuildingNotificationHeatingNotConnected", 0)]
		[EnumPosition("Text", "HeatingNotConnected", 0)]
		HeatingNotConnected = 0x80000000u,
		/// <summary>
		/// Bit 32, the first value that does not fit in 32 bits; its literal needs the ulong
		/// suffix.
		/// </summary>
		[EnumPosition("Normal", "BuildingNotificationHeating", 0)]
		[EnumPosition("Major", "BuildingNotificationHeatingCritical", 0)]
		[EnumPosition("Fatal", "BuildingNotificationAbandoned", 0)]
		[EnumPosition("Text", "Heating", 0)]
		Heating = 0x100000000uL,
		[EnumPosition("Normal", "BuildingNotificationNoTracks", 0)]
		[EnumPosition("Major", "BuildingNotificationNoTracks", 0)]
		[EnumPosition("Fatal", "BuildingNotificationNoTracks", 0)]
		[EnumPosition("Text", "TrackNotConnected", 0)]
		TrackNotConnected = 0x200000000uL,
		[EnumPosition("Normal", "BuildingNotificationFire", 0)]
		[EnumPosition("Major", "BuildingNotificationFire", 0)]
		[EnumPosition("Fatal", "BuildingNotificationCollapsed", 0)]
		[EnumPosition("Text", "StructureDamaged", 0)]
		StructureDamaged = 0x400000000uL,
		[EnumPosition("Normal", "BuildingNotificationFire", 0)]
		[EnumPosition("Major", "BuildingNotificationFire", 0)]
		[EnumPosition("Fatal", "BuildingNotificationResponded", 0)]
		[EnumPosition("Text", "ReadyForRebuild", 0)]
		StructureVisited = 0x800000000uL,
		[EnumPosition("Normal", "BuildingNotificationNotEnoughGoodsCommercial", 0)]
		[EnumPosition("Major", "BuildingNotificationNotEnoughGoodsShelter", 0)]
		[EnumPosition("Fatal", "BuildingNotificationAbandoned", 0)]
		[EnumPosition("Text", "NoFood", 0)]
		NoFood = 0x1000000000uL,
		[EnumPosition("Normal", "BuildingNotificationEvacuating", 0)]
		[EnumPosition("Major", "BuildingNotificationEvacuating", 0)]
		[EnumPosition("Fatal", "BuildingNotificationEvacuating", 0)]
		[EnumPosition("Text", "Evacuating", 0)]
		Evacuating = 0x2000000000uL,
		[EnumPosition("Normal", "BuildingNotificationFire", 0)]
		[EnumPosition("Major", "BuildingNotificationFire", 0)]
		[EnumPosition("Fatal", "BuildingNotificationRespondedService", 0)]
		[EnumPosition("Text", "ReadyForRebuild", 0)]
		StructureVisitedService = 0x4000000000uL,
		[EnumPosition("Normal", "BuildingNotificationNoPark", 0)]
		[EnumPosition("Major", "BuildingNotificationNoPark", 0)]
		[EnumPosition("Fatal", "BuildingNotificationNoPark", 0)]
		[EnumPosition("Text", "NoPark", 0)]
		NoPark = 0x8000000000uL,
		[EnumPosition("Normal", "BuildingNotificationVeryLongTour", 0)]
		[EnumPosition("Major", "BuildingNotificationTooLongTour", 0)]
		[EnumPosition("Fatal", "BuildingNotificationDepotNotConnected", 0)]
		[EnumPosition("Text", "TooLong", 0)]
		TooLong = 0x10000000000uL,
		[EnumPosition("Normal", "BuildingNotificationNoPark", 0)]
		[EnumPosition("Major", "BuildingNotificationNoPark", 0)]
		[EnumPosition("Fatal", "BuildingNotificationNoPark", 0)]
		[EnumPosition("Text", "NoMainGate", 0)]
		NoMainGate = 0x20000000000uL,
		[EnumPosition("Normal", "BuildingNotificationParkNotConnected", 0)]
		[EnumPosition("Major", "BuildingNotificationParkNotConnected", 0)]
		[EnumPosition("Fatal", "BuildingNotificationParkNotConnected", 0)]
		[EnumPosition("Text", "PathNotConnected", 0)]
		PathNotConnected = 0x40000000000uL,
		[EnumPosition("Normal", "BuildingNotificationNoPark", 0)]
		[EnumPosition("Major", "BuildingNotificationNoPark", 0)]
		[EnumPosition("Fatal", "BuildingNotificationNoPark", 0)]
		[EnumPosition("Text", "NotInIndustryArea", 0)]
		NotInIndustryArea = 0x80000000000uL,
		[EnumPosition("Normal", "BuildingNotificationNoPark", 0)]
		[EnumPosition("Major", "BuildingNotificationNoPark", 0)]
		[EnumPosition("Fatal", "BuildingNotificationNoPark", 0)]
		[EnumPosition("Text", "WrongAreaType", 0)]
		WrongAreaType = 0x100000000000uL,
		[EnumPosition("Normal", "BuildingNotificationNoPark", 0)]
		[EnumPosition("Major", "BuildingNotificationNoPark", 0)]
		[EnumPosition("Fatal", "BuildingNotificationNoPark", 0)]
		[EnumPosition("Text", "ResourceNotSelected", 0)]
		ResourceNotSelected = 0x200000000000uL,
		[EnumPosition("Normal", "BuildingNotificationNoResources", 0)]
		[EnumPosition("Major", "BuildingNotificationNoResources", 0)]
		[EnumPosition("Fatal", "BuildingNotificationAbandoned", 0)]
		[EnumPosition("Text", "NoNaturalResources", 0)]
		NoNaturalResources = 0x400000000000uL,
		[EnumPosition("Normal", "BuildingNotificationNoResources", 0)]
		[EnumPosition("Major", "BuildingNotificationNoResources", 0)]
		[EnumPosition("Fatal", "BuildingNotificationAbandoned", 0)]
		[EnumPosition("Text", "NoInputProducts", 0)]
		NoInputProducts = 0x800000000000uL,
		[EnumPosition("Normal", "BuildingNotificationNoPark", 0)]
		[EnumPosition("Major", "BuildingNotificationNoPark", 0)]
		[EnumPosition("Fatal", "BuildingNotificationNoPark", 0)]
		[EnumPosition("Text", "WrongCampusAreaType", 0)]
		WrongCampusAreaType = 0x1000000000000uL,
		[EnumPosition("Normal", "BuildingNotificationNoPark", 0)]
		[EnumPosition("Major", "BuildingNotificationNoPark", 0)]
		[EnumPosition("Fatal", "BuildingNotificationNoPark", 0)]
		[EnumPosition("Text", "NotInCampusArea", 0)]
		NotInCampusArea = 0x2000000000000uL,
		[EnumPosition("Normal", "BuildingNotificationParkNotConnected", 0)]
		[EnumPosition("Major", "BuildingNotificationParkNotConnected", 0)]
		[EnumPosition("Fatal", "BuildingNotificationParkNotConnected", 0)]
		[EnumPosition("Text", "PathNotConnectedCampus", 0)]
		PathNotConnectedCampus = 0x4000000000000uL,
		[EnumPosition("Normal", "BuildingNotificationFishingRouteIncomplete", 0)]
		[EnumPosition("Major", "BuildingNotificationFishingRouteIncomplete", 0)]
		[EnumPosition("Fatal", "BuildingNotificationFishingRouteIncomplete", 0)]
		[EnumPosition("Text", "FishingRouteIncomplete", 0)]
		FishingRouteIncomplete = 0x8000000000000uL,
		[EnumPosition("Normal", "BuildingNotificationDirtyFishing", 0)]
		[EnumPosition("Major", "BuildingNotificationDirtyFishing", 0)]
		[EnumPosition("Fatal", "BuildingNotificationDirtyFishing", 0)]
		[EnumPosition("Text", "FishingWaterDirty", 0)]
		FishFarmWaterDirty = 0x10000000000000uL,
		[EnumPosition("Normal", "BuildingNotificationNotEnoughGoodsCommercialFirst", 0)]
		[EnumPosition("Major", "BuildingNotificationNotEnoughGoodsCommercial", 0)]
		[EnumPosition("Fatal", "BuildingNotificationAbandoned", 0)]
		[EnumPosition("Text", "NoFishingGoods", 0)]
		NoFishingGoods = 0x20000000000000uL,
		[EnumPosition("Normal", "BuildingNotificationDirtyFishing", 0)]
		[EnumPosition("Major", "BuildingNotificationDirtyFishing", 0)]
		[EnumPosition("Fatal", "BuildingNotificationDirtyFishing", 0)]
		[EnumPosition("Text", "FishingRouteWaterDirty", 0)]
		FishingRouteWaterDirty = 0x40000000000000uL,
		[EnumPosition("Normal", "BuildingNotificationNoFishResources", 0)]
		[EnumPosition("Major", "BuildingNotificationNoFishResourcesCritical", 0)]
		[EnumPosition("Fatal", "BuildingNotificationNoFishResourcesCritical", 0)]
		[EnumPosition("Text", "FishingRouteInefficient", 0)]
		FishingRouteInefficient = 0x80000000000000uL,
		[EnumPosition("Normal", "BuildingNotificationNoTrolleybusWires", 0)]
		[EnumPosition("Major", "BuildingNotificationNoTrolleybusWires", 0)]
		[EnumPosition("Fatal", "BuildingNotificationNoTrolleybusWires", 0)]
		[EnumPosition("Text", "NoTrolleybusWires", 0)]
		NoTrolleybusWires = 0x100000000000000uL,
		[EnumPosition("Normal", "BuildingNotificationNoPlaceforGoodsFirst", 0)]
		[EnumPosition("Major", "BuildingNotificationNoPlaceforGoods", 0)]
		[EnumPosition("Fatal", "BuildingNotificationAbandoned", 0)]
		[EnumPosition("Text", "NoPlaceForFishingGoods", 0)]
		NoPlaceForFishingGoods = 0x200000000000000uL,
		[EnumPosition("Normal", "BuildingNotificationLandfillFull", 0)]
		[EnumPosition("Major", "BuildingNotificationLandfillFull", 0)]
		[EnumPosition("Fatal", "BuildingNotificationLandfillFull", 0)]
		[EnumPosition("Text", "WasteTransferFacilityFull", 0)]
		WasteTransferFacilityFull = 0x400000000000000uL,
		[EnumPosition("Normal", "BuildingNotificationNoPark", 0)]
		[EnumPosition("Major", "BuildingNotificationNoPark", 0)]
		[EnumPosition("Fatal", "BuildingNotificationNoPark", 0)]
		[EnumPosition("Text", "NotInAirportArea", 0)]
		NotInAirportArea = 0x800000000000000uL,
		[EnumPosition("Normal", "BuildingNotificationParkNotConnected", 0)]
		[EnumPosition("Major", "BuildingNotificationParkNotConnected", 0)]
		[EnumPosition("Fatal", "BuildingNotificationParkNotConnected", 0)]
		[EnumPosition("Text", "PathNotConnectedAirport", 0)]
		PathNotConnectedAirport = 0x1000000000000000uL,
		/// <summary>
		/// Bit 61, the last problem bit of this word and flat index 61.
		/// </summary>
		[EnumPosition("Normal", "BuildingNotificationNoPark", 0)]
		[EnumPosition("Major", "BuildingNotificationNoPark", 0)]
		[EnumPosition("Fatal", "BuildingNotificationNoPark", 0)]
		[EnumPosition("Text", "NoTerminal", 0)]
		NoTerminal = 0x2000000000000000uL,
		/// <summary>
		/// Severity flag at bit 62; not a problem itself, so Count, the indexer and the enumerator
		/// skip it.
		/// </summary>
		MajorProblem = 0x4000000000000000L,
		/// <summary>
		/// Severity flag at bit 63; AddProblems lets it outrank MajorProblem.
		/// </summary>
		FatalProblem = 0x8000000000000000uL,
		/// <summary>
		/// Every bit, severity flags included; ProblemStruct.All uses this for the first word.
		/// </summary>
		All = 0xFFFFFFFFFFFFFFFFuL
	}

	/// <summary>
	/// Only bits 0 to 5 are problems here, which map to indices 62 to 67. A new value needs
	/// Problem2Count and ProblemCount raised together.
	/// </summary>
	[Flags]
	public enum Problem2 : ulong
	{
		None = 0uL,
		/// <summary>
		/// Bit 0 of the second word, flat index 62.
		/// </summary>
		[EnumPosition("Normal", "BuildingNotificationNoPedestrianZone", 0)]
		[EnumPosition("Major", "BuildingNotificationNoPedestrianZone", 0)]
		[EnumPosition("Fatal", "BuildingNotificationNoPedestrianZone", 0)]
		[EnumPosition("Text", "NotInPedestrianZone", 0)]
		NotInPedestrianZone = 1uL,
		[EnumPosition("Normal", "BuildingNotificationPedestrianZoneCargoTraffic", 0)]
		[EnumPosition("Major", "BuildingNotificationPedestrianZoneCargoTrafficCritical", 0)]
		[EnumPosition("Fatal", "BuildingNotificationPedestrianZoneCargoTrafficCritical", 0)]
		[EnumPosition("Text", "PedestrianZoneHighCargoTraffic", 0)]
		PedestrianZoneHighCargoTraffic = 2uL,
		[EnumPosition("Normal", "BuildingNotificationPedestrianZoneGarbageTraffic", 0)]
		[EnumPosition("Major", "BuildingNotificationPedestrianZoneGarbageTrafficCritical", 0)]
		[EnumPosition("Fatal", "BuildingNotificationPedestrianZoneGarbageTrafficCritical", 0)]
		[EnumPosition("Text", "PedestrianZoneHighGarbageTraffic", 0)]
		PedestrianZoneHighGarbageTraffic = 4uL,
		[EnumPosition("Normal", "BuildingNotificationCannotBeReached", 0)]
		[EnumPosition("Major", "BuildingNotificationCannotBeReached", 0)]
		[EnumPosition("Fatal", "BuildingNotificationCannotBeReached", 0)]
		[EnumPosition("Text", "CannotBeReached", 0)]
		CannotBeReached = 8uL,
		[EnumPosition("Normal", "BuildingNotificationNoCargoServicePoint", 0)]
		[EnumPosition("Major", "BuildingNotificationNoCargoServicePoint", 0)]
		[EnumPosition("Fatal", "BuildingNotificationNoCargoServicePoint", 0)]
		[EnumPosition("Text", "NoCargoServicePoint", 0)]
		NoCargoServicePoint = 0x10uL,
		/// <summary>
		/// Bit 5, flat index 67, the last index Count, the indexer and the enumerator reach.
		/// </summary>
		[EnumPosition("Normal", "BuildingNotificationNoGarbageServicePoint", 0)]
		[EnumPosition("Major", "BuildingNotificationNoGarbageServicePoint", 0)]
		[EnumPosition("Fatal", "BuildingNotificationNoGarbageServicePoint", 0)]
		[EnumPosition("Text", "NoGarbageServicePoint", 0)]
		NoGarbageServicePoint = 0x20uL,
		/// <summary>
		/// Also sets the bits above 5, which no problem uses.
		/// </summary>
		All = 0xFFFFFFFFFFFFFFFFuL
	}
}
