using System;

/// <summary>
/// Marks a prefab field the asset editor lets the player change, under a display name and group.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class CustomizablePropertyAttribute : Attribute
{
	public string name;

	public string group;

	/// <summary>
	/// Place of the field among the others of its group.
	/// </summary>
	public int order;

	public CustomizablePropertyAttribute(string name)
	{
		this.name = name;
	}

	public CustomizablePropertyAttribute(string name, string group)
	{
		this.name = name;
		this.group = group;
	}

	public CustomizablePropertyAttribute(string name, string group, int order)
	{
		this.name = name;
		this.group = group;
		this.order = order;
	}
}
