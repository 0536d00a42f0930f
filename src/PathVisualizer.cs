/// <summary>
/// Which kinds of traveller the traffic routes view draws the paths of.
/// </summary>
public class PathVisualizer
{
	public bool PathsVisible;

	public bool showPedestrians = true;

	public bool showCyclists = true;

	public bool showPrivateVehicles = true;

	public bool showPublicTransport = true;

	public bool showTrucks = true;

	public bool showCityServiceVehicles = true;
}
