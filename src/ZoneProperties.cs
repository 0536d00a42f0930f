using System.Collections;
using ColossalFramework;
using UnityEngine;

/// <summary>
/// The zone settings a level holds, handed to the zone manager while the level loads.
/// </summary>
public class ZoneProperties : MonoBehaviour
{
	/// <summary>
	/// One colour per zone, indexed by ItemClass.Zone.
	/// </summary>
	public Color[] m_zoneColors;

	private void Awake()
	{
		if (Application.isPlaying)
		{
			Singleton<LoadingManager>.instance.QueueLoadingAction(InitializeProperties());
		}
	}

	private IEnumerator InitializeProperties()
	{
		Singleton<LoadingManager>.instance.m_loadingProfilerMain.BeginLoading("ZoneProperties");
		Singleton<ZoneManager>.instance.InitializeProperties(this);
		Singleton<LoadingManager>.instance.m_loadingProfilerMain.EndLoading();
		yield return 0;
	}

	private void OnDestroy()
	{
		if (Application.isPlaying)
		{
			Singleton<LoadingManager>.instance.m_loadingProfilerMain.BeginLoading("ZoneProperties");
			Singleton<ZoneManager>.instance.DestroyProperties(this);
			Singleton<LoadingManager>.instance.m_loadingProfilerMain.EndLoading();
		}
	}
}
