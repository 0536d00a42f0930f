// Stand-in for the framework's LocaleAttribute: tags a LocaleID field with the category of its text.
using System;

namespace ColossalFramework.Globalization
{
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public class LocaleAttribute : Attribute
	{
		public string category;

		public LocaleAttribute(string category)
		{
			this.category = category;
		}
	}
}
