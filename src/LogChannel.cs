using System;

/// <summary>
/// The game's log channels (CODebugBase filters by them).
/// </summary>
[Flags]
public enum LogChannel
{
	None = 0,
	Core = 1
}
