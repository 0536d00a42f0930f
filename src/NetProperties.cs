using ColossalFramework.UI;
using UnityEngine;

/// <summary>
/// The level's net settings object: the font road names are drawn with and the effects played
/// when a road is placed or bulldozed.
/// </summary>
public class NetProperties : MonoBehaviour
{
	public UIFont m_nameFont;

	public EffectInfo m_placementEffect;

	public EffectInfo m_bulldozeEffect;
}
