// Stand-in for the framework's platform enums: call results, persona changes and overlay choices.
using System;

namespace ColossalFramework.PlatformServices
{
	public enum Result
	{
		OK = 1,
		NoConnection = 3
	}

	[Flags]
	public enum PersonaChange
	{
		None = 0,
		Name = 1
	}

	public enum GameOverlayDialog
	{
		Store,
		Mods
	}

	public enum OverlayToStoreFlag
	{
		None,
		AddToCartAndShow
	}
}
