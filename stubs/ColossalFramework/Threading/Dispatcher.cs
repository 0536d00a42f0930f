// Stand-in for the framework's main-thread dispatcher: queued actions run when the engine loop updates its pump.
using UnityEngine;

namespace ColossalFramework.Threading
{
	public class Dispatcher : DispatcherBase
	{
		internal void ProcessPending()
		{
			ProcessTasks();
		}
	}

	// The component the engine loop updates; it empties the main-thread queue each frame.
	internal class DispatcherPump : MonoBehaviour
	{
		internal Dispatcher m_dispatcher;

		private void Update()
		{
			m_dispatcher?.ProcessPending();
		}

		private void LateUpdate()
		{
			m_dispatcher?.ProcessPending();
		}
	}
}
