using ColossalFramework;
using ColossalFramework.UI;
using UnityEngine;

/// <summary>
/// Base of the controls that work with the tools, the panels and the unlock state. The shared
/// objects are looked up on first use and kept while they live.
/// </summary>
public class ToolsModifierControl : UICustomControl
{
	private static ToolController m_ToolController;

	private static CameraController m_CameraController;

	private static MainToolbar m_MainToolbar;

	private static PoliciesPanel m_PoliciesPanel;

	private static EconomyPanel m_EconomyPanel;

	private static TutorialAdvisorPanel m_AdvisorPanel;

	private static UnlockingPanel m_UnlockingPanel;

	private static InfoViewsPanel m_InfoViewsPanel;

	private static UIMultiStateButton m_BulldozerButton;

	private static UIComponent m_CloseToolbarButton;

	/// <summary>
	/// Set just before a tool change that should leave the open world info panel shown; the next
	/// SetTool clears it.
	/// </summary>
	public static bool keepThisWorldInfoPanel;

	public static ToolController toolController
	{
		get
		{
			if (m_ToolController == null)
			{
				m_ToolController = Object.FindObjectOfType<ToolController>();
			}
			return m_ToolController;
		}
	}

	public static CameraController cameraController
	{
		get
		{
			if (m_CameraController == null)
			{
				m_CameraController = Object.FindObjectOfType<CameraController>();
			}
			return m_CameraController;
		}
	}

	/// <summary>
	/// The main toolbar, on the "MainToolstrip" tab strip.
	/// </summary>
	public static MainToolbar mainToolbar
	{
		get
		{
			if (m_MainToolbar == null)
			{
				UIComponent strip = UIView.Find("MainToolstrip");
				m_MainToolbar = (strip != null) ? strip.GetComponent<MainToolbar>() : null;
			}
			return m_MainToolbar;
		}
	}

	public static PoliciesPanel policiesPanel
	{
		get
		{
			if (m_PoliciesPanel == null)
			{
				m_PoliciesPanel = UIView.library.Get<PoliciesPanel>("PoliciesPanel");
			}
			return m_PoliciesPanel;
		}
	}

	public static EconomyPanel economyPanel
	{
		get
		{
			if (m_EconomyPanel == null)
			{
				m_EconomyPanel = UIView.library.Get<EconomyPanel>("EconomyPanel");
			}
			return m_EconomyPanel;
		}
	}

	public static TutorialAdvisorPanel advisorPanel
	{
		get
		{
			if (m_AdvisorPanel == null)
			{
				m_AdvisorPanel = Object.FindObjectOfType<TutorialAdvisorPanel>();
			}
			return m_AdvisorPanel;
		}
	}

	public static UnlockingPanel unlockingPanel
	{
		get
		{
			if (m_UnlockingPanel == null)
			{
				m_UnlockingPanel = UIView.library.Get<UnlockingPanel>("UnlockingPanel");
			}
			return m_UnlockingPanel;
		}
	}

	/// <summary>
	/// The info views panel, found by its component name.
	/// </summary>
	public static InfoViewsPanel infoViewsPanel
	{
		get
		{
			if (m_InfoViewsPanel == null)
			{
				UIComponent panel = UIView.Find("InfoViewsPanel");
				m_InfoViewsPanel = (panel != null) ? panel.GetComponent<InfoViewsPanel>() : null;
			}
			return m_InfoViewsPanel;
		}
	}

	public static UIMultiStateButton bulldozerButton
	{
		get
		{
			if (m_BulldozerButton == null)
			{
				m_BulldozerButton = UIView.Find<UIMultiStateButton>("BulldozerButton");
			}
			return m_BulldozerButton;
		}
	}

	/// <summary>
	/// The tool strip's close button (the panels that open beside the strip move it to their own
	/// close button).
	/// </summary>
	public static UIComponent closeToolbarButton
	{
		get
		{
			if (m_CloseToolbarButton == null)
			{
				m_CloseToolbarButton = UIView.Find("TSCloseButton");
			}
			return m_CloseToolbarButton;
		}
	}

	public static bool isAssetEditor
	{
		get
		{
			ToolController controller = toolController;
			return controller != null && (controller.m_mode & ItemClass.Availability.AssetEditor) != ItemClass.Availability.None;
		}
	}

	public bool isVisible
	{
		get
		{
			return base.component.isVisible;
		}
	}

