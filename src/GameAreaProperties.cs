using ColossalFramework;
using System.Collections;
using UnityEngine;

/// <summary>
/// The level's map tile settings: the arrow drawn where a building or road meets its access;
/// hands itself to GameAreaManager while loaded.
/// </summary>
public class GameAreaProperties : MonoBehaviour
{
	public Texture2D m_directionArrow;

	private void Awake()
	{
		if (Application.isPlaying)
		{
			Singleton<LoadingManager>.instance.QueueLoadingAction(InitializeProperties());
		}
	}

	private IEnumerator InitializeProperties()
	{
		Singleton<GameAreaManager>.instance.InitializeProperties(this);
		yield return 0;
	}

	private void OnDestroy()
	{
		if (Application.isPlaying)
		{
			Singleton<GameAreaManager>.instance.DestroyProperties(this);
		}
	}
}
