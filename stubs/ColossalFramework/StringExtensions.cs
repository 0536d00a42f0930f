// Stand-in for the framework's string helpers.
namespace ColossalFramework
{
	public static class StringExtensions
	{
		public static bool IsNullOrWhiteSpace(this string s)
		{
			return string.IsNullOrWhiteSpace(s);
		}
	}
}
