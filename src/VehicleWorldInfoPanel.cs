/// <summary>
/// Info panel of a vehicle, moving or parked.
/// </summary>
public class VehicleWorldInfoPanel : WorldInfoPanel
{
}
