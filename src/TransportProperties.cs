using ColossalFramework;
using System.Collections;
using UnityEngine;

/// <summary>
/// The level's line colours by transport type (active, and inactive for lines switched off);
/// hands itself to TransportManager while loaded.
/// </summary>
public class TransportProperties : MonoBehaviour
{
	public Color[] m_transportColors = new Color[TransportManager.TRANSPORT_TYPE_COUNT];

	public Color[] m_inactiveColors = new Color[TransportManager.TRANSPORT_TYPE_COUNT];

	private void Awake()
	{
		if (Application.isPlaying)
		{
			Singleton<LoadingManager>.instance.QueueLoadingAction(InitializeProperties());
		}
	}

	private IEnumerator InitializeProperties()
	{
		Singleton<TransportManager>.instance.InitializeProperties(this);
		yield return 0;
	}

	private void OnDestroy()
	{
		if (Application.isPlaying)
		{
			Singleton<TransportManager>.instance.DestroyProperties(this);
		}
	}
}
