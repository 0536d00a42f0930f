// Stand-in for the framework's LocaleID: the locale identifiers, tagged by category (the chirps the game sends).
namespace ColossalFramework.Globalization
{
	public static class LocaleID
	{
		[Locale("chirps")]
		public const string CHIRP_ABANDONED_BUILDINGS = "CHIRP_ABANDONED_BUILDINGS";

		[Locale("chirps")]
		public const string CHIRP_ATTRACTIVE_CITY = "CHIRP_ATTRACTIVE_CITY";

		[Locale("chirps")]
		public const string CHIRP_COMMERCIAL_DEMAND = "CHIRP_COMMERCIAL_DEMAND";

		[Locale("chirps")]
		public const string CHIRP_DEAD_PILING_UP = "CHIRP_DEAD_PILING_UP";

		[Locale("chirps")]
		public const string CHIRP_DEFAULT = "CHIRP_DEFAULT";

		[Locale("chirps")]
		public const string CHIRP_DISASTER = "CHIRP_DISASTER";

		[Locale("chirps")]
		public const string CHIRP_FIRE_HAZARD = "CHIRP_FIRE_HAZARD";

		[Locale("chirps")]
		public const string CHIRP_HAPPY_PEOPLE = "CHIRP_HAPPY_PEOPLE";

		[Locale("chirps")]
		public const string CHIRP_HIGH_CRIME = "CHIRP_HIGH_CRIME";

		[Locale("chirps")]
		public const string CHIRP_HIGH_TECH_LEVEL = "CHIRP_HIGH_TECH_LEVEL";

		[Locale("chirps")]
		public const string CHIRP_INDUSTRIAL_DEMAND = "CHIRP_INDUSTRIAL_DEMAND";

		[Locale("chirps")]
		public const string CHIRP_INVESTMENT = "CHIRP_INVESTMENT";

		[Locale("chirps")]
		public const string CHIRP_LOW_CRIME = "CHIRP_LOW_CRIME";

		[Locale("chirps")]
		public const string CHIRP_LOW_HAPPINESS = "CHIRP_LOW_HAPPINESS";

		[Locale("chirps")]
		public const string CHIRP_LOW_HEALTH = "CHIRP_LOW_HEALTH";

		[Locale("chirps")]
		public const string CHIRP_NEED_MORE_PARKS = "CHIRP_NEED_MORE_PARKS";

		[Locale("chirps")]
		public const string CHIRP_NOISEPOLLUTION = "CHIRP_NOISEPOLLUTION";

		[Locale("chirps")]
		public const string CHIRP_NO_ELECTRICITY = "CHIRP_NO_ELECTRICITY";

		[Locale("chirps")]
		public const string CHIRP_NO_HEALTHCARE = "CHIRP_NO_HEALTHCARE";

		[Locale("chirps")]
		public const string CHIRP_NO_PRISONS = "CHIRP_NO_PRISONS";

		[Locale("chirps")]
		public const string CHIRP_NO_SCHOOLS = "CHIRP_NO_SCHOOLS";

		[Locale("chirps")]
		public const string CHIRP_NO_WATER = "CHIRP_NO_WATER";

		[Locale("chirps")]
		public const string CHIRP_POISONED = "CHIRP_POISONED";

		[Locale("chirps")]
		public const string CHIRP_POLICY = "CHIRP_POLICY";

		[Locale("chirps")]
		public const string CHIRP_POLLUTION = "CHIRP_POLLUTION";

		[Locale("chirps")]
		public const string CHIRP_RANDOM = "CHIRP_RANDOM";

		[Locale("chirps")]
		public const string CHIRP_RANDOM_BIRTHDAY = "CHIRP_RANDOM_BIRTHDAY";

		[Locale("chirps")]
		public const string CHIRP_RANDOM_DISASTERS = "CHIRP_RANDOM_DISASTERS";

		[Locale("chirps")]
		public const string CHIRP_RANDOM_EXP10 = "CHIRP_RANDOM_EXP10";

		[Locale("chirps")]
		public const string CHIRP_RANDOM_EXP11 = "CHIRP_RANDOM_EXP11";

		[Locale("chirps")]
		public const string CHIRP_RANDOM_EXP12 = "CHIRP_RANDOM_EXP12";

		[Locale("chirps")]
		public const string CHIRP_RANDOM_EXP5 = "CHIRP_RANDOM_EXP5";

		[Locale("chirps")]
		public const string CHIRP_RANDOM_EXP6 = "CHIRP_RANDOM_EXP6";

		[Locale("chirps")]
		public const string CHIRP_RANDOM_EXP7 = "CHIRP_RANDOM_EXP7";

		[Locale("chirps")]
		public const string CHIRP_RANDOM_EXP8 = "CHIRP_RANDOM_EXP8";

		[Locale("chirps")]
		public const string CHIRP_RANDOM_EXP9 = "CHIRP_RANDOM_EXP9";

		[Locale("chirps")]
		public const string CHIRP_RANDOM_INMOTION = "CHIRP_RANDOM_INMOTION";

		[Locale("chirps")]
		public const string CHIRP_RANDOM_THEME = "CHIRP_RANDOM_THEME";

		[Locale("chirps")]
		public const string CHIRP_RESIDENTIAL_DEMAND = "CHIRP_RESIDENTIAL_DEMAND";

		[Locale("chirps")]
		public const string CHIRP_SEWAGE = "CHIRP_SEWAGE";

		[Locale("chirps")]
		public const string CHIRP_TRASH_PILING_UP = "CHIRP_TRASH_PILING_UP";
	}
}
