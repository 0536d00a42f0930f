using System;
using System.Collections.Generic;
using ColossalFramework;

/// <summary>
/// The simulation clock and the queue of changes that must run on the simulation step.
/// </summary>
public class SimulationManager : Singleton<SimulationManager>
{
	/// <summary>
	/// Frame of the simulation; one week is 4096 frames.
	/// </summary>
	public uint m_currentFrameIndex;

	/// <summary>
	/// Frame the display refers to, which may lag the simulation.
	/// </summary>
	public uint m_referenceFrameIndex;

	public SimulationMetaData m_metaData;

	public bool SimulationPaused { get; set; }

	private readonly Queue<Action> m_actions = new Queue<Action>();

	/// <summary>
	/// Queues a change to game state; it runs on the next simulation step, never on the caller's
	/// thread.
	/// </summary>
	public void AddAction(Action action)
	{
		if (action == null)
		{
			return;
		}
		lock (m_actions)
		{
			m_actions.Enqueue(action);
		}
	}
}
