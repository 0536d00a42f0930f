/*
 * Tests the asset editor's road template picker and road editor by building in code the GameObject
 * hierarchy that those components look up by name. They run engine frames and then check the
 * edited NetInfo and the rows shown for it. MakeTemplates must run before MakePicker or any editor
 * panel, because the row templates live under the UITemplateManager it creates. The main panel
 * finds the road to edit through the tool controller's m_editPrefabInfo on its next frame. Root
 * objects are destroyed in Dispose, and registered or cloned prefabs are released in finally
 * blocks, so later tests in the collection start without them.
 */
using System;
using System.Collections.Generic;
using ColossalFramework.UI;
using UnityEngine;
using Xunit;

// The asset editor's road template picker and road editor.
[Collection("Leaves")]
public class RoadEditorTests : IDisposable
{
	/// <summary>
	/// Holds only root objects. Children made with a parent are destroyed along with their root,
	/// because DestroyImmediate on a GameObject also destroys its children.
	/// </summary>
	private readonly List<GameObject> m_Made = new List<GameObject>();

	public void Dispose()
	{
		foreach (GameObject go in m_Made)
		{
			// Unity's overloaded equality makes an already destroyed object compare equal to null,
			// so such objects are skipped rather than destroyed twice.
			if (go != null)
			{
				UnityEngine.Object.DestroyImmediate(go);
			}
		}
	}

	/// <summary>
	/// The name matters, because the code under test finds objects by name, for example "Continue"
	/// and "FullScreenContainer". Only parentless objects are tracked for Dispose.
	/// </summary>
	private T Make<T>(string name, Transform parent = null) where T : Component
	{
		GameObject go = new GameObject(name);
		if (parent != null)
		{
			go.transform.SetParent(parent);
		}
		else
		{
			m_Made.Add(go);
		}
		return go.AddComponent<T>();
	}

	// The templates the road editor panel asks the template manager for, as the editor scene holds them.
	private void MakeTemplates()
	{
		Transform manager = Make<UITemplateManager>("Templates").transform;

		// Each template is named by the panel's constant, and its component fields are wired by
		// hand, since no scene prefab sets them.
		UIPanel group = Make<UIPanel>(RoadEditorPanel.kCollapsiblePanel, manager);
		UIButton label = Make<UIButton>("Label", group.transform);
		UIPanel container = Make<UIPanel>("Container", group.transform);
		RoadEditorCollapsiblePanel collapsible = group.gameObject.AddComponent<RoadEditorCollapsiblePanel>();
		collapsible.m_LabelButton = label;
		collapsible.m_Container = container;

		UIPanel floatRow = Make<UIPanel>(RoadEditorPanel.kFloatSet, manager);
		UILabel floatLabel = Make<UILabel>("Label", floatRow.transform);
		UITextField floatInput = Make<UITextField>("Input", floatRow.transform);
		REFloatSet floatSet = floatRow.gameObject.AddComponent<REFloatSet>();
		floatSet.m_Label = floatLabel;
		floatSet.m_Input = floatInput;

		UIButton add = Make<UIButton>(RoadEditorPanel.kAddButton, manager);
		add.gameObject.AddComponent<RoadEditorAddButton>();

		UIPanel toggleRow = Make<UIPanel>(RoadEditorPanel.kToggle, manager);
		UIButton toggleButton = Make<UIButton>("Toggle", toggleRow.transform);
		UIButton deleteButton = Make<UIButton>("Delete", toggleRow.transform);
		RoadEditorDynamicPropertyToggle toggle = toggleRow.gameObject.AddComponent<RoadEditorDynamicPropertyToggle>();
		toggle.m_ToggleButton = toggleButton;
		toggle.m_DeleteButton = deleteButton;
	}

	private NetInfo MakeRoadTemplate()
	{
		NetInfo info = Make<NetInfo>("Basic Road");
		info.gameObject.AddComponent<RoadAI>();
		info.m_class = ScriptableObject.CreateInstance<ItemClass>();
		info.m_class.m_service = ItemClass.Service.Road;
		// Manual placement is what gets this road listed by the picker; the Procedural copy in the
		// first test is left out.
		info.m_placementStyle = ItemClass.Placement.Manual;
		info.m_availableIn = ItemClass.Availability.AssetEditor;
		// A single car lane gives the editor one lane toggle. Once it is deleted, only
		// vehicle-less lanes remain.
		NetInfo.Lane lane = new NetInfo.Lane();
		lane.m_laneType = NetInfo.LaneType.Vehicle;
		lane.m_vehicleType = VehicleInfo.VehicleType.Car;
		info.m_lanes = new NetInfo.Lane[] { lane };
		info.m_segments = new NetInfo.Segment[0];
		info.m_nodes = new NetInfo.Node[0];
		return info;
	}

