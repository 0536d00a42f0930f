// Stand-in for the framework's SteamTicketRequestHandle: asks the platform for a sign-in ticket; offline it ends at once without one.
namespace ColossalFramework.PlatformServices
{
	public class SteamTicketRequestHandle
	{
		public bool finished { get; private set; }

		public Result result { get; private set; }

		public string ticket { get; private set; }

		public SteamTicketRequestHandle()
		{
			result = Result.NoConnection;
			ticket = null;
			finished = true;
		}
	}
}
