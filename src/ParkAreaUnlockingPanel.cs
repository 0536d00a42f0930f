/*
 * Shows a modal notice when an unlocked milestone's name marks it as a park, industry, airport or
 * stock exchange milestone, unless the player opted out for that kind or a built-in UnlockAll
 * plugin is enabled. OnEnable subscribes OnMilestoneUnlocked to the unlock manager. That handler
 * picks a PanelType, fills the list of buildings and props the milestone unlocks, points the park
 * button at a matching district park, then fades the panel in while pausing the simulation.
 * m_panelType is the shared state that later decides which hide-notification option the checkbox
 * writes and which info panel the park button opens.
 */
using ColossalFramework;
using ColossalFramework.Globalization;
using ColossalFramework.Plugins;
using ColossalFramework.UI;
using System.Collections.Generic;
using UnityEngine;


public class ParkAreaUnlockingPanel : ToolsModifierControl
{
	/// <summary>
	/// Fade duration used by both Show and Hide for the opacity animation between 0 and 1.
	/// </summary>
	public float m_ShowHideTime = 0.15f;

	private UILabel m_levelBonusLabel;

	private UITemplateList<UIComponent> m_UnlockedItems;

	private UIButton m_ParkButton;

	private UILabel m_ParkLabel;

	private UICheckBox m_DontShowAgain;

	/// <summary>
	/// Substrings matched with Contains against milestone names, so any hit marks the milestone as
	/// a park-area one. GetParkType maps name prefixes to park types separately, so a new entry
	/// here needs a matching prefix there too.
	/// </summary>
	private readonly string[] kParkAreaKeyWords = new string[]
	{
		"Amusement Park Requirements", //Amusement Park milestones
        "City Park Requirements", //City Park milestones
        "Zoo Requirements", //Zoo milestones
        "Nature Reserve Requirements", //Nature Reserve milestones
    };

	private readonly string[] kIndustryAreaKeyWords = new string[]
	{
		"Ore Requirements", //Ore milestones
        "Forestry Requirements", //Forestry milestones
        "Farming Requirements", //Farming milestones
        "Oil Requirements", // Oil milestones
    };

	/// <summary>
	/// Kind of milestone currently shown. It is set in OnMilestoneUnlocked before the refresh
	/// calls, and read later by the checkbox and park button handlers.
	/// </summary>
	private ParkAreaUnlockingPanel.PanelType m_panelType;

	private UISprite m_parkTitleImage;

	private UISprite m_industryTitleImage;

	private UISprite m_airportTitleImage;

	private UILabel m_dontNotifyLabel;

	/// <summary>
	/// Recomputed in each OnEnable; while true, OnMilestoneUnlocked ignores every milestone.
	/// </summary>
	private bool m_unlockAllIsEnabled = false;

    private OptionsGameplayPanel m_OptionsGameplayPanel;

    /// <summary>
    /// Looked up once from the options panel in the UI library and cached, so the hide flags read
    /// and written here are the gameplay options' own settings.
    /// </summary>
    private OptionsGameplayPanel optionsGameplayPanel
    {
        get
        {
            if (m_OptionsGameplayPanel == null)
            {
                OptionsMainPanel optionsMainPanel = UIView.library.Get<OptionsMainPanel>("OptionsPanel");
                m_OptionsGameplayPanel = optionsMainPanel.GetComponentInChildren<OptionsGameplayPanel>();
            }
            return m_OptionsGameplayPanel;
        }
    }


    private void Awake() //finds the right objects
    {
        this.m_levelBonusLabel = base.Find<UILabel>("LevelBonusLabel");
		this.m_UnlockedItems = new UITemplateList<UIComponent>(base.Find<UIScrollablePanel>("UnlockedItemsContainer"), "UnlockedParkAreaItemTemplate");
		this.m_ParkButton = base.Find<UIButton>("ParkButton");
		this.m_ParkButton.eventClick += new MouseEventHandler(this.OnParkButtonClicked);
		this.m_ParkLabel = base.Find<UILabel>("ParkButtonLabel");
		this.m_DontShowAgain = base.Find<UICheckBox>("StopBotheringMe");
		this.m_DontShowAgain.eventCheckChanged += new PropertyChangedEventHandler<bool>(this.OnCheckChanged);
		this.m_parkTitleImage = base.Find<UISprite>("ImageParklife");
		this.m_industryTitleImage = base.Find<UISprite>("ImageIndustry");
        this.m_airportTitleImage = base.Find<UISprite>("ImageAirport");
        this.m_dontNotifyLabel = base.Find<UILabel>("DontNotifyLabel");
    }

