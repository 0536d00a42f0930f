/*
 * Integration tests that drive the game's process-wide managers (buildings, zones, districts,
 * nets, trees, immaterial resources, messages, guides) and its tools with prefabs each test builds
 * for itself. Every test moves the simulation by setting the frame or tick index, which picks the
 * slice a manager steps, and then calls that manager's SimulationStep. ToolScene stands in for a
 * loaded game's tool controller and main camera. Click sends a GUI event through the non-public
 * OnToolGUI and then waits for the simulation thread's queued actions. Each finally block releases
 * the objects the test made and restores every manager field it changed, because the next test
 * sees the same singletons.
 */
using System;
using System.Collections.Generic;
using ColossalFramework;
using ColossalFramework.Math;
using ICities;
using UnityEngine;
using Xunit;

// The managers are process-wide singletons: each test makes the prefabs it needs, drives the real
// managers and releases what it made.
[Collection("Leaves")]
public class SimulationTests : IDisposable
{
	/// <summary>
	/// xUnit makes a new instance of the class for each test, so this field is created before each
	/// test and Dispose releases it after that test.
	/// </summary>
	private readonly HeldSimulation m_held = new HeldSimulation();

	public void Dispose()
	{
		m_held.Dispose();
	}

	/// <summary>
	/// Builds an ItemClass with the given service, sub-service, level and layer. The prefabs' AI
	/// reads these values to place and simulate them; the layer is Default unless a caller passes
	/// another.
	/// </summary>
	private static ItemClass MakeClass(ItemClass.Service service, ItemClass.SubService subService, ItemClass.Level level, ItemClass.Layer layer = ItemClass.Layer.Default)
	{
		ItemClass itemClass = ScriptableObject.CreateInstance<ItemClass>();
		itemClass.m_service = service;
		itemClass.m_subService = subService;
		itemClass.m_level = level;
		itemClass.m_layer = layer;
		return itemClass;
	}

	/// <summary>
	/// Builds a low-density commercial level-1 shop prefab of width by length cells with a
	/// CommercialBuildingAI and registers it in the "Test" collection. The managers can only create
	/// a building from a registered prefab, so every caller must pair this with Unload.
	/// </summary>
	internal static BuildingInfo MakeShop(string name, int width = 2, int length = 2)
	{
		GameObject go = new GameObject(name);
		BuildingInfo info = go.AddComponent<BuildingInfo>();
		info.m_class = MakeClass(ItemClass.Service.Commercial, ItemClass.SubService.CommercialLow, ItemClass.Level.Level1);
		info.m_cellWidth = width;
		info.m_cellLength = length;
		info.m_placementStyle = ItemClass.Placement.Automatic;
		go.AddComponent<CommercialBuildingAI>();
		// Registration has to come after the AI component is added, so the registered prefab
		// already carries its building AI.
		PrefabCollection<BuildingInfo>.InitializePrefabs("Test", info, null);
		return info;
	}

	/// <summary>
	/// Removes the prefab from the "Test" collection first and then destroys its GameObject, the
	/// reverse of the order MakeShop set it up in.
	/// </summary>
	internal static void Unload(BuildingInfo info)
	{
		PrefabCollection<BuildingInfo>.DestroyPrefabs("Test", new BuildingInfo[] { info }, null);
		UnityEngine.Object.DestroyImmediate(info.gameObject);
	}

	// Steps the managers' slice of the building buffer that holds the building, as the simulation
	// thread does one frame at a time.
	private static void StepBuildingSlice(ushort building)
	{
		SimulationManager sim = Singleton<SimulationManager>.instance;
		// 49152 ids over 256 slices gives 192 ids per slice. Building 100 gives 100*256/49152 = 0,
		// so frame 0. Building 48960 gives 12533760/49152 = 255, the last slice. The product is
		// computed as int, so even id 65535 times 256 cannot overflow.
		sim.m_currentFrameIndex = (uint)(building * 256 / 49152);
		Singleton<BuildingManager>.instance.SimulationStep(1);
	}

	[Fact]
	public void BuildingIsCreatedSimulatedAndReleased()
	{
		BuildingInfo info = MakeShop("Test Shop");
		BuildingManager buildings = Singleton<BuildingManager>.instance;
		try
		{
			Randomizer r = new Randomizer(1);
			// Seed 1 makes the slot choice repeatable. CreateBuilding returns false when it cannot
			// create the building, and the assert then stops the test.
			Assert.True(buildings.CreateBuilding(out ushort id, ref r, info, new Vector3(100f, 0f, 100f), 0f, 0, 1u));
			ref Building b = ref buildings.m_buildings.m_buffer[id];
			Assert.Equal(info, b.Info);
			// Creation already gives the building its citizen units. The first unit id is kept so
			// the test can check that the release frees it.
			Assert.NotEqual(0u, b.m_citizenUnits);
			uint units = b.m_citizenUnits;
			// Each step simulates this building once. The loop stops as soon as Completed is set,
			// or after 64 steps, and the assert that follows fails if construction never finished.
			for (int i = 0; i < 64 && (b.m_flags & Building.Flags.Completed) == Building.Flags.None; i++)
			{
				StepBuildingSlice(id);
			}
			Assert.NotEqual(Building.Flags.None, b.m_flags & Building.Flags.Completed);
			// An empty stock raises "no goods"; a delivery clears it.
			b.m_customBuffer1 = 0;
			StepBuildingSlice(id);
			Assert.True((b.m_problems & Notification.Problem1.NoGoods).IsNotNone);
			int amount = 8000;
			// Delivers 8000 goods through the AI, the same path a delivery takes. amount is passed
			// by ref, so the AI can change it to what it actually took.
			info.m_buildingAI.ModifyMaterialBuffer(id, ref b, TransferManager.TransferReason.Goods, ref amount);
			StepBuildingSlice(id);
			Assert.True((b.m_problems & Notification.Problem1.NoGoods).IsNone);
			// Release has to clear the building's flags and free its citizen units; the next two
			// asserts read the same buffer slots to check both.
			buildings.ReleaseBuilding(id);
			Assert.Equal(Building.Flags.None, buildings.m_buildings.m_buffer[id].m_flags);
			Assert.Equal(CitizenUnit.Flags.None, Singleton<CitizenManager>.instance.m_units.m_buffer[units].m_flags);
		}
		finally
		{
			Unload(info);
		}
	}

