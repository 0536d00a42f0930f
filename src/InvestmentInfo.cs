/*
 * Describes one investment prefab; on initialization it links itself once to the InvestmentAI
 * component on the same object.
 */
using System;

public class InvestmentInfo : PrefabInfo
{
	[NonSerialized]
	public InvestmentAI m_investmentAI;

	public string m_name;

	public MilestoneInfo m_unlockingMilestone;

	public override void InitializePrefab()
	{
		base.InitializePrefab();
		if (m_investmentAI == null)
		{
			m_investmentAI = GetComponent<InvestmentAI>();
			m_investmentAI.m_info = this;
			m_investmentAI.InitializePrefab();
		}
	}
}
