using ColossalFramework;
using UnityEngine;

/// <summary>
/// The level's chirper settings (MessageManager's properties).
/// </summary>
public class MessageController : MonoBehaviour
{
	/// <summary>
	/// Seconds after a chirp is shown before the next may show.
	/// </summary>
	public float m_messageNextTimeout = 5f;

	private void Awake()
	{
		Singleton<MessageManager>.instance.InitializeProperties(this);
	}

	private void OnDestroy()
	{
		if (Singleton<MessageManager>.exists)
		{
			Singleton<MessageManager>.instance.DestroyProperties(this);
		}
	}
}
