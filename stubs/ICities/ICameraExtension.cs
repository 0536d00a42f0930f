// Stand-in for the modding API's ICameraExtension: the interface a mod's camera script implements.
namespace ICities
{
	public interface ICameraExtension
	{
	}
}
