using ColossalFramework;
using ColossalFramework.UI;
using UnityEngine;

/// <summary>
/// Base of the info view legends. The legend is brought up to date every frame while it is
/// visible; m_Tabstrip is the legend's "Tabstrip" child, when it has one.
/// </summary>
public abstract class InfoViewPanel : ToolsModifierControl
{
	protected UITabstrip m_Tabstrip;

	protected virtual void Start()
	{
		m_Tabstrip = Find<UITabstrip>("Tabstrip");
		if (Singleton<InfoManager>.exists)
		{
			Singleton<InfoManager>.instance.EventInfoModeChanged += OnInfoModeChanged;
		}
	}

	protected virtual void OnDestroy()
	{
		if (Singleton<InfoManager>.exists)
		{
			Singleton<InfoManager>.instance.EventInfoModeChanged -= OnInfoModeChanged;
		}
	}

	protected virtual void Update()
	{
		if (component.isVisible)
		{
			UpdatePanel();
		}
	}

	protected abstract void UpdatePanel();

	protected virtual void OnLevelLoaded(SimulationManager.UpdateMode updateMode)
	{
	}

	protected virtual void OnInfoModeChanged(InfoManager.InfoMode mode, InfoManager.SubInfoMode subMode)
	{
	}

	// A tab is usable once its service is unlocked.
	protected void SetTabUnlockedState(UIButton tab, ItemClass.Service service)
	{
		if (tab != null)
		{
			tab.isEnabled = ToolsModifierControl.IsUnlocked(service);
		}
	}

	// How full a meter reads: the share of the capacity in use, from 0 to 100.
	protected static float GetPercentage(int capacity, int consumption)
	{
		if (capacity <= 0)
		{
			return consumption > 0 ? 100f : 0f;
		}
		return Mathf.Clamp(consumption * 100f / capacity, 0f, 100f);
	}
}
