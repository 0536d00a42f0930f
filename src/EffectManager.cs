using System.Collections.Generic;
using ColossalFramework;
using UnityEngine;

/// <summary>
/// Plays effects (placement dust, level-up sparkles, sounds) that any thread dispatches: they
/// wait in a queue until the next audio frame takes them. The engine here has no audio device,
/// so taking them is where they end. No properties object of its own is read, so the properties
/// slot holds a plain MonoBehaviour.
/// </summary>
public class EffectManager : SimulationManagerBase<EffectManager, MonoBehaviour>, ISimulationManager, IAudibleManager
{
	public struct DispatchedEffect
	{
		public EffectInfo m_effect;

		public InstanceID m_instance;

		public EffectInfo.SpawnArea m_area;

		public Vector3 m_velocity;

		public float m_acceleration;

		public float m_magnitude;

		public AudioGroup m_audioGroup;
	}

	private readonly List<DispatchedEffect> m_dispatched = new List<DispatchedEffect>();

	// The effects the last audio frame took.
	private readonly List<DispatchedEffect> m_played = new List<DispatchedEffect>();

	public void DispatchEffect(EffectInfo effect, InstanceID instance, EffectInfo.SpawnArea area, Vector3 velocity, float acceleration, float magnitude, AudioGroup audioGroup)
	{
		if ((object)effect == null)
		{
			return;
		}
		DispatchedEffect item = default(DispatchedEffect);
		item.m_effect = effect;
		item.m_instance = instance;
		item.m_area = area;
		item.m_velocity = velocity;
		item.m_acceleration = acceleration;
		item.m_magnitude = magnitude;
		item.m_audioGroup = audioGroup;
		lock (m_dispatched)
		{
			m_dispatched.Add(item);
		}
	}

	/// <summary>
	/// Dispatches an effect that belongs to no instance; with avoidMultipleAudio, an effect
	/// already waiting for this frame is not queued again.
	/// </summary>
	public void DispatchEffect(EffectInfo effect, EffectInfo.SpawnArea area, Vector3 velocity, float acceleration, float magnitude, AudioGroup audioGroup, uint layerMask, bool avoidMultipleAudio)
	{
		if ((object)effect == null)
		{
			return;
		}
		if (avoidMultipleAudio)
		{
			lock (m_dispatched)
			{
				for (int i = 0; i < m_dispatched.Count; i++)
				{
					if (m_dispatched[i].m_effect == effect)
					{
						return;
					}
				}
			}
		}
		DispatchEffect(effect, InstanceID.Empty, area, velocity, acceleration, magnitude, audioGroup);
	}

	protected override void PlayAudioImpl(AudioManager.ListenerInfo listenerInfo)
	{
		m_played.Clear();
		lock (m_dispatched)
		{
			m_played.AddRange(m_dispatched);
			m_dispatched.Clear();
		}
	}
}
