using ColossalFramework.Packaging;

/// <summary>
/// A district style package: the style's name and the names of its buildings.
/// </summary>
public class DistrictStyleMetaData : MetaData
{
	public string name;

	public bool builtin;

	public string[] assets;

	public Package.Asset assetRef;

	public override bool getBuiltin
	{
		get
		{
			return builtin;
		}
	}
}
