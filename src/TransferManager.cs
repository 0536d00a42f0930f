using System;
using System.Collections.Generic;
using ColossalFramework;
using UnityEngine;

/// <summary>
/// Matches offers to send (outgoing) and to take (incoming) goods, services and people. Offers
/// are good for one matching round: buildings post them again every step they still have
/// something to give or need. Each frame one reason is matched; a match starts the transfer on
/// the side whose offer is active (the one that sends the vehicle or the people).
/// </summary>
public class TransferManager : SimulationManagerBase<TransferManager, TransferProperties>, ISimulationManager
{
	/// <summary>
	/// Stored as a byte (saves, vehicles' transfer types); the number is also the index of the
	/// reason's colour in TransferProperties.m_resourceColors.
	/// </summary>
	public enum TransferReason : byte
	{
		Garbage = 0,
		Crime = 1,
		Sick = 2,
		Dead = 3,
		Worker0 = 4,
		Worker1 = 5,
		Worker2 = 6,
		Worker3 = 7,
		Fire = 8,
		Fire2 = 9,
		Sick2 = 10,
		Collapsed = 11,
		Collapsed2 = 12,
		Oil = 13,
		Ore = 14,
		Logs = 15,
		Grain = 16,
		Goods = 17,
		Coal = 18,
		Petrol = 19,
		Food = 20,
		Lumber = 21,
		Petroleum = 22,
		Shopping = 23,
		ShoppingB = 24,
		ShoppingC = 25,
		ShoppingD = 26,
		ShoppingE = 27,
		ShoppingF = 28,
		ShoppingG = 29,
		ShoppingH = 30,
		Entertainment = 31,
		EntertainmentB = 32,
		EntertainmentC = 33,
		EntertainmentD = 34,
		TouristA = 35,
		TouristB = 36,
		TouristC = 37,
		TouristD = 38,
		RoadMaintenance = 39,
		Snow = 40,
		FloodWater = 41,
		ForestFire = 42,
		Cash = 43,
		AnimalProducts = 44,
		Flours = 45,
		Paper = 46,
		PlanedTimber = 47,
		Metals = 48,
		Glass = 49,
		Plastics = 50,
		LuxuryProducts = 51,
		IncomingMail = 52,
		OutgoingMail = 53,
		SortedMail = 54,
		UnsortedMail = 55,
		Mail = 94,
		Fish = 108,
		None = 255
	}

	/// <summary>
	/// One offer: who makes it (a building or a park), where, how many units, how urgent (0..7)
	/// and whether the maker sends (Active) or waits to be served.
	/// </summary>
	public struct TransferOffer
	{
		public InstanceID m_object;

		public Vector3 m_position;

		public int m_amount;

		public byte m_priority;

		public bool m_active;

		public ushort Building
		{
			get
			{
				return m_object.Building;
			}
			set
			{
				m_object.Building = value;
			}
		}

		public ushort NetSegment
		{
			get
			{
				return m_object.NetSegment;
			}
			set
			{
				m_object.NetSegment = value;
			}
		}

		public byte Park
		{
			get
			{
				return m_object.Park;
			}
			set
			{
				m_object.Park = value;
			}
		}

		public Vector3 Position
		{
			get
			{
				return m_position;
			}
			set
			{
				m_position = value;
			}
		}

		public int Amount
		{
			get
			{
				return m_amount;
			}
			set
			{
				m_amount = Mathf.Max(0, value);
			}
		}

		public int Priority
		{
			get
			{
				return m_priority;
			}
			set
			{
				m_priority = (byte)Mathf.Clamp(value, 0, 7);
			}
		}

		public bool Active
		{
			get
			{
				return m_active;
			}
			set
			{
				m_active = value;
			}
		}
	}

	private const int REASON_COUNT = 256;

	private readonly List<TransferOffer>[] m_incoming = new List<TransferOffer>[REASON_COUNT];

	private readonly List<TransferOffer>[] m_outgoing = new List<TransferOffer>[REASON_COUNT];

	private readonly object m_offerLock = new object();

	protected override void Awake()
	{
		base.Awake();
		for (int i = 0; i < REASON_COUNT; i++)
		{
			m_incoming[i] = new List<TransferOffer>();
			m_outgoing[i] = new List<TransferOffer>();
		}
	}

	public void AddIncomingOffer(TransferReason material, TransferOffer offer)
	{
		AddOffer(m_incoming, material, offer);
	}

