/*
 * Tests small pieces of the game inside the game's own process: notification problem sets,
 * per-storefront locale text, item class zones, district data, milestones, radio content, a mesh
 * transform, a template list and two exception messages. Each test builds the game objects it
 * needs, drives the real code, and puts back any singleton state it changed in a finally block or
 * in Dispose. The milestone tests pause the running simulation through HeldSimulation, so the
 * frame index and area count they set stay put until they restore them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ColossalFramework;
using ColossalFramework.IO;
using ColossalFramework.Math;
using ColossalFramework.UI;
using UnityEngine;
using Xunit;

using Problem1 = Notification.Problem1;
using Problem2 = Notification.Problem2;
using ProblemStruct = Notification.ProblemStruct;

// Singletons, prefab collections and settings are process-wide, so these tests run one at a time.
[CollectionDefinition("Leaves", DisableParallelization = true)]
public class LeavesCollection
{
}

/// <summary>
/// Problem sets are plain values, so these tests need no game state except the notification
/// manager's shared render buffer.
/// </summary>
[Collection("Leaves")]
public class NotificationTests
{
	[Fact]
	public void ProblemSetsCountAndIndexOnlyProblemBits()
	{
		// The set holds two problems together with the MajorProblem flag.
		ProblemStruct set = new ProblemStruct(Problem1.Garbage | Problem1.MajorProblem, Problem2.CannotBeReached);
		// Count counts only problem bits, so the MajorProblem flag does not add to the 2.
		Assert.Equal(2, set.Count);
		// The indexer takes a bit position across both problem words: one position in this set
		// answers as a problem, another as none.
		Assert.True(set[65].IsNotNone);
		Assert.True(set[62].IsNone);
		// A normal problem added to a major set is dropped; removing the rest drops the flag too.
		ProblemStruct merged = Notification.AddProblems(set, Problem1.Water);
		// Equality with the original set shows that Water was not added.
		Assert.True(merged == set);
		// Removing the set's own problems removes the flag along with them, so nothing is left.
		Assert.True(Notification.RemoveProblems(merged, set).IsNone);
	}

	[Fact]
	public void RenderInstanceQueuesTheFatalIconOfTheProblem()
	{
		// The buffer belongs to the process-wide manager, so it is emptied first to make the count
		// below exact.
		NotificationManager manager = Singleton<NotificationManager>.instance;
		manager.m_bufferedItems.Clear();
		ProblemStruct set = new ProblemStruct(Problem1.FatalProblem, Problem2.NoGarbageServicePoint);
		// A default camera and a scale of 1 are enough to queue the icon.
		Notification.RenderInstance(new RenderManager.CameraInfo(), set, new Vector3(1f, 2f, 3f), 1f);
		Assert.Equal(1, manager.m_bufferedItems.m_size);
		// The expected region index is worked out from ProblemCount, so it follows the size of the
		// icon table rather than a fixed number.
		Assert.Equal(Notification.ProblemCount * 2 + 67, manager.m_bufferedItems.m_buffer[0].m_regionIndex);
	}
}

[Collection("Leaves")]
public class LocaleSubstitutionTests
{
	[Fact]
	public void OnlyTheListedStorefrontsGetSubstitutions()
	{
		// The started game provides the locale manager, its folder and the current language.
		StartedGame.Ensure();
		ColossalFramework.Globalization.LocaleManager locales = ColossalFramework.Globalization.LocaleManager.instance;
		string language = locales.language;
		string folder = ColossalFramework.Globalization.LocaleManager.localeFolder;
		// The test file sits beside the game's own locale files, so LoadLocale can find it by
		// name.
		string file = Path.Combine(folder, "substitution-test.locale");
		// The current language's texts, with a text for every platform and one for Origin.
		File.WriteAllText(file, File.ReadAllText(Path.Combine(folder, language + ".locale")) + "\nCONTENTMANAGER_ACHIEVEMENTS=Achievements\nCONTENTMANAGER_ACHIEVEMENTS_ORIGIN=Origin achievements\n");
		try
		{
			// Standalone has no rule table; on Origin its text shows in place of the common one.
			locales.LoadLocale("substitution-test");
			// On the standalone platform the key returns the common text.
			Assert.Equal("Achievements", ColossalFramework.Globalization.Locale.Get("CONTENTMANAGER_ACHIEVEMENTS"));
			// The platform switch does not change texts already loaded. The locale is loaded again
			// so that the Origin text is read.
			ColossalFramework.PlatformServices.PlatformService.SetPlatformTypeForTest(ColossalFramework.PlatformServices.PlatformType.Origin);
			locales.LoadLocale("substitution-test");
			Assert.Equal("Origin achievements", ColossalFramework.Globalization.Locale.Get("CONTENTMANAGER_ACHIEVEMENTS"));
		}
		finally
		{
			// Standalone is set back before the real language is reloaded, so the reload uses the
			// normal texts. The test file is deleted only after that.
			ColossalFramework.PlatformServices.PlatformService.SetPlatformTypeForTest(ColossalFramework.PlatformServices.PlatformType.Standalone);
			locales.LoadLocale(language);
			File.Delete(file);
		}
	}
}

[Collection("Leaves")]
public class ItemClassTests
{
	[Fact]
	public void LeisureTakesBothCommercialZones()
	{
		// ItemClass is a ScriptableObject, so it is made with CreateInstance. Only the service and
		// the sub-service are set.
		ItemClass leisure = ScriptableObject.CreateInstance<ItemClass>();
		leisure.m_service = ItemClass.Service.Commercial;
		leisure.m_subService = ItemClass.SubService.CommercialLeisure;
		Assert.Equal(ItemClass.Zone.CommercialLow, leisure.GetZone());
		Assert.Equal(ItemClass.Zone.CommercialHigh, leisure.GetSecondaryZone());
	}
}

[Collection("Leaves")]
public class DistrictDataTests
{
	/// <summary>
	/// DataSerializer writes and reads IDataContainer objects, so the district data is carried
	/// inside this wrapper.
	/// </summary>
	private class ResourceContainer : IDataContainer
	{
		public DistrictResourceData m_data;

		public void Serialize(DataSerializer s)
		{
			m_data.Serialize(s);
		}

		public void Deserialize(DataSerializer s)
		{
			m_data.Deserialize(s);
		}

		/// <summary>
		/// No fix-up is needed after loading this data.
		/// </summary>
		public void AfterDeserialize(DataSerializer s)
		{
		}
	}

	/// <summary>
	/// The version passed to Serialize is the one Deserialize sees, so a lower number takes the
	/// read path for older saves.
	/// </summary>
	private static DistrictResourceData RoundTrip(DistrictResourceData data, uint version)
	{
		using (MemoryStream stream = new MemoryStream())
		{
			DataSerializer.Serialize(stream, DataSerializer.Mode.Memory, version, new ResourceContainer { m_data = data });
			// The stream is rewound so that reading starts at the data just written.
			stream.Position = 0;
			return DataSerializer.Deserialize<ResourceContainer>(stream, DataSerializer.Mode.Memory).m_data;
		}
	}

	[Fact]
	public void ResourceAveragesWeighTheLastTwoPasses()
	{
		// Worked example: average 100, final 120, temp 140. After one Update the average is 103
		// and the temp value 140 moves into final.
		DistrictResourceData data = new DistrictResourceData { m_averageMail = 100, m_finalMail = 120, m_tempMail = 140 };
		data.Update();
		Assert.Equal(103u, data.m_averageMail);
		Assert.Equal(140u, data.m_finalMail);
	}

	[Fact]
	public void ResourceDataSurvivesSaveAndOldSavesLackMail()
	{
		DistrictResourceData data = new DistrictResourceData { m_tempOre = 7, m_averageGoods = 9, m_finalMail = 11, m_averageFish = 13 };
		// At version 113013 every field that was written comes back unchanged.
		DistrictResourceData loaded = RoundTrip(data, 113013u);
		Assert.Equal(7u, loaded.m_tempOre);
		Assert.Equal(9u, loaded.m_averageGoods);
		Assert.Equal(11u, loaded.m_finalMail);
		Assert.Equal(13u, loaded.m_averageFish);
		// Data from before mail reads neither mail nor fish.
		loaded = RoundTrip(data, 111013u);
		Assert.Equal(9u, loaded.m_averageGoods);
		Assert.Equal(0u, loaded.m_finalMail);
		Assert.Equal(0u, loaded.m_averageFish);
	}

	[Fact]
	public void SubCultureHappinessIsARoundedMean()
	{
		DistrictSubCultureData data = default(DistrictSubCultureData);
		data.Add(2, 100);
		data.Add(1, 50);
		// Worked example: 2 at 100 and 1 at 50 give a count of 3 and a happiness of (200 + 50) / 3
		// = 83.3, which rounds to 83.
		data.Update();
		Assert.Equal(3u, data.m_finalCount);
		Assert.Equal(83, data.m_finalHappiness);
	}
}

[Collection("Leaves")]
public class MilestoneTests : IDisposable
{
	// The combined milestone reads the frame it is given: the running game's ticks are held.
	private readonly HeldSimulation m_held = new HeldSimulation();

	/// <summary>
	/// The area count and frame index are captured when the test class is constructed, while the
	/// simulation is already held, and are put back in Dispose.
	/// </summary>
	private readonly int m_areaCount = GameAreaManager.instance.m_areaCount;

	private readonly uint m_frameIndex = SimulationManager.instance.m_currentFrameIndex;

	/// <summary>
	/// The values are restored before the hold is released, so the simulation thread starts again
	/// with the game's own values.
	/// </summary>
	public void Dispose()
	{
		GameAreaManager.instance.m_areaCount = m_areaCount;
		SimulationManager.instance.m_currentFrameIndex = m_frameIndex;
		m_held.Dispose();
	}

	/// <summary>
	/// Each milestone is a component on a new GameObject of its own, so no data is shared between
	/// tests.
	/// </summary>
	private static T Create<T>(string name) where T : MilestoneInfo
	{
		return new GameObject(name).AddComponent<T>();
	}

	[Fact]
	public void GameAreaMilestonePassesAtItsTileTarget()
	{
		GameAreaMilestone milestone = Create<GameAreaMilestone>("Tiles3");
		milestone.m_targetTiles = 3;
		// Two areas against a target of 3: the milestone is not passed and its progress is 2/3.
		GameAreaManager.instance.m_areaCount = 2;
		Assert.Equal(0, Singleton<UnlockManager>.instance.CheckMilestone(milestone, false, false));
		Assert.Equal(2f / 3f, milestone.GetProgress(), 4);
		GameAreaManager.instance.m_areaCount = 5;
		// Five areas pass the milestone, but the stored progress stops at the target of 3.
		Assert.Equal(1, Singleton<UnlockManager>.instance.CheckMilestone(milestone, false, false));
		Assert.Equal(3L, milestone.GetData().m_progress);
	}

	[Fact]
	public void CombinedMilestoneWaitsItsDelayAfterTheChildrenPass()
	{
		GameAreaMilestone two = Create<GameAreaMilestone>("Tiles2");
		two.m_targetTiles = 2;
		GameAreaMilestone four = Create<GameAreaMilestone>("Tiles4");
		four.m_targetTiles = 4;
		CombinedMilestone combined = Create<CombinedMilestone>("Both");
		combined.m_requirePassed = new MilestoneInfo[] { two, four };
		combined.m_requirePassedLimit = 2;
		combined.m_delayWeeks = 1;
		// Four areas pass both children at once.
		GameAreaManager.instance.m_areaCount = 4;
		SimulationManager.instance.m_currentFrameIndex = 1000u;
		MilestoneInfo.Data data = combined.CheckPassed(false, false);
		// At frame 1000 both children count toward the progress of 2, but the one-week delay keeps
		// the combined milestone unpassed.
		Assert.Equal(0, data.m_passedCount);
		Assert.Equal(2L, data.m_progress);
		// After 4096 more frames the delay has run out. The progress is the child count plus the
		// frames that have passed.
		SimulationManager.instance.m_currentFrameIndex = 1000u + 4096u;
		data = combined.CheckPassed(false, false);
		Assert.Equal(1, data.m_passedCount);
		Assert.Equal(2L + 4096L, data.m_progress);
	}

	// An event kind, registered as a level's collection registers it.
	internal static EventInfo CreateEvent<TAI>(string name) where TAI : EventAI
	{
		// The EventInfo and its AI sit on the same GameObject.
		GameObject go = new GameObject(name);
		EventInfo info = go.AddComponent<EventInfo>();
		go.AddComponent<TAI>();
		info.m_type = EventManager.EventType.Football;
		info.m_group = (EventManager.EventGroup)1;
		// The event is registered under the collection name "Test", so the event manager can
		// create events of this kind.
		PrefabCollection<EventInfo>.InitializePrefabs("Test", new EventInfo[] { info }, null);
		return info;
	}

	internal static void DestroyEvent(EventInfo info)
	{
		// The prefab is removed from the same named collection before its object is destroyed.
		PrefabCollection<EventInfo>.DestroyPrefabs("Test", new EventInfo[] { info }, null);
		UnityEngine.Object.DestroyImmediate(info.gameObject);
	}

	[Fact]
	public void EventTicketMilestoneCountsTheActiveEventsTicketShare()
	{
		EventInfo match = CreateEvent<SportMatchAI>("Match");
		// A shop building from the simulation tests takes the stadium's place as the event's host.
		BuildingInfo stadium = SimulationTests.MakeShop("Test Stadium");
		EventTicketMilestone milestone = Create<EventTicketMilestone>("Tickets");
		BuildingManager buildings = Singleton<BuildingManager>.instance;
		CitizenManager citizens = Singleton<CitizenManager>.instance;
		EventManager events = Singleton<EventManager>.instance;
		SimulationManager simulation = Singleton<SimulationManager>.instance;
		uint frame = simulation.m_currentFrameIndex;
		List<uint> fans = new List<uint>();
		ushort host = 0;
		try
		{
			milestone.m_supportEvents = EventManager.EventType.Football;
			milestone.m_supportGroups = (EventManager.EventGroup)1;
			milestone.m_targetTicketsSold = 100;
			Randomizer r = new Randomizer(5);
			// The randomizer seed and the position only need to give a valid building.
			Assert.True(buildings.CreateBuilding(out host, ref r, stadium, new Vector3(900f, 0f, -900f), 0f, 0, 1u));
			Assert.True(events.CreateEvent(out ushort game, host, match));
			// Every visit place of the host is taken, one by a fan whose visit is another building's.
			for (uint unit = buildings.m_buildings.m_buffer[host].m_citizenUnits; unit != 0; unit = citizens.m_units.m_buffer[unit].m_nextUnit)
			{
				// Only visit units hold the host's visitors. Other kinds of unit are left empty.
				if ((citizens.m_units.m_buffer[unit].m_flags & CitizenUnit.Flags.Visit) == CitizenUnit.Flags.None)
				{
					continue;
				}
				// All five citizen places of each visit unit are filled.
				for (int i = 0; i < 5; i++)
				{
					Assert.True(citizens.m_citizens.CreateItem(out uint fan));
					fans.Add(fan);
					citizens.m_citizens.m_buffer[fan] = new Citizen { m_flags = Citizen.Flags.Created, m_location = Citizen.Location.Visit, m_visitBuilding = (fans.Count == 1) ? (ushort)0 : host };
					citizens.m_units.m_buffer[unit].SetCitizen(i, fan);
				}
			}
			// While the match is being prepared nobody counts.
			Assert.Equal(0L, milestone.CheckPassed(false, false).m_progress);
			// The frame is moved to the match's start and the manager steps once, so the match
			// becomes active.
			simulation.m_currentFrameIndex = events.m_events.m_buffer[game].m_startFrame;
			events.SimulationStep(1);
			MilestoneInfo.Data data = milestone.CheckPassed(false, false);
			// The counted tickets reach the target of 100 exactly, so the milestone passes once.
			Assert.Equal(100L, data.m_progress);
			Assert.Equal(1, data.m_passedCount);
		}
		finally
		{
			// The host's units and its match go with it.
			if (host != 0)
			{
				// The building is released first, and its units go with it. The fans are released
				// one by one after that.
				buildings.ReleaseBuilding(host);
			}
			fans.ForEach(citizens.ReleaseCitizen);
			SimulationTests.Unload(stadium);
			DestroyEvent(match);
			UnityEngine.Object.DestroyImmediate(milestone.gameObject);
			simulation.m_currentFrameIndex = frame;
		}
	}

	[Fact]
	public void EventPopularityMilestoneFollowsTheConcertsABandPlays()
	{
		// Each concert is created with no host building (0).
		EventInfo band = CreateEvent<ConcertAI>("Band");
		EventPopularityMilestone milestone = Create<EventPopularityMilestone>("Popular");
		EventManager events = Singleton<EventManager>.instance;
		SimulationManager simulation = Singleton<SimulationManager>.instance;
		uint frame = simulation.m_currentFrameIndex;
		ushort concert = 0;
		try
		{
			milestone.m_supportEvents = EventManager.EventType.Football;
			milestone.m_supportGroups = (EventManager.EventGroup)1;
			milestone.m_targetPopularity = 50;
			for (int i = 0; i < 4; i++)
			{
				Assert.True(events.CreateEvent(out concert, 0, band));
				// The frame is moved to the concert's end before stepping, so each step sees the
				// concert as over.
				simulation.m_currentFrameIndex = events.m_events.m_buffer[concert].m_expireFrame;
				// A concert over counts once, however often it is stepped.
				events.SimulationStep(1);
				events.SimulationStep(1);
				events.ReleaseEvent(concert);
				concert = 0;
			}
			// Worked example: a progress of 0.8 against a target of 50 is a popularity of 40 after
			// four concerts, so the milestone is not passed.
			Assert.Equal(0, milestone.CheckPassed(false, false).m_passedCount);
			Assert.Equal(0.8f, milestone.GetProgress(), 4);
		}
		finally
		{
			// The concert id is zero unless a failed assertion left a concert alive.
			events.ReleaseEvent(concert);
			DestroyEvent(band);
			UnityEngine.Object.DestroyImmediate(milestone.gameObject);
			simulation.m_currentFrameIndex = frame;
		}
	}
}

[Collection("Leaves")]
public class RadioTests
{
	[Fact]
	public void IdleContentIsReleasedAfter500Ticks()
	{
		AudioManager audio = Singleton<AudioManager>.instance;
		ushort id;
		// The slot is taken from the content buffer and marked as Created by hand.
		Assert.True(audio.m_radioContents.CreateItem(out id));
		audio.m_radioContents.m_buffer[id].m_flags = RadioContentData.Flags.Created;
		// 499 ticks leave the flags alone. The 500th tick releases the item and clears its flags.
		for (int i = 0; i < 499; i++)
		{
			audio.m_radioContents.m_buffer[id].SimulationTick(id);
		}
		Assert.Equal(RadioContentData.Flags.Created, audio.m_radioContents.m_buffer[id].m_flags);
		audio.m_radioContents.m_buffer[id].SimulationTick(id);
		Assert.Equal(RadioContentData.Flags.None, audio.m_radioContents.m_buffer[id].m_flags);
	}
}

[Collection("Leaves")]
public class MeshAndListTests
{
	[Fact]
	public void ProcessMeshTransformWithoutPivotAdjustmentKeepsTheOrigin()
	{
		Mesh mesh = new Mesh();
		mesh.vertices = new Vector3[] { new Vector3(0f, 0f, 0f), new Vector3(2f, 0f, 0f), new Vector3(0f, 0f, 4f) };
		mesh.normals = new Vector3[] { Vector3.up, Vector3.up, Vector3.forward };
		mesh.triangles = new int[] { 0, 1, 2 };
		// Scale 2, a 90° turn about z, and no pivot adjustment.
		RuntimeMeshUtils.ProcessMeshTransform(mesh, mesh, new Vector3(2f, 2f, 2f), false, new Vector3(0f, 0f, 90f));
		Vector3[] vertices = mesh.vertices;
		// The x axis turns up and doubles: (2,0,0) becomes (0,4,0); z is scaled but not centred.
		Assert.Equal(4f, vertices[1].y, 4);
		Assert.Equal(0f, vertices[0].z, 4);
		Assert.Equal(8f, vertices[2].z, 4);
		// An up normal turned 90° about z points along −x. Normals are rotated but not scaled.
		Assert.Equal(-1f, mesh.normals[0].x, 4);
	}

	[Fact]
	public void TemplateListAddsAndRemovesFromTheEnd()
	{
		// The template manager finds templates by the name of its child, here "LeafRow".
		GameObject templates = new GameObject("Templates", typeof(UITemplateManager));
		GameObject row = new GameObject("LeafRow", typeof(UIPanel));
		row.transform.SetParent(templates.transform);
		UIPanel container = new GameObject("Container").AddComponent<UIPanel>();
		UITemplateList<UIPanel> list = new UITemplateList<UIPanel>(container, "LeafRow");
		// Three items are made from the template into the container.
		UIPanel[] items = list.SetItemCount(3);
		Assert.Equal(3, container.components.Count);
		// Shrinking to one keeps the first item. The others are removed from the container and
		// hidden.
		list.SetItemCount(1);
		Assert.Single(list.items);
		Assert.Same(items[0], list.items[0]);
		Assert.Single(container.components);
		Assert.False(items[2].isVisible);
	}
}

[Collection("Leaves")]
public class EpicAllocationTests
{
	[Fact]
	public void AllocationMessagesNameTypesAndHexAddress()
	{
		// Both exception types are looked up by name in the game's assembly and built through
		// Activator.
		Type external = typeof(Notification).Assembly.GetType("Epic.OnlineServices.ExternalAllocationException");
		Type typeMismatch = typeof(Notification).Assembly.GetType("Epic.OnlineServices.TypeAllocationException");
		Exception e1 = (Exception)Activator.CreateInstance(external, new IntPtr(255), typeof(int));
		Exception e2 = (Exception)Activator.CreateInstance(typeMismatch, new IntPtr(4096), typeof(int), typeof(string));
		// The address is printed in hex with no prefix: 255 becomes FF and 4096 becomes 1000.
		Assert.Equal("Attempting to allocate System.Int32 over externally allocated memory at FF", e1.Message);
		Assert.Equal("Found allocation of System.Int32 but expected System.String at 1000", e2.Message);
	}
}
