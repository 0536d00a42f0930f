/*
 * Builds a throwaway UI scene inside the loaded game and drives the game's build menus, world info
 * panels, selectors and list helpers against it. PanelScene creates a UIView, a templates holder,
 * a tool controller with four tools and the prefabs a test asks for. It records every object it
 * makes and every cleanup a test registers, and undoes both, newest first, on Dispose. Its Panel
 * method reads the IL of a control's methods and adds the named children that the control's Find
 * calls expect, before the control wakes. Each test fills manager buffers at fixed ids, shows a
 * panel, runs engine frames or waits on the simulation, then checks labels, tools or game state.
 * Every test class here is in the "Leaves" collection, so xUnit runs them one after another.
 */
using System;
using System.Collections.Generic;
using ColossalFramework;
using ColossalFramework.DataBinding;
using ColossalFramework.UI;
using UnityEngine;
using Xunit;

using Object = UnityEngine.Object;

// What an engine scene of a loaded game holds for the build menus, the world info panels and the
// selectors: a UI view with the named children the panels look up, the templates, the tool
// controller with its tools, and the prefabs a level loads. Dispose destroys all of it.
public sealed class PanelScene : IDisposable
{
	/// <summary>
	/// Objects made for the scene, in creation order; Dispose destroys them newest first. Children
	/// made by Child are not listed here and are destroyed with their listed parent.
	/// </summary>
	private readonly List<Object> m_made = new List<Object>();
	/// <summary>
	/// Undo steps registered by the scene and by tests. Dispose runs them newest first, before any
	/// object is destroyed, so each step can still reach what it undoes.
	/// </summary>
	private readonly List<Action> m_cleanups = new List<Action>();

	/// <summary>
	/// Parent of the named children the panels look up; a UIView.Find name found by the scan is put
	/// directly under it.
	/// </summary>
	public readonly UIView view;
	/// <summary>
	/// Holder with a UITemplateManager; Template adds named controls under it.
	/// </summary>
	public readonly GameObject templates;
	public readonly ToolController tools;
	/// <summary>
	/// One empty atlas shared by every control a test needs an atlas on; it is listed, so Dispose
	/// destroys it.
	/// </summary>
	public readonly UITextureAtlas atlas;

	/// <summary>
	/// Builds the pieces every panel here uses. The four tools exist before ToolManager is given
	/// the controller, and each tooltip panel gets its key binding as it is made.
	/// </summary>
	public PanelScene()
	{
		view = Make("UIView").AddComponent<UIView>();
		templates = Make("Templates");
		templates.AddComponent<UITemplateManager>();
		GameObject toolObject = Make("Tool Controller");
		tools = toolObject.AddComponent<ToolController>();
		toolObject.AddComponent<DefaultTool>();
		toolObject.AddComponent<BuildingTool>();
		toolObject.AddComponent<NetTool>();
		toolObject.AddComponent<BulldozeTool>();
		ToolManager toolManager = Singleton<ToolManager>.instance;
		toolManager.InitializeProperties(tools);
		// This is the first cleanup registered, so it runs last, after every cleanup a test adds.
		OnDispose(() => toolManager.DestroyProperties(tools));
		Child<UIMultiStateButton>(view.transform, "BulldozerButton");
		// Each of these panels is bound by its own name as key, with the value going to the
		// panel's tooltip member.
		string[] tooltips = { "InfoTooltip", "InfoTooltipAirportBuilding", "InfoRoadTooltip", "InfoLandscapingTooltip", "InfoAdvancedTooltip", "InfoAdvancedTooltipDetail", "InfoParkTooltipDetail", "InfoIndustryBuildingTooltipDetail", "InfoIndustryMainBuildingTooltipDetail", "InfoUniqueFactoryTooltipDetail" };
		foreach (string name in tooltips)
		{
			UIPanel box = Child<UIPanel>(view.transform, name);
			box.gameObject.AddComponent<BindPropertyByKey>().m_Bindings.Add(new BindPropertyByKey.BindingInfo { key = name, target = box, member = "tooltip" });
		}
		// The item and subbar button templates each carry a TutorialUITag component.
		Template<UIButton>("PlaceableItemTemplate").gameObject.AddComponent<TutorialUITag>();
		Template<UIButton>("SubbarButtonTemplate").gameObject.AddComponent<TutorialUITag>();
		atlas = ScriptableObject.CreateInstance<UITextureAtlas>();
		m_made.Add(atlas);
		// The subbar template's scroll area gets the shared atlas.
		Child<UIScrollablePanel>(Template<UIPanel>("SubbarPanelTemplate").transform, "ScrollablePanel").atlas = atlas;
	}

	/// <summary>
	/// Named empty GameObject owned by the scene; Dispose destroys it along with every other listed
	/// object.
	/// </summary>
	public GameObject Make(string name)
	{
		GameObject go = new GameObject(name);
		m_made.Add(go);
		return go;
	}

	// Builds the children a control looks up by name (as the engine scene holds them): the names
	// and kinds are read from its code's Find calls; Find on UIView puts the child under the view.
	public T Panel<T>(string name, Action<T> setup = null) where T : MonoBehaviour
	{
		// The root sits under the view and is listed, so Dispose removes it and every child the
		// scan adds below it.
		UIPanel root = Child<UIPanel>(view.transform, name);
		m_made.Add(root.gameObject);
		// Maps a field to the child last stored in it. It is shared across both passes and across
		// every scanned method.
		Dictionary<System.Reflection.FieldInfo, UIComponent> fields = new Dictionary<System.Reflection.FieldInfo, UIComponent>();
		// Two passes, because a field may be stored in a method scanned after the one that reads
		// it. On the second pass the recorded child is known, so nested names go under it instead
		// of under the root. Children found by name are reused, so nothing is added twice.
		for (int pass = 0; pass < 2; pass++)
		{
			// Walks T and its base types, stopping before the listed framework bases, so only the
			// control's own lookups are read.
			for (Type type = typeof(T); type != typeof(WorldInfoPanel) && type != typeof(UICustomControl) && type != typeof(ToolsModifierControl) && type != typeof(object); type = type.BaseType)
			{
				// Non-public nested types are scanned along with the type itself, since methods
				// declared there can hold Find calls too.
				List<Type> types = new List<Type>(type.GetNestedTypes(System.Reflection.BindingFlags.NonPublic));
				types.Add(type);
				foreach (Type declaring in types)
				{
					foreach (System.Reflection.MethodBase method in declaring.GetMethods(System.Reflection.BindingFlags.DeclaredOnly | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic))
					{
						FindChildren(method, root, fields);
					}
				}
			}
		}
		// Its fields are set before it wakes, as a scene holds them.
		root.gameObject.SetActive(false);
		T control = root.gameObject.AddComponent<T>();
		// setup runs while the object is still inactive, so any value it sets is in place when the
		// control wakes on the next line.
		setup?.Invoke(control);
		root.gameObject.SetActive(true);
		return control;
	}

	/// <summary>
	/// Every IL opcode keyed by its 16-bit value, built once and used to decode method bodies.
	/// </summary>
	private static readonly Dictionary<short, System.Reflection.Emit.OpCode> s_codes = MakeCodes();

	/// <summary>
	/// Reads each public static field of OpCodes. A two-byte opcode has 0xFE in its high byte.
	/// </summary>
	private static Dictionary<short, System.Reflection.Emit.OpCode> MakeCodes()
	{
		Dictionary<short, System.Reflection.Emit.OpCode> codes = new Dictionary<short, System.Reflection.Emit.OpCode>();
		foreach (System.Reflection.FieldInfo field in typeof(System.Reflection.Emit.OpCodes).GetFields())
		{
			System.Reflection.Emit.OpCode code = (System.Reflection.Emit.OpCode)field.GetValue(null);
			codes[code.Value] = code;
		}
		return codes;
	}