	public void AddOutgoingOffer(TransferReason material, TransferOffer offer)
	{
		AddOffer(m_outgoing, material, offer);
	}

	/// <summary>
	/// Withdraws every offer of the reason that the same building or park made.
	/// </summary>
	public void RemoveIncomingOffer(TransferReason material, TransferOffer offer)
	{
		RemoveOffers(m_incoming, material, offer.m_object);
	}

	public void RemoveOutgoingOffer(TransferReason material, TransferOffer offer)
	{
		RemoveOffers(m_outgoing, material, offer.m_object);
	}

	private void AddOffer(List<TransferOffer>[] lists, TransferReason material, TransferOffer offer)
	{
		if (material == TransferReason.None || offer.m_amount <= 0)
		{
			return;
		}
		lock (m_offerLock)
		{
			lists[(int)material].Add(offer);
		}
	}

	private void RemoveOffers(List<TransferOffer>[] lists, TransferReason material, InstanceID maker)
	{
		if (material == TransferReason.None)
		{
			return;
		}
		lock (m_offerLock)
		{
			lists[(int)material].RemoveAll((TransferOffer o) => o.m_object.Equals(maker));
		}
	}

	protected override void SimulationStepImpl(int subStep)
	{
		if (subStep == 0)
		{
			return;
		}
		int reason = (int)(Singleton<SimulationManager>.instance.m_currentFrameIndex % REASON_COUNT);
		if (reason == (int)TransferReason.None)
		{
			return;
		}
		MatchOffers((TransferReason)reason);
	}

	/// <summary>
	/// The most urgent outgoing offers go first; each takes the incoming offer of highest
	/// priority, the nearest among equals, that another maker made. Whatever is left unmatched
	/// is dropped; it comes back with the next post.
	/// </summary>
	private void MatchOffers(TransferReason material)
	{
		List<TransferOffer> outgoing;
		List<TransferOffer> incoming;
		lock (m_offerLock)
		{
			outgoing = new List<TransferOffer>(m_outgoing[(int)material]);
			incoming = new List<TransferOffer>(m_incoming[(int)material]);
			m_outgoing[(int)material].Clear();
			m_incoming[(int)material].Clear();
		}
		outgoing.Sort((TransferOffer x, TransferOffer y) => y.m_priority.CompareTo(x.m_priority));
		for (int i = 0; i < outgoing.Count; i++)
		{
			TransferOffer offer = outgoing[i];
			while (offer.m_amount > 0)
			{
				int best = -1;
				float bestDistance = float.MaxValue;
				for (int j = 0; j < incoming.Count; j++)
				{
					TransferOffer other = incoming[j];
					if (other.m_amount <= 0 || other.m_object.Equals(offer.m_object))
					{
						continue;
					}
					float distance = Vector3.SqrMagnitude(other.m_position - offer.m_position);
					if (best == -1 || other.m_priority > incoming[best].m_priority || (other.m_priority == incoming[best].m_priority && distance < bestDistance))
					{
						best = j;
						bestDistance = distance;
					}
				}
				if (best == -1)
				{
					break;
				}
				TransferOffer target = incoming[best];
				int amount = Mathf.Min(offer.m_amount, target.m_amount);
				if (offer.m_active || !target.m_active)
				{
					StartTransfer(material, offer, target);
				}
				else
				{
					StartTransfer(material, target, offer);
				}
				offer.m_amount -= amount;
				target.m_amount -= amount;
				incoming[best] = target;
			}
		}
	}

	/// <summary>
	/// The starter's AI does the work: a building's AI, or a park that moves the material itself.
	/// </summary>
	private static void StartTransfer(TransferReason material, TransferOffer starter, TransferOffer target)
	{
		ushort building = starter.Building;
		if (building != 0)
		{
			Building[] buildings = Singleton<BuildingManager>.instance.m_buildings.m_buffer;
			BuildingInfo info = buildings[building].Info;
			if ((buildings[building].m_flags & (Building.Flags.Created | Building.Flags.Deleted)) == Building.Flags.Created && (object)info != null)
			{
				info.m_buildingAI.StartTransfer(building, ref buildings[building], material, target);
			}
			return;
		}
		byte park = starter.Park;
		if (park != 0 && target.Building != 0)
		{
			Singleton<DistrictManager>.instance.m_parks.m_buffer[park].StartLocalTransfer(material, target);
		}
	}
}
