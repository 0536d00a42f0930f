/*
 * Holds the tree shader and effects set on the level and hands them to TreeManager. Awake queues a
 * loading action that registers them through InitializeProperties, and OnDestroy withdraws them
 * with DestroyProperties. Both calls are timed under the same profiler label, and both are skipped
 * outside play mode.
 */
using ColossalFramework;
using ColossalFramework.Globalization;
using ColossalFramework.Packaging;
using ColossalFramework.Plugins;
using ColossalFramework.Steamworks;
using ColossalFramework.Math;
using ColossalFramework.Threading;
using ColossalFramework.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using System.Threading;
using UnityEngine;

/// <summary>
/// With ExecuteInEditMode, Awake and OnDestroy also run in the editor, which is why each checks
/// Application.isPlaying.
/// </summary>
[ExecuteInEditMode]
public class TreeProperties : MonoBehaviour
{
	public Shader m_renderShader;

	public EffectInfo m_placementEffect;

	public EffectInfo m_bulldozeEffect;

	public EffectInfo m_fireEffect;

	private void Awake()
	{
		if (Application.isPlaying)
		{
			// Queued rather than run at once, so TreeManager receives the properties only when
			// LoadingManager runs its queued actions.
			Singleton<LoadingManager>.instance.QueueLoadingAction(this.InitializeProperties());
		}
	}

	private IEnumerator InitializeProperties()
	{
		Singleton<LoadingManager>.instance.m_loadingProfilerMain.BeginLoading("TreeProperties");
		Singleton<TreeManager>.instance.InitializeProperties(this);
		Singleton<LoadingManager>.instance.m_loadingProfilerMain.EndLoading();
		yield return 0;
		yield break;
	}

	private void OnDestroy()
	{
		if (Application.isPlaying)
		{
			Singleton<LoadingManager>.instance.m_loadingProfilerMain.BeginLoading("TreeProperties");
			Singleton<TreeManager>.instance.DestroyProperties(this);
			Singleton<LoadingManager>.instance.m_loadingProfilerMain.EndLoading();
		}
	}
}