	// A Find on the result of a Find, or on a field that holds one, looks under that child.
	private void FindChildren(System.Reflection.MethodBase method, UIComponent root, Dictionary<System.Reflection.FieldInfo, UIComponent> fields)
	{
		// A method with no body gives null here, and the loop then does nothing.
		byte[] il = method.GetMethodBody()?.GetILAsByteArray();
		// last holds the string literal loaded most recently and not yet consumed by a call.
		// pending holds the component left by the previous instruction, if any.
		string last = null;
		UIComponent pending = null;
		for (int i = 0; il != null && i < il.Length;)
		{
			// A 0xFE byte starts a two-byte opcode. Casting the combined value to short gives the
			// same value that OpCode.Value reports: for example, 0xFE01 becomes -511. Both forms
			// therefore key s_codes.
			short value = il[i] == 0xFE ? (short)(0xFE00 | il[i + 1]) : il[i];
			System.Reflection.Emit.OpCode code = s_codes[value];
			i += code.Size;
			// The next four bytes are read as a metadata token whatever the opcode is, but only
			// token-taking opcodes use it. Within four bytes of the end, 0 is used instead.
			int token = i + 4 <= il.Length ? BitConverter.ToInt32(il, i) : 0;
			UIComponent made = null;
			if (code == System.Reflection.Emit.OpCodes.Ldstr)
			{
				// The literal becomes the next Find name. The component before it stays pending,
				// so in receiver.Find("x") the receiver is still known when the call comes.
				last = method.Module.ResolveString(token);
				made = pending;
			}
			else if (code == System.Reflection.Emit.OpCodes.Castclass)
			{
				// A cast of a Find result keeps that result pending, so a following store can
				// record it.
				made = pending;
			}
			else if (code == System.Reflection.Emit.OpCodes.Ldfld || code == System.Reflection.Emit.OpCodes.Stfld)
			{
				// Storing a pending component records it as that field's child. Loading a field
				// that has a recorded child makes the child pending, so a later Find on the field
				// looks under it.
				System.Reflection.FieldInfo field = method.Module.ResolveField(token);
				if (code == System.Reflection.Emit.OpCodes.Stfld && pending != null)
				{
					fields[field] = pending;
				}
				fields.TryGetValue(field, out made);
			}
			else if ((code == System.Reflection.Emit.OpCodes.Call || code == System.Reflection.Emit.OpCodes.Callvirt) && last != null)
			{
				// Only a Find declared on a UI component, UICustomControl or UIView builds a
				// child.
				System.Reflection.MethodBase called = method.Module.ResolveMethod(token);
				if (called.Name == "Find" && (typeof(UIComponent).IsAssignableFrom(called.DeclaringType) || called.DeclaringType == typeof(UICustomControl) || called.DeclaringType == typeof(UIView)))
				{
					// A non-generic Find gives a UIPanel; a generic Find uses its type argument.
					Type kind = called.IsGenericMethod ? called.GetGenericArguments()[0] : typeof(UIPanel);
					// Replaces the base kinds UIComponent, UITextComponent and
					// UIInteractiveComponent with UIPanel, UILabel and UIButton before passing the
					// kind to AddComponent.
					kind = kind == typeof(UIComponent) ? typeof(UIPanel) : kind == typeof(UITextComponent) ? typeof(UILabel) : kind == typeof(UIInteractiveComponent) ? typeof(UIButton) : kind;
					bool onView = called.DeclaringType == typeof(UIView);
					// A component's Find with a pending receiver nests under that receiver. Every
					// other Find, including UICustomControl.Find, goes under the root.
					UIComponent parent = pending != null && typeof(UIComponent).IsAssignableFrom(called.DeclaringType) ? pending : root;
					// An existing child with that name is reused, which keeps the second pass from
					// adding duplicates.
					made = onView ? view.FindUIComponent<UIComponent>(last) : parent.Find<UIComponent>(last);
					if (made == null)
					{
						GameObject go = new GameObject(last);
						go.transform.SetParent(onView ? view.transform : parent.transform);
						made = (UIComponent)go.AddComponent(kind);
						m_made.Add(go);
					}
				}
				// Cleared after every call. A literal passed to some other method first is
				// therefore never taken as a Find name, and a name built by a call, such as a
				// concatenation, is never seen.
				last = null;
			}
			// Only ldstr, castclass, field access and Find calls set made; every other instruction
			// leaves nothing pending.
			pending = made;
			// Skips the operand. That is 0 bytes for none, 1 for short branches, short constants
			// and short variable indexes, 2 for variable indexes, and 8 for 64-bit and double
			// constants. A switch takes its case count plus 4 bytes per case, so 3 cases skip 4 +
			// 12 = 16. Everything else, tokens included, takes 4.
			i += code.OperandType == System.Reflection.Emit.OperandType.InlineNone ? 0
				: code.OperandType == System.Reflection.Emit.OperandType.ShortInlineBrTarget || code.OperandType == System.Reflection.Emit.OperandType.ShortInlineI || code.OperandType == System.Reflection.Emit.OperandType.ShortInlineVar ? 1
				: code.OperandType == System.Reflection.Emit.OperandType.InlineVar ? 2
				: code.OperandType == System.Reflection.Emit.OperandType.InlineI8 || code.OperandType == System.Reflection.Emit.OperandType.InlineR ? 8
				: code.OperandType == System.Reflection.Emit.OperandType.InlineSwitch ? 4 + 4 * BitConverter.ToInt32(il, i)
				: 4;
		}
	}

	public void OnDispose(Action cleanup)
	{
		m_cleanups.Add(cleanup);
	}

	/// <summary>
	/// Creates a named control under parent without listing it; it lasts as long as its parent
	/// does.
	/// </summary>
	public static T Child<T>(Transform parent, string name) where T : UIComponent
	{
		GameObject go = new GameObject(name);
		go.transform.SetParent(parent);
		return go.AddComponent<T>();
	}

	public T Template<T>(string name) where T : UIComponent
	{
		return Child<T>(templates.transform, name);
	}

	/// <summary>
	/// Makes a fresh ItemClass for each prefab, carrying only the service, and lists it for
	/// destruction.
	/// </summary>
	public ItemClass Class(ItemClass.Service service)
	{
		ItemClass itemClass = ScriptableObject.CreateInstance<ItemClass>();
		itemClass.m_service = service;
		m_made.Add(itemClass);
		return itemClass;
	}

	public BuildingInfo Building(string name, ItemClass.Service service)
	{
		return Building<PlayerBuildingAI>(name, service);
	}

	/// <summary>
	/// The AI component goes on before BuildingInfo on the same object. Placement is manual, and
	/// the class is a fresh one for the given service.
	/// </summary>
	public BuildingInfo Building<TAI>(string name, ItemClass.Service service) where TAI : BuildingAI
	{
		GameObject go = Make(name);
		go.AddComponent<TAI>();
		BuildingInfo prefab = go.AddComponent<BuildingInfo>();
		prefab.m_class = Class(service);
		prefab.m_placementStyle = ItemClass.Placement.Manual;
		return prefab;
	}

	/// <summary>
	/// Same as Building, but with a PowerLineAI and a NetInfo.
	/// </summary>
	public NetInfo Net(string name, ItemClass.Service service)
	{
		GameObject go = Make(name);
		go.AddComponent<PowerLineAI>();
		NetInfo prefab = go.AddComponent<NetInfo>();
		prefab.m_class = Class(service);
		prefab.m_placementStyle = ItemClass.Placement.Manual;
		return prefab;
	}

	/// <summary>
	/// Runs the undo steps first, newest first, then destroys the objects newest first. Last it
	/// resets the static keep flag for world info panels, which outlives the scene.
	/// </summary>
	public void Dispose()
	{
		for (int i = m_cleanups.Count - 1; i >= 0; i--)
		{
			m_cleanups[i]();
		}
		for (int i = m_made.Count - 1; i >= 0; i--)
		{
			Object.DestroyImmediate(m_made[i]);
		}
		ToolsModifierControl.keepThisWorldInfoPanel = false;
	}
}

