// Stand-in for the framework's SteamController: the game controller's inputs; offline, no controller is present.
namespace ColossalFramework.Steamworks
{
	public class SteamController
	{
		public enum DigitalInput
		{
		}

		public enum AnalogInput
		{
		}

		protected SteamController()
		{
		}

		public static bool hasController
		{
			get { return false; }
		}
	}
}
