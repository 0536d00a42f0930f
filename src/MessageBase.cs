using ColossalFramework.IO;
using ICities;

/// <summary>
/// A chirp: queued by MessageManager, shown once and kept among the recent messages, saved with
/// the city.
/// </summary>
public class MessageBase : IChirperMessage, IDataContainer
{
	/// <summary>
	/// Similar messages are not shown twice in a row; by default only the same object is similar.
	/// </summary>
	public virtual bool IsSimilarMessage(MessageBase other)
	{
		return other == this;
	}

	public virtual void Serialize(DataSerializer s)
	{
	}

	public virtual void Deserialize(DataSerializer s)
	{
	}

	public virtual void AfterDeserialize(DataSerializer s)
	{
	}
}