/// <summary>
/// Builds build menus from registered prefabs and checks which tool and prefab a click selects.
/// </summary>
[Collection("Leaves")]
public class BuildMenuTests
{
	[Fact]
	public void ChoosingAnItemOfAGroupPanelSetsTheToolsPrefab()
	{
		using (PanelScene scene = new PanelScene())
		{
			BuildingInfo plant = scene.Building("Coal Power Plant", ItemClass.Service.Electricity);
			NetInfo line = scene.Net("Power Line", ItemClass.Service.Electricity);
			// Both prefabs go into the game's prefab collections under "Test"; the matching
			// DestroyPrefabs calls are queued as cleanups.
			PrefabCollection<BuildingInfo>.InitializePrefabs("Test", plant, null);
			PrefabCollection<NetInfo>.InitializePrefabs("Test", line, null);
			scene.OnDispose(() => PrefabCollection<BuildingInfo>.DestroyPrefabs("Test", new[] { plant }, null));
			scene.OnDispose(() => PrefabCollection<NetInfo>.DestroyPrefabs("Test", new[] { line }, null));

			// The group panel's tab strip and page container are made by hand, before the group
			// panel component is added.
			UIPanel groupPanel = PanelScene.Child<UIPanel>(scene.view.transform, "ElectricityGroupPanel");
			UITabstrip strip = PanelScene.Child<UITabstrip>(groupPanel.transform, "GroupToolstrip");
			strip.tabPages = PanelScene.Child<UITabContainer>(groupPanel.transform, "GTSContainer");
			ElectricityGroupPanel group = groupPanel.gameObject.AddComponent<ElectricityGroupPanel>();
			// RefreshPanel puts an ElectricityPanel under the group panel. Its scroll area holds
			// one button per prefab, two here.
			group.RefreshPanel();
			ElectricityPanel menu = groupPanel.GetComponentInChildren<ElectricityPanel>();
			Assert.NotNull(menu);
			UIScrollablePanel items = menu.GetComponentInChildren<UIScrollablePanel>();
			Assert.Equal(2, items.childCount);

			// Each button is named after its prefab. A click makes the matching tool current and
			// gives it that prefab.
			items.Find<UIButton>("Coal Power Plant").SimulateClick();
			Assert.Same(plant, scene.tools.GetComponent<BuildingTool>().m_prefab);
			Assert.Same(scene.tools.GetComponent<BuildingTool>(), scene.tools.CurrentTool);
			items.Find<UIButton>("Power Line").SimulateClick();
			Assert.Same(line, scene.tools.GetComponent<NetTool>().Prefab);
			Assert.Same(scene.tools.GetComponent<NetTool>(), scene.tools.CurrentTool);

			// Showing the menu again replays the chosen item.
			menu.component.Hide();
			// Switching to the default tool first makes the check below depend on Show rather than
			// on the earlier click.
			ToolsModifierControl.SetTool<DefaultTool>();
			menu.component.Show();
			Assert.Same(scene.tools.GetComponent<NetTool>(), scene.tools.CurrentTool);
		}
	}

	[Fact]
	public void TheHealthcareGroupGetsItsScrollPanel()
	{
		using (PanelScene scene = new PanelScene())
		{
			BuildingInfo clinic = scene.Building("Medical Clinic", ItemClass.Service.HealthCare);
			PrefabCollection<BuildingInfo>.InitializePrefabs("Test", clinic, null);
			scene.OnDispose(() => PrefabCollection<BuildingInfo>.DestroyPrefabs("Test", new[] { clinic }, null));
			UIPanel groupPanel = PanelScene.Child<UIPanel>(scene.view.transform, "HealthcareGroupPanel");
			PanelScene.Child<UITabstrip>(groupPanel.transform, "GroupToolstrip").tabPages = PanelScene.Child<UITabContainer>(groupPanel.transform, "GTSContainer");
			groupPanel.gameObject.AddComponent<HealthcareGroupPanel>().RefreshPanel();
			// Follows the electricity path for a single healthcare building and checks only the
			// prefab the building tool receives.
			groupPanel.GetComponentInChildren<HealthCarePanel>().GetComponentInChildren<UIScrollablePanel>().Find<UIButton>("Medical Clinic").SimulateClick();
			Assert.Same(clinic, scene.tools.GetComponent<BuildingTool>().m_prefab);
		}
	}

	[Fact]
	public void TheMainToolbarShowsTheServicePointTabOnlyWithThePlazasExpansion()
	{
		using (PanelScene scene = new PanelScene())
		{
			scene.Template<UIButton>("MainToolbarButtonTemplate");
			scene.Template<UIButton>("MainToolbarSeparatorTemplate");
			scene.Template<UIButton>("MainToolbarSmallSeparatorTemplate");
			UIPanel page = scene.Template<UIPanel>("MainToolbarPageTemplate");
			PanelScene.Child<UITabstrip>(page.transform, "GroupToolstrip").tabPages = PanelScene.Child<UITabContainer>(page.transform, "GTSContainer");
			PanelScene.Child<UIScrollablePanel>(page.transform, "ScrollablePanel");
			UIPanel economy = PanelScene.Child<UIPanel>(scene.view.transform, "EconomyPanel");
			UIPanel policies = PanelScene.Child<UIPanel>(scene.view.transform, "PoliciesPanel");
			foreach (string name in new[] { "Taxes", "Loans", "Budget" })
			{
				PanelScene.Child<UIButton>(economy.transform, name).gameObject.AddComponent<TutorialUITag>();
			}
			// The economy object is inactive when EconomyPanel is added, so the Taxes, Loans and
			// Budget buttons and their tags already exist and the panel does not wake yet.
			economy.gameObject.SetActive(false);
			economy.gameObject.AddComponent<EconomyPanel>();
			policies.gameObject.AddComponent<PoliciesPanel>();
			// The level's unlocks, set as its loading sets them; nothing is locked.
			GameObject level = scene.Make("Properties");
			level.SetActive(false);
			UnlockController unlocks = level.AddComponent<UnlockController>();
			// Both arrays hold only null entries: one per feature, and one per service index from
			// 0 through ServicePoint.
			unlocks.m_FeatureMilestones = new MilestoneInfo[Enum.GetValues(typeof(UnlockManager.Feature)).Length];
			unlocks.m_ServiceMilestones = new MilestoneInfo[(int)ItemClass.Service.ServicePoint + 1];
			Singleton<UnlockManager>.instance.InitializeProperties(unlocks);
			scene.OnDispose(() => Singleton<UnlockManager>.instance.DestroyProperties(unlocks));
			UITabstrip strip = PanelScene.Child<UITabstrip>(scene.view.transform, "MainToolstrip");
			strip.tabPages = PanelScene.Child<UITabContainer>(scene.view.transform, "TSContainer");
			// These three objects hang under the view but are destroyed by cleanups, so they go
			// before any listed object, the view included.
			scene.OnDispose(() => Object.DestroyImmediate(economy.gameObject));
			scene.OnDispose(() => Object.DestroyImmediate(policies.gameObject));
			scene.OnDispose(() => Object.DestroyImmediate(strip.gameObject));
			// The strip stays inactive while GameMainToolbar is added, so m_BulldozerButton is set
			// before the toolbar wakes.
			strip.gameObject.SetActive(false);
			GameMainToolbar toolbar = strip.gameObject.AddComponent<GameMainToolbar>();
			toolbar.m_BulldozerButton = PanelScene.Child<UIButton>(scene.view.transform, "Bulldozer");
			strip.gameObject.SetActive(true);
			// The service point tab comes with the plazas expansion.
			Assert.NotNull(strip.Find("Roads"));
			Assert.Null(strip.Find("ServicePoint"));
			// DLC ownership is global, so the finally block restores it even when the check fails.
			SteamHelper.SetDLCOwned(SteamHelper.DLC.PlazasAndPromenadesDLC, true);
			try
			{
				toolbar.RefreshPanel();
				Assert.NotNull(strip.Find("ServicePoint"));
			}
			finally
			{
				SteamHelper.SetDLCOwned(SteamHelper.DLC.PlazasAndPromenadesDLC, false);
			}
		}
	}
}

