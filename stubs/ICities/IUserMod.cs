// Stand-in for the modding API's IUserMod: what a mod tells about itself.
namespace ICities
{
	public interface IUserMod
	{
		string Name { get; }

		string Description { get; }
	}
}
