using System.Collections;
using ColossalFramework;
using UnityEngine;

/// <summary>
/// The transfer manager's level settings: one colour per transfer reason, indexed by its number.
/// </summary>
public class TransferProperties : MonoBehaviour
{
	public Color[] m_resourceColors;

	private void Awake()
	{
		if (Application.isPlaying)
		{
			Singleton<LoadingManager>.instance.QueueLoadingAction(InitializeProperties());
		}
	}

	private IEnumerator InitializeProperties()
	{
		Singleton<TransferManager>.instance.InitializeProperties(this);
		yield return 0;
	}

	private void OnDestroy()
	{
		if (Application.isPlaying)
		{
			Singleton<TransferManager>.instance.DestroyProperties(this);
		}
	}
}
