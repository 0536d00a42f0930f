/// <summary>
/// Base of the floods: water rising over buildings and roads.
/// </summary>
public class FloodBaseAI : DisasterAI
{
}