[Collection("Leaves")]
public class WorldInfoPanelTests
{
	/// <summary>
	/// Adds the manager component on a listed object named after its type, so Dispose removes it.
	/// </summary>
	internal static T Manager<T>(PanelScene scene) where T : MonoBehaviour
	{
		return scene.Make(typeof(T).Name).AddComponent<T>();
	}

	/// <summary>
	/// Registers the prefab and fills building slot 7 directly: created, completed, production rate
	/// 100, at (10, 0, 20). The slot is reset to default on Dispose. A second call in the same
	/// scene reuses slot 7, and the new building replaces the first.
	/// </summary>
	internal static ushort PlaceBuilding(PanelScene scene, BuildingInfo info)
	{
		PrefabCollection<BuildingInfo>.InitializePrefabs("Test", info, null);
		scene.OnDispose(() => PrefabCollection<BuildingInfo>.DestroyPrefabs("Test", new[] { info }, null));
		BuildingManager buildings = Singleton<BuildingManager>.instance;
		const ushort id = 7;
		scene.OnDispose(() => buildings.m_buildings.m_buffer[id] = default(Building));
		buildings.m_buildings.m_buffer[id].m_flags = Building.Flags.Created | Building.Flags.Completed;
		buildings.m_buildings.m_buffer[id].Info = info;
		buildings.m_buildings.m_buffer[id].m_productionRate = 100;
		buildings.m_buildings.m_buffer[id].m_position = new Vector3(10f, 0f, 20f);
		return id;
	}

	/// <summary>
	/// Polls every 2 ms, at most 500 times, which is about one second, then fails the test if the
	/// task has neither completed nor failed.
	/// </summary>
	internal static void Wait(AsyncTask task)
	{
		for (int i = 0; i < 500 && !task.completedOrFailed; i++)
		{
			System.Threading.Thread.Sleep(2);
		}
		Assert.True(task.completedOrFailed);
	}

	[Fact]
	public void ServiceBuildingPanelShowsTheBuildingAndItsButtonsChangeTheGame()
	{
		using (PanelScene scene = new PanelScene())
		{
			Manager<SimulationManager>(scene);
			Manager<BuildingManager>(scene);
			Manager<InstanceManager>(scene);
			// The moving panel with its close button and label, plus the problem icon template,
			// are made before the info panel is added.
			UIPanel moving = PanelScene.Child<UIPanel>(scene.view.transform, "MovingPanel");
			PanelScene.Child<UIButton>(moving.transform, "Close");
			PanelScene.Child<UILabel>(moving.transform, "MovingLabel");
			scene.Template<UISprite>("ProblemIconTemplate");
			UIPanel root = PanelScene.Child<UIPanel>(scene.view.transform, "CustomServiceBuildingWorldInfoPanel");
			UITextField name = PanelScene.Child<UITextField>(root.transform, "BuildingName");
			PanelScene.Child<UILabel>(root.transform, "AllGood");
			PanelScene.Child<UIPanel>(root.transform, "ProblemsPanel");
			PanelScene.Child<UIPanel>(root.transform, "ActionPanel");
			PanelScene.Child<UIButton>(root.transform, "RebuildButton");
			UICheckBox onOff = PanelScene.Child<UICheckBox>(root.transform, "On/Off");
			CustomServiceBuildingWorldInfoPanel panel = root.gameObject.AddComponent<CustomServiceBuildingWorldInfoPanel>();
			// The panel is hidden at once and one frame is run before anything is shown.
			root.Hide();
			EngineLoop.RunFrame(0.02f);

			ushort id = PlaceBuilding(scene, scene.Building("Museum", ItemClass.Service.Monument));
			InstanceID target = default(InstanceID);
			target.Building = id;
			// Shows the panel for building 7; the name field then holds the manager's name for
			// that building.
			WorldInfoPanel.Show<CustomServiceBuildingWorldInfoPanel>(Vector3.zero, target);
			Assert.True(root.isVisible);
			Assert.Equal(Singleton<BuildingManager>.instance.GetBuildingName(id, InstanceID.Empty), name.text);
			EngineLoop.RunFrame(0.02f);
			// After one more frame the box reads checked, since the building was placed at
			// production rate 100.
			Assert.True(onOff.isChecked);

			onOff.isChecked = false;
			// Unchecking the box queues a change on the simulation. Waiting on an empty action
			// queued after it comes before reading the production rate of 0.
			Wait(Singleton<SimulationManager>.instance.AddAction(() => { }));
			Assert.Equal(0, Singleton<BuildingManager>.instance.m_buildings.m_buffer[id].m_productionRate);

			name.text = "Old Town Museum";
			name.Focus();
			name.Unfocus();
			// The name is taken on focus loss and reaches the manager later, so up to 100 frames
			// run, with 2 ms pauses, until the names match.
			for (int i = 0; i < 100 && Singleton<BuildingManager>.instance.GetBuildingName(id, InstanceID.Empty) != "Old Town Museum"; i++)
			{
				EngineLoop.RunFrame(0.02f);
				System.Threading.Thread.Sleep(2);
			}
			Assert.Equal("Old Town Museum", Singleton<BuildingManager>.instance.GetBuildingName(id, InstanceID.Empty));

			scene.Make("Main Camera").AddComponent<CameraController>();
			// With a camera controller present, relocating makes the building tool current, with
			// this building's id as the one to relocate.
			panel.OnRelocateBuilding();
			Assert.Same(scene.tools.GetComponent<BuildingTool>(), scene.tools.CurrentTool);
			Assert.Equal(id, scene.tools.GetComponent<BuildingTool>().m_relocate);
			// The panel's fade runs out before the scene goes, or it would step a destroyed panel.
			for (int i = 0; i < 20 && ValueAnimator.IsAnimating("Relocating"); i++)
			{
				EngineLoop.RunFrame(0.1f);
			}
		}
	}
}

/// <summary>
/// Checks that the variation selector lists a building's variations and changes them through the
/// simulation.
/// </summary>
[Collection("Leaves")]
public class SelectorTests
{
	[Fact]
	public void VariationSelectorChangesTheBuildingsVariationThroughTheSimulation()
	{
		using (PanelScene scene = new PanelScene())
		{
			WorldInfoPanelTests.Manager<SimulationManager>(scene);
			WorldInfoPanelTests.Manager<BuildingManager>(scene);
			UIButton item = scene.Template<UIButton>("VehicleTemplate");
			PanelScene.Child<UIButton>(item.transform, "SpriteButton");
			PanelScene.Child<UILabel>(item.transform, "NameLabel");
			BuildingInfo info = scene.Building("Fountain", ItemClass.Service.Beautification);
			// Two sub-meshes, each needing its own variation flag; the building starts on the
			// first.
			info.m_subMeshes = new[]
			{
				new BuildingInfo.MeshInfo { m_flagsRequired2 = Building.Flags2.SubmeshVariation1, m_subInfo = scene.Make("Basin").AddComponent<BuildingInfoSub>() },
				new BuildingInfo.MeshInfo { m_flagsRequired2 = Building.Flags2.SubmeshVariation2, m_subInfo = scene.Make("Jet").AddComponent<BuildingInfoSub>() },
			};
			ushort id = WorldInfoPanelTests.PlaceBuilding(scene, info);
			Singleton<BuildingManager>.instance.m_buildings.m_buffer[id].m_flags2 = Building.Flags2.SubmeshVariation1;

			// As a scene holds it: the selector's children and its root are set before it wakes.
			GameObject holder = scene.Make("Holder");
			// The holder stays inactive until the selector's children and m_Root are set.
			// buildingId is given only after it wakes.
			holder.SetActive(false);
			UIPanel root = PanelScene.Child<UIPanel>(scene.view.transform, "Root");
			root.atlas = scene.atlas;
			holder.transform.SetParent(root.transform);
			UIPanel selectorPanel = holder.AddComponent<UIPanel>();
			PanelScene.Child<UIButton>(holder.transform, "VariationSprite");
			UIButton open = PanelScene.Child<UIButton>(holder.transform, "VariationSelector");
			UIPanel popup = PanelScene.Child<UIPanel>(holder.transform, "VariationSelectorPanel");
			UIScrollablePanel list = PanelScene.Child<UIScrollablePanel>(popup.transform, "VariationSelectorScrollablePanel");
			VariationSelector selector = holder.AddComponent<VariationSelector>();
			selector.m_Root = root;
			holder.SetActive(true);
			selector.buildingId = id;

			open.SimulateClick();
			Assert.True(popup.isVisible);
			// One list item per sub-mesh variation, so two.
			Assert.Equal(2, list.childCount);
			// Clicking the second item hides the popup and queues the flag change, which is read
			// after an empty action has been waited on.
			list.components[1].SimulateClick();
			Assert.False(popup.isVisible);
			WorldInfoPanelTests.Wait(Singleton<SimulationManager>.instance.AddAction(() => { }));
			Assert.Equal(Building.Flags2.SubmeshVariation2, Singleton<BuildingManager>.instance.m_buildings.m_buffer[id].m_flags2);
		}
	}
}

