// Stand-in for the framework's Friend: another platform user; offline, no name is known.
namespace ColossalFramework.PlatformServices
{
	public struct Friend
	{
		private readonly UserID m_Id;

		public Friend(UserID id)
		{
			m_Id = id;
		}

		public string personaName
		{
			get { return string.Empty; }
		}
	}
}
