using System;
using UnityEngine;

/// <summary>
/// An asset brought into the asset editor from a template object: ImportDefault makes the
/// working copy (inactive, named after the template), FinalizeImport readies it for editing and
/// saving; Object is the copy.
/// </summary>
public abstract class ImportAsset
{
	protected readonly GameObject m_Template;

	protected GameObject m_Object;

	protected ImportAsset(GameObject template)
	{
		m_Template = template;
	}

	public GameObject Object => m_Object;

	public virtual void ImportDefault()
	{
		if (m_Template == null)
		{
			throw new InvalidOperationException("No template to import from");
		}
		m_Object = UnityEngine.Object.Instantiate(m_Template);
		m_Object.name = m_Template.name;
		m_Object.SetActive(false);
	}

	public abstract void FinalizeImport();
}