    /// <summary>
    /// Because m_panelType is read when the checkbox changes, a toggle applies to whatever kind of
    /// milestone the panel last showed; None writes nothing.
    /// </summary>
    private void OnCheckChanged(UIComponent component, bool value) //stores whether notifications of the current panel type are hidden
    {
        switch (this.m_panelType)
        {
            case ParkAreaUnlockingPanel.PanelType.Park:
                optionsGameplayPanel.hideParkAreaUnlockingNotifications = value;
                break;
            case ParkAreaUnlockingPanel.PanelType.Industry:
                optionsGameplayPanel.hideIndustryAreaUnlockingNotifications = value;
                break;
            case ParkAreaUnlockingPanel.PanelType.Airport:
                optionsGameplayPanel.hideAirportAreaUnlockingNotifications = value;
                break;
            case ParkAreaUnlockingPanel.PanelType.StockExchange:
                optionsGameplayPanel.hideStockExchangeUnlockingNotifications = value;
                break;
        }
    }

    private void OnParkButtonClicked(UIComponent component, UIMouseEventParameter eventParam) //opens the world info panel for the park
    {
        // objectUserData is set to a byte park index in RefreshUnlockingPark; the button is never
        // given a value for stock exchange milestones, so a click before any park was found has
        // no park to open.
        if (!(component.objectUserData is byte))
        {
            return;
        }
        byte b = (byte)component.objectUserData;
        InstanceID empty = InstanceID.Empty;
        empty.Park = b;
        // The byte index addresses the park buffer directly, and the park's name location anchors
        // the info panel. StockExchange and None fall through the switch, so nothing opens for
        // them.
        Vector3 nameLocation = DistrictManager.instance.m_parks.m_buffer[(int)b].m_nameLocation;
        switch (this.m_panelType)
        {
            case ParkAreaUnlockingPanel.PanelType.Park:
                WorldInfoPanel.Show<ParkWorldInfoPanel>(nameLocation, empty);
                break;
            case ParkAreaUnlockingPanel.PanelType.Industry:
                WorldInfoPanel.Show<IndustryWorldInfoPanel>(nameLocation, empty);
                break;
            case ParkAreaUnlockingPanel.PanelType.Airport:
                WorldInfoPanel.Show<AirportWorldInfoPanel>(nameLocation, empty);
                break;
        }
    }

    private void OnEnable() //subscribe to milestone unlocking
    {
        if (UnlockManager.exists)
        {
            UnlockManager.instance.EventMilestoneUnlocked += this.OnMilestoneUnlocked;
        }
        // Reset before scanning, so disabling the plugin takes effect the next time the panel is
        // enabled.
        this.m_unlockAllIsEnabled = false;
        foreach (PluginManager.PluginInfo pluginInfo in PluginManager.instance.GetPluginsInfo())
        {
            if (pluginInfo.isBuiltin && pluginInfo.isEnabled && pluginInfo.name == "UnlockAll") //check if unlockall is enabled
			{
                this.m_unlockAllIsEnabled = true;
            }
        }
    }

    private void OnDisable() //unsubscribe from milestone unlocking
    {
        if (UnlockManager.exists)
        {
            UnlockManager.instance.EventMilestoneUnlocked -= this.OnMilestoneUnlocked;
        }
    }

