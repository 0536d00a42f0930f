/*
 * Computes the simulation value behind a random-risk health care price. A base of 1000 is scaled
 * by one plus four bounded adjustments drawn from district entry 0. Each adjustment clamps its
 * input to a band around a middle value and maps it linearly onto at most plus or minus 0.1. The
 * factor therefore stays between 0.6 and 1.4, so the price stays between 600 and 1400.
 */
using UnityEngine;



public class HealthCareSectorRandomAI : RandomRiskInvestmentAI
{
    private const float kBasePrice = 1000.0f;
    private const float kSickRateInfluence = 0.1f;
    private const float kSickRateMedium = 600f;
    private const float kSickRateDelta = 400f;
    private const float kHealRateInfluence = 0.1f;
    private const float kHealRateMedium = 200f;
    private const float kHealRateDelta = 100f;
    private const float kHealAbilityInfluence = 0.1f;
    private const float kHealAbilityMedium = 0.8f;
    private const float kHealAbilityDelta = 0.4f;
    private const float kProductivityInfluence = 0.1f;
    private const float kProductivityMedium = 70f;
    private const float kProductivityDelta = 30f;


    public HealthCareSectorRandomAI() : base() {  }

    protected override float CalculateSimulationValue(byte investmentID, ref Investment data)
    {
        int population = (int)DistrictManager.instance.m_districts.m_buffer[0].m_populationData.m_finalCount;
        int healCapacity = DistrictManager.instance.m_districts.m_buffer[0].GetHealCapacity();
        int sickCount = DistrictManager.instance.m_districts.m_buffer[0].GetSickCount();
        int productivity = DistrictManager.instance.m_districts.m_buffer[0].GetHealthCareProductivity();

        // sickRate is population per sick resident, so it rises as fewer people are sick. When
        // there are no sick residents or no heal capacity, the middle value is used, which makes
        // that adjustment zero.
        float sickRate = (float)(sickCount != 0 ? population / (float)sickCount : kSickRateMedium);
        float healRate = (float)(healCapacity != 0 ? population / (float)healCapacity : kHealRateMedium);
        float healAbility = (float)(sickCount != 0 ? healCapacity / (float)sickCount : kHealAbilityMedium);

        float price = kBasePrice;
        float influence = 1.0f;
        influence += CalculateInfluence(sickRate, kSickRateInfluence, kSickRateMedium, kSickRateDelta);
        // Heal rate is population per unit of heal capacity and is subtracted, so more people per
        // unit of care lowers the price.
        influence -= CalculateInfluence(healRate, kHealRateInfluence, kHealRateMedium, kHealRateDelta);
        influence += CalculateInfluence(healAbility, kHealAbilityInfluence, kHealAbilityMedium, kHealAbilityDelta);
        influence += CalculateInfluence(productivity, kProductivityInfluence, kProductivityMedium, kProductivityDelta);

        price *= influence;
        return price;
    }

    private float CalculateInfluence(float value, float probability, float medium, float delta)
    {
        // Example: a sick rate of 800, with medium 600 and delta 400, becomes 200 and gives 0.1 ×
        // 200 / 400 = 0.05. Any value at or above 1000 gives the full 0.1.
        value = Mathf.Clamp(value, medium - delta, medium + delta) - medium;
        float influence = probability * (value / delta);

        return influence;
    }
}
