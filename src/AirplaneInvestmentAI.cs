using UnityEngine;

public class AirplaneInvestmentAI : InvestmentAI
{
    readonly float kLogFunctionMultiplierY = 4000.0f;
    /// <summary>
    /// log10(passengers*0.1+1)*4000: 990 passengers gives log10(100)=2, so 8000; no passengers
    /// gives 0.
    /// </summary>
    readonly float kLogFunctionMultiplierX = 0.1f;  //This correspond to multiply 10 or divide by 10 the number of passengers to get a similar result.


    public AirplaneInvestmentAI() : base()
    {
    }

    protected override float CalculateValue(byte investmentID, ref Investment data)
    {
        uint passengers = TransportManager.instance.m_passengers[(int)TransportInfo.TransportType.Airplane].m_residentPassengers.m_averageCount + TransportManager.instance.m_passengers[(int)TransportInfo.TransportType.Airplane].m_touristPassengers.m_averageCount;

        float x = passengers * kLogFunctionMultiplierX + 1;
        return Mathf.Log10(x) * kLogFunctionMultiplierY;
    }
}
