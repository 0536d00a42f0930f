using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using ColossalFramework;
using ColossalFramework.IO;
using ColossalFramework.Math;
using UnityEngine;

/// <summary>
/// The simulation. It runs on a thread of its own: for every frame the main thread hands it, it
/// runs the queued actions and then steps the registered managers (unless paused), advancing the
/// frame, tick, game-time and day-time clocks. It also holds the shared randomizer, pause and
/// speed, and the running city's metadata.
/// </summary>
public class SimulationManager : Singleton<SimulationManager>
{
	/// <summary>
	/// Why a level is being set up: what the loaded data is and what it becomes.
	/// </summary>
	public enum UpdateMode
	{
		Undefined,
		NewMap,
		LoadMap,
		NewGameFromMap,
		LoadGame,
		NewAsset,
		LoadAsset,
		NewScenarioFromGame,
		NewScenarioFromMap,
		LoadScenario,
		NewGameFromScenario,
		UpdateScenarioFromGame,
		UpdateScenarioFromMap
	}

	/// <summary>
	/// Milliseconds a thread waits for a shared lock before it tries again.
	/// </summary>
	public const int SYNCHRONIZE_TIMEOUT = 1000;

	/// <summary>
	/// Frames of one day-night cycle (a power of two, so day times wrap with a mask). The light
	/// runs at its own pace, apart from the calendar's week of 4096 frames.
	/// </summary>
	public const uint DAYTIME_FRAMES = 65536u;

	private const float SUNRISE_HOUR = 6f;

	private const float SUNSET_HOUR = 20f;

	/// <summary>
	/// Hours of daylight and of night in a day (sunrise 6, sunset 20), as weights.
	/// </summary>
	public const int RELATIVE_DAY_LENGTH = 14;

	public const int RELATIVE_NIGHT_LENGTH = 10;

	// A week of game time passes in 4096 frames.
	private const long GAME_TICKS_PER_FRAME = TimeSpan.TicksPerDay * 7 / 4096;

	// Frames the display moves through per real second at speed 1.
	private const float REFERENCE_FRAMES_PER_SECOND = 60f;

	// A new game's day starts at this hour.
	private const float START_HOUR = 8f;

	private static readonly List<MonoBehaviour> sManagers = new List<MonoBehaviour>();

	/// <summary>
	/// Frame of the simulation; one week is 4096 frames.
	/// </summary>
	public uint m_currentFrameIndex;

	/// <summary>
	/// Frame the display refers to, which may lag the simulation; m_referenceTimer (0 to 1) is
	/// how far the display is towards the next one.
	/// </summary>
	public uint m_referenceFrameIndex;

	public float m_referenceTimer;

	/// <summary>
	/// Ticks of the simulation thread: one per frame the main thread hands over, paused or not.
	/// </summary>
	public uint m_currentTickIndex;

	/// <summary>
	/// Counter that tells builds apart; whoever builds takes the current value and increments it.
	/// </summary>
	public uint m_currentBuildIndex;

	public uint m_dayTimeOffsetFrames;

	public float m_currentDayTimeHour = 12f;

	public bool m_isNightTime;

	public bool m_enableDayNight;

	public DateTime m_currentGameTime;

	/// <summary>
	/// Simulated seconds that pass during the current display frame (0 while paused).
	/// </summary>
	public float m_simulationTimeDelta;

	public Randomizer m_randomizer;

	/// <summary>
	/// The player's view as of the last frame handed over, for the simulation thread to test
	/// what is on screen.
	/// </summary>
	public RenderManager.CameraInfo m_simulationView = new RenderManager.CameraInfo();

	public SimulationMetaData m_metaData;

	private readonly object m_threadLock = new object();

	private readonly Queue<AsyncTask> m_actions = new Queue<AsyncTask>();

	private Thread m_thread;

	private bool m_terminated;

	private int m_pendingTicks;

	private bool m_stepReady;

	private int m_selectedSpeed = 1;

	private int m_nightCount;

	public bool SimulationPaused { get; set; }

	/// <summary>
	/// A pause that the game itself holds (a modal panel), apart from the player's.
	/// </summary>
	public bool ForcedSimulationPaused { get; set; }

