/// <summary>
/// A team's matches at a stadium; some teams let the player choose their colour.
/// </summary>
public class SportMatchAI : EventAI
{
	public bool m_allowChangeColor;
}
