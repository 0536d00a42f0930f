// Stand-in for the framework's Package.AssetType: an asset's kind as a number; the game adds its own kinds.
using System;

namespace ColossalFramework.Packaging
{
	public partial class Package
	{
		public struct AssetType : IEquatable<AssetType>
		{
			public static readonly AssetType Data = new AssetType(1);

			public static readonly AssetType Texture = new AssetType(3);

			private readonly int m_Value;

			private AssetType(int value)
			{
				m_Value = value;
			}

			public static implicit operator AssetType(int value)
			{
				return new AssetType(value);
			}

			public static implicit operator int(AssetType type)
			{
				return type.m_Value;
			}

			public bool Equals(AssetType other)
			{
				return m_Value == other.m_Value;
			}

			public override bool Equals(object obj)
			{
				return obj is AssetType && Equals((AssetType)obj);
			}

			public override int GetHashCode()
			{
				return m_Value;
			}

			public override string ToString()
			{
				return m_Value.ToString();
			}

			public static bool operator ==(AssetType a, AssetType b)
			{
				return a.m_Value == b.m_Value;
			}

			public static bool operator !=(AssetType a, AssetType b)
			{
				return a.m_Value != b.m_Value;
			}
		}
	}
}
