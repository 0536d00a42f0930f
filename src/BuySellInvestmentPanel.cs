/*
 * Runs one modal dialog for buying or selling shares of a single investment. The chosen share
 * count lives in a slider, and its value is mirrored in m_sliderValue. ShowPanel sets the mode
 * first, then SetInvestment reads the investment from EconomyManager's buffer, sizes the slider
 * and picks a starting count. While visible, Update refreshes the price graph and price labels
 * every frame. Confirming runs BuyShares or SellShares with the slider count, updates the
 * owned-investment list on EconomyPanel, plays a sound and hides the panel.
 */
using ColossalFramework;
using ColossalFramework.Globalization;
using ColossalFramework.UI;
using System;
using UnityEngine;

public class BuySellInvestmentPanel : UICustomControl
{
    public enum Mode
    {
        Buy,
        Sell
    }

    private UILabel m_labelOriginalValue;

    private UILabel m_labelSellValue;

    private UILabel m_labelGainLossText;

    private UILabel m_labelGainLoss;

    private UIPanel m_panelSellStats;

    private UIPanel m_panelBuyStats;

    private UIPanel m_verticalLayoutPanel;

    private UIButton m_button;

    private UILabel m_labelTooExpensive;

    private UILabel m_labelPrice;

    private UILabel m_labelShareSliderNumber;

    private UISlider m_slider;

    private UILabel m_labelShareAmount;

    private UILabel m_labelCurrentShareValueNumber;

    private UILabel m_labelUnit;

    private UILabel m_labelDescriptionText;

    private UISprite m_investmentSprite;

    private UILabel m_title;

    private UIGraph m_graph;

    /// <summary>
    /// Reused buffer that FillGraphValues writes the price history into before each redraw; sized
    /// to at least 100 entries.
    /// </summary>
    private float[] m_values;

    /// <summary>
    /// Index into EconomyManager's investment buffer; every price, count and graph lookup uses it.
    /// HidePanel resets it to 0.
    /// </summary>
    private byte m_investmentID;

    /// <summary>
    /// Whole-share count read back from the slider in SetSliderValue; price and the buy or sell
    /// calls use this value.
    /// </summary>
    private uint m_sliderValue;

    public Color m_positiveColor;

    public Color m_negativeColor;

    public Color m_neutralColor;

    public AudioClip m_openingSound;

    public AudioClip m_buyingSound;

    public AudioClip m_sellingSoundGood;

    public AudioClip m_sellingSoundBad;

    /// <summary>
    /// Set by UpdatePriceSelling and read when selling to choose between the good and bad selling
    /// sounds.
    /// </summary>
    private bool m_sellingAtLoss;

    private Mode m_mode = Mode.Buy;

    public static BuySellInvestmentPanel instance
    {
        get
        {
            return UIView.library.Get<BuySellInvestmentPanel>(typeof(BuySellInvestmentPanel).Name);
        }
    }

    public byte currentInvestment
    {
        get
        {
            return m_investmentID;
        }
    }

    public Mode mode
    {
        get
        {
            return m_mode;
        }
    }

    public bool isVisible
    {
        get
        {
            return base.component.isVisible;
        }
    }

    private void Awake()
    {
        m_labelOriginalValue = Find<UILabel>("LabelOriginalValue");
        m_labelSellValue = Find<UILabel>("LabelSellValue");
        m_labelGainLossText = Find<UILabel>("LabelGainLossText");
        m_labelGainLoss = Find<UILabel>("LabelGainLossValue");
        m_panelSellStats = Find<UIPanel>("PanelSellStats");
        m_panelBuyStats = Find<UIPanel>("PanelBuyStats");
        m_verticalLayoutPanel = Find<UIPanel>("VerticalLayoutPanel");
        m_button = Find<UIButton>("Button");
        m_labelTooExpensive = Find<UILabel>("LabelTooExpensive");
        m_labelPrice = Find<UILabel>("LabelPriceValue");
        m_labelShareSliderNumber = Find<UILabel>("LabelShareSliderNumber");
        m_slider = Find<UISlider>("SliderShareCount");
        m_labelShareAmount = Find<UILabel>("LabelShareAmount");
        m_labelCurrentShareValueNumber = Find<UILabel>("LabelCurrentShareValueNumber");
        m_labelUnit = Find<UILabel>("LabelUnit");
        m_labelDescriptionText = Find<UILabel>("LabelDescriptionText");
        m_investmentSprite = Find<UISprite>("InvestmentSprite");
        m_title = Find<UILabel>("Title");
        m_graph = Find<UIGraph>("Graph");
        // Allocated once here and passed to UIGraph on every refresh, so no new array is created
        // per frame.
        m_values = new float[Mathf.Max(Investment.kPastValueCount, 100)];
        m_slider.eventValueChanged += OnSliderValueChanged;
    }

