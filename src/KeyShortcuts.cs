/*
 * Base for keyboard shortcut handlers that act by clicking existing UI instead of calling tools
 * directly. Each action first reports its shortcut name to PopsManager when that singleton exists.
 * It then finds a button by tutorial tag, finds a control inside the visible panel of the options
 * bar, or queues a simulation change through SimulationManager.AddAction. The options bar and the
 * visible panel are looked up by name and cached in the two fields, and the panel is looked up
 * again once the cached one is hidden.
 */
using ColossalFramework;
using ColossalFramework.UI;
using UnityEngine;

public abstract class KeyShortcuts : UIKeyShortcuts
{

	private UIPanel m_optionsBar;

	private UIComponent m_currentlyVisibleOptionPanel;

	protected void SelectUIButton(string tagString)
	{
		if (Singleton<PopsManager>.exists)
		{
			Singleton<PopsManager>.instance.ShortcutPressed(tagString);
		}
		// A tag's target can differ from its finalTarget, and the loop relies on each click moving
		// target on; it clicks until target equals finalTarget and then clicks that one last time.
		TutorialUITag tutorialUITag = MonoTutorialTag.Find(tagString) as TutorialUITag;
		if (tutorialUITag != null && tutorialUITag.finalTarget != null)
		{
			// Makes at most 100 clicks and stops early if the target becomes disabled; the error
			// is logged only when all 100 are used up.
			for (int i = 100; i > 0; i--)
			{
				if (tutorialUITag.target == tutorialUITag.finalTarget)
				{
					tutorialUITag.target.SimulateClick();
					return;
				}
				tutorialUITag.target.SimulateClick();
				if (!tutorialUITag.target.isEnabled)
				{
					return;
				}
			}
			CODebugBase<LogChannel>.Error(LogChannel.CommandLine, "SelectUIButton() was terminated to prevent an infinite loop. This might be some kind of bug... :D");
		}
	}

	protected void SimulationPause()
	{
		if (Singleton<PopsManager>.exists)
		{
			Singleton<PopsManager>.instance.ShortcutPressed("simulation_pause");
		}
		if (Singleton<SimulationManager>.exists)
		{
			// The toggle is read and written inside the queued action, not when the key is
			// pressed, so two presses queued together cancel out.
			Singleton<SimulationManager>.instance.AddAction(delegate
			{
				Singleton<SimulationManager>.instance.SimulationPaused = !Singleton<SimulationManager>.instance.SimulationPaused;
			});
		}
	}

	protected void SimulationSpeed1()
	{
		if (Singleton<PopsManager>.exists)
		{
			Singleton<PopsManager>.instance.ShortcutPressed("simulation_speed_1");
		}
		if (Singleton<SimulationManager>.exists)
		{
			// Speeds 1 to 3 are queued the same way; the three methods differ only in the number
			// and the reported shortcut name.
			Singleton<SimulationManager>.instance.AddAction(delegate
			{
				Singleton<SimulationManager>.instance.SelectedSimulationSpeed = 1;
			});
		}
	}

	protected void SimulationSpeed2()
	{
		if (Singleton<PopsManager>.exists)
		{
			Singleton<PopsManager>.instance.ShortcutPressed("simulation_speed_2");
		}
		if (Singleton<SimulationManager>.exists)
		{
			Singleton<SimulationManager>.instance.AddAction(delegate
			{
				Singleton<SimulationManager>.instance.SelectedSimulationSpeed = 2;
			});
		}
	}

	protected void SimulationSpeed3()
	{
		if (Singleton<PopsManager>.exists)
		{
			Singleton<PopsManager>.instance.ShortcutPressed("simulation_speed_3");
		}
		if (Singleton<SimulationManager>.exists)
		{
			Singleton<SimulationManager>.instance.AddAction(delegate
			{
				Singleton<SimulationManager>.instance.SelectedSimulationSpeed = 3;
			});
		}
	}

