using ColossalFramework;
using System.Collections;
using UnityEngine;

/// <summary>
/// The level's immaterial resource colours (indexed by ImmaterialResourceManager.Resource); hands
/// itself to ImmaterialResourceManager while loaded.
/// </summary>
public class ImmaterialResourceProperties : MonoBehaviour
{
	public Color[] m_resourceColors = new Color[ImmaterialResourceManager.RESOURCE_COUNT];

	private void Awake()
	{
		if (Application.isPlaying)
		{
			Singleton<LoadingManager>.instance.QueueLoadingAction(InitializeProperties());
		}
	}

	private IEnumerator InitializeProperties()
	{
		Singleton<ImmaterialResourceManager>.instance.InitializeProperties(this);
		yield return 0;
	}

	private void OnDestroy()
	{
		if (Application.isPlaying)
		{
			Singleton<ImmaterialResourceManager>.instance.DestroyProperties(this);
		}
	}
}
