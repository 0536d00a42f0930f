// Stand-in for the framework's UserID: a platform user's id.
using System;

namespace ColossalFramework.PlatformServices
{
	public struct UserID : IEquatable<UserID>
	{
		public static readonly UserID invalid = new UserID(0uL);

		private readonly ulong m_Id;

		public UserID(ulong id)
		{
			m_Id = id;
		}

		public bool Equals(UserID other)
		{
			return m_Id == other.m_Id;
		}

		public override bool Equals(object obj)
		{
			return obj is UserID && Equals((UserID)obj);
		}

		public override int GetHashCode()
		{
			return m_Id.GetHashCode();
		}

		public override string ToString()
		{
			return m_Id.ToString();
		}

		public static bool operator ==(UserID a, UserID b)
		{
			return a.m_Id == b.m_Id;
		}

		public static bool operator !=(UserID a, UserID b)
		{
			return a.m_Id != b.m_Id;
		}
	}
}