[Collection("Leaves")]
public class ParkRowTests
{
	[Fact]
	public void OverviewRowShowsTheParksLevelAndProgress()
	{
		using (PanelScene scene = new PanelScene())
		{
			DistrictManager districts = WorldInfoPanelTests.Manager<DistrictManager>(scene);
			WorldInfoPanelTests.Manager<InstanceManager>(scene);
			GameObject propertiesObject = scene.Make("District Properties");
			DistrictProperties properties = propertiesObject.AddComponent<DistrictProperties>();
			properties.m_parkProperties = propertiesObject.AddComponent<DistrictParkProperties>();
			// The level table is indexed as park type times six plus level, as row shows. Only the
			// amusement park's level-2 row has requirements: 1000 visitors and 100 entertainment.
			properties.m_parkProperties.m_parkLevelInfo = new DistrictParkProperties.ParkLevelInfo[6 * 20];
			int row = (int)DistrictPark.ParkType.AmusementPark * 6 + 2;
			properties.m_parkProperties.m_parkLevelInfo[row].m_visitorLevelupRequirement = 1000;
			properties.m_parkProperties.m_parkLevelInfo[row].m_entertainmentLevelupRequirement = 100;
			districts.m_properties = properties;
			const int park = 3;
			// Park 3 is a level-2 amusement park with 600 visitors and 40 entertainment.
			districts.m_parks.m_buffer[park].m_flags = DistrictPark.Flags.Created;
			districts.m_parks.m_buffer[park].m_parkType = DistrictPark.ParkType.AmusementPark;
			districts.m_parks.m_buffer[park].m_parkLevel = DistrictPark.ParkLevel.Level2;
			districts.m_parks.m_buffer[park].m_mainGate = 12;
			districts.m_parks.m_buffer[park].m_totalVisitorCount = 600;
			districts.m_parks.m_buffer[park].m_finalEntertainmentAccumulation = 40;

			UIPanel item = PanelScene.Child<UIPanel>(scene.view.transform, "ParksOverviewListItem");
			PanelScene.Child<UISprite>(item.transform, "TypeSprite");
			PanelScene.Child<UILabel>(item.transform, "ParkName");
			UILabel visitors = PanelScene.Child<UILabel>(item.transform, "Visitors");
			PanelScene.Child<UIButton>(item.transform, "ViewPark");
			UIPanel progress = PanelScene.Child<UIPanel>(item.transform, "LevelProgress");
			UIProgressBar[] bars = new UIProgressBar[5];
			for (int i = 0; i < 5; i++)
			{
				bars[i] = PanelScene.Child<UIProgressBar>(progress.transform, "Level" + (i + 1) + "Bar");
			}
			PanelScene.Child<UILabel>(item.transform, "NoLevelProgress");
			PanelScene.Child<UIPanel>(item.transform, "Background");
			ParksOverviewListItem listItem = item.gameObject.AddComponent<ParksOverviewListItem>();

			listItem.Refresh(park);
			Assert.Equal("600", visitors.text);
			Assert.True(progress.isVisible);
			// With 600 of 1000 visitors and 40 of 100 entertainment, the expected 0.4 matches the
			// smaller of the two ratios. The bars for levels 1 and 2 are full, level 3 shows 0.4,
			// and the rest are empty.
			Assert.Equal(new[] { 1f, 1f, 0.4f, 0f, 0f }, Array.ConvertAll(bars, b => b.value));
			Assert.Equal(2, listItem.parkLevel);
			Assert.Equal(0.4f, listItem.progressToNextLevel, 3);
		}
	}

	[Fact]
	public void UnlockingPanelShowsTheParkReachingTheMilestonesLevelAndWhatItUnlocks()
	{
		using (PanelScene scene = new PanelScene())
		{
			DistrictManager districts = WorldInfoPanelTests.Manager<DistrictManager>(scene);
			WorldInfoPanelTests.Manager<SimulationManager>(scene);
			UIPanel item = scene.Template<UIPanel>("UnlockedParkAreaItemTemplate");
			PanelScene.Child<UISprite>(item.transform, "Thumbnail").atlas = scene.atlas;
			PanelScene.Child<UILabel>(item.transform, "Name");
			// Both options panels are built by the scan, and the gameplay panel is moved under the
			// options panel, before the unlocking panel is made and hidden.
			OptionsMainPanel options = scene.Panel<OptionsMainPanel>("OptionsPanel");
			scene.Panel<OptionsGameplayPanel>("OptionsGameplayPanel").transform.SetParent(options.transform);
			ParkAreaUnlockingPanel panel = scene.Panel<ParkAreaUnlockingPanel>("ParkAreaUnlockingPanel");
			panel.component.Hide();

			MilestoneInfo milestone = scene.Make("Amusement Park Requirements 2").AddComponent<MilestoneInfo>();
			BuildingInfo ride = scene.Building("Ferris Wheel", ItemClass.Service.Beautification);
			ride.m_UnlockMilestone = milestone;
			PrefabCollection<BuildingInfo>.InitializePrefabs("Test", ride, null);
			scene.OnDispose(() => PrefabCollection<BuildingInfo>.DestroyPrefabs("Test", new[] { ride }, null));
			byte other, park;
			// Two amusement parks, at levels 2 and 1, each released on Dispose. The checks below
			// expect the level-2 park to be chosen.
			Assert.True(districts.CreatePark(out park, DistrictPark.ParkType.AmusementPark, DistrictPark.ParkLevel.Level2));
			scene.OnDispose(() => districts.ReleasePark(park));
			Assert.True(districts.CreatePark(out other, DistrictPark.ParkType.AmusementPark, DistrictPark.ParkLevel.Level1));
			scene.OnDispose(() => districts.ReleasePark(other));

			// Unlocking the milestone shows the panel, with one unlocked item: the ferris wheel
			// tied to that milestone.
			panel.OnMilestoneUnlocked(milestone);
			Assert.True(panel.component.isVisible);
			Assert.Equal(park, panel.Find<UIButton>("ParkButton").objectUserData);
			UIScrollablePanel unlocked = panel.Find<UIScrollablePanel>("UnlockedItemsContainer");
			Assert.Equal(1, unlocked.childCount);
			Assert.Equal(ride.GetLocalizedTitle(), unlocked.components[0].Find<UILabel>("Name").text);

			// Closing lets the simulation run again once its fade is done.
			panel.Hide();
			// Runs frames of 0.1 s, at most 20, until the hide animation has ended.
			for (int i = 0; i < 20 && ValueAnimator.IsAnimating("ParkAreaUnlockingPanel"); i++)
			{
				EngineLoop.RunFrame(0.1f);
			}
			// The empty action is waited on before the forced pause flag is read.
			WorldInfoPanelTests.Wait(Singleton<SimulationManager>.instance.AddAction(() => { }));
			Assert.False(Singleton<SimulationManager>.instance.ForcedSimulationPaused);
			Assert.False(panel.component.isVisible);
		}
	}
}

