/*
 * Saves the running city from a save panel or from quick, auto and scripted save requests. Each
 * save first renders a camera snapshot on the main thread and shrinks it on a worker into a
 * preview image and a larger image. It then writes the level to a temporary file and packs that
 * file, both images and a metadata record into one package on a worker task. The package goes to
 * local storage or the platform cloud. A shared static flag blocks a second save from starting
 * while one is still running, and the images lock makes packaging wait until the snapshot images
 * are fully built.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using ColossalFramework;
using ColossalFramework.UI;
using ColossalFramework.Globalization;
using ColossalFramework.Importers;
using ColossalFramework.IO;
using ColossalFramework.Packaging;
using ColossalFramework.PlatformServices;
using ColossalFramework.Plugins;
using ColossalFramework.Threading;
using UnityEngine;

public class SavePanel : LoadSavePanelBase<SaveGameMetaData>
{
	public const int kPreviewWidth = 400;

	public const int kPreviewHeight = 224;

	public UIComponent[] m_TabFocusList;

	private UIListBox m_FileList;

	private UITextField m_SaveName;

	/// <summary>
	/// Static and volatile because the packaging worker thread clears it through OnSavingComplete
	/// while the main thread reads it through isSaving.
	/// </summary>
	private static volatile bool m_IsSaving;

	private UITextureSprite m_SnapShotSprite;

	private UILabel m_CityName;

	private UICheckBox m_UseCloud;

	private UIButton m_SaveButton;

	/// <summary>
	/// Held by the snapshot worker while it builds both images and by the packaging task while it
	/// reads them, so a package never contains half-built images.
	/// </summary>
	private object m_ImagesLock = new object();

	/// <summary>
	/// The last packaging task; a new save waits on it so two packages are never written at once.
	/// </summary>
	private Task m_PackageSaveTask;

	private Task m_SnapshotImageTask;

	/// <summary>
	/// Preview image resized to 400x224, the same numbers as kPreviewWidth and kPreviewHeight,
	/// which the code repeats as literals.
	/// </summary>
	private Image m_SnapshotImage;

	private Image m_SnapshotSteamImage;

	private UICheckBox m_quitAfterSaving;

	private LauncherContinueSaveData m_launcherContinueSaveData;

	/// <summary>
	/// These two statics outlive any panel instance, so the name and cloud choice of the last save
	/// are put back when the panel opens again.
	/// </summary>
	private static bool m_LastCloudSetting;

	private static string m_LastSaveName = string.Empty;

	private bool shouldQuitAfterSaving
	{
		get
		{
			if (m_quitAfterSaving == null)
			{
				return false;
			}
			return m_quitAfterSaving.isChecked;
		}
	}

	public static string lastLoadedName
	{
		set
		{
			m_LastSaveName = value;
		}
	}

	public static bool isSaving => m_IsSaving;

	public static string continueSaveDataLocation => Path.Combine(DataLocation.localApplicationData, "continue_game.json");

	public static bool lastCloudSetting
	{
		set
		{
			m_LastCloudSetting = value;
		}
	}

	/// <summary>
	/// The save button starts disabled and only becomes usable once Update finds a non-blank name.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		m_IsSaving = false;
		m_quitAfterSaving = Find<UICheckBox>("QuitAfterSaving");
		OnLocaleChanged();
		m_UseCloud = Find<UICheckBox>("UseCloud");
		m_UseCloud.Hide();
		m_SaveName = Find<UITextField>("SaveName");
		m_FileList = Find<UIListBox>("SaveList");
		m_CityName = Find<UILabel>("CityName");
		m_SnapShotSprite = Find<UITextureSprite>("SnapShot");
		m_SaveButton = Find<UIButton>("Save");
		m_SaveButton.isEnabled = false;
		m_launcherContinueSaveData = new LauncherContinueSaveData();
	}

	/// <summary>
	/// Only fills in the localized default when no name is remembered, so a name the user typed or
	/// loaded survives a language change.
	/// </summary>
	protected override void OnLocaleChanged()
	{
		if (string.IsNullOrEmpty(m_LastSaveName))
		{
			m_LastSaveName = Locale.Get("DEFAULTSAVENAMES", "NewSave");
		}
	}

	/// <summary>
	/// The autosave timer is paused while the panel is open and resumed when it closes. Each
	/// opening takes a fresh snapshot.
	/// </summary>
	private void OnVisibilityChanged(UIComponent comp, bool visible)
	{
		if (visible)
		{
			if (Singleton<LoadingManager>.exists)
			{
				Singleton<LoadingManager>.instance.autoSaveTimer.Pause();
			}
			Refresh();
			base.component.CenterToParent();
			string cityName = Singleton<SimulationManager>.instance.m_metaData.m_CityName;
			m_CityName.text = ((cityName == null) ? "Unknown" : cityName);
			StartCoroutine(Snapshot(644, 360));
		}
		else if (Singleton<LoadingManager>.exists)
		{
			Singleton<LoadingManager>.instance.autoSaveTimer.UnPause();
		}
	}

	/// <summary>
	/// Callers pass 644x360, so the scene is rendered at 4x, which is 2576x1440. The full-size
	/// pixels are then shrunk on a worker thread into both images.
	/// </summary>
	private IEnumerator Snapshot(int width, int height)
	{
		m_SnapShotSprite.opacity = 0f;
		if (m_SnapShotSprite.texture != null)
		{
			UnityEngine.Object.Destroy(m_SnapShotSprite.texture);
			m_SnapShotSprite.texture = null;
		}
		// RequiredAspect is held at the 2576/1440 ratio for exactly one frame so the render
		// manager can adjust to it, then reset to 0.
		yield return 0;
		yield return new WaitForEndOfFrame();
		int upscaleWidth = width * 4;
		int upscaleHeight = height * 4;
		Singleton<RenderManager>.instance.RequiredAspect = (float)upscaleWidth / (float)upscaleHeight;
		yield return new WaitForEndOfFrame();
		Singleton<RenderManager>.instance.RequiredAspect = 0f;
		// The scene is rendered into a half-float linear target with a depth buffer, then blitted
		// into an ordinary target that ReadPixels can copy from.
		RenderTexture rtHDR = new RenderTexture(upscaleWidth, upscaleHeight, 32, RenderTextureFormat.ARGBHalf, RenderTextureReadWrite.Linear);
		RenderTexture rtLDR = new RenderTexture(upscaleWidth, upscaleHeight, 0);
		Rect oldRect = Camera.main.rect;
		Camera.main.targetTexture = rtHDR;
		Camera.main.rect = new Rect(0f, 0f, 1f, 1f);
		Texture2D screenShot = new Texture2D(upscaleWidth, upscaleHeight, TextureFormat.RGB24, false);
		bool smaaEnabled = false;
		// SMAA is switched off only for this one render, and its earlier enabled state is put back
		// afterwards.
		SMAA sMAA = Camera.main.GetComponent<SMAA>();
		if (sMAA != null)
		{
			smaaEnabled = sMAA.enabled;
			sMAA.enabled = false;
		}
		Singleton<RenderManager>.instance.UpdateCameraInfo();
		Camera.main.Render();
		if (sMAA != null)
		{
			sMAA.enabled = smaaEnabled;
		}
		Graphics.Blit(rtHDR, rtLDR);
		Camera.main.targetTexture = null;
		// The camera's original viewport and target are restored right away so normal rendering
		// carries on next frame.
		Camera.main.rect = oldRect;
		RenderTexture.active = null;
		yield return 0;
		RenderTexture.active = rtLDR;
		screenShot.ReadPixels(new Rect(0f, 0f, upscaleWidth, upscaleHeight), 0, 0);
		RenderTexture.active = null;
		UnityEngine.Object.Destroy(rtHDR);
		UnityEngine.Object.Destroy(rtLDR);
		yield return 0;
		// Size, format and pixels are copied into locals so the worker thread never touches the
		// Texture2D, which is a Unity object.
		int sw = screenShot.width;
		int sh = screenShot.height;
		TextureFormat sf = screenShot.format;
		Color32[] sc = screenShot.GetPixels32();
		// Waiting here lets only one snapshot worker run at a time, so a slow earlier snapshot
		// cannot overwrite the images of a newer one.
		if (m_SnapshotImageTask != null)
		{
			m_SnapshotImageTask.Wait();
		}
		m_SnapshotImageTask = ThreadHelper.taskDistributor.Dispatch((Action)delegate
		{
			lock (m_ImagesLock)
			{
				m_SnapshotImage = new Image(sw, sh, sf, sc);
				m_SnapshotImage.Resize(400, 224);
				// Texture creation, the fade-in and destroying the screenshot are sent back to the
				// main thread because Unity objects may only be used there.
				ThreadHelper.dispatcher.Dispatch((Action)delegate
				{
					ValueAnimator.Animate("SaveGamePreviewFade", delegate(float val)
					{
						m_SnapShotSprite.opacity = val;
					}, new AnimatedFloat(0f, 1f, 0.4f, EasingType.CubicEaseOut));
					m_SnapShotSprite.texture = m_SnapshotImage.CreateTexture();
					UnityEngine.Object.Destroy(screenShot);
				});
				// The second image keeps the caller's width and height, 644x360 from every caller
				// here, and is stored as the package's preview asset.
				m_SnapshotSteamImage = new Image(sw, sh, sf, sc);
				m_SnapshotSteamImage.Resize(width, height);
			}
		});
	}

	private void OnResolutionChanged(UIComponent comp, Vector2 previousResolution, Vector2 currentResolution)
	{
		base.component.CenterToParent();
	}

	private void OnEnterFocus(UIComponent comp, UIFocusEventParameter p)
	{
		if (p.gotFocus == base.component)
		{
			m_SaveName.Focus();
		}
	}

	/// <summary>
	/// Escape closes the panel and Return saves. Tab cycles focus through m_TabFocusList, with
	/// Shift cycling backwards.
	/// </summary>
	public void OnKeyDown(UIComponent comp, UIKeyEventParameter p)
	{
		if (p.used)
		{
			return;
		}
		if (p.keycode == KeyCode.Escape)
		{
			OnClosed();
			p.Use();
			return;
		}
		if (p.keycode == KeyCode.Return)
		{
			OnSave();
			p.Use();
			return;
		}
		if (p.keycode == KeyCode.Tab)
		{
			UIComponent activeComponent = UIView.activeComponent;
			// Tab only moves focus when the active control is in the list; otherwise the key is
			// still consumed.
			int i = Array.IndexOf(m_TabFocusList, activeComponent);
			if (i != -1 && m_TabFocusList.Length > 0)
			{
				int num = 0;
				do
				{
					if (p.shift)
					{
						// C# % keeps the sign, so with 3 entries and i = 0, (0 - 1) % 3 is -1, and
						// adding 3 gives 2, the last entry.
						i = (i - 1) % m_TabFocusList.Length;
						if (i < 0)
						{
							i += m_TabFocusList.Length;
						}
					}
					else
					{
						i = (i + 1) % m_TabFocusList.Length;
					}
					num++;
				}
				while (!m_TabFocusList[i].isEnabled && num < m_TabFocusList.Length);
				m_TabFocusList[i].Focus();
			}
			p.Use();
		}
	}

	/// <summary>
	/// Rebuilds the list from enabled save-metadata assets and skips demo-mode saves. An asset that
	/// fails to instantiate is logged and left out without stopping the others.
	/// </summary>
	protected override void Refresh()
	{
		if (base.component.isVisible)
		{
			base.component.Focus();
		}
		ClearListing();
		foreach (Package.Asset asset in PackageManager.FilterAssets(UserAssetType.SaveGameMetaData))
		{
			if (PackageHelper.IsDemoModeSave(asset))
			{
				continue;
			}
			if (asset != null && asset.isEnabled)
			{
				try
				{
					SaveGameMetaData saveGameMetaData = asset.Instantiate<SaveGameMetaData>();
					AddToListing(asset.name, saveGameMetaData.timeStamp, asset, saveGameMetaData, true, false);
				}
				catch (Exception ex)
				{
					CODebugBase<LogChannel>.Error(LogChannel.Serialization, "'" + asset.name + "' failed to load.\n" + ex);
				}
			}
		}
		m_FileList.items = GetListingItems();
		m_SaveName.text = m_LastSaveName;
		m_UseCloud.isChecked = m_LastCloudSetting;
		// Selects the list entry whose name matches the remembered save name, if there is one.
		m_FileList.selectedIndex = FindIndexOf(m_SaveName.text);
		m_SaveName.SelectAll();
	}

	public void OnSaveNameChanged(UIComponent comp, string text)
	{
		m_FileList.selectedIndex = FindIndexOf(text);
	}

	public void OnSaveSelectionChanged(UIComponent comp, int index)
	{
		if (index >= 0 && index < m_FileList.items.Length)
		{
			m_SaveName.text = GetListingName(index);
			m_SaveName.MoveToEnd();
		}
	}

	private void OnItemDoubleClick(UIComponent comp, int sel)
	{
		if (comp == m_FileList && sel != -1)
		{
			m_SaveName.text = GetListingName(sel);
			OnSave();
		}
	}

	/// <summary>
	/// Adds a timestamp to the name so repeated quick saves don't overwrite each other. Like
	/// AutoSave and SaveGame(string), it does nothing while a level is loading and logs a warning
	/// instead of starting a second save.
	/// </summary>
	public void QuickSave(string savename)
	{
		if (Singleton<LoadingManager>.exists && !Singleton<LoadingManager>.instance.m_currentlyLoading)
		{
			if (!m_IsSaving)
			{
				CODebugBase<LogChannel>.Log(LogChannel.Core, "Quick save requested");
				m_IsSaving = true;
				savename = PathUtils.AddTimeStamp(savename);
				StartCoroutine(Snapshot(644, 360));
				StartCoroutine(SaveGame(savename, useCloud: false, quitAfterSaving: false));
			}
			else
			{
				CODebugBase<LogChannel>.Warn(LogChannel.Core, "Save already in progress. Ignoring Quick save request");
			}
		}
	}

	public void AutoSave(string savename)
	{
		if (Singleton<LoadingManager>.exists && !Singleton<LoadingManager>.instance.m_currentlyLoading)
		{
			if (!m_IsSaving)
			{
				CODebugBase<LogChannel>.Log(LogChannel.Core, "Auto save requested");
				// The flag is set before the coroutines start so a request arriving in the same
				// frame is rejected.
				m_IsSaving = true;
				StartCoroutine(Snapshot(644, 360));
				StartCoroutine(SaveGame(savename, useCloud: false, quitAfterSaving: false));
			}
			else
			{
				CODebugBase<LogChannel>.Warn(LogChannel.Core, "Save already in progress. Ignoring Auto save request");
			}
		}
	}

	/// <summary>
	/// Returns true only when a save was actually started, and false when loading is in progress or
	/// a save is already running.
	/// </summary>
	public bool SaveGame(string savename)
	{
		if (Singleton<LoadingManager>.exists && !Singleton<LoadingManager>.instance.m_currentlyLoading)
		{
			if (!m_IsSaving)
			{
				CODebugBase<LogChannel>.Log(LogChannel.Core, "Save requested");
				m_IsSaving = true;
				StartCoroutine(Snapshot(644, 360));
				StartCoroutine(SaveGame(savename, useCloud: false, quitAfterSaving: false));
				return true;
			}
			CODebugBase<LogChannel>.Warn(LogChannel.Core, "Save already in progress. Ignoring request");
		}
		return false;
	}

	private bool CheckValid()
	{
		return !m_SaveName.text.IsNullOrWhiteSpace();
	}

	/// <summary>
	/// Runs every frame while the panel is visible. When the platform cloud is unavailable, the
	/// cloud checkbox is unchecked and disabled so a cloud save cannot be picked.
	/// </summary>
	public void Update()
	{
		if (base.component.isVisible)
		{
			if (!PlatformService.active || !PlatformService.cloud.enabled)
			{
				m_UseCloud.tooltipLocaleID = "SAVEGAME_CLOUDUNSUPPORTED";
				m_UseCloud.isChecked = (m_UseCloud.isEnabled = false);
			}
			else
			{
				m_UseCloud.isEnabled = true;
				m_UseCloud.tooltipLocaleID = string.Empty;
			}
			m_SaveButton.isEnabled = CheckValid();
		}
	}

	/// <summary>
	/// Checks for an existing file in the chosen store. If one exists, the overwrite confirm dialog
	/// runs first, and only answer 1 goes on to save.
	/// </summary>
	public void OnSave()
	{
		if (CheckValid())
		{
			// Cloud is used only if it is ticked and the platform cloud is still active at click
			// time.
			bool useCloud = m_UseCloud.isChecked && PlatformService.active && PlatformService.cloud.enabled;
			string savePathName = GetSavePathName(m_SaveName.text, useCloud);
			bool flag = (useCloud ? PlatformService.cloud.Exists(savePathName) : File.Exists(savePathName));
			if (!flag)
			{
				SaveRoutine(m_SaveName.text, useCloud, shouldQuitAfterSaving);
			}
			else
			{
				ConfirmPanel.ShowModal("CONFIRM_SAVEOVERRIDE", delegate(UIComponent comp, int ret)
				{
					if (ret == 1)
					{
						// Re-reads the text field and the quit checkbox when the dialog is
						// confirmed, so edits made while the dialog was open are used.
						SaveRoutine(m_SaveName.text, useCloud, shouldQuitAfterSaving);
					}
				});
			}
		}
	}

	/// <summary>
	/// Stores the name and cloud choice for the next time the panel opens; the coroutine itself
	/// sets m_IsSaving.
	/// </summary>
	private void SaveRoutine(string fileName, bool useCloud, bool quitAfterSaving)
	{
		m_LastSaveName = fileName;
		m_LastCloudSetting = useCloud;
		StartCoroutine(SaveGame(fileName, useCloud, quitAfterSaving));
	}

	/// <summary>
	/// Hides the panel first, then writes the level on the main thread and hands packaging to a
	/// worker task. m_IsSaving is cleared only in OnSavingComplete, on success or failure.
	/// </summary>
	private IEnumerator SaveGame(string saveName, bool useCloud, bool quitAfterSaving)
	{
		UIView.library.Hide(GetType().Name, 1);
		if (Singleton<LoadingManager>.exists && !Singleton<LoadingManager>.instance.m_currentlyLoading)
		{
			m_IsSaving = true;
			string savePath = GetTempSavePath();
			if (!Directory.Exists(savePath))
			{
				Directory.CreateDirectory(savePath);
			}
			// A GUID name keeps each temporary level file unique inside the shared Temp folder.
			string filename = PathUtils.AddExtension(Path.Combine(savePath, Guid.NewGuid().ToString()), SaveHelper.SaveExtension);
			// Completes before any packaging starts, so the temp file exists or the save failed.
			// If the file is missing, the method skips straight to OnSavingComplete with the error
			// flag set.
			yield return Singleton<LoadingManager>.instance.SaveLevel(filename);
			// Both waits block the main thread. They make sure an earlier package is finished and
			// the snapshot images for this save exist before packaging reads them.
			if (m_PackageSaveTask != null)
			{
				m_PackageSaveTask.Wait();
			}
			if (m_SnapshotImageTask != null)
			{
				m_SnapshotImageTask.Wait();
			}
			string packagePathName = GetSavePathName(saveName, useCloud);
			bool errorOnSaving = false;
			if (File.Exists(filename))
			{
				// Only standalone builds write the continue-game JSON, using the save name, the
				// city name and the current local time.
				if (PlatformService.platformType == PlatformType.Standalone)
				{
					m_launcherContinueSaveData.title = saveName;
					m_launcherContinueSaveData.desc = Singleton<SimulationManager>.instance.m_metaData.m_CityName;
					m_launcherContinueSaveData.date = DateTime.Now.ToString(LocaleManager.cultureInfo);
					File.WriteAllText(continueSaveDataLocation, JsonUtility.ToJson(m_launcherContinueSaveData));
				}
				m_PackageSaveTask = Task.Create(delegate
				{
					try
					{
						lock (m_ImagesLock)
						{
							Package package = new Package(saveName);
							package.packageMainAsset = saveName;
							SaveGameMetaData saveGameMetaData = new SaveGameMetaData();
							saveGameMetaData.mods = EmbedModInfo();
							saveGameMetaData.assets = EmbedAssetInfo();
							saveGameMetaData.timeStamp = DateTime.Now;
							if (Singleton<SimulationManager>.instance.m_metaData.m_MapThemeMetaData != null)
							{
								saveGameMetaData.mapThemeRef = Singleton<SimulationManager>.instance.m_metaData.m_MapThemeMetaData.mapThemeRef;
							}
							saveGameMetaData.cityName = Singleton<SimulationManager>.instance.m_metaData.m_CityName;
							saveGameMetaData.environment = Singleton<SimulationManager>.instance.m_metaData.m_environment;
							// The population of district 0 and the last cash amount are passed
							// through the UI wrappers, and their results are what the metadata
							// stores.
							UIPopulationWrapper uIPopulationWrapper = new UIPopulationWrapper(uint.MaxValue);
							uIPopulationWrapper.Check(Singleton<DistrictManager>.instance.m_districts.m_buffer[0].m_populationData.m_finalCount);
							saveGameMetaData.population = uIPopulationWrapper.result;
							UICurrencyWrapper uICurrencyWrapper = new UICurrencyWrapper(0L);
							uICurrencyWrapper.Check(Singleton<EconomyManager>.instance.LastCashAmount);
							saveGameMetaData.cash = uICurrencyWrapper.result;
							saveGameMetaData.achievementsDisabled = Singleton<SimulationManager>.instance.m_metaData.m_disableAchievements == SimulationMetaData.MetaBool.True;
							// The level file and both images are added under names derived from
							// the save name, and the metadata keeps a reference to each.
							saveGameMetaData.assetRef = package.AddFileAsset(saveName + "_Data", filename, Package.AssetType.Data, false);
							saveGameMetaData.steamPreviewRef = package.AddAsset(saveName + "_SteamPreview", m_SnapshotSteamImage, false, Image.BufferFileFormat.PNG, false, false);
							saveGameMetaData.imageRef = package.AddAsset(saveName + "_Snapshot", m_SnapshotImage, false, Image.BufferFileFormat.PNG, false, false);
							package.AddAsset(saveName, saveGameMetaData, UserAssetType.SaveGameMetaData, false);
							if (useCloud)
							{
								package.SaveToCloud(packagePathName, false);
							}
							else
							{
								package.Save(packagePathName, false);
							}
							// The temporary file and the Temp folder are removed only after the
							// package has been written.
							File.Delete(filename);
							if (Directory.Exists(savePath))
							{
								DirectoryUtils.DeleteDirectory(savePath);
							}
						}
					}
					catch (Exception ex2)
					{
						errorOnSaving = true;
						if (useCloud)
						{
							if (PlatformService.cloud.Exists(packagePathName))
							{
								PlatformService.cloud.Delete(packagePathName);
							}
						}
						else if (File.Exists(packagePathName))
						{
							File.Delete(packagePathName);
						}
						string text;
						if (DiskUtils.IsFull(ex2))
						{
							text = "The disk is full." + Environment.NewLine + "Please free some space before saving.";
							CODebugBase<LogChannel>.Error(LogChannel.Core, text + "\n" + ex2.GetType().ToString() + " " + ex2.Message + " " + ex2.StackTrace);
						}
						else if (ex2 is PlatformServiceIOException && PlatformService.cloud.availableQuota < 20000000)
						{
							text = "The Steam cloud is full." + Environment.NewLine + "Please delete save games from the Content Manager before saving.";
							CODebugBase<LogChannel>.Error(LogChannel.Core, text + "\n" + ex2.GetType().ToString() + " " + ex2.Message + " " + ex2.StackTrace);
						}
						else
						{
							text = "An error occurred while packaging to the save file. " + Environment.NewLine + "A backup was created at " + filename + " and should still be loadable.";
							CODebugBase<LogChannel>.Error(LogChannel.Core, text + "\n" + ex2.GetType().ToString() + " " + ex2.Message + " " + ex2.StackTrace);
						}
						UIView.ForwardException(new IOException(text, ex2));
					}
					finally
					{
						// Runs on the worker thread after both success and failure, one second
						// after the work ends.
						System.Threading.Thread.Sleep(1000);
						OnSavingComplete(quitAfterSaving, errorOnSaving);
					}
				}).Run();
				// Publishes the packaging task as the active load/save status task.
				LoadSaveStatus.activeTask = new AsyncTaskWrapper("Packaging", new Task[1] { m_PackageSaveTask });
			}
			else
			{
				errorOnSaving = true;
				OnSavingComplete(quitAfterSaving, errorOnSaving);
			}
		}
	}

	/// <summary>
	/// Can run on the worker thread, so the quit request is sent to the main thread. An error
	/// cancels quit-after-saving.
	/// </summary>
	private void OnSavingComplete(bool quitAfterSaving, bool errorOnSaving)
	{
		m_IsSaving = false;
		if (errorOnSaving)
		{
			Debug.Log("Quitting was stopped because of error while saving");
		}
		else if (quitAfterSaving)
		{
			ThreadHelper.dispatcher.Dispatch((Action)delegate
			{
				Debug.Log("Quitting because of quit-after-saving-checkbox.");
				Singleton<LoadingManager>.instance.QuitApplication();
			});
		}
	}

	/// <summary>
	/// The name is escaped and given the package extension. The cloud uses that bare file name,
	/// while local saves join it with the save folder.
	/// </summary>
	private static string GetSavePathName(string saveName, bool useCloud)
	{
		string text = PathUtils.AddExtension(PathEscaper.Escape(saveName), PackageManager.packageExtension);
		if (useCloud)
		{
			return text;
		}
		return Path.Combine(DataLocation.saveLocation, text);
	}

	/// <summary>
	/// Shared by every save; each successful packaging deletes this whole folder.
	/// </summary>
	private static string GetTempSavePath()
	{
		return Path.Combine(DataLocation.saveLocation, "Temp");
	}

	/// <summary>
	/// Serialized by Unity's JsonUtility, which reads public fields, so these fields must stay
	/// public.
	/// </summary>
	[Serializable]
	public class LauncherContinueSaveData
	{
		public string title = string.Empty;

		public string desc = string.Empty;

		public string date = string.Empty;
	}
}
