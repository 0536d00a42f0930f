using System.Reflection;
using System.Threading;
using ColossalFramework;
using UnityEngine;
using Xunit;

// For a test that steps the managers itself: the running game's simulation thread ticks no more
// (its manager hands it no ticks) and the tick it was running has finished; actions still run.
public sealed class HeldSimulation : System.IDisposable
{
	private static readonly FieldInfo kPendingTicks = typeof(SimulationManager).GetField("m_pendingTicks", BindingFlags.Instance | BindingFlags.NonPublic);

	private readonly SimulationManager m_simulation = Singleton<SimulationManager>.instance;

	public HeldSimulation()
	{
		// A last tick the thread takes without stepping: once taken, the one before it has run.
		LoadingManager loading = Singleton<LoadingManager>.instance;
		bool loaded = loading.m_simulationDataLoaded;
		loading.m_simulationDataLoaded = false;
		EngineLoop.RunFrame(0.02f);
		loading.m_simulationDataLoaded = loaded;
		m_simulation.enabled = false;
		Assert.True(SpinWait.SpinUntil(() => (int)kPendingTicks.GetValue(m_simulation) == 0, 10000));
	}

	public void Dispose()
	{
		// A manager the test itself made may be gone already.
		if (m_simulation != null)
		{
			m_simulation.enabled = true;
		}
	}
}
