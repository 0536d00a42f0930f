/*
 * Draws a developer overlay with Unity's immediate-mode GUI. OnGUI rebuilds every button, slider
 * and toggle each frame in a left cheat column, a time and weather column, and a shared panel area
 * near x 340. That area is used by one optional panel at a time: disasters, triggers, languages,
 * tutorial tags, chirps, camera info or locale override. Game-state changes mostly go through
 * SimulationManager.AddAction with one of the coroutine methods below, so they run as simulation
 * actions rather than inside the GUI pass. Update keeps achievements disabled while the component
 * runs and handles keypad language switching, and TestChirpCollection supplies the chirp panel's
 * entries.
 */
using ColossalFramework;
using ColossalFramework.Globalization;
using ColossalFramework.PlatformServices;
using ColossalFramework.Threading;
using ColossalFramework.UI;
using ICities;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public partial class DeveloperUI : MonoBehaviour
{
	/// <summary>
	/// Static, so the Birthday Mode toggle sets one shared value rather than a per-instance one.
	/// </summary>
	public static bool m_DebugIsBirthday = false;

	/// <summary>
	/// Stays null when no object tagged MainCamera exists at Awake; the camera toggles and the
	/// disaster panel check it before use.
	/// </summary>
	private CameraController m_cameraController;

	private string m_BuildingIDText = string.Empty;

	/// <summary>
	/// Set by the Day/Night speed slider, 0 to 24; at 0 UpdateTimeHack does nothing.
	/// </summary>
	private float m_HackTimeSpeed;

	private bool m_showDisasters;

	private bool m_showTriggers;

	private bool m_showLanguages;

	private bool m_ShowCloud;

	/// <summary>
	/// Copied once in Awake; the language panel lists these and passes the row index to
	/// LoadLocaleByIndex.
	/// </summary>
	private string[] m_supportedLocaleIDs;

	private bool m_TutorialTagTest;

	/// <summary>
	/// Filled by ToggleTutorialTagTest; the tutorial tag panel draws one button per entry.
	/// </summary>
	private List<GuideInfo> m_Guides;

	private bool m_ChirpTestToggled;

	private TestChirpCollection m_TestChirpCollection;

	/// <summary>
	/// Slider value for the chirp panel; its integer part is how many columns are scrolled off to
	/// the left.
	/// </summary>
	private float m_ChirpScroll;

	private bool m_showCameraInfo;

	private const int kVerticalEntries = 24;

	private bool m_ShowLocaleOverride;

	private Vector2 m_LocaleOverrideScrollPosition;

	/// <summary>
	/// Draws outlined text. Four copies go down in outColor, shifted by half of offset to the left,
	/// right, up and down, and then the text is drawn in inColor at the original rect. With offset
	/// 2 the copies sit at x-1, x+1, y-1 and y+1, and each shift is undone before the next. The
	/// style is copied so the caller's GUIStyle keeps its colour, and GUI.color is restored before
	/// the final label.
	/// </summary>
	public static void LabelOutline(Rect rect, string text, Color outColor, Color inColor, GUIStyle style, float offset)
	{
		float num = offset * 0.5f;
		GUIStyle gUIStyle = new GUIStyle(style);
		Color color = GUI.color;
		gUIStyle.normal.textColor = outColor;
		GUI.color = outColor;
		rect.x -= num;
		GUI.Label(rect, text, gUIStyle);
		rect.x += offset;
		GUI.Label(rect, text, gUIStyle);
		rect.x -= num;
		rect.y -= num;
		GUI.Label(rect, text, gUIStyle);
		rect.y += offset;
		GUI.Label(rect, text, gUIStyle);
		rect.y -= num;
		gUIStyle.normal.textColor = inColor;
		GUI.color = color;
		GUI.Label(rect, text, gUIStyle);
	}

	/// <summary>
	/// Caches the camera controller and the supported locale list once.
	/// </summary>
	private void Awake()
	{
		GameObject gameObject = GameObject.FindGameObjectWithTag("MainCamera");
		if (gameObject != null)
		{
			m_cameraController = gameObject.GetComponent<CameraController>();
		}
		m_supportedLocaleIDs = LocaleManager.instance.supportedLocaleIDs;
	}

	/// <summary>
	/// Each frame, marks the loaded game's metadata as achievements-disabled if it isn't already,
	/// and tells the unlock manager that milestones changed once loading has finished. The keypad
	/// shortcuts only act while the language panel is open.
	/// </summary>
	private void Update()
	{
		if (SimulationManager.instance.m_metaData != null && SimulationManager.instance.m_metaData.m_disableAchievements != SimulationMetaData.MetaBool.True)
		{
			SimulationManager.instance.m_metaData.m_disableAchievements = SimulationMetaData.MetaBool.True;
			if (LoadingManager.instance.m_loadingComplete)
			{
				UnlockManager.instance.MilestonesUpdated();
			}
		}
		if (!m_showLanguages)
		{
			return;
		}
		if (Input.GetKeyDown(KeyCode.Keypad2))
		{
			LoadNextLanguage();
		}
		if (Input.GetKeyDown(KeyCode.Keypad8))
		{
			LoadPreviousLanguage();
		}
	}

	/// <summary>
	/// Advances the day-time offset by a fraction of a day that grows with the square of
	/// m_HackTimeSpeed. Because 576 is 24 squared, at the slider maximum of 24 the fraction equals
	/// Time.deltaTime and a whole day passes per real second. Speed 12 gives a quarter of that.
	/// </summary>
	public void UpdateTimeHack()
	{
		if (!(m_HackTimeSpeed == 0f))
		{
			float num = Time.deltaTime * m_HackTimeSpeed * m_HackTimeSpeed / 576f;
			uint num2 = (uint)(num * (float)SimulationManager.DAYTIME_FRAMES);
			// Adds the step to the current offset and masks with DAYTIME_FRAMES - 1 so the offset
			// wraps within one day's frame count, acting as a modulo when DAYTIME_FRAMES is a
			// power of two.
			num2 = (SimulationManager.instance.m_dayTimeOffsetFrames + num2 & SimulationManager.DAYTIME_FRAMES - 1u);
			SimulationManager.instance.m_dayTimeOffsetFrames = num2;
		}
	}

	/// <summary>
	/// Looked up from Camera.main on first use and cached after that.
	/// </summary>
	private Transform cameraTransform
	{
		get
		{
			if (m_cameraTransform == null)
			{
				m_cameraTransform = Camera.main.GetComponent<Transform>();
			}
			return m_cameraTransform;
		}
	}

	/// <summary>
	/// Last building shown in the WorldInfoPanel; RandomLevelUp targets it when it is non-zero.
	/// </summary>
	private InstanceID m_InstanceID;

	private Transform m_cameraTransform;

	/// <summary>
	/// Formats a vector as a C# float tuple such as (1f, 2.5f, 3f) for pasting into code.
	/// </summary>
	private string Vector3ToCSharpString(Vector3 v)
	{
		return "(" + v.x + "f, " + v.y + "f, " + v.z + "f)";
	}

	private void CopyCamPosToClipboard()
	{
		GUIUtility.systemCopyBuffer = Vector3ToCSharpString(cameraTransform.position);
	}

	private void CopyCamRotToClipboard()
	{
		GUIUtility.systemCopyBuffer = Vector3ToCSharpString(cameraTransform.rotation.eulerAngles);
	}

	private void OnGUI()
	{
		// OnGUI only updates this while a building is shown, so the last one is kept after the
		// panel closes.
		if (WorldInfoPanel.GetCurrentInstanceID().Building != 0)
		{
			m_InstanceID = WorldInfoPanel.GetCurrentInstanceID();
		}
		if (m_showCameraInfo)
		{
			GUILayout.BeginArea(new Rect(370f, 50f, 600f, 700f));
			GUILayout.BeginHorizontal(GUI.skin.box);
			if (GUILayout.Button("Copy To Clipboard"))
			{
				CopyCamPosToClipboard();
			}
			GUILayout.Label("Position: " + Vector3ToCSharpString(cameraTransform.position));
			GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();
			GUILayout.BeginHorizontal(GUI.skin.box);
			if (GUILayout.Button("Copy To Clipboard"))
			{
				CopyCamRotToClipboard();
			}
			GUILayout.Label("Rotation: " + Vector3ToCSharpString(cameraTransform.rotation.eulerAngles));
			GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();
			GUILayout.EndArea();
		}
		// Lays out guide buttons in columns of 28; reaching 28 closes the area and opens the next
		// one 170 pixels to the right.
		if (m_TutorialTagTest)
		{
			int num = 0;
			int num2 = 0;
			GUILayout.BeginArea(new Rect(340f, 50f, 150f, 700f));
			using (List<GuideInfo>.Enumerator enumerator = m_Guides.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					GuideInfo current = enumerator.Current;
					if (num2 >= 28)
					{
						num2 = 0;
						num++;
						GUILayout.EndArea();
						GUILayout.BeginArea(new Rect(340f + (float)num * 170f, 50f, 150f, 700f));
					}
					if (GUILayout.Button(current.m_name))
					{
						GenericGuide guide = new GenericGuide();
						GenericGuide.GenericActivationInfo activationInfo = new GenericGuide.GenericActivationInfo(current);
						// Runs as a simulation action with the tutorial-messages setting forced on
						// for the Activate call, then set back to its previous value.
						SimulationManager.instance.AddAction(delegate
						{
							bool value = GuideManager.instance.m_TutorialMessages.value;
							GuideManager.instance.m_TutorialMessages.value = true;
							GuideManager.instance.Activate(guide, activationInfo);
							GuideManager.instance.m_TutorialMessages.value = value;
						});
					}
					num2++;
				}
			}
			GUILayout.EndArea();
		}
		if (m_ChirpTestToggled)
		{
			GUILayout.BeginArea(new Rect(340f, 130f, 200f, 20f));
			// The range runs from 0 to TotalCount / 24 plus one, using integer division; with 100
			// chirps that is 0 to 5.
			m_ChirpScroll = GUILayout.HorizontalSlider(m_ChirpScroll, 0f, Mathf.Ceil(m_TestChirpCollection.TotalCount / 24) + 1f);
			int num3 = (int)m_ChirpScroll;
			GUILayout.EndArea();
			// num4 starts at minus the scrolled column count and rises per column. Buttons are
			// only drawn once it reaches 0, so scrolled-off columns are counted but not shown, and
			// the first visible column lands at x 340.
			int num4 = -num3;
			int num5 = 0;
			GUILayout.BeginArea(new Rect(340f + (float)num4 * 220f, 150f, 200f, 700f));
			foreach (Locale.Key item in m_TestChirpCollection)
			{
				if (num4 >= 0)
				{
					string id = item.m_Identifier;
					string key = item.m_Key;
					int index = item.m_Index;
					if (GUILayout.Button(TestChirpCollection.Format(id, key, index)))
					{
						// Posts the chirp as a message from a random resident, using the localized
						// string for that id, key and index.
						CustomCitizenMessage message = new CustomCitizenMessage(MessageManager.instance.GetRandomResidentID(), Locale.Get(id, key, index));
						ChirpPanel.instance.AddMessage(message);
					}
				}
				// After 25 entries, when the count exceeds 24, a new column starts 220 pixels to
				// the right.
				num5++;
				if (num5 > 24)
				{
					num5 = 0;
					num4++;
					GUILayout.EndArea();
					GUILayout.BeginArea(new Rect(340f + (float)num4 * 220f, 150f, 200f, 700f));
				}
			}
			GUILayout.EndArea();
		}
		// Lists every overridden string for the name keys in
		// NamePropertiesPanel.kSupportedLocaleIDs inside a scroll view, but only while a locale
		// override is loaded.
		if (m_ShowLocaleOverride && Locale.LocaleOverride != null)
		{
			GUILayout.BeginArea(new Rect(370f, 50f, 600f, 700f));
			m_LocaleOverrideScrollPosition = GUILayout.BeginScrollView(m_LocaleOverrideScrollPosition);
			GUILayout.Label("Append: " + Locale.LocaleOverride.appendOverride);
			Locale.Key[] kSupportedLocaleIDs = NamePropertiesPanel.kSupportedLocaleIDs;
			foreach (Locale.Key key2 in kSupportedLocaleIDs)
			{
				string[] overriddenLocalizedStrings = Locale.GetOverriddenLocalizedStrings(key2.m_Identifier, key2.m_Key);
				foreach (string str in overriddenLocalizedStrings)
				{
					GUILayout.Label(key2.ToString() + ": " + str);
				}
			}
			GUILayout.EndScrollView();
			GUILayout.EndArea();
		}
		GUILayout.BeginArea(new Rect(170f, 50f, 150f, 700f));
		if (DayNightProperties.instance != null)
		{
			GUILayout.Label("Time");
			// The slider shows the current hour, and moving it is turned into a day-time offset.
			float num6 = GUILayout.HorizontalSlider(SimulationManager.instance.m_currentDayTimeHour, 0f, 24f);
			if (num6 != SimulationManager.instance.m_currentDayTimeHour)
			{
				num6 /= 24f;
				uint num7 = (uint)(num6 * (float)SimulationManager.DAYTIME_FRAMES);
				uint currentFrameIndex = SimulationManager.instance.m_currentFrameIndex;
				// Picks the offset so that currentFrameIndex plus offset, masked to one day, lands
				// on the chosen time. Hour 6 gives 6 / 24 = 0.25 of DAYTIME_FRAMES as the target,
				// minus the current frame, wrapped by the mask.
				SimulationManager.instance.m_dayTimeOffsetFrames = (num7 - currentFrameIndex & SimulationManager.DAYTIME_FRAMES - 1u);
			}
			GUILayout.Label("Day/Night speed");
			m_HackTimeSpeed = GUILayout.HorizontalSlider(m_HackTimeSpeed, 0f, 24f);
		}
		GUILayout.Label("Rain Intensity");
		float num8 = WeatherManager.instance.m_currentRain;
		float num9 = GUILayout.HorizontalSlider(num8, 0f, 1f);
		// Target and current rain are both set to the slider value; fog, clouds and aurora below
		// follow the same pattern.
		if (num9 != num8)
		{
			WeatherManager.instance.m_targetRain = num9;
			WeatherManager.instance.m_currentRain = num9;
		}
		if (DayNightProperties.instance != null)
		{
			RainParticleProperties component = DayNightProperties.instance.GetComponent<RainParticleProperties>();
			if (component != null)
			{
				component.ForceRainMotionBlur = GUILayout.Toggle(component.ForceRainMotionBlur, "Force rain motion blur");
			}
		}
		GUILayout.Label("Fog Intensity");
		float num10 = WeatherManager.instance.m_currentFog;
		float num11 = GUILayout.HorizontalSlider(num10, 0f, 1f);
		if (num11 != num10)
		{
			WeatherManager.instance.m_targetFog = num11;
			WeatherManager.instance.m_currentFog = num11;
		}
		GUILayout.Label("Cloud Intensity");
		float num12 = WeatherManager.instance.m_currentCloud;
		float num13 = GUILayout.HorizontalSlider(num12, 0f, 1f);
		if (num13 != num12)
		{
			WeatherManager.instance.m_targetCloud = num13;
			WeatherManager.instance.m_currentCloud = num13;
		}
		GUILayout.Label("Aurora Intensity");
		float num14 = WeatherManager.instance.m_currentNorthernLights;
		float num15 = GUILayout.HorizontalSlider(num14, 0f, 1f);
		if (num15 != num14)
		{
			WeatherManager.instance.m_targetNorthernLights = num15;
			WeatherManager.instance.m_currentNorthernLights = num15;
		}
		GUILayout.EndArea();
		// Left column: cheat buttons each queue a coroutine with SimulationManager.AddAction
		// instead of changing state during the GUI pass.
		GUILayout.BeginArea(new Rect(10f, 70f, 150f, 1000f));
		if (GUILayout.Button("50k investment gain"))
		{
			SimulationManager.instance.AddAction(GetInvestmentProfit(50000));
		}
		if (GUILayout.Button("Get 50K Money"))
		{
			SimulationManager.instance.AddAction(GetMoney(5000000));
		}
		if (GUILayout.Button("Get 500k Money"))
		{
			SimulationManager.instance.AddAction(GetMoney(50000000));
		}
		if (GUILayout.Button("Levelup Building"))
		{
			SimulationManager.instance.AddAction(RandomLevelUp());
		}
		// Only offered when at least one park area exists.
		if (DistrictManager.instance.m_parkCount > 0 && GUILayout.Button("Levelup Area"))
		{
			SimulationManager.instance.AddAction(LevelUpPark());
		}
		if (GUILayout.Button("Levelup Stock Exchange"))
		{
			SimulationManager.instance.AddAction(StockExchangeLevelUp());
		}
		if (GUILayout.Button("Abandon Building"))
		{
			SimulationManager.instance.AddAction(RandomAbandon());
		}
		if (GUILayout.Button("Remove Buildings"))
		{
			SimulationManager.instance.AddAction(RemoveBuildings());
		}
		if (GUILayout.Button("Reset Statistics"))
		{
			SimulationManager.instance.AddAction(ResetStatistics());
		}
		if (GUILayout.Button("Unlock Milestone"))
		{
			SimulationManager.instance.AddAction(UnlockNextProgressionMilestone());
		}
		if (GUILayout.Button("Unlock Progression"))
		{
			SimulationManager.instance.AddAction(UnlockAllProgressionMilestones());
		}
		if (GUILayout.Button("Unlock Unique Buildings"))
		{
			SimulationManager.instance.AddAction(UnlockAllMonumentMilestones());
		}
		if (GUILayout.Button("Unlock Monuments"))
		{
			SimulationManager.instance.AddAction(UnlockAllWonderMilestones());
		}
		if (GUILayout.Button("Unlock Area Buildings"))
		{
			// Pedestrian zone unlockables are read from the UI panel here, before queueing, and
			// handed to the action; if the panel isn't found the list stays empty.
			List<BuildingInfo> pedZoneUnlockables = new List<BuildingInfo>();
			PedestrianZoneWorldInfoPanel pedestrianZoneWorldInfoPanel = UIView.library.Get<PedestrianZoneWorldInfoPanel>("PedestrianZoneWorldInfoPanel");
			if (pedestrianZoneWorldInfoPanel != null)
			{
				pedZoneUnlockables.AddRange(pedestrianZoneWorldInfoPanel.GetAllUnlockables());
			}
			SimulationManager.instance.AddAction(UnlockAllAreaBuildingMilestones(pedZoneUnlockables));
		}
		if (GUILayout.Button("Unlock Fish Buildings"))
		{
			SimulationManager.instance.AddAction(UnlockFishingBuildings());
		}
		if (GUILayout.Button("Reset Milestones"))
		{
			SimulationManager.instance.AddAction(ResetMilestones());
		}
		// Shown only while a platform service is active, and it runs immediately rather than as a
		// simulation action.
		if (PlatformService.active && GUILayout.Button("Clear Achievements"))
		{
			PlatformService.achievements.ClearAll();
		}
		if (GUILayout.Button("Clear Config"))
		{
			GameSettings.ClearAll();
		}
		// Event buttons appear only when the event buffer holds more than one slot; the loops they
		// trigger start at index 1.
		if (EventManager.instance.m_events.m_size > 1)
		{
			if (GUILayout.Button("Skip Event State"))
			{
				SimulationManager.instance.AddAction(SkipEventState());
			}
			if (GUILayout.Button("Create Academic Work"))
			{
				SimulationManager.instance.AddAction(AddAcademicWork());
			}
		}
		if (GUILayout.Button("Unlock tutorial guides"))
		{
			SimulationManager.instance.AddAction(UnlockGuideTriggers());
		}
		if (m_cameraController != null)
		{
			m_cameraController.m_unlimitedCamera = GUILayout.Toggle(m_cameraController.m_unlimitedCamera, "Unlimited Camera");
			m_cameraController.m_analogController = GUILayout.Toggle(m_cameraController.m_analogController, "Analog Controller");
		}
		BuildingManager instance = BuildingManager.instance;
		instance.m_abandonmentDisabled = GUILayout.Toggle(instance.m_abandonmentDisabled, "Disable Abandonment");
		instance.m_firesDisabled = GUILayout.Toggle(instance.m_firesDisabled, "Disable Fires");
		ZoneManager instance2 = ZoneManager.instance;
		instance2.m_fullDemand = GUILayout.Toggle(instance2.m_fullDemand, "Full Demand");
		LoadingManager instance3 = LoadingManager.instance;
		// The profiler counts as on only if its component exists and is enabled. Turning it on
		// adds the component the first time and re-enables it later, while turning it off only
		// disables it.
		bool flag = instance3.m_loadingProfilerUI != null && instance3.m_loadingProfilerUI.enabled;
		bool flag2 = GUILayout.Toggle(flag, "Loading Profiler");
		if (flag2 != flag)
		{
			if (flag2)
			{
				if (instance3.m_loadingProfilerUI == null)
				{
					instance3.m_loadingProfilerUI = instance3.gameObject.AddComponent<LoadingProfilerUI>();
				}
				else
				{
					instance3.m_loadingProfilerUI.enabled = true;
				}
			}
			else if (instance3.m_loadingProfilerUI != null)
			{
				instance3.m_loadingProfilerUI.enabled = false;
			}
		}
		if (instance3.m_loadingProfilerUI != null && instance3.m_loadingProfilerUI.enabled)
		{
			instance3.m_loadingProfilerUI.m_CustomContent = GUILayout.Toggle(instance3.m_loadingProfilerUI.m_CustomContent, "Show Custom Content Profiler");
		}
		// The tool mode flags decide which controls appear: some are asset-editor-only and some
		// game-only.
		ItemClass.Availability mode = ToolManager.instance.m_properties.m_mode;
		if ((mode & ItemClass.Availability.AssetEditor) != 0)
		{
			ToolController properties = ToolManager.instance.m_properties;
			if (properties != null)
			{
				properties.m_disablePropCollisions = GUILayout.Toggle(properties.m_disablePropCollisions, "Disable Prop Collision");
			}
		}
		if ((mode & ItemClass.Availability.Game) != 0)
		{
			// The side-panel toggles below are mutually exclusive, so switching one on clears the
			// other flags. They run in order within one frame, so a later toggle that is on
			// overrides an earlier one.
			m_showDisasters = GUILayout.Toggle(m_showDisasters, "Disaster UI");
			if (m_showDisasters)
			{
				m_showTriggers = false;
				m_showLanguages = false;
				m_TutorialTagTest = false;
				m_ChirpTestToggled = false;
				m_showCameraInfo = false;
				m_ShowLocaleOverride = false;
			}
		}
		else
		{
			// Outside game mode the disaster panel is forced off; the trigger panel below also
			// needs a scenario asset in the metadata.
			m_showDisasters = false;
		}
		if ((mode & ItemClass.Availability.Game) != 0 && !string.IsNullOrEmpty(SimulationManager.instance.m_metaData.m_ScenarioAsset))
		{
			m_showTriggers = GUILayout.Toggle(m_showTriggers, "Trigger UI");
			if (m_showTriggers)
			{
				m_showDisasters = false;
				m_showLanguages = false;
				m_TutorialTagTest = false;
				m_ChirpTestToggled = false;
				m_showCameraInfo = false;
				m_ShowLocaleOverride = false;
			}
		}
		else
		{
			m_showTriggers = false;
		}
		m_showLanguages = GUILayout.Toggle(m_showLanguages, "Language UI");
		if (m_showLanguages)
		{
			m_showDisasters = false;
			m_showTriggers = false;
			m_TutorialTagTest = false;
			m_ChirpTestToggled = false;
			m_showCameraInfo = false;
			m_ShowLocaleOverride = false;
		}
		if ((mode & ItemClass.Availability.AssetEditor) != 0)
		{
			if (GUILayout.Button("Load Decorations"))
			{
				SimulationManager.instance.AddAction(ToolManager.instance.m_properties.LoadDecorations());
			}
			if (GUILayout.Button("Save Decorations"))
			{
				StartCoroutine(SaveDecorationsCR());
			}
		}
		// The tutorial tag and chirp toggles go through their toggle methods, which also load the
		// panel's data when switched on.
		bool flag3 = GUILayout.Toggle(m_TutorialTagTest, "Show Tutorial Tags");
		if (flag3 != m_TutorialTagTest)
		{
			ToggleTutorialTagTest();
		}
		bool flag4 = GUILayout.Toggle(m_ChirpTestToggled, "Show Chirps");
		if (flag4 != m_ChirpTestToggled)
		{
			ToggleChirpTest();
		}
		m_showCameraInfo = GUILayout.Toggle(m_showCameraInfo, "Show Camera Info");
		if (m_showCameraInfo)
		{
			m_showLanguages = false;
			m_showDisasters = false;
			m_showTriggers = false;
			m_TutorialTagTest = false;
			m_ChirpTestToggled = false;
			m_ShowLocaleOverride = false;
		}
		m_ShowLocaleOverride = GUILayout.Toggle(m_ShowLocaleOverride, "Show Locale Override");
		if (m_ShowLocaleOverride)
		{
			m_showLanguages = false;
			m_showDisasters = false;
			m_showTriggers = false;
			m_TutorialTagTest = false;
			m_ChirpTestToggled = false;
		}
		if (PlatformService.active)
		{
			m_ShowCloud = GUILayout.Toggle(m_ShowCloud, "Show Cloud");
		}
		m_DebugIsBirthday = GUILayout.Toggle(m_DebugIsBirthday, "Birthday Mode");
		GUILayout.Space(2f);
		GUILayout.Label("Examine Building ID");
		GUILayout.BeginHorizontal();
		m_BuildingIDText = GUILayout.TextField(m_BuildingIDText);
		if (GUILayout.Button("Check", GUILayout.Width(55f)))
		{
			string text = "Invalid building ID.";
			ushort result = 0;
			// Accepts only a non-zero ID that parses as ushort and lies inside the building
			// buffer, so "0" or "70000" are rejected. A valid ID focuses the camera on the
			// building and logs its name and prefab; otherwise the invalid message is logged.
			if (ushort.TryParse(m_BuildingIDText, out result) && result != 0 && instance.m_buildings.m_size > (int)result)
			{
				InstanceID target = InstanceID.Empty;
				target.Building = result;
				ToolsModifierControl.cameraController.SetTarget(target, Vector3.zero, zoomIn: true);
				text = instance.GetBuildingName(result, InstanceID.Empty) + "\n" + instance.m_buildings.m_buffer[result].Info;
			}
			Debug.Log(text);
		}
		GUILayout.EndHorizontal();
		GUILayout.EndArea();
		GUILayout.BeginArea(new Rect(340f, 50f, 150f, 700f));
		// Shown only in the Unity editor in asset editor mode; each button starts
		// TestSerialization for one prefab type.
		if (Application.isEditor && (mode & ItemClass.Availability.AssetEditor) != 0)
		{
			if (GUILayout.Button("Test buildings"))
			{
				StartCoroutine(TestSerialization<BuildingInfo>());
			}
			if (GUILayout.Button("Test trees"))
			{
				StartCoroutine(TestSerialization<TreeInfo>());
			}
			if (GUILayout.Button("Test props"))
			{
				StartCoroutine(TestSerialization<PropInfo>());
			}
			if (GUILayout.Button("Test vehicles"))
			{
				StartCoroutine(TestSerialization<VehicleInfo>());
			}
		}
		GUILayout.EndArea();
		// Draws one button per loaded disaster prefab whose AI can self-trigger. The follow, shake
		// and random options appear only when at least one such button was drawn, and nothing is
		// drawn when no disaster prefabs are loaded.
		if (m_showDisasters && m_cameraController != null)
		{
			bool flag5 = false;
			int num16 = PrefabCollection<DisasterInfo>.LoadedCount();
			if (num16 != 0)
			{
				GUILayout.BeginArea(new Rect(340f, 50f, 150f, 1000f));
				for (int i = 0; i < num16; i++)
				{
					DisasterInfo loaded = PrefabCollection<DisasterInfo>.GetLoaded((uint)i);
					if (!(loaded != null) || !loaded.m_disasterAI.CanSelfTrigger())
					{
						continue;
					}
					if (GUILayout.Button(loaded.gameObject.name))
					{
						// Targets the camera's current position, with the angle taken as the
						// negated camera x angle converted from degrees to radians.
						SimulationManager.instance.AddAction(StartDisaster(loaded, m_cameraController.m_currentPosition, (0f - m_cameraController.m_currentAngle.x) * ((float)Math.PI / 180f)));
					}
					flag5 = true;
				}
				if (flag5)
				{
					DisasterManager instance4 = DisasterManager.instance;
					instance4.m_disableAutomaticFollow = GUILayout.Toggle(instance4.m_disableAutomaticFollow, "Disable auto-follow");
					instance4.m_disableCameraShake = GUILayout.Toggle(instance4.m_disableCameraShake, "Disable camera shake");
					if (GUILayout.Button("Random Disaster"))
					{
						SimulationManager.instance.AddAction(delegate
						{
							DisasterManager.instance.StartRandomDisaster();
						});
					}
				}
				GUILayout.EndArea();
			}
		}
		if (m_showTriggers)
		{
			UnlockManager unlockManager = UnlockManager.instance;
			if (unlockManager.m_scenarioTriggers != null && unlockManager.m_scenarioTriggers.Length != 0)
			{
				GUILayout.BeginArea(new Rect(340f, 50f, 150f, 1000f));
				for (int j = 0; j < unlockManager.m_scenarioTriggers.Length; j++)
				{
					TriggerMilestone milestone = unlockManager.m_scenarioTriggers[j];
					if (milestone != null && GUILayout.Button(milestone.GetLocalizedName()))
					{
						SimulationManager.instance.AddAction(delegate
						{
							// Checking with ignoreThreshold fires the scenario trigger on demand;
							// each loop pass captures its own milestone for the delegate.
							unlockManager.CheckMilestone(milestone, ignoreThreshold: true);
						});
					}
				}
				GUILayout.EndArea();
			}
		}
		if (m_showLanguages)
		{
			LocaleManager instance5 = LocaleManager.instance;
			GUILayout.BeginArea(new Rect(340f, 50f, 150f, 1000f));
			if (GUILayout.Button("Prev Language"))
			{
				LoadPreviousLanguage();
			}
			if (GUILayout.Button("Next Language"))
			{
				LoadNextLanguage();
			}
			GUILayout.Space(10f);
			string language = instance5.language;
			Color color = GUI.color;
			// The current language's button is green and wrapped in >> <<, and GUI.color is reset
			// after it so the other buttons keep the original colour.
			for (int k = 0; k < m_supportedLocaleIDs.Length; k++)
			{
				string text2 = m_supportedLocaleIDs[k];
				if (language == m_supportedLocaleIDs[k])
				{
					GUI.color = Color.green;
					text2 = ">> " + text2 + " <<";
				}
				if (GUILayout.Button(text2))
				{
					instance5.LoadLocaleByIndex(k);
				}
				if (language == m_supportedLocaleIDs[k])
				{
					GUI.color = color;
				}
			}
			GUILayout.EndArea();
		}
		if (m_ShowCloud)
		{
			CloudHelper.OnGUI();
		}
	}

	/// <summary>
	/// Sets every guide trigger in the listed managers to display count 1 within one simulation
	/// action, then yields once.
	/// </summary>
	private IEnumerator UnlockGuideTriggers()
	{
		UnlockGuideTriggers(GuideManager.instance);
		UnlockGuideTriggers(DistrictManager.instance);
		UnlockGuideTriggers(BuildingManager.instance);
		UnlockGuideTriggers(TransportManager.instance);
		UnlockGuideTriggers(NetManager.instance);
		UnlockGuideTriggers(EconomyManager.instance);
		UnlockGuideTriggers(GameAreaManager.instance);
		UnlockGuideTriggers(TerrainManager.instance);
		UnlockGuideTriggers(UnlockManager.instance);
		UnlockGuideTriggers(ZoneManager.instance);
		UnlockGuideTriggers(EventManager.instance);
		UnlockGuideTriggers(WaterManager.instance);
		yield return 0;
	}

	/// <summary>
	/// Finds public instance fields marked with GuideMetaDataAttribute whose type is
	/// GuideTriggerBase or an array of it. With one attribute the field is treated as a single
	/// trigger. With several it is read as an array indexed by ItemClass.GetPublicServiceIndex of
	/// each attribute's service. Each non-null trigger found gets m_displayCount 1, and the value
	/// is written back to the field.
	/// </summary>
	private void UnlockGuideTriggers(object obj)
	{
		FieldInfo[] fields = obj.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public);
		for (int i = 0; i < fields.Length; i++)
		{
			FieldInfo fieldInfo = fields[i];
			object[] customAttributes = fieldInfo.GetCustomAttributes(typeof(GuideMetaDataAttribute), inherit: false);
			if (customAttributes.Length == 0)
			{
				continue;
			}
			if (typeof(GuideTriggerBase).IsAssignableFrom(fieldInfo.FieldType) || (fieldInfo.FieldType.IsArray && typeof(GuideTriggerBase).IsAssignableFrom(fieldInfo.FieldType.GetElementType())))
			{
				if (customAttributes.Length > 1)
				{
					GuideTriggerBase[] array = (GuideTriggerBase[])fieldInfo.GetValue(obj);
					for (int j = 0; j < customAttributes.Length; j++)
					{
						GuideMetaDataAttribute guideMetaDataAttribute = (GuideMetaDataAttribute)customAttributes[j];
						GuideTriggerBase guideTriggerBase = array[ItemClass.GetPublicServiceIndex(guideMetaDataAttribute.service)];
						if (guideTriggerBase != null)
						{
							guideTriggerBase.m_displayCount = 1;
						}
					}
					fieldInfo.SetValue(obj, array);
				}
				else
				{
					GuideTriggerBase guideTriggerBase2 = (GuideTriggerBase)fieldInfo.GetValue(obj);
					if (guideTriggerBase2 != null)
					{
						guideTriggerBase2.m_displayCount = 1;
						fieldInfo.SetValue(obj, guideTriggerBase2);
					}
				}
			}
		}
	}

	/// <summary>
	/// Steps to the next supported locale, wrapping past the end to 0; when the current language
	/// isn't found, the index -1 becomes 0.
	/// </summary>
	private void LoadNextLanguage()
	{
		LocaleManager instance = LocaleManager.instance;
		int num = GetLanguageIndex() + 1;
		if (num >= instance.supportedLocaleIDs.Length)
		{
			num = 0;
		}
		instance.LoadLocaleByIndex(num);
	}

	/// <summary>
	/// Steps back, wrapping below 0 to the last locale; an unknown language gives -2, which also
	/// wraps to the last.
	/// </summary>
	private void LoadPreviousLanguage()
	{
		LocaleManager instance = LocaleManager.instance;
		int num = GetLanguageIndex() - 1;
		if (num < 0)
		{
			num = instance.supportedLocaleIDs.Length - 1;
		}
		instance.LoadLocaleByIndex(num);
	}

	/// <summary>
	/// Position of the current language in supportedLocaleIDs, or -1 when it is absent.
	/// </summary>
	private int GetLanguageIndex()
	{
		LocaleManager instance = LocaleManager.instance;
		for (int i = 0; i < instance.supportedLocaleIDs.Length; i++)
		{
			if (instance.supportedLocaleIDs[i] == instance.language)
			{
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// Flips the tutorial tag panel. When turned on, it closes the other panels and refills
	/// m_Guides from every public GuideInfo field of the first GuideController found. With no
	/// controller the list stays empty and the panel draws no buttons.
	/// </summary>
	private void ToggleTutorialTagTest()
	{
		m_TutorialTagTest = !m_TutorialTagTest;
		if (!m_TutorialTagTest)
		{
			return;
		}
		m_showCameraInfo = false;
		m_showLanguages = false;
		m_showDisasters = false;
		m_showTriggers = false;
		m_ChirpTestToggled = false;
		m_Guides = new List<GuideInfo>();
		GuideController guideController = UnityEngine.Object.FindObjectOfType<GuideController>();
		if (!(guideController != null))
		{
			return;
		}
		FieldInfo[] fields = typeof(GuideController).GetFields(BindingFlags.Instance | BindingFlags.Public);
		foreach (FieldInfo fieldInfo in fields)
		{
			if (fieldInfo.FieldType == typeof(GuideInfo))
			{
				GuideInfo item = (GuideInfo)fieldInfo.GetValue(guideController);
				m_Guides.Add(item);
			}
		}
	}

	/// <summary>
	/// Turning the chirp panel on closes the other panels and creates the collection on first use.
	/// Refresh runs each time the panel is turned on, so the list is rebuilt from the current
	/// locale and prefabs.
	/// </summary>
	private void ToggleChirpTest()
	{
		m_ChirpTestToggled = !m_ChirpTestToggled;
		if (m_ChirpTestToggled)
		{
			m_showCameraInfo = false;
			m_showLanguages = false;
			m_showDisasters = false;
			m_showTriggers = false;
			m_TutorialTagTest = false;
			if (m_TestChirpCollection == null)
			{
				m_TestChirpCollection = new TestChirpCollection();
			}
			m_TestChirpCollection.Refresh();
		}
	}

	/// <summary>
	/// Re-imports each loaded prefab of type T through ImportAssetBuilding and auto-saves it under
	/// a TEST_ name made of the type, index and prefab name. After each save it waits until
	/// SaveAssetPanel.isSaving clears or 15 real-time seconds pass, then one more frame. Holding
	/// Escape stops before the next prefab.
	/// </summary>
	private IEnumerator TestSerialization<T>() where T : PrefabInfo
	{
		ToolController toolController = GameObject.FindGameObjectWithTag("GameController").GetComponent<ToolController>();
		SaveAssetPanel savePanel = UIView.library.Get<SaveAssetPanel>("SaveAssetPanel");
		uint num = 0u;
		while ((long)(ulong)num < PrefabCollection<T>.LoadedCount())
		{
			if (Input.GetKey(KeyCode.Escape))
			{
				break;
			}
			T loaded = PrefabCollection<T>.GetLoaded(num);
			ImportAsset asset = new ImportAssetBuilding(loaded.gameObject);
			asset.ImportDefault();
			asset.FinalizeImport();
			toolController.m_editPrefabInfo = asset.Object.GetComponent<PrefabInfo>();
			savePanel.AutoSave("TEST_" + typeof(T).ToString() + " #" + num + "_" + toolController.m_editPrefabInfo.name);
			float time = Time.realtimeSinceStartup;
			while (SaveAssetPanel.isSaving && Time.realtimeSinceStartup - time < 15f)
			{
				yield return 0;
			}
			yield return 0;
			num++;
		}
	}

	/// <summary>
	/// Queues the decoration save as a simulation action and waits frame by frame until the
	/// returned task completes or fails.
	/// </summary>
	private IEnumerator SaveDecorationsCR()
	{
		AsyncTask task = SimulationManager.instance.AddAction(ToolManager.instance.m_properties.SaveDecorations());
		while (!task.completedOrFailed)
		{
			yield return 0;
		}
	}

	/// <summary>
	/// Advances the state of each created event once, skipping slot 0. An event tied to a building
	/// only qualifies while that building's m_eventIndex still points to it, and events with no
	/// building always qualify.
	/// </summary>
	private IEnumerator SkipEventState()
	{
		EventManager eventManager = EventManager.instance;
		BuildingManager instance = BuildingManager.instance;
		for (int i = 1; i < eventManager.m_events.m_size; i++)
		{
			EventData.Flags flags = eventManager.m_events.m_buffer[i].m_flags;
			if ((flags & EventData.Flags.Created) == 0)
			{
				continue;
			}
			ushort building = eventManager.m_events.m_buffer[i].m_building;
			if (building == 0 || instance.m_buildings.m_buffer[building].m_eventIndex == i)
			{
				EventInfo info = eventManager.m_events.m_buffer[i].Info;
				if (!(info == null))
				{
					info.m_eventAI.SkipState_OnlyForDebugging((ushort)i, ref eventManager.m_events.m_buffer[i]);
				}
			}
		}
		yield return null;
	}

	/// <summary>
	/// Levels up every created park area from slot 1 on, passing its index.
	/// </summary>
	private IEnumerator LevelUpPark()
	{
		DistrictManager instance = DistrictManager.instance;
		for (int i = 1; i < instance.m_parks.m_size; i++)
		{
			if ((instance.m_parks.m_buffer[i].m_flags & DistrictPark.Flags.Created) != 0)
			{
				instance.m_parks.m_buffer[i].LevelUp((byte)i);
			}
		}
		yield return null;
	}

	/// <summary>
	/// Levels up the stock exchange building held in StockExchangeAI.buildingID, if there is one.
	/// When its upgrade target has a PlayerBuildingAI with a create-pass milestone, the unlocking
	/// panel is notified through ThreadHelper.dispatcher and the milestone is unlocked. A missing
	/// milestone is logged as an error.
	/// </summary>
	private IEnumerator StockExchangeLevelUp()
	{
		ushort buildingID = StockExchangeAI.buildingID;
		if (buildingID != 0)
		{
			BuildingManager instance = BuildingManager.instance;
			StockExchangeAI stockExchangeAI = instance.m_buildings.m_buffer[buildingID].Info.m_buildingAI as StockExchangeAI;
			if (stockExchangeAI != null)
			{
				stockExchangeAI.LevelUp(buildingID);
				if (stockExchangeAI.m_upgradeTarget != null)
				{
					PlayerBuildingAI nextLevelAI = stockExchangeAI.m_upgradeTarget.GetAI() as PlayerBuildingAI;
					if (nextLevelAI != null)
					{
						if (nextLevelAI.m_createPassMilestone == null)
						{
							Debug.LogError("Create pass milestone is null.");
						}
						else
						{
							ThreadHelper.dispatcher.Dispatch(delegate
							{
								UIView.library.Get<ParkAreaUnlockingPanel>("ParkAreaUnlockingPanel").OnMilestoneUnlocked(nextLevelAI.m_createPassMilestone);
							});
							nextLevelAI.m_createPassMilestone.Unlock();
						}
					}
				}
			}
		}
		yield return null;
	}

	/// <summary>
	/// Adds academic work to every created campus area except the generic campus type.
	/// </summary>
	private IEnumerator AddAcademicWork()
	{
		DistrictManager instance = DistrictManager.instance;
		for (int i = 1; i < instance.m_parks.m_size; i++)
		{
			if ((instance.m_parks.m_buffer[i].m_flags & DistrictPark.Flags.Created) != 0 && instance.m_parks.m_buffer[i].IsCampus && instance.m_parks.m_buffer[i].m_parkType != DistrictPark.ParkType.GenericCampus)
			{
				instance.m_parks.m_buffer[i].AddAcademicWork();
			}
		}
		yield return null;
	}

	/// <summary>
	/// Runs in this order: clear the written status, reset milestones without writing status, check
	/// the current milestone again ignoring its threshold, then FixMilestones.
	/// </summary>
	private IEnumerator ResetMilestones()
	{
		UnlockManager.instance.ResetWrittenStatus();
		UnlockManager.instance.ResetMilestones(writeStatus: false);
		UnlockManager.instance.CheckMilestone(UnlockManager.instance.GetCurrentMilestone(), ignoreThreshold: true);
		UnlockManager.instance.FixMilestones();
		yield return null;
	}

	/// <summary>
	/// Creates a disaster of the given type. Only if creation succeeds are its target, angle, a
	/// random intensity from Int32(10, 100) and the SelfTrigger flag set, after which the AI starts
	/// it at once.
	/// </summary>
	private IEnumerator StartDisaster(DisasterInfo info, Vector3 target, float angle)
	{
		DisasterManager instance = DisasterManager.instance;
		ushort disaster;
		if (instance.CreateDisaster(out disaster, info))
		{
			instance.m_disasters.m_buffer[disaster].m_targetPosition = target;
			instance.m_disasters.m_buffer[disaster].m_angle = angle;
			instance.m_disasters.m_buffer[disaster].m_intensity = (byte)SimulationManager.instance.m_randomizer.Int32(10, 100);
			instance.m_disasters.m_buffer[disaster].m_flags |= DisasterData.Flags.SelfTrigger;
			info.m_disasterAI.StartNow(disaster, ref instance.m_disasters.m_buffer[disaster]);
		}
		yield return 0;
	}

	/// <summary>
	/// With a remembered building, levels it once. Residential rises while below level 4, and
	/// office and commercial while below 2, each capped at 4; any other player building is upgraded
	/// without cost.
	/// </summary>
	private IEnumerator RandomLevelUp()
	{
		BuildingManager instance = BuildingManager.instance;
		if (m_InstanceID.Building != 0)
		{
			// Masking three flags and requiring exactly Created means created, not deleted and not
			// untouchable; the loops below use the same test.
			if ((instance.m_buildings.m_buffer[m_InstanceID.Building].m_flags & (Building.Flags.Untouchable | Building.Flags.Deleted | Building.Flags.Created)) == Building.Flags.Created)
			{
				BuildingInfo info2 = instance.m_buildings.m_buffer[m_InstanceID.Building].Info;
				ResidentialBuildingAI residentialBuildingAI = info2.m_buildingAI as ResidentialBuildingAI;
				OfficeBuildingAI officeBuildingAI = info2.m_buildingAI as OfficeBuildingAI;
				CommercialBuildingAI commercialBuildingAI = info2.m_buildingAI as CommercialBuildingAI;
				PlayerBuildingAI playerBuildingAI = info2.m_buildingAI as PlayerBuildingAI;
				if (residentialBuildingAI != null && instance.m_buildings.m_buffer[m_InstanceID.Building].m_level < 4)
				{
					residentialBuildingAI.LevelUp(m_InstanceID.Building, ref instance.m_buildings.m_buffer[m_InstanceID.Building], (ItemClass.Level)Mathf.Min(instance.m_buildings.m_buffer[m_InstanceID.Building].m_level + 1, 4));
				}
				else if (officeBuildingAI != null && instance.m_buildings.m_buffer[m_InstanceID.Building].m_level < 2)
				{
					officeBuildingAI.LevelUp(m_InstanceID.Building, ref instance.m_buildings.m_buffer[m_InstanceID.Building], (ItemClass.Level)Mathf.Min(instance.m_buildings.m_buffer[m_InstanceID.Building].m_level + 1, 4));
				}
				else if (commercialBuildingAI != null && instance.m_buildings.m_buffer[m_InstanceID.Building].m_level < 2)
				{
					commercialBuildingAI.LevelUp(m_InstanceID.Building, ref instance.m_buildings.m_buffer[m_InstanceID.Building], (ItemClass.Level)Mathf.Min(instance.m_buildings.m_buffer[m_InstanceID.Building].m_level + 1, 4));
				}
				else if (playerBuildingAI != null)
				{
					instance.UpgradeBuilding(m_InstanceID.Building, useMoney: false);
				}
			}
		}
		else
		{
			// With no remembered building, picks one eligible residential building at random. The
			// first pass counts residential buildings below level 4 among the first 49152 slots.
			// The second pass walks them again and levels the one at the drawn position: with 3
			// eligible and a draw of 1, the first is passed over and the second leveled.
			uint num = 0u;
			for (int i = 0; i < 49152; i++)
			{
				if ((instance.m_buildings.m_buffer[i].m_flags & (Building.Flags.Untouchable | Building.Flags.Deleted | Building.Flags.Created)) == Building.Flags.Created)
				{
					BuildingInfo info3 = instance.m_buildings.m_buffer[i].Info;
					if (!(info3.m_buildingAI as ResidentialBuildingAI == null) && instance.m_buildings.m_buffer[i].m_level < 4)
					{
						num++;
					}
				}
			}
			if (num != 0)
			{
				num = SimulationManager.instance.m_randomizer.UInt32(num);
				for (int j = 0; j < 49152; j++)
				{
					if ((instance.m_buildings.m_buffer[j].m_flags & (Building.Flags.Untouchable | Building.Flags.Deleted | Building.Flags.Created)) != Building.Flags.Created)
					{
						continue;
					}
					BuildingInfo info4 = instance.m_buildings.m_buffer[j].Info;
					ResidentialBuildingAI residentialBuildingAI3 = info4.m_buildingAI as ResidentialBuildingAI;
					if (residentialBuildingAI3 != null && instance.m_buildings.m_buffer[j].m_level < 4)
					{
						if (num == 0)
						{
							residentialBuildingAI3.LevelUp((ushort)j, ref instance.m_buildings.m_buffer[j], (ItemClass.Level)Mathf.Min(instance.m_buildings.m_buffer[j].m_level + 1, 4));
							break;
						}
						num--;
					}
				}
			}
		}
		yield return 0;
	}

	/// <summary>
	/// Starts at a random slot and scans all 49152 slots circularly, wrapping to 0. It stops at the
	/// first created private building that is not untouchable, abandoned, deleted or collapsed and
	/// shows no fire or fire damage. That building gets the Abandoned flag and fatal low-land-value
	/// problems, is deactivated, and has its notifications, renderer and flags refreshed.
	/// </summary>
	private IEnumerator RandomAbandon()
	{
		BuildingManager instance = BuildingManager.instance;
		ushort num = (ushort)SimulationManager.instance.m_randomizer.UInt32(49152u);
		for (int i = 0; i < 49152; i++)
		{
			if ((instance.m_buildings.m_buffer[num].m_flags & (Building.Flags.Untouchable | Building.Flags.Abandoned | Building.Flags.Deleted | Building.Flags.Created | Building.Flags.Collapsed)) == Building.Flags.Created && instance.m_buildings.m_buffer[num].m_fireIntensity == 0 && instance.m_buildings.m_buffer[num].GetLastFrameData().m_fireDamage == 0)
			{
				BuildingInfo info = instance.m_buildings.m_buffer[num].Info;
				if (info.m_buildingAI is PrivateBuildingAI)
				{
					Building.Flags flags = instance.m_buildings.m_buffer[num].m_flags;
					Notification.ProblemStruct problems = instance.m_buildings.m_buffer[num].m_problems;
					instance.m_buildings.m_buffer[num].m_flags |= Building.Flags.Abandoned;
					instance.m_buildings.m_buffer[num].m_problems = (Notification.Problem1.FatalProblem | Notification.Problem1.LandValueLow);
					info.m_buildingAI.BuildingDeactivated(num, ref instance.m_buildings.m_buffer[num]);
					Building.Flags flags2 = instance.m_buildings.m_buffer[num].m_flags;
					Notification.ProblemStruct problems2 = instance.m_buildings.m_buffer[num].m_problems;
					BuildingManager.instance.UpdateNotifications(num, problems, problems2);
					BuildingManager.instance.UpdateBuildingRenderer(num, updateGroup: true);
					// XOR of the flags before and after passes only the bits that changed.
					instance.UpdateFlags(num, flags2 ^ flags);
					break;
				}
			}
			num = (ushort)(num + 1);
			if (num == 49152)
			{
				num = 0;
			}
		}
		yield return 0;
	}

	/// <summary>
	/// Releases every created, non-deleted, non-untouchable building whose prefab uses automatic
	/// placement; all other buildings stay.
	/// </summary>
	private IEnumerator RemoveBuildings()
	{
		BuildingManager instance = BuildingManager.instance;
		for (int i = 0; i < 49152; i++)
		{
			if ((instance.m_buildings.m_buffer[i].m_flags & (Building.Flags.Untouchable | Building.Flags.Deleted | Building.Flags.Created)) == Building.Flags.Created)
			{
				BuildingInfo info = instance.m_buildings.m_buffer[i].Info;
				if (info.m_placementStyle == ItemClass.Placement.Automatic)
				{
					instance.ReleaseBuilding((ushort)i);
				}
			}
		}
		yield return 0;
	}

	/// <summary>
	/// This and the wrappers below each make one manager call and yield once, so they can be queued
	/// with AddAction.
	/// </summary>
	private IEnumerator ResetStatistics()
	{
		StatisticsManager.instance.ResetAll();
		yield return 0;
	}

	private IEnumerator UnlockNextProgressionMilestone()
	{
		UnlockManager.instance.CheckMilestone(UnlockManager.instance.GetCurrentMilestone(), ignoreThreshold: true);
		yield return 0;
	}

	private IEnumerator UnlockAllProgressionMilestones()
	{
		UnlockManager.instance.UnlockAllProgressionMilestones();
		yield return 0;
	}

	private IEnumerator UnlockAllMonumentMilestones()
	{
		UnlockManager.instance.UnlockAllMonumentMilestones();
		yield return 0;
	}

	private IEnumerator UnlockAllWonderMilestones()
	{
		UnlockManager.instance.UnlockAllWonderMilestones();
		yield return 0;
	}

	private IEnumerator UnlockAllAreaBuildingMilestones(List<BuildingInfo> pedZoneUnlockables)
	{
		UnlockManager.instance.UnlockAllAreaBuildingMilestones(pedZoneUnlockables);
		yield return 0;
	}

	/// <summary>
	/// Unlocks all progression milestones before the fishing buildings.
	/// </summary>
	private IEnumerator UnlockFishingBuildings()
	{
		UnlockManager.instance.UnlockAllProgressionMilestones();
		UnlockManager.instance.UnlockFishingBuildings();
		yield return 0;
	}

	/// <summary>
	/// Adds the amount to the LoanAmount resource through EconomyManager.
	/// </summary>
	private IEnumerator GetMoney(int amount)
	{
		EconomyManager.instance.AddResource(EconomyManager.Resource.LoanAmount, amount, ItemClass.Service.None, ItemClass.SubService.None, ItemClass.Level.Level1);
		yield return 0;
	}

	private IEnumerator GetInvestmentProfit(int amount)
	{
		EconomyManager.instance.AddInvestmentProfit(amount);
		yield return 0;
	}
}
