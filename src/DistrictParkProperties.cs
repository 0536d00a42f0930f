/*
 * Unity component that holds only tuning data for district park areas. It has curves for
 * maintenance, deterioration, entertainment and upkeep, and milestone lists. It also has per-level
 * tables for parks, industry, campus and airports, plus one block of campus-wide settings. It
 * declares no methods, so other code reads these public fields directly. The nested structs are
 * marked Serializable so Unity can save their public fields with the component and show them in
 * the inspector. ExecuteInEditMode lets the component exist and run in the editor as well as in
 * play mode.
 */
using System;
using UnityEngine;

[ExecuteInEditMode]
public class DistrictParkProperties : MonoBehaviour
{
	[Serializable]
	public struct ParkLevelInfo
	{
		public float m_entertainmentRange;

		public int m_defaultTicketPrice;

		public int m_visitorCapacityFactor;

		public int m_entertainmentFactor;

		public int m_attractivenessFactor;

		public int m_visitorLevelupRequirement;

		public int m_entertainmentLevelupRequirement;

		public int m_maxAttractiveness;

		public int m_maxMaintenanceLevel;
	}

	[Serializable]
	public struct IndustryLevelInfo
	{
		public int m_productionLevelupRequirement;

		public int m_workerLevelupRequirement;

		public int m_processingRateFactor;

		public int m_pollutionFactor;
	}

	[Serializable]
	public struct CampusLevelInfo
	{
		public int m_academicWorksRequirement;

		public int m_studentsRequirement;

		public int m_attractivenessRequirement;

		public int m_exchangeStudentAttractiveness;

		public uint m_tuitionMoneyPerStudent;
	}

	/// <summary>
	/// One set of settings that covers all of a campus, unlike the CampusLevelInfo entries kept in
	/// an array.
	/// </summary>
	[Serializable]
	public struct CampusProperties
	{
		public int m_studentsNeededForAcademicWorkChance;

		public int m_academicWorkBaseChance;

		public int m_campusBuildingMaxAcademicChanceBonus;

		public int m_researchGrantPrice;

		public int m_academicStaffCountMin;

		public int m_academicStaffCountMax;

		public int m_academicStaffMaxChanceBonus;

		public AnimationCurve m_academicStaffWageCost;

		public int m_attractivenessBonusPerTrophy;

		public int m_attractivenessBonusPerMatchWon;

		public int m_minPrizePerTrophy;

		public int m_prizeStep;

		public float m_initialWinPercentageChance;

		public int m_randomChanceModifier;

		public int m_maxVarsityAttractivenessBonus;
	}

	[Serializable]
	public struct AirportLevelInfo
	{
		public uint m_passengerCountRequirement;

		public uint m_attractivenessRequirement;
	}

	/// <summary>
	/// Arrays of curves, unlike the single curves below, so each can hold more than one curve; a
	/// caller must pick an element before evaluating.
	/// </summary>
	public AnimationCurve[] m_parkAreaMaxMaintenanceLevel;

	public AnimationCurve m_parkAreaDeteriorationRate;

	public AnimationCurve m_parkAreaEntertainmentFactor;

	public AnimationCurve[] m_parkAreaUpkeepCost;

	public ManualMilestone[] m_parkLevelMilestones;

	public ParkLevelInfo[] m_parkLevelInfo;

	public IndustryLevelInfo[] m_industryLevelInfo;

	public CampusLevelInfo[] m_campusLevelInfo;

	/// <summary>
	/// A single value rather than an array, so it does not vary by level.
	/// </summary>
	public CampusProperties m_campusProperties;

	public AirportLevelInfo[] m_airportLevelInfo;

	public ManualMilestone m_landmarkResidentialMilestone;

	public ManualMilestone m_landmarkCommercialMilestone;

	public ManualMilestone m_landmarkOfficeMilestone;
}
