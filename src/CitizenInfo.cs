using System;

/// <summary>
/// Prefab of a kind of person or animal.
/// </summary>
public class CitizenInfo : PrefabInfo
{
	public ItemClass m_class;

	[NonSerialized]
	public CitizenAI m_citizenAI;

	/// <summary>
	/// Picks up the AI component beside the info, once.
	/// </summary>
	public override void InitializePrefab()
	{
		base.InitializePrefab();
		if (m_citizenAI == null)
		{
			m_citizenAI = GetComponent<CitizenAI>();
			if (m_citizenAI != null)
			{
				m_citizenAI.m_info = this;
				m_citizenAI.InitializeAI();
			}
		}
	}

	public override PrefabAI GetAI()
	{
		return m_citizenAI;
	}
}
