// Stand-in for the modding API's IChirperMessage: a message shown by the chirper.
namespace ICities
{
	public interface IChirperMessage
	{
	}
}