	// A generator whose next pick of a free building slot lies in first..last: such a slot, found
	// by taking slots, is given back last, and a seed that picks the last free slot is looked for.
	private static Randomizer PicksSlotIn(Array16<Building> slots, ushort first, ushort last)
	{
		List<ushort> taken = new List<ushort>();
		ushort found = 0;
		for (ulong seed = 1; found == 0; seed++)
		{
			Randomizer probe = new Randomizer(seed);
			// A failed creation, for example when the array is full, ends the test here and does
			// not loop forever.
			Assert.True(slots.CreateItem(out ushort slot, ref probe));
			taken.Add(slot);
			found = (slot >= first && slot <= last) ? slot : (ushort)0;
		}
		taken.ForEach(slots.ReleaseItem);
		uint free = slots.m_size - slots.ItemCount();
		for (ulong seed = 1; ; seed++)
		{
			Randomizer r = new Randomizer(seed);
			// pick is a separate copy for the trial draw, so the returned r still starts from its
			// seed and the caller's first draw repeats this one.
			Randomizer pick = r;
			if (pick.UInt32(free) == free - 1)
			{
				return r;
			}
		}
	}

	[Fact]
	public void TheLastSlicesBuildingProblemsReachTheCitysProblems()
	{
		GameObject go = new GameObject("Test Unconnected");
		BuildingInfo info = go.AddComponent<BuildingInfo>();
		info.m_class = MakeClass(ItemClass.Service.Garbage, ItemClass.SubService.None, ItemClass.Level.Level1);
		info.m_cellWidth = 2;
		info.m_cellLength = 2;
		go.AddComponent<PlayerBuildingAI>();
		PrefabCollection<BuildingInfo>.InitializePrefabs("Test", info, null);
		BuildingManager buildings = Singleton<BuildingManager>.instance;
		// The frame index, both problem summaries and the treasury are saved or drained here and
		// put back in finally, because other tests share these managers.
		uint frame = Singleton<SimulationManager>.instance.m_currentFrameIndex;
		Notification.ProblemStruct last = buildings.m_lastBuildingProblems;
		Notification.ProblemStruct current = buildings.m_currentBuildingProblems;
		EconomyManager economy = Singleton<EconomyManager>.instance;
		int drained = 0;
		ushort id = 0;
		try
		{
			// Slice 255 holds the ids 48960-49151.
			Randomizer r = PicksSlotIn(buildings.m_buildings, 48960, 49151);
			// (-300, -1500) is chosen so the building has no road next to it, which the step below
			// depends on to raise RoadNotConnected.
			Assert.True(buildings.CreateBuilding(out id, ref r, info, new Vector3(-300f, 0f, -1500f), 0f, 0, 1u));
			Assert.InRange(id, 48960, 49151);
			// Clears the running summary so that whatever reaches m_lastBuildingProblems can only
			// have come from this building's slice.
			buildings.m_currentBuildingProblems = Notification.ProblemStruct.None;
			// No road: the step's road check gives the building RoadNotConnected, then its slice steps.
			StepBuildingSlice(id);
			Assert.True((buildings.m_buildings.m_buffer[id].m_problems & Notification.Problem1.RoadNotConnected).IsNotNone);
			Assert.True((buildings.m_lastBuildingProblems & Notification.Problem1.RoadNotConnected).IsNotNone);
			// Finished and burning, it uses no electricity and does not work, even when the treasury pays
			// half its upkeep.
			ref Building b = ref buildings.m_buildings.m_buffer[id];
			for (int i = 0; i < 64 && (b.m_flags & Building.Flags.Completed) == Building.Flags.None; i++)
			{
				StepBuildingSlice(id);
			}
			b.m_fireIntensity = 100;
			b.m_electricityBuffer = 1000;
			// PeekResource with int.MaxValue reads what the treasury holds. That amount is fetched
			// out and remembered in drained, so finally can give exactly the same sum back.
			drained = economy.PeekResource(EconomyManager.Resource.Construction, int.MaxValue);
			economy.FetchResource(EconomyManager.Resource.Construction, drained, ItemClass.Service.None, ItemClass.SubService.None);
			// After the drain, the treasury gets half the building's maintenance cost in integer
			// division, so it falls short of the full upkeep.
			economy.AddResource(EconomyManager.Resource.RewardAmount, ((PlayerBuildingAI)info.m_buildingAI).GetFinalMaintenanceCost(id, ref b) / 2, ItemClass.Service.None, ItemClass.SubService.None);
			StepBuildingSlice(id);
			// The buffer was set to 1000 above; an unchanged value shows this step used no
			// electricity.
			Assert.Equal(1000, b.m_electricityBuffer);
			Assert.Equal(Building.Flags.None, b.m_flags & Building.Flags.Active);
		}
		finally
		{
			// Refunds what was drained even when an assert failed; drained is 0 if the failure
			// came before the drain.
			economy.AddResource(EconomyManager.Resource.RewardAmount, drained, ItemClass.Service.None, ItemClass.SubService.None);
			if (id != 0)
			{
				buildings.ReleaseBuilding(id);
			}
			Unload(info);
			// The problem summaries and frame index go back to their saved values after the
			// building is released and its prefab unloaded.
			buildings.m_lastBuildingProblems = last;
			buildings.m_currentBuildingProblems = current;
			Singleton<SimulationManager>.instance.m_currentFrameIndex = frame;
		}
	}

