using ColossalFramework.IO;

/// <summary>
/// A chirp whose sender is a locale ID rather than a citizen (e.g. the chirper itself); the
/// number picks among the text's variants.
/// </summary>
public class GenericMessage : MessageBase
{
	public string m_senderID;

	public string m_messageID;

	public uint m_variation;

	public GenericMessage()
	{
	}

	public GenericMessage(string senderID, string messageID, uint variation)
	{
		m_senderID = senderID;
		m_messageID = messageID;
		m_variation = variation;
	}

	public override bool IsSimilarMessage(MessageBase other)
	{
		GenericMessage genericMessage = other as GenericMessage;
		if (genericMessage == null)
		{
			return false;
		}
		return genericMessage.m_senderID == m_senderID && genericMessage.m_messageID == m_messageID;
	}

	public override void Serialize(DataSerializer s)
	{
		s.WriteUniqueString(m_senderID);
		s.WriteUniqueString(m_messageID);
		s.WriteUInt32(m_variation);
	}

	public override void Deserialize(DataSerializer s)
	{
		m_senderID = s.ReadUniqueString();
		m_messageID = s.ReadUniqueString();
		m_variation = s.ReadUInt32();
	}
}
