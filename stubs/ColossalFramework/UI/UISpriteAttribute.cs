// Stand-in for the UI toolkit's sprite attribute: marks a string field as a sprite name of the atlas in the named field.
using System;

namespace ColossalFramework.UI
{
	[AttributeUsage(AttributeTargets.Field)]
	public class UISpriteAttribute : Attribute
	{
		public UISpriteAttribute(string atlas)
		{
			this.atlas = atlas;
		}

		public string atlas { get; private set; }
	}
}
