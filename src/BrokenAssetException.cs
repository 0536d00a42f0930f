using System;

/// <summary>
/// Tells, after a level has loaded, of the custom assets that could not be loaded.
/// </summary>
public class BrokenAssetException : Exception
{
	public BrokenAssetException(string message) : base(message)
	{
	}
}