	/// <summary>
	/// 1, 2 or 3: speed 3 steps four frames per tick, speed 2 two, speed 1 one.
	/// </summary>
	public int SelectedSimulationSpeed
	{
		get
		{
			return m_selectedSpeed;
		}
		set
		{
			m_selectedSpeed = Mathf.Clamp(value, 1, 3);
		}
	}

	/// <summary>
	/// Nights that began since the game started.
	/// </summary>
	public int nightCount => m_nightCount;

	private void Awake()
	{
		m_randomizer = new Randomizer((ulong)DateTime.Now.Ticks);
		m_enableDayNight = new SavedBool(Settings.enableDayNight, Settings.gameSettingsFile, DefaultSettings.enableDayNight).value;
		m_currentGameTime = DateTime.Now;
		m_thread = new Thread(SimulationThread);
		m_thread.IsBackground = true;
		m_thread.Name = "Simulation";
		m_thread.Start();
	}

	/// <summary>
	/// Hands the simulation thread one tick and gives the display its clocks for this frame.
	/// </summary>
	private void Update()
	{
		bool ready = false;
		if (Singleton<LoadingManager>.exists)
		{
			LoadingManager loadingManager = Singleton<LoadingManager>.instance;
			ready = loadingManager.m_simulationDataLoaded && !loadingManager.m_currentlyLoading;
		}
		float framesPerSecond = 0f;
		if (ready && !SimulationPaused && !ForcedSimulationPaused)
		{
			framesPerSecond = REFERENCE_FRAMES_PER_SECOND * FramesPerTick(m_selectedSpeed);
		}
		m_simulationTimeDelta = Time.deltaTime * framesPerSecond / REFERENCE_FRAMES_PER_SECOND;
		AdvanceReference(Time.deltaTime * framesPerSecond);
		if (Singleton<RenderManager>.exists)
		{
			m_simulationView = Singleton<RenderManager>.instance.CurrentCameraInfo;
		}
		lock (m_threadLock)
		{
			m_pendingTicks = 1;
			m_stepReady = ready;
			Monitor.PulseAll(m_threadLock);
		}
	}

	private void OnDestroy()
	{
		StopThread();
	}

	private void StopThread()
	{
		lock (m_threadLock)
		{
			m_terminated = true;
			Monitor.PulseAll(m_threadLock);
		}
		if (m_thread != null && m_thread != Thread.CurrentThread)
		{
			// A thread blocked in a long action (a load waiting for the main thread) is left
			// behind: it is a background thread and does not keep the process alive.
			m_thread.Join(SYNCHRONIZE_TIMEOUT);
		}
		m_thread = null;
	}

	/// <summary>
	/// The display follows the simulation one frame behind, moving through the frames at the
	/// simulation's pace; far behind (after a load) it jumps.
	/// </summary>
	private void AdvanceReference(float frames)
	{
		uint target = m_currentFrameIndex - 1u;
		int behind = (int)(target - m_referenceFrameIndex);
		if (behind < 0 || behind > 64)
		{
			m_referenceFrameIndex = target;
			m_referenceTimer = 0f;
			return;
		}
		m_referenceTimer += frames;
		while (m_referenceTimer >= 1f && m_referenceFrameIndex != target)
		{
			m_referenceFrameIndex++;
			m_referenceTimer -= 1f;
		}
		if (m_referenceFrameIndex == target)
		{
			m_referenceTimer = Mathf.Min(m_referenceTimer, 0.999f);
		}
	}

	private static int FramesPerTick(int speed)
	{
		return 1 << (speed - 1);
	}

	/// <summary>
	/// Queues a change to game state; it runs on the simulation thread, never on the caller's.
	/// The task tells the caller when it has run.
	/// </summary>
	public AsyncTask AddAction(Action action)
	{
		return AddAction(null, RunAction(action));
	}

	public AsyncTask AddAction(IEnumerator action)
	{
		return AddAction(null, action);
	}

	public AsyncTask AddAction(string taskName, IEnumerator action)
	{
		AsyncTask task = new AsyncTask(action, taskName);
		Enqueue(task);
		return task;
	}

	/// <summary>
	/// Queues a routine whose last yielded value is the task's result.
	/// </summary>
	public AsyncTask<T> AddAction<T>(IEnumerator<T> action)
	{
		AsyncTask<T> task = new AsyncTask<T>(action, null);
		Enqueue(task);
		return task;
	}

