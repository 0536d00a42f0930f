/*
 * Bootstraps the game from a scene component. The static constructor installs process-wide hooks
 * for assembly resolution, data paths and package serialization before any instance code runs.
 * Awake then does the one-time startup, guarded by the static m_started flag: it parses
 * command-line options into local flags, registers settings files in order, and configures
 * logging, resolution and frame limits. It goes on to register achievements, load mods, set up
 * locale and number formatting, register simulation managers, and optionally start the intro or a
 * level. UpdateCultureInfo runs once from Awake and again on every locale change.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using ColossalFramework;
using ColossalFramework.IO;
using ColossalFramework.Globalization;
using ColossalFramework.Packaging;
using ColossalFramework.PlatformServices;
using ColossalFramework.Plugins;
using ColossalFramework.UI;
using UnityEngine;

public class Starter : MonoBehaviour
{
	/// <summary>
	/// Update mode put into the metadata of the level started when m_autoLoad is set and
	/// m_loadIntro is not.
	/// </summary>
	public SimulationManager.UpdateMode m_loadMode = SimulationManager.UpdateMode.NewGameFromMap;

	/// <summary>
	/// Scene name passed to LoadLevel on auto-load, together with m_uiScene and m_environment.
	/// </summary>
	public string m_mainScene = "Game";

	public string m_environment = "Sunny";

	public string m_uiScene = "InGame";

	/// <summary>
	/// Only consulted when m_loadIntro is false, and only if nothing is loading and no simulation
	/// data is loaded yet.
	/// </summary>
	public bool m_autoLoad;

	/// <summary>
	/// Takes priority over m_autoLoad; when set, the intro may load and the auto-load branch is
	/// never considered.
	/// </summary>
	public bool m_loadIntro;

	/// <summary>
	/// Static, so it is shared by every Starter in the process. The first Awake sets it, and later
	/// instances skip initialization and just destroy themselves.
	/// </summary>
	[NonSerialized]
	public static bool m_started;

	/// <summary>
	/// Applies the saved or default screen mode, then forces the highest quality level and sets
	/// vsync. Awake calls it after the game settings file is registered, so the SavedInt and
	/// SavedBool values below read from that file.
	/// </summary>
	private void SetStartupResolution(bool windowed)
	{
		// Default is the monitor's current resolution, used when the key is absent, for example
		// when windowed is forced on a first run.
		SavedInt savedInt = new SavedInt(Settings.screenWidth, Settings.gameSettingsFile, Screen.currentResolution.width);
		SavedInt savedInt2 = new SavedInt(Settings.screenHeight, Settings.gameSettingsFile, Screen.currentResolution.height);
		SavedBool savedBool = new SavedBool(Settings.fullscreen, Settings.gameSettingsFile, true);
		// The saved size is applied when windowed is forced or when both width and height were
		// saved. Windowed also overwrites the stored fullscreen flag with false.
		if (windowed || (savedInt.exists && savedInt2.exists))
		{
			if (windowed)
			{
				savedBool.value = false;
			}
			CODebugBase<LogChannel>.Log(LogChannel.Core, "Setting initial resolution to " + savedInt + " " + savedInt2 + " " + savedBool);
			Screen.SetResolution(savedInt, savedInt2, savedBool);
		}
		else if (!windowed)
		{
			// No saved size and not windowed: keep the current window size but go fullscreen.
			Screen.SetResolution(Screen.width, Screen.height, fullscreen: true);
		}
		// The last index of QualitySettings.names is the highest level; with six names this
		// selects level 5, and it is also persisted to PlayerPrefs.
		int num = QualitySettings.names.Length - 1;
		QualitySettings.SetQualityLevel(num);
		PlayerPrefs.SetInt("UnityGraphicsQuality", num);
		// autoUpdate keeps this SavedInt bound to the settings file, so later changes to the vsync
		// key are reflected in its value.
		SavedInt savedInt3 = new SavedInt(Settings.vsync, Settings.gameSettingsFile, DefaultSettings.vsync, autoUpdate: true);
		CODebugBase<LogChannel>.Log(LogChannel.Core, "Setting vsync to " + savedInt3.value);
		QualitySettings.vSyncCount = Application.targetFrameRate > 0 ? 0 : savedInt3;
	}

	/// <summary>
	/// Fills the static format string; its placeholders are not in argument order, so OS prints {6}
	/// and the CPU line prints {8} and {9} after Language {7}.
	/// </summary>
	private string ReportSystemInfo()
	{
		return StringUtils.SafeFormat(format, SystemInfo.deviceUniqueIdentifier, SystemInfo.deviceModel, SystemInfo.graphicsDeviceName, SystemInfo.graphicsDeviceVersion, SystemInfo.graphicsMemorySize, SystemInfo.graphicsShaderLevel, SystemInfo.operatingSystem, Application.systemLanguage, SystemInfo.processorType, SystemInfo.processorCount, SystemInfo.systemMemorySize, BuildConfig.applicationVersionFull);
	}

	/// <summary>
	/// Runs before any Starter member is used, so format is set before ReportSystemInfo and the
	/// resolve handlers exist before Awake loads other assemblies.
	/// </summary>
	static Starter()
	{
		format = "Machine ID: {0}\r\nModel: {1}\r\nOS: {6}\r\nLanguage: {7}\r\nCPU: {8} ({9} core(s))\r\nSystem Memory: {10}\r\nGfx Device: {2}\r\nGfx Version: {3}\r\nGfx Memory: {4}\r\nGfx Shader Model: {5}\r\nGame Version: {11}\r\n";
		// The same handler serves both type and assembly resolution failures for the whole
		// AppDomain.
		AppDomain.CurrentDomain.TypeResolve += BuildConfig.CurrentDomain_AssemblyResolve;
		AppDomain.CurrentDomain.AssemblyResolve += BuildConfig.CurrentDomain_AssemblyResolve;
		NewsFeedPanel.epicNewsFeedURL = "https://feeds.publisher.example/head/feeds/epic/content";
		RenmezaAccountCreate.emailTemplate = string.Empty;
		RenmezaAccountCreate.landingUrl = "http://www.game.example/auth/cas";
		DataLocation.isEditor = false;
		DataLocation.productVersion = 201450512u;
		DataLocation.productName = "Cities_Skylines";
		DataLocation.migrateProductFrom = "Cities";
		// Both the package and plugin managers keep their enabled or disabled asset state in the
		// same user settings file.
		PackageManager.assetStateSettingsFile = Settings.userGameState;
		PluginManager.assetStateSettingsFile = Settings.userGameState;
		// Routes package serialization, unknown types and renamed legacy types and members through
		// PackageHelper, and DataSerializer's legacy types through BuildConfig.
		PackageSerializer.SetCustomSerializer(PackageHelper.CustomSerialize);
		PackageDeserializer.SetCustomDeserializer(PackageHelper.CustomDeserialize);
		PackageDeserializer.SetUnknownTypeHandler(PackageHelper.UnknownTypeHandler);
		PackageDeserializer.SetResolveLegacyTypeHandler(PackageHelper.ResolveLegacyTypeHandler);
		PackageDeserializer.SetResolveLegacyMemberHandler(PackageHelper.ResolveLegacyMemberHandler);
		DataSerializer.SetDefaultLegacyResolver(BuildConfig.ResolveLegacyType);
	}

	/// <summary>
	/// Recursively copies a directory tree. It throws DirectoryNotFoundException if the source is
	/// missing, creates the destination if needed, overwrites existing files, and descends into
	/// subdirectories only when copySubDirs is true.
	/// </summary>
	public static void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs)
	{
		DirectoryInfo directoryInfo = new DirectoryInfo(sourceDirName);
		if (!directoryInfo.Exists)
		{
			throw new DirectoryNotFoundException("Source directory does not exist or could not be found: " + sourceDirName);
		}
		// The subdirectory list is taken before any copying, so it reflects the source as it was
		// on entry.
		DirectoryInfo[] directories = directoryInfo.GetDirectories();
		if (!Directory.Exists(destDirName))
		{
			Directory.CreateDirectory(destDirName);
		}
		FileInfo[] files = directoryInfo.GetFiles();
		foreach (FileInfo fileInfo in files)
		{
			string destFileName = Path.Combine(destDirName, fileInfo.Name);
			fileInfo.CopyTo(destFileName, overwrite: true);
		}
		if (copySubDirs)
		{
			DirectoryInfo[] array = directories;
			foreach (DirectoryInfo directoryInfo2 in array)
			{
				string destDirName2 = Path.Combine(destDirName, directoryInfo2.Name);
				DirectoryCopy(directoryInfo2.FullName, destDirName2, copySubDirs);
			}
		}
	}

	/// <summary>
	/// Sets static switches on the workshop panel and the plugin, package and content managers.
	/// Awake calls it when the noWorkshop option is present and again near the end of startup.
	/// </summary>
	private void DisableWorkshop()
	{
		WorkshopAdPanel.dontInitialize = true;
		PluginManager.noWorkshop = true;
		PackageManager.noWorkshop = true;
		ContentManagerPanel.noWorkshop = true;
	}

	/// <summary>
	/// Handler for eventSteamControllerInit. It registers each digital and analog input name except
	/// the last of each enum, then activates the in-game action set.
	/// </summary>
	private void InitSteamController()
	{
		string[] names = Enum.GetNames(typeof(SteamController.DigitalInput));
		for (int i = 0; i < names.Length - 1; i++)
		{
			PlatformService.RegisterDigitalInput(names[i]);
		}
		string[] names2 = Enum.GetNames(typeof(SteamController.AnalogInput));
		for (int j = 0; j < names2.Length - 1; j++)
		{
			PlatformService.RegisterAnalogInput(names2[j]);
		}
		PlatformService.ActivateActionSet("InGameControls");
	}

	/// <summary>
	/// Handler for eventPlatformServiceShutdown; it asks LoadingManager to quit the application.
	/// </summary>
	private void OnPlatformShutdown()
	{
		MonoBehaviour.print("Shuting down on Platform request... BAI!");
		Singleton<LoadingManager>.instance.QuitApplication();
	}

	/// <summary>
	/// Startup entry point. Everything inside the m_started guard runs at most once per process.
	/// Failures in settings or mod setup are logged and startup continues, and the GameObject is
	/// destroyed at the end of every call.
	/// </summary>
	private void Awake()
	{
		Input.imeCompositionMode = IMECompositionMode.Off;
		if (!m_started)
		{
			m_started = true;
			try
			{
				PlatformService.desiredAppID = 0u;
				UnityEngine.Debug.Log(ReportSystemInfo());
				PlatformService.eventSteamControllerInit += InitSteamController;
				PlatformService.eventPlatformServiceShutdown += OnPlatformShutdown;
				// A failure in EpicSDK initialization or preloading is only logged, so option
				// parsing and the rest of startup still run.
				try
				{
					EpicSDK.Initialize();
					PlatformService.isEpic = true;
					BootStrapper.Preload();
				}
				catch (Exception ex)
				{
					UnityEngine.Debug.LogException(ex);
				}
				bool disableMods = false;
				bool generateDevConf = false;
				bool verboseLog = false;
				bool windowed = false;
				bool runInBackground = true;
				int targetfps = -1;
				// Each plain flag's callback receives a non-null value when the flag is present.
				// Options ending in "=" take a value, and limitfps's int callback gets that value
				// converted to an integer.
				OptionSet options = new OptionSet
				{
					{
						"v|verboseLog",
						"Verbose Log",
						delegate(string v)
						{
							verboseLog = v != null;
						}
					},
					{
						"w|windowed",
						"Windowed mode",
						delegate(string v)
						{
							windowed = v != null;
						}
					},
					{
						"b|disableInBG",
						"Don't run in background",
						delegate(string v)
						{
							// Inverted flag: passing b or disableInBG makes v non-null and sets
							// runInBackground to false.
							runInBackground = v == null;
						}
					},
					{
						"generateDevConf",
						"Generate a developer configuration file",
						delegate(string v)
						{
							generateDevConf = v != null;
						}
					},
					{
						"disableMods",
						"Disable mods",
						delegate(string v)
						{
							disableMods = v != null;
						}
					},
					{
						"screen-fullscreen=",
						"Unity force fullscreen",
						delegate(string v)
						{
						}
					},
					{
						"screen-height=",
						"Unity force height",
						delegate(string v)
						{
						}
					},
					{
						"screen-width=",
						"Unity force width",
						delegate(string v)
						{
						}
					},
					{
						"limitfps=",
						"Set target framerate (disables vsync)",
						delegate(int v)
						{
							targetfps = v;
						}
					},
					{
						"pdx-launcher-session-token=",
						"Renmeza launcher session token",
						delegate(string v)
						{
							LauncherLoginData.instance.m_sessionToken = v;
						}
					},
					{
						"AUTH_LOGIN=",
						"AUTH_LOGIN=",
						delegate(string v)
						{
							UnityEngine.Debug.Log("AUTH_LOGIN=" + v);
						}
					},
					{
						"AUTH_PASSWORD=",
						"AUTH_PASSWORD=",
						delegate(string v)
						{
							EpicSDK.instance.m_LoginCredentialToken = v;
						}
					},
					{
						"AUTH_TYPE=",
						"AUTH_TYPE=",
						delegate(string v)
						{
							UnityEngine.Debug.Log("AUTH_TYPE=" + v);
						}
					},
					{
						"epicapp=",
						"epicapp=",
						delegate(string v)
						{
							UnityEngine.Debug.Log("epicapp=" + v);
						}
					},
					{
						"epicenv=",
						"epicenv=",
						delegate(string v)
						{
							UnityEngine.Debug.Log("epicenv=" + v);
						}
					},
					{
						"epicusername=",
						"epicusername=",
						delegate(string v)
						{
						}
					},
					{
						"epicuserid=",
						"epicuserid=",
						delegate(string v)
						{
							EpicSDK.instance.m_EpicUserID = v;
							EpicSDK.instance.m_LoginCredentialId = v;
						}
					},
					{
						"epiclocale=",
						"epiclocale=",
						delegate(string v)
						{
							UnityEngine.Debug.Log("epiclocale=" + v);
						}
					},
					{
						"continuelastsave",
						"Continue last save",
						delegate(string v)
						{
							LauncherLoginData.instance.m_continue = true;
						}
					}
				};
				options.Add("noWorkshop", "Disable Steam workshop", delegate(string v)
				{
					if (v != null)
					{
						DisableWorkshop();
					}
				});
				// Reset before parsing so that only an explicit continuelastsave option leaves it
				// true.
				LauncherLoginData.instance.m_continue = false;
				try
				{
					// A malformed argument, such as a non-numeric limitfps, is logged and shown in
					// the UI. Flags parsed before the failure keep their values.
					options.Parse(CommandLine.arguments);
				}
				catch (Exception ex2)
				{
					UnityEngine.Debug.LogException(ex2);
					UIView.ForwardException(ex2);
				}
				EpicSDK.instance.LoginToAuth();
				Application.runInBackground = runInBackground;
				// A cap forces vSyncCount to 0 because Unity ignores targetFrameRate while vsync
				// is on. SetStartupResolution later keeps vSyncCount at 0 while a cap is set.
				if (targetfps > 0)
				{
					QualitySettings.vSyncCount = 0;
					Application.targetFrameRate = targetfps;
				}
				// The developer settings file is registered first because the log settings below
				// are read from it.
				GameSettings.AddSettingsFile(new SettingsFile[1]
				{
					new SettingsFile
					{
						fileName = Settings.devGameSettingsFile
					}
				});
				SavedBool savedBool = new SavedBool(Settings.gameLogVerbose, Settings.devGameSettingsFile, false);
				// Default game log channel mask is 127, the low seven bits set.
				SavedInt savedInt = new SavedInt(Settings.gameLogChannels, Settings.devGameSettingsFile, 127);
				SavedBool savedBool2 = new SavedBool(Settings.frameworkLogVerbose, Settings.devGameSettingsFile, false);
				InternalLogChannel internalLogChannel = InternalLogChannel.Plugins | InternalLogChannel.Addons | InternalLogChannel.Assets | InternalLogChannel.Settings | InternalLogChannel.Threading | InternalLogChannel.UI | InternalLogChannel.ToolManager | InternalLogChannel.BinaryLogger | InternalLogChannel.BuildConfig;
				if (Application.isEditor)
				{
					internalLogChannel |= InternalLogChannel.IO;
				}
				SavedInt savedInt2 = new SavedInt(Settings.frameworkLogChannels, Settings.devGameSettingsFile, (int)internalLogChannel);
				// generateDevConf writes verbose logging and full channel masks into the developer
				// file: 127 for game channels, 65535 (all sixteen bits) for framework channels.
				if (generateDevConf)
				{
					savedBool.value = true;
					savedBool2.value = true;
					savedInt.value = 127;
					savedInt2.value = 65535;
				}
				CODebugBase<LogChannel>.verbose = verboseLog;
				// The saved mask is cast straight to LogChannel, so each bit enables one channel.
				CODebugBase<LogChannel>.EnableChannels((LogChannel)(int)savedInt);
				GameSettings.AddSettingsFile(new SettingsFile[1]
				{
					new SettingsFile
					{
						cloudName = Settings.sharedSettings
					}
				});
				GameSettings.AddSettingsFile(new SettingsFile[1]
				{
					new SettingsFile
					{
						fileName = Settings.gameSettingsFile
					}
				});
				GameSettings.AddSettingsFile(new SettingsFile[1]
				{
					new SettingsFile
					{
						systemFileName = Settings.colossal
					}
				});
				// Must follow registration of the game settings file, since SetStartupResolution
				// reads width, height, fullscreen and vsync from it.
				SetStartupResolution(windowed);
				UIMarkupTokenizer.settingsLocaleID = "KEYNAME";
				UIMarkupTokenizer.settingsFile = Settings.inputSettingsFile;
				UIMarkupTokenizer.settingsClass = typeof(DefaultSettings);
				UIMarkupTokenizer.settingsColor = new Color32(10, 33, 64, byte.MaxValue);
				// Framework logging gets the saved channel mask and verbosity from the developer
				// file.
				BootStrapper.Boot((InternalLogChannel)(int)savedInt2, savedBool2);
				GameSettings.AddSettingsFile(new SettingsFile[1]
				{
					new SettingsFile
					{
						fileName = "userGameState"
					}
				});
				Achievements achievements = PlatformService.achievements;
				// Keys are achievement identifiers and values their display names. Dictionary.Add
				// throws on a duplicate key, which would jump to the outer catch and skip mod
				// loading.
				Dictionary<string, string> dictionary = new Dictionary<string, string>();
				dictionary.Add("Pioneer", "Pioneer");
				dictionary.Add("Decorator", "Decorator");
				dictionary.Add("Terraformer", "Terraformer");
				dictionary.Add("WellInformed", "Well Informed");
				dictionary.Add("CityPlanner", "City Planner");
				dictionary.Add("Lawmaker", "Lawmaker");
				dictionary.Add("PowerAtYourFingertips", "Power at Your Fingertips");
				dictionary.Add("HeavenlyCity", "Heavenly City");
				dictionary.Add("Medic", "Medic!");
				dictionary.Add("AHugeHadron", "A Huge Hadron");
				dictionary.Add("BeamMeUp", "Beam Me Up");
				dictionary.Add("NewEden", "New Eden");
				dictionary.Add("ShortFuse", "Short Fuse");
				dictionary.Add("IWantItAll", "I Want It All");
				dictionary.Add("Metropolis", "Metropolis");
				dictionary.Add("Distroy", "Distroy");
				dictionary.Add("CityInMotion", "City in Motion");
				dictionary.Add("CityInMotion2", "City in Motion 2");
				dictionary.Add("ClimbingTheSocialLadder", "Climbing the Social Ladder");
				dictionary.Add("UnpopularMayor", "Unpopular Mayor");
				dictionary.Add("RollingInDough", "Rolling in Dough");
				dictionary.Add("FreneticPlayer", "Frenetic Player");
				dictionary.Add("HappyTown", "Happy Town");
				dictionary.Add("ToughCity", "Tough City");
				dictionary.Add("FireWatch", "Fire Watch");
				dictionary.Add("TheSafestTown", "The Safest Town");
				dictionary.Add("ProfessionalDumper", "Professional Dumper");
				dictionary.Add("EarthlovingCity", "Earthloving City");
				dictionary.Add("HigherEducation", "Higher Education");
				dictionary.Add("SIMulatedCity", "SIMulated City");
				dictionary.Add("SafeCity", "Safe City");
				dictionary.Add("PowerToThePeople", "Power to the People");
				dictionary.Add("MakeThemPay", "Make Them Pay");
				dictionary.Add("LeisureSuites", "Leisure Suites");
				dictionary.Add("PlayingWithTheBoys", "Playing With The Boys");
				dictionary.Add("PrisonBreak", "Prison Break");
				dictionary.Add("1001Nights", "1001 Nights");
				dictionary.Add("DoesMyBumLookBigInThis", "Does My Bum Look Big In This?");
				dictionary.Add("SingingInThe", "Singing In The-");
				dictionary.Add("FoggyWeather", "Foggy Weather");
				dictionary.Add("Brrr", "Brrr!");
				dictionary.Add("GetYourSnowshoesReady", "Get Your Snowshoes Ready!");
				dictionary.Add("HeresATram", "Here's A Tram");
				dictionary.Add("ILoveTrams", "I Love Trams!");
				dictionary.Add("AreTheyNakedInThere", "Are They Naked In There?");
				dictionary.Add("ItsWintertime", "It's Wintertime!");
				dictionary.Add("Speedup", "Speed up!");
				dictionary.Add("ThePlowmaster", "The Plowmaster");
				dictionary.Add("QuayKing", "Quay-King");
				dictionary.Add("WithCanalsYouCan", "With Canals You Can!");
				dictionary.Add("WeNeedSnorkels", "We need snorkels!");
				dictionary.Add("ShakeItUp", "Shake It Up!");
				dictionary.Add("ItsHeadingRightForUs", "It's heading right for us!");
				dictionary.Add("DropTheBase", "Drop the Base");
				dictionary.Add("RunBambi", "Run, Bambi!");
				dictionary.Add("ThunderAndLightning", "Thunder and Lightning");
				dictionary.Add("TwistAndShout", "Twist and shout");
				dictionary.Add("WhatThe", "What the...?");
				dictionary.Add("EternalCity", "Eternal City");
				dictionary.Add("Creator", "Creator");
				dictionary.Add("WeHaveAWinner", "We Have A Winner!");
				dictionary.Add("TheUnderdog", "The Underdog");
				dictionary.Add("RejoiceAndBeFerry", "Rejoice And Be Ferry");
				dictionary.Add("FerryFaerie", "Ferry Faerie");
				dictionary.Add("Triorail", "Triorail");
				dictionary.Add("NotSoMono", "Not So Mono");
				dictionary.Add("ClarkCable", "Clark Cable");
				dictionary.Add("CablesGalore", "Cables Galore");
				dictionary.Add("BlimpBlimp", "Blimp? Blimp.");
				dictionary.Add("PutSomeBlimpInYourBlimp", "Put Some Blimp In Your Blimp");
				dictionary.Add("ComboBreaker", "Combo Breaker!");
				dictionary.Add("NomenEstOmen", "Nomen Est Omen");
				dictionary.Add("Centurion", "Centurion");
				dictionary.Add("ItsCalledSteve", "It's Called Steve");
				dictionary.Add("TotallyInMotion", "Totally In Motion");
				dictionary.Add("Reporting", "Reporting!");
				dictionary.Add("SuperSelfSufficient", "Super Self-Sufficient");
				dictionary.Add("IToTheT", "I to the T");
				dictionary.Add("Organistic", "Organistic");
				dictionary.Add("GreenEnergy", "Green Energy");
				dictionary.Add("FriendlyTeaching", "Friendly Teaching");
				dictionary.Add("GreenestCity", "Greenest City");
				dictionary.Add("TheParkToRuleAllParks", "The Park To Rule All Parks");
				dictionary.Add("ParkingNotForbidden", "Parking Not Forbidden");
				dictionary.Add("Z00", "Z00");
				dictionary.Add("Ambulare", "Ambulare");
				dictionary.Add("MaintainThatPark", "Maintain That Park");
				dictionary.Add("CoasterTycoon", "Coaster Tycoon");
				dictionary.Add("Naturally", "Naturally");
				dictionary.Add("SightsToBeSeen", "Sights To Be Seen");
				dictionary.Add("FullCapacity", "Full Capacity");
				dictionary.Add("SerialInvestor", "Serial Investor");
				dictionary.Add("OffshoreAssets", "Offshore Assets");
				dictionary.Add("IndustryTycoon", "Industry Tycoon");
				dictionary.Add("Postman", "Postman");
				dictionary.Add("JustTolling", "Just Tolling");
				dictionary.Add("ScalingUp", "Scaling Up");
				dictionary.Add("StudentHousingProject", "Student Housing Project");
				dictionary.Add("GraduationNation", "Education Nation");
				dictionary.Add("DistinguishedAcademics", "Distinguished Academics");
				dictionary.Add("VarsitySportsPatron", "Varsity Sports Patron");
				dictionary.Add("HigherLearning", "Higher Learning");
				dictionary.Add("AcademicScholar", "Academic Scholar");
				dictionary.Add("ForForProfitEducation", "For For-Profit Education!");
				dictionary.Add("Aquaculture", "Aquaculture");
				dictionary.Add("FisherKing", "Fisher King");
				dictionary.Add("MultidisciplinaryTransportTycoon", "Multidisciplinary Transport Tycoon");
				dictionary.Add("Trolleyface", "Trolleyface");
				dictionary.Add("WorldOfRotorcraft", "World of Rotorcraft");
				dictionary.Add("ComeFlyWithMe", "Come Fly With Me!");
				dictionary.Add("TheWatersOfOurLives", "The Waters of Our Lives");
				dictionary.Add("AirlineTycoon", "Airline Tycoon");
				dictionary.Add("Airlifter", "Airlifter");
				dictionary.Add("AirportArchitect", "Airport Architect");
				dictionary.Add("AirfieldExpertise", "Airfield Expertise");
				dictionary.Add("HighCostCarrier", "High Cost Carrier");
				dictionary.Add("TheSweetestCity", "The Sweetest City");
				dictionary.Add("GarbageCollection", "Garbage Collection Issues");
				dictionary.Add("VeryFocused", "Very Focused");
				achievements.Register(dictionary);
				try
				{
					// With mods enabled, the mod interface types are set and three assembly paths
					// are made available, then scripts are compiled, plugins loaded and validated
					// in that order. Any exception is logged without stopping startup.
					if (!disableMods)
					{
						PluginManager.userModType = typeof(ICities.IUserMod);
						PluginManager.cameraScriptType = typeof(ICities.ICameraExtension);
						PluginManager.eventLogMessage += DebugOutputPanel.AddMessage;
						PluginManager.SetAdditionalAssemblies(typeof(ICities.IUserMod).Assembly.Location, typeof(PluginManager).Assembly.Location, typeof(Starter).Assembly.Location);
						PluginManager.CompileScripts();
						Singleton<PluginManager>.instance.LoadPlugins();
						PluginHelper.ValidatePlugins();
					}
					else
					{
						Singleton<PluginManager>.instance.enabled = false;
					}
				}
				catch (Exception message)
				{
					UnityEngine.Debug.LogError(message);
				}
			}
			catch (GameSettingsException ex3)
			{
				CODebugBase<LogChannel>.Error(LogChannel.Core, ex3.GetType() + ": Game Settings error " + ex3.Message);
			}
			catch (Exception ex4)
			{
                CODebugBase<LogChannel>.Error(LogChannel.Core, ex4.ToString());
				UIView.ForwardException(ex4);
			}
			Singleton<ErrorManager>.Ensure();
			try
			{
				// The locale saved in game settings, or DefaultSettings.localeID if absent,
				// becomes the default language before LocaleManager is ensured.
				SavedString savedString = new SavedString(Settings.localeID, Settings.gameSettingsFile, DefaultSettings.localeID);
				LocaleManager.eventLocaleNeedsSubsitution += LocaleSubstitution.SubstitutionRules;
				LocaleManager.defaultLanguage = savedString;
				SingletonLite<LocaleManager>.Ensure();
				// Subscribed and also called once now, so number formatting matches the initial
				// locale and follows later changes.
				LocaleManager.eventUIComponentLocaleChanged += UpdateCultureInfo;
				UpdateCultureInfo();
			}
			catch (Exception ex5)
			{
				CODebugBase<LogChannel>.Error(LogChannel.Core, ex5.ToString());
				UIView.ForwardException(ex5);
			}
			Singleton<LoadingManager>.Ensure();
			Singleton<SimulationManager>.Ensure();
			// Each manager singleton is fetched and registered with SimulationManager, in this
			// order.
			SimulationManager.RegisterManager(Singleton<ToolManager>.instance);
			SimulationManager.RegisterManager(Singleton<GameAreaManager>.instance);
			SimulationManager.RegisterManager(Singleton<TerrainManager>.instance);
			SimulationManager.RegisterManager(Singleton<InstanceManager>.instance);
			SimulationManager.RegisterManager(Singleton<PathManager>.instance);
			SimulationManager.RegisterManager(Singleton<NetManager>.instance);
			SimulationManager.RegisterManager(Singleton<BuildingManager>.instance);
			SimulationManager.RegisterManager(Singleton<CitizenManager>.instance);
			SimulationManager.RegisterManager(Singleton<TransferManager>.instance);
			SimulationManager.RegisterManager(Singleton<NaturalResourceManager>.instance);
			SimulationManager.RegisterManager(Singleton<ImmaterialResourceManager>.instance);
			SimulationManager.RegisterManager(Singleton<CoverageManager>.instance);
			SimulationManager.RegisterManager(Singleton<ElectricityManager>.instance);
			SimulationManager.RegisterManager(Singleton<WaterManager>.instance);
			SimulationManager.RegisterManager(Singleton<ZoneManager>.instance);
			SimulationManager.RegisterManager(Singleton<PropManager>.instance);
			SimulationManager.RegisterManager(Singleton<TreeManager>.instance);
			SimulationManager.RegisterManager(Singleton<WeatherManager>.instance);
			SimulationManager.RegisterManager(Singleton<VehicleManager>.instance);
			SimulationManager.RegisterManager(Singleton<TransportManager>.instance);
			SimulationManager.RegisterManager(Singleton<EconomyManager>.instance);
			SimulationManager.RegisterManager(Singleton<NotificationManager>.instance);
			SimulationManager.RegisterManager(Singleton<DistrictManager>.instance);
			SimulationManager.RegisterManager(Singleton<EventManager>.instance);
			SimulationManager.RegisterManager(Singleton<DisasterManager>.instance);
			SimulationManager.RegisterManager(Singleton<InfoManager>.instance);
			SimulationManager.RegisterManager(Singleton<RenderManager>.instance);
			SimulationManager.RegisterManager(Singleton<AudioManager>.instance);
			SimulationManager.RegisterManager(Singleton<StatisticsManager>.instance);
			SimulationManager.RegisterManager(Singleton<UnlockManager>.instance);
			SimulationManager.RegisterManager(Singleton<MessageManager>.instance);
			SimulationManager.RegisterManager(Singleton<GuideManager>.instance);
			SimulationManager.RegisterManager(Singleton<EffectManager>.instance);
			Singleton<PopsManager>.Ensure();
			DisableWorkshop();
			if (m_loadIntro)
			{
				// Both load paths are skipped if a load is already in progress or simulation data
				// is already loaded.
				if (!Singleton<LoadingManager>.instance.m_currentlyLoading && !Singleton<LoadingManager>.instance.m_simulationDataLoaded)
				{
					Singleton<LoadingManager>.instance.LoadIntro();
				}
			}
			else if (m_autoLoad && !Singleton<LoadingManager>.instance.m_currentlyLoading && !Singleton<LoadingManager>.instance.m_simulationDataLoaded)
			{
				// Auto-load builds fresh metadata: the component's environment, a new GUID string
				// as instance id, the local current time, and m_loadMode. No asset is passed to
				// LoadLevel.
				SimulationMetaData simulationMetaData = new SimulationMetaData();
				simulationMetaData.m_environment = m_environment;
				simulationMetaData.m_gameInstanceIdentifier = Guid.NewGuid().ToString();
				simulationMetaData.m_currentDateTime = DateTime.Now;
				simulationMetaData.m_updateMode = m_loadMode;
				Singleton<LoadingManager>.instance.LoadLevel(null, m_mainScene, m_uiScene, simulationMetaData);
			}
		}
		UnityEngine.Object.Destroy(base.gameObject);
	}

	/// <summary>
	/// Builds LocaleManager.cultureInfo from the culture name in the localized MONEY_LOCALE string;
	/// new CultureInfo throws if that name is unknown. Group separators other than comma or period
	/// become a space, so an apostrophe separator shows 1 000 000. The currency symbol comes from
	/// MONEY_CURRENCY. Negative pattern 1 puts the sign before the symbol, so -5 with symbol ₡
	/// prints -₡5.
	/// </summary>
	private void UpdateCultureInfo()
	{
		LocaleManager.cultureInfo = new CultureInfo(Locale.Get("MONEY_LOCALE"));
		string currencyGroupSeparator = LocaleManager.cultureInfo.NumberFormat.CurrencyGroupSeparator;
		if (currencyGroupSeparator != "," && currencyGroupSeparator != ".")
		{
			LocaleManager.cultureInfo.NumberFormat.CurrencyGroupSeparator = " ";
		}
		string numberGroupSeparator = LocaleManager.cultureInfo.NumberFormat.NumberGroupSeparator;
		if (numberGroupSeparator != "," && numberGroupSeparator != ".")
		{
			LocaleManager.cultureInfo.NumberFormat.NumberGroupSeparator = " ";
		}
		LocaleManager.cultureInfo.NumberFormat.CurrencySymbol = Locale.Get("MONEY_CURRENCY");
		LocaleManager.cultureInfo.NumberFormat.CurrencyNegativePattern = 1;
	}

	/// <summary>
	/// Assigned once in the static constructor and read only by ReportSystemInfo.
	/// </summary>
	private static readonly string format;
}
