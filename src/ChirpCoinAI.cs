/// <summary>
/// Keeps a stored base value that anchors a random-risk price and from time to time folds the
/// random swing into it. Creating or resetting an investment sets the base to 1000 before the base
/// class runs, and the simulation value is simply that stored base. After the base class computes
/// the full value, a swing that has reached 70% of its bound in either direction becomes the new
/// base, and any medium or fast trend is slowed to the slow trend in the same direction.
/// </summary>
public class ChirpCoinAI : RandomRiskInvestmentAI
{
    public const float kInitialBaseValue = 1000f;
    public ChirpCoinAI() : base() { }


    public override void CreateInvestment(byte investmentID, ref Investment data)
    {
        data.m_baseValue = kInitialBaseValue;
        base.CreateInvestment(investmentID, ref data);
    }

    public override void ResetInvestment(byte investmentID, ref Investment data)
    {
        data.m_baseValue = kInitialBaseValue;
        base.ResetInvestment(investmentID, ref data);
    }

    protected override float CalculateSimulationValue(byte investmentID, ref Investment data)
    {
        return data.m_baseValue;
    }

    protected override float CalculateValue(byte investmentID, ref Investment data)
    {
        var tempValue = base.CalculateValue(investmentID, ref data);

        if (data.m_randomInfluence < 0)
        {
            // The swing divided by its lower bound shows how far it has gone toward that bound. At
            // 0.7 or more, the current value becomes the base, and the swing starts again from
            // zero.
            if ((data.m_randomInfluence / m_minRandomInfluence) >= .7f)
            {
                data.m_baseValue = tempValue;
                data.m_randomInfluence = 0;
                if ((data.m_currentState & (State.MediumRising | State.FastRising | State.MediumFalling | State.FastFalling)) != 0)
                {
                    data.m_currentState = State.SlowFalling;
                }
            }
        }
        else if (data.m_randomInfluence > 0)
        {
            if ((data.m_randomInfluence / m_maxRandomInfluence) >= .7f)
            {
                data.m_baseValue = tempValue;
                data.m_randomInfluence = 0;
                if ((data.m_currentState & (State.MediumRising | State.FastRising | State.MediumFalling | State.FastFalling)) != 0)
                {
                    data.m_currentState = State.SlowRising;
                }
            }
        }

        return tempValue;
    }
}
