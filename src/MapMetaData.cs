/// <summary>
/// What a map package tells about its map.
/// </summary>
public class MapMetaData : MetaData
{
}
