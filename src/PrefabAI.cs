using UnityEngine;

/// <summary>
/// Behaviour component that sits beside a prefab info and does the prefab's simulation work.
/// </summary>
public class PrefabAI : MonoBehaviour
{
	public virtual void InitializeAI()
	{
	}

	public virtual void ReleaseAI()
	{
	}
}