	// The tool controller the editor reads: the running game's when there is one.
	private ToolController Tools()
	{
		ToolController tools = ToolsModifierControl.toolController;
		// The fallback controller is a root object that Dispose destroys. When the game's
		// controller is used instead, it is shared, which is why each test clears m_editPrefabInfo
		// in its finally block.
		return tools != null ? tools : Make<ToolController>("Tools");
	}

	private static List<T> Rows<T>(UIComponent root) where T : Component
	{
		// Passing true includes inactive objects, so rows in hidden or collapsed parts are counted
		// too.
		return new List<T>(root.GetComponentsInChildren<T>(true));
	}

	/// <summary>
	/// Focus followed by Unfocus commits the text the way a user leaving the field would. The tests
	/// see the value written only after this step.
	/// </summary>
	private static void Submit(UITextField input, string text)
	{
		input.text = text;
		input.Focus();
		input.Unfocus();
	}

	// The asset editor's road editor under a view with the full-screen container its side panels go to.
	private UIScrollablePanel MakeRoadEditor()
	{
		// The returned scrollable panel is where the main editor adds its property rows.
		// FullScreenContainer is where lane side panels are placed.
		UIView view = Make<UIView>("UIView");
		Make<UIPanel>("FullScreenContainer", view.transform);
		UIPanel main = Make<UIPanel>("RoadEditorMainPanel", view.transform);
		UIPanel editorPanel = Make<UIPanel>("RoadEditorPanel", main.transform);
		UIScrollablePanel rows = Make<UIScrollablePanel>("Container", editorPanel.transform);
		editorPanel.gameObject.AddComponent<RoadEditorPanel>().m_Container = rows;
		main.gameObject.AddComponent<RoadEditorMainPanel>();
		return rows;
	}

	// The wizard's template picker step with the children and templates it looks up.
	private AssetImporterAssetTemplate MakePicker(UIPanel wizard)
	{
		wizard.gameObject.AddComponent<AssetImporterWizard>();
		UIPanel panel = Make<UIPanel>("AssetImporterAssetTemplate", wizard.transform);
		Make<UISprite>("ProgressSprite", panel.transform);
		Make<UIButton>("Continue", panel.transform);
		UITabstrip groups = Make<UITabstrip>("Groups", panel.transform);
		groups.tabPages = Make<UITabContainer>("GroupPages", panel.transform);
		UIPanel bar = Make<UIPanel>("TabstripBar", panel.transform);
		Make<UIScrollbar>("TabstripScrollbar", bar.transform).width = 600f;

		// This relies on MakeTemplates having run first; without a manager, FindObjectOfType
		// returns null and .transform throws.
		Transform manager = UnityEngine.Object.FindObjectOfType<UITemplateManager>().transform;
		UIButton item = Make<UIButton>("ImporterItemTemplate", manager);
		Make<UILabel>("Name", item.transform);
		Make<UILabel>("Level", item.transform);
		Make<UISprite>("Thumbnail", item.transform).atlas = ScriptableObject.CreateInstance<UITextureAtlas>();
		Make<UISprite>("DLCSprite", item.transform);
		Make<UISprite>("DLCSprite2", item.transform);
		UIPanel page = Make<UIPanel>("ImporterTabPanelTemplate", manager);
		Make<UIScrollablePanel>("Container", page.transform);
		Make<UIButton>("ImporterGroupTemplate", manager);
		Make<UIButton>("ImporterGroupSeparatorTemplate", manager);
		return panel.gameObject.AddComponent<AssetImporterAssetTemplate>();
	}

