// Stand-in for the engine's ISerializationCallbackReceiver (JsonUtility calls it around writing and reading).
namespace UnityEngine
{
	public interface ISerializationCallbackReceiver
	{
		void OnBeforeSerialize();

		void OnAfterDeserialize();
	}
}