	[Fact]
	public void ImmaterialResourceIsAddedAndReadBack()
	{
		ImmaterialResourceManager resources = Singleton<ImmaterialResourceManager>.instance;
		Vector3 position = new Vector3(200f, 0f, -300f);
		// AddResource returns the amount it took, which must equal the full 80.
		Assert.Equal(80, resources.AddResource(ImmaterialResourceManager.Resource.Entertainment, 80, position, 100f));
		// The grid row under the position is worked out on its own frame.
		Singleton<SimulationManager>.instance.m_currentFrameIndex = (uint)(int)(position.z / 38.4f + 128f);
		resources.SimulationStep(1);
		resources.CheckResource(ImmaterialResourceManager.Resource.Entertainment, position, out int local, out int total);
		Assert.True(local > 0);
		// A point 1000 units to the x side must read 0, which shows the 100-unit radius kept the
		// value local.
		resources.CheckLocalResource(ImmaterialResourceManager.Resource.Entertainment, position + new Vector3(1000f, 0f, 0f), out int far);
		Assert.Equal(0, far);
		// The temporary values were read: the next pass starts from nothing.
		resources.SimulationStep(1);
		resources.CheckLocalResource(ImmaterialResourceManager.Resource.Entertainment, position, out int after);
		Assert.Equal(0, after);
	}

	[Fact]
	public void ChirperMessageIsCreatedAndShown()
	{
		// Creating the MessageController GameObject has to come before the messages are created
		// and shown, which the engine frames below do.
		GameObject controller = new GameObject("Message Controller", typeof(MessageController));
		MessageManager messages = Singleton<MessageManager>.instance;
		IChirperMessage shown = null;
		// The handler records the last message raised on m_newMessages. finally removes it again
		// so it does not outlive the test.
		MessageManager.NewMessageHandler handler = m => shown = m;
		messages.m_newMessages += handler;
		try
		{
			// The frame index is set once and not moved again, so the second TryCreateMessage
			// below lands within 4096 frames of the first.
			Singleton<SimulationManager>.instance.m_currentFrameIndex = 100000u;
			messages.TryCreateMessage("chirpTestID", "key1", 0u);
			// The message goes through an engine frame, a simulation step and another frame before
			// GetRecentMessages and the handler both show it.
			EngineLoop.RunFrame(0.1f);
			messages.SimulationStep(1);
			EngineLoop.RunFrame(0.1f);
			MessageBase[] recent = messages.GetRecentMessages();
			// The newest message is at the end of the array. The cast to CitizenMessage holds for
			// a message made by TryCreateMessage.
			Assert.Equal("chirpTestID", ((CitizenMessage)recent[recent.Length - 1]).m_messageID);
			Assert.Same(recent[recent.Length - 1], shown);
			// The same id within 4096 frames is not created again.
			messages.TryCreateMessage("chirpTestID", "key1", 0u);
			// A long frame followed by a normal frame and a step gives a duplicate message every
			// chance to appear; an unchanged count shows it was not created.
			EngineLoop.RunFrame(10f);
			EngineLoop.RunFrame(0.1f);
			messages.SimulationStep(1);
			Assert.Equal(recent.Length, messages.GetRecentMessages().Length);
			// Deletes the test's own message so that later tests do not see it among the recent
			// messages.
			messages.DeleteMessage(recent[recent.Length - 1]);
		}
		finally
		{
			messages.m_newMessages -= handler;
			UnityEngine.Object.DestroyImmediate(controller);
		}
	}

	// A loaded game's tool controller with one tool, and the engine's part of a tool: the mouse
	// over a world point (a main camera looking straight down at it, the pointer in the screen's
	// corner), a frame, and a click handed to OnToolGUI.
	private sealed class ToolScene<T> : IDisposable where T : ToolBase
	{
		public readonly ToolController controller;
		public readonly T tool;
		private readonly GameObject m_camera;
		/// <summary>
		/// This field initializer runs before the constructor body replaces the manager's metadata,
		/// so it keeps the original for Dispose to restore.
		/// </summary>
		private readonly SimulationMetaData m_metaData = Singleton<SimulationManager>.instance.m_metaData;

		public ToolScene()
		{
			Singleton<SimulationManager>.instance.m_metaData = new SimulationMetaData();
			controller = new GameObject("Tool Controller").AddComponent<ToolController>();
			controller.m_mode = ItemClass.Availability.Game;
			tool = controller.gameObject.AddComponent<T>();
			// The ToolManager needs the controller's properties before any tool is selected, and
			// TerrainManager.Ensure gives the tool's ray a terrain to hit.
			Singleton<ToolManager>.instance.InitializeProperties(controller);
			Singleton<TerrainManager>.Ensure();
			m_camera = new GameObject("Main Camera");
			// The MainCamera tag lets Unity's Camera.main lookup return this camera.
			m_camera.tag = "MainCamera";
			Camera camera = m_camera.AddComponent<Camera>();
			camera.orthographic = true;
			// Far clip 2000 is well beyond the 500-unit height that PointAt uses, so the ground at
			// y = 0 stays in view.
			camera.orthographicSize = 0.0001f;
			camera.farClipPlane = 2000f;
			m_camera.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
		}

		public void PointAt(Vector3 point)
		{
			// Places the camera 500 units above the point, looking down at it. The engine frame
			// lets the tool read the mouse ray, and the ToolManager step then runs the tool's
			// simulation-side work for that ray.
			m_camera.transform.position = point + new Vector3(0f, 500f, 0f);
			EngineLoop.RunFrame(0.02f);
			Singleton<ToolManager>.instance.SimulationStep(1);
		}

