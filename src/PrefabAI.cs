using UnityEngine;

/// <summary>
/// Behaviour component that sits beside a prefab info and does the prefab's simulation work.
/// </summary>
public class PrefabAI : MonoBehaviour
{
	public virtual void InitializeAI()
	{
	}

	public virtual void ReleaseAI()
	{
	}

	/// <summary>
	/// Tooltip pairs (TooltipHelper) shown on the prefab's build button; the base shows none.
	/// </summary>
	public virtual string GetLocalizedTooltip()
	{
		return string.Empty;
	}

	/// <summary>
	/// True for prefabs placed like networks (drawn along a path).
	/// </summary>
	public virtual bool WorksAsNet()
	{
		return false;
	}

	/// <summary>
	/// The milestone that unlocks the prefab; null means always unlocked.
	/// </summary>
	public virtual MilestoneInfo GetUnlockMilestone()
	{
		return null;
	}

	/// <summary>
	/// False when the prefab may not be placed now (a unique building already built).
	/// </summary>
	public virtual bool CanBeBuilt()
	{
		return true;
	}
}
