/*
 * Unity component holding the colors, materials, font, shaders, icon atlas, level-up effects and
 * audio clips used for districts, parks, industry and campus areas; each color has a matching
 * "Info" variant. While the game is playing, Awake queues a loading action that passes this
 * component to DistrictManager.InitializeProperties, and OnDestroy passes it to
 * DistrictManager.DestroyProperties. Both calls are wrapped in a "DistrictProperties" profiler
 * section. In edit mode neither call is made.
 */
using System;
using System.Collections;
using UnityEngine;
using ColossalFramework;
using ColossalFramework.UI;
using ColossalFramework.DataBinding;

[ExecuteInEditMode]
public class DistrictProperties : MonoBehaviour
{
	public Color m_districtNameColor = new Color(1f, 1f, 1f, 1f);

	public Color m_districtNameColorInfo = new Color(0f, 0f, 0f, 1f);

	public Color m_districtEdgeColor = new Color(0.9f, 0.95f, 1f, 0.35f);

	public Color m_districtEdgeColorInfo = new Color(0f, 0.25f, 0.3f, 0.75f);

	public Color m_districtAreaColor = new Color(0.05f, 0.75f, 1f, 0.05f);

	public Color m_districtAreaColorInfo = new Color(0.2f, 0.45f, 0.55f, 0.5f);

	public Color m_parkNameColor = new Color(0.5f, 1f, 0.5f, 1f);

	public Color m_parkNameColorInfo = new Color(0.5f, 1f, 0.5f, 1f);

	public Color m_parkEdgeColor = new Color(0.9f, 1f, 0.95f, 0.35f);

	public Color m_parkEdgeColorInfo = new Color(0f, 0.3f, 0.25f, 0.75f);

	public Color m_parkAreaColor = new Color(0.05f, 1f, 0.75f, 0.05f);

	public Color m_parkAreaColorInfo = new Color(0.2f, 0.55f, 0.45f, 0.5f);

	public Color m_industryNameColor = new Color(0.9f, 0.7f, 0.3f, 1f);

	public Color m_industryNameColorInfo = new Color(0.15f, 0.1f, 0f, 1f);

	public Color m_campusNameColor = new Color(0.3f, 0.7f, 0.9f, 1f);

	public Color m_campusNameColorInfo = new Color(0.15f, 0.1f, 0f, 1f);

	public Color m_nameShadowColor = new Color(0f, 0f, 0f, 1f);

	public Color m_nameShadowColorInfo = new Color(1f, 1f, 1f, 1f);

	public Material m_areaMaterial;

	public UIFont m_areaNameFont;

	public Shader m_areaNameShader;

	public Shader m_areaIconShader;

	public UITextureAtlas m_areaIconAtlas;

	public EffectInfo m_parkLevelupEffect;

	public EffectInfo m_industryLevelupEffect;

	public EffectInfo m_campusLevelupEffect;

	public EffectInfo m_airportLevelupEffect;

	public AudioInfo m_togaPartyClip;

	public AudioInfo m_graduationClip;

	/// <summary>
	/// Found on the same GameObject in Awake rather than saved with the component; it is null when
	/// no DistrictParkProperties is attached.
	/// </summary>
	[NonSerialized]
	public DistrictParkProperties m_parkProperties;

	private void Awake()
	{
		m_parkProperties = GetComponent<DistrictParkProperties>();
		// ExecuteInEditMode makes Awake run in the editor too, so this check keeps the editor from
		// registering with the manager.
		if (Application.isPlaying)
		{
			// Registration is deferred to the loading queue rather than done inside Awake, so the
			// manager receives this component when the loader runs the action.
			Singleton<LoadingManager>.instance.QueueLoadingAction(InitializeProperties());
		}
	}

	private IEnumerator InitializeProperties()
	{
		Singleton<LoadingManager>.instance.m_loadingProfilerMain.BeginLoading("DistrictProperties");
		Singleton<DistrictManager>.instance.InitializeProperties(this);
		Singleton<LoadingManager>.instance.m_loadingProfilerMain.EndLoading();
		yield return 0;
    }
	private void OnDestroy()
	{
		// Mirrors the guard in Awake so only components registered while playing are unregistered.
		if (Application.isPlaying)
		{
			Singleton<LoadingManager>.instance.m_loadingProfilerMain.BeginLoading("DistrictProperties");
			Singleton<DistrictManager>.instance.DestroyProperties(this);
			Singleton<LoadingManager>.instance.m_loadingProfilerMain.EndLoading();
		}
	}
}
