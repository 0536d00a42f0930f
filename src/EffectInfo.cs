using UnityEngine;

/// <summary>
/// Base of the visual and sound effects that prefabs share; each kind sets up its resources in
/// InitializeEffect and frees them in ReleaseEffect.
/// </summary>
public class EffectInfo : MonoBehaviour
{
	public virtual void InitializeEffect()
	{
	}

	public virtual void ReleaseEffect()
	{
	}
}