[Collection("Leaves")]
public class TemplateListTests
{
	[Fact]
	public void TemplateListMakesItemsFromTheTemplateAndSortsThemOnScreen()
	{
		using (PanelScene scene = new PanelScene())
		{
			scene.Template<UILabel>("RowTemplate");
			UIPanel container = PanelScene.Child<UIPanel>(scene.view.transform, "Rows");
			// Items are copies of RowTemplate placed in container; SetItemCount(3) returns them in
			// order.
			UIComponentTemplateList<UILabel> list = new UIComponentTemplateList<UILabel>(container, "RowTemplate");
			UILabel[] rows = list.SetItemCount(3);
			rows[0].text = "b";
			rows[1].text = "c";
			rows[2].text = "a";
			// Sort reorders the container's children by the comparer, so b, c, a becomes a, b, c.
			list.Sort(Comparer<UILabel>.Create((x, y) => string.CompareOrdinal(x.text, y.text)));
			Assert.Equal(new[] { "a", "b", "c" }, Array.ConvertAll(new List<UIComponent>(container.components).ToArray(), c => ((UILabel)c).text));
		}
	}

	[Fact]
	public void NotificationAnimatorPulsesItsSpriteWhileVisible()
	{
		using (PanelScene scene = new PanelScene())
		{
			GameObject holder = scene.Make("Notification");
			// The holder stays inactive until the animator has its sprite, then wakes.
			holder.SetActive(false);
			holder.transform.SetParent(scene.view.transform);
			UIPanel panel = holder.AddComponent<UIPanel>();
			UISprite sprite = PanelScene.Child<UISprite>(holder.transform, "Icon");
			sprite.size = new Vector2(40f, 40f);
			NotificationAnimator animator = holder.AddComponent<NotificationAnimator>();
			animator.m_sprite = sprite;
			holder.SetActive(true);

			float smallest = 40f;
			// 60 frames of 0.02 s make 1.2 s, during which the square sprite must shrink from 40
			// to between 28 and 29. The next 50 frames, 1 s, must bring it back to at least 39.5.
			for (int i = 0; i < 60; i++)
			{
				EngineLoop.RunFrame(0.02f);
				smallest = Mathf.Min(smallest, sprite.size.x);
				Assert.Equal(sprite.size.x, sprite.size.y);
			}
			Assert.InRange(smallest, 28f, 29f);
			float largest = 0f;
			for (int i = 0; i < 50; i++)
			{
				EngineLoop.RunFrame(0.02f);
				largest = Mathf.Max(largest, sprite.size.x);
			}
			Assert.InRange(largest, 39.5f, 40f);

			// Hidden, the pulse stops at the end of its half.
			panel.Hide();
			// After 1.2 s hidden, one more 0.2 s frame must leave the size unchanged.
			for (int i = 0; i < 60; i++)
			{
				EngineLoop.RunFrame(0.02f);
			}
			float stopped = sprite.size.x;
			EngineLoop.RunFrame(0.2f);
			Assert.Equal(stopped, sprite.size.x);
		}
	}
}

[Collection("Leaves")]
public class WorldInfoPanelKindsTests
{
	[Fact]
	public void BuildingPanelsShowTheirFiguresAndButtonsChangeTheGame()
	{
		using (PanelScene scene = new PanelScene())
		{
			WorldInfoPanelTests.Manager<SimulationManager>(scene);
			WorldInfoPanelTests.Manager<BuildingManager>(scene);
			WorldInfoPanelTests.Manager<InstanceManager>(scene);
			BuildingManager buildings = Singleton<BuildingManager>.instance;
			UIPanel moving = PanelScene.Child<UIPanel>(scene.view.transform, "MovingPanel");
			PanelScene.Child<UIButton>(moving.transform, "Close");
			PanelScene.Child<UILabel>(moving.transform, "MovingLabel");
			scene.Template<UISprite>("ProblemIconTemplate");
			// Both panels are built by the scan, and one frame runs before either is shown.
			ShelterWorldInfoPanel shelter = scene.Panel<ShelterWorldInfoPanel>("ShelterWorldInfoPanel");
			StockExchangeWorldInfoPanel exchange = scene.Panel<StockExchangeWorldInfoPanel>("StockExchangeWorldInfoPanel");
			EngineLoop.RunFrame(0.02f);

			ushort id = WorldInfoPanelTests.PlaceBuilding(scene, scene.Building<ShelterAI>("Shelter", ItemClass.Service.Disaster));
			// The shelter is placed with a water buffer of 1000; its water label is expected to
			// read 25.
			buildings.m_buildings.m_buffer[id].m_waterBuffer = 1000;
			InstanceID target = default(InstanceID);
			target.Building = id;
			WorldInfoPanel.Show<ShelterWorldInfoPanel>(Vector3.zero, target);
			EngineLoop.RunFrame(0.02f);
			Assert.Equal("25", shelter.Find<UILabel>("ProgressLabelWater").text);
			// The evacuation button queues a change that, once the simulation has run it, sets
			// Downgrading on the building.
			shelter.Find<UIButton>("EvacButton").SimulateClick();
			WorldInfoPanelTests.Wait(Singleton<SimulationManager>.instance.AddAction(() => { }));
			Assert.NotEqual(Building.Flags.None, buildings.m_buildings.m_buffer[id].m_flags & Building.Flags.Downgrading);

			// The stock exchange offers its upgrade once investments earned enough; the button upgrades it.
			EconomyManager economy = Singleton<EconomyManager>.instance;
			// Two exchange prefabs: level 1 upgrades to level 2 at 1000 earned, at no price.
			// level2 is registered here, and level1 by PlaceBuilding, which reuses slot 7 and so
			// replaces the shelter.
			BuildingInfo level1 = scene.Building<StockExchangeAI>("Stock Exchange", ItemClass.Service.Monument);
			BuildingInfo level2 = scene.Building<StockExchangeAI>("Stock Exchange 2", ItemClass.Service.Monument);
			level2.GetComponent<StockExchangeAI>().m_level = StockExchangeAI.Level.Level2;
			StockExchangeAI ai = level1.GetComponent<StockExchangeAI>();
			ai.m_level = StockExchangeAI.Level.Level1;
			ai.m_earnForUpgrade = 1000;
			ai.m_upgradePrice = 0;
			ai.m_upgradeTarget = level2;
			PrefabCollection<BuildingInfo>.InitializePrefabs("Test", level2, null);
			scene.OnDispose(() => PrefabCollection<BuildingInfo>.DestroyPrefabs("Test", new[] { level2 }, null));
			id = WorldInfoPanelTests.PlaceBuilding(scene, level1);
			// The static building id points at the new exchange and is reset to 0 on Dispose.
			StockExchangeAI.buildingID = id;
			scene.OnDispose(() => StockExchangeAI.buildingID = 0);
			// 800 profit, undone on Dispose, gives 800 / 1,000 and no upgrade button.
			economy.AddInvestmentProfit(800);
			scene.OnDispose(() => economy.AddInvestmentProfit(-800));
			target.Building = id;
			WorldInfoPanel.Show<StockExchangeWorldInfoPanel>(Vector3.zero, target);
			EngineLoop.RunFrame(0.02f);
			// Showing the exchange panel hides the shelter panel.
			Assert.False(shelter.component.isVisible);
			Assert.Equal("800 / 1,000", exchange.Find<UILabel>("LabelLevelProgress").text);
			Assert.False(exchange.Find<UIPanel>("PanelUpgradeButton").isVisible);
			// While open it follows the earnings.
			economy.AddInvestmentProfit(400);
			scene.OnDispose(() => economy.AddInvestmentProfit(-400));
			EngineLoop.RunFrame(0.02f);
			Assert.Equal("1,200 / 1,000", exchange.Find<UILabel>("LabelLevelProgress").text);
			Assert.True(exchange.Find<UIPanel>("PanelUpgradeButton").isVisible);
			// The click swaps the prefab in slot 7 to level 2.
			exchange.OnUpgradeButtonClicked();
			Assert.Same(level2, buildings.m_buildings.m_buffer[id].Info);
		}
	}

