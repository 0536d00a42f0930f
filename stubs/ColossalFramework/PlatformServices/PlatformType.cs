// Stand-in for the framework's PlatformType: the store platforms the game can run on.
namespace ColossalFramework.PlatformServices
{
	public enum PlatformType
	{
		Standalone,
		Steam,
		Rail,
		QQGame,
		Origin
	}
}
