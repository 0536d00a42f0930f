using System;
using ColossalFramework.UI;
using UnityEngine;

/// <summary>
/// Base of every prefab the game loads (buildings, nets, vehicles, events, radio content,
/// milestones...). The collection it is loaded into gives it a data index that saves refer to.
/// </summary>
public class PrefabInfo : MonoBehaviour
{
	/// <summary>
	/// Index in PrefabCollection; -1 until the prefab is loaded into one.
	/// </summary>
	[NonSerialized]
	public int m_prefabDataIndex = -1;

	[NonSerialized]
	public bool m_prefabInitialized;

	/// <summary>
	/// Set on prefabs loaded from a player's asset package rather than from the game's own scenes.
	/// </summary>
	[NonSerialized]
	public bool m_isCustomContent;

	/// <summary>
	/// Render layer the prefab's meshes draw in (a bit of the camera's layer mask).
	/// </summary>
	public int m_prefabDataLayer;

	/// <summary>
	/// Sprite of the build button in m_Atlas; "Hovered", "Pressed", "Focused" and "Disabled"
	/// variants carry the same name with that suffix.
	/// </summary>
	public string m_Thumbnail;

	public UITextureAtlas m_Atlas;

	public string m_InfoTooltipThumbnail;

	public UITextureAtlas m_InfoTooltipAtlas;

	/// <summary>
	/// Badge sprite on the build button (empty for none); state suffixes as for m_Thumbnail.
	/// </summary>
	public string m_Badge;

	public UITextureAtlas m_BadgeAtlas;

	/// <summary>
	/// Order of the build buttons within a panel; lower first.
	/// </summary>
	public int m_UIPriority;

	public SteamHelper.ExpansionBitMask m_requiredExpansion;

	public SteamHelper.ModderPackBitMask m_requiredModderPack;

	/// <summary>
	/// Name of the build-panel group the prefab is listed under; empty for the panel's default.
	/// </summary>
	public string category { get; set; }

	public virtual void InitializePrefab()
	{
	}

	public virtual void DestroyPrefab()
	{
	}

	/// <summary>
	/// Resolves what the prefab refers to once every collection is loaded; the base refers to
	/// nothing.
	/// </summary>
	public virtual void CheckReferences()
	{
	}

	public virtual void RefreshLevelOfDetail()
	{
	}

	/// <summary>
	/// Called on an editor copy before it is changed; the base holds nothing shared to copy.
	/// </summary>
	public virtual void EditorInstantiateProperties()
	{
	}

	public virtual string GetLocalizedTitle()
	{
		return GetUncheckedLocalizedTitle();
	}

	/// <summary>
	/// Without a localized entry the object name is the title; kinds with a locale id override.
	/// </summary>
	public virtual string GetUncheckedLocalizedTitle()
	{
		return base.gameObject.name;
	}

	public virtual GeneratedString GetGeneratedTitle()
	{
		return new GeneratedString.Literal(GetLocalizedTitle());
	}

	/// <summary>
	/// Tooltip pairs of the build button: the AI's, or none without one.
	/// </summary>
	public virtual string GetLocalizedTooltip()
	{
		PrefabAI ai = GetAI();
		return (ai != null) ? ai.GetLocalizedTooltip() : string.Empty;
	}

	public virtual MilestoneInfo GetUnlockMilestone()
	{
		PrefabAI ai = GetAI();
		return (ai != null) ? ai.GetUnlockMilestone() : null;
	}

	public virtual bool CanBeBuilt()
	{
		PrefabAI ai = GetAI();
		return ai == null || ai.CanBeBuilt();
	}

	/// <summary>
	/// Cost of placing one, in cents; prefabs that cost something override this.
	/// </summary>
	public virtual int GetConstructionCost()
	{
		return 0;
	}

	/// <summary>
	/// Footprint in cells (8 units each); the base has none.
	/// </summary>
	public virtual int GetWidth()
	{
		return 0;
	}

	public virtual int GetLength()
	{
		return 0;
	}

	public virtual ItemClass.Service GetService()
	{
		return ItemClass.Service.None;
	}

	public virtual ItemClass.SubService GetSubService()
	{
		return ItemClass.SubService.None;
	}

	public virtual ItemClass.Level GetClassLevel()
	{
		return ItemClass.Level.None;
	}

	public virtual PrefabAI GetAI()
	{
		return null;
	}

	/// <summary>
	/// Draws the prefab as a preview (asset editor, thumbnails); the base has no mesh to draw.
	/// </summary>
	public virtual void RenderMesh(RenderManager.CameraInfo cameraInfo)
	{
	}
}
