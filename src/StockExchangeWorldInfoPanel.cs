/*
 * Fills the stock exchange info panel from the selected building and its StockExchangeAI. It shows
 * upkeep, status, monthly gains, tax bonus and level. Below level 5 it shows progress toward the
 * next level; at level 5 it shows total investment gains instead. Update gates the investments
 * button on the Investments unlock and refreshes the visitor count every frame. The upgrade button
 * levels the building up and unlocks the next level's milestone; the investments button opens the
 * economy panel and closes this one.
 */
using ColossalFramework;
using ColossalFramework.Globalization;
using ColossalFramework.Plugins;
using ColossalFramework.UI;
using UnityEngine;

public class StockExchangeWorldInfoPanel : CustomServiceBuildingWorldInfoPanel
{
    #region Fields

    private UISprite m_spriteTooltip;
    private UILabel m_labelTotalGains;
    private UILabel m_labelTaxBonus;
    private UILabel m_labelStatus;
    private UILabel m_labelGainStat;
    private UIPanel m_panelMaxedOut;
    private UIPanel m_panelNotMaxedOut;
    private UIButton m_buttonUpgrade;
    private UIButton m_manageButton;
    private UIPanel m_panelUpgradeButton;
    private UILabel m_labelUpgradeCost;
    private UILabel m_labelLevelProgress;
    private UIProgressBar m_progressBarLevelProgress;
    private UILabel m_labelLevel;
    private UILabel m_Upkeep;
    private UILabel m_Visitors;

    #endregion

    #region Callbacks

    protected override void Start()
    {
        base.Start();

        m_spriteTooltip = base.Find<UISprite>("SpriteTooltip");
        m_labelTotalGains = base.Find<UILabel>("LabelTotalGains");
        m_labelTaxBonus = base.Find<UILabel>("LabelTaxBonus");
        m_labelStatus = base.Find<UILabel>("LabelStatus");
        m_labelGainStat = base.Find<UILabel>("LabelGainStat");
        m_panelMaxedOut = base.Find<UIPanel>("PanelMaxedOut");
        m_panelNotMaxedOut = base.Find<UIPanel>("PanelNotMaxedOut");
        m_buttonUpgrade = base.Find<UIButton>("ButtonUpgrade");
        m_manageButton = base.Find<UIButton>("ButtonInvestments");
        m_panelUpgradeButton = base.Find<UIPanel>("PanelUpgradeButton");
        m_labelUpgradeCost = base.Find<UILabel>("LabelUpgradeCost");
        m_labelLevelProgress = base.Find<UILabel>("LabelLevelProgress");
        m_progressBarLevelProgress = base.Find<UIProgressBar>("ProgressBarLevelProgress");
        m_labelLevel = base.Find<UILabel>("LabelLevel");
        m_Upkeep = base.Find<UILabel>("LabelUpkeep");
        m_Visitors = base.Find<UILabel>("LabelVisitors");
    }

    /// <summary>
    /// Runs every frame. The visitor figure shown is the building's m_customBuffer2 value.
    /// </summary>
    protected override void Update()
    {
        base.Update();

        if(ColossalFramework.Singleton<UnlockManager>.instance.Unlocked(UnlockManager.Feature.Investments))
        {
            this.m_manageButton.isEnabled = true;
            this.m_manageButton.tooltip = string.Empty;
        }
        else
        {
            this.m_manageButton.isEnabled = false;
            this.m_manageButton.tooltip = Locale.Get("INVESTMENTS_SE_NOT_OPERATING");
        }

        m_Visitors.text = LocaleFormatter.FormatGeneric("AIINFO_VISITORS", new object[] { ColossalFramework.Singleton<BuildingManager>.instance.m_buildings.m_buffer[m_InstanceID.Building].m_customBuffer2 });
    }

    /// <summary>
    /// The cast requires the building's AI to be a StockExchangeAI; any other AI type throws
    /// InvalidCastException. UpdateBindings and OnUpgradeButtonClicked keep the same requirement.
    /// </summary>
    protected override void OnSetTarget()
    {
        base.OnSetTarget();

        ushort buildingID = m_InstanceID.Building;
        BuildingManager instance = Singleton<BuildingManager>.instance;
        Building building = instance.m_buildings.m_buffer[buildingID];
        BuildingInfo info = building.Info;
        StockExchangeAI ai = (StockExchangeAI)info.m_buildingAI;

        m_spriteTooltip.atlas = info.m_InfoTooltipAtlas;
        m_spriteTooltip.spriteName = info.m_InfoTooltipThumbnail;
    }

    #endregion

    #region Binding

