/*
 * A chirp message recording who sent it, which investment it concerns and whether that
 * investment's value grew or fell; it saves these three fields in that order and reads them back
 * in the same order.
 */
using ColossalFramework.IO;

/// <summary>
/// A resident's chirp about an investment's value going up or down.
/// </summary>
public class InvestmentMessage : MessageBase
{
	public enum Type
	{
		Growth,
		Falling
	}

	public uint m_senderID;

	public byte m_investmentID;

	public Type m_type;

	public InvestmentMessage()
	{
	}

	public InvestmentMessage(uint senderID, byte investmentID, Type type)
	{
		m_senderID = senderID;
		m_investmentID = investmentID;
		m_type = type;
	}

	public override bool IsSimilarMessage(MessageBase other)
	{
		InvestmentMessage investmentMessage = other as InvestmentMessage;
		if (investmentMessage == null)
		{
			return false;
		}
		// The sender is left out, so two residents chirping about the same change to the same
		// investment count as similar.
		return investmentMessage.m_investmentID == m_investmentID && investmentMessage.m_type == m_type;
	}

	public override void Serialize(DataSerializer s)
	{
		s.WriteUInt32(m_senderID);
		s.WriteUInt8(m_investmentID);
		s.WriteUInt8((uint)m_type);
	}

	public override void Deserialize(DataSerializer s)
	{
		m_senderID = s.ReadUInt32();
		m_investmentID = (byte)s.ReadUInt8();
		m_type = (Type)s.ReadUInt8();
	}
}