	protected void PressToolModeButton(int index)
	{
		// Looks in the panel's ToolMode child for a button whose zOrder equals index and clicks
		// the first one found.
		UIComponent uIComponent = currentlyVisibleOptionPanel;
		if (!(uIComponent != null))
		{
			return;
		}
		UIComponent uIComponent2 = uIComponent.Find<UIComponent>("ToolMode");
		if (uIComponent2 != null)
		{
			foreach (UIComponent component in uIComponent2.components)
			{
				if (component.zOrder != index)
				{
					continue;
				}
				UIButton uIButton = component as UIButton;
				if (uIButton != null)
				{
					uIButton.SimulateClick();
					return;
				}
			}
		}
		// Reached when there is no ToolMode child or no button with that zOrder: the zoning panel
		// maps the index to its own tool buttons, and any other panel maps it to brush sizes.
		if (uIComponent.name == "ZoningOptionPanel")
		{
			PressZoningToolButton(index);
		}
		else
		{
			PressBrushSizeButton(index);
		}
	}

	private void PressZoningToolButton(int index)
	{
		UIComponent uIComponent = currentlyVisibleOptionPanel;
		if (!(uIComponent != null))
		{
			return;
		}
		UIButton uIButton = null;
		// Index 0 to 3 maps to Fill, Marquee, BrushSmall and BrushLarge; any other index, or a
		// button missing from the panel, does nothing.
		switch (index)
		{
		case 0:
			uIButton = uIComponent.Find<UIButton>("Fill");
			break;
		case 1:
			uIButton = uIComponent.Find<UIButton>("Marquee");
			break;
		case 2:
			uIButton = uIComponent.Find<UIButton>("BrushSmall");
			break;
		case 3:
			uIButton = uIComponent.Find<UIButton>("BrushLarge");
			break;
		}
		if (uIButton != null)
		{
			uIButton.SimulateClick();
		}
	}

	private void PressBrushSizeButton(int index)
	{
		UIComponent uIComponent = currentlyVisibleOptionPanel;
		if (!(uIComponent != null))
		{
			return;
		}
		UIButton uIButton = null;
		// Index 0 to 2 maps to the small, medium and large brush; any other index does nothing.
		switch (index)
		{
		case 0:
			uIButton = uIComponent.Find<UIButton>("BrushSmall");
			break;
		case 1:
			uIButton = uIComponent.Find<UIButton>("BrushMedium");
			break;
		case 2:
			uIButton = uIComponent.Find<UIButton>("BrushLarge");
			break;
		}
		if (uIButton != null)
		{
			uIButton.SimulateClick();
		}
	}

	protected void PressSnappingMenuButton()
	{
		UIComponent uIComponent = currentlyVisibleOptionPanel;
		if (uIComponent != null)
		{
			// Clicks the SnappingToggle in the visible panel if that panel has one.
			UIComponent uIComponent2 = uIComponent.Find<UIComponent>("SnappingToggle");
			if (uIComponent2 != null)
			{
				uIComponent2.SimulateClick();
			}
		}
	}

	protected void PressElevationStepButton()
	{
		UIComponent uIComponent = currentlyVisibleOptionPanel;
		if (uIComponent != null)
		{
			// ElevationStep takes priority; BrushStrength is clicked only when the panel has no
			// ElevationStep.
			UIComponent uIComponent2 = uIComponent.Find<UIComponent>("ElevationStep");
			if (uIComponent2 != null)
			{
				uIComponent2.SimulateClick();
				return;
			}
			uIComponent2 = uIComponent.Find<UIComponent>("BrushStrength");
			if (uIComponent2 != null)
			{
				uIComponent2.SimulateClick();
			}
		}
	}

	private UIPanel optionsBar
	{
		get
		{
			// Looked up by name on first use and cached.
			if (m_optionsBar == null)
			{
				m_optionsBar = UIView.Find<UIPanel>("OptionsBar");
			}
			return m_optionsBar;
		}
	}

	private UIComponent currentlyVisibleOptionPanel
	{
		get
		{
			// The cached panel is kept while it is visible; once it is hidden or absent, the first
			// visible child of the options bar, if there is one, replaces it.
			if (m_currentlyVisibleOptionPanel == null || !m_currentlyVisibleOptionPanel.isVisible)
			{
				foreach (UIComponent component in optionsBar.components)
				{
					if (component.isVisible)
					{
						m_currentlyVisibleOptionPanel = component;
						break;
					}
				}
			}
			return m_currentlyVisibleOptionPanel;
		}
	}
}
