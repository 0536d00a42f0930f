using ColossalFramework.Packaging;

/// <summary>
/// What a scenario package tells about its map and goals, shown in the new-scenario panel.
/// Conditions are GeneratedString arrays serialized to bytes.
/// </summary>
public class ScenarioMetaData : MetaData
{
	public string scenarioName;

	public string scenarioDescription;

	public string cityName;

	public string environment;

	public string mapThemeRef;

	public bool builtin;

	public bool isPublished;

	public bool invertTraffic;

	public uint oilAmount;

	public uint oreAmount;

	public uint fertileLandAmount;

	public uint forestAmount;

	public uint waterAmount;

	public uint maxResourceAmount;

	public int buildableArea;

	public int incomingShipPath;

	public int outgoingShipPath;

	public int incomingTrainTracks;

	public int outgoingTrainTracks;

	public int incomingPlanePath;

	public int outgoingPlanePath;

	public int incomingRoads;

	public int outgoingRoads;

	public byte[] winConditions;

	public byte[] losingConditions;

	public Package.Asset assetRef;

	public Package.Asset imageRef;

	public override string[] getTags
	{
		get
		{
			return Tags(environment);
		}
	}

	public override bool getBuiltin
	{
		get
		{
			return builtin;
		}
	}
}
