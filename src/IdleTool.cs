/// <summary>
/// The tool that does nothing: chosen while a panel covers the city, so no other tool acts.
/// </summary>
public class IdleTool : ToolBase
{
}
