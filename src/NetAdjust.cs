/// <summary>
/// The junction adjusting view: whether the lane paths are shown.
/// </summary>
public class NetAdjust
{
	public bool PathVisible;
}