	public static T GetTool<T>() where T : ToolBase
	{
		ToolController controller = toolController;
		return (controller != null) ? controller.GetComponent<T>() : null;
	}

	public static T GetCurrentTool<T>() where T : ToolBase
	{
		ToolController controller = toolController;
		return (controller != null) ? (controller.CurrentTool as T) : null;
	}

	/// <summary>
	/// Makes the tool of that kind the current one; changing the tool closes the world info
	/// panels unless keepThisWorldInfoPanel was set.
	/// </summary>
	public static T SetTool<T>() where T : ToolBase
	{
		ToolController controller = toolController;
		T tool = (controller != null) ? controller.GetComponent<T>() : null;
		if (tool != null && controller.CurrentTool != tool)
		{
			if (!keepThisWorldInfoPanel)
			{
				WorldInfoPanel.HideAllWorldInfoPanels();
			}
			controller.CurrentTool = tool;
		}
		keepThisWorldInfoPanel = false;
		return tool;
	}

	/// <summary>
	/// Closes the open page of the main toolbar and goes back to the default tool.
	/// </summary>
	public static void CloseToolbar()
	{
		MainToolbar toolbar = mainToolbar;
		UITabstrip strip = (toolbar != null) ? (toolbar.component as UITabstrip) : null;
		if (strip != null)
		{
			strip.selectedIndex = -1;
		}
		SetTool<DefaultTool>();
	}

	public static bool IsUnlocked(MilestoneInfo milestone)
	{
		return !Singleton<UnlockManager>.exists || Singleton<UnlockManager>.instance.Unlocked(milestone);
	}

	public static bool IsUnlocked(UnlockManager.Feature feature)
	{
		return !Singleton<UnlockManager>.exists || Singleton<UnlockManager>.instance.Unlocked(feature);
	}

	public static bool IsUnlocked(ItemClass.Service service)
	{
		return !Singleton<UnlockManager>.exists || Singleton<UnlockManager>.instance.Unlocked(service);
	}

	public static bool IsUnlocked(ItemClass.SubService subService)
	{
		return !Singleton<UnlockManager>.exists || Singleton<UnlockManager>.instance.Unlocked(subService);
	}

	public static bool IsUnlocked(DistrictPolicies.Policies policy)
	{
		return !Singleton<UnlockManager>.exists || Singleton<UnlockManager>.instance.Unlocked(policy);
	}

	/// <summary>
	/// Specializations are painted with the district tool; the other policy types come with the
	/// policies panel.
	/// </summary>
	public static bool IsUnlocked(DistrictPolicies.Types type)
	{
		return IsUnlocked((type == DistrictPolicies.Types.Specialization) ? UnlockManager.Feature.Districts : UnlockManager.Feature.Policies);
	}

	/// <summary>
	/// Zones come with zoning.
	/// </summary>
	public static bool IsUnlocked(ItemClass.Zone zone)
	{
		return IsUnlocked(UnlockManager.Feature.Zoning);
	}

	/// <summary>
	/// Info views come with the info views feature.
	/// </summary>
	public static bool IsUnlocked(InfoManager.InfoMode mode)
	{
		return IsUnlocked(UnlockManager.Feature.InfoViews);
	}

	/// <summary>
	/// The texts a locked item's tooltip shows: what unlocks it, its current and target values,
	/// the progress line, and whether it is locked ("True"/"False"). An unlocked or missing
	/// milestone gives empty texts and "False".
	/// </summary>
	public static void GetUnlockingInfo(MilestoneInfo milestone, out string description, out string current, out string target, out string progress, out string locked)
	{
		if ((object)milestone == null || IsUnlocked(milestone))
		{
			description = string.Empty;
			current = string.Empty;
			target = string.Empty;
			progress = string.Empty;
			locked = false.ToString();
			return;
		}
		MilestoneInfo.ProgressInfo info = milestone.GetLocalizedProgress();
		description = info.m_description ?? string.Empty;
		current = info.m_current.ToString();
		target = info.m_max.ToString();
		progress = info.m_progress ?? string.Empty;
		locked = true.ToString();
	}

	/// <summary>
	/// Sprite of a happiness level.
	/// </summary>
	public static string GetHappinessString(Citizen.Happiness happiness)
	{
		return "NotificationIcon" + happiness.ToString();
	}
}