	[Fact]
	public void PickedRoadIsClonedListedEditedAndRefreshed()
	{
		MakeTemplates();
		NetInfo template = MakeRoadTemplate();
		ToolController tools = Tools();
		UIScrollablePanel rows = MakeRoadEditor();

		UIPanel wizard = Make<UIPanel>("AssetImporter");
		AssetImporterAssetTemplate picker = MakePicker(wizard);
		NetInfo placed = MakeRoadTemplate();
		placed.gameObject.name = "Placed Road";
		placed.m_placementStyle = ItemClass.Placement.Procedural;
		NetInfo road = null;
		try
		{
			// Both roads are registered under the same collection name, and the finally block
			// destroys them under that name.
			PrefabCollection<NetInfo>.InitializePrefabs("Test", template, null);
			PrefabCollection<NetInfo>.InitializePrefabs("Test", placed, null);

			// The picker lists the manually placed roads; picking one and going on clones it.
			picker.RefreshWithFilter(AssetImporterAssetTemplate.Filter.Roads);
			// Rows are read only after these frames run, so the refresh has ten frames of 0.02 s
			// each to fill the list.
			for (int i = 0; i < 10; i++)
			{
				EngineLoop.RunFrame(0.02f);
			}
			// Filtering on NetInfo user data leaves out group buttons and other non-item buttons.
			List<UIButton> items = Rows<UIButton>(picker.component).FindAll(b => b.objectUserData is NetInfo);
			Assert.Single(items);
			Assert.Same(template, items[0].objectUserData);
			picker.OnClick(items[0], new UIMouseEventParameter(items[0]));
			picker.Find<UIButton>("Continue").SimulateClick();

			// The clone is what gets edited, while the template is kept separately. A distinct
			// lane object shows the lanes were copied as well, not shared.
			road = tools.m_editPrefabInfo as NetInfo;
			Assert.NotNull(road);
			Assert.NotSame(template, road);
			Assert.Same(template, tools.m_templatePrefabInfo);
			Assert.NotSame(template.m_lanes[0], road.m_lanes[0]);
			Assert.False(wizard.isVisibleSelf);

			// The main panel picks the edited road up on its next update and lists it.
			EngineLoop.RunFrame(0.02f);
			REFloatSet turnAngle = Rows<REFloatSet>(rows).Find(r => r.m_Label.text == "Max Turn Angle");
			Assert.NotNull(turnAngle);
			Assert.NotNull(Rows<REFloatSet>(rows).Find(r => r.m_Label.text == "Center Area Width"));
			List<RoadEditorDynamicPropertyToggle> lanes = Rows<RoadEditorDynamicPropertyToggle>(rows);
			Assert.Single(lanes);

			// An edit writes the clone's field and the road is initialized again with it.
			Submit(turnAngle.m_Input, "90");
			Assert.Equal(90f, road.m_maxTurnAngle);
			Assert.Equal(180f, template.m_maxTurnAngle);
			Assert.True(Mathf.Abs(road.m_maxTurnAngleCos) < 0.001f);

			// Adding appends one lane, so there are 2 lanes and 2 toggle rows.
			Rows<RoadEditorAddButton>(rows).Find(b => b.field.Name == "m_lanes").component.SimulateClick();
			Assert.Equal(2, road.m_lanes.Length);
			Assert.Equal(2, Rows<RoadEditorDynamicPropertyToggle>(rows).Count);

			// Deleting the original car lane leaves the added lane, which has LaneType.None. After
			// re-initialization the road therefore has no forward vehicle lanes, while the
			// template still has its one lane.
			lanes[0].m_DeleteButton.SimulateClick();
			Assert.Single(road.m_lanes);
			Assert.Equal(NetInfo.LaneType.None, road.m_lanes[0].m_laneType);
			Assert.False(road.m_hasForwardVehicleLanes);
			Assert.Single(template.m_lanes);
		}
		finally
		{
			PrefabCollection<NetInfo>.DestroyPrefabs("Test", new NetInfo[] { template, placed }, null);
			// Cleared before release so the controller, possibly the game's own, no longer refers
			// to the released clone.
			tools.m_editPrefabInfo = null;
			AssetEditorRoadUtils.ReleaseRoad(road);
		}
	}

