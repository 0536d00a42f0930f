using System;
using ColossalFramework.Globalization;
using UnityEngine;

/// <summary>
/// Base of every prefab the game loads (vehicles, events, radio content, milestones...). The
/// collection it is loaded into gives it a data index that saves refer to.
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

	public virtual void InitializePrefab()
	{
	}

	public virtual void DestroyPrefab()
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
	/// Without a localized entry the object name is the title.
	/// </summary>
	public virtual string GetUncheckedLocalizedTitle()
	{
		return base.gameObject.name;
	}

	public virtual GeneratedString GetGeneratedTitle()
	{
		return new GeneratedString.Literal(GetLocalizedTitle());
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