	[Fact]
	public void AreaPanelsShowTheirFiguresAndButtonsChangeTheGame()
	{
		using (PanelScene scene = new PanelScene())
		{
			WorldInfoPanelTests.Manager<SimulationManager>(scene);
			WorldInfoPanelTests.Manager<DistrictManager>(scene);
			WorldInfoPanelTests.Manager<InstanceManager>(scene);
			DistrictManager districts = Singleton<DistrictManager>.instance;
			scene.Panel<PoliciesPanel>("PoliciesPanel");
			DistrictWorldInfoPanel district = scene.Panel<DistrictWorldInfoPanel>("DistrictWorldInfoPanel");
			// The scan only sees a name given as a literal just before a Find, so these composed
			// bar names are added by hand.
			foreach (string kind in new[] { "Residential", "Commercial", "Industrial", "Office" })
			{
				for (int i = 1; i <= 5; i++)
				{
					PanelScene.Child<UIProgressBar>(district.Find<UIPanel>(kind + "LevelProgress").transform, "Level" + i + "Bar");
				}
			}
			EngineLoop.RunFrame(0.02f);

			// District 5 is created with a population of 1234 and reset on Dispose.
			const byte id = 5;
			districts.m_districts.m_buffer[id].m_flags = District.Flags.Created;
			districts.m_districts.m_buffer[id].m_populationData.m_finalCount = 1234;
			scene.OnDispose(() => districts.m_districts.m_buffer[id] = default(District));
			InstanceID target = default(InstanceID);
			target.District = id;
			WorldInfoPanel.Show<DistrictWorldInfoPanel>(Vector3.zero, target);
			EngineLoop.RunFrame(0.02f);
			Assert.Equal("1234", district.Find<UILabel>("PopulationAmount").text);
			UITextField name = district.Find<UITextField>("DistrictName");
			name.text = "Harbour";
			name.Focus();
			name.Unfocus();
			// Up to 100 frames, with 2 ms pauses, until the rename reaches the manager.
			for (int i = 0; i < 100 && districts.GetDistrictName(id) != "Harbour"; i++)
			{
				EngineLoop.RunFrame(0.02f);
				System.Threading.Thread.Sleep(2);
			}
			Assert.Equal("Harbour", districts.GetDistrictName(id));
			// Cleanup that clears the name through the simulation and waits for it.
			scene.OnDispose(() => WorldInfoPanelTests.Wait(Singleton<SimulationManager>.instance.AddAction(districts.SetDistrictName(id, null))));

			// A pedestrian zone shows the shares of its zoned squares.
			PedestrianZoneWorldInfoPanel zone = scene.Panel<PedestrianZoneWorldInfoPanel>("PedestrianZoneWorldInfoPanel", p => p.m_unlockableCategories = new PedZoneUnlockableCategory[0]);
			zone.Find<UITextureSprite>("HappinessGradient").m_Material = new Material((Shader)null);
			zone.Find<UITextureSprite>("EntertainmentGradient").m_Material = new Material((Shader)null);
			Singleton<InfoManager>.instance.m_properties = scene.Make("Info Properties").AddComponent<InfoProperties>();
			scene.OnDispose(() => Singleton<InfoManager>.instance.m_properties = null);
			EngineLoop.RunFrame(0.02f);
			byte park;
			Assert.True(districts.CreatePark(out park, DistrictPark.ParkType.PedestrianZone, DistrictPark.ParkLevel.None));
			// 12 residential of 16 zoned squares gives the 75 expected below.
			districts.m_parks.m_buffer[park].m_finalGateCount = 1;
			districts.m_parks.m_buffer[park].m_totalAlpha = 4000;
			districts.m_parks.m_buffer[park].m_residentialData.m_zonedSquares = 12;
			districts.m_parks.m_buffer[park].m_commercialData.m_zonedSquares = 4;
			scene.OnDispose(() => districts.ReleasePark(park));
			target = default(InstanceID);
			target.Park = park;
			WorldInfoPanel.Show<PedestrianZoneWorldInfoPanel>(Vector3.zero, target);
			EngineLoop.RunFrame(0.02f);
			// Showing the zone panel hides the district panel.
			Assert.False(district.component.isVisible);
			Assert.Equal("75", zone.Find<UILabel>("SquaresResidentialPercent").text);

			// An airport under construction shows which of its requirements it has.
			AirportWorldInfoPanel airport = scene.Panel<AirportWorldInfoPanel>("AirportWorldInfoPanel");
			EngineLoop.RunFrame(0.02f);
			byte area;
			// An airport area with a terminal and no runway; the panel is expected to show it as
			// under construction.
			Assert.True(districts.CreatePark(out area, DistrictPark.ParkType.Airport, DistrictPark.ParkLevel.None));
			scene.OnDispose(() => districts.ReleasePark(area));
			districts.m_parks.m_buffer[area].m_hasTerminal = true;
			target.Park = area;
			WorldInfoPanel.Show<AirportWorldInfoPanel>(Vector3.zero, target);
			EngineLoop.RunFrame(0.02f);
			Assert.True(airport.Find<UIPanel>("PanelUnderConstruction").isVisible);
			Assert.True(airport.Find<UICheckBox>("ReqTerminal").isChecked);
			Assert.False(airport.Find<UICheckBox>("ReqRunway").isChecked);
		}
	}

	[Fact]
	public void ServiceBuildingVehicleSelectorChangesTheBuildingsVehicleThroughTheSimulation()
	{
		using (PanelScene scene = new PanelScene())
		{
			WorldInfoPanelTests.Manager<SimulationManager>(scene);
			WorldInfoPanelTests.Manager<BuildingManager>(scene);
			UIButton item = scene.Template<UIButton>("VehicleTemplate");
			PanelScene.Child<UIButton>(item.transform, "SpriteButton");
			PanelScene.Child<UILabel>(item.transform, "NameLabel");
			// The depot's transport info is a car type, and both vans are cars of the depot's
			// class.
			BuildingInfo depot = scene.Building<DepotAI>("Depot", ItemClass.Service.PublicTransport);
			TransportInfo bus = scene.Make("Bus").AddComponent<TransportInfo>();
			bus.m_vehicleType = VehicleInfo.VehicleType.Car;
			depot.GetComponent<DepotAI>().m_transportInfo = bus;
			VehicleInfo[] vehicles = new VehicleInfo[2];
			for (int i = 0; i < vehicles.Length; i++)
			{
				GameObject van = scene.Make("Van " + i);
				van.AddComponent<CarTrailerAI>();
				vehicles[i] = van.AddComponent<VehicleInfo>();
				vehicles[i].m_vehicleType = VehicleInfo.VehicleType.Car;
				vehicles[i].m_class = depot.m_class;
				vehicles[i].m_Thumbnail = string.Empty;
				vehicles[i].m_Atlas = scene.atlas;
				// Each van gets a generated info of unit size, destroyed on Dispose.
				VehicleInfoGen generated = ScriptableObject.CreateInstance<VehicleInfoGen>();
				generated.m_size = Vector3.one;
				vehicles[i].m_generatedInfo = generated;
				scene.OnDispose(() => Object.DestroyImmediate(generated));
			}
			PrefabCollection<VehicleInfo>.InitializePrefabs("Test", vehicles, null);
			scene.OnDispose(() => PrefabCollection<VehicleInfo>.DestroyPrefabs("Test", vehicles, null));
			ushort id = WorldInfoPanelTests.PlaceBuilding(scene, depot);

			UIPanel root = PanelScene.Child<UIPanel>(scene.view.transform, "Root");
			root.atlas = scene.atlas;
			// m_Root and the popup's atlas are set in setup, before the selector wakes; buildingId
			// is given afterwards.
			ServiceBuildingVehicleSelector selector = scene.Panel<ServiceBuildingVehicleSelector>("Selector", s => { s.m_Root = root; s.Find<UIPanel>("VehicleSelectorPanel").atlas = scene.atlas; });
			selector.buildingId = id;
			selector.Find<UIButton>("VehicleSelector").SimulateClick();
			UIScrollablePanel list = selector.m_Root.Find<UIScrollablePanel>("VehicleSelectorScrollablePanel");
			// Three items for two vehicles; clicking index 2 is expected to select vehicles[1].
			Assert.Equal(3, list.childCount);
			list.components[2].SimulateClick();
			// Two empty actions are waited on in turn before the selection is read.
			WorldInfoPanelTests.Wait(Singleton<SimulationManager>.instance.AddAction(() => { }));
			WorldInfoPanelTests.Wait(Singleton<SimulationManager>.instance.AddAction(() => { }));
			Assert.Same(vehicles[1], ((PlayerBuildingAI)depot.m_buildingAI).GetSelectedVehicle(id));
			scene.OnDispose(() => Singleton<BuildingManager>.instance.AssignSelectedServiceBuildingVehicle(id, -1));
		}
	}

