// Stand-in for the framework's serialisable object contract.
namespace ColossalFramework.IO
{
	public interface IDataContainer
	{
		void Serialize(DataSerializer s);

		void Deserialize(DataSerializer s);

		// Runs once the whole stream has been read, so references between objects can be fixed up.
		void AfterDeserialize(DataSerializer s);
	}
}
