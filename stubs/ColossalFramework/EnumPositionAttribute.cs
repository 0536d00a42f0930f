// Stand-in for the framework's enum ordering attribute: a member's place (and shown name) in a named ordering.
using System;

namespace ColossalFramework
{
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public class EnumPositionAttribute : Attribute
	{
		public EnumPositionAttribute(int position)
		{
			this.position = position;
		}

		public EnumPositionAttribute(string identifier, string name, int position)
		{
			this.identifier = identifier;
			this.name = name;
			this.position = position;
		}

		public string identifier { get; }

		public string name { get; }

		public int position { get; }
	}
}
