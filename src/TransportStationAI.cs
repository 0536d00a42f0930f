/// <summary>
/// A station that serves one or two kinds of lines.
/// </summary>
public class TransportStationAI : DepotAI
{
	public TransportInfo m_secondaryTransportInfo;

	public TransportInfo GetTransportLineInfo()
	{
		return m_transportInfo;
	}

	public TransportInfo GetSecondaryTransportLineInfo()
	{
		return m_secondaryTransportInfo;
	}
}
