using System;

/// <summary>
/// Behaviour of one kind of person or animal.
/// </summary>
public class CitizenAI : PrefabAI
{
	[NonSerialized]
	public CitizenInfo m_info;

	/// <summary>
	/// What the instance is doing, as the info panel shows it, and what it is doing it with
	/// (target). A kind without activities reports its own title and no target.
	/// </summary>
	public virtual string GetLocalizedStatus(ushort instanceID, ref CitizenInstance data, out InstanceID target)
	{
		target = InstanceID.Empty;
		return ((object)m_info != null) ? m_info.GetLocalizedTitle() : string.Empty;
	}
}
