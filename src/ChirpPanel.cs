using System.Collections.Generic;
using ColossalFramework;
using ColossalFramework.Globalization;
using ColossalFramework.UI;
using ICities;

/// <summary>
/// The chirper: shows the chirps MessageManager hands out, newest first, and keeps the last
/// MessageManager.RECENT_MESSAGE_COUNT of them. Its "Message" label shows the newest text.
/// </summary>
public class ChirpPanel : UICustomControl
{
	private static ChirpPanel s_Instance;

	private readonly List<IChirperMessage> m_Messages = new List<IChirperMessage>();

	private UILabel m_Message;

	public static ChirpPanel instance => s_Instance;

	private void Awake()
	{
		s_Instance = this;
		m_Message = Find<UILabel>("Message");
	}

	private void OnEnable()
	{
		Singleton<MessageManager>.instance.m_newMessages += AddMessage;
	}

	private void OnDisable()
	{
		if (Singleton<MessageManager>.exists)
		{
			Singleton<MessageManager>.instance.m_newMessages -= AddMessage;
		}
	}

	private void OnDestroy()
	{
		if (s_Instance == this)
		{
			s_Instance = null;
		}
	}

	public void AddMessage(IChirperMessage message)
	{
		m_Messages.Insert(0, message);
		if (m_Messages.Count > MessageManager.RECENT_MESSAGE_COUNT)
		{
			m_Messages.RemoveAt(m_Messages.Count - 1);
		}
		if (m_Message != null)
		{
			m_Message.text = TextOf(message);
		}
	}

	private static string TextOf(IChirperMessage message)
	{
		if (message is CustomCitizenMessage custom)
		{
			return custom.m_text;
		}
		if (message is CitizenMessage citizen)
		{
			return citizen.m_keyID != null ? Locale.Get(citizen.m_messageID, citizen.m_keyID) : Locale.Get(citizen.m_messageID);
		}
		// A generic chirp's variation picks one of its ID's texts.
		if (message is GenericMessage generic && Locale.Count(generic.m_messageID) != 0)
		{
			return Locale.Get(generic.m_messageID, (int)(generic.m_variation % Locale.Count(generic.m_messageID)));
		}
		return string.Empty;
	}
}
