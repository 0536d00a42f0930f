using ColossalFramework;

/// <summary>
/// The people and animals of the city that are out and about.
/// </summary>
public class CitizenManager : Singleton<CitizenManager>
{
	public const int MAX_INSTANCE_COUNT = 65536;

	public Array16<CitizenInstance> m_instances;

	private void Awake()
	{
		m_instances = new Array16<CitizenInstance>(MAX_INSTANCE_COUNT);
		// Index 0 stands for "none", so it is taken before anything else can be.
		m_instances.CreateItem(out ushort _);
	}

	/// <summary>
	/// Name of an instance nobody has named: the title of its kind.
	/// </summary>
	public string GetDefaultInstanceName(ushort instanceID)
	{
		CitizenInfo info = m_instances.m_buffer[instanceID].Info;
		return ((object)info != null) ? info.GetLocalizedTitle() : string.Empty;
	}
}
