using UnityEngine;

/// <summary>
/// The anti-aliasing pass on the main camera. Nothing draws here, so it only keeps whether it
/// is on.
/// </summary>
public class SMAA : MonoBehaviour
{
}
