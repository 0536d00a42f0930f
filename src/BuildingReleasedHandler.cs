/// <summary>
/// Callback that takes the ushort id of a single building.
/// </summary>
public delegate void BuildingReleasedHandler(ushort building);