    protected override void UpdateBindings()
    {
        base.UpdateBindings();

        ushort buildingID = m_InstanceID.Building;
        BuildingManager instance = Singleton<BuildingManager>.instance;
        Building building = instance.m_buildings.m_buffer[buildingID];
        BuildingInfo info = building.Info;
        StockExchangeAI ai = (StockExchangeAI)info.m_buildingAI;
        int level = (int)ai.m_level;

        m_Upkeep.text = LocaleFormatter.FormatUpkeep(ai.GetResourceRate(buildingID, ref instance.m_buildings.m_buffer[buildingID], EconomyManager.Resource.Maintenance), false);
        m_labelStatus.text = ai.GetLocalizedStatus(buildingID, ref instance.m_buildings.m_buffer[m_InstanceID.Building]);
        m_labelGainStat.text = LocaleFormatter.FormatGeneric("SEPANEL_GAINSTHISMONTH", new object[] { EconomyManager.instance.m_finalMonthlyEarned.ToString(Settings.moneyFormatNoCents, LocaleManager.cultureInfo) });
        m_labelTaxBonus.text = LocaleFormatter.FormatGeneric("SEPANEL_TAXBONUS", new object[] { "+" + ai.m_taxBonus.ToString() + "%" });
        m_labelLevel.text = LocaleFormatter.FormatGeneric("SEPANEL_LEVEL", new object[] { level.ToString() });

        // Level 5 is treated as the top, swapping the progress panel for the totals panel.
        bool isMaxed = (level == 5);
        m_panelMaxedOut.isVisible = isMaxed;
        m_panelNotMaxedOut.isVisible = !isMaxed;

        // Example: 30,000 earned from investments against 50,000 needed fills the bar to 60% and
        // shows "30,000 / 50,000", with the upgrade panel hidden. Once earnings reach or pass the
        // target, the panel shows the cost for level + 1. For instance, at level 2 the text reads
        // level 3.
        if (!isMaxed)
        {
            int value = EconomyManager.instance.moneyEarnedFromInvestments;
            int maxValue = StockExchangeAI.GetMoneyNeededForNextLevel();

            m_progressBarLevelProgress.minValue = 0;
            m_progressBarLevelProgress.maxValue = maxValue;
            m_progressBarLevelProgress.value = value;
            m_labelLevelProgress.text = value.ToString(Settings.moneyFormatNoCents, LocaleManager.cultureInfo) + " / " + maxValue.ToString(Settings.moneyFormatNoCents, LocaleManager.cultureInfo);

            bool canLevelUp = (value >= maxValue);
            m_panelUpgradeButton.isVisible = canLevelUp;

            if (canLevelUp)
            {
                int cost = StockExchangeAI.GetUpgradeCostForNextLevel();
                m_labelUpgradeCost.text = LocaleFormatter.FormatGeneric("SEPANEL_UPGRADECOSTTEXT", new object[] { (level + 1).ToString(), cost.ToString(Settings.moneyFormatNoCents, LocaleManager.cultureInfo) });

                // The comparison is strict, so money exactly equal to the cost still disables the
                // button and shows the no-money tooltip.
                bool canAfford = (cost < EconomyManager.playerMoney);
                m_buttonUpgrade.isEnabled = canAfford;
                m_buttonUpgrade.tooltipLocaleID = canAfford ? string.Empty : "SEPANEL_UPGRADE_NOMONEY";
            }
        }
        else
        {
            m_labelTotalGains.text = LocaleFormatter.FormatGeneric("SEPANEL_TOTALINVESTMENTGAIN", new object[] { EconomyManager.instance.moneyEarnedFromInvestments.ToString(Settings.moneyFormatNoCents, LocaleManager.cultureInfo) });
        }
       
        m_spriteTooltip.atlas = info.m_InfoTooltipAtlas;
        m_spriteTooltip.spriteName = info.m_InfoTooltipThumbnail;
    }

    /// <summary>
    /// Opens this specific panel type at the given position for the given instance.
    /// </summary>
    protected override void ShowPanel(Vector3 worldPosition, InstanceID instanceID)
    {
        Show<StockExchangeWorldInfoPanel>(worldPosition, instanceID);
    }

    #endregion

    #region Buttons

    /// <summary>
    /// LevelUp is called directly, not queued. The next level's milestone is then read from the
    /// upgrade target's AI. If that AI is a PlayerBuildingAI with a milestone, the unlocking panel
    /// is notified right away and the unlock itself is queued on the simulation thread. A null
    /// milestone is only logged.
    /// </summary>
    public void OnUpgradeButtonClicked()
    {
        ushort buildingID = m_InstanceID.Building;
        BuildingManager instance = Singleton<BuildingManager>.instance;
        Building building = instance.m_buildings.m_buffer[buildingID];
        BuildingInfo info = building.Info;
        StockExchangeAI ai = (StockExchangeAI)info.m_buildingAI;

        ai.LevelUp(m_InstanceID.Building);

        PlayerBuildingAI nextLevelAI = ai.m_upgradeTarget.GetAI() as PlayerBuildingAI;

        if(nextLevelAI != null)
        {
            if(nextLevelAI.m_createPassMilestone == null)
            {
                UnityEngine.Debug.LogError("Create pass milestone is null.");
            }
            else
            {
                UIView.library.Get<ParkAreaUnlockingPanel>("ParkAreaUnlockingPanel").OnMilestoneUnlocked(nextLevelAI.m_createPassMilestone);
                Singleton<SimulationManager>.instance.AddAction(() => { nextLevelAI.m_createPassMilestone.Unlock(); });
            }
        }
    }

    /// <summary>
    /// Opens the economy panel at index 3, then closes every open panel of this type.
    /// </summary>
    public void OnInvestmentsButtonClicked()
    {
        ToolsModifierControl.mainToolbar.ShowEconomyPanel(3);
        WorldInfoPanel.Hide<StockExchangeWorldInfoPanel>();
    }

    #endregion
}