    private void OnSliderValueChanged(UIComponent component, float value)
    {
        SetSliderValue((uint)Mathf.RoundToInt(value));
    }

    private void SetSliderValue(uint value)
    {
        // The handler is detached while the value is assigned, so setting it here does not fire
        // OnSliderValueChanged and call back into this method.
        m_slider.eventValueChanged -= OnSliderValueChanged;
        m_slider.value = value;
        // With at most one share to choose there is nothing to slide, so the slider is disabled
        // but still shows the value.
        m_slider.isEnabled = (m_slider.maxValue > 1f);
        m_slider.eventValueChanged += OnSliderValueChanged;
        // Reads back the slider's value rather than the argument, so the stored count and its
        // label match what the slider holds.
        m_sliderValue = (uint)m_slider.value;
        m_labelShareSliderNumber.text = m_sliderValue.ToString();
    }

    private int price
    {
        get
        {
            // Recomputed on every read from the current m_sliderValue; UpdatePriceBuying and
            // UpdatePriceSelling call it once per frame.
            return EconomyManager.instance.m_investments.m_buffer[(int)m_investmentID].Info.m_investmentAI.CalculatePrice(ref EconomyManager.instance.m_investments.m_buffer[(int)m_investmentID], m_sliderValue);
        }
    }

    public static BuySellInvestmentPanel ShowPanel(byte investmentID, Mode mode)
    {
        BuySellInvestmentPanel buySellInvestmentPanel = UIView.library.ShowModal<BuySellInvestmentPanel>(typeof(BuySellInvestmentPanel).Name);
        // The mode must be set before SetInvestment, because SetInvestment and
        // GetMaximumShareCount both branch on it.
        buySellInvestmentPanel.m_mode = mode;
        buySellInvestmentPanel.SetInvestment(investmentID);
        // Layout is fitted only after SetInvestment has shown one stats panel and hidden the
        // other, so the dialog's height matches the content that is shown.
        buySellInvestmentPanel.m_verticalLayoutPanel.FitChildrenVertically();
        buySellInvestmentPanel.component.FitChildrenVertically();
        buySellInvestmentPanel.component.CenterToParent();
        Singleton<AudioManager>.instance.PlaySound(buySellInvestmentPanel.m_openingSound, 1f);
        return buySellInvestmentPanel;
    }

    public static void HidePanel()
    {
        BuySellInvestmentPanel buySellInvestmentPanel = UIView.library.Hide<BuySellInvestmentPanel>(typeof(BuySellInvestmentPanel).Name);
        buySellInvestmentPanel.m_investmentID = 0;
    }

    private void SetInvestment(byte investmentID)
    {
        m_investmentID = investmentID;
        InvestmentInfo info = EconomyManager.instance.m_investments.m_buffer[(int)investmentID].Info;
        m_labelDescriptionText.text = info.m_investmentAI.GetLocalizedDescription();
        EconomyManager.instance.m_investments.m_buffer[(int)investmentID].Info.m_investmentAI.SetSpriteName(m_investmentSprite);
        m_labelUnit.text = info.m_investmentAI.GetLocalizedUnit().ToLower();
        m_labelShareAmount.text = LocaleFormatter.FormatGeneric("BUYINVESTMENT_SHAREAMOUNT", info.m_investmentAI.GetLocalizedUnit());
        uint maximumShareCount = GetMaximumShareCount();
        // The minimum is raised to 1 only when more than one share is available, so a count of 0
        // or 1 stays within the range.
        m_slider.minValue = (maximumShareCount <= 1) ? 0 : 1;
        m_slider.maxValue = maximumShareCount;
        if (m_mode == Mode.Buy)
        {
            m_title.text = LocaleFormatter.FormatGeneric("BUYINVESTMENT_TITLE", info.m_investmentAI.GetLocalizedName());
            if (EconomyManager.instance.m_investments.m_buffer[(int)investmentID].value > 0f)
            {
                // Starts at the number of whole shares the player's money covers at the current
                // value. For example, 1000 money at a value of 250 gives 4.
                SetSliderValue((uint)Mathf.FloorToInt(EconomyManager.playerMoney / EconomyManager.instance.m_investments.m_buffer[(int)investmentID].value));
            }
            else
            {
                // With no positive value to divide by, the slider starts at half the maximum,
                // rounded down.
                SetSliderValue((uint)m_slider.maxValue / 2);
            }
            m_button.localeID = "INVESTMENTS_BUY";
            m_panelBuyStats.isVisible = true;
            m_panelSellStats.isVisible = false;
        }
        else if (m_mode == Mode.Sell)
        {
            m_title.text = LocaleFormatter.FormatGeneric("SELLINVESTMENT_TITLE", info.m_investmentAI.GetLocalizedName());
            // Selling starts with every owned share selected.
            SetSliderValue((uint)m_slider.maxValue);
            m_button.localeID = "INVESTMENTS_SELL";
            m_panelBuyStats.isVisible = false;
            m_panelSellStats.isVisible = true;
        }
        // Fills the labels and graph at once, without waiting for the next Update.
        UpdateBindings();
    }