    public void OnMilestoneUnlocked(MilestoneInfo info) //what to do if a milestone that refers to a particular area is unlocked
    {
        if (this.m_unlockAllIsEnabled)
		{
            return;
        }
        // Checks run in a fixed order, and the first kind that both matches the name and is not
        // hidden wins. A milestone whose kind is hidden falls through to the later checks, and the
        // method returns without showing anything if none apply.
        if (!this.optionsGameplayPanel.hideParkAreaUnlockingNotifications && this.IsParkAreaMileStone(info.name))
        {
            this.m_panelType = ParkAreaUnlockingPanel.PanelType.Park;
            this.m_dontNotifyLabel.text = Locale.Get("PAUNLOCKINGPANEL_DONTSHOWAGAIN");
        }
        else if (!this.optionsGameplayPanel.hideIndustryAreaUnlockingNotifications && this.IsIndustryAreaMileStone(info.name))
        {
            this.m_panelType = ParkAreaUnlockingPanel.PanelType.Industry;
            this.m_dontNotifyLabel.text = Locale.Get("PAUNLOCKINGPANEL_DONTSHOWAGAIN_INDUSTRY");
        }
        else if (!this.optionsGameplayPanel.hideAirportAreaUnlockingNotifications && this.IsAirportAreaMileStone(info.name))
        {
            this.m_panelType = ParkAreaUnlockingPanel.PanelType.Airport;
            this.m_dontNotifyLabel.text = Locale.Get("PAUNLOCKINGPANEL_DONTSHOWAGAIN_AIRPORT");
        }
        else if (!this.optionsGameplayPanel.hideStockExchangeUnlockingNotifications && this.IsStockExchangeMileStone(info.name))
        {
            this.m_panelType = ParkAreaUnlockingPanel.PanelType.StockExchange;
            this.m_dontNotifyLabel.text = Locale.Get("MODS_DONTSHOW");
        }
        else
        {
            return;
        }
        // For StockExchange all three title images end up hidden.
        this.m_parkTitleImage.isVisible = (this.m_panelType == ParkAreaUnlockingPanel.PanelType.Park);
        this.m_industryTitleImage.isVisible = (this.m_panelType == ParkAreaUnlockingPanel.PanelType.Industry);
        this.m_airportTitleImage.isVisible = (this.m_panelType == ParkAreaUnlockingPanel.PanelType.Airport);
        // Both refreshes run after m_panelType is set because RefreshUnlockingPark branches on it.
        this.RefreshUnlockedItems(info);
        this.RefreshUnlockingPark(info);
        this.Show();
    }

    /// <summary>
    /// For area milestones, derives the park type and level from the milestone name and scans park
    /// slots 1 to 127 for an in-use park of that type and level; the button then carries that
    /// park's index. If several parks match, the last one scanned wins. If none match, the button
    /// and label keep their earlier contents.
    /// </summary>
    private void RefreshUnlockingPark(MilestoneInfo currentMilestone)
	{
		if (this.m_panelType != ParkAreaUnlockingPanel.PanelType.StockExchange)
		{
			DistrictPark.ParkType parkType = this.GetParkType(currentMilestone.m_name);
			DistrictPark.ParkLevel parkLevel = this.GetParkLevel(currentMilestone.m_name);
			for (int i = 1; i < 128; i++)
			{
				// Slots whose flags are None are skipped as unused.
				if (DistrictManager.instance.m_parks.m_buffer[i].m_flags != DistrictPark.Flags.None)
				{
					if (DistrictManager.instance.m_parks.m_buffer[i].m_parkLevel == parkLevel)
					{
						if (DistrictManager.instance.m_parks.m_buffer[i].m_parkType == parkType)
						{
							this.m_ParkButton.objectUserData = (byte)i;
							this.m_ParkButton.text = DistrictManager.instance.GetParkName(i) + " ";
							this.m_ParkLabel.text = StringUtils.SafeFormat(Locale.Get("PAUNLOCKINGPANEL_PARKBUTTONLABEL"), ((byte)parkLevel).ToString());
							int num;
							int num2;
							DistrictManager.instance.m_parks.m_buffer[i].GetProductionFactors(out num, out num2);
							// Bonus text appears only for industry areas above level 1.
							bool	isVisible = this.m_panelType == ParkAreaUnlockingPanel.PanelType.Industry && parkLevel != DistrictPark.ParkLevel.Level1;
							this.m_levelBonusLabel.isVisible = isVisible;
							if (isVisible)
							{
								// Factors are percentages around 100. An efficiency factor of 115
								// gives -(100-115) = 15, formatted "+15", and 100 gives 0, which
								// the first format section shows as "+0". A pollution factor of 80
								// gives -20.
								string unlockingPanel_EFFICIENCY = StringUtils.SafeFormat(Locale.Get("INDUSTRYPANEL_EFFICIENCY"), (-(100 - num)).ToString("+0;-#"));
								string unlockingPanel_POLLUTION = StringUtils.SafeFormat(Locale.Get("INDUSTRYPANEL_POLLUTION"), -(100 - num2));
								this.m_levelBonusLabel.text = StringUtils.SafeFormat(Locale.Get("INDUSTRYUNLOCKINGPANEL_AREABONUSES"), new object[]
								{
									unlockingPanel_EFFICIENCY,
									unlockingPanel_POLLUTION
								});
							}
						}
					}
				}
			}
		}
		else
		{
			this.m_levelBonusLabel.isVisible = false;
			this.m_ParkButton.text = " ";
			// The level shown is the milestone name's last character, so "SE Localized Level 3"
			// shows "3"; the park button's user data is left unchanged.
			string text = currentMilestone.name;
			string text2 = text[text.Length - 1].ToString();
			this.m_ParkLabel.text = StringUtils.SafeFormat(Locale.Get("PAUNLOCKINGPANEL_SELEVELUP"), text2);
		}
	}

