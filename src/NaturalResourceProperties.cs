using ColossalFramework;
using System.Collections;
using UnityEngine;

/// <summary>
/// The level's natural resource colours (indexed by NaturalResourceManager.Resource) and the fish
/// stock colours; hands itself to NaturalResourceManager while loaded.
/// </summary>
public class NaturalResourceProperties : MonoBehaviour
{
	public Color[] m_resourceColors = new Color[6];

	public Color m_fishColorShallowStill;

	public Color m_fishColorShallowFlowing;

	public Color m_fishColorDeepStill;

	public Color m_fishColorDeepFlowing;

	private void Awake()
	{
		if (Application.isPlaying)
		{
			Singleton<LoadingManager>.instance.QueueLoadingAction(InitializeProperties());
		}
	}

	private IEnumerator InitializeProperties()
	{
		Singleton<NaturalResourceManager>.instance.InitializeProperties(this);
		yield return 0;
	}

	private void OnDestroy()
	{
		if (Application.isPlaying)
		{
			Singleton<NaturalResourceManager>.instance.DestroyProperties(this);
		}
	}
}
