using System;

/// <summary>
/// Bounds an int, short or byte field that the asset editor lets the player change; typed values
/// are clamped into min..max.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class ValueRangeAttribute : Attribute
{
	public int min;

	public int max;

	public ValueRangeAttribute(int min, int max)
	{
		this.min = min;
		this.max = max;
	}
}
