// Stand-in for the framework's UGCDetails: what the workshop tells about one item.
using UnityEngine;

namespace ColossalFramework.PlatformServices
{
	public struct UGCDetails
	{
		public Result result;
		public PublishedFileId publishedFileId;
		public string title;
		public string tags;
		public UserID creatorID;
		public uint timeUpdated;
		public uint timeAddedToUserList;
		public float score;
		public Texture2D image;
		public string imageURL;
	}
}
