// Stand-in for the engine's DownloadHandler: the fetched bytes.
using System.Text;

namespace UnityEngine.Networking
{
	public class DownloadHandler
	{
		readonly byte[] m_Data;

		internal DownloadHandler(byte[] data)
		{
			m_Data = data ?? new byte[0];
		}

		public string text => Encoding.UTF8.GetString(m_Data);
	}
}
