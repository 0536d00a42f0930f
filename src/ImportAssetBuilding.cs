using System;
using UnityEngine;

/// <summary>
/// Imports a building (or another prefab) from a template: the copy keeps the template's info
/// and becomes custom content.
/// </summary>
public class ImportAssetBuilding : ImportAsset
{
	public ImportAssetBuilding(GameObject template) : base(template)
	{
	}

	public override void FinalizeImport()
	{
		if (m_Object == null)
		{
			throw new InvalidOperationException("ImportDefault must run before FinalizeImport");
		}
		PrefabInfo info = m_Object.GetComponent<PrefabInfo>();
		if (info == null)
		{
			throw new InvalidOperationException(m_Object.name + " holds no prefab info");
		}
		info.m_isCustomContent = true;
	}
}
