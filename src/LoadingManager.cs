/*
 * Drives the intro, level load, save, unload and quit sequences for a singleton MonoBehaviour.
 * Each public entry point sets shared state flags and starts a coroutine that loads Unity scenes
 * and reports scene progress. It also hands the simulation-side work (deserialize, serialize or
 * unload) to SimulationManager.AddAction as an AsyncTask and polls that task until it completes or
 * fails. The two sides meet through m_loadingLock: the task blocks in
 * WaitUntilEssentialScenesLoaded or WaitUntilRenderDataReady until the scene side queues the
 * actions that set those flags. Queued actions are run by Update in roughly 10 ms slices per
 * frame, in the order they were queued. Events fire at fixed points of each sequence, and the
 * nested AutoSaveTimer starts once a level has finished loading.
 */
using ColossalFramework;
using ColossalFramework.Globalization;
using ColossalFramework.IO;
using ColossalFramework.Packaging;
using ColossalFramework.Plugins;
using ColossalFramework.PlatformServices;
using ColossalFramework.UI;
using ICities;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Reached through the Singleton base as LoadingManager.instance. Many members below also reach
/// this same object through Singleton&lt;LoadingManager&gt;.instance.
/// </summary>
public class LoadingManager : Singleton<LoadingManager> {

    public delegate void SimulationDataReadyHandler();

    public delegate void MetaDataReadyHandler();

    /// <summary>
    /// Receives the update mode taken from the SimulationMetaData passed to LoadLevel, or
    /// UpdateMode.Undefined when none was given.
    /// </summary>
    public delegate void LevelLoadedHandler(SimulationManager.UpdateMode updateMode);

    public delegate void LevelUnloadedHandler();

    public delegate void LevelPreLoadedHandler();

    public delegate void LevelPreUnloadedHandler();

    public delegate void IntroLoadedHandler();

    /// <summary>
    /// Periodic autosave whose coroutine is hosted on the LoadingManager component, so stopping it
    /// or starting it again needs LoadingManager to exist. Start is called once a level finishes
    /// loading, and Stop is called on unload and on quit.
    /// </summary>
    public class AutoSaveTimer {
        public AutoSaveTimer() {
        }

