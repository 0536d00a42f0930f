/*
 * In play mode only, it queues a loading step that registers these colours with CoverageManager,
 * and unregisters them when the object is destroyed.
 */
using ColossalFramework;
using System.Collections;
using UnityEngine;

/// <summary>
/// The level's coverage colours; hands itself to CoverageManager while loaded.
/// </summary>
public class CoverageProperties : MonoBehaviour
{
	public Color m_badCoverage = new Color(1f, 0.2f, 0.2f, 1f);

	public Color m_goodCoverage = new Color(0.2f, 1f, 0.2f, 1f);

	private void Awake()
	{
		if (Application.isPlaying)
		{
			// Going through the loading queue runs the registration in turn with the other queued
			// loading steps, not at once in Awake.
			Singleton<LoadingManager>.instance.QueueLoadingAction(InitializeProperties());
		}
	}

	private IEnumerator InitializeProperties()
	{
		Singleton<CoverageManager>.instance.InitializeProperties(this);
		yield return 0;
	}

	private void OnDestroy()
	{
		if (Application.isPlaying)
		{
			Singleton<CoverageManager>.instance.DestroyProperties(this);
		}
	}
}
