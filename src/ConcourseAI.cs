/// <summary>
/// An airport's concourse: a walkway net inside an airport area whose upkeep the airport pays.
/// </summary>
public class ConcourseAI : PlayerNetAI
{
}
