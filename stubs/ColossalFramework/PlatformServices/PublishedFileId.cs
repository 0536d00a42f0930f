// Stand-in for the framework's PublishedFileId: a workshop item's id.
using System;

namespace ColossalFramework.PlatformServices
{
	public struct PublishedFileId : IEquatable<PublishedFileId>
	{
		public static readonly PublishedFileId invalid = new PublishedFileId(ulong.MaxValue);

		private readonly ulong m_Id;

		public PublishedFileId(ulong id)
		{
			m_Id = id;
		}

		public ulong AsUInt64
		{
			get { return m_Id; }
		}

		public bool Equals(PublishedFileId other)
		{
			return m_Id == other.m_Id;
		}

		public override bool Equals(object obj)
		{
			return obj is PublishedFileId && Equals((PublishedFileId)obj);
		}

		public override int GetHashCode()
		{
			return m_Id.GetHashCode();
		}

		public override string ToString()
		{
			return m_Id.ToString();
		}

		public static bool operator ==(PublishedFileId a, PublishedFileId b)
		{
			return a.m_Id == b.m_Id;
		}

		public static bool operator !=(PublishedFileId a, PublishedFileId b)
		{
			return a.m_Id != b.m_Id;
		}
	}
}
