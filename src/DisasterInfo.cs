using System;

/// <summary>
/// Prefab of a disaster kind, with the AI component beside it that runs it.
/// </summary>
public class DisasterInfo : PrefabInfo
{
	/// <summary>
	/// Manual kinds may be placed by the player (scenario tools); automatic ones only start on
	/// their own.
	/// </summary>
	public ItemClass.Placement m_placementStyle = ItemClass.Placement.Manual;

	[NonSerialized]
	public DisasterAI m_disasterAI;

	/// <summary>
	/// Picks up the AI component beside the info, once.
	/// </summary>
	public override void InitializePrefab()
	{
		base.InitializePrefab();
		if (m_disasterAI == null)
		{
			m_disasterAI = GetComponent<DisasterAI>();
			if (m_disasterAI == null)
			{
				throw new PrefabException(this, "Disaster AI missing");
			}
			m_disasterAI.InitializeAI();
		}
	}

	public override void DestroyPrefab()
	{
		if (m_disasterAI != null)
		{
			m_disasterAI.ReleaseAI();
			m_disasterAI = null;
		}
		base.DestroyPrefab();
	}

	public override PrefabAI GetAI()
	{
		return m_disasterAI;
	}
}