	private static IEnumerator RunAction(Action action)
	{
		action?.Invoke();
		yield break;
	}

	private void Enqueue(AsyncTask task)
	{
		lock (m_threadLock)
		{
			m_actions.Enqueue(task);
			Monitor.PulseAll(m_threadLock);
		}
	}

	private void SimulationThread()
	{
		while (true)
		{
			bool tick;
			bool step;
			lock (m_threadLock)
			{
				while (!m_terminated && m_pendingTicks == 0 && m_actions.Count == 0)
				{
					Monitor.Wait(m_threadLock);
				}
				if (m_terminated)
				{
					return;
				}
				tick = m_pendingTicks != 0;
				step = m_stepReady;
				m_pendingTicks = 0;
			}
			RunActions();
			if (tick && step)
			{
				Tick();
			}
		}
	}

	private void RunActions()
	{
		while (true)
		{
			AsyncTask task;
			lock (m_threadLock)
			{
				if (m_actions.Count == 0 || m_terminated)
				{
					return;
				}
				task = m_actions.Dequeue();
			}
			task.Execute();
		}
	}

	/// <summary>
	/// One tick: paused, the managers get sub-step 0 and time stands; running, they get sub-steps
	/// 1 to the frames of the speed, each followed by a frame of time.
	/// </summary>
	private void Tick()
	{
		m_currentTickIndex++;
		if (SimulationPaused || ForcedSimulationPaused)
		{
			StepManagers(0);
			UpdateDayTime();
			return;
		}
		int frames = FramesPerTick(m_selectedSpeed);
		for (int subStep = 1; subStep <= frames; subStep++)
		{
			StepManagers(subStep);
			m_currentFrameIndex++;
			m_currentGameTime = m_currentGameTime.AddTicks(GAME_TICKS_PER_FRAME);
			if (m_metaData != null)
			{
				m_metaData.m_currentDateTime = m_currentGameTime;
			}
			UpdateDayTime();
		}
	}

	private static void StepManagers(int subStep)
	{
		foreach (ISimulationManager manager in GetManagers<ISimulationManager>())
		{
			try
			{
				manager.SimulationStep(subStep);
			}
			catch (Exception ex)
			{
				CODebugBase<LogChannel>.Error(LogChannel.Core, "Simulation step of " + manager.GetName() + " failed: " + ex);
			}
		}
	}

	private void UpdateDayTime()
	{
		float hour = 12f;
		if (m_enableDayNight)
		{
			uint frame = (m_currentFrameIndex + m_dayTimeOffsetFrames) & (DAYTIME_FRAMES - 1u);
			hour = frame * 24f / DAYTIME_FRAMES;
		}
		bool night = hour < SUNRISE_HOUR || hour >= SUNSET_HOUR;
		if (night && !m_isNightTime)
		{
			m_nightCount++;
		}
		m_currentDayTimeHour = hour;
		m_isNightTime = night;
	}

	/// <summary>
	/// True on the anniversary of the game's first release (10 March), by the player's clock.
	/// </summary>
	public static bool IsSkylinesBirthday()
	{
		DateTime now = DateTime.Now;
		return now.Month == 3 && now.Day == 10;
	}

	/// <summary>
	/// Adds a manager; the order of registration is the order in which they are stepped, saved
	/// and updated. Managers that are ISimulationManager are stepped; the renderer and the audio
	/// find their renderable and audible ones here too.
	/// </summary>
	public static void RegisterManager(MonoBehaviour manager)
	{
		if (manager == null)
		{
			return;
		}
		lock (sManagers)
		{
			if (!sManagers.Contains(manager))
			{
				sManagers.Add(manager);
			}
		}
	}

