using System;
using ColossalFramework;
using System.Collections;
using UnityEngine;

/// <summary>
/// The level's info view colours: the neutral colour with no view, and the colours of each view
/// (indexed by InfoManager.InfoMode); hands itself to InfoManager while loaded.
/// </summary>
public class InfoProperties : MonoBehaviour
{
	[Serializable]
	public class ModeProperties
	{
		public Color m_activeColor;

		public Color m_activeColorB;

		public Color m_inactiveColor;

		public Color m_targetColor;

		public Color m_negativeColor;

		public Color m_negativeColorB;
	}

	public Color m_neutralColor = new Color(0.5f, 0.5f, 0.5f, 1f);

	public ModeProperties[] m_modeProperties;

	// Traffic route colours: pedestrians, cyclists, private vehicles, public transport, trucks,
	// city services.
	public Color[] m_routeColors = new Color[6];

	private void Awake()
	{
		if (Application.isPlaying)
		{
			Singleton<LoadingManager>.instance.QueueLoadingAction(InitializeProperties());
		}
	}

	private IEnumerator InitializeProperties()
	{
		Singleton<InfoManager>.instance.InitializeProperties(this);
		yield return 0;
	}

	private void OnDestroy()
	{
		if (Application.isPlaying)
		{
			Singleton<InfoManager>.instance.DestroyProperties(this);
		}
	}
}
