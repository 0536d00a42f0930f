using System;
using ColossalFramework;

/// <summary>
/// Behaviour of one event kind: when it is held, how its host is run meanwhile, and how it
/// moves from preparing to ready, active and completed.
/// </summary>
public class EventAI : PrefabAI
{
	/// <summary>
	/// An event lasts a quarter of a day; the next one of a host rests as long after it.
	/// </summary>
	private const uint EVENT_FRAMES = SimulationManager.DAYTIME_FRAMES / 4u;

	/// <summary>
	/// Tickets are sold and the host gets ready during the half day before the start.
	/// </summary>
	private const uint PREPARE_FRAMES = SimulationManager.DAYTIME_FRAMES / 2u;

	[NonSerialized]
	public EventInfo m_info;

	/// <summary>
	/// Visitors of the event while it is on, at its host: those who came to the host, those there
	/// for the event though their visit is another building's, and the capacity they fill
	/// (cargoRiders: the host's visit places). Nobody before or after it.
	/// </summary>
	public virtual void CountVisitors(ushort eventID, ref EventData data, out int visitors, out int eventVisitors, out int cargoRiders)
	{
		visitors = 0;
		eventVisitors = 0;
		cargoRiders = 0;
		if ((data.m_flags & EventData.Flags.Active) == 0 || data.m_building == 0)
		{
			return;
		}
		ref Building host = ref Singleton<BuildingManager>.instance.m_buildings.m_buffer[data.m_building];
		ParkBuildingAI.CountVisitors(data.m_building, ref host, out visitors, out eventVisitors);
		CitizenUnit[] units = Singleton<CitizenManager>.instance.m_units.m_buffer;
		uint unit = host.m_citizenUnits;
		int guard = 0;
		while (unit != 0)
		{
			if ((units[unit].m_flags & CitizenUnit.Flags.Visit) != 0)
			{
				cargoRiders += 5;
			}
			unit = units[unit].m_nextUnit;
			if (++guard > CitizenManager.MAX_UNIT_COUNT)
			{
				CODebugBase<LogChannel>.Error(LogChannel.Core, "Invalid list detected!\n" + Environment.StackTrace);
				break;
			}
		}
	}

	/// <summary>
	/// When an event following one that ended at prevExpireFrame starts: right away (after its
	/// preparation) when immediately, otherwise after a rest as long as an event.
	/// </summary>
	public virtual uint CalculateStartFrame(uint prevExpireFrame, bool immediately)
	{
		uint now = Singleton<SimulationManager>.instance.m_currentFrameIndex;
		uint start = immediately ? now : prevExpireFrame + EVENT_FRAMES;
		if ((int)(start - (now + PREPARE_FRAMES)) < 0)
		{
			start = now + PREPARE_FRAMES;
		}
		return start;
	}

	/// <summary>
	/// The frame the event ends, from its start.
	/// </summary>
	public virtual uint CalculateExpireFrame(uint startFrame)
	{
		return startFrame + EVENT_FRAMES;
	}

	/// <summary>
	/// Moves the event on by the current frame: preparing until half a day before the start,
	/// ready until it, active until it expires, then completed.
	/// </summary>
	public virtual void SimulationStep(ushort eventID, ref EventData data)
	{
		if ((data.m_flags & (EventData.Flags.Completed | EventData.Flags.Cancelled)) != 0)
		{
			return;
		}
		uint now = Singleton<SimulationManager>.instance.m_currentFrameIndex;
		EventData.Flags state;
		if ((int)(now - data.m_expireFrame) >= 0)
		{
			state = EventData.Flags.Completed;
		}
		else if ((int)(now - data.m_startFrame) >= 0)
		{
			state = EventData.Flags.Active;
		}
		else if ((int)(now + PREPARE_FRAMES / 2u - data.m_startFrame) >= 0)
		{
			state = EventData.Flags.Ready;
		}
		else
		{
			state = EventData.Flags.Preparing;
		}
		data.m_flags = (data.m_flags & ~(EventData.Flags.Preparing | EventData.Flags.Ready | EventData.Flags.Active)) | state;
		if (state == EventData.Flags.Completed && data.m_building != 0)
		{
			Singleton<BuildingManager>.instance.UpdateBuildingRenderer(data.m_building, true);
		}
	}

	/// <summary>
	/// Crime at the host while the event runs: a crowd doubles it.
	/// </summary>
	public virtual int GetCrimeAccumulation(ushort eventID, ref EventData data, int crimeAccumulation)
	{
		if ((data.m_flags & EventData.Flags.Active) != 0)
		{
			return crimeAccumulation * 2;
		}
		return crimeAccumulation;
	}

	/// <summary>
	/// The budget the host runs on during the event: its service's budget.
	/// </summary>
	public virtual int GetBudget(ushort eventID, ref EventData data)
	{
		if (data.m_building != 0)
		{
			BuildingInfo info = Singleton<BuildingManager>.instance.m_buildings.m_buffer[data.m_building].Info;
			if ((object)info != null)
			{
				return Singleton<EconomyManager>.instance.GetBudget(info.m_class);
			}
		}
		return 100;
	}

	/// <summary>
	/// The host stopped working: an event not yet over is called off.
	/// </summary>
	public virtual void BuildingDeactivated(ushort eventID, ref EventData data)
	{
		if ((data.m_flags & (EventData.Flags.Completed | EventData.Flags.Cancelled)) == 0)
		{
			data.m_flags = (data.m_flags & ~(EventData.Flags.Preparing | EventData.Flags.Ready | EventData.Flags.Active)) | EventData.Flags.Cancelled;
		}
	}

	/// <summary>
	/// The host was moved; the event goes on where it now stands.
	/// </summary>
	public virtual void BuildingRelocated(ushort eventID, ref EventData data)
	{
		if (data.m_building != 0)
		{
			Singleton<BuildingManager>.instance.UpdateBuildingRenderer(data.m_building, true);
		}
	}

	public virtual string GetDebugString(ushort eventID, ref EventData data)
	{
		return StringUtils.SafeFormat("Event #{0} ({1})\nFlags: {2}\nStart: {3}\nExpire: {4}", eventID, (m_info != null) ? m_info.gameObject.name : "-", data.m_flags, data.m_startFrame, data.m_expireFrame);
	}

	/// <summary>
	/// Puts the event into its next state at once (developer tools).
	/// </summary>
	public virtual void SkipState_OnlyForDebugging(ushort eventID, ref EventData data)
	{
		uint now = Singleton<SimulationManager>.instance.m_currentFrameIndex;
		if ((data.m_flags & EventData.Flags.Preparing) != 0)
		{
			data.m_startFrame = now + PREPARE_FRAMES / 2u;
		}
		else if ((data.m_flags & EventData.Flags.Ready) != 0)
		{
			data.m_startFrame = now;
		}
		else if ((data.m_flags & EventData.Flags.Active) != 0)
		{
			data.m_expireFrame = now;
		}
		data.m_expireFrame = Math.Max(data.m_expireFrame, data.m_startFrame);
		SimulationStep(eventID, ref data);
	}
}
