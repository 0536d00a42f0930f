using ColossalFramework.IO;

/// <summary>
/// A chirp from a citizen: the locale ID of the text, an optional key into it, and an optional
/// tag that names what the chirp is about.
/// </summary>
public class CitizenMessage : MessageBase
{
	public uint m_senderID;

	public string m_messageID;

	public string m_keyID;

	public string m_tag;

	public CitizenMessage()
	{
	}

	public CitizenMessage(uint senderID, string messageID, string keyID, string tag)
	{
		m_senderID = senderID;
		m_messageID = messageID;
		m_keyID = keyID;
		m_tag = tag;
	}

	/// <summary>
	/// The same text (ID and key) counts as similar whoever sends it.
	/// </summary>
	public override bool IsSimilarMessage(MessageBase other)
	{
		CitizenMessage citizenMessage = other as CitizenMessage;
		if (citizenMessage == null)
		{
			return false;
		}
		return citizenMessage.m_messageID == m_messageID && citizenMessage.m_keyID == m_keyID;
	}

	public override void Serialize(DataSerializer s)
	{
		s.WriteUInt32(m_senderID);
		s.WriteUniqueString(m_messageID);
		s.WriteUniqueString(m_keyID);
		s.WriteUniqueString(m_tag);
	}

	public override void Deserialize(DataSerializer s)
	{
		m_senderID = s.ReadUInt32();
		m_messageID = s.ReadUniqueString();
		m_keyID = s.ReadUniqueString();
		m_tag = s.ReadUniqueString();
	}
}
