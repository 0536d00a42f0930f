/*
 * Runs the in-game tutorial hints. Guide objects (service, camera, speed, info-view and panel
 * hints) are checked on a fixed schedule of simulation ticks and activated when their conditions
 * hold. At most one trigger owns the tutorial panel at a time: Activate claims m_currentTrigger
 * and dispatches panel work through ThreadHelper.dispatcher, and the simulation step later
 * releases the trigger. The volatile flags are shared between Update and the simulation step, and
 * they enforce a cool-down between panels. UpdateData creates or resets the guide objects, and the
 * nested Data class saves and loads them in a fixed, version-gated order.
 */
using System;
using System.Collections;
using ColossalFramework;
using ColossalFramework.DataBinding;
using ColossalFramework.Globalization;
using ColossalFramework.IO;
using ColossalFramework.Plugins;
using ColossalFramework.Steamworks;
using ColossalFramework.Threading;
using ColossalFramework.UI;
using ICities;
using UnityEngine;

public class GuideManager : SimulationManagerBase<GuideManager, GuideController>, ISimulationManager
{
	/// <summary>
	/// Panel currently on screen. Update clears it once the panel is no longer visible itself, and
	/// the cool-down countdown only starts after that.
	/// </summary>
	private UIComponent m_tutorialPanel;

	/// <summary>
	/// The one trigger that currently owns the tutorial. CanActivate requires it to be null, which
	/// keeps to one tutorial at a time.
	/// </summary>
	private GuideTriggerBase m_currentTrigger;

	/// <summary>
	/// Seconds left before another tutorial may show. ShowTutorialPanel sets it from
	/// m_tutorialNextTimeout, and Update only counts it down once the panel has been dropped.
	/// </summary>
	private float m_tutorialTimeout;

	/// <summary>
	/// Gate read by CanActivate and SimulationStepImpl. It is false while a panel is open and
	/// during the countdown, and Update sets it to true once the timeout is at or below zero.
	/// </summary>
	private volatile bool m_canShowTutorial;

	/// <summary>
	/// False from Activate until ShowTutorialPanel has actually run. Together with
	/// m_canShowTutorial it tells SimulationStepImpl when to release the trigger.
	/// </summary>
	private volatile bool m_tutorialOpened;

	private volatile bool m_tutorialDisabled;

	/// <summary>
	/// Plain copy of the saved setting, refreshed every Update and read by CanActivate alongside
	/// the saved value itself.
	/// </summary>
	private volatile bool m_tutorialMessages;

	/// <summary>
	/// Persisted setting created in Awake. When it is false, CanActivate returns true but Activate
	/// does nothing, so no panel ever appears.
	/// </summary>
	public SavedBool m_TutorialMessages;

	/// <summary>
	/// Result of the previous concert check at tick 160. It lets the festival colour guide fire
	/// only when that check changes from false to true.
	/// </summary>
	private bool m_festivalPanelShowing;

	[NonSerialized]
	public ServiceTypeGuide[] m_serviceNotUsed;

	[NonSerialized]
	[GuideMetaData(12, ItemClass.Service.Electricity)]
	[GuideMetaData(13, ItemClass.Service.Water)]
	[GuideMetaData(14, ItemClass.Service.Beautification)]
	[GuideMetaData(15, ItemClass.Service.Garbage)]
	[GuideMetaData(16, ItemClass.Service.HealthCare)]
	[GuideMetaData(17, ItemClass.Service.PoliceDepartment)]
	[GuideMetaData(18, ItemClass.Service.Education)]
	public ServiceTypeGuide[] m_serviceNeeded;

	/// <summary>
	/// Camera guides are activated on ticks 10–40 of the 256-tick cycle in SimulationStepImpl.
	/// </summary>
	[NonSerialized]
	[GuideMetaData(0)]
	public GenericGuide m_cameraNotZoomed;

	[NonSerialized]
	[GuideMetaData(1)]
	public GenericGuide m_cameraNotMoved;

	[NonSerialized]
	[GuideMetaData(2)]
	public GenericGuide m_cameraNotRotated;

	[NonSerialized]
	[GuideMetaData(3)]
	public GenericGuide m_cameraNotTilted;

	[NonSerialized]
	[GuideMetaData(25)]
	public GenericGuide m_speedNotUsed;

	[NonSerialized]
	[GuideMetaData(26)]
	public GenericGuide m_speedNotUsed2;

	[NonSerialized]
	[GuideMetaData(29)]
	public GenericGuide m_infoviewNotUsed;

	[NonSerialized]
	[GuideMetaData(32)]
	public GenericGuide m_notEnoughMoney;

	[NonSerialized]
	[GuideMetaData(40)]
	public BuildingTypeGuide m_deathCareNeeded;

	[NonSerialized]
	[GuideMetaData(41)]
	public GenericGuide m_bulldozerNotUsed;

	[NonSerialized]
	[GuideMetaData(52)]
	public GenericGuide m_worldInfoNotUsed;

	[NonSerialized]
	[GuideMetaData(53)]
	public GenericGuide m_renameNotUsed;

	[NonSerialized]
	[GuideMetaData(54)]
	public GenericGuide m_zonedBuildingInfo;

	[NonSerialized]
	[GuideMetaData(69)]
	public GenericGuide m_teamColorNotUsed;

