/// <summary>
/// Base of what a package stores beside a save, map, asset or theme to describe it in lists.
/// </summary>
public class MetaData
{
}
