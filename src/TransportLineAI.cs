/// <summary>
/// The AI of the segments of public transport and tour lines (the legs between stops); the
/// kinds of line refine its steps.
/// </summary>
public class TransportLineAI : NetAI
{
}
