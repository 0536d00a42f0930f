using System.Collections;
using ColossalFramework;
using UnityEngine;

/// <summary>
/// The level's unlock settings: which milestone unlocks each feature, service, sub-service and
/// specialization, and the progression milestones in order. A null entry is unlocked from the
/// start.
/// </summary>
[ExecuteInEditMode]
public class UnlockController : MonoBehaviour
{
	/// <summary>
	/// Indexed by UnlockManager.Feature.
	/// </summary>
	public MilestoneInfo[] m_FeatureMilestones;

	/// <summary>
	/// Indexed by ItemClass.Service.
	/// </summary>
	public MilestoneInfo[] m_ServiceMilestones;

	/// <summary>
	/// Indexed by ItemClass.SubService.
	/// </summary>
	public MilestoneInfo[] m_SubServiceMilestones;

	/// <summary>
	/// Indexed by the low five bits of a specialization policy.
	/// </summary>
	public MilestoneInfo[] m_SpecializationMilestones;

	/// <summary>
	/// The city's progression, easiest first.
	/// </summary>
	public MilestoneInfo[] m_progressionMilestones;

	private void Awake()
	{
		if (Application.isPlaying)
		{
			Singleton<LoadingManager>.instance.QueueLoadingAction(InitializeProperties());
		}
	}

	private IEnumerator InitializeProperties()
	{
		Singleton<LoadingManager>.instance.m_loadingProfilerMain.BeginLoading("UnlockController");
		Singleton<UnlockManager>.instance.InitializeProperties(this);
		Singleton<LoadingManager>.instance.m_loadingProfilerMain.EndLoading();
		yield return 0;
	}

	private void OnDestroy()
	{
		if (Application.isPlaying)
		{
			Singleton<LoadingManager>.instance.m_loadingProfilerMain.BeginLoading("UnlockController");
			Singleton<UnlockManager>.instance.DestroyProperties(this);
			Singleton<LoadingManager>.instance.m_loadingProfilerMain.EndLoading();
		}
	}
}