        /// <summary>
        /// Each wait length is chosen from the tool mode at the start of that wait, and the
        /// settings hold minutes. For example, a stored interval of 5 gives WaitForSeconds(300).
        /// The loop ends when m_Running is cleared, or when Stop kills the coroutine.
        /// </summary>
        private IEnumerator AutoSaveRoutine() {
            while(m_Running) {
                if(ToolManager.instance.m_properties.m_mode == ItemClass.Availability.Game) {
                    yield return new WaitForSeconds(m_AutoSaveInterval.value * 60);
                } else {
                    yield return new WaitForSeconds(m_EditorAutoSaveInterval.value * 60);
                }

                // The save is held, one frame at a time, until every Pause call has been matched
                // by an UnPause call.
                while(m_Paused > 0) {
                    yield return 0;
                }

                // These checks are repeated after the wait because a level load or unload may have
                // started meanwhile; those reset m_loadingComplete to false, so no save is
                // attempted mid-load.
                if(ToolManager.exists && LoadingManager.exists && Singleton<LoadingManager>.instance.m_loadingComplete && ToolManager.instance.m_properties != null) {
                    // Each tool mode maps to its own save panel, looked up by name in the UI
                    // library. A mode with no branch here, or a panel that is missing, skips that
                    // save, and the loop keeps running.
                    if(ToolManager.instance.m_properties.m_mode == ItemClass.Availability.Game) {
                        var savePanel = UIView.library.Get<SavePanel>("SavePanel");
                        if(savePanel != null) {
                            savePanel.AutoSave("AutoSave");
                        }
                    } else if(ToolManager.instance.m_properties.m_mode == ItemClass.Availability.MapEditor) {
                        var savePanel = UIView.library.Get<SaveMapPanel>("SaveMapPanel");
                        if(savePanel != null) {
                            savePanel.AutoSave("AutoSave");
                        }
                    } else if(ToolManager.instance.m_properties.m_mode == ItemClass.Availability.AssetEditor) {
                        var savePanel = UIView.library.Get<SaveAssetPanel>("SaveAssetPanel");
                        if(savePanel != null) {
                            savePanel.AutoSave("AutoSave");
                        }
                    } else if(ToolManager.instance.m_properties.m_mode == ItemClass.Availability.ThemeEditor) {
                        var savePanel = UIView.library.Get<SaveThemePanel>("SaveThemePanel");
                        if(savePanel != null) {
                            savePanel.AutoSave("AutoSave");
                        }
                    } else if(ToolManager.instance.m_properties.m_mode == ItemClass.Availability.ScenarioEditor) {
                        var savePanel = UIView.library.Get<SaveScenarioPanel>("SaveScenarioPanel");
                        if(savePanel != null) {
                            // The scenario save panel's AutoSave takes a second argument, which is
                            // passed as null here.
                            savePanel.AutoSave("AutoSave", null);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Pauses nest as a counter, so two Pause calls need two UnPause calls before autosaving
        /// resumes.
        /// </summary>
        public void Pause() {
            m_Paused++;
        }

        /// <summary>
        /// Clamping at zero keeps extra UnPause calls from building credit. Without it, a count of
        /// -1 followed by one Pause would give 0, and that Pause would not block the save.
        /// </summary>
        public void UnPause() {
            m_Paused--;
            if(m_Paused < 0) {
                m_Paused = 0;
            }
        }

        /// <summary>
        /// Stop runs first, so calling Start again restarts the timer instead of running two
        /// routines. Game mode uses the game autosave setting, and any mode with an editor bit in
        /// Availability.Editors uses the editor setting. Nothing starts unless loading is complete,
        /// which is why LoadLevelComplete sets m_loadingComplete before it calls this.
        /// </summary>
        public void Start() {
            Stop();
            if((ToolManager.instance.m_properties.m_mode == ItemClass.Availability.Game && m_AutoSave.value) || ((ToolManager.instance.m_properties.m_mode & ItemClass.Availability.Editors) != ItemClass.Availability.None && m_EditorAutoSave.value)) {
                if(LoadingManager.exists && Singleton<LoadingManager>.instance.m_loadingComplete) {
                    m_Running = true;
                    m_AutoSaveCoroutine = LoadingManager.instance.StartCoroutine(AutoSaveRoutine());
                }
            }
        }

        /// <summary>
        /// When LoadingManager no longer exists, nothing here runs and the stored coroutine handle
        /// is kept.
        /// </summary>
        public void Stop() {
            if(LoadingManager.exists && m_AutoSaveCoroutine != null) {
                m_Running = false;
                LoadingManager.instance.StopCoroutine(m_AutoSaveCoroutine);
                m_AutoSaveCoroutine = null;
            }
        }

        private Coroutine m_AutoSaveCoroutine;

        private bool m_Running;

        /// <summary>
        /// Number of Pause calls not yet matched by UnPause. Any value above zero holds the save
        /// after the interval ends.
        /// </summary>
        private int m_Paused;

        /// <summary>
        /// Persisted in the game settings file. The on/off flags are read in Start, and the
        /// intervals are read at the start of each wait, so changes take effect on the next wait or
        /// the next Start.
        /// </summary>
        private SavedBool m_AutoSave = new SavedBool(Settings.autoSave, Settings.gameSettingsFile, DefaultSettings.autoSave, true);

        private SavedInt m_AutoSaveInterval = new SavedInt(Settings.autoSaveInterval, Settings.gameSettingsFile, DefaultSettings.autoSaveInterval, true);

        private SavedBool m_EditorAutoSave = new SavedBool(Settings.editorAutoSave, Settings.gameSettingsFile, DefaultSettings.editorAutoSave, true);

        private SavedInt m_EditorAutoSaveInterval = new SavedInt(Settings.editorAutoSaveInterval, Settings.gameSettingsFile, DefaultSettings.editorAutoSaveInterval, true);
    }

    /// <summary>
    /// Raised from LoadIntroComplete, which Update runs from the queue once the intro scenes and
    /// the main menu have been loaded.
    /// </summary>
    public event IntroLoadedHandler m_introLoaded;

    /// <summary>
    /// Raised from LoadLevelComplete, from the main-thread queue, after the simulation task has
    /// finished.
    /// </summary>
    public event LevelLoadedHandler m_levelLoaded;

    /// <summary>
    /// Also triggers ReleaseRelay, which Awake subscribes to this event.
    /// </summary>
    public event LevelUnloadedHandler m_levelUnloaded;

    /// <summary>
    /// Raised at the very start of a level load, before the simulation task is added.
    /// </summary>
    public event LevelPreLoadedHandler m_levelPreLoaded;

    /// <summary>
    /// Raised at the start of an unload, before the unloading task is added.
    /// </summary>
    public event LevelPreUnloadedHandler m_levelPreUnloaded;

    /// <summary>
    /// Raised at the end of MetaDataLoaded, once plugin overrides and the locale override have been
    /// applied. Awake subscribes CreateRelay to it.
    /// </summary>
    public event MetaDataReadyHandler m_metaDataReady;

    /// <summary>
    /// Raised directly from the load coroutine after the simulation task completes or fails, so it
    /// fires before the queued m_levelLoaded.
    /// </summary>
    public event SimulationDataReadyHandler m_simulationDataReady;

    public AutoSaveTimer autoSaveTimer {
        get {
            return m_AutoSaveTimer;
        }
    }

    public LoadingAnimation LoadingAnimationComponent {
        get {
            return m_loadingAnimation;
        }
    }

    /// <summary>
    /// Everything that other threads and coroutines share is created here, so no other member may
    /// be used before Awake has run.
    /// </summary>
    private void Awake() {
        m_loadingLock = new object();
        m_loadingProfilerMain = new LoadingProfiler();
        m_loadingProfilerSimulation = new LoadingProfiler();
        m_loadingProfilerScenes = new LoadingProfiler();
        m_loadingProfilerCustomContent = new LoadingProfiler();
        m_loadingProfilerCustomAsset = new LoadingProfiler();
        m_mainThreadQueue = new Queue<IEnumerator>();
        m_stopWatch = new Stopwatch();
        // Add a second, non-controllable camera that will always render black
        // when no scene is loaded. This is necessary as the first camera can
        // be disabled in menus, and some platforms will resize the viewport
        // (i.e. turn the guard rails visible), when no camera renders a frame
        Camera blackScreenCamera = gameObject.AddComponent<Camera>();
        // The camera renders nothing and is drawn at a very low depth, before every other
        // camera, so it only clears the screen to black.
        blackScreenCamera.eventMask = 0;
        blackScreenCamera.backgroundColor = new Color(0, 0, 0, 1);
        blackScreenCamera.clearFlags = UnityEngine.CameraClearFlags.SolidColor;
        blackScreenCamera.orthographic = true;
        blackScreenCamera.orthographicSize = 1;
        blackScreenCamera.nearClipPlane = 1;
        blackScreenCamera.farClipPlane = 100;
        blackScreenCamera.cullingMask = 0;
        blackScreenCamera.renderingPath = UnityEngine.RenderingPath.VertexLit;
        blackScreenCamera.useOcclusionCulling = false;
        blackScreenCamera.depth = -1000000f;
        // Kept disabled until a load, unload or quit enables it. LoadIntroComplete,
        // LoadLevelComplete and UnloadLevelComplete hand it over with Complete.
        m_loadingAnimation = gameObject.AddComponent<LoadingAnimation>();
        m_loadingAnimation.enabled = false;
        // Twelve slots, matching indices 0 to 11, which LoadLevelCoroutine fills on each full
        // environment load. SupportsExpansion reads them by enum value, so every slot reads false
        // until the first full load.
        m_supportsExpansion = new bool[12];
        // The relay objects are created lazily on each metadata-ready event and released on
        // unload, so each loaded level gets a fresh pair.
        m_metaDataReady += CreateRelay;
        m_levelUnloaded += ReleaseRelay;
    }

    /// <summary>
    /// If a LoadingWrapper or AssetDataWrapper has been created, it must be terminated
    /// </summary>
    private void OnDestroy() {
        // Wrappers are released before the lock is taken. The handshake below then lets any
        // waiting task return.
        ReleaseRelay();
        // terminate waiting threads
        while(!Monitor.TryEnter(m_loadingLock, SimulationManager.SYNCHRONIZE_TIMEOUT)) {
        }
        try {
            // Setting m_terminated ends the wait loops in WaitUntilEssentialScenesLoaded and
            // WaitUntilRenderDataReady even though their flags will never be set. PulseAll wakes
            // them so they see it at once.
            m_terminated = true;
            Monitor.PulseAll(m_loadingLock);
        } finally {
            Monitor.Exit(m_loadingLock);
        }
    }

    /// <summary>
    /// Idempotent: objects that already exist are kept. LoadingWrapper is handed this manager, and
    /// AssetDataWrapper is later given each custom asset's user data in LoadCustomContent.
    /// </summary>
    private void CreateRelay() {
        if(m_LoadingWrapper == null) {
            m_LoadingWrapper = new LoadingWrapper(this);
        }
        if(m_AssetDataWrapper == null) {
            m_AssetDataWrapper = new AssetDataWrapper();
        }
    }

    /// <summary>
    /// Fields are nulled after Release, so a second call (on unload followed by destroy) releases
    /// nothing twice, and the next metadata-ready event creates new objects.
    /// </summary>
    private void ReleaseRelay() {
        if(m_LoadingWrapper != null) {
            m_LoadingWrapper.Release();
            m_LoadingWrapper = null;
        }
        if(m_AssetDataWrapper != null) {
            m_AssetDataWrapper.Release();
            m_AssetDataWrapper = null;
        }
    }

    /// <summary>
    /// While a level is loading or loaded, the quit is cancelled and handed to QuitApplication,
    /// which unloads simulation data first. QuitApplicationCoroutine then clears both flags before
    /// it calls Application.Quit itself, so that second quit request passes through here without
    /// being cancelled.
    /// </summary>
    private void OnApplicationQuit() {
        m_loadingAnimation.enabled = true;
        if(m_currentlyLoading || m_loadingComplete) {
            QuitApplication();
            Application.CancelQuit();
        }
    }

    /// <summary>
    /// Runs queued coroutines on the main thread with a budget of about 10 ms per frame. The values
    /// they yield are ignored: each yield only marks a point where the budget can be checked, so an
    /// action such as LoadCustomContent may pass several of its yields within one frame.
    /// </summary>
    private void Update() {
        if(m_hasQueuedActions) {
            m_stopWatch.Reset();
            m_stopWatch.Start();
            do {
                // The lock is held only to peek. Stepping the action outside the lock lets other
                // threads keep queueing work while a long action runs.
                while(!Monitor.TryEnter(m_loadingLock, SimulationManager.SYNCHRONIZE_TIMEOUT)) {
                }
                IEnumerator action;
                try {
                    action = m_mainThreadQueue.Peek();
                } finally {
                    Monitor.Exit(m_loadingLock);
                }
                // At least one step runs each frame even if the budget is already spent, so a
                // queued action always makes progress.
                bool value = action.MoveNext();
                while(value && m_stopWatch.ElapsedMilliseconds < 10L) {
                    value = action.MoveNext();
                }
                // An action leaves the queue only once MoveNext returns false. That keeps strict
                // first-in, first-out order: a later action never starts before an earlier one has
                // finished.
                if(!value) {
                    // remove action
                    while(!Monitor.TryEnter(m_loadingLock, SimulationManager.SYNCHRONIZE_TIMEOUT)) {
                    }
                    try {
                        m_mainThreadQueue.Dequeue();
                        // The flag is recomputed in the same locked section as Dequeue. A
                        // concurrent QueueLoadingAction therefore cannot set it true and then have
                        // that overwritten with false.
                        m_hasQueuedActions = m_mainThreadQueue.Count != 0;
                    } finally {
                        Monitor.Exit(m_loadingLock);
                    }
                }
            } while(m_hasQueuedActions && m_stopWatch.ElapsedMilliseconds < 10L);
            m_stopWatch.Stop();
        }
    }

    /// <summary>
    /// Sets the scene progress for the loading animation
    /// </summary>
    /// <param name="progress">Progress ranging from 0.0 to 1.0</param>
    public void SetSceneProgress(float progress) {
        while(!Monitor.TryEnter(m_loadingLock, SimulationManager.SYNCHRONIZE_TIMEOUT)) {
        }
        try {
            m_sceneProgress = progress;
            // The bar shows the lagging side of the load. For example, scene progress 0.5 with
            // simulation progress 0.73 displays 0.5.
            m_loadingAnimation.LoadingProgress = Mathf.Min(m_sceneProgress, m_simulationProgress);
        } finally {
            Monitor.Exit(m_loadingLock);
        }
    }

    /// <summary>
    /// Loads the intro scene synchronously (the actual loading is performed on a background thread)
    /// </summary>
    public Coroutine LoadIntro() {
        // Returns null, without changing any state, while a load is already running or the
        // application is quitting. Callers must allow for a null Coroutine.
        if(!m_currentlyLoading && !m_applicationQuitting) {
            if(m_LoadingWrapper != null) {
                // The wrapper is told about the unload before the flags are reset, while the
                // previous level's state is still in place.
                m_LoadingWrapper.OnLevelUnloading();
            }
            m_loadingAnimation.enabled = true;
            m_currentlyLoading = true;
            m_metaDataLoaded = false;
            m_simulationDataLoaded = false;
            m_loadingComplete = false;
            m_brokenAssets = string.Empty;
            m_loadingProfilerMain.Reset();
            m_loadingProfilerSimulation.Reset();
            m_loadingProfilerScenes.Reset();
            return StartCoroutine(LoadIntroCoroutine());
        }
        return null;
    }

    /// <summary>
    /// Loads the simulation scene
    /// </summary>
    /// <param name="asset">The asset (loadable simulation data package) to load</param>
    /// <param name="playerScene">The player scene</param>
    /// <param name="uiScene">The UI scene</param>
    public Coroutine LoadLevel(Package.Asset asset, string playerScene, string uiScene) {
        return LoadLevel(asset, playerScene, uiScene, null, false);
    }

    /// <summary>
    /// Loads the simulation scene
    /// </summary>
    /// <param name="filename">The name of the file to load</param>
    /// <param name="playerScene">The player scene</param>
    /// <param name="uiScene">The UI scene</param>
    public Coroutine LoadLevel(string filename, string playerScene, string uiScene) {
        // The filename is turned into an asset in the four-argument overload; an empty or null
        // filename reaches the simulation task as a null asset.
        return LoadLevel(filename, playerScene, uiScene, null);
    }

    /// <summary>
    /// Loads the simulation scene
    /// </summary>
    /// <param name="filename">The name of the file to load</param>
    /// <param name="playerScene">The player scene</param>
    /// <param name="uiScene">The UI scene</param>
    /// <param name="ngs">What kind of procedure to perform in the new scene</param>
    public Coroutine LoadLevel(string filename, string playerScene, string uiScene, SimulationMetaData ngs) {
        // A null asset makes LoadSimulationData build fresh metadata, with environment "Sunny"
        // merged with ngs, instead of reading a file.
        Package.Asset asset = !string.IsNullOrEmpty(filename) ? new Package.Asset(string.Empty, filename, Package.AssetType.Data, false) : null;
        return LoadLevel(asset, playerScene, uiScene, ngs);
    }

    /// <summary>
    /// Loads the simulation scene
    /// </summary>
    /// <param name="asset">The name of the file to load</param>
    /// <param name="playerScene">The player scene</param>
    /// <param name="uiScene">The UI scene</param>
    /// <param name="ngs">What kind of procedure to perform in the new scene</param>
    /// <param name="forceEnvironmentReload">Reload every prefab. This is probably necessary when loading a theme from a map.</param>
    public Coroutine LoadLevel(Package.Asset asset, string playerScene, string uiScene, SimulationMetaData ngs, bool forceEnvironmentReload = false) {
        // Same guard as LoadIntro. Both progress values and the two scene flags are reset, so the
        // simulation task waits for this load's scenes rather than seeing flags left from the
        // previous level.
        if(!m_currentlyLoading && !m_applicationQuitting) {
            if(m_LoadingWrapper != null) {
                m_LoadingWrapper.OnLevelUnloading();
            }
            m_loadingAnimation.enabled = true;
            m_currentlyLoading = true;
            m_metaDataLoaded = false;
            m_simulationDataLoaded = false;
            m_loadingComplete = false;
            m_renderDataReady = false;
            m_essentialScenesLoaded = false;
            m_brokenAssets = string.Empty;
            m_sceneProgress = 0f;
            m_simulationProgress = 0f;
            m_loadingProfilerMain.Reset();
            m_loadingProfilerSimulation.Reset();
            m_loadingProfilerScenes.Reset();
            return StartCoroutine(LoadLevelCoroutine(asset, playerScene, uiScene, ngs, forceEnvironmentReload));
        }
        return null;
    }

    /// <summary>
    /// Saves the simulation scene
    /// </summary>
    /// <param name="filename">The name of the file to load</param>
    public Coroutine SaveLevel(string filename) {
        // Saving needs simulation data from a completed load. It neither sets m_currentlyLoading
        // nor enables the loading animation.
        if(m_simulationDataLoaded && !m_applicationQuitting) {
            m_loadingProfilerMain.Reset();
            m_loadingProfilerSimulation.Reset();
            m_loadingProfilerScenes.Reset();
            return StartCoroutine(SaveLevelCoroutine(filename));
        }
        return null;
    }

    /// <summary>
    /// Unloads the level; the loaded environment and theme are forgotten too, so the next load
    /// loads them again.
    /// </summary>
    public Coroutine UnloadLevel() {
        // The autosave timer is stopped before the unload starts, so no autosave can fire while
        // the level is being torn down.
        if(!m_currentlyLoading && !m_applicationQuitting) {
            if(m_LoadingWrapper != null) {
                m_LoadingWrapper.OnLevelUnloading();
            }
            m_loadingAnimation.enabled = true;
            m_currentlyLoading = true;
            m_metaDataLoaded = false;
            m_simulationDataLoaded = false;
            m_loadingComplete = false;
            m_brokenAssets = string.Empty;
            autoSaveTimer.Stop();
            m_loadingProfilerMain.Reset();
            m_loadingProfilerSimulation.Reset();
            m_loadingProfilerScenes.Reset();
            return StartCoroutine(UnloadLevelCoroutine());
        }
        return null;
    }

    /// <summary>
    /// Quits the game, unloads the current level in a coroutine and quits after doing that.
    /// </summary>
    public Coroutine QuitApplication() {
        // Runs even while a load is in progress; only a quit that is already running is refused.
        if(!m_applicationQuitting) {
            if(m_LoadingWrapper != null) {
                m_LoadingWrapper.OnLevelUnloading();
            }
            m_loadingAnimation.enabled = true;
            m_applicationQuitting = true;
            return StartCoroutine(QuitApplicationCoroutine());
        }
        return null;
    }

    /// <summary>
    /// The first yield moves the work to the next frame, after the state set by LoadIntro is in
    /// place.
    /// </summary>
    private IEnumerator LoadIntroCoroutine() {
        yield return 0;
        string introScene = "IntroScreen";
        string introScene2 = "IntroScreen2";
        string menuScene = "MainMenu";
        if(!m_loadingAnimation.AnimationLoaded) {
            m_loadingProfilerScenes.BeginLoading("LoadingAnimation");
            yield return SceneManager.LoadSceneAsync("LoadingAnimation", LoadSceneMode.Additive);
            m_loadingProfilerScenes.EndLoading();
        }

        // The start time is taken before the scene load, so the time spent loading counts toward
        // the 4-second logo display.
        float logoStartTime = Time.realtimeSinceStartup;
        if(!string.IsNullOrEmpty(introScene)) {
            m_loadingProfilerScenes.BeginLoading(introScene);
            yield return SceneManager.LoadSceneAsync(introScene, LoadSceneMode.Single);
            m_loadingProfilerScenes.EndLoading();
        }
        // The logo stays up to 4 seconds unless the player skips it, in which case the image is
        // faded and the wait ends early.
        while(Time.realtimeSinceStartup - logoStartTime < 4f) {
            if(m_loadingAnimation.AnimationSkipped) {
                m_loadingAnimation.FadeImage();
                break;
            }
            yield return 0;
        }

        float logoStartTime2 = Time.realtimeSinceStartup;
        if(!string.IsNullOrEmpty(introScene2)) {
            m_loadingProfilerScenes.BeginLoading(introScene2);
            yield return SceneManager.LoadSceneAsync(introScene2, LoadSceneMode.Additive);
            m_loadingProfilerScenes.EndLoading();
        }

        // The second intro screen is shown for at least one second after its load started.
        while(Time.realtimeSinceStartup - logoStartTime2 < 1f) {
            yield return 0;
        }

        // The 20-second limit is measured from application start, not from here. For example, at
        // 18 s since startup this wait lasts at most 2 more seconds, and after 20 s it does not
        // wait at all.
        while(!PlatformService.IsDLCStateReady()) {
            if(Time.realtimeSinceStartup > 20) break;
            yield return 0;
        }

        while(!PopsManager.instance.LegalDocumentsReady) {
            if(Time.realtimeSinceStartup > 20) break;
            yield return 0;
        }
        if(!string.IsNullOrEmpty(menuScene)) {
            m_loadingProfilerScenes.BeginLoading(menuScene);
            yield return SceneManager.LoadSceneAsync(menuScene, LoadSceneMode.Additive);
            m_loadingProfilerScenes.EndLoading();
        }

        // This measures from the same start as the one-second wait, so the menu load time counts
        // toward the 4 seconds and a skip cuts it short.
        while(Time.realtimeSinceStartup - logoStartTime2 < 4f) {
            if(m_loadingAnimation.AnimationSkipped) {
                m_loadingAnimation.FadeImage();
                break;
            }
            yield return 0;
        }

        // Queued rather than called directly, so the intro-loaded event runs from Update on the
        // main-thread queue.
        QueueLoadingAction(LoadIntroComplete());
    }

    /// <summary>
    /// Scene side of a level load. Scene loads report into fixed slices of scene progress: player
    /// scene 0 to 0.1, loading screen 0.10 to 0.11, prefab scenes 0.11 to 0.73, properties 0.73 to
    /// 0.79, and UI 0.79 to 0.99. Meanwhile the simulation task set up here reports its own
    /// progress.
    /// </summary>
    private IEnumerator LoadLevelCoroutine(Package.Asset asset, string playerScene, string uiScene, SimulationMetaData ngs, bool forceEnvironmentReload = false) {
        yield return 0;
        SetSceneProgress(0f);
        PreLoadLevel();
        // The task runs LoadSimulationData. Publishing it in LoadSaveStatus.activeTask makes this
        // load the active task.
        AsyncTask task = SimulationManager.instance.AddAction("Loading", LoadSimulationData(asset, ngs));
        LoadSaveStatus.activeTask = task;

        // Load loading animation
        if(!m_loadingAnimation.AnimationLoaded) {
            m_loadingProfilerScenes.BeginLoading("LoadingAnimation");
            yield return SceneManager.LoadSceneAsync("LoadingAnimation", LoadSceneMode.Additive);
            m_loadingProfilerScenes.EndLoading();
        }

        // A non-null m_loadedEnvironment means the last full load's prefab scenes are still in
        // memory. UnloadLevel clears it, so this reuse path only applies when one level is loaded
        // straight over another.
        if(m_loadedEnvironment != null) {
            // Check if new level is in the same environment as new one
            // wait for simulation manager to load metaData
            while(!m_metaDataLoaded && !task.completedOrFailed) {
                yield return 0;
            }
            // if we're loading from a save nothing in MetaData should be null but just in case
            if(SimulationManager.instance.m_metaData == null) {
                SimulationManager.instance.m_metaData = new SimulationMetaData();
                SimulationManager.instance.m_metaData.m_environment = "Sunny";
                SimulationManager.instance.m_metaData.Merge(ngs);
            }
            // Applies plugin overrides and the locale override, then raises m_metaDataReady,
            // before the environment comparison uses the metadata.
            MetaDataLoaded();
            string mapthemeName = SimulationManager.instance.m_metaData.m_MapThemeMetaData != null ? SimulationManager.instance.m_metaData.m_MapThemeMetaData.name : null;
            // Reuse requires the same environment and the same map theme name, where a missing
            // theme compares as null, and no forced reload. The two readiness flags are then set
            // through the queue, which releases the blocked simulation task.
            if((SimulationManager.instance.m_metaData.m_environment == m_loadedEnvironment) && (mapthemeName == m_loadedMapTheme) && !forceEnvironmentReload) {
                // skip loading environment if environment didn't change (faster)
                QueueLoadingAction(EssentialScenesLoaded());
                QueueLoadingAction(RenderDataReady());
            } else {
                // unload environment if it changed
                DestroyAllPrefabs();
                m_loadedEnvironment = null;
                m_loadedMapTheme = null;
            }
        }

        if(m_loadedEnvironment == null) {

            // Load player scene (essential gameplay objects, AI, road textures)
            if(!string.IsNullOrEmpty(playerScene)) {
                m_loadingProfilerScenes.BeginLoading(playerScene);
                AsyncOperation op = SceneManager.LoadSceneAsync(playerScene, LoadSceneMode.Single);
                while(!op.isDone) {
                    // A Single-mode load replaces every loaded scene, so the previous level's
                    // scenes are gone after this.
                    SetSceneProgress(op.progress * 0.1f);
                    yield return 0;
                }
                m_loadingProfilerScenes.EndLoading();
            }

            // Wait for simulation manager to load metaData
            while(!m_metaDataLoaded && !task.completedOrFailed) {
                yield return 0;
            }

            // We’re now required to “do something” with meta data, so if it’s null set it to something, as something has definitely gone wrong at this point
            if(SimulationManager.instance.m_metaData == null) {
                SimulationManager.instance.m_metaData = new SimulationMetaData();
                SimulationManager.instance.m_metaData.m_environment = "Sunny";
                SimulationManager.instance.m_metaData.Merge(ngs);
            }

            MetaDataLoaded();

            // Ownership is checked again on each full load. The reuse path keeps the values from
            // the last full load.
            m_supportsExpansion[0] = DLC(369150);
            m_supportsExpansion[1] = DLC(420610);
            m_supportsExpansion[2] = DLC(515191);
            m_supportsExpansion[3] = DLC(547502);
            m_supportsExpansion[4] = DLC(614580);
            m_supportsExpansion[5] = DLC(715191);
            m_supportsExpansion[6] = DLC(715194);
            m_supportsExpansion[7] = DLC(944071);
            m_supportsExpansion[8] = DLC(1146930);
            m_supportsExpansion[9] = DLC(1726380);
            m_supportsExpansion[10] = DLC(2008400);
            m_supportsExpansion[11] = DLC(2148901);

            // Winter is kept only if expansion slot 1 is owned; otherwise the metadata itself is
            // switched to "Sunny". That switch happens before any scene name is built, so the
            // Sunny scenes load and "Sunny" is recorded as the loaded environment.
            bool isWinter = SimulationManager.instance.m_metaData.m_environment == "Winter";

            if(isWinter && !m_supportsExpansion[1]) {
                SimulationManager.instance.m_metaData.m_environment = "Sunny";
                isWinter = false;
            }

            // Load the environment specific loading screen scene
            string loadingScene = GetLoadingScene();
            if(!string.IsNullOrEmpty(loadingScene)) {
                m_loadingProfilerScenes.BeginLoading(loadingScene);
                AsyncOperation op = SceneManager.LoadSceneAsync(loadingScene, LoadSceneMode.Additive);
                while(!op.isDone) {
                    SetSceneProgress(0.1f + (op.progress * 0.01f));
                    yield return 0;
                }
                m_loadingProfilerScenes.EndLoading();
            }

            // Build the list of prefab scenes to load
            FastList<KeyValuePair<string, float>> prefabScenes = new FastList<KeyValuePair<string, float>>();

            // Prefabs (are part of the base game)
            prefabScenes.Add(new KeyValuePair<string, float>(SimulationManager.instance.m_metaData.m_environment + "Prefabs", 1.27f));
            // Prefabs: Login pack
            if(LoginUsed()) {
                prefabScenes.Add(new KeyValuePair<string, float>(isWinter ? "WinterLoginPackPrefabs" : "LoginPackPrefabs", 0.01f));
            }
            // Prefabs: Preorder pack
            prefabScenes.Add(new KeyValuePair<string, float>(isWinter ? "WinterPreorderPackPrefabs" : "PreorderPackPrefabs", 0.02f));
            // Prefabs: Signup pack
            prefabScenes.Add(new KeyValuePair<string, float>(isWinter ? "WinterSignupPackPrefabs" : "SignupPackPrefabs", 0.01f));
            // Prefabs: Deluxe pack (DLC)
            if(DLC(346791)) {
                prefabScenes.Add(new KeyValuePair<string, float>("DeluxePackPrefabs", 0.02f));
            }
            // Prefabs: Magicka pack (Game)
            if(APP(238370)) {
                prefabScenes.Add(new KeyValuePair<string, float>("MagickaPackPrefabs", 0.01f));
            }

            //Expansion 1
            if(m_supportsExpansion[0]) {
                prefabScenes.Add(new KeyValuePair<string, float>(isWinter ? "WinterExpansion1Prefabs" : "Expansion1Prefabs", 0.17f));
            }

            //Expansion 2
            if(m_supportsExpansion[1]) {
                prefabScenes.Add(new KeyValuePair<string, float>("Expansion2Prefabs", 0.04f));
            }

            //Expansion 3
            if(m_supportsExpansion[2]) {
                prefabScenes.Add(new KeyValuePair<string, float>("Expansion3Prefabs", 0.04f));
            }

            //Expansion 4
            if(m_supportsExpansion[3]) {
                prefabScenes.Add(new KeyValuePair<string, float>("Expansion4Prefabs", 0.04f));
            }

            //Expansion 5
            if(m_supportsExpansion[4]) {
                prefabScenes.Add(new KeyValuePair<string, float>(isWinter ? "WinterExpansion5Prefabs" : "Expansion5Prefabs", 0.2f));
            }

            //Expansion 6
            if(m_supportsExpansion[5]) {
                prefabScenes.Add(new KeyValuePair<string, float>(SimulationManager.instance.m_metaData.m_environment + "Expansion6Prefabs", 0.1f));
            }

            //Expansion 7
            if(m_supportsExpansion[6]) {
                prefabScenes.Add(new KeyValuePair<string, float>(isWinter ? "WinterExpansion7Prefabs" : "Expansion7Prefabs", 0.1f));
            }

            //Expansion 8
            if(m_supportsExpansion[7]) {
                prefabScenes.Add(new KeyValuePair<string, float>(isWinter ? "WinterExpansion8Prefabs" : "Expansion8Prefabs", 0.1f));
            }

            //Expansion 9
            if(m_supportsExpansion[8]) {
                prefabScenes.Add(new KeyValuePair<string, float>(isWinter ? "WinterExpansion9Prefabs" : "Expansion9Prefabs", 0.1f));
            }

            //Expansion 10
            if(m_supportsExpansion[9]) {
                prefabScenes.Add(new KeyValuePair<string, float>("Expansion10Prefabs", 0.1f));
            }

            //Expansion 11
            if(m_supportsExpansion[10]) {
                prefabScenes.Add(new KeyValuePair<string, float>(isWinter ? "WinterExpansion11Prefabs" : "Expansion11Prefabs", 0.1f));
            }

            //Expansion 12
            if(m_supportsExpansion[11]) {
                prefabScenes.Add(new KeyValuePair<string, float>(isWinter ? "WinterExpansion12Prefabs" : "Expansion12Prefabs", 0.1f));
            }

            if(DLC(456200)) {
                prefabScenes.Add(new KeyValuePair<string, float>("FootballPrefabs", 0.01f));
            }
            if(DLC(525940)) {
                prefabScenes.Add(new KeyValuePair<string, float>("Football2Prefabs", 0.01f));
            }
            if(DLC(526610)) {
                prefabScenes.Add(new KeyValuePair<string, float>("Football3Prefabs", 0.01f));
            }
            if(DLC(526611)) {
                prefabScenes.Add(new KeyValuePair<string, float>("Football4Prefabs", 0.01f));
            }
            if(DLC(526612)) {
                prefabScenes.Add(new KeyValuePair<string, float>("Football5Prefabs", 0.01f));
            }

            if(DLC(547501)) {
                prefabScenes.Add(new KeyValuePair<string, float>("Station1Prefabs", 0.01f));
            }

            if(DLC(614582)) {
                prefabScenes.Add(new KeyValuePair<string, float>("Station2Prefabs", 0.01f));
            }

            if(DLC(715193)) {
                prefabScenes.Add(new KeyValuePair<string, float>("Station3Prefabs", 0.01f));
            }

            if(DLC(815380)) {
                prefabScenes.Add(new KeyValuePair<string, float>("Station4Prefabs", 0.01f));
            }

            if(DLC(944070)) {
                prefabScenes.Add(new KeyValuePair<string, float>("Station5Prefabs", 0.01f));
            }

            if(DLC(1065490)) {
                prefabScenes.Add(new KeyValuePair<string, float>("Station6Prefabs", 0.01f));
            }

            if(DLC(1065491)) {
                prefabScenes.Add(new KeyValuePair<string, float>("Station7Prefabs", 0.01f));
            }

            if(DLC(1148021)) {
                prefabScenes.Add(new KeyValuePair<string, float>("Station8Prefabs", 0.01f));
            }

            if(DLC(1196100)) {
                prefabScenes.Add(new KeyValuePair<string, float>("Station9Prefabs", 0.01f));
            }

            if(DLC(1531472)) {
                prefabScenes.Add(new KeyValuePair<string, float>("Station10Prefabs", 0.01f));
            }

            if(DLC(1531473)) {
                prefabScenes.Add(new KeyValuePair<string, float>("Station11Prefabs", 0.01f));
            }

            if(DLC(1726383)) {
                prefabScenes.Add(new KeyValuePair<string, float>("Station12Prefabs", 0.01f));
            }

            if(DLC(1726384)) {
                prefabScenes.Add(new KeyValuePair<string, float>("Station13Prefabs", 0.01f));
            }

            if(DLC(1992292)) {
                prefabScenes.Add(new KeyValuePair<string, float>("Station14Prefabs", 0.01f));
            }

            if(DLC(1992293)) {
                prefabScenes.Add(new KeyValuePair<string, float>("Station15Prefabs", 0.01f));
            }

            if(DLC(2144483)) {
                prefabScenes.Add(new KeyValuePair<string, float>("Station16Prefabs", 0.01f));
            }

            if(DLC(2144482)) {
                prefabScenes.Add(new KeyValuePair<string, float>("Station17Prefabs", 0.01f));
            }

            if(DLC(2148904)) {
                prefabScenes.Add(new KeyValuePair<string, float>("Station18Prefabs", 0.01f));
            }

            if(DLC(614581)) {
                prefabScenes.Add(new KeyValuePair<string, float>("FestivalPrefabs", 0.01f));
            }

            if(DLC(715192)) {
                prefabScenes.Add(new KeyValuePair<string, float>("ChristmasPrefabs", 0.01f));
            }

            if(DLC(515190)) {
                prefabScenes.Add(new KeyValuePair<string, float>("ModderPack1Prefabs", 0.03f));
            }

            if(DLC(547500)) {
                prefabScenes.Add(new KeyValuePair<string, float>("ModderPack2Prefabs", 0.03f));
            }

            // This pack is added only when it is owned and its "System." district style asset is
            // also present and enabled. Entries for ModderPack5 and ModderPack11 follow the same
            // rule.
            if(DLC(715190)) {
                Package.Asset asset2 = PackageManager.FindAssetByName("System." + DistrictStyle.kEuropeanSuburbiaStyleName);
                if(asset2 != null && asset2.isEnabled) {
                    prefabScenes.Add(new KeyValuePair<string, float>("ModderPack3Prefabs", 0.03f));
                }
            }

            if(DLC(1059820)) {
                prefabScenes.Add(new KeyValuePair<string, float>("ModderPack4Prefabs", 0.03f));
            }

            if(DLC(1148020)) {
                Package.Asset asset3 = PackageManager.FindAssetByName("System." + DistrictStyle.kModderPack5StyleName);
                if(asset3 != null && asset3.isEnabled) {
                    prefabScenes.Add(new KeyValuePair<string, float>("ModderPack5Prefabs", 0.03f));
                }
            }

            if(DLC(1148022)) {
                prefabScenes.Add(new KeyValuePair<string, float>("ModderPack6Prefabs", 0.03f));
            }

            if(DLC(1531470)) {
                prefabScenes.Add(new KeyValuePair<string, float>("ModderPack7Prefabs", 0.03f));
            }

            if(DLC(1531471)) {
                prefabScenes.Add(new KeyValuePair<string, float>("ModderPack8Prefabs", 0.03f));
            }

            if(DLC(1726381)) {
                prefabScenes.Add(new KeyValuePair<string, float>("ModderPack10Prefabs", 0.03f));
            }

            if(DLC(1992290)) {
                Package.Asset asset4 = PackageManager.FindAssetByName("System." + DistrictStyle.kModderPack11StyleName);
                if(asset4 != null && asset4.isEnabled) {
                    prefabScenes.Add(new KeyValuePair<string, float>((isWinter ? "Winter" : "") + "ModderPack11Prefabs", 0.03f));
                }
            }

            if(DLC(1992291)) {
                prefabScenes.Add(new KeyValuePair<string, float>("ModderPack12Prefabs", 0.03f));
            }

            if(DLC(2144481)) {
                prefabScenes.Add(new KeyValuePair<string, float>("ModderPack13Prefabs", 0.03f));
            }

            if(DLC(2144480)) {
                prefabScenes.Add(new KeyValuePair<string, float>("ModderPack14Prefabs", 0.03f));
            }

            if(DLC(563850)) {
                prefabScenes.Add(new KeyValuePair<string, float>("ChinaPackPrefabs", 0.02f));
            }

            // Add European District Styles
            Package.Asset europeanStyles = PackageManager.FindAssetByName("System." + DistrictStyle.kEuropeanStyleName);
            // Whether the European style asset is enabled decides whether a European scene is
            // added at all; the environment then picks which one.
            if(europeanStyles != null && europeanStyles.isEnabled) {
                if(SimulationManager.instance.m_metaData.m_environment.Equals("Europe")) {
                    prefabScenes.Add(new KeyValuePair<string, float>("EuropeNormalPrefabs", 0.13f));
                } else {
                    prefabScenes.Add(new KeyValuePair<string, float>("EuropeStylePrefabs", 0.1f));
                }
            }

            // Example: base 1.27 + preorder 0.02 + signup 0.01 gives a total of 1.30. Halfway
            // through the base scene, progress is 0.11 + ((0 + 0.5 × 1.27) / 1.30) × 0.62 ≈ 0.413.
            float totalProgress = 0;
            for(int j = 0; j < prefabScenes.m_size; j++) {
                totalProgress += prefabScenes.m_buffer[j].Value;
            }
            float currentProgress = 0;

            // Load prefab scenes
            m_ownedExpansionMask = SteamHelper.GetOwnedExpansionMask();
            m_ownedModderPackMask = SteamHelper.GetOwnedModderPackMask();
            m_ownedRadioMask = SteamHelper.GetOwnedRadioMask();
            for(int i = 0; i < prefabScenes.m_size; i++) {
                string prefabsScene = prefabScenes.m_buffer[i].Key;
                float progress = prefabScenes.m_buffer[i].Value;
                m_loadingProfilerScenes.BeginLoading(prefabsScene);
                AsyncOperation op = SceneManager.LoadSceneAsync(prefabsScene, LoadSceneMode.Additive);
                while(!op.isDone) {
                    SetSceneProgress(0.11f + ((currentProgress + op.progress * progress) / totalProgress) * 0.62f);
                    yield return 0;
                }
                m_loadingProfilerScenes.EndLoading();
                // Each finished scene adds its full weight, so the next scene's progress starts
                // from where the previous one ended.
                currentProgress += progress;
            }

            // If there are custom assets present, load them
            QueueLoadingAction(LoadCustomContent());

            RenderManager.Managers_CheckReferences();

            QueueLoadingAction(EssentialScenesLoaded());

            // Render data is initialised directly in this coroutine, between the two queued
            // actions. RenderDataReady then waits behind the custom content and the
            // essential-scenes signal.
            RenderManager.Managers_InitRenderData();

            QueueLoadingAction(RenderDataReady());

            // The scene name is the environment plus "Properties", so it is never empty.
            string propertiesScene = SimulationManager.instance.m_metaData.m_environment + "Properties";
            // Load the properties scene (essential game-objects and other environment specific properties)
            if(!string.IsNullOrEmpty(propertiesScene)) {
                m_loadingProfilerScenes.BeginLoading(propertiesScene);
                AsyncOperation op = SceneManager.LoadSceneAsync(propertiesScene, LoadSceneMode.Additive);
                while(!op.isDone) {
                    SetSceneProgress(0.73f + op.progress * 0.06f);
                    yield return 0;
                }
                m_loadingProfilerScenes.EndLoading();
            }
            // Load the UI scene (in-game UI)
            if(!string.IsNullOrEmpty(uiScene)) {
                m_loadingProfilerScenes.BeginLoading(uiScene);
                AsyncOperation op = SceneManager.LoadSceneAsync(uiScene, LoadSceneMode.Additive);
                while(!op.isDone) {
                    SetSceneProgress(0.79f + op.progress * 0.2f);
                    yield return 0;
                }
                m_loadingProfilerScenes.EndLoading();
            }
            // Both reuse keys are recorded only after a full load has finished, so a load that
            // stops partway does not enable the reuse path next time.
            m_loadedEnvironment = SimulationManager.instance.m_metaData.m_environment;
            m_loadedMapTheme = SimulationManager.instance.m_metaData.m_MapThemeMetaData != null ? SimulationManager.instance.m_metaData.m_MapThemeMetaData.name : null;
        } else {
            // Load loading screen environment specific
            string loadingScene = GetLoadingScene();
            if(!string.IsNullOrEmpty(loadingScene)) {
                m_loadingProfilerScenes.BeginLoading(loadingScene);
                yield return SceneManager.LoadSceneAsync(loadingScene, LoadSceneMode.Additive);
                m_loadingProfilerScenes.EndLoading();
            }
        }
        // From here on the bar follows the simulation progress, because the minimum of the two
        // values is shown.
        SetSceneProgress(1f);

        while(!task.completedOrFailed) {
            yield return 0;
        }
        // If the task failed before metadata was read, this stays false, and SaveLevel will then
        // refuse to save.
        m_simulationDataLoaded = m_metaDataLoaded;
        if(m_simulationDataReady != null) {
            m_simulationDataReady();
        }
        SimulationManager.UpdateMode mode = SimulationManager.UpdateMode.Undefined;
        if(ngs != null) {
            mode = ngs.m_updateMode;
        }
        // The completion is queued, so the level-loaded event, the editor panels and the autosave
        // start run later from Update, after m_simulationDataReady has fired.
        QueueLoadingAction(LoadLevelComplete(mode));

        if (PopsManager.exists) {
            PopsManager.instance.Playthrough(mode, SimulationManager.instance.m_metaData.m_MapName);
            PopsManager.instance.DayNightCycleManaged();
            PopsManager.instance.DisasterProbabilityManaged(true);
            // The scenario branch reads asset.fullName and the asset's package, both of which come
            // from the asset passed to this load.
            if (mode == SimulationManager.UpdateMode.NewGameFromScenario)
            {
                SteamHelper.DLC requiredDLC = NewScenarioGamePanel.GetRequiredDLC(asset.fullName);
                PopsManager.instance.ScenarioStart(SimulationManager.instance.m_metaData.m_ScenarioName, requiredDLC != SteamHelper.DLC.None, asset.package.GetPublishedFileID(), requiredDLC);
            }
        }
    }

    /// <summary>
    /// Returns the environment specific name of the next loading screen in a row (called in LoadingScene)
    /// </summary>
    /// <returns>The loading screen scene name.</returns>
    private string GetLoadingScene() {
        // When the DLC is owned, the persisted index alternates between 0 and 1 on each call. For
        // example, a stored 0 becomes 1 and gives "SunnyLoading2", and the next load gives index 0
        // and "SunnyLoading". Without the DLC the plain name is returned and the index is left
        // unchanged.
        string scene = SimulationManager.instance.m_metaData.m_environment + "Loading";
        if(DLC(369150)) {
            int loadingImageIndex = m_LoadingImageIndex.value + 1;
            if(loadingImageIndex >= 2) {
                loadingImageIndex = 0;
            }
            m_LoadingImageIndex.value = loadingImageIndex;
            if(loadingImageIndex != 0) {
                scene += (loadingImageIndex + 1).ToString();
            }
        }
        return scene;
    }

    /// <summary>
    /// Casts the raw id to the SteamHelper.DLC enum and asks SteamHelper whether it is owned.
    /// </summary>
    private bool DLC(uint id) {
        return SteamHelper.IsDLCOwned((SteamHelper.DLC)id);
    }

    /// <summary>
    /// Was the account login used?
    /// </summary>
    /// <returns>true if the account login was used.</returns>
    private bool LoginUsed() {
        // Read from the user game state, with false as the default when the value was never saved.
        var pdxLoginUsed = new SavedBool(Settings.pdxLoginUsed, Settings.userGameState, false);
        return pdxLoginUsed.value;
    }

    /// <summary>
    /// Same as DLC, but checks ownership of a whole app id.
    /// </summary>
    private bool APP(uint id) {
        return SteamHelper.IsAppOwned(id);
    }

    /// <summary>
    /// Waits only for the task to finish. It does not check whether the save succeeded; a failed
    /// save surfaces through the task, and the file is removed by SaveSimulationData.
    /// </summary>
    private IEnumerator SaveLevelCoroutine(string filename) {
        yield return 0;
        AsyncTask task = SimulationManager.instance.AddAction("Saving", SaveSimulationData(filename));
        LoadSaveStatus.activeTask = task;

        while(!task.completedOrFailed) {
            yield return 0;
        }
    }

    /// <summary>
    /// The pre-unload event fires first, then the simulation task is added. Prefabs are destroyed
    /// only after the task finishes, so the task never works on prefabs that are being destroyed.
    /// </summary>
    private IEnumerator UnloadLevelCoroutine() {
        yield return 0;
        PreUnloadLevel();
        string menuScene = "MainMenu";
        AsyncTask task = SimulationManager.instance.AddAction("Unloading", UnloadSimulationData());

        if(!m_loadingAnimation.AnimationLoaded) {
            m_loadingProfilerScenes.BeginLoading("LoadingAnimation");
            yield return SceneManager.LoadSceneAsync("LoadingAnimation", LoadSceneMode.Additive);
            m_loadingProfilerScenes.EndLoading();
        }

        while(!task.completedOrFailed) {
            yield return 0;
        }

        DestroyAllPrefabs();

        // Both flags are cleared and both reuse keys forgotten, so the next LoadLevel waits for
        // new scenes and performs a full environment load.
        m_renderDataReady = false;
        m_essentialScenesLoaded = false;

        m_loadedEnvironment = null;
        m_loadedMapTheme = null;
        // Undoes the per-save plugin overrides and the locale override that MetaDataLoaded
        // applied.
        foreach(PluginManager.PluginInfo current in Singleton<PluginManager>.instance.GetPluginsInfo()) {
            current.overrideState = PluginManager.OverrideState.NoOverride;
        }
        Locale.LocaleOverride = null;
        if(!string.IsNullOrEmpty(menuScene)) {
            m_loadingProfilerScenes.BeginLoading(menuScene);
            // A Single-mode load of the menu replaces every level scene.
            yield return SceneManager.LoadSceneAsync(menuScene, LoadSceneMode.Single);
            m_loadingProfilerScenes.EndLoading();
        }
        // Queued, so the unloaded event and the animation completion run from Update after the
        // menu is in place.
        QueueLoadingAction(UnloadLevelComplete());
    }

    private void DestroyAllPrefabs() {
        // Timed on the main profiler. The collections destroyed here are the same set that
        // LoadSimulationData binds.
        Singleton<LoadingManager>.instance.m_loadingProfilerMain.BeginLoading("DestroyPrefabs");
        PrefabCollection<NetInfo>.DestroyAll();
        PrefabCollection<BuildingInfo>.DestroyAll();
        PrefabCollection<PropInfo>.DestroyAll();
        PrefabCollection<TreeInfo>.DestroyAll();
        PrefabCollection<TransportInfo>.DestroyAll();
        PrefabCollection<VehicleInfo>.DestroyAll();
        PrefabCollection<CitizenInfo>.DestroyAll();
        PrefabCollection<EventInfo>.DestroyAll();
        PrefabCollection<DisasterInfo>.DestroyAll();
        PrefabCollection<RadioContentInfo>.DestroyAll();
        PrefabCollection<RadioChannelInfo>.DestroyAll();
        PrefabCollection<InvestmentInfo>.DestroyAll();
        Singleton<LoadingManager>.instance.m_loadingProfilerMain.EndLoading();
    }

    /// <summary>
    /// The quit waits for the simulation task. The flags are then cleared before Application.Quit,
    /// so OnApplicationQuit lets that call through instead of cancelling it again.
    /// </summary>
    private IEnumerator QuitApplicationCoroutine() {
        yield return 0;
        autoSaveTimer.Stop();
        CODebugBase<LogChannel>.Log(LogChannel.Core, "Waiting for simulation to quit...");
        AsyncTask task = SimulationManager.instance.AddAction("Unloading", UnloadSimulationData());
        while(!task.completedOrFailed) {
            yield return 0;
        }
        m_currentlyLoading = false;
        m_loadingComplete = false;
        m_applicationQuitting = false;
        Application.Quit();
    }

    /// <summary>
    /// Collects the BuildingCollection prefabs under a scene object into a style, inactive children
    /// included. A null object or style adds nothing. With spawnNormally false, each building is
    /// marked m_dontSpawnNormally, so it appears only through the style.
    /// </summary>
    private void AddChildrenToBuiltinStyle(GameObject obj, DistrictStyle style, bool spawnNormally) {
        if(obj == null || style == null) {
            return;
        }

        BuildingCollection[] buildings = obj.GetComponentsInChildren<BuildingCollection>(true);

        for(int i = 0; i < buildings.Length; i++) {
            BuildingInfo[] prefabs = buildings[i].m_prefabs;
            for(int j = 0; j < prefabs.Length; j++) {
                style.Add(prefabs[j]);
                prefabs[j].m_dontSpawnNormally = !spawnNormally;
            }
        }
    }

    /// <summary>
    /// Main-thread action that runs in several stages. It builds the built-in district styles and
    /// reads user style metadata, then sorts custom assets into seven ordered passes and
    /// instantiates them. Finally it builds the user styles and installs the full style list. Any
    /// failure of a single asset or style is logged and skipped, so the rest still load.
    /// </summary>
    private IEnumerator LoadCustomContent() {
        m_loadingProfilerMain.BeginLoading("LoadCustomContent");

        int buildingsCount = 0;
        int propsCount = 0;
        int treeCount = 0;
        int vehicleCount = 0;
        int citizenCount = 0;
        int netCount = 0;

        m_loadingProfilerCustomContent.Reset();
        m_loadingProfilerCustomAsset.Reset();

        m_loadingProfilerCustomContent.BeginLoading("District Styles");
        // The per-asset profiler is paused while styles are handled, so style work is not counted
        // against any asset.
        m_loadingProfilerCustomAsset.PauseLoading();
        List<DistrictStyle> styles = new List<DistrictStyle>();
        HashSet<string> styleBuildings = new HashSet<string>();
        FastList<DistrictStyleMetaData> cachedStyles = new FastList<DistrictStyleMetaData>();
        FastList<Package> cachedStylePackages = new FastList<Package>();

        // Add 'new' European District Style
        var europeanStyles = PackageManager.FindAssetByName("System." + DistrictStyle.kEuropeanStyleName);
        // In the European style, the "new" buildings are kept out of normal spawning while the
        // "others" spawn normally. Both groups come from scene objects that the prefab scenes
        // created.
        if (europeanStyles != null && europeanStyles.isEnabled) {
            DistrictStyle europeanStyle = new DistrictStyle(DistrictStyle.kEuropeanStyleName, true);
            GameObject newEuropeanStyle = GameObject.Find("European Style new");
            AddChildrenToBuiltinStyle(newEuropeanStyle, europeanStyle, false);
            GameObject oldEuropeanStyle = GameObject.Find("European Style others");
            AddChildrenToBuiltinStyle(oldEuropeanStyle, europeanStyle, true);
            styles.Add(europeanStyle);
        }

        // Add European Suburbia District Style
        if (DLC(715190)) {
            Package.Asset suburbiaAsset = PackageManager.FindAssetByName("System." + DistrictStyle.kEuropeanSuburbiaStyleName);
            if (suburbiaAsset != null && suburbiaAsset.isEnabled) {
                DistrictStyle suburbiaStyle = new DistrictStyle(DistrictStyle.kEuropeanSuburbiaStyleName, true);
                GameObject kyushuDLC = GameObject.Find("Modder Pack 3");
                AddChildrenToBuiltinStyle(kyushuDLC, suburbiaStyle, false);
                styles.Add(suburbiaStyle);
            }
        }

        // Add Modder Pack 5 District Style
        if (DLC(1148020)) {
            Package.Asset swedenAsset = PackageManager.FindAssetByName("System." + DistrictStyle.kModderPack5StyleName);
            if (swedenAsset != null && swedenAsset.isEnabled) {
                DistrictStyle swedenStyle = new DistrictStyle(DistrictStyle.kModderPack5StyleName, true);
                GameObject kyushuDLC = GameObject.Find("Modder Pack 5");
                AddChildrenToBuiltinStyle(kyushuDLC, swedenStyle, false);
                styles.Add(swedenStyle);
            }
        }

        // Add Modder Pack 11 District Style
        if (DLC(1992290)) {
            Package.Asset rp11Asset2 = PackageManager.FindAssetByName("System." + DistrictStyle.kModderPack11StyleName);
            if (rp11Asset2 != null && rp11Asset2.isEnabled) {
                DistrictStyle rp11Style = new DistrictStyle(DistrictStyle.kModderPack11StyleName, true);
                GameObject rp11Obj = GameObject.Find("Modder Pack 11");
                AddChildrenToBuiltinStyle(rp11Obj, rp11Style, false);
                styles.Add(rp11Style);
            }
        }

        // Add Modder Pack 14 District Style
        if (DLC(2144480)) {
            Package.Asset rp14Asset2 = PackageManager.FindAssetByName("System." + DistrictStyle.kModderPack14StyleName);
            if (rp14Asset2 != null && rp14Asset2.isEnabled) {
                DistrictStyle rp14Style2 = new DistrictStyle(DistrictStyle.kModderPack14StyleName, true);
                GameObject rp14Obj2 = GameObject.Find("Modder Pack 14");
                AddChildrenToBuiltinStyle(rp14Obj2, rp14Style2, false);
                styles.Add(rp14Style2);
            }
        }

        var userAssets = PackageManager.FilterAssets(new Package.AssetType[] {
            UserAssetType.DistrictStyleMetaData
        });

        // Only enabled, non-built-in user styles are cached. Every asset name they list goes into
        // styleBuildings, so those buildings are loaded below even when their own packages are
        // disabled.
        foreach(Package.Asset current in userAssets) {
            try {
                if(current != null && current.isEnabled) {
                    DistrictStyleMetaData data = current.Instantiate<DistrictStyleMetaData>();
                    if(data != null && !data.builtin) {
                        cachedStyles.Add(data);
                        cachedStylePackages.Add(current.package);
                        if(data.assets != null) {
                            foreach(string asset in data.assets) {
                                styleBuildings.Add(asset);
                            }
                        }
                    }
                }
            } catch(Exception e) {
                CODebugBase<LogChannel>.Warn(LogChannel.Modding, e.GetType() + ": Loading custom district style failed[" + current + "]\n" + e.Message);
            }
        }
        m_loadingProfilerCustomAsset.ContinueLoading();
        m_loadingProfilerCustomContent.EndLoading();

        // First build a de-ordered list of list of assets to load. Load custom assets in given order, minimising dependency depth issues.
        List<CustomAssetMetaData>[] assetLoadQueue = new List<CustomAssetMetaData>[kCustomAssetLoadOrderLevels];
        for(int j = 0; j < kCustomAssetLoadOrderLevels; j++) {
            assetLoadQueue[j] = new List<CustomAssetMetaData>();
        }

        SteamHelper.ExpansionBitMask ownedExpansionMask = SteamHelper.GetOwnedExpansionMask();
        SteamHelper.ModderPackBitMask ownedModderPackMask = SteamHelper.GetOwnedModderPackMask();

        m_loadingProfilerCustomContent.BeginLoading("Calculating asset load order");
        var customAssets = PackageManager.FilterAssets(new Package.AssetType[] {
            UserAssetType.CustomAssetMetaData
        });
        foreach(Package.Asset current in customAssets) {
            try {
                if(current != null) {
                    // Disabled assets still load when a style refers to them; a building loaded
                    // this way is later marked m_dontSpawnNormally.
                    if(current.isEnabled || styleBuildings.Contains(current.fullName)) {
                        CustomAssetMetaData cur = current.Instantiate<CustomAssetMetaData>();

                        if(cur == null) {
                            continue;
                        }

                        SteamHelper.ExpansionBitMask expansion;
                        SteamHelper.ModderPackBitMask mpack;
                        AssetImporterAssetTemplate.GetAssetDLCMask(cur, out expansion, out mpack);
                        // An asset is skipped if it needs any expansion or modder pack bit that is
                        // not owned. For example, an asset needing bits A and B with only A owned
                        // leaves B set in (expansion & ~owned), so it is skipped.
                        if((expansion & ~ownedExpansionMask) != 0 || (mpack & ~ownedModderPackMask) != 0) continue;

                        if(cur.type == CustomAssetMetaData.Type.PropVariation || cur.type == CustomAssetMetaData.Type.Citizen) {
                            assetLoadQueue[0].Add(cur);
                        } else if(cur.type == CustomAssetMetaData.Type.Prop || cur.type == CustomAssetMetaData.Type.Tree || cur.type == CustomAssetMetaData.Type.Trailer) {
                            assetLoadQueue[1].Add(cur);
                        } else if(cur.type == CustomAssetMetaData.Type.Pillar) {
                            assetLoadQueue[2].Add(cur);
                        } else if(cur.type == CustomAssetMetaData.Type.RoadElevation) {
                            assetLoadQueue[3].Add(cur);
                        } else if(cur.type == CustomAssetMetaData.Type.Road) {
                            assetLoadQueue[4].Add(cur);
                        } else if(cur.type == CustomAssetMetaData.Type.SubBuilding) {
                            assetLoadQueue[5].Add(cur);
                        } else {
                            assetLoadQueue[6].Add(cur);
                        }
                    }
                }
            } catch(Exception e) {
                CODebugBase<LogChannel>.Warn(LogChannel.Modding, e.GetType() + ": Loading custom asset failed: [" + current + "]\n" + e.Message);
            }
        }
        m_loadingProfilerCustomContent.EndLoading();

        // Now load the assets
        for(int j = 0; j < kCustomAssetLoadOrderLevels; j++) {
            m_loadingProfilerCustomContent.BeginLoading("Loading Custom Assets Pass " + j);
            int count = assetLoadQueue[j].Count;
            for(int i = 0; i < count; i++) {
                // Because i starts at 0, each pass yields before its first asset and then once
                // every 20 assets. These are the points where Update may end its time slice.
                if(i % 20 == 0) {
                    yield return null;
                }

                CustomAssetMetaData cur = assetLoadQueue[j][i];

                try {
                    m_loadingProfilerCustomAsset.BeginLoading(cur.assetRef.fullName);

                    CODebugBase<LogChannel>.Log(LogChannel.Modding, "Loading custom asset " + cur.assetRef.name + " from " + cur.assetRef.package.packageName);
                    GameObject obj = cur.assetRef.Instantiate<GameObject>();
                    if(cur.type == CustomAssetMetaData.Type.RoadElevation || cur.type == CustomAssetMetaData.Type.Pillar) {
                        // The prefab name is the package name, a dot, then the object name; for
                        // pillars and road elevations that name first goes through
                        // PackageHelper.StripName. For example, package "P" and object "Road" give
                        // "P.Road". The styles stage later looks buildings up by a name built from
                        // the asset name.
                        obj.name = cur.assetRef.package.packageName + "." + PackageHelper.StripName(obj.name);
                    } else {
                        obj.name = cur.assetRef.package.packageName + "." + obj.name;
                    }
                    // Objects are deactivated before initialisation; the LOD objects below are
                    // deactivated as well.
                    obj.SetActive(false);

                    PrefabInfo componentInChildren = obj.GetComponent<PrefabInfo>();
                    componentInChildren.m_isCustomContent = true;
                    // The tooltip atlas is switched only when the thumbnail name is non-empty and
                    // the atlas holds a sprite with that name.
                    if(componentInChildren.m_Atlas != null && componentInChildren.m_InfoTooltipThumbnail != null && componentInChildren.m_InfoTooltipThumbnail != string.Empty && componentInChildren.m_Atlas[componentInChildren.m_InfoTooltipThumbnail] != null) {
                        componentInChildren.m_InfoTooltipAtlas = componentInChildren.m_Atlas;
                    }

                    // check if this object is derived from any of the prefab types
                    PropInfo propInfo = obj.GetComponent<PropInfo>();
                    TreeInfo treeInfo = obj.GetComponent<TreeInfo>();
                    BuildingInfo buildingInfo = obj.GetComponent<BuildingInfo>();
                    VehicleInfo vehicleInfo = obj.GetComponent<VehicleInfo>();
                    CitizenInfo citizenInfo = obj.GetComponent<CitizenInfo>();
                    NetInfo netInfo = obj.GetComponent<NetInfo>();
                    bool initialized = true;

                    // Component checks run in a fixed order and the first match wins; an object
                    // with none of these components is not registered, and it gets no user data.
                    if(propInfo != null) {
                        if(propInfo.m_lodObject != null) {
                            propInfo.m_lodObject.SetActive(false);
                        }
                        PrefabCollection<PropInfo>.InitializePrefabs("Custom Assets", propInfo, null);
                        propsCount++;
                    } else if(treeInfo != null) {
                        PrefabCollection<TreeInfo>.InitializePrefabs("Custom Assets", treeInfo, null);
                        treeCount++;
                    } else if(buildingInfo != null) {
                        if(buildingInfo.m_lodObject != null) {
                            buildingInfo.m_lodObject.SetActive(false);
                        }
                        // A building loaded only because a style lists it comes from a disabled
                        // asset, so it is kept out of normal spawning.
                        buildingInfo.m_dontSpawnNormally = !cur.assetRef.isEnabled;
                        // Packages older than version 7 get their building paths patched by
                        // LegacyMetroUtils before registration.
                        if(cur.assetRef.package.version < 7) {
                            LegacyMetroUtils.PatchBuildingPaths(buildingInfo);
                        }
                        PrefabCollection<BuildingInfo>.InitializePrefabs("Custom Assets", buildingInfo, null);
                        buildingsCount++;
                    } else if(vehicleInfo != null) {
                        if(vehicleInfo.m_lodObject != null) {
                            vehicleInfo.m_lodObject.SetActive(false);
                        }
                        PrefabCollection<VehicleInfo>.InitializePrefabs("Custom Assets", vehicleInfo, null);
                        vehicleCount++;
                    } else if(citizenInfo != null) {
                        if(citizenInfo.m_lodObject != null) {
                            citizenInfo.m_lodObject.SetActive(false);
                        }
                        // A citizen whose template is missing in the current theme is neither
                        // registered nor given user data.
                        if(citizenInfo.InitializeCustomPrefab(cur)) {
                            citizenInfo.gameObject.SetActive(true); // let game logic manage this initially, but force visible for AIEditor use case
                            PrefabCollection<CitizenInfo>.InitializePrefabs("Custom Assets", citizenInfo, null);
                            citizenCount++;
                        } else {
                            CODebugBase<LogChannel>.Warn(LogChannel.Modding, "Custom citizen [" + cur.assetRef.fullName + "] template not available in selected theme. Asset not added in game.");
                            initialized = false;
                        }
                    } else if(netInfo != null) {
                        PrefabCollection<NetInfo>.InitializePrefabs("Custom Assets", netInfo, null);
                        netCount++;
                    } else {
                        initialized = false;
                    }

                    // User data is attached only to registered assets. When the stored data is not
                    // a UserAssetData, an empty instance is passed instead, so OnAssetLoaded
                    // always receives an object.
                    if(initialized && cur.userDataRef != null) {
                        AssetDataWrapper.UserAssetData asset = cur.userDataRef.Instantiate() as AssetDataWrapper.UserAssetData;
                        if(asset == null) {
                            asset = new AssetDataWrapper.UserAssetData();
                        }
                        m_AssetDataWrapper.OnAssetLoaded(cur.name, componentInChildren, asset);
                    }
                } catch(Exception e) {
                    CODebugBase<LogChannel>.Warn(LogChannel.Modding, StringUtils.SafeFormat("{0}: Loading custom asset failed [{1}]\n{2}", e.GetType(), cur.assetRef != null ? cur.assetRef.fullName : cur.name, e.Message));
                }
            }
            m_loadingProfilerCustomContent.EndLoading();
        }

        m_loadingProfilerCustomContent.BeginLoading("Finalizing District Styles");
        m_loadingProfilerCustomAsset.PauseLoading();
        // Each cached style becomes a DistrictStyle. Its buildings are found by asset name plus
        // "_Data", so an asset "Pkg.House" is looked up as "Pkg.House_Data". A building that is
        // missing is logged and skipped, and the style is still added.
        for(int i = 0; i < cachedStyles.m_size; i++) {
            if(i % 20 == 0) {
                yield return null;
            }

            try {
                DistrictStyleMetaData cur = cachedStyles.m_buffer[i];
                DistrictStyle district = new DistrictStyle(cur.name, false);
                // The package name is set only for content that has a valid published file id.
                if(cachedStylePackages.m_buffer[i].GetPublishedFileID() != PublishedFileId.invalid) // check this is custom content
                {
                    district.PackageName = cachedStylePackages.m_buffer[i].packageName;
                }
                // A style whose asset list is null is not added to the style list.
                if(cur.assets != null) {
                    for(int j = 0; j < cur.assets.Length; j++) {
                        BuildingInfo buildingInfo = PrefabCollection<BuildingInfo>.FindLoaded(cur.assets[j] + "_Data");
                        if(buildingInfo != null) {
                            district.Add(buildingInfo);
                            if(cur.builtin) {
                                buildingInfo.m_dontSpawnNormally = !cur.assetRef.isEnabled;
                            }
                        } else {
                            CODebugBase<LogChannel>.Warn(LogChannel.Modding, "Warning: Missing asset (" + cur.assets[j] + ") in style " + cur.name);
                        }
                    }
                    styles.Add(district);
                }
            } catch(Exception e) {
                CODebugBase<LogChannel>.Warn(LogChannel.Modding, e.GetType() + ": Loading district style failed\n" + e.Message);
            }
        }

        // The style list is written into DistrictManager as a new array, and BuildingManager's
        // style array is sized to the same count.
        DistrictManager.instance.m_Styles = styles.ToArray();
        if(Singleton<BuildingManager>.exists) {
            Singleton<BuildingManager>.instance.InitializeStyleArray(styles.Count);
        }
        m_loadingProfilerCustomAsset.ContinueLoading();
        m_loadingProfilerCustomContent.EndLoading();

        m_loadingProfilerMain.EndLoading();

        // A final step, so Update dequeues this action only after the whole content load has
        // ended.
        yield return 0;
    }

    /// <summary>
    /// Runs on the main coroutine once the simulation task has produced metadata. It locks the
    /// metadata object itself, the same lock CheckMetaData uses, while it applies overrides.
    /// </summary>
    private void MetaDataLoaded() {
        SimulationMetaData metaData = SimulationManager.instance.m_metaData;
        while(!Monitor.TryEnter(metaData, SimulationManager.SYNCHRONIZE_TIMEOUT)) {
        }
        try {
            foreach(PluginManager.PluginInfo current in Singleton<PluginManager>.instance.GetPluginsInfo()) {
                // Keys take the form "Builtin/<name>" or "User/<name>", the same form
                // CheckMetaData uses for its defaults.
                string key = StringUtils.SafeFormat("{0}/{1}", current.isBuiltin ? "Builtin" : "User", current.name);
                bool value;
                if(metaData.m_modOverride != null && metaData.m_modOverride.TryGetValue(key, out value)) {
                    // A stored true or false forces the plugin on or off for this save. Plugins
                    // with no stored entry get NoOverride, clearing any override left by an
                    // earlier level.
                    current.overrideState = (value ? PluginManager.OverrideState.Enabled : PluginManager.OverrideState.Disabled);
                } else {
                    current.overrideState = PluginManager.OverrideState.NoOverride;
                }
            }
            // Once True, the achievements-disabled flag is never turned back; otherwise it becomes
            // True if any mod is enabled. For example, zero enabled mods gives False.
            if(metaData.m_disableAchievements != SimulationMetaData.MetaBool.True) {
                metaData.m_disableAchievements = ((Singleton<PluginManager>.instance.enabledModCount <= 0) ? SimulationMetaData.MetaBool.False : SimulationMetaData.MetaBool.True);
            }
            if(metaData.m_MapThemeMetaData != null && metaData.m_MapThemeMetaData.localeOverrideRef != null) {
                Locale.LocaleOverride = metaData.m_MapThemeMetaData.localeOverrideRef.Instantiate<Locale>();
            } else {
                Locale.LocaleOverride = null;
            }
        } finally {
            Monitor.Exit(metaData);
        }
        // The event is raised after the lock is released, so handlers may lock the metadata
        // themselves.
        if(m_metaDataReady != null) {
            m_metaDataReady();
        }
    }

    /// <summary>
    /// Setting the flag and pulsing under the same lock means a waiter in
    /// WaitUntilEssentialScenesLoaded cannot miss the change.
    /// </summary>
    private IEnumerator EssentialScenesLoaded() {
        while(!Monitor.TryEnter(m_loadingLock, SimulationManager.SYNCHRONIZE_TIMEOUT)) {
        }
        try {
            m_essentialScenesLoaded = true;
            Monitor.PulseAll(m_loadingLock);
        } finally {
            Monitor.Exit(m_loadingLock);
        }
        yield return 0;
    }

    /// <summary>
    /// The same handshake as EssentialScenesLoaded, for waiters in WaitUntilRenderDataReady.
    /// </summary>
    private IEnumerator RenderDataReady() {
        while(!Monitor.TryEnter(m_loadingLock, SimulationManager.SYNCHRONIZE_TIMEOUT)) {
        }
        try {
            m_renderDataReady = true;
            Monitor.PulseAll(m_loadingLock);
        } finally {
            Monitor.Exit(m_loadingLock);
        }
        yield return 0;
    }

    private IEnumerator LoadIntroComplete() {
        if(m_introLoaded != null) {
            Singleton<LoadingManager>.instance.m_loadingProfilerMain.BeginLoading("IntroLoaded");
            m_introLoaded();
            Singleton<LoadingManager>.instance.m_loadingProfilerMain.EndLoading();
        }
        // The loading flag is cleared only after the intro-loaded handlers have run, so no new
        // load can start from inside them.
        m_currentlyLoading = false;
        m_loadingAnimation.Complete();

        // Graphics hardware reporting a shader level below 30 gets a modal compatibility error
        // after the intro.
        if(SystemInfo.graphicsShaderLevel < 30) {
            UIView.library.ShowModal<ExceptionPanel>("ExceptionPanel").SetMessage(Locale.Get("EXCEPTIONTITLE", "CompatibilityError"), Locale.Get("EXCEPTIONMESSAGE", "CompatibilityError"), true);
        }
        yield return 0;
    }

    /// <summary>
    /// Handlers run inside a main-profiler section, so their time appears in the loading profile.
    /// </summary>
    private void PreLoadLevel() {
        if(m_levelPreLoaded != null) {
            Singleton<LoadingManager>.instance.m_loadingProfilerMain.BeginLoading("LevelPreLoaded");
            m_levelPreLoaded();
            Singleton<LoadingManager>.instance.m_loadingProfilerMain.EndLoading();
        }
    }

    private void PreUnloadLevel() {
        if(m_levelPreUnloaded != null) {
            Singleton<LoadingManager>.instance.m_loadingProfilerMain.BeginLoading("LevelPreUnloaded");
            m_levelPreUnloaded();
            Singleton<LoadingManager>.instance.m_loadingProfilerMain.EndLoading();
        }
    }

    /// <summary>
    /// Runs from the main-thread queue. It raises the level-loaded event, opens the asset editor's
    /// import or load panel when the mode asks for it, and activates the input action set for the
    /// tool mode; modes with no branch keep the current set.
    /// </summary>
    private IEnumerator LoadLevelComplete(SimulationManager.UpdateMode mode) {
        if(m_levelLoaded != null) {
            Singleton<LoadingManager>.instance.m_loadingProfilerMain.BeginLoading("LevelLoaded");
            m_levelLoaded(mode);
            Singleton<LoadingManager>.instance.m_loadingProfilerMain.EndLoading();
        }

        // enter asset editing mode depending on update mode
        if(ToolManager.instance.m_properties.m_mode == ItemClass.Availability.AssetEditor) {
            if(mode == SimulationManager.UpdateMode.NewAsset) {
                UIView.library.ShowModal("AssetImporterPanel");
            } else if(mode == SimulationManager.UpdateMode.LoadAsset) {
                UIView.library.ShowModal("LoadAssetPanel");
            }
        }
        if(ToolManager.instance.m_properties.m_mode == ItemClass.Availability.Game) {
            PlatformService.ActivateActionSet("InGameControls");
        } else if(ToolManager.instance.m_properties.m_mode == ItemClass.Availability.MapEditor) {
            PlatformService.ActivateActionSet("MapEditorControls");
        } else if(ToolManager.instance.m_properties.m_mode == ItemClass.Availability.AssetEditor) {
            PlatformService.ActivateActionSet("AssetEditorControls");
        } else if(ToolManager.instance.m_properties.m_mode == ItemClass.Availability.ThemeEditor) {
            PlatformService.ActivateActionSet("ThemeEditorControls");
        }
        // The flags must be set before autoSaveTimer.Start, which refuses to run until
        // m_loadingComplete is true.
        m_loadingComplete = true;
        m_currentlyLoading = false;
        m_loadingAnimation.Complete();
        if(m_LoadingWrapper != null) {
            m_LoadingWrapper.OnLevelLoaded(mode);
        }
        autoSaveTimer.Start();
        // Assets recorded as broken during this load are reported once, after the level is usable;
        // the text is cleared at the start of each load and unload.
        if(!string.IsNullOrEmpty(m_brokenAssets)) {
            UIView.ForwardException(new BrokenAssetException("Broken assets:\n" + m_brokenAssets));
        }
        yield return 0;
    }

    /// <summary>
    /// The unloaded event also runs ReleaseRelay, so the wrappers are gone by the time the loading
    /// flag clears.
    /// </summary>
    private IEnumerator UnloadLevelComplete() {
        if(m_levelUnloaded != null) {
            Singleton<LoadingManager>.instance.m_loadingProfilerMain.BeginLoading("LevelUnloaded");
            m_levelUnloaded();
            Singleton<LoadingManager>.instance.m_loadingProfilerMain.EndLoading();
        }
        m_currentlyLoading = false;
        m_loadingAnimation.Complete();
        yield return 0;
    }

    /// <summary>
    /// Runs as the simulation task. It reports its own progress (0 to 0.5 metadata, 0.5 to 0.73
    /// data, 0.73 to 0.74 prefab binding, then update passes up to 1). It sets m_metaDataLoaded as
    /// soon as metadata exists, which lets the scene coroutine continue.
    /// </summary>
    private IEnumerator LoadSimulationData(Package.Asset asset, SimulationMetaData ngs) {
        SetSimulationProgress(0f);
        m_loadingProfilerSimulation.BeginLoading("Deserialize");
        m_loadingProfilerSimulation.PauseLoading();
        // The profiler is paused while outstanding path work finishes, so that wait is not counted
        // as deserialisation.
        PathManager.instance.WaitForAllPaths();
        m_loadingProfilerSimulation.ContinueLoading();
        SimulationManager.Managers_EarlyUpdateData();

        if(asset == null) {
            SimulationManager.instance.m_metaData = new SimulationMetaData();
            SimulationManager.instance.m_metaData.m_environment = "Sunny";
            SimulationManager.instance.m_metaData.Merge(ngs);
            CheckMetaData(SimulationManager.instance.m_metaData);
            m_metaDataLoaded = true;
        } else {
            Stream data = asset.GetStream();
            if(data != null) {
                CODebugBase<LogChannel>.Log(LogChannel.Serialization, "Loading simulation data from: " + asset.name);
                using(data) {
                    long position = data.Position;
                    // The first four bytes are read as a big-endian format version, and the
                    // position is then rewound so the deserializer sees the whole stream. For
                    // example, bytes 00 00 00 8B give 139.
                    uint num = (uint)(data.ReadByte() << 24);
                    num |= (uint)(data.ReadByte() << 16);
                    num |= (uint)(data.ReadByte() << 8);
                    num |= (uint)data.ReadByte();
                    data.Position = position;
                    // Files newer than this build's limit are rejected. The exception fails the
                    // task, and the scene coroutine's waits end through completedOrFailed.
                    if(num > 116019u) {
                        throw new Exception("File format version not supported (" + num + " > " + 116019u + ")!");
                    }
                    // Versions below 139 have no metadata block, so default metadata with a new
                    // instance GUID is made and the data block is read from the start.
                    if(num < 139u) {
                        SimulationManager.instance.m_metaData = new SimulationMetaData();
                        SimulationManager.instance.m_metaData.m_environment = "Sunny";
                        SimulationManager.instance.m_metaData.m_gameInstanceIdentifier = Guid.NewGuid().ToString();
                    } else {
                        SimulationManager.instance.m_metaData = DataSerializer.Deserialize<SimulationMetaData>(data, DataSerializer.Mode.File);
                    }
                    // Caller settings in ngs are merged over the loaded metadata before
                    // CheckMetaData and before the scene side is released.
                    SimulationManager.instance.m_metaData.Merge(ngs);
                    CheckMetaData(SimulationManager.instance.m_metaData);
                    m_metaDataLoaded = true;
                    SetSimulationProgress(0.5f);
                    // The simulation data follows the metadata in the same stream; the using block
                    // closes the stream afterwards.
                    DataSerializer.Deserialize<SimulationManager.Data>(data, DataSerializer.Mode.File);
                }
                CODebugBase<LogChannel>.Log(LogChannel.Serialization, "Loaded simulation data from: " + asset.name);
            } else {
                throw new Exception("Failed to get stream!");
            }
        }
        m_loadingProfilerSimulation.EndLoading();
        SetSimulationProgress(0.73f);
        m_loadingProfilerSimulation.BeginLoading("BindPrefabs");
        // Binding needs the prefab scenes and the custom assets, so the task blocks here until
        // EssentialScenesLoaded runs, or until the manager is destroyed.
        WaitUntilEssentialScenesLoaded();
        PrefabCollection<NetInfo>.BindPrefabs();
        PrefabCollection<BuildingInfo>.BindPrefabs();
        PrefabCollection<PropInfo>.BindPrefabs();
        PrefabCollection<TreeInfo>.BindPrefabs();
        PrefabCollection<TransportInfo>.BindPrefabs();
        PrefabCollection<VehicleInfo>.BindPrefabs();
        PrefabCollection<CitizenInfo>.BindPrefabs();
        PrefabCollection<EventInfo>.BindPrefabs();
        PrefabCollection<DisasterInfo>.BindPrefabs();
        PrefabCollection<RadioChannelInfo>.BindPrefabs();
        PrefabCollection<RadioContentInfo>.BindPrefabs();
        PrefabCollection<InvestmentInfo>.BindPrefabs();
        m_loadingProfilerSimulation.EndLoading();
        SetSimulationProgress(0.74f);
        SimulationManager.UpdateMode updateMode = SimulationManager.UpdateMode.Undefined;
        if(ngs != null) {
            updateMode = ngs.m_updateMode;
        }
        // Games and scenarios started from a map take 0.74 to 0.9 for the update pass and 0.9 to 1
        // for the late pass. Every other mode splits at 0.95.
        if(updateMode == SimulationManager.UpdateMode.NewGameFromMap || updateMode == SimulationManager.UpdateMode.NewScenarioFromMap || updateMode == SimulationManager.UpdateMode.UpdateScenarioFromMap) {
            SimulationManager.Managers_UpdateData(updateMode, 0.74f, 0.9f);
            SetSimulationProgress(0.9f);
            SimulationManager.Managers_LateUpdateData(updateMode, 0.9f, 1f);
        } else {
            SimulationManager.Managers_UpdateData(updateMode, 0.74f, 0.95f);
            SetSimulationProgress(0.95f);
            SimulationManager.Managers_LateUpdateData(updateMode, 0.95f, 1f);
        }
        SetSimulationProgress(1f);
        yield return 0;
    }

    /// <summary>
    /// Only metadata that names a scenario asset is changed. Five built-in mods get a false
    /// override unless the save already holds a value for them, so MetaDataLoaded turns them off by
    /// default.
    /// </summary>
    private static void CheckMetaData(SimulationMetaData meta) {
        if(!string.IsNullOrEmpty(meta.m_ScenarioAsset)) {
            while(!Monitor.TryEnter(meta, SimulationManager.SYNCHRONIZE_TIMEOUT)) {
            }
            try {
                if(meta.m_modOverride == null) {
                    meta.m_modOverride = new Dictionary<string, bool>();
                }
                if(!meta.m_modOverride.ContainsKey("Builtin/HardMode")) {
                    meta.m_modOverride.Add("Builtin/HardMode", false);
                }
                if(!meta.m_modOverride.ContainsKey("Builtin/UnlimitedMoney")) {
                    meta.m_modOverride.Add("Builtin/UnlimitedMoney", false);
                }
                if(!meta.m_modOverride.ContainsKey("Builtin/UnlockAll")) {
                    meta.m_modOverride.Add("Builtin/UnlockAll", false);
                }
                if(!meta.m_modOverride.ContainsKey("Builtin/UnlimitedOilAndOre")) {
                    meta.m_modOverride.Add("Builtin/UnlimitedOilAndOre", false);
                }
                if(!meta.m_modOverride.ContainsKey("Builtin/UnlimitedSoil")) {
                    meta.m_modOverride.Add("Builtin/UnlimitedSoil", false);
                }
            } finally {
                Monitor.Exit(meta);
            }
        }
    }

    /// <summary>
    /// The metadata is written first and then the simulation data, in the order LoadSimulationData
    /// reads them. An empty filename writes nothing.
    /// </summary>
    private IEnumerator SaveSimulationData(string filename) {
        m_loadingProfilerSimulation.BeginLoading("Serialize");
        if(!string.IsNullOrEmpty(filename)) {
            using(FileStream stream = new FileStream(filename, FileMode.Create)) {
                try {
                    DataSerializer.Serialize(stream, DataSerializer.Mode.File, BuildConfig.SAVE_DATA_FORMAT_VERSION, SimulationManager.instance.m_metaData);
                    DataSerializer.Serialize(stream, DataSerializer.Mode.File, BuildConfig.SAVE_DATA_FORMAT_VERSION, new SimulationManager.Data());
                } catch(Exception) {
                    stream.Close();
                    File.Delete(filename);
                    throw;
                }
            }
            CODebugBase<LogChannel>.Log(LogChannel.Serialization, "Saved simulation data to: " + filename);
        }
        m_loadingProfilerSimulation.EndLoading();
        yield return 0;
    }

    /// <summary>
    /// Only waits for outstanding path work; the profiler is paused so that wait is not counted.
    /// </summary>
    private IEnumerator UnloadSimulationData() {
        m_loadingProfilerSimulation.BeginLoading("Unload");
        m_loadingProfilerSimulation.PauseLoading();
        PathManager.instance.WaitForAllPaths();
        m_loadingProfilerSimulation.ContinueLoading();
        m_loadingProfilerSimulation.EndLoading();
        yield return 0;
    }

    /// <summary>
    /// Must be called off the main thread while the flag is unset. Update, on the main thread, is
    /// what runs EssentialScenesLoaded, so a main-thread caller would block until OnDestroy. The 1
    /// ms wait timeout rechecks both flags even without a pulse.
    /// </summary>
    public void WaitUntilEssentialScenesLoaded() {
        if(!m_essentialScenesLoaded) {
            m_loadingProfilerSimulation.PauseLoading();
            while(!Monitor.TryEnter(m_loadingLock, SimulationManager.SYNCHRONIZE_TIMEOUT)) {
            }
            try {
                while(!m_essentialScenesLoaded && !m_terminated) {
                    Monitor.Wait(m_loadingLock, 1);
                }
            } finally {
                Monitor.Exit(m_loadingLock);
            }
            m_loadingProfilerSimulation.ContinueLoading();
        }
    }

    /// <summary>
    /// Same rules as WaitUntilEssentialScenesLoaded, for the flag set by the queued
    /// RenderDataReady.
    /// </summary>
    public void WaitUntilRenderDataReady() {
        if(!m_renderDataReady) {
            m_loadingProfilerSimulation.PauseLoading();
            while(!Monitor.TryEnter(m_loadingLock, SimulationManager.SYNCHRONIZE_TIMEOUT)) {
            }
            try {
                while(!m_renderDataReady && !m_terminated) {
                    Monitor.Wait(m_loadingLock, 1);
                }
            } finally {
                Monitor.Exit(m_loadingLock);
            }
            m_loadingProfilerSimulation.ContinueLoading();
        }
    }

    /// <summary>
    /// Simulation-side counterpart of SetSceneProgress; either side may call, and the bar takes the
    /// smaller value.
    /// </summary>
    public void SetSimulationProgress(float progress) {
        while(!Monitor.TryEnter(m_loadingLock, SimulationManager.SYNCHRONIZE_TIMEOUT)) {
        }
        try {
            m_simulationProgress = progress;
            m_loadingAnimation.LoadingProgress = Mathf.Min(m_sceneProgress, m_simulationProgress);
        } finally {
            Monitor.Exit(m_loadingLock);
        }
    }

    /// <summary>
    /// Safe to call from any thread. Actions run later from Update on the main thread, strictly in
    /// the order they were queued.
    /// </summary>
    public void QueueLoadingAction(IEnumerator action) {
        while(!Monitor.TryEnter(m_loadingLock, SimulationManager.SYNCHRONIZE_TIMEOUT)) { }
        try {
            m_mainThreadQueue.Enqueue(action);
            m_hasQueuedActions = true;
        } finally {
            Monitor.Exit(m_loadingLock);
        }
    }

    /// <summary>
    /// Indexed by the enum value, which must be within 0 to 11. Values come from the most recent
    /// full environment load.
    /// </summary>
    public bool SupportsExpansion(Expansion expansion) {
        return m_supportsExpansion[(int)expansion];
    }

    /// <summary>
    /// Must match the number of queues and branches in LoadCustomContent.
    /// </summary>
    private static readonly int kCustomAssetLoadOrderLevels = 7;

    public static readonly string kUserAssetDataRef = "UserAssetData";

    /// <summary>
    /// Set by LoadIntro, LoadLevel and UnloadLevel and cleared by their completion actions; while
    /// it is set, those entry points return null.
    /// </summary>
    public volatile bool m_currentlyLoading;

    public volatile bool m_renderDataReady;

    public volatile bool m_metaDataLoaded;

    public volatile bool m_simulationDataLoaded;

    public volatile bool m_loadingComplete;

    public volatile bool m_essentialScenesLoaded;

    public volatile bool m_applicationQuitting;

    /// <summary>
    /// Key for reusing the loaded environment, together with m_loadedMapTheme; null forces a full
    /// load.
    /// </summary>
    public volatile string m_loadedEnvironment;

    public volatile string m_loadedMapTheme;

    public LoadingProfiler m_loadingProfilerMain;

    public LoadingProfiler m_loadingProfilerSimulation;

    public LoadingProfiler m_loadingProfilerScenes;

    public LoadingProfiler m_loadingProfilerCustomContent;

    public LoadingProfiler m_loadingProfilerCustomAsset;

    [NonSerialized]
    public LoadingProfilerUI m_loadingProfilerUI;

    private AutoSaveTimer m_AutoSaveTimer = new AutoSaveTimer();

    private object m_loadingLock;

    /// <summary>
    /// Set only in OnDestroy; it ends the task-side wait loops.
    /// </summary>
    private volatile bool m_terminated;

    /// <summary>
    /// Lets Update skip taking the lock on frames when nothing is queued.
    /// </summary>
    private volatile bool m_hasQueuedActions;

    private volatile float m_sceneProgress;

    private volatile float m_simulationProgress;

    /// <summary>
    /// Guarded by m_loadingLock. Its head entry stays queued until it has finished.
    /// </summary>
    private Queue<IEnumerator> m_mainThreadQueue;

    private Stopwatch m_stopWatch;

    private LoadingAnimation m_loadingAnimation;

    [NonSerialized]
    public LoadingWrapper m_LoadingWrapper;

    [NonSerialized]
    public AssetDataWrapper m_AssetDataWrapper;

    [NonSerialized]
    public bool[] m_supportsExpansion;

    [NonSerialized]
    public SteamHelper.ExpansionBitMask m_ownedExpansionMask;

    [NonSerialized]
    public SteamHelper.ModderPackBitMask m_ownedModderPackMask;

    [NonSerialized]
    public SteamHelper.RadioBitMask m_ownedRadioMask;

    /// <summary>
    /// Cleared when a load, intro or unload starts; any text left after a level load is shown as an
    /// exception.
    /// </summary>
    public string m_brokenAssets;

    /// <summary>
    /// Persisted in the user game state; GetLoadingScene alternates it between 0 and 1.
    /// </summary>
    private SavedInt m_LoadingImageIndex = new SavedInt(Settings.loadingImageIndex, Settings.userGameState, 0, false);
}
