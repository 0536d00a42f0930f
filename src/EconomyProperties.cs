using System;
using System.Collections;
using ColossalFramework;
using UnityEngine;

/// <summary>
/// The economy's tunable data on the level's properties object: the money a new city starts with
/// and the banks' loan offers. It hands itself to the economy manager during loading.
/// </summary>
[ExecuteInEditMode]
public class EconomyProperties : MonoBehaviour
{
	[Serializable]
	public class Bank
	{
		/// <summary>
		/// Locale key under "BANKNAME".
		/// </summary>
		public string m_name;

		public EconomyManager.LoanInfo[] m_loanOffers;
	}

	/// <summary>
	/// Whole money units; the manager keeps cash in hundredths.
	/// </summary>
	public int m_startMoney = 70000;

	/// <summary>
	/// One bank per loan slot, in slot order.
	/// </summary>
	public Bank[] m_banks = new Bank[]
	{
		new Bank { m_name = "LocalBank", m_loanOffers = new EconomyManager.LoanInfo[] { new EconomyManager.LoanInfo(10000, 5, 52) } },
		new Bank { m_name = "RegionalBank", m_loanOffers = new EconomyManager.LoanInfo[] { new EconomyManager.LoanInfo(50000, 7, 104) } },
		new Bank { m_name = "NationalBank", m_loanOffers = new EconomyManager.LoanInfo[] { new EconomyManager.LoanInfo(200000, 10, 156) } }
	};

	private void Awake()
	{
		if (Application.isPlaying)
		{
			Singleton<LoadingManager>.instance.QueueLoadingAction(InitializeProperties());
		}
	}

	private IEnumerator InitializeProperties()
	{
		Singleton<LoadingManager>.instance.m_loadingProfilerMain.BeginLoading("EconomyProperties");
		Singleton<EconomyManager>.instance.InitializeProperties(this);
		Singleton<LoadingManager>.instance.m_loadingProfilerMain.EndLoading();
		yield return 0;
	}

	private void OnDestroy()
	{
		if (Application.isPlaying)
		{
			Singleton<LoadingManager>.instance.m_loadingProfilerMain.BeginLoading("EconomyProperties");
			Singleton<EconomyManager>.instance.DestroyProperties(this);
			Singleton<LoadingManager>.instance.m_loadingProfilerMain.EndLoading();
		}
	}
}