	/// <summary>
	/// The registered managers (still alive) that implement T, in registration order.
	/// </summary>
	public static List<T> GetManagers<T>() where T : class
	{
		List<T> result = new List<T>();
		lock (sManagers)
		{
			sManagers.RemoveAll(m => m == null);
			foreach (MonoBehaviour manager in sManagers)
			{
				if (manager is T item)
				{
					result.Add(item);
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Before a level's data is read: the clocks start again and every manager clears its state.
	/// </summary>
	public static void Managers_EarlyUpdateData()
	{
		SimulationManager simulationManager = Singleton<SimulationManager>.instance;
		simulationManager.m_currentFrameIndex = 0u;
		simulationManager.m_referenceFrameIndex = 0u;
		simulationManager.m_referenceTimer = 0f;
		simulationManager.m_currentBuildIndex = 0u;
		simulationManager.m_dayTimeOffsetFrames = (uint)(START_HOUR / 24f * DAYTIME_FRAMES);
		foreach (ISimulationManager manager in GetManagers<ISimulationManager>())
		{
			manager.EarlyUpdateData();
		}
	}

	/// <summary>
	/// Once the data is read and the prefabs bound: the game time is taken from the metadata,
	/// then each manager updates its state for the mode, the loading bar moving from
	/// startProgress to endProgress.
	/// </summary>
	public static void Managers_UpdateData(UpdateMode mode, float startProgress, float endProgress)
	{
		SimulationManager simulationManager = Singleton<SimulationManager>.instance;
		SimulationMetaData metaData = simulationManager.m_metaData;
		if (metaData != null)
		{
			if (metaData.m_currentDateTime != default(DateTime))
			{
				simulationManager.m_currentGameTime = metaData.m_currentDateTime;
			}
			else if (metaData.m_startingDateTime != default(DateTime))
			{
				simulationManager.m_currentGameTime = metaData.m_startingDateTime;
			}
			metaData.m_currentDateTime = simulationManager.m_currentGameTime;
		}
		simulationManager.m_referenceFrameIndex = simulationManager.m_currentFrameIndex - 1u;
		simulationManager.m_referenceTimer = 0f;
		simulationManager.UpdateDayTime();
		List<ISimulationManager> managers = GetManagers<ISimulationManager>();
		for (int i = 0; i < managers.Count; i++)
		{
			managers[i].UpdateData(mode);
			SetProgress(startProgress, endProgress, i + 1, managers.Count);
		}
	}

	public static void Managers_LateUpdateData(UpdateMode mode, float startProgress, float endProgress)
	{
		List<ISimulationManager> managers = GetManagers<ISimulationManager>();
		for (int i = 0; i < managers.Count; i++)
		{
			managers[i].LateUpdateData(mode);
			SetProgress(startProgress, endProgress, i + 1, managers.Count);
		}
	}

	private static void SetProgress(float startProgress, float endProgress, int done, int count)
	{
		if (Singleton<LoadingManager>.exists)
		{
			Singleton<LoadingManager>.instance.SetSimulationProgress(Mathf.Lerp(startProgress, endProgress, (float)done / count));
		}
	}

	/// <summary>
	/// The simulation's own state followed by every registered manager's containers, in
	/// registration order; reading it back gives each container's state to its manager.
	/// </summary>
	public class Data : IDataContainer
	{
		public void Serialize(DataSerializer s)
		{
			SimulationManager simulationManager = Singleton<SimulationManager>.instance;
			s.WriteUInt32(simulationManager.m_currentFrameIndex);
			s.WriteUInt32(simulationManager.m_currentBuildIndex);
			s.WriteUInt32(simulationManager.m_dayTimeOffsetFrames);
			s.WriteULong64(simulationManager.m_randomizer.seed);
			FastList<IDataContainer> data = new FastList<IDataContainer>();
			foreach (ISimulationManager manager in GetManagers<ISimulationManager>())
			{
				manager.GetData(data);
			}
			s.WriteObjectArray(data.ToArray());
		}

		public void Deserialize(DataSerializer s)
		{
			SimulationManager simulationManager = Singleton<SimulationManager>.instance;
			simulationManager.m_currentFrameIndex = s.ReadUInt32();
			simulationManager.m_currentBuildIndex = s.ReadUInt32();
			simulationManager.m_dayTimeOffsetFrames = s.ReadUInt32();
			simulationManager.m_randomizer.seed = s.ReadULong64();
			simulationManager.m_referenceFrameIndex = simulationManager.m_currentFrameIndex - 1u;
			s.ReadObjectArray<IDataContainer>();
		}

		public void AfterDeserialize(DataSerializer s)
		{
		}
	}
}
