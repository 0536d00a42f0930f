using System;
using System.IO;
using ColossalFramework.IO;
using ColossalFramework.Packaging;

/// <summary>
/// What a map package tells about its map: shown in the new-game list with its natural
/// resources, buildable area and outside connections. Only published maps are offered.
/// </summary>
public class MapMetaData : MetaData
{
	public string mapName;

	public string environment;

	// The theme the map is played with, "package.asset"; null for the environment's own.
	public string mapThemeRef;

	public DateTime timeStamp;

	public bool builtin;

	public bool isPublished;

	public uint oilAmount;

	public uint oreAmount;

	public uint fertileLandAmount;

	public uint forestAmount;

	public uint waterAmount;

	// The largest of the amounts any map may have; the bars show each amount against it.
	public uint maxResourceAmount;

	// Percent of the map that can be built on.
	public int buildableArea;

	public int incomingShipPath;

	public int outgoingShipPath;

	public int incomingTrainTracks;

	public int outgoingTrainTracks;

	public int incomingPlanePath;

	public int outgoingPlanePath;

	public int incomingRoads;

	public int outgoingRoads;

	public Package.Asset assetRef;

	public Package.Asset imageRef;

	public string getEnvironment
	{
		get
		{
			return environment;
		}
	}

	public override DateTime getTimeStamp
	{
		get
		{
			return timeStamp;
		}
	}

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

	/// <summary>
	/// A shipped map read from the game's own content folder; the same map copied elsewhere is a
	/// user's map.
	/// </summary>
	public bool IsBuiltinMap(string packagePath)
	{
		if (!builtin || string.IsNullOrEmpty(packagePath))
		{
			return false;
		}
		string content = Path.GetFullPath(DataLocation.gameContentPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
		return Path.GetFullPath(packagePath).StartsWith(content, StringComparison.Ordinal);
	}
}