	/// <summary>
	/// Reads only the last character: "Zoo Requirements 3" gives level 3, and a non-digit ending
	/// gives ParkLevel.None.
	/// </summary>
	private DistrictPark.ParkLevel GetParkLevel(string milestoneName)
	{
		char c = milestoneName[milestoneName.Length - 1];
		int num = -1;
		if (int.TryParse(c.ToString(), out num))
		{
			return (DistrictPark.ParkLevel)((byte)num);
		}
		return DistrictPark.ParkLevel.None;
	}

	/// <summary>
	/// Prefixes are tested in this order, with airport names found by substring instead; an unknown
	/// name gives ParkType.None.
	/// </summary>
	private DistrictPark.ParkType GetParkType(string milestoneName)
	{
		if (milestoneName.StartsWith("City Park"))
		{
			return DistrictPark.ParkType.Generic;
		}
		if (milestoneName.StartsWith("Nature Reserve"))
		{
			return DistrictPark.ParkType.NatureReserve;
		}
		if (milestoneName.StartsWith("Amusement Park"))
		{
			return DistrictPark.ParkType.AmusementPark;
		}
		if (milestoneName.StartsWith("Zoo"))
		{
			return DistrictPark.ParkType.Zoo;
		}
		if (milestoneName.StartsWith("Farming"))
		{
			return DistrictPark.ParkType.Farming;
		}
		if (milestoneName.StartsWith("Forestry"))
		{
			return DistrictPark.ParkType.Forestry;
		}
		if (milestoneName.StartsWith("Ore"))
		{
			return DistrictPark.ParkType.Ore;
		}
		if (milestoneName.StartsWith("Oil"))
		{
			return DistrictPark.ParkType.Oil;
		}
        if (this.IsAirportAreaMileStone(milestoneName))
        {
            return DistrictPark.ParkType.Airport;
        }
		return DistrictPark.ParkType.None;
	}

	/// <summary>
	/// Treats a building's unlock milestone as the current one when it is the same object, or when
	/// it is a hidden combined milestone whose single required milestone is the current one. Any
	/// other combined milestone, or one requiring zero or several, does not count.
	/// </summary>
	private bool IsSameMilestone(MilestoneInfo unlockMilestone, MilestoneInfo currentMilestone)
	{
		if (unlockMilestone == currentMilestone)
		{
			return true;
		}
		CombinedMilestone combinedMilestone = unlockMilestone as CombinedMilestone;
		if (combinedMilestone == null)
		{
			return false;
		}
		if (!combinedMilestone.m_hidden)
		{
			return false;
		}
		if (combinedMilestone.m_requirePassed == null || combinedMilestone.m_requirePassed.Length != 1)
		{
			return false;
		}
		MilestoneInfo x = combinedMilestone.m_requirePassed[0];
		return x == currentMilestone;
	}

