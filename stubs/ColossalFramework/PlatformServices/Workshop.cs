// Stand-in for the framework's workshop: offline, every query answers at once with no connection.
namespace ColossalFramework.PlatformServices
{
	public class Workshop
	{
		public delegate void UGCDetailsHandler(UGCDetails details, bool ioError);

		public event UGCDetailsHandler eventUGCQueryCompleted;

		public bool IsAvailable()
		{
			return false;
		}

		public void QueryItems()
		{
			UGCDetails details = new UGCDetails
			{
				result = Result.NoConnection,
				publishedFileId = PublishedFileId.invalid,
				creatorID = UserID.invalid
			};
			eventUGCQueryCompleted?.Invoke(details, true);
		}
	}
}
