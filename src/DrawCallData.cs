/// <summary>
/// Draw calls a renderable manager made in the current frame, by kind.
/// </summary>
public class DrawCallData
{
	public int m_defaultCalls;

	public int m_lodCalls;

	public int m_batchedCalls;

	public int m_overlayCalls;
}
