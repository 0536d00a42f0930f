/// <summary>
/// Same shape as the release callback: one building id in.
/// </summary>
public delegate void BuildingRelocatedHandler(ushort building);
