/// <summary>
/// A map theme package; mapThemeRef is the name saves and maps refer to it by.
/// </summary>
public class MapThemeMetaData : MetaData
{
	public string name;

	public string mapThemeRef;
}
