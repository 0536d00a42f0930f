/// <summary>
/// A tram or a tram trailer, driven on tram tracks.
/// </summary>
public class TramAI : VehicleAI
{
}
