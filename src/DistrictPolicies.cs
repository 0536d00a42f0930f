/// <summary>
/// District policies. A policy value is its type shifted left by 5, plus its bit within that
/// type's own flags, so one type holds up to 32 policies.
/// </summary>
public static class DistrictPolicies
{
	public enum Types
	{
		Specialization = 0,
		Services = 1,
		Taxation = 2,
		CityPlanning = 3,
		Special = 4,
		Event = 5,
		Park = 6
	}

	public enum Policies
	{
		None = -1,
		Forest = ((int)Types.Specialization << 5) | 0,
		Farming = ((int)Types.Specialization << 5) | 1,
		Oil = ((int)Types.Specialization << 5) | 2,
		Ore = ((int)Types.Specialization << 5) | 3,
		Leisure = ((int)Types.Specialization << 5) | 4,
		Tourist = ((int)Types.Specialization << 5) | 5,
		Organic = ((int)Types.Specialization << 5) | 6,
		Selfsufficient = ((int)Types.Specialization << 5) | 7,
		Hightech = ((int)Types.Specialization << 5) | 8,
		ResidentialWallToWall = ((int)Types.Specialization << 5) | 9,
		CommercialWallToWall = ((int)Types.Specialization << 5) | 10,
		OfficeWallToWall = ((int)Types.Specialization << 5) | 11,
		Financial = ((int)Types.Specialization << 5) | 12,
		ExtraInsulation = ((int)Types.Services << 5) | 0,
		HelicopterPriority = ((int)Types.CityPlanning << 5) | 0,
		DoubleSentences = ((int)Types.CityPlanning << 5) | 1,
		SponsorAd = ((int)Types.Event << 5) | 0,
		Team01Ad = ((int)Types.Event << 5) | 1,
		Team02Ad = ((int)Types.Event << 5) | 2,
		Team03Ad = ((int)Types.Event << 5) | 3,
		Team04Ad = ((int)Types.Event << 5) | 4,
		Team05Ad = ((int)Types.Event << 5) | 5,
		Team06Ad = ((int)Types.Event << 5) | 6,
		Team07Ad = ((int)Types.Event << 5) | 7,
		CityParkAd = ((int)Types.Event << 5) | 8,
		AmusementParkAd = ((int)Types.Event << 5) | 9,
		ZooAd = ((int)Types.Event << 5) | 10,
		NatureReserveAd = ((int)Types.Event << 5) | 11,
		SponsorshipDeal = ((int)Types.Park << 5) | 0
	}
}
