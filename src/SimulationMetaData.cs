/// <summary>
/// Facts about the running city that are saved with it.
/// </summary>
public class SimulationMetaData
{
	/// <summary>
	/// Name of the map's environment (theme), e.g. the locale key part of environment texts.
	/// </summary>
	public string m_environment;
}
