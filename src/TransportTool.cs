using ColossalFramework;

/// <summary>
/// Draws public transport lines. A service building's own line (a shelter's evacuation route)
/// is edited through the building: the tool then works on the line that belongs to it.
/// </summary>
public class TransportTool : ToolBase
{
	public TransportInfo m_prefab;

	/// <summary>
	/// The building whose line is edited; 0 for an ordinary line.
	/// </summary>
	public ushort m_building;

	// The line being edited; 0 until the building has one.
	private ushort m_line;

	protected override void OnDisable()
	{
		base.OnDisable();
		m_building = 0;
		m_line = 0;
	}

	/// <summary>
	/// Runs on the simulation thread: starts editing the line of the building with the given
	/// kind of transport.
	/// </summary>
	public void StartEditingBuildingLine(TransportInfo info, ushort building)
	{
		m_prefab = info;
		m_building = building;
		m_line = FindBuildingLine(building);
	}

	/// <summary>
	/// The line that belongs to the building; 0 when it has none.
	/// </summary>
	public static ushort FindBuildingLine(ushort building)
	{
		if (building == 0)
		{
			return 0;
		}
		TransportLine[] lines = Singleton<TransportManager>.instance.m_lines.m_buffer;
		for (int i = 1; i < lines.Length; i++)
		{
			if ((lines[i].m_flags & TransportLine.Flags.Created) != 0 && lines[i].m_building == building)
			{
				return (ushort)i;
			}
		}
		return 0;
	}
}
