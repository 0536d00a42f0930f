/*
 * Registers this object's investment prefabs with the shared prefab collection during loading, and
 * removes them when the object is destroyed. Registration runs later as a queued loading action.
 * Both steps are wrapped in profiler calls labelled with the GameObject's name.
 */
using System.Collections;
using ColossalFramework;
using UnityEngine;

public class InvestmentCollection : MonoBehaviour
{
	public InvestmentInfo[] m_prefabs;

	public string[] m_replacedNames;

	private void Awake()
	{
		LoadingManager.instance.QueueLoadingAction(InitializePrefabs(base.gameObject.name, m_prefabs, m_replacedNames));
	}

	private void OnDestroy()
	{
		LoadingManager.instance.m_loadingProfilerMain.BeginLoading(base.gameObject.name);
        PrefabCollection<InvestmentInfo>.DestroyPrefabs(base.gameObject.name, m_prefabs, m_replacedNames);
		LoadingManager.instance.m_loadingProfilerMain.EndLoading();
	}

	private static IEnumerator InitializePrefabs(string name, InvestmentInfo[] prefabs, string[] replaces)
	{
		LoadingManager.instance.m_loadingProfilerMain.BeginLoading(name);
        PrefabCollection<InvestmentInfo>.InitializePrefabs(name, prefabs, replaces);
		LoadingManager.instance.m_loadingProfilerMain.EndLoading();
		// The single yield makes this an iterator that the loading manager can run.
		yield return 0;
	}
}
