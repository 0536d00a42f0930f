// Stand-in for the engine's Scene: the name of a loaded scene.
namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		readonly string m_Name;

		internal Scene(string name)
		{
			m_Name = name;
		}

		public string name => m_Name ?? string.Empty;
	}
}