	[Fact]
	public void LinePanelShowsTheLineAndItsDayNightButtonsChangeIt()
	{
		using (PanelScene scene = new PanelScene())
		{
			WorldInfoPanelTests.Manager<SimulationManager>(scene);
			WorldInfoPanelTests.Manager<TransportManager>(scene);
			WorldInfoPanelTests.Manager<NetManager>(scene);
			WorldInfoPanelTests.Manager<InstanceManager>(scene);
			TransportManager transport = Singleton<TransportManager>.instance;
			NetManager net = Singleton<NetManager>.instance;
			scene.Template<UIButton>("VehicleTemplate");
			PanelScene.Child<UILabel>(scene.Template<UIButton>("StopButton").transform, "PassengerCount");
			PanelScene.Child<UILabel>(scene.Template<UIButton>("VehicleButton").transform, "PassengerCount");
			GameObject go = scene.Make("Bus");
			TransportInfo bus = go.AddComponent<TransportInfo>();
			bus.m_class = scene.Class(ItemClass.Service.PublicTransport);
			bus.m_transportType = TransportInfo.TransportType.Bus;
			PrefabCollection<TransportInfo>.InitializePrefabs("Test", bus, null);
			scene.OnDispose(() => PrefabCollection<TransportInfo>.DestroyPrefabs("Test", new[] { bus }, null));
			const ushort id = 200;
			transport.m_lines.m_buffer[id].m_flags = TransportLine.Flags.Created;
			transport.m_lines.m_buffer[id].Info = bus;
			// Two stops joined both ways.
			for (ushort stop = 32001; stop <= 32002; stop++)
			{
				// s copies the loop variable, so each cleanup resets its own node and segment.
				// Each node's first segment has the node's own id. Each segment ends at the other
				// node: 64003 - 32001 = 32002, and 64003 - 32002 = 32001. Both segments are 300
				// long.
				ushort s = stop;
				net.m_nodes.m_buffer[s].m_segment0 = s;
				net.m_segments.m_buffer[s].m_startNode = s;
				net.m_segments.m_buffer[s].m_endNode = (ushort)(64003 - s);
				net.m_segments.m_buffer[s].m_averageLength = 300f;
				scene.OnDispose(() => { net.m_nodes.m_buffer[s] = default(NetNode); net.m_segments.m_buffer[s] = default(NetSegment); });
			}
			// The line's first stop is node 32001.
			transport.m_lines.m_buffer[id].m_stops = 32001;
			scene.OnDispose(() => transport.m_lines.m_buffer[id] = default(TransportLine));

			UIPanel root = PanelScene.Child<UIPanel>(scene.view.transform, "Root");
			root.atlas = scene.atlas;
			// The selector is built first as its own control, with m_Root and the popup atlas set
			// before it wakes.
			PublicTransportLineVehicleSelector selector = scene.Panel<PublicTransportLineVehicleSelector>("VehicleSelectorContainer", s => { s.m_Root = root; s.Find<UIPanel>("VehicleSelectorPanel").atlas = scene.atlas; });
			PublicTransportWorldInfoPanel panel = scene.Panel<PublicTransportWorldInfoPanel>("PublicTransportWorldInfoPanel", p =>
			{
				// The placeholder the scan made under the line panel is renamed, and the prepared
				// selector moved in, so it holds that name there. The Day, Night and Both boxes
				// are moved under ActivityPanel.
				p.Find<UIPanel>("VehicleSelectorContainer").name = "Unused";
				p.Find<UISprite>("VehicleType").atlas = scene.atlas;
				selector.transform.SetParent(p.transform);
				foreach (string when in new[] { "Day", "Night", "Both" })
				{
					p.Find<UICheckBox>(when).transform.SetParent(p.Find<UIPanel>("ActivityPanel").transform);
				}
			});
			EngineLoop.RunFrame(0.02f);

			InstanceID target = default(InstanceID);
			target.TransportLine = id;
			WorldInfoPanel.Show<PublicTransportWorldInfoPanel>(Vector3.zero, target);
			EngineLoop.RunFrame(0.02f);
			Assert.Equal(transport.GetLineName(id), panel.Find<UITextField>("LineName").text);
			// The line starts active by day and night, so Both is checked.
			Assert.True(panel.Find<UICheckBox>("Both").isChecked);
			// Clicking Night queues the change; after the wait the line is active at night only.
			panel.Find<UICheckBox>("Night").SimulateClick();
			WorldInfoPanelTests.Wait(Singleton<SimulationManager>.instance.AddAction(() => { }));
			bool day, night;
			transport.m_lines.m_buffer[id].GetActive(out day, out night);
			Assert.False(day);
			Assert.True(night);
		}
	}

	[Fact]
	public void AnimalPanelShowsTheCreaturesKind()
	{
		using (PanelScene scene = new PanelScene())
		{
			WorldInfoPanelTests.Manager<CitizenManager>(scene);
			CitizenManager citizens = Singleton<CitizenManager>.instance;
			GameObject go = scene.Make("Cow");
			go.AddComponent<CitizenAI>();
			CitizenInfo cow = go.AddComponent<CitizenInfo>();
			cow.m_class = scene.Class(ItemClass.Service.None);
			PrefabCollection<CitizenInfo>.InitializePrefabs("Test", cow, null);
			scene.OnDispose(() => PrefabCollection<CitizenInfo>.DestroyPrefabs("Test", new[] { cow }, null));
			const ushort id = 9;
			// Citizen instance 9 gets the cow prefab and is reset to default on Dispose.
			citizens.m_instances.m_buffer[id].Info = cow;
			scene.OnDispose(() => citizens.m_instances.m_buffer[id] = default(CitizenInstance));
			AnimalWorldInfoPanel panel = scene.Panel<AnimalWorldInfoPanel>("AnimalWorldInfoPanel");
			EngineLoop.RunFrame(0.02f);

			InstanceID target = default(InstanceID);
			target.CitizenInstance = id;
			WorldInfoPanel.Show<AnimalWorldInfoPanel>(Vector3.zero, target);
			// The icon and type label are checked right after Show, with no frame run in between.
			Assert.Equal("IconAnimal", panel.Find<UISprite>("Icon").spriteName);
			Assert.Equal(cow.GetLocalizedTitle(), panel.Find<UILabel>("Type").text);
		}
	}
}
