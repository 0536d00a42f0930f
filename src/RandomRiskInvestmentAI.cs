/*
 * Adds a random walk on top of a subclass's simulated price. Each calculation picks the next
 * market state by weighted chance from the current state's table. It then moves a stored
 * percentage influence by a random step from that state's range, applies the influence to the
 * price and clamps the price to the allowed range. State and influence are kept on the Investment
 * data between calls; creating or resetting an investment sets them to Stable and 0.
 */
using System;
using System.Collections.Generic;
using ColossalFramework;
using UnityEngine;

public abstract class RandomRiskInvestmentAI : InvestmentAI
{
	[Flags]
	public enum State
	{
		Stable = 0,
		SlowRising = 1,
		MediumRising = 2,
		FastRising = 4,
		SlowFalling = 8,
		MediumFalling = 0x10,
		FastFalling = 0x20,
		/// <summary>
		/// Composite masks: Rising covers the three rising speeds and Falling covers the three
		/// falling ones.
		/// </summary>
		Rising = 7,
		Falling = 0x38,
		Slow = 9,
		Medium = 0x12,
		Fast = 0x24
	}

	[Serializable]
	public struct StateData
	{
		public State m_state;

		public StateProbability[] m_stateProbabilities;

		public float m_minInfluenceDelta;

		public float m_maxInfluenceDelta;
	}

	[Serializable]
	public struct StateProbability
	{
		public State m_state;

		public int m_probability;
	}

	public float m_minRandomInfluence;

	public float m_maxRandomInfluence;

	public float m_minPossibleValue;

	public float m_maxPossibleValue;

	public StateData[] m_stateData;

	/// <summary>
	/// Built from m_stateData in InitializePrefab. Every state that can be reached, Stable
	/// included, needs an entry, because the indexer throws on a missing key.
	/// </summary>
	private Dictionary<State, StateData> m_stateDic;

	protected abstract float CalculateSimulationValue(byte investmentID, ref Investment data);

	public override void InitializePrefab()
	{
		base.InitializePrefab();
		m_stateDic = new Dictionary<State, StateData>();
		StateData[] stateData = m_stateData;
		for (int i = 0; i < stateData.Length; i++)
		{
			StateData value = stateData[i];
			m_stateDic[value.m_state] = value;
		}
	}

	public override void CreateInvestment(byte investmentID, ref Investment data)
	{
		data.m_randomInfluence = 0f;
		data.m_currentState = State.Stable;
		base.CreateInvestment(investmentID, ref data);
	}

	public override void ResetInvestment(byte investmentID, ref Investment data)
	{
		data.m_randomInfluence = 0f;
		data.m_currentState = State.Stable;
		base.ResetInvestment(investmentID, ref data);
	}

	protected override float CalculateValue(byte investmentID, ref Investment data)
	{
		float value = CalculateSimulationValue(investmentID, ref data);
		value = RandomizeValue(value, ref data);
		value = Mathf.Clamp(value, m_minPossibleValue, m_maxPossibleValue);
		return value;
	}

	private float RandomizeValue(float value, ref Investment data)
	{
		State currentState = data.m_currentState;
		StateProbability[] stateProbabilities = m_stateDic[currentState].m_stateProbabilities;
		State state = State.Stable;
		int num = 0;
		for (int i = 0; i < stateProbabilities.Length; i++)
		{
			num += stateProbabilities[i].m_probability;
		}
		if (num != 0)
		{
			// Weighted pick: with weights 50, 30, 20 and a draw of 60, the loop walks down from
			// the last entry while the draw is below the running total. It stops on the second
			// entry, whose range is 50 to 79.
			int num2 = SimulationManager.instance.m_randomizer.Int32((uint)num);
			for (int num3 = stateProbabilities.Length - 1; num3 >= 0; num3--)
			{
				if (num2 < num)
				{
					state = stateProbabilities[num3].m_state;
					num -= stateProbabilities[num3].m_probability;
					continue;
				}
				break;
			}
		}
		float num4 = data.m_randomInfluence;
		float num5 = RandomizeValue(value, num4);
		// If the old influence already pushes the price to a bound, the state turns around at slow
		// speed.
		if ((state & State.Rising) != 0 && num5 >= m_maxPossibleValue)
		{
			state = State.SlowFalling;
		}
		else if ((state & State.Falling) != 0 && num5 <= m_minPossibleValue)
		{
			state = State.SlowRising;
		}
		StateData stateData = m_stateDic[state];
		// Random step within the state's delta range at 0.001 resolution. A range of -0.5 to 1.5
		// gives a draw below 2000, times 0.001, minus 0.5.
		float num6 = (float)SimulationManager.instance.m_randomizer.Int32((uint)((stateData.m_maxInfluenceDelta - stateData.m_minInfluenceDelta) * 1000f)) * 0.001f + stateData.m_minInfluenceDelta;
		num4 = Mathf.Clamp(num4 + num6, m_minRandomInfluence, m_maxRandomInfluence);
		value = RandomizeValue(value, num4);
		data.m_randomInfluence = num4;
		data.m_currentState = state;
		return value;
	}

	private float RandomizeValue(float value, float random)
	{
		// The influence is a percentage: 5 multiplies the price by 1.05.
		return value * (1f + random * 0.01f);
	}
}