	/// <summary>
	/// Gathers manually placed buildings (through IsSameMilestone) and props whose unlock milestone
	/// is exactly the current one. It sizes the template list to that count, then fills each item's
	/// thumbnail and localized title in the same order.
	/// </summary>
	private void RefreshUnlockedItems(MilestoneInfo currentMilestone)
	{
		List<PrefabInfo> list = new List<PrefabInfo>();
		int num = PrefabCollection<BuildingInfo>.LoadedCount();
		for (uint num2 = 0u; num2 < (uint)num; num2 += 1u)
		{
			BuildingInfo loaded = PrefabCollection<BuildingInfo>.GetLoaded(num2);
			if (loaded != null && loaded.m_placementStyle == ItemClass.Placement.Manual)
			{
				MilestoneInfo unlockMilestone = loaded.GetUnlockMilestone();
				if (this.IsSameMilestone(unlockMilestone, currentMilestone))
				{
					list.Add(loaded);
				}
			}
		}
		int num3 = PrefabCollection<PropInfo>.LoadedCount();
		for (uint num4 = 0u; num4 < (uint)num3; num4 += 1u)
		{
			PropInfo loaded2 = PrefabCollection<PropInfo>.GetLoaded(num4);
			if (loaded2 != null)
			{
				MilestoneInfo unlockMilestone2 = loaded2.GetUnlockMilestone();
				if (unlockMilestone2 == currentMilestone)
				{
					list.Add(loaded2);
				}
			}
		}
		this.m_UnlockedItems.SetItemCount(list.Count);
		int i = 0;
		foreach (PrefabInfo current in list)
		{
			string text = current.m_Thumbnail;
			UITextureAtlas uITextureAtlas = current.m_Atlas;
			UISprite uISprite = this.m_UnlockedItems.items[i].Find<UISprite>("Thumbnail");
			// The item's atlas is replaced only when the prefab's atlas holds its thumbnail;
			// otherwise the sprite keeps the atlas it already had.
			if (uITextureAtlas != null)
			{
				if (uITextureAtlas[text] != null)
				{
					if (!string.IsNullOrEmpty(text))
					{
						uISprite.atlas = uITextureAtlas;
					}
				}
			}
			// Empty names are checked first so the atlas lookup never sees them. Missing sprites
			// fall back to the default building thumbnail, looked up in whatever atlas the sprite
			// now has.
			if (string.IsNullOrEmpty(text) || uISprite.atlas[text] == null)
			{
				text = "ThumbnailBuildingDefault";
			}
			uISprite.spriteName = text;
			this.m_UnlockedItems.items[i].Find<UILabel>("Name").text = current.GetLocalizedTitle();
			i++;
		}
	}

	private bool IsParkAreaMileStone(string name)
	{
		for (int i = 0; i < kParkAreaKeyWords.Length; i++)
		{
			if (name.Contains(kParkAreaKeyWords[i]))
			{
				return true;
			}
		}
		return false;
	}

	private bool IsIndustryAreaMileStone(string name)
	{
		for (int i = 0; i < kIndustryAreaKeyWords.Length; i++)
		{
			if (name.Contains(kIndustryAreaKeyWords[i]))
			{
				return true;
			}
		}
		return false;
	}

	private bool IsAirportAreaMileStone(string name)
	{
		return name.Contains("Airport Requirements");
	}

	private bool IsStockExchangeMileStone(string milestoneName)
	{
		return milestoneName.StartsWith("SE Localized Level");
	}

    /// <summary>
    /// The condition is false only when the panel is visible at full opacity, so a fading or hidden
    /// panel is shown again. Pausing is queued with AddAction for the simulation side, the checkbox
    /// is cleared, and the panel is centered, focused and faded from 0 to 1.
    /// </summary>
    private void Show()
    {
        if ((this.component.opacity != 1f && this.component.isVisible) || !this.component.isVisible)
        {
            if (SimulationManager.exists)
            {
                SimulationManager.instance.AddAction(delegate
                {
                    SimulationManager.instance.ForcedSimulationPaused = true;
                });
            }
            m_DontShowAgain.isChecked = false;
            this.component.CenterToParent();
            this.component.Show();
            this.component.Focus();
            ValueAnimator.Animate("ParkAreaUnlockingPanel", delegate (float val)
            {
                this.component.opacity = val;
            }, new AnimatedFloat(0f, 1f, this.m_ShowHideTime));
        }
    }

    /// <summary>
    /// Undoes Show: it queues unpausing, fades opacity from 1 to 0, and hides the component only in
    /// the animation's completion callback.
    /// </summary>
    public void Hide()
	{
        if (this.component.isVisible)
        {
            if (SimulationManager.exists)
            {
                SimulationManager.instance.AddAction(delegate
                {
                    SimulationManager.instance.ForcedSimulationPaused = false;
                });
            }
		    ValueAnimator.Animate("ParkAreaUnlockingPanel", delegate(float val)
		    {
			    this.component.opacity = val;
		    }, new AnimatedFloat(1f, 0f, this.m_ShowHideTime), delegate
		    {
			    this.component.Hide();
		    });
        }
	}

	/// <summary>
	/// None is the starting value; StockExchange has no title image and no park target.
	/// </summary>
	private enum PanelType
	{
		None,
		Park,
		Industry,
		Airport,
		StockExchange
	}
}