    /// <summary>
    /// Buy mode uses the count still available for buying, Sell mode the count owned. The result is
    /// the slider's range and the cap used by the plus button.
    /// </summary>
    private uint GetMaximumShareCount()
    {
        if (m_mode == Mode.Buy)
        {
            return EconomyManager.instance.m_investments.m_buffer[(int)m_investmentID].Info.m_investmentAI.AvailableForBuyingCount(ref EconomyManager.instance.m_investments.m_buffer[(int)m_investmentID]);
        }
        if (m_mode == Mode.Sell)
        {
            return EconomyManager.instance.m_investments.m_buffer[(int)m_investmentID].Info.m_investmentAI.OwnedCount(ref EconomyManager.instance.m_investments.m_buffer[(int)m_investmentID]);
        }
        return 0;
    }

    private void Update()
    {
        if (base.component.isVisible)
        {
            UpdateBindings();
        }
    }

    private void UpdateBindings()
    {
        // The current value label, the graph and the price figures are refreshed together, so all
        // of them reflect the same investment state.
        m_labelCurrentShareValueNumber.text = EconomyManager.instance.m_investments.m_buffer[(int)m_investmentID].Info.m_investmentAI.GetFormattedCurrentValue(ref EconomyManager.instance.m_investments.m_buffer[(int)m_investmentID]);
        m_graph.Clear();
        EconomyManager.instance.m_investments.m_buffer[(int)m_investmentID].FillGraphValues(m_values);
        m_graph.AddCurve("Price", "GRAPH_VALUE", m_values, 3f, Color.yellow);
        UpdatePriceNumbers();
    }

    private void UpdatePriceNumbers()
    {
        if (m_mode == Mode.Buy)
        {
            UpdatePriceBuying();
        }
        else if (m_mode == Mode.Sell)
        {
            UpdatePriceSelling();
        }
    }

    private void UpdatePriceSelling()
    {
        // The original cost of the selected shares is the amount the player spent, scaled by the
        // selected fraction. For example, 1000 spent with 3 of 4 shares selected gives 750.
        int num = Mathf.RoundToInt(EconomyManager.instance.m_investments.m_buffer[(int)m_investmentID].m_playerSpentMoney * (m_slider.value / m_slider.maxValue));
        m_labelOriginalValue.text = num.ToString(Settings.moneyFormatNoCents, LocaleManager.cultureInfo);
        int num2 = price;
        m_labelSellValue.text = num2.ToString(Settings.moneyFormatNoCents, LocaleManager.cultureInfo);
        // A positive result is a gain and a negative one a loss. For example, 700 sell value minus
        // 750 cost is -50, shown in the negative color.
        int num3 = num2 - num;
        if (num3 >= 0)
        {
            m_labelGainLossText.localeID = "INVESTMENTS_GAIN";
            m_labelGainLoss.text = num3.ToString(Settings.moneyFormatNoCents, LocaleManager.cultureInfo);
            // An exact break-even of 0 uses the neutral color; any gain uses the positive color.
            m_labelGainLoss.textColor = ((num3 == 0) ? ((Color32)m_neutralColor) : ((Color32)m_positiveColor));
            m_sellingAtLoss = false;
        }
        else
        {
            m_labelGainLossText.localeID = "INVESTMENTS_LOSS";
            m_labelGainLoss.text = num3.ToString(Settings.moneyFormatNoCents, LocaleManager.cultureInfo);
            m_labelGainLoss.textColor = (Color32)m_negativeColor;
            m_sellingAtLoss = true;
        }
        // Selling is always allowed, whether at a gain or a loss.
        m_button.isEnabled = true;
    }

