// Stand-in for the framework's enum naming: a member's shown name in a named ordering (EnumPosition).
using System;
using System.Reflection;

namespace ColossalFramework
{
	public static class EnumExtensions
	{
		// With an identifier: the name the member has in that ordering, or null when it isn't in it.
		// Without: its name in the unnamed ordering, else the member's own name.
		public static string Name(this Enum value, string identifier = null)
		{
			FieldInfo field = value.GetType().GetField(value.ToString(), BindingFlags.Public | BindingFlags.Static);
			if (field != null)
			{
				foreach (EnumPositionAttribute attribute in field.GetCustomAttributes(typeof(EnumPositionAttribute), false))
				{
					if (attribute.identifier == identifier)
					{
						return attribute.name ?? field.Name;
					}
				}
			}
			return identifier == null ? value.ToString() : null;
		}

		// True when every bit of flag is set in value.
		public static bool IsFlagSet<T>(this T value, T flag) where T : struct, Enum
		{
			return value.HasFlag(flag);
		}
	}
}
