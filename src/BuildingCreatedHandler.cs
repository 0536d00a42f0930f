/// <summary>
/// Callback type that takes one building index as a ushort and returns nothing.
/// </summary>
public delegate void BuildingCreatedHandler(ushort building);
