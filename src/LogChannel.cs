using System;

/// <summary>
/// The game's log channels (CODebugBase filters by them).
/// </summary>
[Flags]
public enum LogChannel
{
	None = 0,
	Core = 1,
	Serialization = 2,
	Modding = 4,
	HTTP = 8,
	CommandLine = 16
}
