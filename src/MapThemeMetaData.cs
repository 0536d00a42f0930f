using ColossalFramework.Packaging;

/// <summary>
/// A map theme package for one environment; mapThemeRef is the name saves and maps refer to it
/// by, and a theme may carry a locale that overrides the game's texts while it is played.
/// </summary>
public class MapThemeMetaData : MetaData
{
	public string name;

	public string environment;

	public string mapThemeRef;

	public Package.Asset localeOverrideRef;

	public override string[] getTags
	{
		get
		{
			return Tags(environment);
		}
	}

	/// <summary>
	/// Points mapThemeRef at the asset the theme was read from, wherever its package now lies.
	/// </summary>
	public void SetSelfRef(Package.Asset asset)
	{
		mapThemeRef = asset != null ? asset.fullName : null;
	}
}
