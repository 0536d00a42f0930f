/*
 * Defines the district policies in two matching encodings: Policies gives each policy one integer
 * that carries both its category from Types and its index within that category, and each
 * per-category [Flags] enum gives the same policy the single bit 1 << index. To move from one form
 * to the other, split a Policies value with value >> 5 for the category and value & 31 for the
 * index, then shift 1 left by that index to get the flag. For example, FreeWifi is (1 << 5) | 3 =
 * 35, so 35 >> 5 = 1 is Services, 35 & 31 = 3 is the index, and Services.FreeWifi is 1 << 3 = 8.
 */
using System;

/// <summary>
/// District policies. A policy value is its type shifted left by 5, plus its bit within that
/// type's own flags, so one type holds up to 32 policies.
/// </summary>
public static class DistrictPolicies
{
	/// <summary>
	/// Each value here becomes the high part of every Policies value in its category, so
	/// renumbering or reordering a type changes the number of each of its policies. With Special
	/// (4) holding no policies, Policies values fall in 0–12, 32–43, 64–68, 96–108, 160–171 and
	/// 192–207.
	/// </summary>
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
		/// <summary>
		/// None lies outside every category's range. C# shifts a negative int arithmetically, so -1
		/// &gt;&gt; 5 stays -1 and names no type, which means code that splits a value must test
		/// for None first.
		/// </summary>
		None = -1,
		/// <summary>
		/// Forest is category 0, index 0, so its value is 0 and its flag is Specialization.Forest =
		/// 1 &lt;&lt; 0 = 1.
		/// </summary>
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
		EducationBoost = ((int)Types.Services << 5) | 1,
		ForProfitEducation = ((int)Types.Services << 5) | 2,
		FreeWifi = ((int)Types.Services << 5) | 3,
		NoElectricity = ((int)Types.Services << 5) | 4,
		OnlyElectricity = ((int)Types.Services << 5) | 5,
		PowerSaving = ((int)Types.Services << 5) | 6,
		PreferParks = ((int)Types.Services << 5) | 7,
		RecreationalUse = ((int)Types.Services << 5) | 8,
		Recycling = ((int)Types.Services << 5) | 9,
		SmokeDetectors = ((int)Types.Services << 5) | 10,
		WaterSaving = ((int)Types.Services << 5) | 11,
		DontTaxLeisure = ((int)Types.Taxation << 5) | 0,
		TaxLowerComHigh = ((int)Types.Taxation << 5) | 1,
		TaxLowerComLow = ((int)Types.Taxation << 5) | 2,
		TaxRaiseComHigh = ((int)Types.Taxation << 5) | 3,
		TaxRaiseComLow = ((int)Types.Taxation << 5) | 4,
		HelicopterPriority = ((int)Types.CityPlanning << 5) | 0,
		DoubleSentences = ((int)Types.CityPlanning << 5) | 1,
		BigBusiness = ((int)Types.CityPlanning << 5) | 2,
		BikeBan = ((int)Types.CityPlanning << 5) | 3,
		BoostConnections = ((int)Types.CityPlanning << 5) | 4,
		CombustionEngineBan = ((int)Types.CityPlanning << 5) | 5,
		HeavyTrafficBan = ((int)Types.CityPlanning << 5) | 6,
		HighriseBan = ((int)Types.CityPlanning << 5) | 7,
		LightningRods = ((int)Types.CityPlanning << 5) | 8,
		NoLoudNoises = ((int)Types.CityPlanning << 5) | 9,
		OldTown = ((int)Types.CityPlanning << 5) | 10,
		SmallBusiness = ((int)Types.CityPlanning << 5) | 11,
		StuddedTires = ((int)Types.CityPlanning << 5) | 12,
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
		SponsorshipDeal = ((int)Types.Park << 5) | 0,
		CarRentals = ((int)Types.Park << 5) | 1,
		FireworksBan = ((int)Types.Park << 5) | 2,
		FireworksBoost = ((int)Types.Park << 5) | 3,
		FreeFanMerchandise = ((int)Types.Park << 5) | 4,
		FreeLunch = ((int)Types.Park << 5) | 5,
		GreatMaintenance = ((int)Types.Park << 5) | 6,
		HotelDiscounts = ((int)Types.Park << 5) | 7,
		NightTours = ((int)Types.Park << 5) | 8,
		ParkAdvertisement = ((int)Types.Park << 5) | 9,
		SlowDriving = ((int)Types.Park << 5) | 10,
		StreetMusic = ((int)Types.Park << 5) | 11,
		StudentHealthcare = ((int)Types.Park << 5) | 12,
		UniversalEducation = ((int)Types.Park << 5) | 13,
		VarsitySportsAds = ((int)Types.Park << 5) | 14,
		VisitingScholars = ((int)Types.Park << 5) | 15
	}

	/// <summary>
	/// In each flags enum, a policy's bit position must equal the low five bits of its Policies
	/// value. For example, Hightech is (0 &lt;&lt; 5) | 8 = 8 there and 1 &lt;&lt; 8 = 256 here; if
	/// the two enums fall out of step, conversions land on the wrong policy.
	/// </summary>
	[Flags]
	public enum Specialization
	{
		None = 0,
		Forest = 1 << 0,
		Farming = 1 << 1,
		Oil = 1 << 2,
		Ore = 1 << 3,
		Leisure = 1 << 4,
		Tourist = 1 << 5,
		Organic = 1 << 6,
		Selfsufficient = 1 << 7,
		Hightech = 1 << 8,
		ResidentialWallToWall = 1 << 9,
		CommercialWallToWall = 1 << 10,
		OfficeWallToWall = 1 << 11,
		Financial = 1 << 12
	}

	[Flags]
	public enum Services
	{
		None = 0,
		ExtraInsulation = 1 << 0,
		EducationBoost = 1 << 1,
		ForProfitEducation = 1 << 2,
		FreeWifi = 1 << 3,
		NoElectricity = 1 << 4,
		OnlyElectricity = 1 << 5,
		PowerSaving = 1 << 6,
		PreferParks = 1 << 7,
		RecreationalUse = 1 << 8,
		Recycling = 1 << 9,
		SmokeDetectors = 1 << 10,
		WaterSaving = 1 << 11
	}

	[Flags]
	public enum Taxation
	{
		None = 0,
		DontTaxLeisure = 1 << 0,
		TaxLowerComHigh = 1 << 1,
		TaxLowerComLow = 1 << 2,
		TaxRaiseComHigh = 1 << 3,
		TaxRaiseComLow = 1 << 4
	}

	[Flags]
	public enum CityPlanning
	{
		None = 0,
		HelicopterPriority = 1 << 0,
		DoubleSentences = 1 << 1,
		BigBusiness = 1 << 2,
		BikeBan = 1 << 3,
		BoostConnections = 1 << 4,
		CombustionEngineBan = 1 << 5,
		HeavyTrafficBan = 1 << 6,
		HighriseBan = 1 << 7,
		LightningRods = 1 << 8,
		NoLoudNoises = 1 << 9,
		OldTown = 1 << 10,
		SmallBusiness = 1 << 11,
		StuddedTires = 1 << 12
	}

	/// <summary>
	/// Holds only None, matching the absence of any Policies value in the Special category (4,
	/// range 128–159).
	/// </summary>
	[Flags]
	public enum Special
	{
		None = 0
	}

	[Flags]
	public enum Event
	{
		None = 0,
		SponsorAd = 1 << 0,
		Team01Ad = 1 << 1,
		Team02Ad = 1 << 2,
		Team03Ad = 1 << 3,
		Team04Ad = 1 << 4,
		Team05Ad = 1 << 5,
		Team06Ad = 1 << 6,
		Team07Ad = 1 << 7,
		CityParkAd = 1 << 8,
		AmusementParkAd = 1 << 9,
		ZooAd = 1 << 10,
		NatureReserveAd = 1 << 11
	}

	/// <summary>
	/// Uses sixteen bits, from 1 &lt;&lt; 0 up to VisitingScholars = 1 &lt;&lt; 15 = 32768,
	/// mirroring the Policies values 192 to 207.
	/// </summary>
	[Flags]
	public enum Park
	{
		None = 0,
		SponsorshipDeal = 1 << 0,
		CarRentals = 1 << 1,
		FireworksBan = 1 << 2,
		FireworksBoost = 1 << 3,
		FreeFanMerchandise = 1 << 4,
		FreeLunch = 1 << 5,
		GreatMaintenance = 1 << 6,
		HotelDiscounts = 1 << 7,
		NightTours = 1 << 8,
		ParkAdvertisement = 1 << 9,
		SlowDriving = 1 << 10,
		StreetMusic = 1 << 11,
		StudentHealthcare = 1 << 12,
		UniversalEducation = 1 << 13,
		VarsitySportsAds = 1 << 14,
		VisitingScholars = 1 << 15
	}
}