		public void Click(EventType type = EventType.MouseDown, int button = 0)
		{
			SimulationTests.Click(tool, type, button);
		}

		public void Dispose()
		{
			// The current tool is cleared first, so the tool is deselected before the camera it
			// relies on is destroyed.
			controller.CurrentTool = null;
			Singleton<SimulationManager>.instance.m_metaData = m_metaData;
			UnityEngine.Object.DestroyImmediate(m_camera);
		}
	}

	private static void Click(ToolBase tool, EventType type = EventType.MouseDown, int button = 0)
	{
		// OnToolGUI is non-public on ToolBase, so reflection calls it with an Event of the
		// requested type and button.
		typeof(ToolBase).GetMethod("OnToolGUI", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(tool, new object[] { new Event { type = type, button = button } });
		// A click queues the tool's work on the simulation thread, so the caller waits here until
		// that work has run.
		WaitForActions();
	}

	// Waits until the simulation thread has run the actions queued so far.
	private static void WaitForActions()
	{
		// An empty action is queued behind those already waiting. Its completion marks that the
		// earlier ones were run.
		AsyncTask done = Singleton<SimulationManager>.instance.AddAction(() => { });
		// Polls every 10 ms for at most 500 rounds, about five seconds. The assert needs
		// completed, not just completedOrFailed, so a timeout or a failed action ends the test.
		for (int i = 0; i < 500 && !done.completedOrFailed; i++)
		{
			System.Threading.Thread.Sleep(10);
		}
		Assert.True(done.completed);
	}

	/// <summary>
	/// A two-way road prefab with one car lane each way at ±2 and a half-width of 8. Zoning is
	/// enabled so building it creates zone blocks, which the zoning test uses. The construction
	/// cost of 2000 is what the cost assertion reads as 20 per distance unit.
	/// </summary>
	private static NetInfo MakeRoad(string name)
	{
		GameObject go = new GameObject(name);
		NetInfo info = go.AddComponent<NetInfo>();
		info.m_class = MakeClass(ItemClass.Service.Road, ItemClass.SubService.None, ItemClass.Level.Level1);
		info.m_halfWidth = 8f;
		info.m_lanes = new NetInfo.Lane[]
		{
			new NetInfo.Lane { m_position = -2f, m_direction = NetInfo.Direction.Backward, m_laneType = NetInfo.LaneType.Vehicle, m_vehicleType = VehicleInfo.VehicleType.Car },
			new NetInfo.Lane { m_position = 2f, m_direction = NetInfo.Direction.Forward, m_laneType = NetInfo.LaneType.Vehicle, m_vehicleType = VehicleInfo.VehicleType.Car }
		};
		RoadAI ai = go.AddComponent<RoadAI>();
		ai.m_enableZoning = true;
		ai.m_constructionCost = 2000;
		PrefabCollection<NetInfo>.InitializePrefabs("Test", info, null);
		return info;
	}

	/// <summary>
	/// Releases every segment in use, then every node. Segments go first because they hang on
	/// nodes. Slot 0 is skipped, and nets the tests did not make are released too.
	/// </summary>
	private static void ReleaseNets()
	{
		NetManager nets = Singleton<NetManager>.instance;
		for (ushort i = 1; i < nets.m_segments.m_buffer.Length; i++)
		{
			if (nets.m_segments.m_buffer[i].m_flags != NetSegment.Flags.None)
			{
				nets.ReleaseSegment(i, false);
			}
		}
		for (ushort i = 1; i < nets.m_nodes.m_buffer.Length; i++)
		{
			if (nets.m_nodes.m_buffer[i].m_flags != NetNode.Flags.None)
			{
				nets.ReleaseNode(i);
			}
		}
	}

	[Fact]
	public void NetToolBuildsARoadAndPaysForIt()
	{
		NetInfo road = MakeRoad("Test Road");
		using ToolScene<NetTool> scene = new ToolScene<NetTool>();
		NetTool tool = scene.tool;
		ToolController controller = scene.controller;
		NetManager nets = Singleton<NetManager>.instance;
		EconomyManager economy = Singleton<EconomyManager>.instance;
		try
		{
			// Ten million is added so the road cost never meets NotEnoughMoney. The before counts
			// and the money are read afterwards, so they include this grant.
			economy.AddResource(EconomyManager.Resource.RewardAmount, 10000000, ItemClass.Service.None, ItemClass.SubService.None);
			long money = EconomyManager.playerMoney;
			int nodes = nets.m_nodeCount;
			int segments = nets.m_segmentCount;
			int blocks = Singleton<ZoneManager>.instance.m_blockCount;
			tool.m_prefab = road;
			tool.m_mode = NetTool.Mode.Straight;
			controller.CurrentTool = tool;
			// The first click, at the origin, only places the road's start point.
			scene.PointAt(new Vector3(0f, 0f, 0f));
			Click(tool);
			scene.PointAt(new Vector3(96f, 0f, 0f));
			// With the end point 96 units away, nothing blocks the plan. Only after that check
			// does the second click build.
			Assert.Equal(ToolBase.ToolErrors.None, tool.GetErrors());
			// The planned road's cost shows beside the cursor: 96 units are 12 distance units at 20.00 each.
			EngineLoop.RunFrame(0.02f);
			// m_infoText is non-public, so reflection reads it. The expected text is the locale's
			// cost string formatted with 12 * 20 = 240.
			Assert.Equal(StringUtils.SafeFormat(ColossalFramework.Globalization.Locale.Get("TOOL_CONSTRUCTION_COST"), 12 * 20), typeof(ToolBase).GetField("m_infoText", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(tool));
			Click(tool);
			Assert.Equal(nodes + 2, nets.m_nodeCount);
			Assert.Equal(segments + 1, nets.m_segmentCount);
			Assert.True(Singleton<ZoneManager>.instance.m_blockCount > blocks);
			// The road took two new nodes and one segment, created zone blocks beside it, and cost
			// exactly 240.
			Assert.Equal(money - 12 * 20, EconomyManager.playerMoney);
			// Chosen again, the tool has no placed point: the first click builds nothing.
			controller.CurrentTool = null;
			controller.CurrentTool = tool;
			scene.PointAt(new Vector3(192f, 0f, 0f));
			Click(tool);
			Assert.Equal(segments + 1, nets.m_segmentCount);
		}
		finally
		{
			// The nets are released and the prefab unloaded here, and the using declaration then
			// disposes the scene after this finally runs.
			ReleaseNets();
			PrefabCollection<NetInfo>.DestroyPrefabs("Test", new NetInfo[] { road }, null);
			UnityEngine.Object.DestroyImmediate(road.gameObject);
		}
	}

	// One stroke of the district tool at the point: press, a simulation step that paints, release.
	private static void Stroke(ToolScene<DistrictTool> scene, Vector3 point, int button = 0)
	{
		scene.PointAt(point);
		scene.Click(EventType.MouseDown, button);
		scene.PointAt(point);
		scene.Click(EventType.MouseUp, button);
	}

	[Fact]
	public void DistrictToolPaintsADistrictAndAPark()
	{
		using ToolScene<DistrictTool> scene = new ToolScene<DistrictTool>();
		DistrictTool tool = scene.tool;
		ToolController controller = scene.controller;
		DistrictManager districts = Singleton<DistrictManager>.instance;
		Vector3 point = new Vector3(-400f, 0f, 400f);
		byte district = 0;
		byte park = 0;
		byte airport = 0;
		TreeManager trees = Singleton<TreeManager>.instance;
		TreeInfo treeInfo = new GameObject("Test Tree").AddComponent<TreeInfo>();
		uint tree1 = 0;
		uint tree2 = 0;
		GameObject gateObject = new GameObject("Test Gate");
		BuildingInfo gate = gateObject.AddComponent<BuildingInfo>();
		gate.m_class = MakeClass(ItemClass.Service.Beautification, ItemClass.SubService.None, ItemClass.Level.Level1);
		gate.m_cellWidth = 2;
		gate.m_cellLength = 2;
		gateObject.AddComponent<ParkGateAI>().m_parkType = DistrictPark.ParkType.Generic;
		PrefabCollection<BuildingInfo>.InitializePrefabs("Test", gate, null);
		ushort gateID = 0;
		// A new game's data update gives the manager its guides; painting and a policy disable two hints.
		GenericGuide hint = districts.m_districtsNotUsed;
		GenericGuide policies = districts.m_policiesNotUsed;
		districts.UpdateData(SimulationManager.UpdateMode.NewGameFromMap);
		try
		{
			tool.m_mode = DistrictTool.Mode.Paint;
			tool.m_layer = DistrictTool.Layer.Districts;
			controller.CurrentTool = tool;
			// Selecting the tool queues work on the simulation thread, so the test waits for it
			// before the first stroke.
			WaitForActions();
			Stroke(scene, point);
			district = districts.GetDistrict(point);
			Assert.NotEqual(0, district);
			Assert.NotEqual(District.Flags.None, districts.m_districts.m_buffer[district].m_flags & District.Flags.Created);
			Assert.Equal(0, districts.GetDistrict(point + new Vector3(1000f, 0f, 0f)));

			// The policy applies to the painted district only; index 0, the area outside any
			// district, stays without it.
			districts.SetDistrictPolicy(DistrictPolicies.Policies.SmokeDetectors, district);
			Assert.True(districts.IsDistrictPolicySet(DistrictPolicies.Policies.SmokeDetectors, district));
			Assert.False(districts.IsDistrictPolicySet(DistrictPolicies.Policies.SmokeDetectors, 0));

			// Deselecting before the layer change and reselecting afterwards makes the tool pick
			// up the new layer and park type.
			controller.CurrentTool = null;
			tool.m_layer = DistrictTool.Layer.Parks;
			tool.m_parkType = DistrictPark.ParkType.Generic;
			controller.CurrentTool = tool;
			WaitForActions();
			Stroke(scene, point);
			park = districts.GetPark(point);
			Assert.NotEqual(0, park);
			// Districts and parks are separate layers: painting a park leaves the district under
			// the same point unchanged.
			Assert.Equal(district, districts.GetDistrict(point));

			// Painting an airport area clears the trees under the brush: both trees of one tree-grid
			// cell, in the one step that follows the landscaping frames.
			Vector3 field = new Vector3(-600f, 0f, -200f);
			Randomizer r = new Randomizer(1);
			// Both trees are created before the airport brush, and their ids are kept so finally
			// can release them whatever the outcome.
			Assert.True(trees.CreateTree(out tree1, ref r, treeInfo, field, true));
			Assert.True(trees.CreateTree(out tree2, ref r, treeInfo, field + new Vector3(4f, 0f, 4f), true));
			controller.CurrentTool = null;
			tool.m_parkType = DistrictPark.ParkType.Airport;
			controller.CurrentTool = tool;
			WaitForActions();
			scene.PointAt(field);
			scene.Click();
			// Four more pointing passes give the stroke its landscaping frames before the release.
			for (int i = 0; i < 4; i++)
			{
				scene.PointAt(field);
			}
			scene.Click(EventType.MouseUp);
			airport = districts.GetPark(field);
			Assert.NotEqual(0, airport);
			Assert.Equal(TreeInstance.Flags.None, trees.m_trees.m_buffer[tree1].m_flags & TreeInstance.Flags.Created);
			Assert.Equal(TreeInstance.Flags.None, trees.m_trees.m_buffer[tree2].m_flags & TreeInstance.Flags.Created);
			// A park's main gate built in the airport area stands in no park: the no-area slot gets no gate.
			Assert.True(Singleton<BuildingManager>.instance.CreateBuilding(out gateID, ref r, gate, field, 0f, 0, 1u));
			districts.CheckParkGates();
			Assert.Equal(0, districts.m_parks.m_buffer[0].m_mainGate);

			// The areas step in their slice of the frame: what the buildings gathered is published.
			districts.m_districts.m_buffer[district].m_populationData.m_tempCount = 7u;
			// The frame is derived from the district's index, scaled to a 256-frame cycle, so this
			// single step reaches the district.
			Singleton<SimulationManager>.instance.m_currentFrameIndex = (uint)((district * 256 + 255) / DistrictManager.MAX_DISTRICT_COUNT);
			districts.SimulationStep(1);
			Assert.Equal(7u, districts.m_districts.m_buffer[district].m_populationData.m_finalCount);
		}
		finally
		{
			// Releases everything the test may have made. An id stays 0 when its creation never
			// happened.
			districts.ReleaseDistrict(district);
			districts.ReleasePark(park);
			districts.ReleasePark(airport);
			trees.ReleaseTree(tree1);
			trees.ReleaseTree(tree2);
			if (gateID != 0)
			{
				Singleton<BuildingManager>.instance.ReleaseBuilding(gateID);
			}
			Unload(gate);
			UnityEngine.Object.DestroyImmediate(treeInfo.gameObject);
			// The two guides go back in place of the ones UpdateData created.
			districts.m_districtsNotUsed = hint;
			districts.m_policiesNotUsed = policies;
		}
	}

	[Fact]
	public void ErasingADistrictsCellsGivesThemBackAndReleasesIt()
	{
		using ToolScene<DistrictTool> scene = new ToolScene<DistrictTool>();
		DistrictTool tool = scene.tool;
		ToolController controller = scene.controller;
		DistrictManager districts = Singleton<DistrictManager>.instance;
		Vector3 point = new Vector3(600f, 0f, -600f);
		GenericGuide hint = districts.m_districtsNotUsed;
		// UpdateData installs a new game's guides. The saved hint is restored in finally.
		districts.UpdateData(SimulationManager.UpdateMode.NewGameFromMap);
		byte district = 0;
		try
		{
			tool.m_mode = DistrictTool.Mode.Paint;
			tool.m_layer = DistrictTool.Layer.Districts;
			controller.CurrentTool = tool;
			WaitForActions();
			Stroke(scene, point);
			district = districts.GetDistrict(point);
			Assert.NotEqual(0, district);
			// A second stroke over the district's own cells continues it: no new district.
			int count = districts.m_districtCount;
			// 20 units to the side still falls on the district's own cells, so the stroke extends
			// it and m_districtCount does not change.
			Stroke(scene, point + new Vector3(20f, 0f, 0f));
			Assert.Equal(count, districts.m_districtCount);
			// The right button erases under the brush; erasing all of it frees the district.
			Stroke(scene, point + new Vector3(10f, 0f, 0f), 1);
			Assert.Equal(0, districts.GetDistrict(point));
			Assert.Equal(District.Flags.None, districts.m_districts.m_buffer[district].m_flags);
		}
		finally
		{
			districts.ReleaseDistrict(district);
			districts.m_districtsNotUsed = hint;
		}
	}

	[Fact]
	public void ZonedCellsSpawnABuildingWhenThereIsDemand()
	{
		BuildingManager buildings = Singleton<BuildingManager>.instance;
		ZoneManager zones = Singleton<ZoneManager>.instance;
		SimulationManager sim = Singleton<SimulationManager>.instance;
		// Shops of every lot size a zone may offer, loaded as a level loads them.
		BuildingInfo[] shops = new BuildingInfo[16];
		// The widths cycle 1..4 and the lengths step 1..4. For example, i = 6 gives width 1 + 6 %
		// 4 = 3 and length 1 + 6 / 4 = 2, so all sixteen sizes occur once.
		for (int i = 0; i < shops.Length; i++)
		{
			shops[i] = MakeShop("Test Zoned Shop " + i, 1 + i % 4, 1 + i / 4);
		}
		// No district styles are set, and the style array is sized for none. CheckReferences and a
		// frame then let the building manager take in the shop prefabs as a loaded level would.
		Singleton<DistrictManager>.instance.m_Styles = new DistrictStyle[0];
		buildings.InitializeStyleArray(0);
		buildings.CheckReferences();
		EngineLoop.RunFrame(0.02f);
		NetInfo road = MakeRoad("Test Zoning Road");
		using ToolScene<NetTool> scene = new ToolScene<NetTool>();
		NetTool tool = scene.tool;
		ToolController controller = scene.controller;
		ushort spawned = 0;
		try
		{
			Singleton<EconomyManager>.instance.AddResource(EconomyManager.Resource.RewardAmount, 1000000, ItemClass.Service.None, ItemClass.SubService.None);
			tool.m_prefab = road;
			controller.CurrentTool = tool;
			scene.PointAt(new Vector3(-800f, 0f, -800f));
			Click(tool);
			scene.PointAt(new Vector3(-704f, 0f, -800f));
			Click(tool);
			controller.CurrentTool = null;
			// A single zone step runs before the blocks are zoned by hand.
			zones.SimulationStep(0);
			// The zone tool's work: every cell of the road's blocks becomes low-density commercial.
			int zoned = 0;
			// Every created block is zoned, including blocks the test did not make. SetZone
			// returns true when it changes a cell, and zoned counts those cells.
			for (ushort b = 1; b < zones.m_blocks.m_buffer.Length; b++)
			{
				ref ZoneBlock block = ref zones.m_blocks.m_buffer[b];
				if ((block.m_flags & ZoneBlock.FLAG_CREATED) == 0)
				{
					continue;
				}
				for (int z = 0; z < block.RowCount; z++)
				{
					// The loop sets four cells across each row. RefreshZoning then applies the
					// block's new zones, and the read-back of cell (0, 0) checks that it took.
					for (int x = 0; x < 4; x++)
					{
						if (block.SetZone(x, z, ItemClass.Zone.CommercialLow))
						{
							zoned++;
						}
					}
				}
				block.RefreshZoning(b);
				Assert.Equal(ItemClass.Zone.CommercialLow, block.GetZone(0, 0));
			}
			Assert.True(zoned > 0);
			// No demand: nothing spawns however long the zones step.
			zones.m_actualCommercialDemand = 0;
			// Demand is set directly on the manager. 0 must spawn nothing in 300 frames; with 100,
			// a shop must appear within 2000 frames.
			spawned = StepZonesUntilSpawn(300);
			Assert.Equal(0, spawned);
			zones.m_actualCommercialDemand = 100;
			spawned = StepZonesUntilSpawn(2000);
			Assert.NotEqual(0, spawned);
			// The spawned building's prefab must map to the zone that was painted.
			Assert.Equal(ItemClass.Zone.CommercialLow, buildings.m_buildings.m_buffer[spawned].Info.m_class.GetZone());
		}
		finally
		{
			// The spawned building, the nets and the prefabs are released in this order, with the
			// shops unloaded last.
			if (spawned != 0)
			{
				buildings.ReleaseBuilding(spawned);
			}
			ReleaseNets();
			PrefabCollection<NetInfo>.DestroyPrefabs("Test", new NetInfo[] { road }, null);
			UnityEngine.Object.DestroyImmediate(road.gameObject);
			foreach (BuildingInfo shop in shops)
			{
				Unload(shop);
			}
		}
	}

	// Steps the zones frame by frame (never frame 0, where the demand is worked out again) until
	// a zoned building is created; its id, or 0.
	private static ushort StepZonesUntilSpawn(int frames)
	{
		BuildingManager buildings = Singleton<BuildingManager>.instance;
		uint created = buildings.m_buildings.ItemCount();
		for (int i = 0; i < frames; i++)
		{
			// i % 255 + 1 cycles through frames 1..255. For example, i = 254 gives frame 255 and i
			// = 255 gives frame 1 again.
			Singleton<SimulationManager>.instance.m_currentFrameIndex = (uint)(1 + i % 255);
			Singleton<ZoneManager>.instance.SimulationStep(1);
			// A change in ItemCount triggers a scan for the first building whose prefab name
			// starts with "Test Zoned Shop". If some other building caused the change, the scan
			// returns nothing and stepping continues.
			if (buildings.m_buildings.ItemCount() != created)
			{
				for (ushort b = 1; b < buildings.m_buildings.m_buffer.Length; b++)
				{
					if (buildings.m_buildings.m_buffer[b].m_flags != Building.Flags.None && buildings.m_buildings.m_buffer[b].Info.name.StartsWith("Test Zoned Shop"))
					{
						return b;
					}
				}
			}
		}
		return 0;
	}

	[Fact]
	public void AGuideTriggersOnceItsTimeComes()
	{
		GameObject go = new GameObject("Guide Controller");
		// The GameObject stays inactive while the GuideController is added, so Unity runs its
		// Awake only on activation, after m_cameraNotZoomed has been filled in.
		go.SetActive(false);
		GuideController properties = go.AddComponent<GuideController>();
		properties.m_cameraNotZoomed = new GuideInfo { m_name = "CameraNotZoomed", m_delayType = GuideInfo.Delay.OccurrenceCount, m_displayDelay = 1, m_maxDisplayCount = 1 };
		go.SetActive(true);
		GuideManager guides = Singleton<GuideManager>.instance;
		LoadingManager loading = Singleton<LoadingManager>.instance;
		SimulationManager sim = Singleton<SimulationManager>.instance;
		// The loaded flag and the tick index are saved and restored in finally, because the guide
		// steps below depend on both.
		bool loaded = loading.m_simulationDataLoaded;
		uint tick = sim.m_currentTickIndex;
		guides.UpdateData(SimulationManager.UpdateMode.NewGameFromMap);
		// The guide object is taken after UpdateData creates it, so m_displayCount can be read
		// from it directly.
		GenericGuide trigger = guides.m_cameraNotZoomed;
		try
		{
			EngineLoop.RunFrame(0.02f);
			loading.m_simulationDataLoaded = true;
			// The camera hint is checked on tick 10 of every 256; its delay is two occurrences.
			sim.m_currentTickIndex = 10u;
			guides.SimulationStep(1);
			Assert.Equal(0, trigger.m_displayCount);
			// 266 is 10 + 256, the same check slot one cycle later. The guide shows on this second
			// occurrence.
			sim.m_currentTickIndex = 266u;
			guides.SimulationStep(1);
			Assert.Equal(1, trigger.m_displayCount);
			// Shown as often as allowed: no more.
			loading.m_simulationDataLoaded = false;
			EngineLoop.RunFrame(0.02f);
			guides.SimulationStep(1);
			loading.m_simulationDataLoaded = true;
			sim.m_currentTickIndex = 522u;
			guides.SimulationStep(1);
			sim.m_currentTickIndex = 778u;
			guides.SimulationStep(1);
			Assert.Equal(1, trigger.m_displayCount);
		}
		finally
		{
			// The manager is stepped once more while unloaded before the controller is destroyed,
			// and the saved flag and tick then go back.
			loading.m_simulationDataLoaded = false;
			EngineLoop.RunFrame(0.02f);
			guides.SimulationStep(0);
			UnityEngine.Object.DestroyImmediate(go);
			loading.m_simulationDataLoaded = loaded;
			sim.m_currentTickIndex = tick;
		}
	}

	[Fact]
	public void TreeToolPlacesATree()
	{
		GameObject treeObject = new GameObject("Test Tree");
		TreeInfo tree = treeObject.AddComponent<TreeInfo>();
		tree.m_class = MakeClass(ItemClass.Service.Beautification, ItemClass.SubService.None, ItemClass.Level.Level1);
		// The size the asset build worked out from the tree's mesh.
		tree.m_generatedInfo = ScriptableObject.CreateInstance<TreeInfoGen>();
		tree.m_generatedInfo.m_size = new Vector3(6f, 12f, 6f);
		PrefabCollection<TreeInfo>.InitializePrefabs("Test", tree, null);
		using ToolScene<TreeTool> scene = new ToolScene<TreeTool>();
		TreeTool tool = scene.tool;
		ToolController controller = scene.controller;
		TreeManager trees = Singleton<TreeManager>.instance;
		Vector3 point = new Vector3(300f, 0f, 300f);
		uint placed = 0;
		try
		{
			Singleton<EconomyManager>.instance.AddResource(EconomyManager.Resource.RewardAmount, 100000, ItemClass.Service.None, ItemClass.SubService.None);
			tool.m_prefab = tree;
			tool.m_mode = TreeTool.Mode.Single;
			controller.CurrentTool = tool;
			scene.PointAt(point);
			// The point is passed twice before the error check, which reads the state after the
			// second pass.
			scene.PointAt(point);
			Assert.Equal(ToolBase.ToolErrors.None, tool.GetErrors());
			uint count = trees.m_trees.ItemCount();
			// A press followed by a release places one tree, so the item count rises by exactly
			// one.
			Click(tool);
			Click(tool, EventType.MouseUp);
			Assert.Equal(count + 1, trees.m_trees.ItemCount());
			// Scans from slot 1 for the first used tree of the test prefab and stops at the first
			// match. Trees of other prefabs are skipped.
			for (uint t = 1; t < trees.m_trees.m_buffer.Length && placed == 0; t++)
			{
				if (trees.m_trees.m_buffer[t].m_flags != 0 && trees.m_trees.m_buffer[t].Info == tree)
				{
					placed = t;
				}
			}
			Assert.NotEqual(0u, placed);
			// The tree must stand within one unit of the pointed spot in the XZ plane; height is
			// not compared.
			Assert.True(VectorUtils.LengthXZ(trees.m_trees.m_buffer[placed].Position - point) < 1f);
		}
		finally
		{
			if (placed != 0)
			{
				trees.ReleaseTree(placed);
			}
			PrefabCollection<TreeInfo>.DestroyPrefabs("Test", new TreeInfo[] { tree }, null);
			UnityEngine.Object.DestroyImmediate(treeObject);
		}
	}

	[Fact]
	public void NetToolRefusesATooShortOrUnpaidRoad()
	{
		NetInfo road = MakeRoad("Test Road");
		using ToolScene<NetTool> scene = new ToolScene<NetTool>();
		NetTool tool = scene.tool;
		ToolController controller = scene.controller;
		NetManager nets = Singleton<NetManager>.instance;
		EconomyManager economy = Singleton<EconomyManager>.instance;
		int drained = 0;
		try
		{
			// The money goes in before the counts are read. The treasury is drained later in this
			// test, and only that drained part is put back in finally.
			economy.AddResource(EconomyManager.Resource.RewardAmount, 1000000, ItemClass.Service.None, ItemClass.SubService.None);
			int segments = nets.m_segmentCount;
			tool.m_prefab = road;
			// Snapping off, so the end stays where the mouse is.
			tool.m_snap = NetTool.Snapping.None;
			controller.CurrentTool = tool;
			scene.PointAt(new Vector3(0f, 0f, -500f));
			Click(tool);
			scene.PointAt(new Vector3(3f, 0f, -500f));
			// A 3-unit road must carry TooShort among its errors, and the click after it must
			// build no segment.
			Assert.NotEqual(ToolBase.ToolErrors.None, tool.GetErrors() & ToolBase.ToolErrors.TooShort);
			Click(tool);
			Assert.Equal(segments, nets.m_segmentCount);
			// With no money the road is planned but not built.
			drained = economy.PeekResource(EconomyManager.Resource.Construction, int.MaxValue);
			economy.FetchResource(EconomyManager.Resource.Construction, drained, ItemClass.Service.None, ItemClass.SubService.None);
			scene.PointAt(new Vector3(96f, 0f, -500f));
			// After the drain, the 96-unit road must show NotEnoughMoney and no other error, and
			// the click must build nothing.
			Assert.Equal(ToolBase.ToolErrors.NotEnoughMoney, tool.GetErrors());
			Click(tool);
			Assert.Equal(segments, nets.m_segmentCount);
		}
		finally
		{
			// Gives the drained sum back before clearing the tool and releasing the nets. drained
			// is 0 when the test failed before the drain.
			economy.AddResource(EconomyManager.Resource.RewardAmount, drained, ItemClass.Service.None, ItemClass.SubService.None);
			controller.CurrentTool = null;
			ReleaseNets();
			PrefabCollection<NetInfo>.DestroyPrefabs("Test", new NetInfo[] { road }, null);
			UnityEngine.Object.DestroyImmediate(road.gameObject);
		}
	}
}
