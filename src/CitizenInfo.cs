using System;
using UnityEngine;

/// <summary>
/// Prefab of a kind of person or animal: its class, who it looks like (gender, culture, age) and
/// the AI component beside it.
/// </summary>
public class CitizenInfo : PrefabInfo
{
	public ItemClass m_class;

	public ItemClass.Availability m_availableIn = ItemClass.Availability.All;

	public Citizen.Gender m_gender;

	public Citizen.SubCulture m_subCulture;

	public Citizen.AgePhase m_agePhase;

	// The low detail model shown far away; a custom asset loads with it hidden.
	public GameObject m_lodObject;

	[NonSerialized]
	public CitizenAI m_citizenAI;

	/// <summary>
	/// Picks up the AI component beside the info, once.
	/// </summary>
	public override void InitializePrefab()
	{
		base.InitializePrefab();
		if (m_citizenAI == null)
		{
			m_citizenAI = GetComponent<CitizenAI>();
			if (m_citizenAI != null)
			{
				m_citizenAI.m_info = this;
				m_citizenAI.InitializeAI();
			}
		}
	}

	/// <summary>
	/// A custom citizen takes what it lacks (its class, its AI) from the loaded citizen it was
	/// made from (the metadata's template); false when that template is not loaded.
	/// </summary>
	public bool InitializeCustomPrefab(CustomAssetMetaData metaData)
	{
		if (GetComponent<CitizenAI>() != null && m_class != null)
		{
			return true;
		}
		CitizenInfo template = (metaData != null && !string.IsNullOrEmpty(metaData.templateName)) ? PrefabCollection<CitizenInfo>.FindLoaded(metaData.templateName) : null;
		if (template == null)
		{
			return false;
		}
		if (m_class == null)
		{
			m_class = template.m_class;
		}
		if (GetComponent<CitizenAI>() == null)
		{
			CitizenAI templateAI = template.GetComponent<CitizenAI>();
			if (templateAI == null)
			{
				return false;
			}
			base.gameObject.AddComponent(templateAI.GetType());
		}
		return true;
	}

	public override PrefabAI GetAI()
	{
		return m_citizenAI;
	}

	public override ItemClass.Service GetService()
	{
		return (m_class != null) ? m_class.m_service : ItemClass.Service.None;
	}

	public override ItemClass.SubService GetSubService()
	{
		return (m_class != null) ? m_class.m_subService : ItemClass.SubService.None;
	}

	public override ItemClass.Level GetClassLevel()
	{
		return (m_class != null) ? m_class.m_level : ItemClass.Level.None;
	}
}
