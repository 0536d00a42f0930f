using System;
using ColossalFramework;

/// <summary>
/// One person of the city, in CitizenManager.m_citizens. Where the person is (home, work or a
/// visit) names which of the three buildings holds them.
/// </summary>
public struct Citizen
{
	[Flags]
	public enum Flags : uint
	{
		None = 0u,
		Created = 1u,
		Tourist = 2u,
		MovingIn = 4u,
		Dead = 8u
	}

	public enum Location : byte
	{
		Home,
		Work,
		Visit,
		Moving
	}

	public enum Gender
	{
		Male,
		Female
	}

	public enum Education
	{
		Uneducated,
		OneSchool,
		TwoSchools,
		ThreeSchools
	}

	public enum AgeGroup
	{
		Child,
		Teen,
		Young,
		Adult,
		Senior
	}

	public enum AgePhase
	{
		Young0,
		Young1,
		Young2,
		Adult0,
		Adult1,
		Adult2,
		Adult3
	}

	public enum SubCulture
	{
		Generic,
		Hippie
	}

	/// <summary>
	/// Five steps, as the info panels index their icon names with them.
	/// </summary>
	public enum Happiness
	{
		VeryUnhappy,
		Unhappy,
		Happy,
		VeryHappy,
		ExtremelyHappy
	}

	public enum Wealth
	{
		Low,
		Medium,
		High
	}

	/// <summary>
	/// What a building's people add up to in one simulation step: counts by age, education and
	/// wealth, sick and dead, and the sums of health, wellbeing and crime that the district
	/// statistics average.
	/// </summary>
	public struct BehaviourData
	{
		public int m_childCount;

		public int m_teenCount;

		public int m_youngCount;

		public int m_adultCount;

		public int m_seniorCount;

		public int m_touristCount;

		public int m_deadCount;

		public int m_sickCount;

		public int m_sickChildCount;

		public int m_sickSeniorCount;

		public int m_totalSickCount;

		public int m_healthAccumulation;

		public int m_childHealthAccumulation;

		public int m_seniorHealthAccumulation;

		public int m_wellbeingAccumulation;

		public int m_crimeAccumulation;

		public int m_educated0Count;

		public int m_educated1Count;

		public int m_educated2Count;

		public int m_educated3Count;

		public int m_education1Count;

		public int m_education2Count;

		public int m_education3Count;

		public int m_educated0EligibleWorkers;

		public int m_educated1EligibleWorkers;

		public int m_educated2EligibleWorkers;

		public int m_educated3EligibleWorkers;

		public int m_educated0Unemployed;

		public int m_educated1Unemployed;

		public int m_educated2Unemployed;

		public int m_educated3Unemployed;

		public int m_elementaryEligibleCount;

		public int m_highschoolEligibleCount;

		public int m_universityEligibleCount;

		public int m_wealth1Count;

		public int m_wealth2Count;

		public int m_wealth3Count;
	}

	public Flags m_flags;

	public Location m_location;

	public Education m_education;

	public byte m_age;

	public ushort m_homeBuilding;

	public ushort m_workBuilding;

	public ushort m_visitBuilding;

	public ushort m_instance;

	public ushort m_vehicle;

	public ushort m_parkedVehicle;

	public bool Dead
	{
		get
		{
			return (m_flags & Flags.Dead) != Flags.None;
		}
		set
		{
			m_flags = value ? (m_flags | Flags.Dead) : (m_flags & ~Flags.Dead);
		}
	}

	public Location CurrentLocation
	{
		get
		{
			return m_location;
		}
		set
		{
			m_location = value;
		}
	}

	public int Age
	{
		get
		{
			return m_age;
		}
		set
		{
			m_age = (byte)Math.Max(0, Math.Min(255, value));
		}
	}

	public Education EducationLevel
	{
		get
		{
			return m_education;
		}
		set
		{
			m_education = value;
		}
	}

	/// <summary>
	/// The building the person is in now: home, work or the visited one; none while moving.
	/// </summary>
	public ushort GetBuildingByLocation()
	{
		switch (m_location)
		{
		case Location.Home:
			return m_homeBuilding;
		case Location.Work:
			return m_workBuilding;
		case Location.Visit:
			return m_visitBuilding;
		default:
			return 0;
		}
	}

	/// <summary>
	/// Puts the person in the first free slot of the unit; false when the unit is full.
	/// </summary>
	public bool AddToUnit(uint citizenID, ref CitizenUnit unit)
	{
		for (int i = 0; i < 5; i++)
		{
			if (unit.GetCitizen(i) == citizenID)
			{
				return true;
			}
		}
		for (int i = 0; i < 5; i++)
		{
			if (unit.GetCitizen(i) == 0u)
			{
				unit.SetCitizen(i, citizenID);
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Takes the person out of every unit of the chain that carries the given kind.
	/// </summary>
	public void RemoveFromUnits(uint citizenID, uint firstUnit, CitizenUnit.Flags flag)
	{
		CitizenUnit[] units = Singleton<CitizenManager>.instance.m_units.m_buffer;
		uint unit = firstUnit;
		int guard = 0;
		while (unit != 0)
		{
			if ((units[unit].m_flags & flag) != CitizenUnit.Flags.None)
			{
				for (int i = 0; i < 5; i++)
				{
					if (units[unit].GetCitizen(i) == citizenID)
					{
						units[unit].SetCitizen(i, 0u);
					}
				}
			}
			unit = units[unit].m_nextUnit;
			if (++guard > 524288)
			{
				CODebugBase<LogChannel>.Error(LogChannel.Core, "Invalid list detected!\n" + Environment.StackTrace);
				break;
			}
		}
	}

	public void SetVehicle(uint citizenID, ushort vehicleID, uint unitID)
	{
		m_vehicle = vehicleID;
	}

	public void SetParkedVehicle(uint citizenID, ushort parkedID)
	{
		m_parkedVehicle = parkedID;
	}

	/// <summary>
	/// Ages are kept in steps of the simulation's year fraction: below 15 a child, below 45 a
	/// teen, below 90 young, below 180 an adult, then a senior.
	/// </summary>
	public static AgeGroup GetAgeGroup(int age)
	{
		if (age < 15)
		{
			return AgeGroup.Child;
		}
		if (age < 45)
		{
			return AgeGroup.Teen;
		}
		if (age < 90)
		{
			return AgeGroup.Young;
		}
		if (age < 180)
		{
			return AgeGroup.Adult;
		}
		return AgeGroup.Senior;
	}

	/// <summary>
	/// Happiness 0..100: the mean of health and wellbeing, both 0..100.
	/// </summary>
	public static int GetHappiness(int health, int wellbeing)
	{
		return Math.Max(0, Math.Min(100, (health + wellbeing + 1) >> 1));
	}

	public static Happiness GetHappinessLevel(int happiness)
	{
		if (happiness < 25)
		{
			return Happiness.VeryUnhappy;
		}
		if (happiness < 50)
		{
			return Happiness.Unhappy;
		}
		if (happiness < 75)
		{
			return Happiness.Happy;
		}
		if (happiness < 90)
		{
			return Happiness.VeryHappy;
		}
		return Happiness.ExtremelyHappy;
	}

	/// <summary>
	/// Households of the first level are poor, of levels two and three middling, above that rich.
	/// </summary>
	public static Wealth GetWealthLevel(ItemClass.Level level)
	{
		if (level <= ItemClass.Level.Level1)
		{
			return Wealth.Low;
		}
		if (level <= ItemClass.Level.Level3)
		{
			return Wealth.Medium;
		}
		return Wealth.High;
	}
}
