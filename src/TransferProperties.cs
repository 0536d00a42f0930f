using UnityEngine;

/// <summary>
/// The transfer manager's level settings: one colour per transfer reason, indexed by its number.
/// </summary>
public class TransferProperties : MonoBehaviour
{
	public Color[] m_resourceColors;
}
