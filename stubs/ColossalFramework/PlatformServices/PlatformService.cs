// Stand-in for the framework's PlatformService: the store platform, offline (nobody signed in, nothing owned, no workshop, cloud or overlay).
using System;
using System.Collections.Generic;

namespace ColossalFramework.PlatformServices
{
	public static class PlatformService
	{
		public delegate void PersonaStateChangeHandler(UserID id, PersonaChange flags);

		public delegate void SteamControllerInitHandler();

		public delegate void PlatformServiceShutdownHandler();

		public static event PersonaStateChangeHandler eventPersonaStateChange;

		public static event SteamControllerInitHandler eventSteamControllerInit;

		public static event PlatformServiceShutdownHandler eventPlatformServiceShutdown;

		private static readonly Cloud sCloud = new Cloud();

		private static readonly Workshop sWorkshop = new Workshop();

		private static readonly Achievements sAchievements = new Achievements();

		private static readonly List<string> sDigitalInputs = new List<string>();

		private static readonly List<string> sAnalogInputs = new List<string>();

		// The controller action set last asked for, and the inputs registered for the controller.
		private static string sActionSet;

		// The app id the game asks for; with no platform it is also the id it runs as.
		public static uint desiredAppID;

		public static bool isEpic;

		// Standalone; only a test's own call sets another.
		private static PlatformType sPlatformType = PlatformType.Standalone;

		public static PlatformType platformType
		{
			get { return sPlatformType; }
		}

		// Test hook: runs as on another store platform. Nothing else sets it.
		public static void SetPlatformTypeForTest(PlatformType type)
		{
			sPlatformType = type;
		}

		public static bool active
		{
			get { return false; }
		}

		public static uint appID
		{
			get { return desiredAppID; }
		}

		public static UserID userID
		{
			get { return UserID.invalid; }
		}

		// Nobody is signed in.
		public static User user
		{
			get { return null; }
		}

		public static Cloud cloud
		{
			get { return sCloud; }
		}

		public static Workshop workshop
		{
			get { return sWorkshop; }
		}

		public static Achievements achievements
		{
			get { return sAchievements; }
		}

		public static void ActivateActionSet(string name)
		{
			sActionSet = name;
		}

		public static void RegisterDigitalInput(string name)
		{
			sDigitalInputs.Add(name);
		}

		public static void RegisterAnalogInput(string name)
		{
			sAnalogInputs.Add(name);
		}

		public static bool IsOverlayEnabled()
		{
			return false;
		}

		public static void ActivateGameOverlay(GameOverlayDialog dialog)
		{
		}

		public static void ActivateGameOverlayToWorkshopItem(PublishedFileId id)
		{
		}

		public static void ActivateGameOverlayToStore(uint appID, OverlayToStoreFlag flag)
		{
		}

		// Ownership is known at once: nothing is owned.
		public static bool IsDLCStateReady()
		{
			return true;
		}

		// 0 means never bought.
		public static uint GetEarliestPurchaseUnixTime(uint dlc)
		{
			return 0u;
		}
	}
}
