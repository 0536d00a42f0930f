using ColossalFramework.IO;

/// <summary>
/// A chirp from a citizen whose text is given as it is, not looked up by locale ID.
/// </summary>
public class CustomCitizenMessage : MessageBase
{
	public uint m_senderID;

	public string m_text;

	public CustomCitizenMessage()
	{
	}

	public CustomCitizenMessage(uint senderID, string text)
	{
		m_senderID = senderID;
		m_text = text;
	}

	public override bool IsSimilarMessage(MessageBase other)
	{
		CustomCitizenMessage message = other as CustomCitizenMessage;
		return message != null && message.m_text == m_text;
	}

	public override void Serialize(DataSerializer s)
	{
		s.WriteUInt32(m_senderID);
		s.WriteSharedString(m_text);
	}

	public override void Deserialize(DataSerializer s)
	{
		m_senderID = s.ReadUInt32();
		m_text = s.ReadSharedString();
	}
}
