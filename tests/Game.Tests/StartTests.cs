/*
 * Drives one game, started once per process through StartedGame, and checks the start, saving and
 * loading a level, new games, quitting and the simulation thread. Most tests first call
 * StartedGame.Ensure and then advance the engine with StartedGame.RunUntil, which runs frames
 * until a condition holds. They read results from the shared log, the scene list and the manager
 * singletons. A level loaded or a pause set by one test is what the next test sees, so the save,
 * load and quit tests undo their changes in finally blocks. PauseAndSettle freezes the frame and
 * game time before values are compared, and ManagersData serializes each manager's containers so
 * that state can be compared byte for byte.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using ColossalFramework;
using ColossalFramework.Globalization;
using ColossalFramework.IO;
using ColossalFramework.Math;
using ColossalFramework.Packaging;
using UnityEngine;
using Xunit;

// The start, levels and the simulation from the start (StartedGame starts it once, as host/ does), and the rules they rest on.
[Collection("Leaves")]
public class StartTests
{
	[Fact]
	public void TheGameStartsAndLoadsANewGame()
	{
		// Only the first call boots the game; later calls just wait until whatever level is
		// loading has finished.
		StartedGame.Ensure();
		// The bad option is logged and the start goes on.
		Assert.True(StartedGame.Logged("OptionException: Could not convert string `notanumber'"));
		// The file name is the assertion message, so a failure names which of the three settings
		// files was not written.
		foreach (string file in new string[] { Settings.gameSettingsFile, Settings.devGameSettingsFile, Settings.userGameState })
		{
			Assert.True(File.Exists(Path.Combine(DataLocation.localApplicationData, file + SettingsFile.extension)), file);
		}
		Assert.Equal("$", LocaleManager.cultureInfo.NumberFormat.CurrencySymbol);
		Assert.Equal(33, SimulationManager.GetManagers<UnityEngine.MonoBehaviour>().Count);
		Assert.Contains(Singleton<DistrictManager>.instance, SimulationManager.GetManagers<ISimulationManager>());
		// StartedGame's sceneLoaded handler records scene names in load order, so these four must
		// come first and in this order, while InGame may come anywhere later.
		Assert.Equal(new string[] { "LoadingAnimation", "Game", "SunnyLoading", "SunnyPrefabs" }, StartedGame.scenes.GetRange(0, 4));
		Assert.Contains("InGame", StartedGame.scenes);
		Assert.Equal(SimulationManager.UpdateMode.NewGameFromMap, StartedGame.simulation.m_metaData.m_updateMode);
		Assert.True(StartedGame.loading.m_simulationDataLoaded);
	}

	[Fact]
	public void WithTheIntroTheMainMenuLoads()
	{
		// Starter boots once per process, so the intro runs in a program of its own: the README's command.
		ProcessStartInfo start = new ProcessStartInfo("dotnet", "Host.dll --frames=420 --intro");
		// Host.dll is resolved against the test binaries' folder, and stdout is redirected so the
		// printed log can be searched.
		start.WorkingDirectory = AppContext.BaseDirectory;
		start.RedirectStandardOutput = true;
		using (Process host = Process.Start(start))
		{
			// Reading to the end before waiting keeps the child from blocking on a full output
			// pipe.
			string output = host.StandardOutput.ReadToEnd();
			Assert.True(host.WaitForExit(60000));
			int menu = output.IndexOf("Scene loaded: MainMenu (Additive)");
			// menu > 0 requires the MainMenu line to be present; the whole output becomes the
			// failure message.
			Assert.True(output.IndexOf("Scene loaded: IntroScreen (Single)") >= 0 && menu > 0, output);
			Assert.DoesNotContain("Exception", output);
			Assert.Contains("Host: 420 frames run", output);
		}
	}

	[Fact]
	public void ASaveIsWrittenAndLoadedBack()
	{
		StartedGame.Ensure();
		SimulationManager simulation = StartedGame.simulation;
		LoadingManager loading = StartedGame.loading;
		// At least ten frames run, so the save holds a frame index past the start.
		Assert.True(StartedGame.RunUntil(() => simulation.m_currentFrameIndex >= 10));
		// Pausing first keeps the frame index and the instance identifier still between being read
		// here and being saved, so the exact comparisons after the load can hold.
		PauseAndSettle(simulation);
		uint frame = simulation.m_currentFrameIndex;
		string instance = simulation.m_metaData.m_gameInstanceIdentifier;
		string file = Path.Combine(DataLocation.saveLocation, "StartTests" + SaveHelper.SaveExtension);
		try
		{
			// SaveLevel returns before the write is done, so the test waits for the log line
			// instead.
			Assert.NotNull(loading.SaveLevel(file));
			Assert.True(StartedGame.RunUntil(() => StartedGame.Logged("Saved simulation data to: " + file)));
			SimulationMetaData metaData = new SimulationMetaData();
			// With LoadGame as the mode, LoadLevel reads the given asset instead of making a new
			// game from the map.
			metaData.m_updateMode = SimulationManager.UpdateMode.LoadGame;
			Assert.NotNull(loading.LoadLevel(new Package.Asset("StartTests", file, Package.AssetType.Data, false), "Game", "InGame", metaData));
			Assert.True(StartedGame.RunUntil(() => loading.m_loadingComplete && !loading.m_currentlyLoading));
			// The load logs the asset's name, not the file path.
			Assert.True(StartedGame.Logged("Loaded simulation data from: StartTests"));
			Assert.True(loading.m_simulationDataLoaded);
			Assert.Equal(frame, simulation.m_currentFrameIndex);
			Assert.Equal(instance, simulation.m_metaData.m_gameInstanceIdentifier);
			Assert.Equal(SimulationManager.UpdateMode.LoadGame, simulation.m_metaData.m_updateMode);
		}
		finally
		{
			// Unpausing even on failure leaves a running simulation for the later tests.
			simulation.SimulationPaused = false;
			File.Delete(file);
		}
	}

	[Fact]
	public void ASavedCityGetsItsOwnUnitsEventsBandsAndVehiclesBack()
	{
		StartedGame.Ensure();
		LoadingManager loading = StartedGame.loading;
		BuildingManager buildings = Singleton<BuildingManager>.instance;
		CitizenManager citizens = Singleton<CitizenManager>.instance;
		EventManager events = Singleton<EventManager>.instance;
		BuildingInfo shop = SimulationTests.MakeShop("Saved Shop");
		EventInfo band = MilestoneTests.CreateEvent<ConcertAI>("Saved Band");
		ConcertAI concerts = (ConcertAI)band.m_eventAI;
		VehicleManager vehicles = Singleton<VehicleManager>.instance;
		// A vehicle prefab is built by hand, sharing the shop's class, and registered under "Test"
		// so CreateVehicle can use it; the finally block destroys the prefab and both objects.
		GameObject vanObject = new GameObject("Saved Van");
		vanObject.AddComponent<CarTrailerAI>();
		VehicleInfo van = vanObject.AddComponent<VehicleInfo>();
		van.m_class = shop.m_class;
		van.m_generatedInfo = ScriptableObject.CreateInstance<VehicleInfoGen>();
		van.m_generatedInfo.m_size = Vector3.one;
		PrefabCollection<VehicleInfo>.InitializePrefabs("Test", new VehicleInfo[] { van }, null);
		// Zero means nothing made yet, which lets the finally block tell what still needs
		// releasing.
		ushort truck = 0;
		string file = Path.Combine(DataLocation.saveLocation, "StartTestsCity" + SaveHelper.SaveExtension);
		// The unit count is taken before the shop exists, so the end can check that every unit of
		// the shop was freed.
		uint units = citizens.m_units.ItemCount();
		ushort building = 0;
		using HeldSimulation held = new HeldSimulation();
		try
		{
			Randomizer r = new Randomizer(11);
			Assert.True(buildings.CreateBuilding(out building, ref r, shop, new Vector3(-1200f, 0f, 1200f), 0f, 0, 1u));
			Assert.True(events.CreateEvent(out ushort concert, building, band));
			concerts.m_popularity = 30;
			Assert.True(vehicles.CreateVehicle(out truck, ref r, van, new Vector3(-1200f, 0f, 1200f), TransferManager.TransferReason.None, false, false));
			// Tying the truck to the shop is what the later m_ownVehicles assertion relies on.
			van.m_vehicleAI.SetSource(truck, ref vehicles.m_vehicles.m_buffer[truck], building);
			uint head = buildings.m_buildings.m_buffer[building].m_citizenUnits;
			uint withShop = citizens.m_units.ItemCount();
			Assert.NotNull(loading.SaveLevel(file));
			Assert.True(StartedGame.RunUntil(() => StartedGame.Logged("Saved simulation data to: " + file)));
			// A fresh process holds none of them: only the save can bring them back.
			citizens.ReleaseUnits(head);
			events.ReleaseEvent(concert);
			// Resetting the popularity means a value of 30 after the load can only have come from
			// the save.
			concerts.m_popularity = 0;
			SimulationMetaData metaData = new SimulationMetaData();
			metaData.m_updateMode = SimulationManager.UpdateMode.LoadGame;
			Assert.NotNull(loading.LoadLevel(new Package.Asset("StartTestsCity", file, Package.AssetType.Data, false), "Game", "InGame", metaData));
			Assert.True(StartedGame.RunUntil(() => loading.m_loadingComplete && !loading.m_currentlyLoading));
			Assert.Equal(head, buildings.m_buildings.m_buffer[building].m_citizenUnits);
			Assert.Equal(CitizenUnit.Flags.Created, citizens.m_units.m_buffer[head].m_flags & CitizenUnit.Flags.Created);
			// The same count as with the shop means the load restored the shop's units without
			// adding extra ones.
			Assert.Equal(withShop, citizens.m_units.ItemCount());
			Assert.Equal(concert, buildings.m_buildings.m_buffer[building].m_eventIndex);
			Assert.Same(band, events.m_events.m_buffer[concert].Info);
			Assert.Equal(30, concerts.m_popularity);
			Assert.Equal(truck, buildings.m_buildings.m_buffer[building].m_ownVehicles);
			// The truck is released and zeroed before the shop, so the finally block does not
			// release it a second time.
			vehicles.ReleaseVehicle(truck);
			truck = 0;
			// The shop's units are freed once, with the shop.
			buildings.ReleaseBuilding(building);
			building = 0;
			Assert.Equal(units, citizens.m_units.ItemCount());
		}
		finally
		{
			if (building != 0)
			{
				// Units the test freed and no load brought back are not freed twice.
				ref Building b = ref buildings.m_buildings.m_buffer[building];
				if (citizens.m_units.m_buffer[b.m_citizenUnits].m_flags == CitizenUnit.Flags.None)
				{
					b.m_citizenUnits = 0;
				}
				buildings.ReleaseBuilding(building);
			}
			vehicles.ReleaseVehicle(truck);
			SimulationTests.Unload(shop);
			MilestoneTests.DestroyEvent(band);
			PrefabCollection<VehicleInfo>.DestroyPrefabs("Test", new VehicleInfo[] { van }, null);
			UnityEngine.Object.DestroyImmediate(van.m_generatedInfo);
			UnityEngine.Object.DestroyImmediate(vanObject);
			File.Delete(file);
		}
	}

	[Fact]
	public void TheEnginesQuitWithALevelLoadedEndsThroughTheLoadingManager()
	{
		StartedGame.Ensure();
		LoadingManager loading = StartedGame.loading;
		try
		{
			Application.Quit();
			// The game holds the quit back to unload the level on the simulation thread first.
			Assert.False(EngineLoop.quitRequested);
			Assert.True(loading.m_applicationQuitting);
			// The ten-second limit bounds the frames the level unload may take before the engine's
			// quit goes through.
			Assert.True(StartedGame.RunUntil(() => EngineLoop.quitRequested, 10.0));
			Assert.True(StartedGame.Logged("Waiting for simulation to quit..."));
			Assert.False(loading.m_applicationQuitting);
		}
		finally
		{
			// Clearing the flag keeps the engine loop running for later tests.
			EngineLoop.quitRequested = false;
			loading.StopAllCoroutines();
			loading.m_applicationQuitting = false;
			// The quit shut the publisher's services down; the start's are made again, and a new game.
			UnityEngine.Object.DestroyImmediate(PopsManager.instance.gameObject);
			Singleton<PopsManager>.Ensure();
			LoadNewGame();
		}
	}

	// A new game from the map, as the start loads it; false if it did not load.
	private static bool LoadNewGame()
	{
		LoadingManager loading = StartedGame.loading;
		SimulationMetaData metaData = new SimulationMetaData();
		metaData.m_updateMode = SimulationManager.UpdateMode.NewGameFromMap;
		// If LoadLevel returns null, the && skips running frames and false is returned.
		return loading.LoadLevel(null, "Game", "InGame", metaData) != null && StartedGame.RunUntil(() => loading.m_loadingComplete && !loading.m_currentlyLoading);
	}

	[Fact]
	public void ANewGameStartsWithoutTheLastGamesUnitsEventsAndBands()
	{
		StartedGame.Ensure();
		CitizenManager citizens = Singleton<CitizenManager>.instance;
		EventManager events = Singleton<EventManager>.instance;
		EventInfo band = MilestoneTests.CreateEvent<ConcertAI>("Old Band");
		uint unit = 0;
		ushort concert = 0;
		using HeldSimulation held = new HeldSimulation();
		try
		{
			Randomizer r = new Randomizer(3);
			Assert.True(citizens.CreateUnits(out unit, ref r, 0, 0, 5, 0, 0, 0, 0));
			Assert.True(events.CreateEvent(out concert, 0, band));
			((ConcertAI)band.m_eventAI).m_popularity = 20;
			Assert.True(LoadNewGame());
			// The old unit's flags are cleared, and the buffers hold only what a fresh new game
			// holds.
			Assert.Equal(CitizenUnit.Flags.None, citizens.m_units.m_buffer[unit].m_flags);
			Assert.Equal(1u, citizens.m_units.ItemCount());
			Assert.Equal(1, events.m_events.m_size);
			Assert.Equal(0, ((ConcertAI)band.m_eventAI).m_popularity);
		}
		finally
		{
			// The unit is released only if the new game did not already clear it.
			if (unit != 0 && citizens.m_units.m_buffer[unit].m_flags != CitizenUnit.Flags.None)
			{
				citizens.ReleaseUnits(unit);
			}
			events.ReleaseEvent(concert);
			MilestoneTests.DestroyEvent(band);
		}
	}

	[Fact]
	public void TheSimulationTicks()
	{
		StartedGame.Ensure();
		SimulationManager simulation = StartedGame.simulation;
		// Pause, read, unpause, run at least 20 frames, then pause again, so the frame count and
		// the game time are read at one settled point; the frame count may exceed 20.
		PauseAndSettle(simulation);
		uint frame = simulation.m_currentFrameIndex;
		DateTime time = simulation.m_currentGameTime;
		simulation.SimulationPaused = false;
		Assert.True(StartedGame.RunUntil(() => simulation.m_currentFrameIndex >= frame + 20));
		PauseAndSettle(simulation);
		simulation.SimulationPaused = false;
		uint frames = simulation.m_currentFrameIndex - frame;
		// A week of game time passes in 4096 frames.
		Assert.Equal(frames * (TimeSpan.TicksPerDay * 7 / 4096), (simulation.m_currentGameTime - time).Ticks);
		Assert.Equal(simulation.m_currentGameTime, simulation.m_metaData.m_currentDateTime);
		List<ISimulationManager> managers = SimulationManager.GetManagers<ISimulationManager>();
		Assert.Equal(31, managers.Count);
		// Every manager must show a positive average step time; the manager's name is the failure
		// message.
		Assert.All(managers, manager => Assert.True(manager.GetSimulationProfiler().averageStepMilliseconds > 0.0, manager.GetName()));
	}

	[Fact]
	public void EachManagersDataComesBackAsItWasSaved()
	{
		StartedGame.Ensure();
		SimulationManager simulation = StartedGame.simulation;
		Assert.True(StartedGame.RunUntil(() => simulation.m_currentFrameIndex >= 10));
		Dictionary<string, byte[]> saved = null;
		Dictionary<string, byte[]> loaded = null;
		// The action runs on the simulation thread, so the managers do not step while they are
		// snapshotted and round-tripped.
		AsyncTask task = simulation.AddAction(delegate
		{
			saved = ManagersData();
			MemoryStream stream = new MemoryStream();
			// The round trip goes through SimulationManager.Data in memory. The per-manager
			// snapshots taken on each side of it must match byte for byte.
			DataSerializer.Serialize(stream, DataSerializer.Mode.File, BuildConfig.SAVE_DATA_FORMAT_VERSION, new SimulationManager.Data());
			// The stream is rewound so the read starts at the bytes just written.
			stream.Position = 0;
			DataSerializer.Deserialize<SimulationManager.Data>(stream, DataSerializer.Mode.File);
			loaded = ManagersData();
		});
		// SpinUntil only polls and runs no frames, because the simulation thread takes the action
		// by itself.
		Assert.True(SpinWait.SpinUntil(() => task.completedOrFailed, 30000));
		Assert.False(task.failed);
		// Managers with no containers are left out by ManagersData, so they are not counted here.
		Assert.Equal(24, saved.Count);
		List<string> differ = new List<string>();
		foreach (KeyValuePair<string, byte[]> pair in saved)
		{
			// All differing names are collected first, so one failure lists every manager that did
			// not come back intact.
			if (!((ReadOnlySpan<byte>)pair.Value).SequenceEqual(loaded[pair.Key]))
			{
				differ.Add(pair.Key);
			}
		}
		Assert.Empty(differ);
	}

	[Fact]
	public void AddActionRunsOnTheSimulationThread()
	{
		StartedGame.Ensure();
		Thread ranOn = null;
		AsyncTask task = StartedGame.simulation.AddAction(delegate
		{
			ranOn = Thread.CurrentThread;
		});
		// No frame is run: the thread takes the action at once.
		Assert.True(SpinWait.SpinUntil(() => task.completed, 10000));
		Assert.NotSame(Thread.CurrentThread, ranOn);
		// The name check confirms the action ran on the simulation thread itself, not just on some
		// thread other than the test's.
		Assert.Equal("Simulation", ranOn.Name);
	}

	// Pauses the simulation and waits until a paused tick has run, so frame and game time stand still.
	private static void PauseAndSettle(SimulationManager simulation)
	{
		simulation.SimulationPaused = true;
		// Waiting for two ticks past the recorded index means at least one whole tick began after
		// the pause was set, not only one already under way.
		uint tick = simulation.m_currentTickIndex;
		Assert.True(StartedGame.RunUntil(() => simulation.m_currentTickIndex >= tick + 2));
	}

	// Each manager's saved containers, written one after another.
	private static Dictionary<string, byte[]> ManagersData()
	{
		Dictionary<string, byte[]> result = new Dictionary<string, byte[]>();
		foreach (ISimulationManager manager in SimulationManager.GetManagers<ISimulationManager>())
		{
			FastList<IDataContainer> data = new FastList<IDataContainer>();
			manager.GetData(data);
			// A manager with no containers gets no entry at all rather than an empty array.
			if (data.m_size == 0)
			{
				continue;
			}
			MemoryStream stream = new MemoryStream();
			for (int i = 0; i < data.m_size; i++)
			{
				// The containers share one stream, written in order with the save format version,
				// so the comparison covers their concatenation.
				DataSerializer.Serialize(stream, DataSerializer.Mode.File, BuildConfig.SAVE_DATA_FORMAT_VERSION, data.m_buffer[i]);
			}
			// Entries are keyed by manager name, and Add throws if two managers report the same
			// name.
			result.Add(manager.GetName(), stream.ToArray());
		}
		return result;
	}
}
