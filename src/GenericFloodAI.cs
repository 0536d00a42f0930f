/// <summary>
/// A flood that buildings under water start (and join) where no other flood is; it never starts
/// on its own.
/// </summary>
public class GenericFloodAI : FloodBaseAI
{
	public override bool CanSelfTrigger()
	{
		return false;
	}
}