    private void UpdatePriceBuying()
    {
        int num = price;
        m_labelPrice.text = num.ToString(Settings.moneyFormatNoCents, LocaleManager.cultureInfo);
        // Buying is enabled only when the price does not exceed the player's money; otherwise the
        // too-expensive label appears and the price turns the negative color.
        bool flag = num <= EconomyManager.playerMoney;
        m_button.isEnabled = flag;
        m_labelTooExpensive.isVisible = (!flag);
        m_labelPrice.textColor = ((Color32)((!flag) ? m_negativeColor : m_positiveColor));
    }

    public void OnButtonClicked()
    {
        if (m_mode == Mode.Buy)
        {
            int num = EconomyManager.instance.m_investments.m_buffer[(int)m_investmentID].Info.m_investmentAI.BuyShares(m_investmentID, ref EconomyManager.instance.m_investments.m_buffer[(int)m_investmentID], m_sliderValue);
            EconomyManager.instance.m_lastInvestmentBuy = SimulationManager.instance.m_currentGameTime;
            // BuyShares returns an amount that is added to the temporary investment spending
            // total.
            EconomyManager.instance.m_tempSpendOnInvestment += num;
            // Registers the investment with the economy panel's owned list after a purchase.
            UnityEngine.Object.FindObjectOfType<EconomyPanel>().AddOwnedInvestment(m_investmentID, ref EconomyManager.instance.m_investments.m_buffer[(int)m_investmentID]);
            Singleton<AudioManager>.instance.PlaySound(m_buyingSound, 1f);
        }
        else if (m_mode == Mode.Sell)
        {
            EconomyManager.instance.m_investments.m_buffer[(int)m_investmentID].Info.m_investmentAI.SellShares(m_investmentID, ref EconomyManager.instance.m_investments.m_buffer[(int)m_investmentID], m_sliderValue);
            EconomyManager.instance.m_lastInvestmentSell = SimulationManager.instance.m_currentGameTime;
            EconomyManager.instance.m_allIn = false;
            // The investment leaves the economy panel's owned list only when the sale leaves no
            // shares.
            if (EconomyManager.instance.m_investments.m_buffer[(int)m_investmentID].Info.m_investmentAI.OwnedCount(ref EconomyManager.instance.m_investments.m_buffer[(int)m_investmentID]) == 0)
            {
                UnityEngine.Object.FindObjectOfType<EconomyPanel>().RemoveOwnedInvestment(m_investmentID);
            }
            // Uses the loss flag from the last UpdatePriceSelling, which ran with the same slider
            // value.
            Singleton<AudioManager>.instance.PlaySound((!m_sellingAtLoss) ? m_sellingSoundGood : m_sellingSoundBad, 1f);
        }
        HidePanel();
    }

    public void OnPlusClicked()
    {
        // Caps the step at the current maximum share count. The ulong comparison avoids a float
        // comparison.
        SetSliderValue((uint)Math.Min((ulong)(m_slider.value + 1f), (ulong)GetMaximumShareCount()));
    }

    public void OnMinusClicked()
    {
        // Never steps below 1, even when the slider's minimum is 0.
        SetSliderValue((uint)Math.Max(m_slider.value - 1f, 1f));
    }

    public void OnClosed()
    {
        HidePanel();
    }

    protected virtual void OnEnterFocus(UIComponent comp, UIFocusEventParameter p)
    {
        // When the panel itself gains focus, focus moves to the buy or sell button.
        if (p.gotFocus == base.component)
        {
            m_button.Focus();
        }
    }

    protected virtual void OnVisibilityChanged(UIComponent comp, bool visible)
    {
        if (visible)
        {
            // Focusing the panel on show triggers OnEnterFocus, which passes focus on to the
            // button.
            base.component.Focus();
        }
    }

    protected virtual void OnKeyDown(UIComponent component, UIKeyEventParameter p)
    {
        // Keys already marked used are ignored. Escape cancels and Return confirms; each marks the
        // key as used so it does not reach other controls.
        if (!p.used)
        {
            if (p.keycode == KeyCode.Escape)
            {
                p.Use();
                OnClosed();
            }
            else if (p.keycode == KeyCode.Return)
            {
                p.Use();
                OnButtonClicked();
            }
        }
    }
}
