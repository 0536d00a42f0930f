using ColossalFramework;
using System.Collections;
using UnityEngine;

/// <summary>
/// The level's terrain settings: what moving a unit of dirt costs; hands itself to
/// TerrainManager while loaded.
/// </summary>
public class TerrainProperties : MonoBehaviour
{
	public int m_dirtPrice = TerrainManager.DIRT_PRICE;

	private void Awake()
	{
		if (Application.isPlaying)
		{
			Singleton<LoadingManager>.instance.QueueLoadingAction(InitializeProperties());
		}
	}

	private IEnumerator InitializeProperties()
	{
		Singleton<TerrainManager>.instance.InitializeProperties(this);
		yield return 0;
	}

	private void OnDestroy()
	{
		if (Application.isPlaying)
		{
			Singleton<TerrainManager>.instance.DestroyProperties(this);
		}
	}
}
