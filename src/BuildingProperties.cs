using UnityEngine;

/// <summary>
/// The building manager's level settings: the shared effects, the highlight material and the
/// names buildings are given per environment.
/// </summary>
public class BuildingProperties : MonoBehaviour
{
	public EffectInfo m_placementEffect;

	public EffectInfo m_bulldozeEffect;

	public EffectInfo m_levelupEffect;

	public EffectInfo m_fireEffect;

	public EffectInfo m_collapseEffect;

	public EffectInfo m_collapseFloodedEffect;

	public Material m_highlightMaterial;

	public CityNameGroups m_cityNameGroups;
}
