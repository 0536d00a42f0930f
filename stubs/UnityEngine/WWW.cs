// Stand-in for the engine's WWW: the fetch is done when it is created (see UrlFetch).
namespace UnityEngine
{
	public class WWW
	{
		readonly byte[] m_Bytes;
		readonly string m_Error;

		public WWW(string url)
		{
			m_Bytes = UrlFetch.Fetch(url, out m_Error);
		}

		public bool isDone => true;

		// Replaces the texture's size and pixels with the fetched image; a failed fetch or unreadable image leaves it unchanged.
		public void LoadImageIntoTexture(Texture2D texture)
		{
			if (m_Error == null && (object)texture != null)
			{
				texture.LoadImage(m_Bytes);
			}
		}
	}
}
