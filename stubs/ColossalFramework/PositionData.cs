// Stand-in for the framework's entry of an ordered enum list.
namespace ColossalFramework
{
	public struct PositionData<T>
	{
		public T enumValue;

		public string enumName;
	}
}