	[Fact]
	public void ALaneToggleOpensTheLaneInASidePanelAndASecondClickClosesIt()
	{
		MakeTemplates();
		// The side panel template is itself a RoadEditorPanel with a container. A copy of it holds
		// the opened lane's rows.
		UIPanel side = Make<UIPanel>(RoadEditorPanel.kSidePanel, UnityEngine.Object.FindObjectOfType<UITemplateManager>().transform);
		UIScrollablePanel sideRows = Make<UIScrollablePanel>("Container", side.transform);
		side.gameObject.AddComponent<RoadEditorPanel>().m_Container = sideRows;
		ToolController tools = Tools();
		UIScrollablePanel rows = MakeRoadEditor();
		NetInfo road = AssetEditorRoadUtils.InstantiatePrefab(MakeRoadTemplate());
		tools.m_editPrefabInfo = road;
		try
		{
			EngineLoop.RunFrame(0.02f);

			RoadEditorDynamicPropertyToggle lane = Rows<RoadEditorDynamicPropertyToggle>(rows)[0];
			lane.m_ToggleButton.SimulateClick();
			UIPanel screen = UIView.Find<UIPanel>("FullScreenContainer");
			// One child means exactly one side panel is open.
			Assert.Equal(1, screen.childCount);
			REFloatSet speed = Rows<REFloatSet>(screen).Find(r => r.m_Label.text == "Speed Limit");
			Assert.NotNull(speed);

			// A lane edit reaches the lane and, through the main panel, refreshes the road.
			Submit(speed.m_Input, "2");
			Assert.Equal(2f, road.m_lanes[0].m_speedLimit);
			Assert.Equal(2f, road.m_averageVehicleLaneSpeed);

			lane.m_ToggleButton.SimulateClick();
			// The closed panel is only gone from the container after a frame, so the count is
			// checked after running one.
			EngineLoop.RunFrame(0.02f);
			Assert.Equal(0, screen.childCount);
		}
		finally
		{
			tools.m_editPrefabInfo = null;
			AssetEditorRoadUtils.ReleaseRoad(road);
		}
	}

	/// <summary>
	/// m_tags starts with three entries, while m_counts starts as null, so the editor's handling of
	/// a missing array is exercised.
	/// </summary>
	private class Tagged
	{
		[CustomizableProperty("Tags")]
		public string[] m_tags = { "a", "b", "c" };

		[CustomizableProperty("Counts")]
		public int[] m_counts;
	}

	[Fact]
	public void ArrayItemRowsFollowTheirSlotsAndMissingRowTemplatesAddNoRow()
	{
		MakeTemplates();
		// Only a string item template is registered, so int items have no template to make rows
		// from.
		UIPanel stringRow = Make<UIPanel>(RoadEditorPanel.kStringArrayItemSet, UnityEngine.Object.FindObjectOfType<UITemplateManager>().transform);
		REArrayItemString item = stringRow.gameObject.AddComponent<REArrayItemString>();
		item.m_Label = Make<UILabel>("Label", stringRow.transform);
		item.m_DeteleButton = Make<UIButton>("Delete", stringRow.transform);
		item.m_Input = Make<UITextField>("Input", stringRow.transform);
		UIPanel panel = Make<UIPanel>("Panel");
		UIScrollablePanel rows = Make<UIScrollablePanel>("Container", panel.transform);
		RoadEditorPanel editor = panel.gameObject.AddComponent<RoadEditorPanel>();
		editor.m_Container = rows;
		Tagged target = new Tagged();

		editor.Initialize(target);
		List<REArrayItemString> tags = Rows<REArrayItemString>(rows);
		Assert.Equal(3, tags.Count);
		// The int array had none: it is given an empty one, and without an int row template it
		// grows without rows.
		Assert.Empty(target.m_counts);
		// A new int slot takes the default 0. The item row count stays at the three string rows,
		// because no int row is made.
		Rows<RoadEditorAddButton>(rows).Find(b => b.field.Name == "m_counts").component.SimulateClick();
		Assert.Equal(new int[] { 0 }, target.m_counts);
		Assert.Equal(3, Rows<REArrayItemSet>(rows).Count);

		// Removing the middle row renumbers the rows after it, so each still edits its own slot.
		tags[1].m_DeteleButton.SimulateClick();
		Assert.Equal(new string[] { "a", "c" }, target.m_tags);
		Assert.Equal("Element #2", tags[2].m_Label.text);
		Submit(tags[2].m_Input, "z");
		Assert.Equal(new string[] { "a", "z" }, target.m_tags);
	}

