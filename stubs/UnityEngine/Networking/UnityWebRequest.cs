// Stand-in for the engine's UnityWebRequest: Send completes at once (see UrlFetch: no network, file:// is read).
using System;

namespace UnityEngine.Networking
{
	public class UnityWebRequest : IDisposable
	{
		readonly string m_Url;

		UnityWebRequest(string url)
		{
			m_Url = url;
		}

		public string error { get; private set; }
		public bool isError => error != null;
		public DownloadHandler downloadHandler { get; private set; }

		public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri);

		public AsyncOperation Send()
		{
			byte[] data = UrlFetch.Fetch(m_Url, out string err);
			error = err;
			downloadHandler = new DownloadHandler(data);
			AsyncOperation op = new AsyncOperation();
			op.Complete();
			return op;
		}

		public void Dispose()
		{
		}
	}
}
