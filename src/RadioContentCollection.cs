/*
 * Loads this object's radio content prefabs into the shared prefab collection under the
 * GameObject's name, passing the names they replace. Awake defers the registration by queuing it
 * as a loading action, while OnDestroy removes the prefabs immediately. The profiler brackets each
 * step under the same name.
 */
using ColossalFramework;
using System.Collections;
using UnityEngine;


public class RadioContentCollection : MonoBehaviour
{
	private void Awake()
	{
		Singleton<LoadingManager>.instance.QueueLoadingAction(InitializePrefabs(gameObject.name, m_prefabs, m_replacedNames));
	}

	private void OnDestroy()
	{
		Singleton<LoadingManager>.instance.m_loadingProfilerMain.BeginLoading(gameObject.name);
		PrefabCollection<RadioContentInfo>.DestroyPrefabs(gameObject.name, m_prefabs, m_replacedNames);
		Singleton<LoadingManager>.instance.m_loadingProfilerMain.EndLoading();
	}

	private static IEnumerator InitializePrefabs(string name, RadioContentInfo[] prefabs, string[] replaces)
	{
		Singleton<LoadingManager>.instance.m_loadingProfilerMain.BeginLoading(name);
		PrefabCollection<RadioContentInfo>.InitializePrefabs(name, prefabs, replaces);
		Singleton<LoadingManager>.instance.m_loadingProfilerMain.EndLoading();
		yield return 0;
	}

	public RadioContentInfo[] m_prefabs;

	public string[] m_replacedNames;
}
