using UnityEngine;

/// <summary>
/// A mouse cursor that a tool shows while it is active (ToolBase.ToolCursor); set up in the
/// scene beside the tools.
/// </summary>
public class CursorInfo : ScriptableObject
{
}
