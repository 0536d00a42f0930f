/*
 * Queues short citizen messages, shows them one at a time, keeps the recently shown ones, and
 * periodically raises city-condition messages from a fixed table of 27 checks. Callers feed
 * messages in through the TryCreate wrappers or through QueueMessage directly. The wrappers choose
 * between a first and a repeat message ID and apply a 4096-frame cooldown per ID before enqueueing
 * a CitizenMessage. SimulationStepImpl runs the condition table on a frame schedule and, on
 * sub-step 1, moves one queued message into a 16-slot ring of recent messages and dispatches
 * ShowMessagePanel. Update then counts down the panel timeout that gates the next message. The
 * nested Data class saves and restores the queue, the ring, the cooldown table and the random
 * timers in a fixed order, with version checks on load.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ColossalFramework;
using ColossalFramework.Globalization;
using ColossalFramework.IO;
using ColossalFramework.Math;
using ColossalFramework.Plugins;
using ColossalFramework.Threading;
using ICities;

public class MessageManager : SimulationManagerBase<MessageManager, MessageController>, ISimulationManager
{
	/// <summary>
	/// Signature for m_newMessages subscribers, which receive each message at the moment it is
	/// shown.
	/// </summary>
	public delegate void NewMessageHandler(IChirperMessage message);

	/// <summary>
	/// Per-ID record held in m_messageData. m_lastCreateFrame is the simulation frame at which that
	/// ID last produced a message, and 0 is read as never.
	/// </summary>
	public struct MessageData
	{
		public uint m_lastCreateFrame;
	}

	/// <summary>
	/// Size of the recent-message ring, and the modulus used for every ring index calculation.
	/// </summary>
	public const int RECENT_MESSAGE_COUNT = 16;
	/// <summary>
	/// Number of indexes handled by CheckRandomMessage's switch and the length of
	/// m_randomMessageTimers. The schedule in SimulationStepImpl spreads exactly this many checks
	/// over each 4096-frame cycle.
	/// </summary>
	public const int RANDOM_MESSAGE_COUNT = 27;

	/// <summary>
	/// Message taken from the queue and not yet cleared. While it is non-null, no further message
	/// is dequeued.
	/// </summary>
	private MessageBase m_currentMessage;
	/// <summary>
	/// Seconds left before another panel may show. ShowMessagePanel sets it from
	/// m_properties.m_messageNextTimeout and Update reduces it.
	/// </summary>
	private float m_messageTimeout;
	/// <summary>
	/// Written by Update and ShowMessagePanel and read by SimulationStepImpl, hence volatile, as is
	/// m_messageOpened.
	/// </summary>
	private volatile bool m_canShowMessage;
	/// <summary>
	/// Set false when a message is dequeued and true once ShowMessagePanel has run for it. Together
	/// with m_canShowMessage it decides when m_currentMessage is cleared.
	/// </summary>
	private volatile bool m_messageOpened;
	private Queue<MessageBase> m_messageQueue;
	/// <summary>
	/// Ring buffer of shown messages. m_recentMessageIndex is the next slot to write, so (index +
	/// length - 1) % length is the newest entry and (index + length - 2) % length the one before
	/// it.
	/// </summary>
	private MessageBase[] m_recentMessages;
	private int m_recentMessageIndex;
	/// <summary>
	/// One counter per random-message index, counting consecutive checks in which that index's
	/// condition held; each counter is compared with the case's delay.
	/// </summary>
	private byte[] m_randomMessageTimers;
	/// <summary>
	/// Frame of the last random message created. It enforces a gap of at least 8192 frames between
	/// any two random messages.
	/// </summary>
	private uint m_lastRandomMessageFrame;
	/// <summary>
	/// Cooldown table keyed by message ID. It is used both to choose between first and repeat IDs
	/// and to suppress repeats within 4096 frames.
	/// </summary>
	private Dictionary<string, MessageData> m_messageData;

	/// <summary>
	/// Raised through MessagesUpdated after UpdateData has run.
	/// </summary>
	public event Action m_messagesUpdated;
	/// <summary>
	/// Raised from ShowMessagePanel with the message being shown.
	/// </summary>
	public event NewMessageHandler m_newMessages;

	/// <summary>
	/// Allocates all collections. UpdateData and Deserialize later replace the queue and the ring,
	/// but m_messageData and m_randomMessageTimers stay the instances created here and are only
	/// cleared or overwritten.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		m_messageData = new Dictionary<string, MessageData>();
		m_messageQueue = new Queue<MessageBase>();
		m_recentMessages = new MessageBase[RECENT_MESSAGE_COUNT];
		m_randomMessageTimers = new byte[RANDOM_MESSAGE_COUNT];
	}

	public override void InitializeProperties(MessageController properties)
	{
		base.InitializeProperties(properties);
	}

	public override void DestroyProperties(MessageController properties)
	{
		base.DestroyProperties(properties);
	}

	/// <summary>
	/// The null check covers the case of no subscribers. UpdateData invokes this through the
	/// dispatcher.
	/// </summary>
	private void MessagesUpdated()
	{
		if (m_messagesUpdated != null)
		{
			m_messagesUpdated();
		}
	}

	/// <summary>
	/// Runs each Unity frame and reduces m_messageTimeout by the real elapsed time. Once the
	/// timeout reaches zero or below, m_canShowMessage reopens the gate that SimulationStepImpl
	/// checks before clearing the current message and dequeuing the next.
	/// </summary>
	private void Update()
	{
		// Show new chirp panel with a delay
		if (m_messageTimeout > 0f)
		{
			m_messageTimeout -= Time.deltaTime;
		}
		else
		{
			m_canShowMessage = true;
		}
	}

	/// <summary>
	/// Runs through the dispatcher after SimulationStepImpl has picked a message. It notifies
	/// listeners, restarts the timeout so the next message waits m_messageNextTimeout seconds, and
	/// marks this message opened so the simulation can clear it once the timeout ends.
	/// </summary>
	private void ShowMessagePanel(MessageBase message)
	{
		if (m_newMessages != null)
		{
			m_newMessages(message);
		}
		m_messageTimeout = m_properties.m_messageNextTimeout;
		m_canShowMessage = false;
		m_messageOpened = true;
	}

	/// <summary>
	/// Each MessageInfo carries two first/repeat ID pairs, and each pair is tried on its own. One
	/// call can therefore queue zero, one or two messages, each under its own cooldown.
	/// </summary>
	public void TryCreateMessage(MessageInfo info, uint senderID)
	{
		if (info == null || m_properties == null)
		{
			return;
		}
		TryCreateMessage(info.m_firstID1, info.m_repeatID1, null, senderID, null);
		TryCreateMessage(info.m_firstID2, info.m_repeatID2, null, senderID, null);
	}

	/// <summary>
	/// Same as the untagged overload, but passes tag through to each CitizenMessage.
	/// </summary>
	public void TryCreateMessage(MessageInfo info, uint senderID, string tag)
	{
		if (info == null || m_properties == null)
		{
			return;
		}
		TryCreateMessage(info.m_firstID1, info.m_repeatID1, null, senderID, tag);
		TryCreateMessage(info.m_firstID2, info.m_repeatID2, null, senderID, tag);
	}

	/// <summary>
	/// id is passed as the repeat ID with no first ID, so it goes straight to the cooldown check.
	/// </summary>
	public void TryCreateMessage(string id, string key, uint senderID)
	{
		if (m_properties == null)
		{
			return;
		}
		TryCreateMessage(null, id, key, senderID, null);
	}

	public void TryCreateMessage(string id, string key, uint senderID, string tag)
	{
		if (m_properties == null)
		{
			return;
		}
		TryCreateMessage(null, id, key, senderID, tag);
	}

	/// <summary>
	/// District variant. The sender is a random home or work citizen of a building whose position
	/// lies in districtID.
	/// </summary>
	public void TryCreateDistrictMessage(string id, string key, byte districtID)
	{
		if (m_properties == null)
		{
			return;
		}
		TryCreateDistrictMessage(null, id, key, districtID);
	}

	/// <summary>
	/// Park variant. The sender is drawn from work or visit units of buildings inside parkID.
	/// </summary>
	public void TryCreateParkMessage(string id, string key, byte parkID)
	{
		if (m_properties == null)
		{
			return;
		}
		TryCreateParkMessage(null, id, key, parkID);
	}

	/// <summary>
	/// Chooses the ID: firstID while it has no recorded frame, otherwise repeatID. A message with
	/// both IDs is therefore shown once under its first ID and afterwards only under its repeat ID.
	/// If the repeat ID is empty, nothing more is created after the first.
	/// </summary>
	private void TryCreateMessage(string firstID, string repeatID, string key, uint senderID, string tag)
	{
		var id = firstID;
		MessageData messageData;
		if (string.IsNullOrEmpty(id))
		{
			id = repeatID;
		}
		else if (m_messageData.TryGetValue(id, out messageData) && messageData.m_lastCreateFrame != 0u)
		{
			id = repeatID;
		}

		if (!string.IsNullOrEmpty(id))
		{
			var frame = Singleton<SimulationManager>.instance.m_currentFrameIndex;
			// Suppresses the ID if it was created within the last 4096 frames. Example: with a
			// last frame of 10000 and a current frame of 12000, the bound is 12000 - 4096 = 7904
			// and 10000 >= 7904, so the message is skipped; at frame 14097 the bound is 10001 and
			// the message goes through. The subtraction is unsigned, so before frame 4096 the
			// bound wraps to a huge value and no earlier record blocks.
			if (m_messageData.TryGetValue(id, out messageData) && messageData.m_lastCreateFrame != 0u && messageData.m_lastCreateFrame >= frame - 4096u)
			{
				return;
			}
			// MessageData is a struct, so the updated copy has to be written back into the
			// dictionary for the cooldown to take effect.
			messageData.m_lastCreateFrame = frame;
			m_messageData[id] = messageData;
			CreateMessage(id, key, senderID, tag);
		}
	}

	/// <summary>
	/// Same first/repeat choice and cooldown as TryCreateMessage; only the sender lookup differs.
	/// The building scan runs only after the cooldown has passed.
	/// </summary>
	private void TryCreateDistrictMessage(string firstID, string repeatID, string key, byte districtID)
	{
		var id = firstID;
		MessageData messageData;
		if (string.IsNullOrEmpty(id))
		{
			id = repeatID;
		}
		else if (m_messageData.TryGetValue(id, out messageData) && messageData.m_lastCreateFrame != 0u)
		{
			id = repeatID;
		}

		if (!string.IsNullOrEmpty(id))
		{
			var frame = Singleton<SimulationManager>.instance.m_currentFrameIndex;
			if (m_messageData.TryGetValue(id, out messageData) && messageData.m_lastCreateFrame != 0u && messageData.m_lastCreateFrame >= frame - 4096u)
			{
				return;
			}
			messageData.m_lastCreateFrame = frame;
			m_messageData[id] = messageData;
			uint citizen = GetRandomCitizenID(districtID);
			CreateMessage(id, key, citizen, null);
		}
	}

	/// <summary>
	/// Same flow as the district variant, with the sender taken from the park lookup.
	/// </summary>
	private void TryCreateParkMessage(string firstID, string repeatID, string key, byte parkID)
	{
		var id = firstID;
		MessageData messageData;
		if (string.IsNullOrEmpty(id))
		{
			id = repeatID;
		}
		else if (m_messageData.TryGetValue(id, out messageData) && messageData.m_lastCreateFrame != 0u)
		{
			id = repeatID;
		}

		if (!string.IsNullOrEmpty(id))
		{
			var frame = Singleton<SimulationManager>.instance.m_currentFrameIndex;
			if (m_messageData.TryGetValue(id, out messageData) && messageData.m_lastCreateFrame != 0u && messageData.m_lastCreateFrame >= frame - 4096u)
			{
				return;
			}
			messageData.m_lastCreateFrame = frame;
			m_messageData[id] = messageData;
			uint citizen = GetRandomParkCitizenID(parkID);
			CreateMessage(id, key, citizen, null);
		}
	}

	/// <summary>
	/// Skips the first/repeat choice and the cooldown table, so every call queues a message sent by
	/// a random resident.
	/// </summary>
	public void TryCreateInvestmentMessage(byte investmentID, InvestmentMessage.Type type)
	{
		uint citizen = GetRandomResidentID();
		QueueMessage(new InvestmentMessage(citizen, investmentID, type));
	}

	/// <summary>
	/// Every path that builds a CitizenMessage ends here. The message is only queued here and is
	/// shown later by SimulationStepImpl.
	/// </summary>
	private void CreateMessage(string id, string key, uint senderID, string tag)
	{
		QueueMessage(new CitizenMessage(senderID, id, key, tag));
	}

	/// <summary>
	/// Scans buildings from a random start for an in-use building whose problems overlap problem.
	/// It returns a random home or work citizen of the first such building that has one, and
	/// otherwise falls back to GetRandomResidentID.
	/// </summary>
	private uint GetRandomCitizenID(Notification.ProblemStruct problem)
	{
		var instance = Singleton<SimulationManager>.instance;
		var instance2 = Singleton<BuildingManager>.instance;
		var num = instance.m_randomizer.Int32(1, 49151);
		for (int i = 0; i < 49152; i++)
		{
			// The index is pre-incremented and wraps from 49152 back to 1. Index 0 is therefore
			// never visited, and the 49152 passes cover every index from 1 to 49151, one of them
			// twice.
			if (++num == 49152)
			{
				num = 1;
			}
			if (instance2.m_buildings.m_buffer[num].m_flags != Building.Flags.None && (instance2.m_buildings.m_buffer[num].m_problems & problem).IsNotNone)
			{
				var units = instance2.m_buildings.m_buffer[num].m_citizenUnits;
				var citizenID = GetRandomCitizenID(units, CitizenUnit.Flags.Home | CitizenUnit.Flags.Work);
				if (citizenID != 0u)
				{
					return citizenID;
				}
			}
		}
		return GetRandomResidentID();
	}

	/// <summary>
	/// Same scan as above. A building qualifies when DistrictManager.GetDistrict of its position
	/// equals district.
	/// </summary>
	private uint GetRandomCitizenID(byte district)
	{
		var instance = Singleton<SimulationManager>.instance;
		var instance2 = Singleton<BuildingManager>.instance;
		var instance3 = Singleton<DistrictManager>.instance;
		var num = instance.m_randomizer.Int32(1, 49151);
		for (int i = 0; i < 49152; i++)
		{
			if (++num == 49152)
			{
				num = 1;
			}
			if (instance2.m_buildings.m_buffer[num].m_flags != Building.Flags.None)
			{
				var pos = instance2.m_buildings.m_buffer[num].m_position;
				if (district == instance3.GetDistrict(pos))
				{
					var units = instance2.m_buildings.m_buffer[num].m_citizenUnits;
					var citizenID = GetRandomCitizenID(units, CitizenUnit.Flags.Home | CitizenUnit.Flags.Work);
					if (citizenID != 0u)
					{
						return citizenID;
					}
				}
			}
		}
		return GetRandomResidentID();
	}

	/// <summary>
	/// Park variant: it matches buildings by GetPark and draws from Work or Visit units instead of
	/// Home or Work units.
	/// </summary>
	private uint GetRandomParkCitizenID(byte park)
	{
		var instance = Singleton<SimulationManager>.instance;
		var instance2 = Singleton<BuildingManager>.instance;
		var instance3 = Singleton<DistrictManager>.instance;
		var num = instance.m_randomizer.Int32(1, 49151);
		for (int i = 0; i < 49152; i++)
		{
			if (++num == 49152)
			{
				num = 1;
			}
			if (instance2.m_buildings.m_buffer[num].m_flags != Building.Flags.None)
			{
				var pos = instance2.m_buildings.m_buffer[num].m_position;
				if (park == instance3.GetPark(pos))
				{
					var units = instance2.m_buildings.m_buffer[num].m_citizenUnits;
					var citizenID = GetRandomCitizenID(units, CitizenUnit.Flags.Work | CitizenUnit.Flags.Visit);
					if (citizenID != 0u)
					{
						return citizenID;
					}
				}
			}
		}
		return GetRandomResidentID();
	}

	/// <summary>
	/// Tries the given building first. Building 0, an unused slot, a null Info, or no citizen in
	/// units matching unitFlag all lead to the GetRandomResidentID fallback.
	/// </summary>
	public uint GetRandomResidentID(ushort buildingID, CitizenUnit.Flags unitFlag)
	{
		var instance = Singleton<BuildingManager>.instance;
		if (buildingID != 0 && instance.m_buildings.m_buffer[(int)buildingID].m_flags != Building.Flags.None)
		{
			var info = instance.m_buildings.m_buffer[(int)buildingID].Info;
			if (info != null)
			{
				var units = instance.m_buildings.m_buffer[(int)buildingID].m_citizenUnits;
				var citizenID = GetRandomCitizenID(units, unitFlag);
				if (citizenID != 0u)
				{
					return citizenID;
				}
			}
		}
		return GetRandomResidentID();
	}

	/// <summary>
	/// Scans from a random start for an in-use Residential building that has a home citizen. If
	/// none is found, it returns a value drawn from the randomizer between 1u and 1048575u, without
	/// any citizen check.
	/// </summary>
	public uint GetRandomResidentID()
	{
		var instance = Singleton<SimulationManager>.instance;
		var instance2 = Singleton<BuildingManager>.instance;
		var num = instance.m_randomizer.Int32(1, 49151);
		for (int i = 0; i < 49152; i++)
		{
			if (++num == 49152)
			{
				num = 1;
			}
			if (instance2.m_buildings.m_buffer[num].m_flags != Building.Flags.None)
			{
				var info = instance2.m_buildings.m_buffer[num].Info;
				if (info != null && info.m_class.m_service == ItemClass.Service.Residential)
				{
					var units = instance2.m_buildings.m_buffer[num].m_citizenUnits;
					var citizenID = GetRandomCitizenID(units, CitizenUnit.Flags.Home);
					if (citizenID != 0u)
					{
						return citizenID;
					}
				}
			}
		}
		return instance.m_randomizer.UInt32(1u, 1048575u);
	}

	/// <summary>
	/// Picks a citizen uniformly among all occupied slots, five per unit, in the linked units that
	/// match flag. The first pass counts occupied slots; the second walks the list again and
	/// returns the r-th one, with r drawn below the count. Example: if unit A holds c1 and c2 and
	/// unit B holds c3, c4 and c5, the count is 5, and r = 3 passes c1, c2 and c3 and returns c4.
	/// Returns 0 when no matching unit has a citizen.
	/// </summary>
	private uint GetRandomCitizenID(uint units, CitizenUnit.Flags flag)
	{
		var instance = Singleton<CitizenManager>.instance;
		var num = units;
		int num2 = 0;
		int num3 = 0;
		while (num != 0u)
		{
			if ((instance.m_units.m_buffer[num].m_flags & flag) != CitizenUnit.Flags.None)
			{
				for (int i = 0; i < 5; i++)
				{
					if (instance.m_units.m_buffer[num].GetCitizen(i) != 0u)
					{
						num2++;
					}
				}
			}
			num = instance.m_units.m_buffer[num].m_nextUnit;
			// Caps the walk at 524288 steps, so a looping list logs an error and stops instead of
			// hanging.
			if (++num3 > 524288)
			{
				CODebugBase<LogChannel>.Error(LogChannel.Core, "Invalid list detected!\n" + Environment.StackTrace);
				break;
			}
		}
		if (num2 != 0)
		{
			num2 = Singleton<SimulationManager>.instance.m_randomizer.Int32((uint)num2);
			num = units;
			num3 = 0;
			while (num != 0u)
			{
				if ((instance.m_units.m_buffer[num].m_flags & flag) != CitizenUnit.Flags.None)
				{
					for (int j = 0; j < 5; j++)
					{
						uint citizen = instance.m_units.m_buffer[num].GetCitizen(j);
						if (citizen != 0u)
						{
							if (num2-- == 0)
							{
								return citizen;
							}
						}
					}
				}
				num = instance.m_units.m_buffer[num].m_nextUnit;
				// Same guard for the second walk. If it stops early, the method falls through and
				// returns 0.
				if (++num3 > 524288)
				{
					CODebugBase<LogChannel>.Error(LogChannel.Core, "Invalid list detected!\n" + Environment.StackTrace);
					break;
				}
			}
		}
		return 0u;
	}

	/// <summary>
	/// Messages are dropped while m_properties is null. Otherwise they wait in FIFO order for
	/// SimulationStepImpl.
	/// </summary>
	public void QueueMessage(MessageBase message)
	{
		if (m_properties != null)
		{
			m_messageQueue.Enqueue(message);
		}
	}

	/// <summary>
	/// Walks the ring from newest to oldest and finds the first entry equal to message by
	/// reference. Every older entry is then shifted one slot toward the newer end, and the last
	/// slot visited becomes null. Example with 4 slots and index 2: slots are visited in the order
	/// 1, 0, 3, 2. If the match is in slot 0, slot 0 takes slot 3's entry, slot 3 takes slot 2's,
	/// and slot 2, the next one to be written, is cleared.
	/// </summary>
	public void DeleteMessage(IChirperMessage message)
	{
		var empty = -1;
		for (int i = 0; i < m_recentMessages.Length; i++)
		{
			var index = (m_recentMessageIndex + m_recentMessages.Length - i - 1) % m_recentMessages.Length;
			if (empty != -1)
			{
				m_recentMessages[empty] = m_recentMessages[index];
				empty = index;
			}
			else if (m_recentMessages[index] == message)
			{
				empty = index;
			}
		}
		// When there is no match the ring is left untouched.
		if (empty != -1)
		{
			m_recentMessages[empty] = null;
		}
	}

	/// <summary>
	/// Returns a compact copy with the null slots removed, oldest first.
	/// </summary>
	public MessageBase[] GetRecentMessages()
	{
		// only include valid messages
		var count = 0;
		for (int i = 0; i < m_recentMessages.Length; i++)
		{
			if (m_recentMessages[i] != null)
			{
				count++;
			}
		}

		var messages = new MessageBase[count];
		for (int i = 0; i < m_recentMessages.Length; i++)
		{
			// make sure most recent message is on top
			var index = (m_recentMessageIndex + m_recentMessages.Length - i - 1) % m_recentMessages.Length;
			var message = m_recentMessages[index];
			if (message != null)
			{
				// Fills the array from the back while walking newest to oldest, so the newest
				// message lands at the last index. Example: if the ring holds A, B and C written
				// in that order, the count of 3 places C at 2, B at 1 and A at 0.
				messages[--count] = message;
			}
		}
		return messages;
	}

	/// <summary>
	/// Runs once per simulation sub-step, in three phases in this order: clear a shown message
	/// whose timeout has passed, evaluate the random messages scheduled for this frame, and, on
	/// sub-step 1, move one queued message into the ring.
	/// </summary>
	protected override void SimulationStepImpl(int subStep)
	{
		// Remove current message when it has been opened
		if (m_currentMessage != null && m_messageOpened && m_canShowMessage)
		{
			m_currentMessage = null;
		}
		var properties = m_properties;
		// Check the random messages due in this frame
		if (subStep != 0 && subStep != 1000 && properties != null)
		{
			var frame = Singleton<SimulationManager>.instance.m_currentFrameIndex;
			// Maps the low 12 bits of the frame to a range of indexes so that each of the 27
			// checks runs once per 4096 frames. Example: frame group 151 gives 151*27>>12 = 0 and
			// (152*27>>12) - 1 = 0, so index 0 is checked. Group 152 gives start 1 and end 0, so
			// nothing is checked. Group 4095 gives start and end 26.
			int frameGroup = (int)frame & 0xFFF;
			int messageIndex = (frameGroup * RANDOM_MESSAGE_COUNT) >> 12;
			int messageEnd = (((frameGroup + 1) * RANDOM_MESSAGE_COUNT) >> 12) - 1;
			for (int i = messageIndex; i <= messageEnd; i++)
			{
				string id;
				string key;
				int delay;
				Notification.ProblemStruct problem;
				if (CheckRandomMessage(i, out id, out key, out delay, out problem))
				{
					// A condition must hold on delay consecutive checks before it fires. With
					// delay 4, the timer goes 0 to 1 to 2 to 3 over the first three checks, and
					// the fourth check fires; delay 0 fires at once. If the frame gap or the
					// similarity test then blocks it, the timer stays at delay - 1 and the index
					// retries on the next cycle.
					if (delay == 0 || m_randomMessageTimers[i] == (delay - 1))
					{
						// At least 8192 frames must separate two random messages, across all
						// indexes together.
						if (frame - m_lastRandomMessageFrame >= 8192u)
						{
							var len = m_recentMessages.Length;
							var message1 = m_recentMessages[(m_recentMessageIndex + len - 1) % len];
							var message2 = m_recentMessages[(m_recentMessageIndex + len - 2) % len];
							// Skips an ID and key that match either of the two newest ring
							// entries. Empty ring slots never match a non-null ID.
							if (!IsSimilarMessage(message1, id, key) && !IsSimilarMessage(message2, id, key))
							{
								// A problem-linked message is sent by a citizen of a building that
								// currently shows that problem.
								if (problem != Notification.ProblemStruct.None)
								{
									CreateMessage(id, key, GetRandomCitizenID(problem), null);
								}
								else
								{
									CreateMessage(id, key, GetRandomResidentID(), null);
								}
								m_lastRandomMessageFrame = frame;
								m_randomMessageTimers[i] = 0;
							}
						}
					}
					else
					{
						m_randomMessageTimers[i]++;
					}
				}
				else
				{
					// Any check in which the condition fails restarts the count for that index.
					m_randomMessageTimers[i] = 0;
				}
			}
		}
		// Dequeues one message at most per call, and only when no message is current and the
		// timeout gate is open.
		if (subStep == 1 && properties != null && m_currentMessage == null && m_canShowMessage && m_messageQueue.Count > 0)
		{
			var len = m_recentMessages.Length;
			// The message is dequeued before the similarity test, so a message that matches either
			// of the two newest ring entries is discarded rather than kept.
			var message = m_messageQueue.Dequeue();
			var message1 = m_recentMessages[(m_recentMessageIndex + len - 1) % len];
			var message2 = m_recentMessages[(m_recentMessageIndex + len - 2) % len];
			if (!IsSimilarMessage(message, message1) && !IsSimilarMessage(message, message2))
			{
				m_currentMessage = message;
				// Written into the ring before the panel appears, so later similarity checks
				// already see it.
				m_recentMessages[m_recentMessageIndex] = message;
				m_recentMessageIndex = (m_recentMessageIndex + 1) % len;
				m_messageOpened = false;
				// ShowMessagePanel is dispatched rather than called here. Until it runs,
				// m_messageOpened stays false, so the current message cannot be cleared early.
				ThreadHelper.dispatcher.Dispatch(() => ShowMessagePanel(message));
			}
		}
	}

	/// <summary>
	/// Two nulls count as similar and a single null does not. Otherwise the first message's own
	/// IsSimilarMessage decides.
	/// </summary>
	private bool IsSimilarMessage(MessageBase message1, MessageBase message2)
	{
		if (message1 == null || message2 == null)
		{
			return message1 == message2;
		}
		return message1.IsSimilarMessage(message2);
	}

	/// <summary>
	/// Compares a ring entry with a candidate random message. Only CitizenMessage entries can
	/// match, and only when both the message ID and the key are equal.
	/// </summary>
	private bool IsSimilarMessage(MessageBase message, string id, string key)
	{
		if (message == null || id == null)
		{
			return message == null && id == null;
		}
		var cm = message as CitizenMessage;
		if (cm != null)
		{
			return cm.m_messageID == id && cm.m_keyID == key;
		}
		return false;
	}

	/// <summary>
	/// Condition table for indexes 0 to 26. Each case sets the message ID, an optional key, the
	/// delay (the number of consecutive checks required) and the problem used to pick the sender,
	/// then returns whether the condition holds now. With a zero population count in district entry
	/// 0, every index returns false. Most cases read values from district entry 0 and are gated by
	/// an unlock check. Indexes outside the table return false.
	/// </summary>
	private bool CheckRandomMessage(int index, out string id, out string key, out int delay, out Notification.ProblemStruct problem)
	{
		if (Singleton<DistrictManager>.instance.m_districts.m_buffer[0].m_populationData.m_finalCount == 0u)
		{
			id = null;
			key = null;
			delay = 0;
			problem = Notification.ProblemStruct.None;
			return false;
		}
		else switch (index)
		{
		case 0:
			id = "CHIRP_LOW_CRIME";
			key = null;
			delay = 4;
			problem = Notification.ProblemStruct.None;
			if (Singleton<UnlockManager>.instance.Unlocked(ItemClass.Service.PoliceDepartment))
			{
				var num = 0;
				num = Singleton<DistrictManager>.instance.m_districts.m_buffer[0].m_residentialData.m_finalCrimeRate;
				return num <= 10;
			}
			return false;
		case 1:
			id = "CHIRP_HIGH_CRIME";
			key = null;
			delay = 4;
			problem = Notification.Problem1.Crime;
			if (Singleton<UnlockManager>.instance.Unlocked(ItemClass.Service.PoliceDepartment))
			{
				var num2 = 0;
				num2 = Singleton<DistrictManager>.instance.m_districts.m_buffer[0].m_residentialData.m_finalCrimeRate;
				return num2 >= 90;
			}
			return false;
		case 2:
			id = "CHIRP_LOW_HEALTH";
			key = null;
			delay = 4;
			problem = Notification.Problem1.Noise;
			if (Singleton<UnlockManager>.instance.Unlocked(ItemClass.Service.HealthCare))
			{
				var num3 = 0;
				num3 = Singleton<DistrictManager>.instance.m_districts.m_buffer[0].m_residentialData.m_finalHealth;
				return num3 <= 25;
			}
			return false;
		case 3:
			id = "CHIRP_TRASH_PILING_UP";
			key = null;
			delay = 2;
			problem = Notification.Problem1.Garbage;
			if (Singleton<UnlockManager>.instance.Unlocked(ItemClass.Service.Garbage))
			{
				return (Singleton<BuildingManager>.instance.m_lastBuildingProblems & Notification.Problem1.Garbage).IsNotNone;
			}
			return false;
		case 4:
			id = "CHIRP_NO_WATER";
			key = null;
			delay = 2;
			problem = Notification.Problem1.Water;
			if (Singleton<UnlockManager>.instance.Unlocked(ItemClass.Service.Water))
			{
				return (Singleton<BuildingManager>.instance.m_lastBuildingProblems & Notification.Problem1.Water).IsNotNone;
			}
			return false;
		case 5:
			id = "CHIRP_SEWAGE";
			key = null;
			delay = 2;
			problem = Notification.Problem1.Sewage;
			if (Singleton<UnlockManager>.instance.Unlocked(ItemClass.Service.Water))
			{
				return (Singleton<BuildingManager>.instance.m_lastBuildingProblems & Notification.Problem1.Sewage).IsNotNone;
			}
			return false;
		case 6:
			id = "CHIRP_NO_ELECTRICITY";
			key = null;
			delay = 2;
			problem = Notification.Problem1.Electricity;
			if (Singleton<UnlockManager>.instance.Unlocked(ItemClass.Service.Electricity))
			{
				return (Singleton<BuildingManager>.instance.m_lastBuildingProblems & Notification.Problem1.Electricity).IsNotNone;
			}
			return false;
		case 7:
			id = "CHIRP_LOW_HAPPINESS";
			key = null;
			delay = 4;
			problem = Notification.ProblemStruct.None;
			return Singleton<DistrictManager>.instance.m_districts.m_buffer[0].m_finalHappiness <= 30;
		case 8:
			id = "CHIRP_HAPPY_PEOPLE";
			key = null;
			delay = 4;
			problem = Notification.ProblemStruct.None;
			return Singleton<DistrictManager>.instance.m_districts.m_buffer[0].m_finalHappiness >= 80;
		case 9:
			int num6;
			// The global attractiveness value and the total land value are added together, and a
			// sum of 30 or more fires.
			Singleton<ImmaterialResourceManager>.instance.CheckGlobalResource(ImmaterialResourceManager.Resource.Attractiveness, out num6);
			int num7;
			Singleton<ImmaterialResourceManager>.instance.CheckTotalResource(ImmaterialResourceManager.Resource.LandValue, out num7);
			num6 += num7;
			id = "CHIRP_ATTRACTIVE_CITY";
			key = null;
			delay = 4;
			problem = Notification.ProblemStruct.None;
			return num6 >= 30;
		case 10:
			id = "CHIRP_INDUSTRIAL_DEMAND";
			key = null;
			delay = 4;
			problem = Notification.ProblemStruct.None;
			return Singleton<ZoneManager>.instance.m_workplaceDemand >= 75;
		case 11:
			id = "CHIRP_COMMERCIAL_DEMAND";
			key = null;
			delay = 4;
			problem = Notification.ProblemStruct.None;
			return Singleton<ZoneManager>.instance.m_commercialDemand >= 75;
		case 12:
			id = "CHIRP_RESIDENTIAL_DEMAND";
			key = null;
			delay = 4;
			problem = Notification.ProblemStruct.None;
			return Singleton<ZoneManager>.instance.m_residentialDemand >= 75;
		case 13:
			id = "CHIRP_FIRE_HAZARD";
			key = null;
			delay = 4;
			problem = Notification.ProblemStruct.None;
			if (Singleton<UnlockManager>.instance.Unlocked(ItemClass.Service.FireDepartment))
			{
				var num8 = 0;
				Singleton<ImmaterialResourceManager>.instance.CheckTotalResource(ImmaterialResourceManager.Resource.FireHazard, out num8);
				return num8 >= 50;
			}
			return false;
		case 14:
			id = "CHIRP_DEAD_PILING_UP";
			key = null;
			delay = 2;
			problem = Notification.Problem1.Death;
			if (Singleton<UnlockManager>.instance.Unlocked(UnlockManager.Feature.DeathCare))
			{
				return (Singleton<BuildingManager>.instance.m_lastBuildingProblems & Notification.Problem1.Death).IsNotNone;
			}
			return false;
		case 15:
			id = "CHIRP_HIGH_TECH_LEVEL";
			key = null;
			delay = 10;
			problem = Notification.ProblemStruct.None;
			var districtManager = Singleton<DistrictManager>.instance;
			// Fires when m_educated3Data's count exceeds half the population count. With 1000
			// people, 1000 >> 1 = 500, so 501 are needed.
			var e3 = (int)districtManager.m_districts.m_buffer[0].m_educated3Data.m_finalCount;
			var finalCount = (int)districtManager.m_districts.m_buffer[0].m_populationData.m_finalCount;
			return e3 > (finalCount >> 1);
		case 16:
			id = "CHIRP_ABANDONED_BUILDINGS";
			key = null;
			delay = 2;
			problem = Notification.ProblemStruct.None;
			var districtManager2 = Singleton<DistrictManager>.instance;
			var finalAbandonedCount = (int)districtManager2.m_districts.m_buffer[0].m_residentialData.m_finalAbandonedCount;
			var finalAbandonedCount2 = (int)districtManager2.m_districts.m_buffer[0].m_commercialData.m_finalAbandonedCount;
			var finalAbandonedCount3 = (int)districtManager2.m_districts.m_buffer[0].m_industrialData.m_finalAbandonedCount;
			var finalAbandonedCount4 = (int)districtManager2.m_districts.m_buffer[0].m_officeData.m_finalAbandonedCount;
			// Abandoned counts for the residential, commercial, industrial and office data are
			// summed, and 50 or more fires.
			return finalAbandonedCount + finalAbandonedCount2 + finalAbandonedCount3 + finalAbandonedCount4 >= 50;
		case 17:
			id = "CHIRP_NEED_MORE_PARKS";
			key = null;
			delay = 20;
			problem = Notification.ProblemStruct.None;
			if (Singleton<UnlockManager>.instance.Unlocked(ItemClass.Service.Beautification))
			{
				var serviceBuildings = Singleton<BuildingManager>.instance.GetServiceBuildings(ItemClass.Service.Beautification);
				// Fires when the service building list is null or has size 0.
				return serviceBuildings == null || serviceBuildings.m_size == 0;
			}
			return false;
		case 18:
			id = "CHIRP_POLLUTION";
			key = null;
			delay = 2;
			problem = Notification.Problem1.Pollution;
			if (Singleton<UnlockManager>.instance.Unlocked(ItemClass.Service.HealthCare))
			{
				return (Singleton<BuildingManager>.instance.m_lastBuildingProblems & Notification.Problem1.Pollution).IsNotNone;
			}
			return false;
		case 19:
			id = "CHIRP_NOISEPOLLUTION";
			key = null;
			delay = 2;
			problem = Notification.Problem1.Noise;
			if (Singleton<UnlockManager>.instance.Unlocked(ItemClass.Service.HealthCare))
			{
				return (Singleton<BuildingManager>.instance.m_lastBuildingProblems & Notification.Problem1.Noise).IsNotNone;
			}
			return false;
		case 20:
			id = "CHIRP_POISONED";
			key = null;
			delay = 2;
			problem = Notification.Problem1.DirtyWater;
			if (Singleton<UnlockManager>.instance.Unlocked(ItemClass.Service.HealthCare))
			{
				return (Singleton<BuildingManager>.instance.m_lastBuildingProblems & Notification.Problem1.DirtyWater).IsNotNone;
			}
			return false;
		case 21:
			id = "CHIRP_NO_HEALTHCARE";
			key = null;
			delay = 10;
			problem = Notification.ProblemStruct.None;
			if (Singleton<UnlockManager>.instance.Unlocked(ItemClass.Service.HealthCare))
			{
				var serviceBuildings2 = Singleton<BuildingManager>.instance.GetServiceBuildings(ItemClass.Service.HealthCare);
				return serviceBuildings2 == null || serviceBuildings2.m_size == 0;
			}
			return false;
		case 22:
			id = "CHIRP_NO_SCHOOLS";
			key = null;
			delay = 10;
			problem = Notification.ProblemStruct.None;
			if (Singleton<UnlockManager>.instance.Unlocked(ItemClass.Service.Education))
			{
				var serviceBuildings3 = Singleton<BuildingManager>.instance.GetServiceBuildings(ItemClass.Service.Education);
				return serviceBuildings3 == null || serviceBuildings3.m_size == 0;
			}
			return false;
		case 23:
			id = "CHIRP_NO_PRISONS";
			key = null;
			delay = 3;
			problem = Notification.ProblemStruct.None;
			// Only evaluated when the DoubleSentences policy is both loaded and unlocked. It fires
			// when criminals plus extra criminals exceed capacity.
			if (Singleton<DistrictManager>.instance.IsPolicyLoaded(DistrictPolicies.Policies.DoubleSentences) && Singleton<UnlockManager>.instance.Unlocked(DistrictPolicies.Policies.DoubleSentences))
			{
				var criminalCapacity = Singleton<DistrictManager>.instance.m_districts.m_buffer[0].GetCriminalCapacity();
				var criminalAmount = Singleton<DistrictManager>.instance.m_districts.m_buffer[0].GetCriminalAmount();
				var extraCriminals = Singleton<DistrictManager>.instance.m_districts.m_buffer[0].GetExtraCriminals();
				return criminalAmount + extraCriminals > criminalCapacity;
			}
			return false;
		case 24:
			id = "FOOTBALLCHIRP_GENERIC";
			key = null;
			delay = 9;
			problem = Notification.ProblemStruct.None;
			// Fires every time this index comes up while the event type mask includes Football.
			if (((Singleton<EventManager>.instance.GetEventTypeMask() & EventManager.EventType.Football) != EventManager.EventType.None))
			{
				return true;
			}
			return false;
		case 25:
			id = "CHIRP_INVESTMENT";
			key = null;
			delay = 10;
			problem = Notification.ProblemStruct.None;
			if (Singleton<UnlockManager>.instance.Unlocked(UnlockManager.Feature.Investments))
			{
				var investments = Singleton<EconomyManager>.instance.m_investments.m_buffer;
				// Starts at a random offset and maps i into 1 to 254, so investment 0 is never
				// tried, and with 255 passes over 254 values one slot is tried twice. Example:
				// offset 10 with i = 0 gives 11. The first created and available investment
				// supplies its Info name as the key.
				var offset = (int)Singleton<SimulationManager>.instance.m_randomizer.UInt32(255u);
				for (var i = 0; i < 255; i += 1)
				{
					var id2 = (i + offset) % 254 + 1;
					if ((investments[id2].m_flags & Investment.Flags.Created) != Investment.Flags.None)
					{
						if (investments[id2].Info.m_investmentAI.IsAvailable((byte)id2, ref investments[id2], out int funds))
						{
							key = investments[id2].Info.m_name;
							return true;
						}
					}
				}
			}
			return false;
		case 26:
			// Picks one pool weighted by how many entries the locale holds for it. Expansion pools
			// count only when that expansion is supported, and the birthday pool counts 500 times
			// per entry.
			var countUnchecked8 = Locale.CountUnchecked("CHIRP_RANDOM");
			var environment = Singleton<SimulationManager>.instance.m_metaData.m_environment;
			var countUnchecked9 = Locale.CountUnchecked("CHIRP_RANDOM_THEME", environment);
			var num16 = 0u;
			if (Singleton<LoadingManager>.instance.SupportsExpansion(Expansion.NaturalDisasters))
			{
				num16 = Locale.CountUnchecked("CHIRP_RANDOM_DISASTERS");
			}
			var num17 = 0u;
			if (Singleton<LoadingManager>.instance.SupportsExpansion(Expansion.InMotion))
			{
				num17 = Locale.CountUnchecked("CHIRP_RANDOM_INMOTION");
			}
			var num18 = 0u;
			if (Singleton<LoadingManager>.instance.SupportsExpansion(Expansion.GreenCities))
			{
				num18 = Locale.CountUnchecked("CHIRP_RANDOM_EXP5");
			}
			var num19 = 0u;
			if (Singleton<LoadingManager>.instance.SupportsExpansion(Expansion.Parks))
			{
				num19 = Locale.CountUnchecked("CHIRP_RANDOM_EXP6");
			}
			var num20 = 0u;
			if (Singleton<LoadingManager>.instance.SupportsExpansion(Expansion.Industry))
			{
				num20 = Locale.CountUnchecked("CHIRP_RANDOM_EXP7");
			}
			var num21 = 0u;
			if (Singleton<LoadingManager>.instance.SupportsExpansion(Expansion.Campuses))
			{
				num21 = Locale.CountUnchecked("CHIRP_RANDOM_EXP8");
			}
			var num22 = 0u;
			if (Singleton<LoadingManager>.instance.SupportsExpansion(Expansion.Urban))
			{
				num22 = Locale.CountUnchecked("CHIRP_RANDOM_EXP9");
			}
			var num23 = 0u;
			if (Singleton<LoadingManager>.instance.SupportsExpansion(Expansion.Airport))
			{
				num23 = Locale.CountUnchecked("CHIRP_RANDOM_EXP10");
			}
			uint num25 = 0u;
			if (SimulationManager.IsSkylinesBirthday())
			{
				num25 = Locale.CountUnchecked("CHIRP_RANDOM_BIRTHDAY") * 500u;
			}
			var num26 = 0u;
			if (Singleton<LoadingManager>.instance.SupportsExpansion(Expansion.PlazasAndPromenades))
			{
				num26 = Locale.CountUnchecked("CHIRP_RANDOM_EXP11");
			}
			var num27 = 0u;
			if (Singleton<LoadingManager>.instance.SupportsExpansion(Expansion.FinancialDistricts))
			{
				num27 = Locale.CountUnchecked("CHIRP_RANDOM_EXP12");
			}

			// Makes one draw over the total, and the if chain compares it against running sums.
			// Example: with 40 general entries, 10 theme entries and all other pools zero, a draw
			// of 45 is not below 40 but is below 50, so the theme pool is chosen with the
			// environment as key. A draw past every earlier sum falls to the last pool.
			var randomnum = Singleton<SimulationManager>.instance.m_randomizer.UInt32(countUnchecked8 + countUnchecked9 + num16 + num17 + num18 + num19 + num20 + num21 + num22 + num23 + num25 + num26 + num27);
			// Delay 0, so this index never waits on its timer.
			delay = 0;
			problem = Notification.ProblemStruct.None;
			if (randomnum < countUnchecked8)
			{
				id = "CHIRP_RANDOM";
				key = null;
			}
			else if (randomnum < countUnchecked8 + countUnchecked9)
			{
				id = "CHIRP_RANDOM_THEME";
				key = environment;
			}
			else if (randomnum < countUnchecked8 + countUnchecked9 + num16)
			{
				id = "CHIRP_RANDOM_DISASTERS";
				key = null;
			}
			else if (randomnum < countUnchecked8 + countUnchecked9 + num16 + num17)
			{
				id = "CHIRP_RANDOM_INMOTION";
				key = null;
			}
			else if (randomnum < countUnchecked8 + countUnchecked9 + num16 + num17 + num18)
			{
				id = "CHIRP_RANDOM_EXP5";
				key = null;
			}
			else if (randomnum < countUnchecked8 + countUnchecked9 + num16 + num17 + num18 + num19)
			{
				id = "CHIRP_RANDOM_EXP6";
				key = null;
			}
			else if (randomnum < countUnchecked8 + countUnchecked9 + num16 + num17 + num18 + num19 + num20)
			{
				id = "CHIRP_RANDOM_EXP7";
				key = null;
			}
			else if (randomnum < countUnchecked8 + countUnchecked9 + num16 + num17 + num18 + num19 + num20 + num21)
			{
				id = "CHIRP_RANDOM_EXP8";
				key = null;
			}
			else if (randomnum < countUnchecked8 + countUnchecked9 + num16 + num17 + num18 + num19 + num20 + num21 + num22)
			{
				id = "CHIRP_RANDOM_EXP9";
				key = null;
			}
			else if (randomnum < countUnchecked8 + countUnchecked9 + num16 + num17 + num18 + num19 + num20 + num21 + num22 + num23)
			{
				id = "CHIRP_RANDOM_EXP10";
				key = null;
			}
			else if (randomnum < countUnchecked8 + countUnchecked9 + num16 + num17 + num18 + num19 + num20 + num21 + num22 + num23 + num25)
			{
				id = "CHIRP_RANDOM_BIRTHDAY";
				key = null;
			}
			else if (randomnum < countUnchecked8 + countUnchecked9 + num16 + num17 + num18 + num19 + num20 + num21 + num22 + num23 + num25 + num26)
			{
				id = "CHIRP_RANDOM_EXP11";
				key = null;
			}
			else
			{
				id = "CHIRP_RANDOM_EXP12";
				key = null;
			}
			// Even after a pool is chosen, the message fires only half the time.
			return Singleton<SimulationManager>.instance.m_randomizer.Int32(2u) == 0;
		default:
			id = null;
			key = null;
			delay = 0;
			problem = Notification.ProblemStruct.None;
			return false;
		}
	}

	/// <summary>
	/// Registers a Data container so that this manager's state is saved with the game.
	/// </summary>
	public override void GetData(FastList<IDataContainer> data)
	{
		base.GetData(data);
		data.Add(new Data());
	}

	/// <summary>
	/// New games started from a map or a scenario get an empty queue and a ring holding one generic
	/// message in slot 0, with the write index at 1. Loaded games keep what Deserialize restored.
	/// Listeners are then notified through the dispatcher.
	/// </summary>
	public override void UpdateData(SimulationManager.UpdateMode mode)
	{
		Singleton<LoadingManager>.instance.m_loadingProfilerSimulation.BeginLoading("MessageManager.UpdateData");
		base.UpdateData(mode);
		if (mode == SimulationManager.UpdateMode.NewGameFromMap || mode == SimulationManager.UpdateMode.NewGameFromScenario)
		{
			m_messageQueue = new Queue<MessageBase>();
			m_recentMessages = new MessageBase[RECENT_MESSAGE_COUNT];
			m_recentMessages[0] = new GenericMessage("CHIRPER_NAME", "CHIRP_DEFAULT", Singleton<SimulationManager>.instance.m_randomizer.UInt32(0x80000000u));
			m_recentMessageIndex = 1;
		}
		ThreadHelper.dispatcher.Dispatch(() => MessagesUpdated());
		Singleton<LoadingManager>.instance.m_loadingProfilerSimulation.EndLoading();
	}

	string ISimulationManager.GetName()
	{
		return GetName();
	}

	ThreadProfiler ISimulationManager.GetSimulationProfiler()
	{
		return GetSimulationProfiler();
	}

	void ISimulationManager.SimulationStep(int subStep)
	{
		SimulationStep(subStep);
	}

	/// <summary>
	/// Saves and restores MessageManager's state through the singleton. Serialize and Deserialize
	/// must write and read the fields in the same order.
	/// </summary>
	public class Data : IDataContainer
	{
		public void Serialize(DataSerializer s)
		{
			Singleton<LoadingManager>.instance.m_loadingProfilerSimulation.BeginSerialize(s, "MessageManager");
			var instance = Singleton<MessageManager>.instance;
			// The queue is written as an array in dequeue order and rebuilt in that same order on
			// load.
			var array = instance.m_messageQueue.ToArray();
			s.WriteObjectArray(array);
			s.WriteObjectArray(instance.m_recentMessages);
			s.WriteInt16(instance.m_recentMessageIndex);
			// The entry count is written in 24 bits, followed by each ID and its last frame.
			s.WriteUInt24((uint)instance.m_messageData.Count);
			foreach (var item in instance.m_messageData)
			{
				s.WriteUniqueString(item.Key);
				s.WriteUInt32(item.Value.m_lastCreateFrame);
			}
			s.WriteUInt32(instance.m_lastRandomMessageFrame);
			// The timer count is stored so that loading reads exactly as many timers as were
			// written and zero-fills the rest up to RANDOM_MESSAGE_COUNT.
			s.WriteInt16(RANDOM_MESSAGE_COUNT);
			for (int i = 0; i < RANDOM_MESSAGE_COUNT; i++)
			{
				s.WriteUInt8(instance.m_randomMessageTimers[i]);
			}
			Singleton<LoadingManager>.instance.m_loadingProfilerSimulation.EndSerialize(s, "MessageManager");
		}

		public void Deserialize(DataSerializer s)
		{
			Singleton<LoadingManager>.instance.m_loadingProfilerSimulation.BeginDeserialize(s, "MessageManager");
			var instance = Singleton<MessageManager>.instance;
			var array = s.ReadObjectArray<MessageBase>();
			instance.m_messageQueue = new Queue<MessageBase>(array);
			instance.m_recentMessages = s.ReadObjectArray<MessageBase>();
			// Saves before version 85 hold no ring index, so writing restarts at slot 0.
			if (s.version >= 85u)
			{
				instance.m_recentMessageIndex = s.ReadInt16();
			}
			else
			{
				instance.m_recentMessageIndex = 0;
			}
			// Saves before version 149 have their recent messages cleared. Their cooldown entries
			// below are still read, to keep the stream aligned, but are not stored.
			if (s.version < 149u)
			{
				for (int i = 0; i < instance.m_recentMessages.Length; i++)
				{
					instance.m_recentMessages[i] = null;
				}
				instance.m_recentMessageIndex = 0;
			}
			// Cleared first so that entries from an earlier game do not survive the load.
			instance.m_messageData.Clear();
			if (s.version >= 89u)
			{
				var num = s.ReadUInt24();
				for (uint num2 = 0u; num2 < num; num2 += 1)
				{
					var key = s.ReadUniqueString();
					MessageData value;
					value.m_lastCreateFrame = s.ReadUInt32();
					if (s.version >= 149u)
					{
						instance.m_messageData[key] = value;
					}
				}
			}
			// From version 155 the last random frame and the timers are read from the save. Older
			// saves start them at zero.
			if (s.version >= 155u)
			{
				instance.m_lastRandomMessageFrame = s.ReadUInt32();
				var num3 = s.ReadInt16();
				for (int j = 0; j < num3; j++)
				{
					instance.m_randomMessageTimers[j] = (byte)s.ReadUInt8();
				}
				for (int k = num3; k < RANDOM_MESSAGE_COUNT; k++)
				{
					instance.m_randomMessageTimers[k] = 0;
				}
			}
			else
			{
				instance.m_lastRandomMessageFrame = 0u;
				for (int l = 0; l < RANDOM_MESSAGE_COUNT; l++)
				{
					instance.m_randomMessageTimers[l] = 0;
				}
			}
			Singleton<LoadingManager>.instance.m_loadingProfilerSimulation.EndDeserialize(s, "MessageManager");
		}

		/// <summary>
		/// Only waits for the essential scenes to load; no message state is touched here.
		/// </summary>
		public void AfterDeserialize(DataSerializer s)
		{
			Singleton<LoadingManager>.instance.m_loadingProfilerSimulation.BeginAfterDeserialize(s, "MessageManager");
			Singleton<LoadingManager>.instance.WaitUntilEssentialScenesLoaded();
			Singleton<LoadingManager>.instance.m_loadingProfilerSimulation.EndAfterDeserialize(s, "MessageManager");
		}
	}
}