	[NonSerialized]
	[GuideMetaData(82)]
	public GenericGuide m_localOnlyStation;

	[NonSerialized]
	[GuideMetaData(91)]
	public GenericGuide m_routeButton;

	[NonSerialized]
	[GuideMetaData(94)]
	public GenericGuide m_undergroundBulldozer;

	[NonSerialized]
	[GuideMetaData(86)]
	public GenericGuide m_roadNamesOpen;

	[NonSerialized]
	[GuideMetaData(95)]
	public GenericGuide m_festivalColorNotUsed;

	[NonSerialized]
	[GuideMetaData(98)]
	public GenericGuide m_ticketPricesNotUsed;

	/// <summary>
	/// While true, CanActivate refuses every guide whenever the tutorial setting is on.
	/// </summary>
	public bool TutorialDisabled
	{
		get
		{
			return m_tutorialDisabled;
		}
		set
		{
			m_tutorialDisabled = value;
		}
	}

	/// <summary>
	/// The arrays start with null entries. UpdateData or Deserialize fills them, and the size 18
	/// must match the loops in UpdateData and Data.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		m_serviceNotUsed = new ServiceTypeGuide[18];
		m_serviceNeeded = new ServiceTypeGuide[18];
        // NON_LOCALIZABLE CODE BEGIN:
        m_TutorialMessages = new SavedBool(Settings.tutorialMessages, Settings.gameSettingsFile, DefaultSettings.tutorialMessages, true);
        // NON_LOCALIZABLE CODE END.
	}

	public override void InitializeProperties(GuideController properties)
	{
		base.InitializeProperties(properties);
		// Drops any trigger left over so that it cannot block CanActivate under the new
		// properties.
		m_currentTrigger = null;
	}

	public override void DestroyProperties(GuideController properties)
	{
		// Clears the trigger only if the properties being destroyed are the ones in use.
		if (m_properties == properties)
		{
			m_currentTrigger = null;
		}
		base.DestroyProperties(properties);
	}

	/// <summary>
	/// Runs in three phases: while a panel is set, wait for it to hide; then count the timeout down
	/// by frame time; then reopen the gate. Example: a next-timeout of 5 keeps m_canShowTutorial
	/// false for about 5 seconds of frames after the panel disappears.
	/// </summary>
	private void Update()
	{
		if (m_tutorialPanel != null)
		{
			if (!m_tutorialPanel.isVisibleSelf)
			{
				m_tutorialPanel = null;
			}
		}
		else if (m_tutorialTimeout > 0f)
		{
			m_tutorialTimeout -= Time.deltaTime;
		}
		else
		{
			m_canShowTutorial = true;
		}
		m_tutorialMessages = m_TutorialMessages;
	}

	/// <summary>
	/// Builds the title and text from the "TUTORIAL_TITLE" and "TUTORIAL_TEXT" locale entries keyed
	/// by the guide's name, then shows the panel anchored to the activation's tag.
	/// </summary>
	private void ShowTutorialPanel(GuideTriggerBase trigger, GuideTriggerBase.ActivationInfo activationInfo)
	{
		string name = activationInfo.GetName();
		if (Singleton<PopsManager>.exists)
		{
			Singleton<PopsManager>.instance.GuideMessage(name);
		}
		string icon = activationInfo.GetIcon();
		string title = Locale.Get("TUTORIAL_TITLE", name);
		string text = activationInfo.FormatText(Locale.Get("TUTORIAL_TEXT", name));
		string data = TutorialAdvisorPanel.GetSpriteName(name);
		IUITag tag = activationInfo.GetTag();
		// With a tag, the panel shows and the gate closes until the panel hides and the timeout
		// runs out. Without a tag, nothing is shown and the gate stays open, so SimulationStepImpl
		// releases the trigger on its next pass.
		if (tag != null)
		{
			// NON_LOCALIZABLE CODE BEGIN:
			string content = TooltipHelper.Format("title", title, "icon", icon, "text", text, "sprite", data);
			// NON_LOCALIZABLE CODE END.
			m_tutorialPanel = TutorialPanel.Show(tag, content, m_properties.m_tutorialHideTimeout);
			// This countdown is only consumed by Update after m_tutorialPanel has been cleared, so
			// it adds to the time the panel stays visible.
			m_tutorialTimeout = m_properties.m_tutorialNextTimeout;
			m_canShowTutorial = false;
			m_tutorialOpened = true;
		}
		else
		{
			m_canShowTutorial = true;
			m_tutorialOpened = true;
		}
	}

	/// <summary>
	/// The trigger argument is not used; whatever tutorial panel is showing gets hidden.
	/// </summary>
	private void HideTutorialPanel(GuideTriggerBase trigger)
	{
		TutorialPanel.Hide();
	}

	/// <summary>
	/// Called when an info view is used. Disabling is queued as a simulation manager action instead
	/// of being called directly, and only when the guide exists and is not already disabled.
	/// </summary>
	public void InfoViewUsed()
	{
		GenericGuide genericGuide = m_infoviewNotUsed;
		if (genericGuide != null && !genericGuide.m_disabled)
		{
			Singleton<SimulationManager>.instance.AddAction(DisableGuide(genericGuide));
		}
	}

	/// <summary>
	/// Being an iterator, this body runs only when the queued action is enumerated. The single
	/// yield ends it after one step.
	/// </summary>
	private IEnumerator DisableGuide(GenericGuide guide)
	{
		if (guide != null)
		{
			guide.Disable();
		}
		yield return 0;
	}

	public bool CanActivate(GuideInfo guideInfo)
	{
		// If the saved setting is off, this returns true (and Activate then ignores the call).
		// Otherwise a guide may start only when no trigger owns the panel, the gate is open,
		// tutorials are not disabled, and either the messages copy is on or the guide sets
		// m_overrideOptions.
		return !m_TutorialMessages || (m_currentTrigger == null && m_canShowTutorial && !m_tutorialDisabled && (m_tutorialMessages || guideInfo.m_overrideOptions));
	}

	public void Activate(GuideTriggerBase trigger, GuideTriggerBase.ActivationInfo activationInfo)
	{
		if (m_TutorialMessages)
        {
            // The trigger is claimed immediately, while the panel is built later through the
            // dispatcher. m_tutorialOpened stays false until that happens so the step does not
            // release the trigger early.
            m_currentTrigger = trigger;
            m_tutorialOpened = false;
            ThreadHelper.dispatcher.Dispatch(delegate
            {
                ShowTutorialPanel(trigger, activationInfo);
            });
        }
	}

	public void Deactivate(GuideTriggerBase trigger)
	{
		// Only the owning trigger can release the panel. Calls from any other trigger are ignored.
		if (m_currentTrigger == trigger)
		{
			m_currentTrigger = null;
			ThreadHelper.dispatcher.Dispatch(delegate
			{
				HideTutorialPanel(trigger);
			});
		}
	}

	protected override void SimulationStepImpl(int subStep)
	{
		// Releases the trigger once its panel has been shown and the cool-down is over, or hides
		// the panel when the trigger's Validate fails.
		if (m_currentTrigger != null)
		{
			if (m_tutorialOpened && m_canShowTutorial)
			{
				m_currentTrigger = null;
			}
			else if (!m_currentTrigger.Validate())
			{
				m_currentTrigger = null;
				// The delegate runs later, but HideTutorialPanel does not use its argument, so the
				// panel is hidden whatever value is passed.
				ThreadHelper.dispatcher.Dispatch(delegate
				{
					HideTutorialPanel(m_currentTrigger);
				});
			}
		}
		GuideController properties = m_properties;
		if (subStep <= 1 && properties != null)
		{
			// Sweeps service checks over a 1024-tick cycle. Each index 0–25 falls in exactly one
			// tick's range. Example: tick 39 gives (1014>>10)=0 to (1040>>10)-1=0, so index 0;
			// tick 40 gives 1 to 0, an empty range; tick 1023 gives index 25.
			int num = (int)(Singleton<SimulationManager>.instance.m_currentTickIndex & 0x3FF);
			int num2 = (num * 26) >> 10;
			for (int num3 = (((num + 1) * 26) >> 10) - 1, num4 = num2; num4 <= num3; num4++)
			{
				// Index plus one, so services 1–26 are visited; locked services are skipped.
				ItemClass.Service service = (ItemClass.Service)(num4 + 1);
				if (Singleton<UnlockManager>.instance.Unlocked(service))
				{
					ServiceStep(properties, service);
				}
			}
		}
		if (subStep <= 1 && properties != null)
		{
			// A 256-tick cycle with one check per listed tick. Ticks 110 and 240 both run the
			// zoned-building check.
			switch (Singleton<SimulationManager>.instance.m_currentTickIndex & 0xFF)
			{
			case 10:
				// Camera hints are skipped when a Steam controller is present.
				if (!SteamController.hasController)
				{
					m_cameraNotZoomed.Activate(properties.m_cameraNotZoomed);
				}
				break;
			case 20:
				if (!SteamController.hasController)
				{
					m_cameraNotMoved.Activate(properties.m_cameraNotMoved);
				}
				break;
			case 30:
				if (!SteamController.hasController)
				{
					m_cameraNotRotated.Activate(properties.m_cameraNotRotated);
				}
				break;
			case 40:
				if (!SteamController.hasController)
				{
					m_cameraNotTilted.Activate(properties.m_cameraNotTilted);
				}
				break;
			case 50:
			{
				UnlockController properties3 = Singleton<UnlockManager>.instance.m_properties;
				// The speed hint waits until the first progression milestone is unlocked; a
				// missing or empty milestone list skips it.
				if (properties3 != null && properties3.m_progressionMilestones != null && properties3.m_progressionMilestones.Length != 0 && Singleton<UnlockManager>.instance.Unlocked(properties3.m_progressionMilestones[0]))
				{
					m_speedNotUsed.Activate(properties.m_speedNotUsed);
				}
				break;
			}
			case 60:
				// Only a pause that is not forced counts, so forced pauses never trigger this
				// hint.
				if (Singleton<SimulationManager>.instance.SimulationPaused && !Singleton<SimulationManager>.instance.ForcedSimulationPaused)
				{
					m_speedNotUsed2.Activate(properties.m_speedNotUsed2);
				}
				break;
			case 70:
				if (Singleton<UnlockManager>.instance.Unlocked(UnlockManager.Feature.InfoViews))
				{
					m_infoviewNotUsed.Activate(properties.m_infoviewNotUsed);
				}
				break;
			case 80:
				if (Singleton<UnlockManager>.instance.Unlocked(UnlockManager.Feature.Bulldozer))
				{
					m_bulldozerNotUsed.Activate(properties.m_bulldozerNotUsed);
				}
				break;
			case 90:
			{
				DistrictManager instance = Singleton<DistrictManager>.instance;
				// Fires once district entry 0 reports any final player or residential building
				// count.
				if (instance.m_districts.m_buffer[0].m_playerData.m_finalBuildingCount != 0 || instance.m_districts.m_buffer[0].m_residentialData.m_finalBuildingCount != 0)
				{
					m_worldInfoNotUsed.Activate(properties.m_worldInfoNotUsed);
				}
				break;
			}
			case 100:
				if (!WorldInfoPanel.GetCurrentInstanceID().IsEmpty)
				{
					m_renameNotUsed.Activate(properties.m_renameNotUsed);
				}
				break;
			case 110:
			case 240:
			{
				InstanceID currentInstanceID3 = WorldInfoPanel.GetCurrentInstanceID();
				if (currentInstanceID3.Building != 0)
				{
					BuildingInfo info3 = Singleton<BuildingManager>.instance.m_buildings.m_buffer[(uint)currentInstanceID3.Building].Info;
					// Covers buildings whose service value is at or below Office in enum order.
					if (info3 != null && info3.m_class.m_service <= ItemClass.Service.Office)
					{
						m_zonedBuildingInfo.Activate(properties.m_zonedBuildingInfo);
					}
				}
				break;
			}
			case 120:
			{
				InstanceID currentInstanceID4 = WorldInfoPanel.GetCurrentInstanceID();
				if (currentInstanceID4.Building != 0)
				{
					ushort eventIndex = Singleton<BuildingManager>.instance.m_buildings.m_buffer[(uint)currentInstanceID4.Building].m_eventIndex;
					// Requires that the building's event points back to this same building before
					// its info is read.
					if (eventIndex != 0 && Singleton<EventManager>.instance.m_events.m_buffer[(uint)eventIndex].m_building == currentInstanceID4.Building)
					{
						EventInfo info4 = Singleton<EventManager>.instance.m_events.m_buffer[(uint)eventIndex].Info;
						if (info4 != null)
						{
							SportMatchAI sportMatchAI = info4.m_eventAI as SportMatchAI;
							if (sportMatchAI != null && sportMatchAI.m_allowChangeColor)
							{
								m_teamColorNotUsed.Activate(properties.m_teamColorNotUsed);
							}
						}
					}
				}
				break;
			}
			case 130:
			{
				InstanceID currentInstanceID5 = WorldInfoPanel.GetCurrentInstanceID();
				if (currentInstanceID5.Building != 0)
				{
					BuildingInfo info5 = Singleton<BuildingManager>.instance.m_buildings.m_buffer[(uint)currentInstanceID5.Building].Info;
					if (info5 != null)
					{
						TransportStationAI transportStationAI = info5.m_buildingAI as TransportStationAI;
						if (transportStationAI != null && transportStationAI.m_transportInfo.m_transportType == TransportInfo.TransportType.Train)
						{
							m_localOnlyStation.Activate(properties.m_localOnlyStation);
						}
					}
				}
				break;
			}
			case 140:
			{
				InstanceID currentInstanceID2 = WorldInfoPanel.GetCurrentInstanceID();
				if (currentInstanceID2.Citizen != 0)
				{
					m_routeButton.Activate(properties.m_routeButton);
				}
				else if (currentInstanceID2.Vehicle != 0)
				{
					VehicleInfo info2 = Singleton<VehicleManager>.instance.m_vehicles.m_buffer[(uint)currentInstanceID2.Vehicle].Info;
					// Citizens always qualify; vehicles qualify only when they are not public
					// transport.
					if (info2 != null && info2.m_class.m_service != ItemClass.Service.PublicTransport)
					{
						m_routeButton.Activate(properties.m_routeButton);
					}
				}
				break;
			}
			case 150:
			{
				InstanceID currentInstanceID = WorldInfoPanel.GetCurrentInstanceID();
				if (currentInstanceID.NetSegment != 0)
				{
					NetInfo info = Singleton<NetManager>.instance.m_segments.m_buffer[(uint)currentInstanceID.NetSegment].Info;
					if (info != null && info.m_class.m_service == ItemClass.Service.Road)
					{
						m_roadNamesOpen.Activate(properties.m_roadNamesOpen);
					}
				}
				break;
			}
			case 160:
			{
				// Records whether a concert event is shown this pass. The festival colour guide
				// fires only on the change from not shown to shown, and the flag is then stored
				// for the next 256-tick round.
				bool flag = false;
				InstanceID currentInstanceID6 = WorldInfoPanel.GetCurrentInstanceID();
				if (currentInstanceID6.Building != 0)
				{
					ushort eventIndex2 = Singleton<BuildingManager>.instance.m_buildings.m_buffer[(uint)currentInstanceID6.Building].m_eventIndex;
					if (eventIndex2 != 0 && Singleton<EventManager>.instance.m_events.m_buffer[(uint)eventIndex2].m_building == currentInstanceID6.Building)
					{
						EventInfo info6 = Singleton<EventManager>.instance.m_events.m_buffer[(uint)eventIndex2].Info;
						if (info6 != null)
						{
							ConcertAI concertAI = info6.m_eventAI as ConcertAI;
							if (concertAI != null)
							{
								flag = true;
								m_ticketPricesNotUsed.Activate(properties.m_ticketPricesNotUsed);
							}
						}
					}
				}
				if (flag && !m_festivalPanelShowing)
				{
					m_festivalColorNotUsed.Activate(properties.m_festivalColorNotUsed);
				}
				m_festivalPanelShowing = flag;
				break;
			}
			}
		}
	}

	/// <summary>
	/// Disaster and services without a public index are skipped. The not-used guide is activated
	/// for every other unlocked service. The needed guide has a dead band: exactly 50 neither
	/// activates nor deactivates it. Example: health 49 activates, 50 leaves it as is, 51
	/// deactivates.
	/// </summary>
	private void ServiceStep(GuideController guideController, ItemClass.Service service)
	{
		if (service == ItemClass.Service.Disaster)
		{
			return;
		}
		int publicServiceIndex = ItemClass.GetPublicServiceIndex(service);
		if (publicServiceIndex == -1)
		{
			return;
		}
		m_serviceNotUsed[publicServiceIndex].Activate(guideController.m_serviceNotUsed, service);
		switch (service)
		{
		case ItemClass.Service.HealthCare:
			// Health needs a nonzero population before its value is trusted.
			if (Singleton<DistrictManager>.instance.m_districts.m_buffer[0].m_populationData.m_finalCount != 0)
			{
				int finalHealth = Singleton<DistrictManager>.instance.m_districts.m_buffer[0].m_residentialData.m_finalHealth;
				if (finalHealth < 50)
				{
					m_serviceNeeded[publicServiceIndex].Activate(guideController.m_serviceNeeded, service);
				}
				else if (finalHealth > 50)
				{
					m_serviceNeeded[publicServiceIndex].Deactivate();
				}
			}
			break;
		case ItemClass.Service.PoliceDepartment:
			if (Singleton<DistrictManager>.instance.m_districts.m_buffer[0].m_populationData.m_finalCount != 0)
			{
				// Crime works the other way round: above 50 activates, below 50 deactivates.
				int finalCrimeRate = Singleton<DistrictManager>.instance.m_districts.m_buffer[0].m_residentialData.m_finalCrimeRate;
				if (finalCrimeRate > 50)
				{
					m_serviceNeeded[publicServiceIndex].Activate(guideController.m_serviceNeeded, service);
				}
				else if (finalCrimeRate < 50)
				{
					m_serviceNeeded[publicServiceIndex].Deactivate();
				}
			}
			break;
		case ItemClass.Service.Beautification:
			if (Singleton<DistrictManager>.instance.m_districts.m_buffer[0].m_populationData.m_finalCount != 0)
			{
				// Uses the total wellbeing resource returned through count, with the same 50
				// threshold as health.
				Singleton<ImmaterialResourceManager>.instance.CheckTotalResource(ImmaterialResourceManager.Resource.Wellbeing, out var count);
				if (count < 50)
				{
					m_serviceNeeded[publicServiceIndex].Activate(guideController.m_serviceNeeded, service);
				}
				else if (count > 50)
				{
					m_serviceNeeded[publicServiceIndex].Deactivate();
				}
			}
			break;
		case ItemClass.Service.Electricity:
		case ItemClass.Service.Water:
		case ItemClass.Service.Garbage:
		case ItemClass.Service.Education:
		{
			// This method never activates these four. It only deactivates them when
			// m_activationCount is between 1 and 254.
			int activationCount = m_serviceNeeded[publicServiceIndex].m_activationCount;
			if (activationCount > 0 && activationCount < 255)
			{
				m_serviceNeeded[publicServiceIndex].Deactivate();
			}
			break;
		}
		}
	}

	public override void GetData(FastList<IDataContainer> data)
	{
		base.GetData(data);
		// Registers Data so that this manager's guides are included when the game is saved.
		data.Add(new Data());
	}

	public override void UpdateData(SimulationManager.UpdateMode mode)
	{
		Singleton<LoadingManager>.instance.m_loadingProfilerSimulation.BeginLoading("GuideManager.UpdateData");
		base.UpdateData(mode);
		for (int i = 0; i < 18; i++)
		{
			// Starting from a map resets every guide. Any other mode only recreates entries that
			// are null, such as those Deserialize nulled for older saves.
			if (mode == SimulationManager.UpdateMode.NewGameFromMap || mode == SimulationManager.UpdateMode.NewScenarioFromMap || mode == SimulationManager.UpdateMode.UpdateScenarioFromMap || m_serviceNotUsed[i] == null)
			{
				m_serviceNotUsed[i] = new ServiceTypeGuide();
			}
			if (mode == SimulationManager.UpdateMode.NewGameFromMap || mode == SimulationManager.UpdateMode.NewScenarioFromMap || mode == SimulationManager.UpdateMode.UpdateScenarioFromMap || m_serviceNeeded[i] == null)
			{
				m_serviceNeeded[i] = new ServiceTypeGuide();
			}
		}
		if (mode == SimulationManager.UpdateMode.NewGameFromMap || mode == SimulationManager.UpdateMode.NewScenarioFromMap || mode == SimulationManager.UpdateMode.UpdateScenarioFromMap || m_cameraNotZoomed == null)
		{
			m_cameraNotZoomed = new GenericGuide();
		}
		if (mode == SimulationManager.UpdateMode.NewGameFromMap || mode == SimulationManager.UpdateMode.NewScenarioFromMap || mode == SimulationManager.UpdateMode.UpdateScenarioFromMap || m_cameraNotMoved == null)
		{
			m_cameraNotMoved = new GenericGuide();
		}
		if (mode == SimulationManager.UpdateMode.NewGameFromMap || mode == SimulationManager.UpdateMode.NewScenarioFromMap || mode == SimulationManager.UpdateMode.UpdateScenarioFromMap || m_cameraNotRotated == null)
		{
			m_cameraNotRotated = new GenericGuide();
		}
		if (mode == SimulationManager.UpdateMode.NewGameFromMap || mode == SimulationManager.UpdateMode.NewScenarioFromMap || mode == SimulationManager.UpdateMode.UpdateScenarioFromMap || m_cameraNotTilted == null)
		{
			m_cameraNotTilted = new GenericGuide();
		}
		if (mode == SimulationManager.UpdateMode.NewGameFromMap || mode == SimulationManager.UpdateMode.NewScenarioFromMap || mode == SimulationManager.UpdateMode.UpdateScenarioFromMap || m_speedNotUsed == null)
		{
			m_speedNotUsed = new GenericGuide();
		}
		if (mode == SimulationManager.UpdateMode.NewGameFromMap || mode == SimulationManager.UpdateMode.NewScenarioFromMap || mode == SimulationManager.UpdateMode.UpdateScenarioFromMap || m_speedNotUsed2 == null)
		{
			m_speedNotUsed2 = new GenericGuide();
		}
		if (mode == SimulationManager.UpdateMode.NewGameFromMap || mode == SimulationManager.UpdateMode.NewScenarioFromMap || mode == SimulationManager.UpdateMode.UpdateScenarioFromMap || m_infoviewNotUsed == null)
		{
			m_infoviewNotUsed = new GenericGuide();
		}
		if (mode == SimulationManager.UpdateMode.NewGameFromMap || mode == SimulationManager.UpdateMode.NewScenarioFromMap || mode == SimulationManager.UpdateMode.UpdateScenarioFromMap || m_notEnoughMoney == null)
		{
			m_notEnoughMoney = new GenericGuide();
		}
		if (mode == SimulationManager.UpdateMode.NewGameFromMap || mode == SimulationManager.UpdateMode.NewScenarioFromMap || mode == SimulationManager.UpdateMode.UpdateScenarioFromMap || m_deathCareNeeded == null)
		{
			m_deathCareNeeded = new BuildingTypeGuide();
		}
		if (mode == SimulationManager.UpdateMode.NewGameFromMap || mode == SimulationManager.UpdateMode.NewScenarioFromMap || mode == SimulationManager.UpdateMode.UpdateScenarioFromMap || m_bulldozerNotUsed == null)
		{
			m_bulldozerNotUsed = new GenericGuide();
		}
		if (mode == SimulationManager.UpdateMode.NewGameFromMap || mode == SimulationManager.UpdateMode.NewScenarioFromMap || mode == SimulationManager.UpdateMode.UpdateScenarioFromMap || m_worldInfoNotUsed == null)
		{
			m_worldInfoNotUsed = new GenericGuide();
		}
		if (mode == SimulationManager.UpdateMode.NewGameFromMap || mode == SimulationManager.UpdateMode.NewScenarioFromMap || mode == SimulationManager.UpdateMode.UpdateScenarioFromMap || m_renameNotUsed == null)
		{
			m_renameNotUsed = new GenericGuide();
		}
		if (mode == SimulationManager.UpdateMode.NewGameFromMap || mode == SimulationManager.UpdateMode.NewScenarioFromMap || mode == SimulationManager.UpdateMode.UpdateScenarioFromMap || m_zonedBuildingInfo == null)
		{
			m_zonedBuildingInfo = new GenericGuide();
		}
		if (mode == SimulationManager.UpdateMode.NewGameFromMap || mode == SimulationManager.UpdateMode.NewScenarioFromMap || mode == SimulationManager.UpdateMode.UpdateScenarioFromMap || m_teamColorNotUsed == null)
		{
			m_teamColorNotUsed = new GenericGuide();
		}
		if (mode == SimulationManager.UpdateMode.NewGameFromMap || mode == SimulationManager.UpdateMode.NewScenarioFromMap || mode == SimulationManager.UpdateMode.UpdateScenarioFromMap || m_localOnlyStation == null)
		{
			m_localOnlyStation = new GenericGuide();
		}
		if (mode == SimulationManager.UpdateMode.NewGameFromMap || mode == SimulationManager.UpdateMode.NewScenarioFromMap || mode == SimulationManager.UpdateMode.UpdateScenarioFromMap || m_routeButton == null)
		{
			m_routeButton = new GenericGuide();
		}
		if (mode == SimulationManager.UpdateMode.NewGameFromMap || mode == SimulationManager.UpdateMode.NewScenarioFromMap || mode == SimulationManager.UpdateMode.UpdateScenarioFromMap || m_undergroundBulldozer == null)
		{
			m_undergroundBulldozer = new GenericGuide();
		}
		if (mode == SimulationManager.UpdateMode.NewGameFromMap || mode == SimulationManager.UpdateMode.NewScenarioFromMap || mode == SimulationManager.UpdateMode.UpdateScenarioFromMap || m_roadNamesOpen == null)
		{
			m_roadNamesOpen = new GenericGuide();
		}
		if (mode == SimulationManager.UpdateMode.NewGameFromMap || mode == SimulationManager.UpdateMode.NewScenarioFromMap || mode == SimulationManager.UpdateMode.UpdateScenarioFromMap || m_festivalColorNotUsed == null)
		{
			m_festivalColorNotUsed = new GenericGuide();
		}
		if (mode == SimulationManager.UpdateMode.NewGameFromMap || mode == SimulationManager.UpdateMode.NewScenarioFromMap || mode == SimulationManager.UpdateMode.UpdateScenarioFromMap || m_ticketPricesNotUsed == null)
		{
			m_ticketPricesNotUsed = new GenericGuide();
		}
		// Must pair with BeginLoading above.
		Singleton<LoadingManager>.instance.m_loadingProfilerSimulation.EndLoading();
	}

	string ISimulationManager.GetName()
	{
		return GetName();
	}

	ThreadProfiler ISimulationManager.GetSimulationProfiler()
	{
		return GetSimulationProfiler();
	}

	void ISimulationManager.SimulationStep(int subStep)
	{
		// Forwards to the base SimulationStep, which leads to SimulationStepImpl.
		SimulationStep(subStep);
	}

	/// <summary>
	/// Writes and reads guides as objects in a fixed order. Serialize and Deserialize must list
	/// them identically, or every later field would be read into the wrong slot.
	/// </summary>
	public class Data : IDataContainer
	{
		public void Serialize(DataSerializer s)
		{
			Singleton<LoadingManager>.instance.m_loadingProfilerSimulation.BeginSerialize(s, "GuideManager");
			GuideManager instance = Singleton<GuideManager>.instance;
			// The number of service pairs depends on the save format version. Example: a format
			// version of 113500 is below 115005 but not below 113000, so 17 pairs are written.
			int num = 18;
			if (BuildConfig.SAVE_DATA_FORMAT_VERSION < 115005u)
			{
				num = 17;
			}
			if (BuildConfig.SAVE_DATA_FORMAT_VERSION < 113000u)
			{
				num = 16;
			}
			if (BuildConfig.SAVE_DATA_FORMAT_VERSION < 112019u)
			{
				num = 15;
			}
			if (BuildConfig.SAVE_DATA_FORMAT_VERSION < 112010u)
			{
				num = 14;
			}
			if (BuildConfig.SAVE_DATA_FORMAT_VERSION < 112002u)
			{
				num = 13;
			}
			if (BuildConfig.SAVE_DATA_FORMAT_VERSION < 111006u)
			{
				num = 12;
			}
			for (int i = 0; i < num; i++)
			{
				// Pairs are interleaved per index: not-used first, then needed.
				s.WriteObject(instance.m_serviceNotUsed[i]);
				s.WriteObject(instance.m_serviceNeeded[i]);
			}
			s.WriteObject(instance.m_cameraNotZoomed);
			s.WriteObject(instance.m_cameraNotMoved);
			s.WriteObject(instance.m_cameraNotRotated);
			s.WriteObject(instance.m_cameraNotTilted);
			s.WriteObject(instance.m_speedNotUsed);
			s.WriteObject(instance.m_speedNotUsed2);
			s.WriteObject(instance.m_infoviewNotUsed);
			s.WriteObject(instance.m_notEnoughMoney);
			s.WriteObject(instance.m_deathCareNeeded);
			s.WriteObject(instance.m_bulldozerNotUsed);
			s.WriteObject(instance.m_worldInfoNotUsed);
			s.WriteObject(instance.m_renameNotUsed);
			s.WriteObject(instance.m_zonedBuildingInfo);
			s.WriteObject(instance.m_teamColorNotUsed);
			s.WriteObject(instance.m_localOnlyStation);
			s.WriteObject(instance.m_routeButton);
			s.WriteObject(instance.m_undergroundBulldozer);
			s.WriteObject(instance.m_roadNamesOpen);
			s.WriteObject(instance.m_festivalColorNotUsed);
			s.WriteObject(instance.m_ticketPricesNotUsed);
			Singleton<LoadingManager>.instance.m_loadingProfilerSimulation.EndSerialize(s, "GuideManager");
		}

		public void Deserialize(DataSerializer s)
		{
			Singleton<LoadingManager>.instance.m_loadingProfilerSimulation.BeginDeserialize(s, "GuideManager");
			GuideManager instance = Singleton<GuideManager>.instance;
			// Uses the same thresholds as Serialize, applied to the stream's version, plus a cut
			// to zero pairs below 82.
			int num = 18;
			if (s.version < 115005)
			{
				num = 17;
			}
			if (s.version < 113000)
			{
				num = 16;
			}
			if (s.version < 112019)
			{
				num = 15;
			}
			if (s.version < 112010)
			{
				num = 14;
			}
			if (s.version < 112002)
			{
				num = 13;
			}
			if (s.version < 111006)
			{
				num = 12;
			}
			if (s.version < 82)
			{
				num = 0;
			}
			for (int i = 0; i < num; i++)
			{
				instance.m_serviceNotUsed[i] = s.ReadObject<ServiceTypeGuide>();
				instance.m_serviceNeeded[i] = s.ReadObject<ServiceTypeGuide>();
			}
			// Unread tail entries are nulled so that UpdateData recreates them fresh.
			for (int j = num; j < 18; j++)
			{
				instance.m_serviceNotUsed[j] = null;
				instance.m_serviceNeeded[j] = null;
			}
			// Each version gate reads the guides present in that format and nulls the ones that
			// are absent, leaving UpdateData to create them.
			if (s.version >= 84)
			{
				instance.m_cameraNotZoomed = s.ReadObject<GenericGuide>();
				instance.m_cameraNotMoved = s.ReadObject<GenericGuide>();
				instance.m_cameraNotRotated = s.ReadObject<GenericGuide>();
				instance.m_cameraNotTilted = s.ReadObject<GenericGuide>();
			}
			else
			{
				instance.m_cameraNotZoomed = null;
				instance.m_cameraNotMoved = null;
				instance.m_cameraNotRotated = null;
				instance.m_cameraNotTilted = null;
			}
			if (s.version >= 94)
			{
				instance.m_speedNotUsed = s.ReadObject<GenericGuide>();
			}
			else
			{
				instance.m_speedNotUsed = null;
			}
			if (s.version >= 174)
			{
				instance.m_speedNotUsed2 = s.ReadObject<GenericGuide>();
			}
			else
			{
				instance.m_speedNotUsed2 = null;
			}
			if (s.version >= 107)
			{
				instance.m_infoviewNotUsed = s.ReadObject<GenericGuide>();
			}
			else
			{
				instance.m_infoviewNotUsed = null;
			}
			if (s.version >= 114)
			{
				instance.m_notEnoughMoney = s.ReadObject<GenericGuide>();
			}
			else
			{
				instance.m_notEnoughMoney = null;
			}
			if (s.version >= 134)
			{
				instance.m_deathCareNeeded = s.ReadObject<BuildingTypeGuide>();
				instance.m_bulldozerNotUsed = s.ReadObject<GenericGuide>();
			}
			else
			{
				instance.m_deathCareNeeded = null;
				instance.m_bulldozerNotUsed = null;
			}
			if (s.version >= 156)
			{
				instance.m_worldInfoNotUsed = s.ReadObject<GenericGuide>();
			}
			else
			{
				instance.m_worldInfoNotUsed = null;
			}
			if (s.version >= 160)
			{
				instance.m_renameNotUsed = s.ReadObject<GenericGuide>();
			}
			else
			{
				instance.m_renameNotUsed = null;
			}
			if (s.version >= 198)
			{
				instance.m_zonedBuildingInfo = s.ReadObject<GenericGuide>();
			}
			else
			{
				instance.m_zonedBuildingInfo = null;
			}
			if (s.version >= 253)
			{
				instance.m_teamColorNotUsed = s.ReadObject<GenericGuide>();
			}
			else
			{
				instance.m_teamColorNotUsed = null;
			}
			if (s.version >= 316)
			{
				instance.m_localOnlyStation = s.ReadObject<GenericGuide>();
			}
			else
			{
				instance.m_localOnlyStation = null;
			}
			if (s.version >= 318)
			{
				instance.m_routeButton = s.ReadObject<GenericGuide>();
				instance.m_undergroundBulldozer = s.ReadObject<GenericGuide>();
			}
			else
			{
				instance.m_routeButton = null;
				instance.m_undergroundBulldozer = null;
			}
			// Read for versions 108009–108999 or from 109009 on. Example: 108500 reads the guide,
			// while 109005 leaves it null.
			if (s.version >= 109009 || (s.version >= 108009 && s.version < 109000))
			{
				instance.m_roadNamesOpen = s.ReadObject<GenericGuide>();
			}
			else
			{
				instance.m_roadNamesOpen = null;
			}
			if (s.version >= 109011 || (s.version >= 108011 && s.version < 109000))
			{
				instance.m_festivalColorNotUsed = s.ReadObject<GenericGuide>();
				instance.m_ticketPricesNotUsed = s.ReadObject<GenericGuide>();
			}
			else
			{
				instance.m_festivalColorNotUsed = null;
				instance.m_ticketPricesNotUsed = null;
			}
			Singleton<LoadingManager>.instance.m_loadingProfilerSimulation.EndDeserialize(s, "GuideManager");
		}

		public void AfterDeserialize(DataSerializer s)
		{
			Singleton<LoadingManager>.instance.m_loadingProfilerSimulation.BeginAfterDeserialize(s, "GuideManager");
			// Loading of this data finishes only after the essential scenes are loaded.
			Singleton<LoadingManager>.instance.WaitUntilEssentialScenesLoaded();
			Singleton<LoadingManager>.instance.m_loadingProfilerSimulation.EndAfterDeserialize(s, "GuideManager");
		}
	}
}
