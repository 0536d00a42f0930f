// Stand-in for the modding API's Expansion: the expansions, in the order of the game's expansion table.
namespace ICities
{
	public enum Expansion
	{
		AfterDark,
		SnowFall,
		NaturalDisasters,
		InMotion,
		GreenCities,
		Parks,
		Industry,
		Campuses,
		Urban,
		Airport,
		PlazasAndPromenades,
		FinancialDistricts,
		// Features that come with an expansion answer as that expansion.
		Banks = FinancialDistricts,
		Modderpack3 = PlazasAndPromenades
	}
}