	[Fact]
	public void ClonesTakeTheFirstFreeNameAndReleaseFreesIt()
	{
		NetInfo template = MakeRoadTemplate();
		// The template's trailing digits are not kept. Clones take "Basic Road" plus the lowest
		// free number: 0, then 1. After 0 is released, the third clone takes 0 again.
		template.gameObject.name = "Basic Road12";
		NetInfo first = null;
		NetInfo second = null;
		NetInfo third = null;
		try
		{
			first = AssetEditorRoadUtils.InstantiatePrefab(template);
			second = AssetEditorRoadUtils.InstantiatePrefab(template);
			Assert.Equal("Basic Road0", first.gameObject.name);
			Assert.Equal("Basic Road1", second.gameObject.name);
			// Clones are made available in the game, not only in the asset editor.
			Assert.NotEqual(ItemClass.Availability.None, first.m_availableIn & ItemClass.Availability.Game);
			Assert.True(PrefabCollection<NetInfo>.LoadedExists("Basic Road0"));

			AssetEditorRoadUtils.ReleaseRoad(first);
			first = null;
			Assert.False(PrefabCollection<NetInfo>.LoadedExists("Basic Road0"));
			third = AssetEditorRoadUtils.InstantiatePrefab(template);
			Assert.Equal("Basic Road0", third.gameObject.name);
		}
		finally
		{
			AssetEditorRoadUtils.ReleaseRoad(first);
			AssetEditorRoadUtils.ReleaseRoad(second);
			AssetEditorRoadUtils.ReleaseRoad(third);
		}
	}

	[Fact]
	public void ImportedMeshesAreTurnedScaledAndStoodOnTheirBottomCentre()
	{
		Mesh mesh = new Mesh();
		mesh.vertices = new Vector3[] { new Vector3(1f, 2f, -1f), new Vector3(3f, 4f, 1f), new Vector3(1f, 4f, 1f) };
		mesh.normals = new Vector3[] { new Vector3(1f, 0f, 0f), new Vector3(1f, 0f, 0f), Vector3.up };
		mesh.triangles = new int[] { 0, 1, 2 };
		Mesh dest = new Mesh();

		// Scaling by 2 and turning 90° about y maps (1,2,-1), (3,4,1), (1,4,1) to x -2..2, y 4..8,
		// z -6..-2. Standing the mesh on its bottom centre then shifts it so y runs 0..4 and z
		// runs -2..2.
		RuntimeMeshUtils.ProcessMeshTransform(mesh, dest, new Vector3(2f, 2f, 2f), true, new Vector3(0f, 90f, 0f));

		// Turned a quarter about y: x 1..3 becomes z -1..-3, z -1..1 becomes x -1..1.
		Vector3[] v = dest.vertices;
		Assert.Equal(0f, Mathf.Min(v[0].y, Mathf.Min(v[1].y, v[2].y)), 3);
		Assert.Equal(4f, Mathf.Max(v[0].y, Mathf.Max(v[1].y, v[2].y)), 3);
		Assert.Equal(-2f, Mathf.Min(v[0].x, Mathf.Min(v[1].x, v[2].x)), 3);
		Assert.Equal(2f, Mathf.Max(v[0].z, Mathf.Max(v[1].z, v[2].z)), 3);
		// The normal (1,0,0) turns to (0,0,-1), and the up normal is unchanged. The source mesh is
		// left untouched.
		Assert.Equal(-1f, dest.normals[0].z, 3);
		Assert.Equal(1f, dest.normals[2].y, 3);
		Assert.Equal(new Vector3(1f, 2f, -1f), mesh.vertices[0]);
	}

	[Fact]
	public void UserFlagsAreAllowedForTheListedAITypesAndTheirSubclasses()
	{
		// With no types listed, a flag is allowed for any AI type.
		Assert.True(new EditorUserFlagAttribute("Any").isAllowed(typeof(RoadAI)));
		EditorUserFlagAttribute roads = new EditorUserFlagAttribute("Roads", typeof(PlayerBuildingAI), typeof(RoadBaseAI));
		Assert.True(roads.isAllowed(typeof(RoadAI)));
		// NetAI is neither listed nor derived from a listed type, so it is refused, while RoadAI
		// is allowed through RoadBaseAI.
		Assert.False(roads.isAllowed(typeof(NetAI)));
	}
}
