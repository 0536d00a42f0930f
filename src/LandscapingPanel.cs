/// <summary>
/// The landscaping page of the landscaping group. Its terrain tool buttons carry a
/// LandscapingInfo, whose dirt price the scroll panel checks against the money left.
/// </summary>
public sealed class LandscapingPanel : GeneratedScrollPanel
{
	public class LandscapingInfo
	{
		public int m_DirtPrice;
	}

	public override ItemClass.Service service
	{
		get
		{
			return ItemClass.Service.Beautification;
		}
	}
}
