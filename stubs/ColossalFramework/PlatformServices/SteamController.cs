// Stand-in for the framework's SteamController as seen from the platform services (the same type as Steamworks.SteamController).
namespace ColossalFramework.PlatformServices
{
	public class SteamController : ColossalFramework.Steamworks.SteamController
	{
		private SteamController()
		{
		}
	}
}
