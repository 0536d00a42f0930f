/*
 * Registers the vehicle prefabs set on this object with the shared prefab collection as a queued
 * loading step, and removes them again when the object is destroyed, under the object's name and
 * with their replaced names.
 */
using ColossalFramework;
using System.Collections;
using UnityEngine;

public class VehicleCollection : MonoBehaviour
{
	public VehicleInfo[] m_prefabs;

	public string[] m_replacedNames;

	private void Awake()
	{
		Singleton<LoadingManager>.instance.QueueLoadingAction(InitializePrefabs(base.gameObject.name, m_prefabs, m_replacedNames));
	}

	private void OnDestroy()
	{
		Singleton<LoadingManager>.instance.m_loadingProfilerMain.BeginLoading(base.gameObject.name);
		PrefabCollection<VehicleInfo>.DestroyPrefabs(base.gameObject.name, m_prefabs, m_replacedNames);
		Singleton<LoadingManager>.instance.m_loadingProfilerMain.EndLoading();
	}

	/// <summary>
	/// Being an iterator, this body runs only when the loading manager advances it, not when Awake
	/// builds it.
	/// </summary>
	private static IEnumerator InitializePrefabs(string name, VehicleInfo[] prefabs, string[] replaces)
	{
		Singleton<LoadingManager>.instance.m_loadingProfilerMain.BeginLoading(name);
		PrefabCollection<VehicleInfo>.InitializePrefabs(name, prefabs, replaces);
		Singleton<LoadingManager>.instance.m_loadingProfilerMain.EndLoading();
		yield return 0;
	}
}
