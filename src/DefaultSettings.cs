using ColossalFramework;
using UnityEngine;

/// <summary>
/// Values the settings take before the player changes them.
/// </summary>
public static class DefaultSettings
{
	/// <summary>
	/// Ctrl+Shift+D toggles the debug output panel.
	/// </summary>
	public static readonly int debugOuput = SavedInputKey.Encode(KeyCode.D, true, true, false);
}
