/// <summary>
/// A rail vehicle: an engine or a car of a train.
/// </summary>
public class TrainAI : VehicleAI
{
}
