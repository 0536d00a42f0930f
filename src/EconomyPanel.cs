/*
 * Drives the city economy panel: tabs for taxes, service budgets, loans and investments, plus
 * income and expense breakdowns with bar and pie charts. Awake finds the UI, builds every
 * IncomeExpensesPoll and chart through InitializeIncomeExpenses, and hides the panel; Start sizes
 * the tab strip and allocates the static arena lists; OnEnable rebuilds rows and subscribes to
 * unlock, loading, investment and locale events. Each frame, Update first retries Initialize until
 * loading is complete; while the panel is visible it polls all income and expense figures,
 * refreshes investments and, when the loans tab shows, the loan offers. Actions that change the
 * economy are queued on SimulationManager rather than applied directly.
 */
using System;
using ColossalFramework;
using ColossalFramework.Globalization;
using ColossalFramework.UI;
using UnityEngine;
using System.Collections;
using System.Globalization;
using System.Collections.Generic;
using ICities;

/// <summary>
/// The members Find, component, IsUnlocked, SetTool, CloseToolbar, advisorPanel and
/// closeToolbarButton are used here but not declared in this class; they come through
/// ToolsModifierControl. Every Find call resolves a child by name, so the names used below must
/// match the panel's UI hierarchy.
/// </summary>
public class EconomyPanel : ToolsModifierControl
{
    /// <summary>
    /// Fallback budget returned by GetBudget when no EconomyManager singleton exists, so budget
    /// sliders still get a value outside a loaded city.
    /// </summary>
    private static readonly int sDefaultBudget     = 50;
    /// <summary>
    /// Fallback tax rate returned by GetTaxRate when there is no EconomyManager.
    /// </summary>
    private static readonly int sDefaultTaxes      = 15;
    /// <summary>
    /// Template names passed to UITemplateManager when a container has fewer children than rows
    /// needed; existing children are reused instead of being created again.
    /// </summary>
    private static readonly string kBudgetItemTemplate = "BudgetItem";
    private static readonly string kTaxesItemTemplate  = "TaxesItem";

    /// <summary>
    /// Ordered enum tables for the budget and tax rows. The position of an entry in these arrays
    /// becomes the row index and zOrder, so reordering them moves rows and changes which rows get
    /// the alternate divider colour.
    /// </summary>
    private static readonly PositionData<ItemClass.Service>    [] kServices     = Utils.GetOrderedEnumData<ItemClass.Service>    ( "Budget" );
    private static readonly PositionData<ItemClass.SubService> [] kSubServices  = Utils.GetOrderedEnumData<ItemClass.SubService> ( "Budget" );
    private static readonly PositionData<ItemClass.Zone>       [] kZones        = Utils.GetOrderedEnumData<ItemClass.Zone>       ( "Taxes" );

    /// <summary>
    /// Tab indices compared against m_tabStrip.selectedIndex. They must match the order of the tab
    /// buttons in the strip, because selectedTab, RefreshPanel and the is…Open properties test the
    /// index only.
    /// </summary>
    public static readonly int kTaxesTab       = 0;
    public static readonly int kBudgetTab      = 1;
    public static readonly int kLoansTab       = 2;
    public static readonly int kInvestmentTab  = 3;

    /// <summary>
    /// Indexes into m_arenas; Count is the array length, so a new arena group must be added before
    /// Count.
    /// </summary>
    public enum ArenaIndex
    {
        NonVarsity      = 0, 
        TradeSchool     = 1, 
        LiberalArts     = 2, 
        University      = 3, 
        Count           = 4, 
    }

    private UIButton m_investmentsTabButton;
    /// <summary>
    /// Static so the nested IncomeExpensesPoll can read it when adding arena maintenance to
    /// Education, PlayerEducation and Monument expenses. Start allocates one list per ArenaIndex
    /// and SetupArenasData refills them each time the panel opens, so arena expenses reflect the
    /// buildings present at that moment.
    /// </summary>
    private static List<ushort>[] m_arenas;

    /// <summary>
    /// Sound clips; each is played only when m_EnableAudio is set and an AudioManager exists.
    /// </summary>
    public AudioClip m_SwooshInSound;
    public AudioClip m_SwooshOutSound;
    public AudioClip m_BudgetSliderSound;
    public AudioClip m_TaxesSliderSound;
    /// <summary>
    /// Becomes true only after Initialize runs with loading complete; until then Update calls
    /// Initialize every frame.
    /// </summary>
    private bool     m_Initialized;

    /// <summary>
    /// The tab container whose isEnabled Update ties to the Economy unlock.
    /// </summary>
    private UITabContainer    m_MainPanel;    
    private UITabstrip          m_tabStrip;
    private UIComponent         m_LoansTab;

    /// <summary>
    /// False from Awake and after a level pre-load or pre-unload, true after OnLevelLoaded, so
    /// slider and swoosh sounds stay off while no level is loaded.
    /// </summary>
    private bool                m_EnableAudio;
    /// <summary>
    /// Hover tooltip panels for the income totals; the detail polls bind their labels inside these
    /// panels, not inside the main panel.
    /// </summary>
    private UIComponent         m_IncomeTooltipIndustrial;
    private UIComponent         m_IncomeTooltipResidential;
    private UIComponent         m_IncomeTooltipOffice;
    private UIComponent         m_IncomeTooltipCommercialTotal;
    /// <summary>
    /// The industry-areas tab total label; InitializeIncomeExpenses picks its tooltip key from the
    /// owned DLC flags.
    /// </summary>
    private UIComponent         m_TotalOfIndustryAreasTab;
    private UIComponent         m_IncomeTooltipPublicTransport;
    /// <summary>
    /// Labels for policy and loan expense totals, written each frame from expensesPoliciesTotal and
    /// expensesLoansTotal.
    /// </summary>
    private UITextComponent     m_PoliciesExpenses;
    private UITextComponent     m_LoansExpenses;
    private UIButton            m_CloseButton;
    /// <summary>
    /// Screen position of the shared close-toolbar button, captured in Start and restored by Hide
    /// after Show moved the button to follow the panel's own close button.
    /// </summary>
    private Vector3             m_SavePosition;

    /// <summary>
    /// Tab buttons of the income and expenses strip; Start divides a fixed width evenly among them.
    /// </summary>
    public UIButton[]           m_incomeExpensesTabs = null;

    /// <summary>
    /// Each array holds polls that read one slice of income and expenses. budgetExpensesPolls holds
    /// no instances of its own: it reuses entries of basicExpensesPolls and
    /// publicTransportDetailExpensesPolls, so polling one array refreshes the strings the budget
    /// rows read.
    /// </summary>
    private IncomeExpensesPoll[] basicExpensesPolls = null;
    private IncomeExpensesPoll[] basicIncomePolls = null;
    private IncomeExpensesPoll[] residentialDetailIncomePolls = null;
    private IncomeExpensesPoll[] publicTransportDetailIncomePolls = null;
    private IncomeExpensesPoll[] publicTransportDetailExpensesPolls = null;
    private IncomeExpensesPoll[] commercialDetailIncomePolls = null;
    private IncomeExpensesPoll[] industrialDetailIncomePolls = null;
    private IncomeExpensesPoll[] officeDetailIncomePolls = null;
    private IncomeExpensesPoll[] budgetExpensesPolls = null;
    private IncomeExpensesPoll[] publicTransportTabPolls = null;
    private IncomeExpensesPoll[] industryAreasTabPolls = null;
    private IncomeExpensesPoll[] campusAreasTabPolls = null;
    
    /// <summary>
    /// Bar colours set on the component and handed to each BarChartBar when InitializePolls builds
    /// the charts; changing them later does not recolour existing bars.
    /// </summary>
    public Color32 m_lowDensityResidentialBarColor;
    public Color32 m_highDensityResidentialBarColor;
    public Color32 m_lowDensityResidentialBarColorEco;
    public Color32 m_highDensityResidentialBarColorEco;
    public Color32 m_lowDensityCommercialBarColor;
    public Color32 m_highDensityCommercialBarColor;
    public Color32 m_specializationsCommercialBarColor;
    public Color32 m_industrialBarColor;
    public Color32 m_officeBarColor;
    public Color32 m_tourismBarColor;
    public Color32 m_tourismBarSightseeingBusColor;
    public Color32 m_roadTollsBarColor;

    private BarChart         m_residentialBarChart;
    private BarChart         m_commercialBarChart;
    private BarChart         m_industrialBarChart;
    private BarChart         m_tourismBarChart;
    private BarChart         m_roadTollsBarChart;

    private IncomePercentagePieChart m_residentialIPC;
    private IncomePercentagePieChart m_commercialIPC;
    private IncomePercentagePieChart m_industrialIPC;
    private IncomePercentagePieChart m_pubTransIncomeIPC;
    private IncomePercentagePieChart m_pubTransExpensesIPC;
    private IncomePercentagePieChart m_tourismIncomeIPC;
    private IncomePercentagePieChart m_roadTollsIncomeIPC;
    private IncomePercentagePieChart m_industryAreasIncomeIPC;
    private IncomePercentagePieChart m_industryAreasExpensesIPC;
    private IncomePercentagePieChart m_campusAreasIncomeIPC;
    private IncomePercentagePieChart m_campusAreasExpensesIPC;

    /// <summary>
    /// Text colours for positive, negative and zero investment value changes and gains.
    /// </summary>
    public Color             m_positiveNumberColor;
    public Color             m_negativeNumberColor;
    public Color             m_neutralNumberColor;

    /// <summary>
    /// Alternating row background colours; AddEntry gives even rows the first and odd rows the
    /// second.
    /// </summary>
    public Color             m_BackDividerColor       = Color.white;
    public Color             m_BackDividerAltColor    = Color.white;

    public Color             m_TakenLoanColor         = Color.white;
    public Color             m_AvailableLoanColor     = Color.white;
    /// <summary>
    /// The slide animation starts or ends this many units below the parent's bottom edge and lasts
    /// m_ShowHideTime seconds.
    /// </summary>
    public float             m_SafeMargin             = 20.0f;
    public float             m_ShowHideTime           = 0.3f;

    public EasingType m_ShowEasingType = EasingType.CubicEaseOut;
    public EasingType m_HideEasingType = EasingType.CubicEaseOut;

    /// <summary>
    /// Template lists that create and hold the investment rows; created on first use and cleared on
    /// each rebuild.
    /// </summary>
    private UIComponentTemplateList<UIPanel> m_purchasableInvestmentsTemplateList;
    private UIComponentTemplateList<UIPanel> m_ownedInvestmentsTemplateList;

    /// <summary>
    /// Backing fields for the lazily found investment UI elements; the properties below look them
    /// up by name on first access.
    /// </summary>
    private UIPanel m_investmentTooltip = null;
    private UIScrollablePanel m_ownedInvestmentsScrollablePanel = null;
    private UIScrollablePanel m_investmentsScrollablePanel = null;
    
    /// <summary>
    /// Currency text caches for the loan and policy totals; the matching properties feed them the
    /// current total through Check and return their result text.
    /// </summary>
    private UICurrencyWrapper m_ExpensesLoansTotal = new UICurrencyWrapper(Int64.MaxValue);
    private UICurrencyWrapper m_ExpensesPoliciesTotal = new UICurrencyWrapper(Int64.MaxValue);

    /// <summary>
    /// Rows keyed by investment slot (1 to 254). A null value marks a slot with no row, which the
    /// update loops skip.
    /// </summary>
    private Dictionary<byte, UIPanel> m_purchasableInvestments = new Dictionary<byte, UIPanel>();
    private Dictionary<byte, UIPanel> m_ownedInvestments = new Dictionary<byte, UIPanel>();

    // loans
    private IEnumerator TakeLoanSim(int index, int amount, int interest, int length)
    {
        // Without a SimulationManager the coroutine ends at once and no loan is requested.
        if (Singleton<SimulationManager>.exists)
        {
            // The loan call is queued as a simulation action; the coroutine yields until that task
            // completes, then reads its boolean result.
            var task = Singleton<SimulationManager>.instance.AddAction<bool>(Singleton<EconomyManager>.instance.TakeNewLoan(index, amount, interest, length));            
            yield return task.WaitTaskCompleted(this);
            // The result is only logged; the loans tab shows the new state on its next refresh,
            // which Update runs every frame while the tab is visible.
            if(task.returnValue == true)
            {
                Debug.Log("Loan taken");
            } else
            {
                Debug.Log("Loan refused");
            }
        }
    }

    /// <summary>
    /// Queues immediate repayment of the loan in the given slot and, like TakeLoanSim, only logs
    /// the outcome.
    /// </summary>
    private IEnumerator PayLoanNow(int index)
    {
        if (Singleton<SimulationManager>.exists)
        {
            var task = Singleton<SimulationManager>.instance.AddAction<bool>(Singleton<EconomyManager>.instance.PayLoanNow(index));
            yield return task.WaitTaskCompleted(this);
            if (task.returnValue == true)
            {
                Debug.Log("Loan paid");
            }
            else
            {
                Debug.Log("Loan payment failed");
            }
        }
    }
        
    /// <summary>
    /// A single button per slot toggles: if a loan already occupies slot id it is repaid, otherwise
    /// the first offer for that slot is taken. Nothing happens when there is no EconomyManager or
    /// the slot has no offer.
    /// </summary>
    private void TakeLoan(int id)
    {
        if (Singleton<EconomyManager>.exists)
        {
            EconomyManager.Loan outLoan;
            if (Singleton<EconomyManager>.instance.GetLoan(id, out outLoan)) // if already have loan then pay it back now
            {
                StartCoroutine(PayLoanNow(id));
            }
            else
            {
                EconomyManager.LoanInfo[] loanInfos;
                if (Singleton<EconomyManager>.instance.GetLoanInfo(id, out loanInfos))
                {
                    // Offer amounts and interest are scaled by 100 before being passed on, the
                    // same factor by which stored money values are divided for display elsewhere.
                    // For an offer of 5000 at 4 percent, TakeNewLoan receives 500000 and 400.
                    StartCoroutine(TakeLoanSim(id, loanInfos[0].m_amount * 100,  loanInfos[0].m_interest * 100, loanInfos[0].m_length));                    
                }
            }
        }
    }

    /// <summary>
    /// Public entry points for the three loan buttons, mapping to slots 0, 1 and 2.
    /// </summary>
    public void TakeLoan1() { TakeLoan(0); }
    public void TakeLoan2() { TakeLoan(1); }
    public void TakeLoan3() { TakeLoan(2); }

    /// <summary>
    /// Slots 0 to 2 map to the Loans, SecondLoan and ThirdLoan features; any other index counts as
    /// locked.
    /// </summary>
    private bool IsLoanUnlocked(int i)
    {
        switch (i)
        {
            case 0:
             return IsUnlocked(UnlockManager.Feature.Loans);
            case 1:
             return IsUnlocked(UnlockManager.Feature.SecondLoan);
            case 2:
             return IsUnlocked(UnlockManager.Feature.ThirdLoan);            
        }
        return false;
    }

    /// <summary>
    /// Caches the loans tab; Update refreshes loan offers only while it is visible.
    /// </summary>
    private void InitializeLoansTab()
    {
        m_LoansTab = component.Find("EconomyContainer").Find("Loans");
    }

    /// <summary>
    /// Returns the coloured progress text of the milestone that unlocks a loan slot, or an empty
    /// string when the slot is unlocked, the index is outside 0 to 2, or there is no UnlockManager.
    /// The panel tooltip is set to this value, so an empty string means no tooltip.
    /// </summary>
    private string GetUnlockText(int i)
    {
        if (Singleton<UnlockManager>.exists)
        {
            if (i >= 0 && i < 3)
            {
                // Feature starts as Loans so the variable is assigned before the switch; each
                // valid index then sets it explicitly.
                UnlockManager.Feature feature = UnlockManager.Feature.Loans;
                switch (i)
                {
                    case 0:
                        feature = UnlockManager.Feature.Loans;
                    break;
                    case 1:
                        feature = UnlockManager.Feature.SecondLoan;
                    break;
                    case 2:
                        feature = UnlockManager.Feature.ThirdLoan;
                    break;
                }
                // Feature milestones are indexed by the feature's enum value.
                var m = Singleton<UnlockManager>.instance.m_properties.m_FeatureMilestones[(int)feature];
                if (!IsUnlocked(m))
                {
                    // The colour tag is markup read by the UI label; only the description inside
                    // it changes.
                    return "<color #f4a755>" + m.GetLocalizedProgress().m_description + "</color>";
                }
            }
        }
        return string.Empty;
    }

    /// <summary>
    /// Rebuilds the three offer panels "LoanOffer0" to "LoanOffer2". Called from OnEnable and every
    /// frame from Update while the loans tab is visible, so each label reflects the current loan
    /// state.
    /// </summary>
    private void PopulateLoansTab()
    {
        for (int i = 0; i < 3; i++)
        {            
            UIPanel panel = Find<UIPanel>("LoanOffer" + i);
            // Enabled state and tooltip are set before the bank check, so they apply even when the
            // panel is then hidden.
            panel.isEnabled = IsLoanUnlocked(i);
            panel.tooltip = GetUnlockText(i);
            UIButton button = panel.Find<UIButton>("Action");
            UILabel banktext = panel.Find<UILabel>("BankLabel");
            if (Singleton<EconomyManager>.exists)
            {
                string bankLocaleId = Singleton<EconomyManager>.instance.GetBankName(i);
                // A slot with no bank name is hidden and left otherwise untouched.
                panel.isVisible = !string.IsNullOrEmpty(bankLocaleId);
                
                if (!string.IsNullOrEmpty(bankLocaleId))
                {
                    banktext.text = Locale.Get("BANKNAME", bankLocaleId);
                    bool loans = false;

                    EconomyManager.Loan outLoan;
                    // An existing loan in this slot switches the panel to the repayment view:
                    // taken-loan colour, pay label, and six info rows.
                    if (Singleton<EconomyManager>.instance.GetLoan(i, out outLoan)) // get loan by loan.index
                    {
                        loans = true;
                        panel.color = m_TakenLoanColor;
                        button.text = Locale.Get("LOAN_PAY");
                        // PeekResource reports how much of the requested amount is available; the
                        // pay button is enabled only when the full remaining balance can be
                        // covered. With 3000 left and only 2000 available, the button is disabled.
                        button.isEnabled = Singleton<EconomyManager>.instance.PeekResource(EconomyManager.Resource.LoanAmount, outLoan.m_amountLeft) == outLoan.m_amountLeft; // only allow repayment if can afford                        
                    }
                    else
                    {
                        loans = false;
                        panel.color = m_AvailableLoanColor;
                        button.text = Locale.Get("LOAN_TAKE");
                        // Taking a new loan is always allowed from the button; TakeNewLoan decides
                        // on the simulation thread whether it succeeds.
                        button.isEnabled = true;
                    }

                    EconomyManager.LoanInfo[] loanInfos;
                    if (Singleton<EconomyManager>.instance.GetLoanInfo(i, out loanInfos))
                    {

                        // Interest is flat on the offered amount. For amount 10000 and interest 5:
                        // 10000 + 10000 * 5 / 100 = 10500. The product is computed before the
                        // float division.
                        float estimatedTotal = loanInfos[0].m_amount + loanInfos[0].m_amount * loanInfos[0].m_interest / 100f; //getting a total by adding amount + interest
                        // Spreads the total evenly over the term: 10500 over 52 weeks gives about
                        // 201.92 per week.
                        float weeklyCost = estimatedTotal / loanInfos[0].m_length; // getting a loan weekly cost by dividing a total to length

                        UIComponent offerInfo = panel.Find("OfferInfoDesc");
                        UIComponent offerValue = panel.Find("OfferInfo");
                        // Offer view: amount, term, interest, weekly cost and total fill rows one
                        // to five, and the sixth row is hidden.
                        if (!loans)
                        {
                            offerInfo.Find<UILabel>("Info1").text = Locale.Get("LOAN_AMOUNT"); // amount
                            offerValue.Find<UILabel>("Info1").text = loanInfos[0].m_amount.ToString(Settings.moneyFormat, LocaleManager.cultureInfo); // amount value

                            offerInfo.Find<UILabel>("Info2").text = Locale.Get("LOAN_PAYMENTPLAN"); // plan
                            // The term uses the singular week word only when the length is exactly
                            // 1.
                            offerValue.Find<UILabel>("Info2").text = StringUtils.SafeFormat(Locale.Get("LOAN_PAYMENTFORMAT"), new object[] //plan value
                                            {                         
                                                loanInfos[0].m_length,
                                                loanInfos[0].m_length == 1 ? Locale.Get("DATETIME_WEEK") : Locale.Get("DATETIME_WEEKS")
                                            });

                            offerInfo.Find<UILabel>("Info3").text = Locale.Get("LOAN_INTEREST"); // interest
                            offerValue.Find<UILabel>("Info3").text = StringUtils.SafeFormat(Locale.Get("VALUE_PERCENTAGE"), loanInfos[0].m_interest); // interest value

                            offerInfo.Find<UILabel>("Info4").text = Locale.Get("LOAN_WEEKLYCOST"); //weekly cost
                            // SafeFormat receives an already formatted number and no arguments, so
                            // the number passes through as the label text.
                            offerValue.Find<UILabel>("Info4").text = StringUtils.SafeFormat(weeklyCost.ToString(Settings.moneyFormat, LocaleManager.cultureInfo), new object[] // weekly cost value
                                            {
                                            });


                            offerInfo.Find<UILabel>("Info5").text = Locale.Get("LOAN_TOTAL"); // total
                            offerValue.Find<UILabel>("Info5").text = StringUtils.SafeFormat(estimatedTotal.ToString(Settings.moneyFormat, LocaleManager.cultureInfo), new object[] // total value
                                            {
                                            });

                            offerInfo.Find<UILabel>("Info6").isVisible = false; 
                            offerValue.Find<UILabel>("Info6").isVisible = false;
                        }
                        else
                        {                            
                            // The loan stores interest scaled by 100, matching the factor applied
                            // in TakeLoan; dividing by 100 returns the percentage that was
                            // offered, for example 500 back to 5.
                            float interestAmount = outLoan.m_interestRate / 100; 
                            // Remaining balance is stored at 100 times the displayed value, so
                            // 123450 shows as 1234.50.
                            float amountLeft = outLoan.m_amountLeft / 100.0f; 
                            // Weeks left are estimated from the remaining share of the amount
                            // taken, rounded up. With 5000 of 10000 left on a 52-week loan, 0.5 *
                            // 52 = 26; with 5100 left, 26.52 rounds up to 27.
                            int weeksLeft = Mathf.CeilToInt((float)outLoan.m_amountLeft / (float)outLoan.m_amountTaken * outLoan.m_length);
                            offerInfo.Find<UILabel>("Info1").text = Locale.Get("LOAN_PAYMENTLEFT"); // left to payment
                            offerValue.Find<UILabel>("Info1").text = amountLeft.ToString(Settings.moneyFormat, LocaleManager.cultureInfo); // payment left value

                            offerInfo.Find<UILabel>("Info2").text = Locale.Get("LOAN_PAYMENTPLAN"); // plan
                            offerValue.Find<UILabel>("Info2").text = StringUtils.SafeFormat(Locale.Get("LOAN_PAYMENTFORMAT"), new object[] // plan value
                                            {                         
                                                outLoan.m_length,
                                                outLoan.m_length == 1 ? Locale.Get("DATETIME_WEEK") : Locale.Get("DATETIME_WEEKS")
                                            });

                            offerInfo.Find<UILabel>("Info3").text = Locale.Get("LOAN_INTEREST"); // interest
                            offerValue.Find<UILabel>("Info3").text = StringUtils.SafeFormat(Locale.Get("VALUE_PERCENTAGE"), interestAmount); // interest value

                            offerInfo.Find<UILabel>("Info4").text = Locale.Get("LOAN_WEEKLYCOST"); //weekly cost
                            // Weekly cost and total in this view come from the slot's current
                            // offer values computed above, not from the taken loan's own fields.
                            offerValue.Find<UILabel>("Info4").text = StringUtils.SafeFormat(weeklyCost.ToString(Settings.moneyFormat, LocaleManager.cultureInfo), new object[] // weekly cost value
                                            {
                                            });
                            

                            offerInfo.Find<UILabel>("Info5").text = Locale.Get("LOAN_PAYMENTTIMELEFT"); // payment time left
                            offerValue.Find<UILabel>("Info5").text = StringUtils.SafeFormat(Locale.Get("LOAN_PAYMENTFORMAT"), new object[] 
                                            {
                                               weeksLeft,
                                               weeksLeft == 1 ? Locale.Get("DATETIME_WEEK") : Locale.Get("DATETIME_WEEKS")
                                            });

                            // The repayment view needs a sixth row for the total because row five
                            // holds the time left.
                            offerInfo.Find<UILabel>("Info6").isVisible = true; 
                            offerValue.Find<UILabel>("Info6").isVisible = true; 
                            offerInfo.Find<UILabel>("Info6").text = Locale.Get("LOAN_TOTAL"); // total
                            offerValue.Find<UILabel>("Info6").text = StringUtils.SafeFormat(estimatedTotal.ToString(Settings.moneyFormat, LocaleManager.cultureInfo), new object[] // total value
                                            {
                                            });

                        }
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Builds one row per zone in kZones, reusing existing children by index and creating the rest
    /// from the TaxesItem template. Called from RefreshPanel, so it runs again on every unlock,
    /// locale or investment update; reuse keeps the row count stable.
    /// </summary>
    private void PopulateTaxesTab()
    {
        var container = component.Find("TaxesItemContainer");
        for (int i = 0; i < kZones.Length; ++i)
        {
            UIComponent item;
            if (container.childCount > i)
            {
                item = container.components[i];
            }
            else
            {
                var go = UITemplateManager.GetAsGameObject(kTaxesItemTemplate);
                // The new GameObject is named after the zone, which the switch below also relies
                // on.
                go.name = kZones[i].enumName;
                item = container.AttachUIComponent(go);
            }
            // Rows for zones not yet unlocked stay visible but disabled.
            item.isEnabled = ToolsModifierControl.IsUnlocked(kZones[i].enumValue);
            item.zOrder = i;

            var icon = item.Find<UISprite>("Icon");
            // Icon sprites follow a naming convention: "Zoning" plus the zone name, and the zone
            // name alone for the second sprite.
            icon.spriteName = "Zoning" + kZones[i].enumName;

            var sprite = item.Find<UISprite>("Sprite");
            sprite.spriteName = kZones[i].enumName;

            item.tooltip = kZones[i].GetLocalizedName();
            var taxesItem = item.GetComponent<TaxesItem>();
            // Binds each row to the service and sub-service its slider controls. A zone name not
            // listed here leaves the row's TaxesItem without Init.
            switch ( kZones[i].enumName )
            {
                case "ResidentialLow"  : taxesItem.Init ( ItemClass.Service.Residential, ItemClass.SubService.ResidentialLow );  break;
                case "ResidentialHigh" : taxesItem.Init ( ItemClass.Service.Residential, ItemClass.SubService.ResidentialHigh ); break;
                case "CommercialLow"   : taxesItem.Init ( ItemClass.Service.Commercial,  ItemClass.SubService.CommercialLow );   break;
                case "CommercialHigh"  : taxesItem.Init ( ItemClass.Service.Commercial,  ItemClass.SubService.CommercialHigh );  break;
                case "Industrial"      : taxesItem.Init ( ItemClass.Service.Industrial,  ItemClass.SubService.None );            break;
                case "Office"          : taxesItem.Init ( ItemClass.Service.Office,      ItemClass.SubService.None );            break;
            }
        }
    }

    /// <summary>
    /// Reads the current tax rate, falling back to sDefaultTaxes when no EconomyManager exists.
    /// </summary>
    public float GetTaxRate(ItemClass.Service service, ItemClass.SubService subService, ItemClass.Level level)
    {
        if (Singleton<EconomyManager>.exists)
        {
            return Singleton<EconomyManager>.instance.GetTaxRate(service, subService, level);
        }
        return sDefaultTaxes; 
    }

    /// <summary>
    /// Called when a tax slider moves. Plays the slider sound when audio is enabled, then writes
    /// the rate, truncated to an integer (12.9 becomes 12), to the EconomyManager.
    /// </summary>
    public void SetTaxRate(ItemClass.Service service, ItemClass.SubService subService, ItemClass.Level level, float budget)
    {
        if (m_EnableAudio && m_TaxesSliderSound != null && Singleton<AudioManager>.exists)
        {
            Singleton<AudioManager>.instance.PlaySound(m_TaxesSliderSound, 1f, true);
        }

        if (Singleton<EconomyManager>.exists)
        {            
            // One slider can cover several sub-services: ResidentialLow also sets
            // ResidentialLowEco; ResidentialHigh also sets ResidentialHighEco and
            // ResidentialWallToWall; CommercialHigh also sets CommercialWallToWall; OfficeGeneric
            // also sets OfficeWallToWall and OfficeFinancial. Any other sub-service is set alone.
            switch (subService)
            {
                case ItemClass.SubService.ResidentialLow: {
                    Singleton<EconomyManager>.instance.SetTaxRate(service, ItemClass.SubService.ResidentialLow, level, (int) budget);
                    Singleton<EconomyManager>.instance.SetTaxRate(service, ItemClass.SubService.ResidentialLowEco, level, (int) budget);
                }
                break;
                case ItemClass.SubService.ResidentialHigh: {
                    Singleton<EconomyManager>.instance.SetTaxRate(service, ItemClass.SubService.ResidentialHigh, level, (int) budget);
                    Singleton<EconomyManager>.instance.SetTaxRate(service, ItemClass.SubService.ResidentialHighEco, level, (int) budget);
                    Singleton<EconomyManager>.instance.SetTaxRate(service, ItemClass.SubService.ResidentialWallToWall, level, (int) budget);
                }
                break;
                case ItemClass.SubService.CommercialHigh: {
                    Singleton<EconomyManager>.instance.SetTaxRate(service, ItemClass.SubService.CommercialHigh, level, (int) budget);
                    Singleton<EconomyManager>.instance.SetTaxRate(service, ItemClass.SubService.CommercialWallToWall, level, (int) budget);
                }
                break;
                case ItemClass.SubService.OfficeGeneric: {
                    Singleton<EconomyManager>.instance.SetTaxRate(service, ItemClass.SubService.OfficeGeneric, level, (int) budget);
                    Singleton<EconomyManager>.instance.SetTaxRate(service, ItemClass.SubService.OfficeWallToWall, level, (int) budget);
                    Singleton<EconomyManager>.instance.SetTaxRate(service, ItemClass.SubService.OfficeFinancial, level, (int) budget);
                }
                break;
                default:  {
                    Singleton<EconomyManager>.instance.SetTaxRate(service, subService, level, (int) budget);
                }
                break;
            }
        }
    }

    /// <summary>
    /// Creates or reuses the budget row at index i in container, then sets its enabled state,
    /// order, divider colour, icon, BudgetItem binding and tooltip, and returns it so callers can
    /// hide it. Reuse by index means rows must be added in the same order on every rebuild.
    /// </summary>
    private UIComponent AddEntry(UIComponent container, int i, string name, string localizedName, string spriteName, bool isUnlocked, string tooltipLocaleID)
    {
        UIComponent item;

        if (container.childCount > i)
        {
            item = container.components[i];
        }
        else
        {
            var go = UITemplateManager.GetAsGameObject(kBudgetItemTemplate);
            go.name = name;
            item = container.AttachUIComponent(go);
        }
        item.isEnabled = isUnlocked;
        item.zOrder = i;

        var divider = item.Find<UISlicedSprite>("BackDivider");
        // Even indices get m_BackDividerColor and odd ones the alternate colour, giving striped
        // rows; index 0 is even.
        if (i % 2 == 0)
        {
            divider.color = m_BackDividerColor;
        }
        else
        {
            divider.color = m_BackDividerAltColor;
        }

        var icon = item.Find<UISprite>("Icon");
        // The garbage service's toolbar icon name is replaced by the info icon name before the
        // locked suffix is added.
        if (spriteName == "ToolbarIconGarbage")
        {
            spriteName = "InfoIconGarbage";
        }
        // Locked rows use the same sprite name with a "Disabled" suffix, for example
        // "InfoIconGarbage" becomes "InfoIconGarbageDisabled".
        icon.spriteName = isUnlocked ? spriteName : spriteName + "Disabled";
        // The icon is resized to the sprite's pixel size only when the atlas has that sprite;
        // otherwise the previous size stays.
        UITextureAtlas.SpriteInfo iconSprite = icon.atlas[icon.spriteName];
        if (iconSprite != null)
        {
            icon.size = iconSprite.pixelSize;
        }

        var budgetItem = item.GetComponent<BudgetItem>();

        // The third Init argument is the row's expense index. The values 0 to 22 follow the order
        // of budgetExpensesPolls built in InitializePolls (roads 0 through post 22), whose strings
        // GetExpenseStringByIndex returns by index. Names not listed leave the row without Init.
        switch (name)
        {
            case "Roads":             budgetItem.Init(ItemClass.Service.Road,               ItemClass.SubService.None,                                  0);  break;
            case "Electricity":       budgetItem.Init(ItemClass.Service.Electricity,        ItemClass.SubService.None,                                  1);  break;
            case "WaterAndSewage":    budgetItem.Init(ItemClass.Service.Water,              ItemClass.SubService.None,                                  2);  break;
            case "Garbage":           budgetItem.Init(ItemClass.Service.Garbage,            ItemClass.SubService.None,                                  3);  break;
            case "Healthcare":        budgetItem.Init(ItemClass.Service.HealthCare,         ItemClass.SubService.None,                                  4);  break;
            case "FireDepartment":    budgetItem.Init(ItemClass.Service.FireDepartment,     ItemClass.SubService.None,                                  5);  break;
            case "Police":            budgetItem.Init(ItemClass.Service.PoliceDepartment,   ItemClass.SubService.None,                                  6);  break;
            case "Education":         budgetItem.Init(ItemClass.Service.Education,          ItemClass.SubService.None,                                  7);  break;
            case "Monuments":         budgetItem.Init(ItemClass.Service.Monument,           ItemClass.SubService.None,                                  8);  break;
            case "Beautification":    budgetItem.Init(ItemClass.Service.Beautification,     ItemClass.SubService.None,                                  9);  break;
            case "PlayerIndustry":    budgetItem.Init(ItemClass.Service.PlayerIndustry,     ItemClass.SubService.None,                                 10);  break;
            case "Bus":               budgetItem.Init(ItemClass.Service.PublicTransport,    ItemClass.SubService.PublicTransportBus,                   11);  break;
            case "Trolleybus":        budgetItem.Init(ItemClass.Service.PublicTransport,    ItemClass.SubService.PublicTransportTrolleybus,            12);  break;
            case "Metro":             budgetItem.Init(ItemClass.Service.PublicTransport,    ItemClass.SubService.PublicTransportMetro,                 13);  break;
            case "Train":             budgetItem.Init(ItemClass.Service.PublicTransport,    ItemClass.SubService.PublicTransportTrain,                 14);  break;
            case "Ship":              budgetItem.Init(ItemClass.Service.PublicTransport,    ItemClass.SubService.PublicTransportShip,                  15);  break;
            case "Plane":             budgetItem.Init(ItemClass.Service.PublicTransport,    ItemClass.SubService.PublicTransportPlane,                 16);  break;
            case "Taxi":              budgetItem.Init(ItemClass.Service.PublicTransport,    ItemClass.SubService.PublicTransportTaxi,                  17);  break;
            case "Tram":              budgetItem.Init(ItemClass.Service.PublicTransport,    ItemClass.SubService.PublicTransportTram,                  18);  break;
            case "Monorail":          budgetItem.Init(ItemClass.Service.PublicTransport,    ItemClass.SubService.PublicTransportMonorail,              19);  break;
            case "CableCar":          budgetItem.Init(ItemClass.Service.PublicTransport,    ItemClass.SubService.PublicTransportCableCar,              20);  break;
            case "Tours":             budgetItem.Init(ItemClass.Service.PublicTransport,    ItemClass.SubService.PublicTransportTours,                 21);  break;
            case "Post":              budgetItem.Init(ItemClass.Service.PublicTransport,    ItemClass.SubService.PublicTransportPost,                  22);  break;
        }

        // The tooltip is the localized name followed by the text under tooltipLocaleID keyed by
        // the row name, so each service can have its own entry under a shared key.
        string localeToolTip = localizedName + "\n" + Locale.Get(tooltipLocaleID, name);

        // With AirportDLC owned, the plane row gets one more tooltip line.
        if (SteamHelper.IsDLCOwned(SteamHelper.DLC.AirportDLC) && name == "Plane")
        {
            localeToolTip = localeToolTip + "\n" + Locale.Get("BUDGET_ATTRACTIVENESSAFFECTED");
        }
        item.tooltip = localeToolTip;

        return item;
    }

    /// <summary>
    /// Rebuilds the service rows and then the transport sub-service rows. The locale key passed to
    /// AddEntry for the tooltip depends on which DLC flags are owned, so the same row can read
    /// differently per installation.
    /// </summary>
    private void PopulateBudgetTab()
    {
        var containerServices = component.Find("ServicesBudgetContainer");

        bool hasSnowFallDLC = SteamHelper.IsDLCOwned(SteamHelper.DLC.SnowFallDLC);
        bool hasNaturalDisastersDLC = SteamHelper.IsDLCOwned(SteamHelper.DLC.NaturalDisastersDLC);
        bool hasIndustryDLC = SteamHelper.IsDLCOwned(SteamHelper.DLC.IndustryDLC);
        bool hasCampusDLC = SteamHelper.IsDLCOwned(SteamHelper.DLC.CampusDLC);
        bool hasUrbanDLC = SteamHelper.IsDLCOwned(SteamHelper.DLC.UrbanDLC);
        // Service rows use the loop index directly as row index, so their order follows kServices.
        for (int i = 0; i < kServices.Length; ++i)
        {
            switch(kServices[i].enumValue)
            {
            case ItemClass.Service.Water:
                AddEntry(containerServices, i, kServices[i].enumName, kServices[i].GetLocalizedNameBudget(), kServices[i].GetIconSpriteName(), ToolsModifierControl.IsUnlocked(kServices[i].enumValue), hasSnowFallDLC ? "BUDGET_INFO_WW" : "BUDGET_INFO");
                break;
            case ItemClass.Service.Road:
                var roads = AddEntry(containerServices, i, kServices[i].enumName, kServices[i].GetLocalizedNameBudget(), kServices[i].GetIconSpriteName(), ToolsModifierControl.IsUnlocked(kServices[i].enumValue), "BUDGET_INFO");
                // The roads row is created but hidden without SnowFallDLC.
                if (!hasSnowFallDLC)
                {
                    roads.isVisible = false;
                }
                break;                
            case ItemClass.Service.FireDepartment:
                AddEntry(containerServices, i, kServices[i].enumName, kServices[i].GetLocalizedNameBudget(), kServices[i].GetIconSpriteName(), ToolsModifierControl.IsUnlocked(kServices[i].enumValue), hasNaturalDisastersDLC ? "BUDGET_INFO_ND" : "BUDGET_INFO");
                break;
            case ItemClass.Service.Education:
                AddEntry(containerServices, i, kServices[i].enumName, kServices[i].GetLocalizedNameBudget(), kServices[i].GetIconSpriteName(), ToolsModifierControl.IsUnlocked(kServices[i].enumValue), hasCampusDLC ? "BUDGET_INFO_CAMPUS" : "BUDGET_INFO");
                break;
            case ItemClass.Service.Monument:
                AddEntry(containerServices, i, kServices[i].enumName, kServices[i].GetLocalizedNameBudget(), kServices[i].GetIconSpriteName(), ToolsModifierControl.IsUnlocked(kServices[i].enumValue), hasCampusDLC ? "BUDGET_INFO_CAMPUS" : "BUDGET_INFO");                
                break;
            // The player industry row is titled and described for player industry, fishing, or
            // both, depending on which of IndustryDLC and UrbanDLC are owned; with neither, no row
            // is added for this entry.
            case ItemClass.Service.PlayerIndustry:
                if (hasIndustryDLC && hasUrbanDLC)
                {
                    AddEntry(containerServices, i, kServices[i].enumName, Locale.Get("INFO_INDUSTRY_PLAYER_AND_FISHING"), kServices[i].GetIconSpriteName(), ToolsModifierControl.IsUnlocked(kServices[i].enumValue), "BUDGET_INFO_URBAN_INDUSTRIES");
                }
                else if (hasIndustryDLC)
                {
                    AddEntry(containerServices, i, kServices[i].enumName, kServices[i].GetLocalizedNameBudget(), kServices[i].GetIconSpriteName(), ToolsModifierControl.IsUnlocked(kServices[i].enumValue), "BUDGET_INFO");
                }
                else if (hasUrbanDLC)
                {
                    AddEntry(containerServices, i, kServices[i].enumName, Locale.Get("INFO_INDUSTRY_FISHING"), kServices[i].GetIconSpriteName(), ToolsModifierControl.IsUnlocked(kServices[i].enumValue), "BUDGET_INFO_URBAN");
                }
                break;
            default:
                AddEntry(containerServices, i, kServices[i].enumName, kServices[i].GetLocalizedNameBudget(), kServices[i].GetIconSpriteName(), ToolsModifierControl.IsUnlocked(kServices[i].enumValue), "BUDGET_INFO");
                break;
            }
        }

        // Transport rows use their own counter num rather than i, so transport services that are
        // not loaded leave no gap in the row list.
        var containerSubServices = component.Find("SubServicesBudgetContainer");
        int num = 0;
        for ( int i = 0; i < kSubServices.Length; ++i )
        {
            // Sub-services whose transport service is not loaded get no row and do not advance
            // num.
            if (!TransportManager.instance.TransportServiceLoaded(kSubServices[i].enumValue))
            {
                continue;
            }

            bool isMassTransitDLCOwned = SteamHelper.IsDLCOwned(SteamHelper.DLC.InMotionDLC);
            bool isUrbanDLCOwned = SteamHelper.IsDLCOwned(SteamHelper.DLC.UrbanDLC);

            switch (kSubServices[i].enumValue)
            {
                case ItemClass.SubService.PublicTransportPlane:
                    // Plane tooltip key: "BUDGET_MT_D_INFO" with both UrbanDLC and InMotionDLC,
                    // "BUDGET_D_INFO" with UrbanDLC only, "BUDGET_MT_INFO" with InMotionDLC only,
                    // otherwise "BUDGET_INFO".
                    AddEntry(containerSubServices, num, kSubServices[i].enumName, kSubServices[i].GetLocalizedNameBudget(), kSubServices[i].GetIconSpriteName(), IsBudgetUnlocked(kSubServices[i].enumValue), isUrbanDLCOwned && isMassTransitDLCOwned ? "BUDGET_MT_D_INFO" : isUrbanDLCOwned ? "BUDGET_D_INFO" : isMassTransitDLCOwned ? "BUDGET_MT_INFO" : "BUDGET_INFO");                    
                    break;                
                case ItemClass.SubService.PublicTransportShip:
                    AddEntry(containerSubServices, num, kSubServices[i].enumName, kSubServices[i].GetLocalizedNameBudget(), kSubServices[i].GetIconSpriteName(), IsBudgetUnlocked(kSubServices[i].enumValue), isMassTransitDLCOwned ? "BUDGET_MT_INFO" : "BUDGET_INFO");                    
                    break;
                case ItemClass.SubService.PublicTransportBus:
                    AddEntry(containerSubServices, num, kSubServices[i].enumName, kSubServices[i].GetLocalizedNameBudget(), kSubServices[i].GetIconSpriteName(), IsBudgetUnlocked(kSubServices[i].enumValue), isUrbanDLCOwned ? "BUDGET_D_INFO" : "BUDGET_INFO");
                    break;
                default:
                    AddEntry(containerSubServices, num, kSubServices[i].enumName, kSubServices[i].GetLocalizedNameBudget(), kSubServices[i].GetIconSpriteName(), IsBudgetUnlocked(kSubServices[i].enumValue), "BUDGET_INFO");
                    break;
            }

            num++;
        }
    }

    /// <summary>
    /// Decides whether a transport budget row is enabled. With InMotionDLC the ship row follows the
    /// Ferry unlock and the plane row the Blimp unlock; with UrbanDLC but not InMotionDLC the plane
    /// row follows Helicopter. Every other case uses the sub-service's own unlock.
    /// </summary>
    public bool IsBudgetUnlocked(ItemClass.SubService subService)
    {
        if (subService == ItemClass.SubService.PublicTransportShip)
        {
            if (SteamHelper.IsDLCOwned(SteamHelper.DLC.InMotionDLC))
            {
                return ToolsModifierControl.IsUnlocked(UnlockManager.Feature.Ferry);
            }
        }
        else if (subService == ItemClass.SubService.PublicTransportPlane)
        {
            if (SteamHelper.IsDLCOwned(SteamHelper.DLC.InMotionDLC))
            {
                return ToolsModifierControl.IsUnlocked(UnlockManager.Feature.Blimp);
            }
            
            if (SteamHelper.IsDLCOwned(SteamHelper.DLC.UrbanDLC))
            {
                return ToolsModifierControl.IsUnlocked(UnlockManager.Feature.Helicopter);
            }
        }

        return ToolsModifierControl.IsUnlocked(subService);
    }

    /// <summary>
    /// Reads a service budget for day or night, falling back to sDefaultBudget when no
    /// EconomyManager exists.
    /// </summary>
    public float GetBudget(ItemClass.Service service, ItemClass.SubService subService, bool night)
    {
        if (Singleton<EconomyManager>.exists)
        {
            return Singleton<EconomyManager>.instance.GetBudget(service, subService, night);
        }
        return sDefaultBudget; 
    }
                
    /// <summary>
    /// Called when a budget slider moves: plays the slider sound if audio is enabled, then stores
    /// the value truncated to an integer for day or night.
    /// </summary>
    public void SetBudget(ItemClass.Service service, ItemClass.SubService subService, float budget, bool night)
    {
        if (m_EnableAudio && m_BudgetSliderSound != null && Singleton<AudioManager>.exists)
        {
            Singleton<AudioManager>.instance.PlaySound(m_BudgetSliderSound, 1f, true);
        }

        if (Singleton<EconomyManager>.exists)
        {            
            Singleton<EconomyManager>.instance.SetBudget (service, subService, (int) budget, night);
        }
    }

    /// <summary>
    /// Returns the cached expense text of the poll at index in budgetExpensesPolls; valid indices
    /// are 0 to 22, matching the numbers AddEntry passes to BudgetItem.Init. The text is "N/A"
    /// until that poll has run once.
    /// </summary>
    public string GetExpenseStringByIndex(int index)
    {
        return budgetExpensesPolls[index].expensesString;
    }
    
    /// <summary>
    /// Feeds the current loan expenses into the currency cache before returning its text; without
    /// an EconomyManager the last result is returned unchanged.
    /// </summary>
    public string expensesLoansTotal
    {
        get
        {
            if (Singleton<EconomyManager>.exists)
            {
                m_ExpensesLoansTotal.Check(Singleton<EconomyManager>.instance.GetLoanExpenses());
            }
            return m_ExpensesLoansTotal.result;
        }        
    }
    
    /// <summary>
    /// Same pattern as expensesLoansTotal, for policy expenses.
    /// </summary>
    public string expensesPoliciesTotal
    {
        get
        {
            if (Singleton<EconomyManager>.exists)
            {
                m_ExpensesPoliciesTotal.Check(Singleton<EconomyManager>.instance.GetPolicyExpenses());                    
            }
            return m_ExpensesPoliciesTotal.result;
        }
    }
            
    /// <summary>
    /// Tooltip hover handler: polls the residential level breakdown and writes it into the tooltip
    /// panel. Each poll's first Update only binds its labels inside m_IncomeTooltipResidential, so
    /// values appear from the next hover event on.
    /// </summary>
    private void OnTooltipResidentialTotal(UIComponent comp, UIMouseEventParameter p)
    {
        for (int i = 0; i < residentialDetailIncomePolls.Length; ++i)
        {
            residentialDetailIncomePolls[i].Poll(Settings.moneyFormat, LocaleManager.cultureInfo);
            residentialDetailIncomePolls[i].Update(m_IncomeTooltipResidential);
        }
    }

    /// <summary>
    /// Writes transport income per type into the shared transport tooltip. The income polls and
    /// expense polls use the same label names L1 to L12, so the labels show income or expenses
    /// depending on which total was hovered last.
    /// </summary>
    private void OnTooltipPublicTransportIncome(UIComponent comp, UIMouseEventParameter p)
    {
        for (int i = 0; i < publicTransportDetailIncomePolls.Length; ++i)
        {
            publicTransportDetailIncomePolls[i].Poll(Settings.moneyFormat, LocaleManager.cultureInfo);
            publicTransportDetailIncomePolls[i].Update(m_IncomeTooltipPublicTransport);
        }
    }

    /// <summary>
    /// No Poll call here: UpdateIncomeExpenses already polls these expense polls every frame, so
    /// this handler only writes their cached strings.
    /// </summary>
    private void OnTooltipPublicTransportExpenses(UIComponent comp, UIMouseEventParameter p)
    {
        for (int i = 0; i < publicTransportDetailExpensesPolls.Length; ++i)
        {
            publicTransportDetailExpensesPolls[i].Update(m_IncomeTooltipPublicTransport);
        }
        
    }

    /// <summary>
    /// Same poll-then-write pattern for the commercial breakdown.
    /// </summary>
    private void OnTooltipCommercialTotal(UIComponent comp, UIMouseEventParameter p)
    {
        for (int i = 0; i < commercialDetailIncomePolls.Length; ++i)
        {
            commercialDetailIncomePolls[i].Poll(Settings.moneyFormat, LocaleManager.cultureInfo);
            commercialDetailIncomePolls[i].Update(m_IncomeTooltipCommercialTotal);
        }
    }

    /// <summary>
    /// Same pattern for the industrial breakdown.
    /// </summary>
    private void OnTooltipIndustrialTotal(UIComponent comp, UIMouseEventParameter p)
    {
        for (int i = 0; i < industrialDetailIncomePolls.Length; ++i)
        {
            industrialDetailIncomePolls[i].Poll(Settings.moneyFormat, LocaleManager.cultureInfo);
            industrialDetailIncomePolls[i].Update(m_IncomeTooltipIndustrial);
        }
    }

    /// <summary>
    /// Same pattern for the office breakdown.
    /// </summary>
    private void OnTooltipOfficeTotal(UIComponent comp, UIMouseEventParameter p)
    {
        for (int i = 0; i < officeDetailIncomePolls.Length; ++i)
        {
            officeDetailIncomePolls[i].Poll(Settings.moneyFormat, LocaleManager.cultureInfo);
            officeDetailIncomePolls[i].Update(m_IncomeTooltipOffice);
        }
    }

    /// <summary>
    /// Builds every poll array and every chart. Field names given to polls are names of text
    /// components that Update looks up on first call under the root it receives; a poll writes a
    /// column only when that lookup found a component. Called once, from InitializeIncomeExpenses
    /// in Awake.
    /// </summary>
    private void InitializePolls()
    {
        // Order here matters: budgetExpensesPolls takes entries 0 to 10 by index, and those
        // indices are the budget row numbers used in AddEntry.
        this.basicExpensesPolls = new IncomeExpensesPoll[] {
            new IncomeExpensesPoll(ItemClass.Service.Road,                  null,                                   "RoadsTotal",               ItemClass.Service.None),
            new IncomeExpensesPoll(ItemClass.Service.Electricity,           null,                                   "ElectricityTotal",         ItemClass.Service.None),
            new IncomeExpensesPoll(ItemClass.Service.Water,                 null,                                   "WaterTotal",               ItemClass.Service.None),
            new IncomeExpensesPoll(ItemClass.Service.Garbage,               null,                                   "GarbageTotal",             ItemClass.Service.None),
            new IncomeExpensesPoll(ItemClass.Service.HealthCare,            null,                                   "HealthcareTotal",          ItemClass.Service.None),
            new IncomeExpensesPoll(ItemClass.Service.FireDepartment,        null,                                   "FireDepartmentTotal",      ItemClass.Service.None),
            new IncomeExpensesPoll(ItemClass.Service.PoliceDepartment,      null,                                   "PoliceDepartmentTotal",    ItemClass.Service.None),
            new IncomeExpensesPoll(ItemClass.Service.Education,             null,                                   "EducationTotal",           ItemClass.Service.None),
            new IncomeExpensesPoll(ItemClass.Service.Monument,              null,                                   "MonumentsTotal",           ItemClass.Service.None),
            new IncomeExpensesPoll(ItemClass.Service.Beautification,        null,                                   "ParksTotal",               ItemClass.Service.None),
            new IncomeExpensesPoll(ItemClass.Service.PlayerIndustry,        null,                                   null,                       ItemClass.Service.None)
        };

        // Main income and expense totals. The first entry, with Service.None, fills the overall
        // income and expense labels. Entries built with the sub-service overload pass string.Empty
        // as profit name, while the four-argument overload leaves the profit name null.
        // "TotalOfIndustrialTab" passes Office as second service, so its figures are Industrial
        // plus Office.
        this.basicIncomePolls = new IncomeExpensesPoll[] {
            new IncomeExpensesPoll(ItemClass.Service.None,                  "IncomeTotal",                          "ExpensesTotal",            ItemClass.Service.None),
            new IncomeExpensesPoll(ItemClass.Service.Residential,           "IncomeResidentialTotal",               null,                       ItemClass.Service.None),
            new IncomeExpensesPoll(ItemClass.Service.Commercial,            "IncomeCommercialTotal",                null,                       ItemClass.Service.None),
            new IncomeExpensesPoll(ItemClass.Service.Industrial,            "IncomeIndustrialTotal",                null,                       ItemClass.Service.None),
            new IncomeExpensesPoll(ItemClass.Service.Office,                "IncomeOfficeTotal",                    null,                       ItemClass.Service.None),
            new IncomeExpensesPoll(ItemClass.Service.PublicTransport,       "IncomePublicTransportTotal",           "PublicTransportTotal",     ItemClass.Service.None),
            new IncomeExpensesPoll(ItemClass.Service.Beautification,        "IncomeParkAreasTotal",                 string.Empty,               ItemClass.Service.None),
            new IncomeExpensesPoll(ItemClass.Service.PlayerIndustry,        "IncomePlayerIndustryTotal",            "PlayerIndustryTotal",      ItemClass.Service.None),
            new IncomeExpensesPoll(ItemClass.Service.PlayerEducation,       "IncomePlayerEducationTotal",           string.Empty,               ItemClass.Service.None),
            new IncomeExpensesPoll(ItemClass.Service.Vehicles,              "IncomeRoadTollsTotal",                 string.Empty,               ItemClass.Service.None),
            
            new IncomeExpensesPoll(ItemClass.Service.Residential,           ItemClass.SubService.ResidentialLow,    "IncomeResidentialLow",     null,                       string.Empty, false),
            new IncomeExpensesPoll(ItemClass.Service.Residential,
                new ItemClass.SubService[]{ItemClass.SubService.ResidentialHigh,
                                           ItemClass.SubService.ResidentialWallToWall},
                                                "IncomeResidentialHigh",    null),

            new IncomeExpensesPoll(ItemClass.Service.Commercial,            ItemClass.SubService.CommercialLow,     "IncomeCommercialLow",      null,                       string.Empty, false),
            new IncomeExpensesPoll(ItemClass.Service.Commercial,
                new ItemClass.SubService[]{ItemClass.SubService.CommercialHigh,
                                           ItemClass.SubService.CommercialWallToWall},
                                                "IncomeCommercialHigh",     null),
            new IncomeExpensesPoll(ItemClass.Service.Commercial,
                new ItemClass.SubService[]{ItemClass.SubService.CommercialLeisure,
                                           ItemClass.SubService.CommercialTourist},
                "IncomeCommercialSpecializations", null),
            new IncomeExpensesPoll(ItemClass.Service.Industrial,
                new ItemClass.SubService[]{ItemClass.SubService.IndustrialFarming,
                                           ItemClass.SubService.IndustrialForestry,
                                           ItemClass.SubService.IndustrialOre,
                                           ItemClass.SubService.IndustrialOil},
                "IncomeIndustrialSpecializations", null),
            new IncomeExpensesPoll(ItemClass.Service.Tourism,               "IncomeCommercialTourist",              null,                       ItemClass.Service.None),
            new IncomeExpensesPoll(ItemClass.Service.Citizen,               "IncomeCommercialCitizen",              null,                       ItemClass.Service.None),
            new IncomeExpensesPoll(ItemClass.Service.Residential,           "TotalOfResidentialTab",                null,                       ItemClass.Service.None),
            new IncomeExpensesPoll(ItemClass.Service.Commercial,            "TotalOfCommercialTab",                 null,                       ItemClass.Service.None),
            new IncomeExpensesPoll(ItemClass.Service.Industrial,            "TotalOfIndustrialTab",                 null,                       ItemClass.Service.Office),
            new IncomeExpensesPoll(ItemClass.Service.PlayerIndustry,        ItemClass.SubService.None,              null,                       null,                       "TotalOfIndustryAreasTab", false),
            new IncomeExpensesPoll(ItemClass.Service.PlayerEducation,       ItemClass.SubService.None,              null,                       null,                       "TotalOfCampusAreasTab", false),
            new IncomeExpensesPoll(ItemClass.Service.PublicTransport,       ItemClass.SubService.None,              null,                       null,                       "TotalOfPublicTransportTab", false),
            new IncomeExpensesPoll(ItemClass.Service.Tourism,               "TotalOfTourismTab",                    null,                       ItemClass.Service.None),
            new IncomeExpensesPoll(ItemClass.Service.Vehicles,              "TotalOfRoadTollsTab",                  null,                       ItemClass.Service.None)
        };
        
        // One poll per residential level, writing income only into labels L1 to L5 of the
        // residential tooltip.
        this.residentialDetailIncomePolls = new IncomeExpensesPoll[]
        {
            new IncomeExpensesPoll(ItemClass.Service.Residential,           ItemClass.SubService.None,              ItemClass.Level.Level1,     "L1",                       null),
            new IncomeExpensesPoll(ItemClass.Service.Residential,           ItemClass.SubService.None,              ItemClass.Level.Level2,     "L2",                       null),
            new IncomeExpensesPoll(ItemClass.Service.Residential,           ItemClass.SubService.None,              ItemClass.Level.Level3,     "L3",                       null),
            new IncomeExpensesPoll(ItemClass.Service.Residential,           ItemClass.SubService.None,              ItemClass.Level.Level4,     "L4",                       null),
            new IncomeExpensesPoll(ItemClass.Service.Residential,           ItemClass.SubService.None,              ItemClass.Level.Level5,     "L5",                       null)
        };

        // Income per transport sub-service into tooltip labels L1 to L12. The post entry's Update
        // writes "-" instead of its income.
        this.publicTransportDetailIncomePolls = new IncomeExpensesPoll[]
        {                          
            new IncomeExpensesPoll(ItemClass.Service.PublicTransport,       ItemClass.SubService.PublicTransportBus,         "L1",                       null, string.Empty, false),
            new IncomeExpensesPoll(ItemClass.Service.PublicTransport,       ItemClass.SubService.PublicTransportTrolleybus,  "L2",                       null, string.Empty, false),
            new IncomeExpensesPoll(ItemClass.Service.PublicTransport,       ItemClass.SubService.PublicTransportMetro,       "L3",                       null, string.Empty, false),
            new IncomeExpensesPoll(ItemClass.Service.PublicTransport,       ItemClass.SubService.PublicTransportTrain,       "L4",                       null, string.Empty, false),
            new IncomeExpensesPoll(ItemClass.Service.PublicTransport,       ItemClass.SubService.PublicTransportShip,        "L5",                       null, string.Empty, false),
            new IncomeExpensesPoll(ItemClass.Service.PublicTransport,       ItemClass.SubService.PublicTransportPlane,       "L6",                       null, string.Empty, false),
            new IncomeExpensesPoll(ItemClass.Service.PublicTransport,       ItemClass.SubService.PublicTransportTaxi,        "L7",                       null, string.Empty, false),
            new IncomeExpensesPoll(ItemClass.Service.PublicTransport,       ItemClass.SubService.PublicTransportTram,        "L8",                       null, string.Empty, false),
            new IncomeExpensesPoll(ItemClass.Service.PublicTransport,       ItemClass.SubService.PublicTransportMonorail,    "L9",                       null, string.Empty, false),
            new IncomeExpensesPoll(ItemClass.Service.PublicTransport,       ItemClass.SubService.PublicTransportCableCar,    "L10",                      null, string.Empty, false),
            new IncomeExpensesPoll(ItemClass.Service.PublicTransport,       ItemClass.SubService.PublicTransportTours,       "L11",                      null, string.Empty, false),
            new IncomeExpensesPoll(ItemClass.Service.PublicTransport,       ItemClass.SubService.PublicTransportPost,        "L12",                      null, string.Empty, false),
        };

        // Expenses per transport sub-service into the same L1 to L12 labels, in the expense
        // column. These instances are also entries 11 to 22 of budgetExpensesPolls.
        this.publicTransportDetailExpensesPolls = new IncomeExpensesPoll[]
        {
            new IncomeExpensesPoll(ItemClass.Service.PublicTransport,       ItemClass.SubService.PublicTransportBus,         null,                       "L1", string.Empty, false),
            new IncomeExpensesPoll(ItemClass.Service.PublicTransport,       ItemClass.SubService.PublicTransportTrolleybus,  null,                       "L2", string.Empty, false),
            new IncomeExpensesPoll(ItemClass.Service.PublicTransport,       ItemClass.SubService.PublicTransportMetro,       null,                       "L3", string.Empty, false),
            new IncomeExpensesPoll(ItemClass.Service.PublicTransport,       ItemClass.SubService.PublicTransportTrain,       null,                       "L4", string.Empty, false),
            new IncomeExpensesPoll(ItemClass.Service.PublicTransport,       ItemClass.SubService.PublicTransportShip,        null,                       "L5", string.Empty, false),
            new IncomeExpensesPoll(ItemClass.Service.PublicTransport,       ItemClass.SubService.PublicTransportPlane,       null,                       "L6", string.Empty, false),
            new IncomeExpensesPoll(ItemClass.Service.PublicTransport,       ItemClass.SubService.PublicTransportTaxi,        null,                       "L7", string.Empty, false),
            new IncomeExpensesPoll(ItemClass.Service.PublicTransport,       ItemClass.SubService.PublicTransportTram,        null,                       "L8", string.Empty, false),
            new IncomeExpensesPoll(ItemClass.Service.PublicTransport,       ItemClass.SubService.PublicTransportMonorail,    null,                       "L9", string.Empty, false),
            new IncomeExpensesPoll(ItemClass.Service.PublicTransport,       ItemClass.SubService.PublicTransportCableCar,    null,                       "L10", string.Empty, false),
            new IncomeExpensesPoll(ItemClass.Service.PublicTransport,       ItemClass.SubService.PublicTransportTours,       null,                       "L11", string.Empty, false),
            new IncomeExpensesPoll(ItemClass.Service.PublicTransport,       ItemClass.SubService.PublicTransportPost,        null,                       "L12", string.Empty, false)
        };
        
        // Levels 1 to 3 each sum three commercial sub-services at that level; L4 to L6 read the
        // leisure, tourist and eco specializations with no level filter.
        this.commercialDetailIncomePolls = new IncomeExpensesPoll[]
        {
            new IncomeExpensesPoll(ItemClass.Service.Commercial,
                new ItemClass.SubService[]{ItemClass.SubService.CommercialLow,
                                           ItemClass.SubService.CommercialHigh,
                                           ItemClass.SubService.CommercialWallToWall},
                                           ItemClass.Level.Level1,     "L1",                       null),
            new IncomeExpensesPoll(ItemClass.Service.Commercial,
                new ItemClass.SubService[]{ItemClass.SubService.CommercialLow,
                                           ItemClass.SubService.CommercialHigh,
                                           ItemClass.SubService.CommercialWallToWall},
                                           ItemClass.Level.Level2,     "L2",                       null),
            new IncomeExpensesPoll(ItemClass.Service.Commercial,
                new ItemClass.SubService[]{ItemClass.SubService.CommercialLow,
                                           ItemClass.SubService.CommercialHigh,
                                           ItemClass.SubService.CommercialWallToWall},
                                           ItemClass.Level.Level3,     "L3",                       null),
            new IncomeExpensesPoll(ItemClass.Service.Commercial,            ItemClass.SubService.CommercialLeisure, ItemClass.Level.None,       "L4",                       null),
            new IncomeExpensesPoll(ItemClass.Service.Commercial,            ItemClass.SubService.CommercialTourist, ItemClass.Level.None,       "L5",                       null),
            new IncomeExpensesPoll(ItemClass.Service.Commercial,            ItemClass.SubService.CommercialEco,     ItemClass.Level.None,       "L6",                       null)
        };

        // Generic industry by level into L1 to L3; the four specializations use the sub-service
        // overload without a level.
        this.industrialDetailIncomePolls = new IncomeExpensesPoll[]
        {
            new IncomeExpensesPoll(ItemClass.Service.Industrial,            ItemClass.SubService.IndustrialGeneric, ItemClass.Level.Level1, "L1", null),
            new IncomeExpensesPoll(ItemClass.Service.Industrial,            ItemClass.SubService.IndustrialGeneric, ItemClass.Level.Level2, "L2", null),
            new IncomeExpensesPoll(ItemClass.Service.Industrial,            ItemClass.SubService.IndustrialGeneric, ItemClass.Level.Level3, "L3", null),
            new IncomeExpensesPoll(ItemClass.Service.Industrial,   ItemClass.SubService.IndustrialFarming, "L4", (string)null, string.Empty, false),
            new IncomeExpensesPoll(ItemClass.Service.Industrial,   ItemClass.SubService.IndustrialForestry, "L5", (string)null, string.Empty, false),
            new IncomeExpensesPoll(ItemClass.Service.Industrial,   ItemClass.SubService.IndustrialOil, "L6", (string)null, string.Empty, false),
            new IncomeExpensesPoll(ItemClass.Service.Industrial,   ItemClass.SubService.IndustrialOre, "L7", (string)null, string.Empty, false)
        };

        // Generic office by level, then the two office specializations without a level filter.
        this.officeDetailIncomePolls = new IncomeExpensesPoll[]
        {
            new IncomeExpensesPoll(ItemClass.Service.Office,                ItemClass.SubService.None,              ItemClass.Level.Level1,     "L1", null),
            new IncomeExpensesPoll(ItemClass.Service.Office,                ItemClass.SubService.None,              ItemClass.Level.Level2,     "L2", null),
            new IncomeExpensesPoll(ItemClass.Service.Office,                ItemClass.SubService.None,              ItemClass.Level.Level3,     "L3", null),
            new IncomeExpensesPoll(ItemClass.Service.Office,                ItemClass.SubService.OfficeHightech,    ItemClass.Level.None,       "L4", null),
            new IncomeExpensesPoll(ItemClass.Service.Office,                ItemClass.SubService.OfficeFinancial,   ItemClass.Level.None,       "L5", null)
        };

        // Shares poll instances rather than copying them, so polling basicExpensesPolls and
        // publicTransportDetailExpensesPolls in UpdateIncomeExpenses keeps these strings current.
        this.budgetExpensesPolls = new IncomeExpensesPoll[]{
            this.basicExpensesPolls[0],//roads
            this.basicExpensesPolls[1],//electricity
            this.basicExpensesPolls[2],//water
            this.basicExpensesPolls[3],//garbage
            this.basicExpensesPolls[4],//healthcare
            this.basicExpensesPolls[5],//fire department
            this.basicExpensesPolls[6],//police departament
            this.basicExpensesPolls[7],//education
            this.basicExpensesPolls[8],//monuments
            this.basicExpensesPolls[9],//beautification
            this.basicExpensesPolls[10],//player industry
            this.publicTransportDetailExpensesPolls[0],//bus
            this.publicTransportDetailExpensesPolls[1], //trolleybus
            this.publicTransportDetailExpensesPolls[2], //metro
            this.publicTransportDetailExpensesPolls[3], //train
            this.publicTransportDetailExpensesPolls[4], //ship
            this.publicTransportDetailExpensesPolls[5], //plane
            this.publicTransportDetailExpensesPolls[6], //taxi
            this.publicTransportDetailExpensesPolls[7], //tram
            this.publicTransportDetailExpensesPolls[8], //monorail
            this.publicTransportDetailExpensesPolls[9], //cable car
            this.publicTransportDetailExpensesPolls[10], //tours
            this.publicTransportDetailExpensesPolls[11]  //post
        };

        // One poll per transport type on the transport tab, each writing income, expenses and
        // profit into its own named labels.
        publicTransportTabPolls = new IncomeExpensesPoll[]
        {            
            new IncomeExpensesPoll(ItemClass.Service.PublicTransport,       ItemClass.SubService.PublicTransportBus,        "BusIncome",             "BusExpenses",          "BusTotal", false),    
            new IncomeExpensesPoll(ItemClass.Service.PublicTransport,       ItemClass.SubService.PublicTransportTrolleybus, "TrolleybusIncome",      "TrolleybusExpenses",   "TrolleybusTotal", false),
            new IncomeExpensesPoll(ItemClass.Service.PublicTransport,       ItemClass.SubService.PublicTransportMetro,      "MetroIncome",           "MetroExpenses",        "MetroTotal", false),
            new IncomeExpensesPoll(ItemClass.Service.PublicTransport,       ItemClass.SubService.PublicTransportTrain,      "TrainIncome",           "TrainExpenses",        "TrainTotal", false),
            new IncomeExpensesPoll(ItemClass.Service.PublicTransport,       ItemClass.SubService.PublicTransportShip,       "ShipIncome",            "ShipExpenses",         "ShipTotal", false),
            new IncomeExpensesPoll(ItemClass.Service.PublicTransport,       ItemClass.SubService.PublicTransportPlane,      "PlaneIncome",           "PlaneExpenses",        "PlaneTotal", false),
            new IncomeExpensesPoll(ItemClass.Service.PublicTransport,       ItemClass.SubService.PublicTransportTaxi,       "TaxiIncome",            "TaxiExpenses",         "TaxiTotal", false),
            new IncomeExpensesPoll(ItemClass.Service.PublicTransport,       ItemClass.SubService.PublicTransportTram,       "TramIncome",            "TramExpenses",         "TramTotal", false),
            new IncomeExpensesPoll(ItemClass.Service.PublicTransport,       ItemClass.SubService.PublicTransportMonorail,   "MonorailIncome",        "MonorailExpenses",     "MonorailTotal", false),
            new IncomeExpensesPoll(ItemClass.Service.PublicTransport,       ItemClass.SubService.PublicTransportCableCar,   "CableCarIncome",        "CableCarExpenses",     "CableCarTotal", false),
            new IncomeExpensesPoll(ItemClass.Service.PublicTransport,       ItemClass.SubService.PublicTransportTours,      "ToursIncome",           "ToursExpenses",        "ToursTotal", false),
            new IncomeExpensesPoll(ItemClass.Service.PublicTransport,       ItemClass.SubService.PublicTransportPost,       "PostIncome",            "PostExpenses",         "PostTotal", false)
        };

        // Industry-area polls; the last entry sets the unique-factories flag, so Poll computes it
        // as the PlayerIndustry total minus the four specializations and fishing.
        industryAreasTabPolls = new IncomeExpensesPoll[]
        {            
            new IncomeExpensesPoll(ItemClass.Service.PlayerIndustry,       ItemClass.SubService.PlayerIndustryForestry,    "ForestryIncome",       "ForestryExpenses",    "ForestryTotal", false),
            new IncomeExpensesPoll(ItemClass.Service.PlayerIndustry,       ItemClass.SubService.PlayerIndustryFarming,     "FarmingIncome",        "FarmingExpenses",     "FarmingTotal", false),
            new IncomeExpensesPoll(ItemClass.Service.PlayerIndustry,       ItemClass.SubService.PlayerIndustryOre,         "OreIncome",            "OreExpenses",         "OreTotal", false),
            new IncomeExpensesPoll(ItemClass.Service.PlayerIndustry,       ItemClass.SubService.PlayerIndustryOil,         "OilIncome",            "OilExpenses",         "OilTotal", false),
            new IncomeExpensesPoll(ItemClass.Service.Fishing,              ItemClass.SubService.None,                      "FishingIncome",        "FishingExpenses",     "FishingTotal", false),
            new IncomeExpensesPoll(ItemClass.Service.PlayerIndustry,       ItemClass.SubService.None,                      "UFIncome",             "UFExpenses",          "UFTotal", true)
        };

        // Campus polls, one per school type; with CampusDLC owned, Poll adds each type's varsity
        // arena expenses to its figures.
        campusAreasTabPolls = new IncomeExpensesPoll[]
        {            
            new IncomeExpensesPoll(ItemClass.Service.PlayerEducation,      ItemClass.SubService.PlayerEducationLiberalArts, "LiberalArtsIncome",   "LiberalArtsExpenses", "LiberalArtsTotal", false),
            new IncomeExpensesPoll(ItemClass.Service.PlayerEducation,      ItemClass.SubService.PlayerEducationTradeSchool, "TradeSchoolIncome",   "TradeSchoolExpenses", "TradeSchoolTotal", false),
            new IncomeExpensesPoll(ItemClass.Service.PlayerEducation,      ItemClass.SubService.PlayerEducationUniversity,  "UniversityIncome",    "UniversityExpenses",  "UniversityTotal", false)
        };

        // Charts
        UIPanel residentialLowDensity = Find<UIPanel>("ResidentialBarChartLowDensity");
        // Residential bars: five levels each for low density (low plus low eco) and high density
        // (high, high eco and wall-to-wall), all fed into one chart.
        UIPanel residentialHighDensity = Find<UIPanel>("ResidentialBarChartHighDensity");
        UIPanel residentialLowDensityEco = Find<UIPanel>("ResidentialBarChartLowDensityEco");
        UIPanel residentialHighDensityEco = Find<UIPanel>("ResidentialBarChartHighDensityEco");
        List<BarChartBar> residentialBarVector = new List<BarChartBar>();
        residentialBarVector.AddRange(
            new BarChartBar[]
            {
                new BarChartBar(ItemClass.Service.Residential, new ItemClass.SubService[2] { ItemClass.SubService.ResidentialLow ,ItemClass.SubService.ResidentialLowEco}, ItemClass.Level.Level1, residentialLowDensity, m_lowDensityResidentialBarColor),
                new BarChartBar(ItemClass.Service.Residential, new ItemClass.SubService[2] { ItemClass.SubService.ResidentialLow ,ItemClass.SubService.ResidentialLowEco}, ItemClass.Level.Level2, residentialLowDensity, m_lowDensityResidentialBarColor),
                new BarChartBar(ItemClass.Service.Residential, new ItemClass.SubService[2] { ItemClass.SubService.ResidentialLow ,ItemClass.SubService.ResidentialLowEco}, ItemClass.Level.Level3, residentialLowDensity, m_lowDensityResidentialBarColor),
                new BarChartBar(ItemClass.Service.Residential, new ItemClass.SubService[2] { ItemClass.SubService.ResidentialLow ,ItemClass.SubService.ResidentialLowEco}, ItemClass.Level.Level4, residentialLowDensity, m_lowDensityResidentialBarColor),
                new BarChartBar(ItemClass.Service.Residential, new ItemClass.SubService[2] { ItemClass.SubService.ResidentialLow ,ItemClass.SubService.ResidentialLowEco}, ItemClass.Level.Level5, residentialLowDensity, m_lowDensityResidentialBarColor),
                new BarChartBar(ItemClass.Service.Residential, new ItemClass.SubService[3] { ItemClass.SubService.ResidentialHigh ,ItemClass.SubService.ResidentialHighEco, ItemClass.SubService.ResidentialWallToWall }, ItemClass.Level.Level1, residentialHighDensity, m_highDensityResidentialBarColor),
                new BarChartBar(ItemClass.Service.Residential, new ItemClass.SubService[3] { ItemClass.SubService.ResidentialHigh ,ItemClass.SubService.ResidentialHighEco, ItemClass.SubService.ResidentialWallToWall }, ItemClass.Level.Level2, residentialHighDensity, m_highDensityResidentialBarColor),
                new BarChartBar(ItemClass.Service.Residential, new ItemClass.SubService[3] { ItemClass.SubService.ResidentialHigh ,ItemClass.SubService.ResidentialHighEco, ItemClass.SubService.ResidentialWallToWall }, ItemClass.Level.Level3, residentialHighDensity, m_highDensityResidentialBarColor),
                new BarChartBar(ItemClass.Service.Residential, new ItemClass.SubService[3] { ItemClass.SubService.ResidentialHigh ,ItemClass.SubService.ResidentialHighEco, ItemClass.SubService.ResidentialWallToWall }, ItemClass.Level.Level4, residentialHighDensity, m_highDensityResidentialBarColor),
                new BarChartBar(ItemClass.Service.Residential, new ItemClass.SubService[3] { ItemClass.SubService.ResidentialHigh ,ItemClass.SubService.ResidentialHighEco, ItemClass.SubService.ResidentialWallToWall }, ItemClass.Level.Level5, residentialHighDensity, m_highDensityResidentialBarColor)
            }
        );
        // With GreenCitiesDLC, eco-only bars are added with the extra flag set; without it the
        // legend panel is hidden and no eco bars exist.
        bool greenCityDLCEnabled = SteamHelper.IsDLCOwned(SteamHelper.DLC.GreenCitiesDLC);
        if(greenCityDLCEnabled)
        {
            residentialBarVector.AddRange(
                new BarChartBar[]
                {
                    new BarChartBar(ItemClass.Service.Residential, ItemClass.SubService.ResidentialLowEco, ItemClass.Level.Level1, residentialLowDensityEco, m_lowDensityResidentialBarColorEco, true),
                    new BarChartBar(ItemClass.Service.Residential, ItemClass.SubService.ResidentialLowEco, ItemClass.Level.Level2, residentialLowDensityEco, m_lowDensityResidentialBarColorEco, true),
                    new BarChartBar(ItemClass.Service.Residential, ItemClass.SubService.ResidentialLowEco, ItemClass.Level.Level3, residentialLowDensityEco, m_lowDensityResidentialBarColorEco, true),
                    new BarChartBar(ItemClass.Service.Residential, ItemClass.SubService.ResidentialLowEco, ItemClass.Level.Level4, residentialLowDensityEco, m_lowDensityResidentialBarColorEco, true),
                    new BarChartBar(ItemClass.Service.Residential, ItemClass.SubService.ResidentialLowEco, ItemClass.Level.Level5, residentialLowDensityEco, m_lowDensityResidentialBarColorEco, true),
                    new BarChartBar(ItemClass.Service.Residential, ItemClass.SubService.ResidentialHighEco, ItemClass.Level.Level1, residentialHighDensityEco, m_highDensityResidentialBarColorEco, true),
                    new BarChartBar(ItemClass.Service.Residential, ItemClass.SubService.ResidentialHighEco, ItemClass.Level.Level2, residentialHighDensityEco, m_highDensityResidentialBarColorEco, true),
                    new BarChartBar(ItemClass.Service.Residential, ItemClass.SubService.ResidentialHighEco, ItemClass.Level.Level3, residentialHighDensityEco, m_highDensityResidentialBarColorEco, true),
                    new BarChartBar(ItemClass.Service.Residential, ItemClass.SubService.ResidentialHighEco, ItemClass.Level.Level4, residentialHighDensityEco, m_highDensityResidentialBarColorEco, true),
                    new BarChartBar(ItemClass.Service.Residential, ItemClass.SubService.ResidentialHighEco, ItemClass.Level.Level5, residentialHighDensityEco, m_highDensityResidentialBarColorEco, true)
                }
            );
        }
        else
        {
            UIPanel eco = Find<UIPanel>("ResidentialLegendPanel");
            eco.Hide();
        }
        
        // The chart is created from the finished list, so bars must all be added before this
        // point.
        m_residentialBarChart = new BarChart(residentialBarVector.ToArray());

        // Commercial bars: low density by level, and high density with wall-to-wall combined by
        // level; specializations are collected separately so their count can size the panel.
        UIPanel commercialLowDensity = Find<UIPanel>("CommercialBarChartLowDensity");
        UIPanel commercialHighDensity = Find<UIPanel>("CommercialBarChartHighDensity");
        UIPanel commercialSpecializations = Find<UIPanel>("CommercialBarChartSpecializations");
        List<BarChartBar> commercialBarVector = new List<BarChartBar>()
        {
            new BarChartBar(ItemClass.Service.Commercial, ItemClass.SubService.CommercialLow, ItemClass.Level.Level1, commercialLowDensity, m_lowDensityCommercialBarColor),
            new BarChartBar(ItemClass.Service.Commercial, ItemClass.SubService.CommercialLow, ItemClass.Level.Level2,  commercialLowDensity, m_lowDensityCommercialBarColor),
            new BarChartBar(ItemClass.Service.Commercial, ItemClass.SubService.CommercialLow, ItemClass.Level.Level3, commercialLowDensity, m_lowDensityCommercialBarColor),

            new BarChartBar(ItemClass.Service.Commercial, new ItemClass.SubService[2] { ItemClass.SubService.CommercialHigh ,ItemClass.SubService.CommercialWallToWall }, ItemClass.Level.Level1, commercialHighDensity, m_highDensityCommercialBarColor),
            new BarChartBar(ItemClass.Service.Commercial, new ItemClass.SubService[2] { ItemClass.SubService.CommercialHigh ,ItemClass.SubService.CommercialWallToWall }, ItemClass.Level.Level2, commercialHighDensity, m_highDensityCommercialBarColor),
            new BarChartBar(ItemClass.Service.Commercial, new ItemClass.SubService[2] {ItemClass.SubService.CommercialHigh ,ItemClass.SubService.CommercialWallToWall }, ItemClass.Level.Level3, commercialHighDensity, m_highDensityCommercialBarColor),
        };

        List<BarChartBar> commercialSpecializationsBarVector = new List<BarChartBar>();

        // Leisure and tourist bars exist only with AfterDarkDLC; otherwise their labels are
        // hidden.
        bool afterDarkDLCEnabled = SteamHelper.IsDLCOwned(SteamHelper.DLC.AfterDarkDLC);
        if (afterDarkDLCEnabled)
        {
            commercialSpecializationsBarVector.Add(new BarChartBar(ItemClass.Service.Commercial, ItemClass.SubService.CommercialLeisure, ItemClass.Level.None, commercialSpecializations, m_specializationsCommercialBarColor));
            commercialSpecializationsBarVector.Add(new BarChartBar(ItemClass.Service.Commercial, ItemClass.SubService.CommercialTourist, ItemClass.Level.None, commercialSpecializations, m_specializationsCommercialBarColor));
        }
        else
        {
            UILabel label = Find<UILabel>("LabelCommercialLeisure");
            label.Hide();

            label = Find<UILabel>("LabelCommercialTourism");
            label.Hide();
        }
        
        if(greenCityDLCEnabled)
        {
            commercialSpecializationsBarVector.Add(new BarChartBar(ItemClass.Service.Commercial, ItemClass.SubService.CommercialEco, ItemClass.Level.None, commercialSpecializations, m_specializationsCommercialBarColor));
        }
        else
        {
            UILabel label = Find<UILabel>("LabelCommercialOrganic");
            label.Hide();
        }

        UIPanel commercialPanel = Find<UIPanel>("CommercialBarChartPanel");
        // The chart panel moves down by 12 for each missing specialization bar and the
        // specializations panel is 30 per bar plus 1. With 3 bars: y 30, height 91; with 1 bar: y
        // 54, height 31; with none: y 66, height 1, and the panel and its labels are hidden.
        commercialPanel.relativePosition = new Vector2(18f, (float)(30 + (3 - commercialSpecializationsBarVector.Count) * 12));
        commercialSpecializations.height = (float)(30 * commercialSpecializationsBarVector.Count + 1);
        if (commercialSpecializationsBarVector.Count == 0)
        {
            commercialSpecializations.Hide();
            UIPanel panel = Find<UIPanel>("CommercialLeftLabelsLower");
            panel.Hide();
        }

        commercialBarVector.AddRange(
            commercialSpecializationsBarVector
        );
        m_commercialBarChart = new BarChart(commercialBarVector.ToArray());

        // Industry levels, industry specializations and office levels all go into one chart,
        // together with any office specializations added below.
        UIPanel industryLevels = Find<UIPanel>("IndustryLevels");
        UIPanel industrySpecializations = Find<UIPanel>("IndustrySpecializations");
        UIPanel officeLevels = Find<UIPanel>("OfficeLevels");
        UIPanel officeSpecializations = Find<UIPanel>("OfficeSpecializations");
        List<BarChartBar> industrialBarVector = new List<BarChartBar>();
        industrialBarVector.AddRange(
            new BarChartBar[]
            {
            new BarChartBar (ItemClass.Service.Industrial, ItemClass.SubService.IndustrialGeneric, ItemClass.Level.Level1, industryLevels, m_industrialBarColor),
            new BarChartBar (ItemClass.Service.Industrial, ItemClass.SubService.IndustrialGeneric, ItemClass.Level.Level2, industryLevels, m_industrialBarColor),
            new BarChartBar (ItemClass.Service.Industrial, ItemClass.SubService.IndustrialGeneric, ItemClass.Level.Level3, industryLevels, m_industrialBarColor),
            new BarChartBar (ItemClass.Service.Industrial, ItemClass.SubService.IndustrialFarming, ItemClass.Level.None, industrySpecializations, m_industrialBarColor),
            new BarChartBar (ItemClass.Service.Industrial, ItemClass.SubService.IndustrialForestry,  ItemClass.Level.None, industrySpecializations, m_industrialBarColor),
            new BarChartBar (ItemClass.Service.Industrial, ItemClass.SubService.IndustrialOre, ItemClass.Level.None, industrySpecializations, m_industrialBarColor),
            new BarChartBar (ItemClass.Service.Industrial, ItemClass.SubService.IndustrialOil, ItemClass.Level.None, industrySpecializations, m_industrialBarColor),
            new BarChartBar (ItemClass.Service.Office, new ItemClass.SubService[2] { ItemClass.SubService.OfficeGeneric, ItemClass.SubService.OfficeWallToWall },  ItemClass.Level.Level1, officeLevels, m_officeBarColor),
            new BarChartBar (ItemClass.Service.Office, new ItemClass.SubService[2] { ItemClass.SubService.OfficeGeneric, ItemClass.SubService.OfficeWallToWall }, ItemClass.Level.Level2, officeLevels, m_officeBarColor),
            new BarChartBar (ItemClass.Service.Office, new ItemClass.SubService[2] { ItemClass.SubService.OfficeGeneric, ItemClass.SubService.OfficeWallToWall }, ItemClass.Level.Level3, officeLevels, m_officeBarColor)
            }
        );
        // The IT cluster bar is gated on GreenCitiesDLC and the financial bar on
        // FinancialDistrictsDLC; the specializations panel is hidden with neither, or sized for
        // one or two rows.
        bool hightechenabled = SteamHelper.IsDLCOwned(SteamHelper.DLC.GreenCitiesDLC);
        bool financialEnabled = SteamHelper.IsDLCOwned(SteamHelper.DLC.FinancialDistrictsDLC);
        if (!hightechenabled && !financialEnabled)
        {
            officeSpecializations.Hide();
        }
        else if (hightechenabled && financialEnabled)
        {
            officeSpecializations.height = 65f;
        }
        else if (hightechenabled || financialEnabled)
        {
            officeSpecializations.height = 36f;
        }

        if (financialEnabled)
        {
            industrialBarVector.Add(new BarChartBar(ItemClass.Service.Office, ItemClass.SubService.OfficeFinancial, ItemClass.Level.None, officeSpecializations, m_officeBarColor));
        }
        else
        {
            UILabel label = Find<UILabel>("LabelFinancial");
            label.Hide();
        }

        if (hightechenabled)
        {
            industrialBarVector.Add(new BarChartBar(ItemClass.Service.Office, ItemClass.SubService.OfficeHightech, ItemClass.Level.None, officeSpecializations, m_officeBarColor));
        }
        else
        {
            UILabel label = Find<UILabel>("LabelITCluster");
            label.Hide();
        }
        m_industrialBarChart = new BarChart(industrialBarVector.ToArray());

        // Tourism chart; with ParksDLC it adds park income and a sightseeing tour bar drawn on a
        // separate overlay panel.
        UIPanel tourismBarChart = Find<UIPanel>("TourismBarChart");
        List<BarChartBar> tourismBarVector = new List<BarChartBar>();
        tourismBarVector.AddRange(
            new BarChartBar[]
            {
            new BarChartBar (ItemClass.Service.Tourism, ItemClass.SubService.None, ItemClass.Level.None, tourismBarChart, m_tourismBarColor),
            new BarChartBar (ItemClass.Service.PublicTransport, ItemClass.SubService.CommercialTourist, ItemClass.Level.None, tourismBarChart, m_tourismBarColor)
            }
        );
        if (SteamHelper.IsDLCOwned(SteamHelper.DLC.ParksDLC))
        {
            tourismBarVector.Add(new BarChartBar (ItemClass.Service.Beautification, ItemClass.SubService.None, ItemClass.Level.None, tourismBarChart, m_tourismBarColor));
            UIPanel tourismBarChartOverlay = Find<UIPanel>("TourismBarChartOverlay");
            tourismBarVector.Add(new BarChartBar(ItemClass.Service.PublicTransport, ItemClass.SubService.PublicTransportTours, ItemClass.Level.None, tourismBarChartOverlay, m_tourismBarSightseeingBusColor, true));
        }
        m_tourismBarChart = new BarChart(tourismBarVector.ToArray());

        // Road tolls chart with one bar for each of two vehicle levels.
        UIPanel roadTollsBarChart = Find<UIPanel>("RoadTollsBarChart");
        List<BarChartBar> roadTollsBarVector = new List<BarChartBar>();
        roadTollsBarVector.AddRange(
            new BarChartBar[]
            {
                new BarChartBar (ItemClass.Service.Vehicles, ItemClass.SubService.None, ItemClass.Level.Level1, roadTollsBarChart, m_roadTollsBarColor),
                new BarChartBar (ItemClass.Service.Vehicles, ItemClass.SubService.None, ItemClass.Level.Level2, roadTollsBarChart, m_roadTollsBarColor)
            }
        );
        m_roadTollsBarChart = new BarChart(roadTollsBarVector.ToArray());
        
        // Pie charts showing each part's share; the boolean argument is true for every income
        // chart and false for every expense chart. The industrial chart also passes Office as
        // second service.
        m_residentialIPC = new IncomePercentagePieChart(Find<UIRadialChart>("ResidentialIPC"), ItemClass.Service.Residential, "ECONOMYPANEL_IPC_RESIDENTIAL", true, ItemClass.Service.None);
        m_commercialIPC = new IncomePercentagePieChart(Find<UIRadialChart>("CommercialIPC"), ItemClass.Service.Commercial, "ECONOMYPANEL_IPC_COMMERCIAL", true, ItemClass.Service.None);
        m_industrialIPC = new IncomePercentagePieChart(Find<UIRadialChart>("IndustrialIPC"), ItemClass.Service.Industrial, "ECONOMYPANEL_IPC_WORK", true, ItemClass.Service.Office);
        m_pubTransIncomeIPC = new IncomePercentagePieChart(Find<UIRadialChart>("PublicTransportIPCIncome"), ItemClass.Service.PublicTransport, "ECONOMYPANEL_IPC_PUBLICTRANSPORTINCOME", true, ItemClass.Service.None);
        m_pubTransExpensesIPC = new IncomePercentagePieChart(Find<UIRadialChart>("PublicTransportIPCExpenses"), ItemClass.Service.PublicTransport, "ECONOMYPANEL_IPC_PUBLICTRANSPORTEXPENSES", false, ItemClass.Service.None); 
        m_tourismIncomeIPC = new IncomePercentagePieChart(Find<UIRadialChart>("TourismIPC"), ItemClass.Service.Tourism, "ECONOMYPANEL_IPC_TOURISMINCOME", true, ItemClass.Service.None); 
        m_roadTollsIncomeIPC = new IncomePercentagePieChart(Find<UIRadialChart>("RoadTollsIPC"), ItemClass.Service.Vehicles, "ECONOMYPANEL_IPC_ROADTOLLSINCOME", true, ItemClass.Service.None);
        m_industryAreasIncomeIPC = new IncomePercentagePieChart(Find<UIRadialChart>("IndustryAreasIPC"), ItemClass.Service.PlayerIndustry, "ECONOMYPANEL_IPC_INDUSTRYAREASINCOME", true, ItemClass.Service.None);
        m_industryAreasExpensesIPC = new IncomePercentagePieChart(Find<UIRadialChart>("IndustryAreasExpensesIPC"), ItemClass.Service.PlayerIndustry, "ECONOMYPANEL_IPC_INDUSTRYAREASEXPENSES", false, ItemClass.Service.None);
        m_campusAreasIncomeIPC = new IncomePercentagePieChart(Find<UIRadialChart>("CampusAreasIPC"), ItemClass.Service.PlayerEducation, "ECONOMYPANEL_IPC_CAMPUSAREASINCOME", true, ItemClass.Service.None);
        m_campusAreasExpensesIPC = new IncomePercentagePieChart(Find<UIRadialChart>("CampusAreasExpensesIPC"), ItemClass.Service.PlayerEducation, "ECONOMYPANEL_IPC_CAMPUSAREASEXPENSES", false, ItemClass.Service.None);
    }
    
    /// <summary>
    /// Builds all polls and charts, caches the tooltip panels, hides them, and wires hover handlers
    /// that fill each tooltip on demand. DLC flags then swap tooltip keys for water, fire and the
    /// industry-areas total.
    /// </summary>
    private void InitializeIncomeExpenses()
    {
        InitializePolls();

        m_IncomeTooltipResidential = Find("IncomeTooltipResidential");
        m_IncomeTooltipOffice = Find("IncomeTooltipOffice");
        m_IncomeTooltipCommercialTotal = Find("IncomeTooltipCommercialTotal");
        m_TotalOfIndustryAreasTab = Find("TotalOfIndustryAreasTab");
        m_IncomeTooltipIndustrial = Find("IncomeTooltipIndustrial");
        m_IncomeTooltipPublicTransport = Find("IncomeTooltipPublicTransport");
        // The transport tooltip is fitted to its children before hiding; Initialize refits it
        // after hiding unloaded transport types.
        m_IncomeTooltipPublicTransport.FitChildrenVertically(5f);
        m_IncomeTooltipPublicTransport.Hide();
        m_IncomeTooltipResidential.Hide();
        m_IncomeTooltipOffice.Hide();
        m_IncomeTooltipIndustrial.Hide();
        m_IncomeTooltipCommercialTotal.Hide();
        // Hovering a total label triggers the matching handler, which polls the detail breakdown
        // and writes it into its tooltip panel.
        Find<UILabel>("IncomeResidentialTotal").eventTooltipHover += OnTooltipResidentialTotal;
        Find<UILabel>("IncomePublicTransportTotal").eventTooltipHover += OnTooltipPublicTransportIncome;
        Find<UILabel>("PublicTransportTotal").eventTooltipHover += OnTooltipPublicTransportExpenses;
        Find<UILabel>("IncomeCommercialTotal").eventTooltipHover += OnTooltipCommercialTotal;
        Find<UILabel>("IncomeIndustrialTotal").eventTooltipHover += OnTooltipIndustrialTotal;
        Find<UILabel>("IncomeOfficeTotal").eventTooltipHover += OnTooltipOfficeTotal;

        m_PoliciesExpenses = Find<UITextComponent>("PoliciesTotal");
        m_LoansExpenses = Find<UITextComponent>("LoansTotal");

        // DLC handling
        if (SteamHelper.IsDLCOwned(SteamHelper.DLC.SnowFallDLC))
        {
            UILabel water = Find<UILabel>("WaterTotal");
            UISprite icon = water.parent.Find<UISprite>("Icon");
            water.tooltipLocaleID = "EXPENSES_TT_WATER_WW";
            icon.tooltipLocaleID = "EXPENSES_TT_WATER_WW";
        }

        if (SteamHelper.IsDLCOwned(SteamHelper.DLC.NaturalDisastersDLC))
        {
            UILabel fire = Find<UILabel>("FireDepartmentTotal");
            UISprite icon = fire.parent.Find<UISprite>("Icon");
            fire.tooltipLocaleID = "EXPENSES_TT_FIRE_ND";
            icon.tooltipLocaleID = "EXPENSES_TT_FIRE_ND";
        }

        // Industry-areas total tooltip: combined text with IndustryDLC and UrbanDLC, industry
        // areas only with IndustryDLC, fishing otherwise.
        if (SteamHelper.IsDLCOwned(SteamHelper.DLC.IndustryDLC) && SteamHelper.IsDLCOwned(SteamHelper.DLC.UrbanDLC))
        {
            m_TotalOfIndustryAreasTab.tooltipLocaleID = "PROFIT_TT_TOTAL_INDUSTRIES";
        }
        else if (SteamHelper.IsDLCOwned(SteamHelper.DLC.IndustryDLC))
        {
            m_TotalOfIndustryAreasTab.tooltipLocaleID = "PROFIT_TT_TOTAL_INDUSTRYAREAS";
        }
        else
        {
            m_TotalOfIndustryAreasTab.tooltipLocaleID = "PROFIT_TT_TOTAL_FISHINGINDUSTRY";
        }
    }
        
    /// <summary>
    /// Per-frame refresh while the panel is visible. Transport expense polls run first because the
    /// budget rows and the transport tooltip read their strings but nothing else polls them; then
    /// the main totals, service expenses and per-tab breakdowns are polled and written under the
    /// panel root, and every chart updates.
    /// </summary>
    private void UpdateIncomeExpenses()
    {
        for (int i = 0; i < publicTransportDetailExpensesPolls.Length; ++i)
        {
            publicTransportDetailExpensesPolls[i].Poll(Settings.moneyFormat, LocaleManager.cultureInfo);
        }

        // basic incomes and expenses per category
        for (int i = 0; i < basicIncomePolls.Length; ++i)
        {
            basicIncomePolls[i].Poll(Settings.moneyFormat, LocaleManager.cultureInfo);
            // On the first frame Update only binds labels, so visible values start from the second
            // frame.
            basicIncomePolls[i].Update(component);
        }

        // expenses
        for (int i = 0; i < (int)basicExpensesPolls.Length; ++i)
        {
            basicExpensesPolls[i].Poll(Settings.moneyFormat, LocaleManager.cultureInfo);
            // Polling these also refreshes budget rows 0 to 10, which read the same instances
            // through GetExpenseStringByIndex.
            basicExpensesPolls[i].Update(component);
        }

        for (int i = 0; i < publicTransportTabPolls.Length; ++i)
        {
            publicTransportTabPolls[i].Poll(Settings.moneyFormat, LocaleManager.cultureInfo);
            publicTransportTabPolls[i].Update(component);
        }

        for (int i = 0; i < industryAreasTabPolls.Length; ++i)
        {
            industryAreasTabPolls[i].Poll(Settings.moneyFormat, LocaleManager.cultureInfo);
            industryAreasTabPolls[i].Update(component);
        }

        for (int i = 0; i < campusAreasTabPolls.Length; ++i)
        {
            campusAreasTabPolls[i].Poll(Settings.moneyFormat, LocaleManager.cultureInfo);
            campusAreasTabPolls[i].Update(component);
        }

        // Reading these properties feeds the current totals into the currency caches.
        m_PoliciesExpenses.text = expensesPoliciesTotal;
        m_LoansExpenses.text = expensesLoansTotal;

        // update charts
        m_residentialBarChart.Update();
        m_residentialIPC.Update();
        m_commercialBarChart.Update();
        m_commercialIPC.Update();
        m_industrialBarChart.Update();
        m_industrialIPC.Update();
        m_pubTransIncomeIPC.Update();
        m_pubTransExpensesIPC.Update();
        m_tourismBarChart.Update();
        m_tourismIncomeIPC.Update();
        m_roadTollsBarChart.Update();
        m_roadTollsIncomeIPC.Update();
        m_industryAreasIncomeIPC.Update();
        m_industryAreasExpensesIPC.Update();
        m_campusAreasIncomeIPC.Update();
        m_campusAreasExpensesIPC.Update();
    }
    
    /// <summary>
    /// Runs once when the component is created: audio off, main elements found, investments tab
    /// button shown only with FinancialDistrictsDLC, polls and charts built, and the panel hidden
    /// until Show is called.
    /// </summary>
    void Awake()
    {
        m_EnableAudio = false;

        m_MainPanel   = Find<UITabContainer>("EconomyContainer");
        m_CloseButton = Find<UIButton>("Close");
        
        m_tabStrip = Find<UITabstrip>("EconomyTabstrip");
        m_tabStrip.Find<UIButton>("InvestmentsTabButton").isVisible = SteamHelper.IsDLCOwned(SteamHelper.DLC.FinancialDistrictsDLC);

        InitializeLoansTab();
        InitializeIncomeExpenses();
        
        component.Hide();
    }

    /// <summary>
    /// Called on each tab change. Opening the investments tab activates the guide trigger, queued
    /// on the simulation thread, then the advisor is updated for the new tab.
    /// </summary>
    private void SelectedTabChanged(UIComponent component, int value)
    {
        if (value == kInvestmentTab)
        {
            var guide = Singleton<GuideManager>.instance.m_properties;
            if (guide != null)
            {
                // need to access financial subsystem members from the simulation thread
                Singleton<SimulationManager>.instance.AddAction(() =>
                {
                    Singleton<EconomyManager>.instance.m_investmentsPanelOpened.Activate(guide.m_investmentsPanelOpened);
                });
            }
        }

        SetAdvisor();
    }

    /// <summary>
    /// Shows the advisor the first time each key ("Money" or "Investments") is seen, then clears a
    /// saved flag for that key so later calls only refresh the advisor content.
    /// </summary>
    private void SetAdvisor()
    {
        string tab;
        string icon;
        const string chatterProvider = "MoneyAdvisor";

        if (selectedTab == kInvestmentTab)
        {
            tab = "Investments";
            icon = "SubBarMonumentPudding";
        }
        else
        {
            tab = "Money";
            icon = "ToolbarIconMoney";
        }

        // The flag is stored per key in the user game settings and defaults to true, so a fresh
        // profile sees the advisor once per key.
        var advisorShown = new SavedBool(tab, Settings.userGameState, true);
        if (advisorShown)
        {
            advisorPanel.Show(tab, icon, chatterProvider, 0.0f, false, true);
            advisorShown.value = false;
        }
        else
        {
            advisorPanel.Refresh(tab, icon, chatterProvider);
        }
    }

    /// <summary>
    /// Runs after Awake. Chooses monument and industry texts from DLC flags, sizes the income and
    /// expenses tabs, allocates the arena lists and subscribes to tab changes.
    /// </summary>
    void Start()
    {
        m_investmentsTabButton = Find<UIButton>("InvestmentsTabButton");

        m_SavePosition = closeToolbarButton.absolutePosition;

        // Choose proper text for expenses tooltips
        string monumentsText = SteamHelper.IsDLCOwned(SteamHelper.DLC.CampusDLC) || SteamHelper.IsSomeStadiumDLCOwned() ? Locale.Get("EXPENSES_TT_MONUMENTS_ARENAS") : Locale.Get("EXPENSES_TT_MONUMENTS");
        // The chained assignment gives the monuments icon and its total label the same tooltip.
        Find<UISprite>("MonumentsIcon").tooltip = Find<UILabel>("MonumentsTotal").tooltip = monumentsText;

        // Choose proper name for player industry and fishing panel, and hide unneeded elements
        bool hasIndustryDLC = SteamHelper.IsDLCOwned(SteamHelper.DLC.IndustryDLC);
        bool hasUrbanDLC = SteamHelper.IsDLCOwned(SteamHelper.DLC.UrbanDLC);
        bool hasCampusDLC = SteamHelper.IsDLCOwned(SteamHelper.DLC.CampusDLC);

        // determine number of tabs to fit them to the width
        float numTabs = 9;
        // Nine tabs at most; the industry tab is dropped when neither IndustryDLC nor UrbanDLC is
        // owned, and the campus tab when CampusDLC is not owned.
        if(!hasIndustryDLC && !hasUrbanDLC)
        {
            --numTabs;
        }

        if(!hasCampusDLC)
        {
            --numTabs;
        }

        UIButton industryTab = Find<UIButton>("IndustryAreasTab");
        UISprite industryItemIcon = Find<UISprite>("PlayerIndustryIcon");
        UILabel industryItemTotal = Find<UILabel>("PlayerIndustryTotal");
        industryTab.isVisible = hasIndustryDLC || hasUrbanDLC;
        Find<UIPanel>("ServiceGroupPlayerIndustryExpenses").isVisible = hasIndustryDLC || hasUrbanDLC;

        UIPanel industryPanel = Find<UIPanel>("IndustryAreasTab");
        UILabel headline = industryPanel.Find<UILabel>("Headline");
        // With both DLCs the industry tab covers industry and fishing; with IndustryDLC only the
        // fishing row is hidden; with UrbanDLC only the tab shows fishing icons and the four
        // resource rows and the unique factories row are hidden. The layout background shrinks by
        // a fixed amount per case.
        if (hasIndustryDLC && hasUrbanDLC)
        {
            headline.localeID = "INFO_INDUSTRY_PLAYER_AND_FISHING";
            this.m_industryAreasIncomeIPC.SetLocaleID("ECONOMYPANEL_IPC_INDUSTRYAREASANDFISHINGINCOME");
            this.m_industryAreasExpensesIPC.SetLocaleID("ECONOMYPANEL_IPC_INDUSTRYAREASANDFISHINGEXPENSES");
            industryTab.tooltipLocaleID = "ECONOMYPANEL_TOOLTIP_INDUSTRYAREASANDFISHING";
            industryItemIcon.tooltipLocaleID = "ECONOMYPANEL_TOOLTIP_INDUSTRYAREASANDFISHING_EXPENSES";
            industryItemTotal.tooltipLocaleID = "ECONOMYPANEL_TOOLTIP_INDUSTRYAREASANDFISHING_EXPENSES";
        }
        else if (hasIndustryDLC)
        {
            headline.localeID = "ECONOMYPANEL_INDUSTRYAREAS";
            this.m_industryAreasIncomeIPC.SetLocaleID("ECONOMYPANEL_IPC_INDUSTRYAREASINCOME");
            this.m_industryAreasExpensesIPC.SetLocaleID("ECONOMYPANEL_IPC_INDUSTRYAREASEXPENSES");
            industryTab.tooltipLocaleID = "ECONOMYPANEL_INDUSTRYAREAS_TOOLTIP";
            industryItemIcon.tooltipLocaleID = "EXPENSES_TT_PLAYERINDUSTRY";
            industryItemTotal.tooltipLocaleID = "EXPENSES_TT_PLAYERINDUSTRY";
            industryPanel.Find<UIPanel>("Fishing").isVisible = false;
            UISlicedSprite layout = industryPanel.Find<UISlicedSprite>("LayoutPanel");
            layout.height -= 25f;
        }
        else if (hasUrbanDLC)
        {
            headline.localeID = "INFO_INDUSTRY_FISHING";
            this.m_industryAreasIncomeIPC.SetLocaleID("ECONOMYPANEL_IPC_FISHINGINCOME");
            this.m_industryAreasExpensesIPC.SetLocaleID("ECONOMYPANEL_IPC_FISHINGEXPENSES");
            industryTab.normalFgSprite = "InfoIconFishing";
            industryTab.hoveredFgSprite = "InfoIconFishingHovered";
            industryTab.pressedFgSprite = "InfoIconFishingPressed";
            industryTab.focusedFgSprite = "InfoIconFishingFocused";
            industryTab.disabledFgSprite = "InfoIconFishingDisabled";
            industryTab.tooltipLocaleID = "ECONOMYPANEL_TOOLTIP_FISHING";
            industryItemIcon.spriteName = "InfoIconFishing";
            industryItemIcon.tooltipLocaleID = "ECONOMYPANEL_TOOLTIP_FISHING_EXPENSES";
            industryItemTotal.tooltipLocaleID = "ECONOMYPANEL_TOOLTIP_FISHING_EXPENSES";
            industryPanel.Find<UIPanel>("Forestry").isVisible = false;
            industryPanel.Find<UIPanel>("Oil").isVisible = false;
            industryPanel.Find<UIPanel>("Ore").isVisible = false;
            industryPanel.Find<UIPanel>("Farming").isVisible = false;
            industryPanel.Find<UIPanel>("UFandWarehouses").isVisible = false;
            UISlicedSprite layout = industryPanel.Find<UISlicedSprite>("LayoutPanel");
            layout.height -= 134f;
        }
                                  
        Find<UIButton>("CampusAreasTab").isVisible = hasCampusDLC;
        // Each tab gets an equal share of 1120. The strip width then adds 2 per gap: numTabs *
        // buttonWidth uses the tab count, and numTabs += 1 raises it by one for the margin term.
        // With 9 tabs: 124.4 each, width 1120 + 2 * 10 = 1140; with 7 tabs: 160 each, width 1136.
        float buttonWidth = 1120.0f/numTabs;
        for (int i = 0; i < m_incomeExpensesTabs.Length; ++i)
        {
            m_incomeExpensesTabs[i].width = buttonWidth;
        }
        UITabstrip container = Find<UITabstrip>("IncomeExpensesTabstrip");
        container.width = numTabs * buttonWidth + 2 * (numTabs += 1);

        //setup arena lists
        m_arenas = new List<ushort>[(int)ArenaIndex.Count];
        for (int i = 0; i < m_arenas.Length; ++i)
        {
            m_arenas[i] = new List<ushort>();
        }

        // Subscribed in Start, so tab changes made before Start do not reach SelectedTabChanged.
        m_tabStrip.eventSelectedIndexChanged += SelectedTabChanged;
    }

    /// <summary>
    /// Re-evaluates unlocks and rebuilds rows. Called from OnEnable and whenever milestones,
    /// investments or the locale change. A selected tab that is now locked falls back to the budget
    /// tab; the budget tab itself is not checked.
    /// </summary>
    private void RefreshPanel()
    {
        UIButton taxesTab = m_tabStrip.Find<UIButton>("Taxes");
        UIButton loansTab = m_tabStrip.Find<UIButton>("Loans");
        UIButton budgetTab = m_tabStrip.Find<UIButton>("Budget");
        UIButton investmentsTab = m_tabStrip.Find<UIButton>("InvestmentsTabButton");

        taxesTab.isEnabled = IsUnlocked(UnlockManager.Feature.Taxes);
        loansTab.isEnabled = IsUnlocked(UnlockManager.Feature.Loans);
        budgetTab.isEnabled = IsUnlocked(UnlockManager.Feature.Budget);
        investmentsTab.isEnabled = IsUnlocked(UnlockManager.Feature.Investments);

        // Enabled tabs get an empty tooltip; locked tabs show the unlock text, which is null when
        // no UnlockManager exists.
        taxesTab.tooltip = taxesTab.isEnabled ? string.Empty : GetUnlockText(UnlockManager.Feature.Taxes);
        loansTab.tooltip = loansTab.isEnabled ? string.Empty : GetUnlockText(UnlockManager.Feature.Loans);
        budgetTab.tooltip = budgetTab.isEnabled ? string.Empty : GetUnlockText(UnlockManager.Feature.Budget);
        investmentsTab.tooltip = investmentsTab.isEnabled ? string.Empty : GetUnlockText(UnlockManager.Feature.Investments);

        if ((selectedTab == kTaxesTab && !IsUnlocked(UnlockManager.Feature.Taxes)) ||
            (selectedTab == kLoansTab && !IsUnlocked(UnlockManager.Feature.Loans)) ||
            (selectedTab == kInvestmentTab && !IsUnlocked(UnlockManager.Feature.Investments)))
        {
            selectedTab = kBudgetTab;
        }

        // Row rebuilds reuse existing children by index, so calling them repeatedly does not
        // duplicate rows.
        PopulateBudgetTab();
        PopulateTaxesTab();

        // Also clears and rebuilds both investment lists, which detaches all previous row handlers
        // along with the rows.
        InitializeInvestments();

        // Update police tooltip
        if (SteamHelper.IsDLCOwned(SteamHelper.DLC.FinancialDistrictsDLC))
        {
            UILabel police = Find<UILabel>("PoliceDepartmentTotal");
            police.tooltipLocaleID = "EXPENSES_TT_POLICEANDBANKS";
            UISprite icon = police.parent.Find<UISprite>("Icon");
            icon.spriteName = "ToolbarIconPoliceAndBanks";
            icon.tooltipLocaleID = "EXPENSES_TT_POLICEANDBANKS";
            UIPanel panel = Find<UIPanel>("Police");
            panel.tooltip = Locale.Get("ECONOMYPANEL_POLICEANDBANKS_TOOLTIP"); 
            if (panel.isEnabled)
            {
                panel.Find<UISprite>("Icon").spriteName = "ToolbarIconPoliceAndBanks";
            }
        }
    }

    /// <summary>
    /// Returns the coloured unlock hint for a tab, or null when the feature is unlocked or there is
    /// no UnlockManager, unlike the loan overload, which returns an empty string. Investments get a
    /// fixed message: one when a stock exchange exists but is not enabled, another otherwise.
    /// </summary>
    protected static string GetUnlockText(UnlockManager.Feature feature)
    {
        if (Singleton<UnlockManager>.exists)
        {
            var milestone = Singleton<UnlockManager>.instance.m_properties.m_FeatureMilestones[(int)feature];
            if (!IsUnlocked(milestone))
            {
                string description;
                if (feature == UnlockManager.Feature.Investments)
                {
                    if (StockExchangeAI.isExisted && !StockExchangeAI.isEnabled)
                    {
                        description = Locale.Get("INVESTMENTS_SE_NOT_OPERATING");
                    }
                    else
                    {
                        description = Locale.Get("INVESTMENTS_TABTOOLTIP_SENEEDED");
                    }
                }
                else
                {
                    description = milestone.GetLocalizedProgress().m_description;
                }

                var text = "<color #f4a755>" + description + "</color>";
                return text;
            }
        }
        return null;
    }

    /// <summary>
    /// Refreshes rows and loan offers, then subscribes to milestone, loading, investment and locale
    /// events. Each subscription is undone in OnDisable, so enabling and disabling do not stack
    /// handlers.
    /// </summary>
    void OnEnable()
    {
        RefreshPanel();
        PopulateLoansTab();

        if (Singleton<UnlockManager>.exists)
        {
            Singleton<UnlockManager>.instance.m_milestonesUpdated += RefreshPanel;
        }

        if (Singleton<LoadingManager>.exists)
        {
            Singleton<LoadingManager>.instance.m_levelLoaded += OnLevelLoaded;
            // Both level pre-load and pre-unload mute audio until the next level finishes loading.
            Singleton<LoadingManager>.instance.m_levelPreLoaded += OnLevelUnloaded;
            Singleton<LoadingManager>.instance.m_levelPreUnloaded += OnLevelUnloaded;
        }

        if (Singleton<EconomyManager>.exists)
        {
            Singleton<EconomyManager>.instance.m_investmentsUpdated += RefreshPanel;
        }

        LocaleManager.eventLocaleChanged += OnLocaleChanged;
    }
    
    /// <summary>
    /// Mirrors OnEnable, removing the same handlers.
    /// </summary>
    void OnDisable()
    {
        LocaleManager.eventLocaleChanged -= OnLocaleChanged;

        if (Singleton<UnlockManager>.exists)
        {
            Singleton<UnlockManager>.instance.m_milestonesUpdated -= RefreshPanel;
        }

        if (Singleton<LoadingManager>.exists)
        {
            Singleton<LoadingManager>.instance.m_levelLoaded -= OnLevelLoaded;
            Singleton<LoadingManager>.instance.m_levelPreLoaded -= OnLevelUnloaded;
            Singleton<LoadingManager>.instance.m_levelPreUnloaded -= OnLevelUnloaded;
        }

        if (Singleton<EconomyManager>.exists)
        {
            Singleton<EconomyManager>.instance.m_investmentsUpdated -= RefreshPanel;
        }

    }

    private void OnLocaleChanged()
    {
        RefreshPanel();
    }

    /// <summary>
    /// Sounds are enabled only once a level has loaded.
    /// </summary>
    private void OnLevelLoaded(SimulationManager.UpdateMode mode)
    {
        m_EnableAudio = true;
    }
    
    private void OnLevelUnloaded()
    {
        m_EnableAudio = false;
    }
    
    /// <summary>
    /// Points the tutorial tags of the taxes, loans and budget tabs at a given button.
    /// </summary>
    public void SetParentButton(UIButton button)
    {
        Find<UIButton>("Taxes").GetComponent<TutorialUITag>().m_ParentOverride = button;
        Find<UIButton>("Loans").GetComponent<TutorialUITag>().m_ParentOverride = button;
        Find<UIButton>("Budget").GetComponent<TutorialUITag>().m_ParentOverride = button;
    }
    
    public bool isVisible
    {
        get { return component.isVisible; }
    }

    public bool isLoansOpen
    {
        get { return isVisible && selectedTab == kLoansTab; }
    }

    public bool isBudgetOpen
    {
        get { return isVisible && selectedTab == kBudgetTab; }
    }

    public bool isTaxesOpen
    {
        get { return isVisible && selectedTab == kTaxesTab; }
    }

    public bool isInvestmentOpen
    {
        get { return isVisible && selectedTab == kInvestmentTab; }
    }

    /// <summary>
    /// Reads and sets the tab strip index; out-of-range values such as -1 or tabCount are ignored
    /// and the current tab stays.
    /// </summary>
    public int selectedTab
    {
        get
        {
            return m_tabStrip.selectedIndex;
        }
        set
        {
            if (value >= 0 && value < m_tabStrip.tabCount)
            {
                m_tabStrip.selectedIndex = value;
            }
        }
    }

    /// <summary>
    /// Opens the panel on a tab. If it was hidden, it refreshes arena data, hides its own close
    /// button, shows the component and slides it up. During the slide the shared close-toolbar
    /// button follows the panel's close button. The unused-economy guide is disabled on the
    /// simulation thread, and the advisor is updated.
    /// </summary>
    internal void Show(int tabIndex)
    {
        SetTool<IdleTool>();

        selectedTab = tabIndex;
        if (isVisible == false)
        {
            // Arena lists must be filled before polls add arena expenses, and this is the only
            // place they are refreshed.
            SetupArenasData();
                                                
            m_CloseButton.Hide();

            // Parent bottom edge. With parent y 0, height 800, panel height 500 and margin 20, the
            // panel slides from 820 to 300.
            float fromY = component.parent.relativePosition.y + component.parent.size.y;
            component.Show();
            ValueAnimator.Animate(GetType().ToString(), val =>
            {
                Vector3 pos = component.relativePosition;
                pos.y = val;
                component.relativePosition = pos;
                closeToolbarButton.absolutePosition = m_CloseButton.absolutePosition;
            }, new AnimatedFloat(fromY + m_SafeMargin, fromY - component.size.y, m_ShowHideTime, m_ShowEasingType));
            
            if (m_EnableAudio && Singleton<AudioManager>.exists && m_SwooshInSound != null)
            {
                Singleton<AudioManager>.instance.PlaySound(m_SwooshInSound, 1f);
            }
        }

        if( Singleton<EconomyManager>.exists )
        {
            var genericGuide   = Singleton<EconomyManager>.instance.m_economyNotUsedGuide;
            if( genericGuide != null && !genericGuide.m_disabled )
            {
                // need to access financial subsystem members from the simulation thread
                Singleton<SimulationManager>.instance.AddAction(()=>
                {
                    genericGuide.Disable();
                });
            }
        }

        SetAdvisor();
    }

    /// <summary>
    /// Sorts every varsity-sports building into m_arenas. Arenas inside a trade school, liberal
    /// arts or university campus go to that group; arenas outside a park, in a non-campus park or
    /// in a generic campus go to NonVarsity, whose maintenance Poll adds to monuments. Buildings
    /// whose AI is not a VarsitySportsArenaAI are skipped. Lists are cleared first, so no building
    /// is counted twice.
    /// </summary>
    void SetupArenasData()
    {
        if (Singleton<BuildingManager>.exists)
        {
            FastList<ushort> varsitySportsServiceBuildings = Singleton<BuildingManager>.instance.GetServiceBuildings(ItemClass.Service.VarsitySports);

            for (int i = 0; i < m_arenas.Length; ++i)
            {
                m_arenas[i].Clear();
            }

            for (int i = 0; i < varsitySportsServiceBuildings.m_size; ++i)
            {
                ushort currentBuildingId = varsitySportsServiceBuildings[i];
                VarsitySportsArenaAI currentBuilding = Singleton<BuildingManager>.instance.m_buildings.m_buffer[currentBuildingId].Info.m_buildingAI as VarsitySportsArenaAI;

                if (currentBuilding == null)
                    continue;                

                Vector3 position = Singleton<BuildingManager>.instance.m_buildings.m_buffer[currentBuildingId].m_position;
                // GetPark returns 0 when the position is in no park, which the condition below
                // treats as outside any campus.
                byte nearestParkDistrict = Singleton<DistrictManager>.instance.GetPark(position);
                DistrictPark.ParkType parkType = DistrictManager.instance.m_parks.m_buffer[nearestParkDistrict].m_parkType;

                if (nearestParkDistrict != 0
                    && DistrictManager.instance.m_parks.m_buffer[nearestParkDistrict].IsCampus
                    && parkType != DistrictPark.ParkType.GenericCampus)
                {
                    switch (parkType)
                    {
                        case DistrictPark.ParkType.TradeSchool:
                            {
                                m_arenas[(int)ArenaIndex.TradeSchool].Add(currentBuildingId);
                                break;
                            }

                        case DistrictPark.ParkType.LiberalArts:
                            {
                                m_arenas[(int)ArenaIndex.LiberalArts].Add(currentBuildingId);
                                break;
                            }

                        case DistrictPark.ParkType.University:
                            {
                                m_arenas[(int)ArenaIndex.University].Add(currentBuildingId);
                                break;
                            }
                    }
                }
                else
                {
                    m_arenas[(int)ArenaIndex.NonVarsity].Add(currentBuildingId);
                }
            }
        }
    }
         
    /// <summary>
    /// Closing has two steps: if the buy/sell investment panel is open, only that panel closes.
    /// Otherwise the panel slides down and is hidden when the animation ends, the close button
    /// returns and the shared toolbar button moves back to its saved spot.
    /// </summary>
    internal void Hide()
    {
        if (BuySellInvestmentPanel.instance.isVisible)
        {
            BuySellInvestmentPanel.HidePanel();
            return;
        }

        float fromY = component.parent.relativePosition.y + component.parent.size.y;
        ValueAnimator.Animate(GetType().ToString(), val =>
        {
            Vector3 pos = component.relativePosition;
            pos.y = val;
            component.relativePosition = pos;
        }, new AnimatedFloat(fromY - component.size.y, fromY + m_SafeMargin, m_ShowHideTime, m_HideEasingType),
        delegate()
        {
            component.Hide();
        });
        m_CloseButton.Show();
        closeToolbarButton.absolutePosition = m_SavePosition;
        // The component is still visible here because hiding happens in the animation's completion
        // callback, so the swoosh plays when the panel was open.
        if (component.isVisible && m_EnableAudio && Singleton<AudioManager>.exists && m_SwooshOutSound != null)
        {
            Singleton<AudioManager>.instance.PlaySound(m_SwooshOutSound, 1f);
        }
    }

    /// <summary>
    /// Closing goes through the toolbar, which is expected to call Hide.
    /// </summary>
    public void OnCloseButton()
    {
        CloseToolbar();
    }

    /// <summary>
    /// One-time layout that needs loaded transport and policy data, so it does nothing until
    /// loading is complete and Update keeps retrying. It hides transport types that are not loaded
    /// from both the tooltip and the tab, hides DLC-only groups, and sets m_Initialized last.
    /// </summary>
    private void Initialize()
    {
        if (Singleton<LoadingManager>.exists && Singleton<LoadingManager>.instance.m_loadingComplete == true)
        {
            // Starts from all twelve transport types; each of the seven optional types that is not
            // loaded hides its tooltip line and tab panel and lowers the count.
            int visiblePublicTransportTabButtonsCount = 12;
            if (!TransportManager.instance.TransportTypeLoaded(TransportInfo.TransportType.Taxi))
            {
                this.m_IncomeTooltipPublicTransport.Find("Taxi").Hide();
                Find<UIPanel>("TransportTypeTaxi").Hide();
                visiblePublicTransportTabButtonsCount--;
            }

            if (!TransportManager.instance.TransportTypeLoaded(TransportInfo.TransportType.Tram))
            {
                this.m_IncomeTooltipPublicTransport.Find("Tram").Hide();
                Find<UIPanel>("TransportTypeTram").Hide();
                visiblePublicTransportTabButtonsCount--;
            }

            if (!TransportManager.instance.TransportTypeLoaded(TransportInfo.TransportType.Monorail))
            {
                this.m_IncomeTooltipPublicTransport.Find("Monorail").Hide();
                Find<UIPanel>("TransportTypeMonorail").Hide();
                visiblePublicTransportTabButtonsCount--;
            }

            if (!TransportManager.instance.TransportTypeLoaded(TransportInfo.TransportType.CableCar))
            {
                this.m_IncomeTooltipPublicTransport.Find("CableCar").Hide();
                Find<UIPanel>("TransportTypeCableCar").Hide();
                visiblePublicTransportTabButtonsCount--;
            }

            if (!TransportManager.instance.TransportTypeLoaded(TransportInfo.TransportType.TouristBus))
            {
                this.m_IncomeTooltipPublicTransport.Find("Tours").Hide();
                Find<UIPanel>("TransportTypeTours").Hide();
                visiblePublicTransportTabButtonsCount--;
            }
            
            if (!TransportManager.instance.TransportTypeLoaded(TransportInfo.TransportType.Post))
            {
                this.m_IncomeTooltipPublicTransport.Find("Post").Hide();
                Find<UIPanel>("TransportTypePost").Hide();
                visiblePublicTransportTabButtonsCount--;
            }

            if (!TransportManager.instance.TransportTypeLoaded(TransportInfo.TransportType.Trolleybus))
            {
                this.m_IncomeTooltipPublicTransport.Find("Trolleybus").Hide();
                Find<UIPanel>("TransportTypeTrolleybus").Hide();
                visiblePublicTransportTabButtonsCount--;
            }

            // Refits the tooltip after hiding lines so it has no empty gaps.
            m_IncomeTooltipPublicTransport.FitChildrenVertically(5f);
            m_IncomeTooltipPublicTransport.Hide();

            // With six or fewer types a single column is used: the second column is hidden and the
            // first is moved. Otherwise the second background grows 31 per type beyond six; with
            // 10 types it becomes 124 high.
            if (visiblePublicTransportTabButtonsCount < 7)
            {
                Find<UISlicedSprite>("PublicTransportBackgroundSprite2").Hide();
                Find<UIPanel>("PublicTransportChartLabels2").Hide();
                //adjust horizontal layouts
                Find<UISlicedSprite>("PublicTransportBackgroundSprite").relativePosition = new Vector2(155, 53);
                Find<UIPanel>("PublicTransportChartLabels").relativePosition = new Vector2(149, 33);
                Find<UIPanel>("PublicTransportLayoutContainer").relativePosition = new Vector2(115, 60);
            }
            else
            {
                Find<UISlicedSprite>("PublicTransportBackgroundSprite2").height = (visiblePublicTransportTabButtonsCount - 6) * 31;
            }

            // Any hidden transport type moves the total group to a fixed position.
            if (visiblePublicTransportTabButtonsCount < 12)
            {
                var totalGroup = Find<UIPanel>("PublicTransportTab").Find<UIPanel>("Total");
                totalGroup.relativePosition = new Vector2(611, 215);
            }

            // The leisure line of the commercial tooltip follows whether the Leisure policy is
            // loaded.
            if (!Singleton<DistrictManager>.instance.IsPolicyLoaded(DistrictPolicies.Policies.Leisure))
            {
                m_IncomeTooltipCommercialTotal.Find("AfterDarkDLC").Hide();
            }
            else
            {
                m_IncomeTooltipCommercialTotal.Find("AfterDarkDLC").Show();
            }

            m_IncomeTooltipCommercialTotal.Find("GreenCitiesDLCCommercial").isVisible = SteamHelper.IsDLCOwned(SteamHelper.DLC.GreenCitiesDLC);
            m_IncomeTooltipCommercialTotal.FitChildrenVertically(5f);
            m_IncomeTooltipOffice.Find("GreenCitiesDLCOffice").isVisible = SteamHelper.IsDLCOwned(SteamHelper.DLC.GreenCitiesDLC);
            m_IncomeTooltipOffice.Find("FinancialDLCOffice").isVisible = SteamHelper.IsDLCOwned(SteamHelper.DLC.FinancialDistrictsDLC);
            m_IncomeTooltipOffice.FitChildrenVertically(5f);
            
            if (!SteamHelper.IsDLCOwned(SteamHelper.DLC.ParksDLC))
            {
                Find<UIPanel>("ParkAreasIncomeGroup").Hide();
            }

            bool hasIndustryDLC = SteamHelper.IsDLCOwned(SteamHelper.DLC.IndustryDLC);
            bool hasUrbanDLC = SteamHelper.IsDLCOwned(SteamHelper.DLC.UrbanDLC);
            UISprite industryItemIcon = Find<UISprite>("IncomePlayerIndustryIcon");
            UILabel industryItemTotal = Find<UILabel>("IncomePlayerIndustryTotal");
            // Same DLC split as the industry tab: combined texts with both DLCs, industry-only
            // with IndustryDLC, fishing icon and texts with UrbanDLC, and with neither the income
            // group is hidden.
            if (hasIndustryDLC && hasUrbanDLC)
            {
                industryItemIcon.tooltipLocaleID = "ECONOMYPANEL_TOOLTIP_INDUSTRYAREASANDFISHING_INCOME";
                industryItemTotal.tooltipLocaleID = "ECONOMYPANEL_TOOLTIP_INDUSTRYAREASANDFISHING_INCOME";
            }
            else if (hasIndustryDLC)
            {
                industryItemIcon.tooltipLocaleID = "ECONOMYPANEL_TOOLTIP_INDUSTRIAL_ONLYPLAYERINDUSTRY";
                industryItemTotal.tooltipLocaleID = "ECONOMYPANEL_TOOLTIP_INDUSTRIAL_ONLYPLAYERINDUSTRY";
            }
            else if (hasUrbanDLC)
            {
                industryItemIcon.spriteName = "InfoIconFishing";
                industryItemIcon.tooltipLocaleID = "ECONOMYPANEL_TOOLTIP_FISHING_INCOME";
                industryItemTotal.tooltipLocaleID = "ECONOMYPANEL_TOOLTIP_FISHING_INCOME";
            }
            else
            {
                Find<UIPanel>("PlayerIndustryIncomeGroup").Hide();
            }

            if (!SteamHelper.IsDLCOwned(SteamHelper.DLC.CampusDLC))
            {
                Find<UIPanel>("PlayerEducationIncomeGroup").Hide();
            }

            if(SteamHelper.IsDLCOwned(SteamHelper.DLC.ParksDLC))
            {
                Find<UIPanel>("TourismBarChartPanel").height = 136f;
                Find<UILabel>("LabelParks").isVisible = true;
                Find<UIPanel>("TourismLegendPanel").isVisible = true;
            }
            // Only reached when loading was complete, so Initialize runs its layout once.
            m_Initialized = true;
        }
    }

    /// <summary>
    /// Tourist share of transport income, summed over twelve passenger types with GetTouristIncome.
    /// Used by polls on the tourism service; the sum starts at zero when no manager exists because
    /// each call then returns 0.
    /// </summary>
    public static long PollPublicTransportTourismIncome()
    {
        long incomeTotal = GetTouristIncome(TransportInfo.TransportType.Bus, ItemClass.SubService.PublicTransportBus) +
        GetTouristIncome(TransportInfo.TransportType.Trolleybus, ItemClass.SubService.PublicTransportTrolleybus) +
        GetTouristIncome(TransportInfo.TransportType.Tram, ItemClass.SubService.PublicTransportTram) +
        GetTouristIncome(TransportInfo.TransportType.Metro, ItemClass.SubService.PublicTransportMetro) +
        GetTouristIncome(TransportInfo.TransportType.Train, ItemClass.SubService.PublicTransportTrain) +
        GetTouristIncome(TransportInfo.TransportType.Ship, ItemClass.SubService.PublicTransportShip) +
        GetTouristIncome(TransportInfo.TransportType.Monorail, ItemClass.SubService.PublicTransportMonorail) +
        GetTouristIncome(TransportInfo.TransportType.CableCar, ItemClass.SubService.PublicTransportCableCar) +
        GetTouristIncome(TransportInfo.TransportType.Airplane, ItemClass.SubService.PublicTransportPlane) +
        GetTouristIncome(TransportInfo.TransportType.Helicopter, ItemClass.SubService.PublicTransportPlane) +
        GetTouristIncome(TransportInfo.TransportType.Taxi, ItemClass.SubService.PublicTransportTaxi) +
        GetTouristIncome(TransportInfo.TransportType.TouristBus, ItemClass.SubService.PublicTransportTours);

        return incomeTotal;
    }

    /// <summary>
    /// Portion of park income credited to tourists, split by the tourist and resident counts in
    /// park entry 0. With income 10000, 30 tourists and 70 residents: 10000 / 100 = 100, then 100 *
    /// 30 = 3000. Integer division happens before multiplying, so 999 / 100 = 9 gives 270 instead
    /// of 299.7. A total of zero people is treated as 1 to avoid dividing by zero.
    /// </summary>
    public static long PollParkAreasTourismIncome()
    {
        var tourismAmount = 0L;
        if (Singleton<EconomyManager>.exists 
            && Singleton<DistrictManager>.exists)
        {
            var totalBeautificationIncome = 0L;
            var totalBeautificationExpenses = 0L;
            Singleton<EconomyManager>.instance.GetIncomeAndExpenses(ItemClass.Service.Beautification, ItemClass.SubService.None, ItemClass.Level.None, out totalBeautificationIncome, out totalBeautificationExpenses);
            tourismAmount += totalBeautificationIncome;
            var tourist = Singleton<DistrictManager>.instance.m_parks.m_buffer[0].m_finalTouristCount;
            var resident = Singleton<DistrictManager>.instance.m_parks.m_buffer[0].m_finalResidentCount;
            var totalPeople = tourist + resident;
            if (totalPeople == 0)
                totalPeople = 1;
            tourismAmount = tourismAmount / totalPeople;
            tourismAmount = tourismAmount * tourist;
        }
        return tourismAmount;
    }

    /// <summary>
    /// Income of one transport sub-service multiplied by the tourists' share of its average
    /// passengers. With 40 tourists and 60 residents, the share is 0.4, so income 5000 gives 2000.
    /// With no passengers the share stays 0 and the result is 0; the cast to long drops fractions.
    /// </summary>
    private static long GetTouristIncome(TransportInfo.TransportType transportType, ItemClass.SubService subService)
    {
        var finalAmount = 0L;
        var percentage = 0.0f;

        if (Singleton<TransportManager>.exists && Singleton<EconomyManager>.exists)
        {
            uint resident = Singleton<TransportManager>.instance.m_passengers[(int)transportType].m_residentPassengers.m_averageCount;
            uint tourist = Singleton<TransportManager>.instance.m_passengers[(int)transportType].m_touristPassengers.m_averageCount;
            var total = resident + tourist;

            if (total != 0)
            {
                percentage = (float)tourist / (float)total;
            }

            var totalIncome = 0L;
            var totalExpenses = 0L;
            Singleton<EconomyManager>.instance.GetIncomeAndExpenses(ItemClass.Service.PublicTransport, subService, ItemClass.Level.None, out totalIncome, out totalExpenses); 
            finalAmount = (long)(totalIncome * percentage);
        }

        return finalAmount;
    }
        
    /// <summary>
    /// Unity calls this every frame. Initialize is retried until it succeeds; the heavy refresh
    /// runs only while the panel is visible and an EconomyManager exists.
    /// </summary>
    void Update()
    {
        if (m_Initialized == false)
        {
            Initialize();
        }

        if (component.isVisible && Singleton<EconomyManager>.exists)
        {
            m_MainPanel.isEnabled = IsUnlocked(UnlockManager.Feature.Economy);

            UpdateIncomeExpenses();
            UpdateInvestments();
            // Loan offers are rebuilt every frame only while the loans tab is showing.
            if (m_LoansTab.isVisible)
            {
                PopulateLoansTab();
            }
        }
    }

    /// <summary>
    /// Looked up on first access and cached; if the lookup finds nothing, later accesses search
    /// again.
    /// </summary>
    private UIPanel investmentTooltip
    {
        get
        {
            if (m_investmentTooltip == null)
            {
                m_investmentTooltip = Find<UIPanel>("InvestmentTooltip");
            }

            return m_investmentTooltip;
        }
    }

    private UIScrollablePanel ownedInvestmentsScrollablePanel
    {
        get
        {
            if (m_ownedInvestmentsScrollablePanel == null)
            {
                m_ownedInvestmentsScrollablePanel = Find<UIScrollablePanel>("OwnedInvestmentsScrollablePanel");
            }

            return m_ownedInvestmentsScrollablePanel;
        }
    }

    private UIScrollablePanel investmentsScrollablePanel
    {
        get
        {
            if (m_investmentsScrollablePanel == null)
            {
                m_investmentsScrollablePanel = Find<UIScrollablePanel>("InvestmentsScrollablePanel");
            }

            return m_investmentsScrollablePanel;
        }
    }

    /// <summary>
    /// Hides any open investment tooltip and rebuilds both lists from the current investment
    /// buffer.
    /// </summary>
    private void InitializeInvestments()
    {
        investmentTooltip.Hide();

        InitializePurchasableInvestments();
        InitializeOwnedInvestments();
    }

    /// <summary>
    /// Clears the owned rows and adds one for each created investment with an Info that the player
    /// holds shares in.
    /// </summary>
    private void InitializeOwnedInvestments()
    {
        if (m_ownedInvestmentsTemplateList == null)
        {
            m_ownedInvestmentsTemplateList = new UIComponentTemplateList<UIPanel>(ownedInvestmentsScrollablePanel, "OwnedInvestmentItem");
        }
        else
        {
            m_ownedInvestmentsTemplateList.Clear();
        }

        if (m_ownedInvestments == null)
        {
            m_ownedInvestments = new Dictionary<byte, UIPanel>();
        }
        else
        {
            m_ownedInvestments.Clear();
        }
        
        Investment[] investments = EconomyManager.instance.m_investments.m_buffer;

        // Slot 0 is skipped and the byte counter stops below 255; the bound must stay under 256
        // because a byte wraps back to 0 and the loop would never end.
        for (byte investmentIndex = 1; investmentIndex < 255; ++investmentIndex)
        {
            if ((investments[investmentIndex].m_flags & Investment.Flags.Created) != Investment.Flags.None
                && investments[investmentIndex].Info != null
                && investments[investmentIndex].m_playerOwnedShareCount > 0)
            {
                AddOwnedInvestment(investmentIndex, ref investments[investmentIndex]);
            }
        }
    }
        
    /// <summary>
    /// Builds one row per created investment with an Info. Each slot's dictionary entry is
    /// overwritten with the new row or with null, so entries from an earlier build never survive
    /// into the new one.
    /// </summary>
    private void InitializePurchasableInvestments()
    {
        if (m_purchasableInvestmentsTemplateList == null)
        {
            m_purchasableInvestmentsTemplateList = new UIComponentTemplateList<UIPanel>(investmentsScrollablePanel, "InvestmentItem");
        }
        else
        {
            m_purchasableInvestmentsTemplateList.Clear();
        }

        Investment[] investments = EconomyManager.instance.m_investments.m_buffer;

        for (byte investmentIndex = 1; investmentIndex < 255; ++investmentIndex)
        {
            byte investmentID = investmentIndex; // a copy for actions to capture         
            if ((investments[investmentID].m_flags & Investment.Flags.Created) != Investment.Flags.None
                && investments[investmentID].Info != null)
            {
                // The slot number is stored on the row for code that identifies rows later, such
                // as the sorting comparers.
                UIPanel investmentItem = m_purchasableInvestmentsTemplateList.AddItem();
                investmentItem.objectUserData = (object) investmentIndex;
                m_purchasableInvestments[investmentID] = investmentItem;

                investmentItem.Find<UILabel>("InvestmentName").text = investments[investmentID].Info.m_investmentAI.GetLocalizedName();
                investments[investmentID].Info.m_investmentAI.SetSpriteName(investmentItem.Find<UISprite>("InvestmentIcon"));

                // Coin-based investments use a coin sold-out text; shares and any other unit use
                // the default text.
                switch (investments[investmentID].Info.m_investmentAI.m_unit)
                {
                    case InvestmentAI.Unit.Coin:
                        investmentItem.Find<UILabel>("SoldOutText").localeID = "INVESTMENTS_SOLD_OUT_COINS";
                        break;

                    case InvestmentAI.Unit.Share:
                    default:
                        investmentItem.Find<UILabel>("SoldOutText").localeID = "INVESTMENTS_SOLD_OUT";
                        break;
                }

                investmentItem.Find<UILabel>("LabelRequirementText").text = LocaleFormatter.FormatGeneric("INVESTMENTS_REQUIREMENT", investments[investmentID].Info.m_investmentAI.GetLocalizedRequirementText());

                UIButton buyButton = investmentItem.Find<UIButton>("Buy");
                // Clicking the buy button or its overlay opens the buy dialog for the captured
                // slot.
                buyButton.eventClicked += (component, eventParam) =>
                {
                    BuySellInvestmentPanel.ShowPanel(investmentID, BuySellInvestmentPanel.Mode.Buy);
                };
                // The tooltip appears to the right of the row only while the button is enabled,
                // and is hidden on leave.
                buyButton.eventMouseEnter += (component, eventParam) =>
                    {
                        if (component.isEnabled)
                        {
                            investmentTooltip.absolutePosition = new Vector3(investmentItem.absolutePosition.x + investmentItem.width, investmentItem.absolutePosition.y, 0);
                            investmentTooltip.GetComponent<InvestmentTooltip>().SetInvestment(investmentID);
                            investmentTooltip.Show();
                        }
                    };
                buyButton.eventMouseLeave += (component, eventParam) =>
                    {
                        investmentTooltip.Hide();
                    };

                var buyButtonOverlay = investmentItem.Find<UIButton>("BuyOverlay");
                buyButtonOverlay.eventClicked += (component, eventParam) =>
                {
                    BuySellInvestmentPanel.ShowPanel(investmentID, BuySellInvestmentPanel.Mode.Buy);
                };
                buyButtonOverlay.eventMouseEnter += (component, eventParam) =>
                {
                    if (component.isEnabled)
                    {
                        investmentTooltip.absolutePosition = new Vector3(investmentItem.absolutePosition.x + investmentItem.width, investmentItem.absolutePosition.y, 0);
                        investmentTooltip.GetComponent<InvestmentTooltip>().SetInvestment(investmentID);
                        investmentTooltip.Show();
                        // The overlay adds a "Hovered" suffix to the buy button's sprite on enter
                        // and strips it on leave, so the button looks hovered while the pointer is
                        // over the overlay.
                        buyButton.normalBgSprite += "Hovered";
                    }
                };
                buyButtonOverlay.eventMouseLeave += (component, eventParam) =>
                {
                    investmentTooltip.Hide();
                    buyButton.normalBgSprite = buyButton.normalBgSprite.Replace("Hovered", string.Empty);
                };
            }
            else
            {
                // null the slot for this investment
                m_purchasableInvestments[investmentID] = null;
            }
        }
    }

    /// <summary>
    /// Adds a row for an owned investment unless one already exists for the slot; a null entry left
    /// by RemoveOwnedInvestment counts as missing. Sell handlers mirror the buy ones, but the
    /// tooltip opens to the left of the row.
    /// </summary>
    public void AddOwnedInvestment(byte investmentID, ref Investment investment)
    {
        UIPanel investmentItem;
        InvestmentInfo info = investment.Info;
        if (!m_ownedInvestments.TryGetValue(investmentID, out investmentItem) || investmentItem == null)
        {
            investmentItem = m_ownedInvestmentsTemplateList.AddItem();
            investmentItem.objectUserData = (object) investmentID;
            m_ownedInvestments[investmentID] = investmentItem;

            investmentItem.Find<UILabel>("InvestmentName").text = info.m_investmentAI.GetLocalizedName();
            EconomyManager.instance.m_investments.m_buffer[investmentID].Info.m_investmentAI.SetSpriteName(investmentItem.Find<UISprite>("InvestmentIcon"));
            investmentItem.Find<UILabel>("ShareCountLabel").text = info.m_investmentAI.GetLocalizedUnitPlural();

            UIButton sellButton = investmentItem.Find<UIButton>("Sell");
            sellButton.eventClicked += (component, eventParam) =>
            {
                BuySellInvestmentPanel.ShowPanel(investmentID, BuySellInvestmentPanel.Mode.Sell);
            };
            sellButton.eventMouseEnter += (component, eventParam) =>
            {
                investmentTooltip.absolutePosition = new Vector3(investmentItem.absolutePosition.x - investmentTooltip.width, investmentItem.absolutePosition.y, 0);
                investmentTooltip.GetComponent<InvestmentTooltip>().SetInvestment(investmentID);
                investmentTooltip.Show();
            };
            sellButton.eventMouseLeave += (component, eventParam) =>
            {
                investmentTooltip.Hide();
            };

            var buttonOverlay = investmentItem.Find<UIButton>("ButtonOverlay");
            buttonOverlay.eventClicked += (component, eventParam) =>
            {
                BuySellInvestmentPanel.ShowPanel(investmentID, BuySellInvestmentPanel.Mode.Sell);
            };
            buttonOverlay.eventMouseEnter += (component, eventParam) =>
            {
                investmentTooltip.absolutePosition = new Vector3(investmentItem.absolutePosition.x - investmentTooltip.width, investmentItem.absolutePosition.y, 0);
                investmentTooltip.GetComponent<InvestmentTooltip>().SetInvestment(investmentID);
                investmentTooltip.Show();
                sellButton.normalBgSprite += "Hovered";
            };
            buttonOverlay.eventMouseLeave += (component, eventParam) =>
            {
                investmentTooltip.Hide();
                sellButton.normalBgSprite = sellButton.normalBgSprite.Replace("Hovered", string.Empty);
            };
        }
    }

    /// <summary>
    /// Removes the row and keeps the key with a null value, so update loops skip it and a later
    /// AddOwnedInvestment creates a new row.
    /// </summary>
    public void RemoveOwnedInvestment(byte investmentID)
    {
        UIPanel investmentItem;
        if (m_ownedInvestments.TryGetValue(investmentID, out investmentItem) && investmentItem != null)
        {
            m_ownedInvestmentsTemplateList.RemoveItem(investmentItem);
            m_ownedInvestments[investmentID] = null;
        }
    }
        
    /// <summary>
    /// Per-frame investment refresh. It updates the tab lock, then for each purchasable row its
    /// availability, sold-out state, value and change, then for each owned row its bankruptcy
    /// state, holdings and gain, and finally sorts both lists.
    /// </summary>
    private void UpdateInvestments()
    {
        // update tab button state
        if (component.isVisible)
        {
            bool enabled = IsUnlocked(UnlockManager.Feature.Investments);

            m_investmentsTabButton.isEnabled = enabled;
            m_investmentsTabButton.tooltip = enabled ? string.Empty : GetUnlockText(UnlockManager.Feature.Investments);
        }

        Investment[] investments = EconomyManager.instance.m_investments.m_buffer;

        // update purchasable investment items
        for (byte investmentIndex = 1; investmentIndex < 255; ++investmentIndex)
        {
            UIPanel investmentItem;
            // Missing or null slots have no row and are skipped.
            if (m_purchasableInvestments.TryGetValue(investmentIndex, out investmentItem) && investmentItem != null)
            {
                int progressStatus;

                // update whether the investment is available based on system progress
                bool isAvailable = investments[investmentIndex].Info.m_investmentAI.IsAvailable(investmentIndex, ref investments[investmentIndex], out progressStatus);
                bool isSoldOut = investments[investmentIndex].Info.m_investmentAI.AvailableForBuyingCount(ref investments[investmentIndex]) == 0;
                investmentItem.isEnabled = isAvailable;
                // Exactly one of the three state panels shows: enabled when available and not sold
                // out, disabled when unavailable, sold out when available but with no units left
                // to buy.
                investmentItem.Find<UIPanel>("PanelEnabled").isVisible = isAvailable && !isSoldOut;
                investmentItem.Find<UIPanel>("PanelDisabled").isVisible = !isAvailable;
                investmentItem.Find<UIPanel>("PanelSoldOut").isVisible = isAvailable && isSoldOut;

                if (!isAvailable)
                {
                    // hide buy panel if this investment is not available
                    BuySellInvestmentPanel panel = BuySellInvestmentPanel.instance;
                    // An open buy dialog for an investment that just became unavailable is closed.
                    if (panel.mode == BuySellInvestmentPanel.Mode.Buy && panel.currentInvestment == investmentIndex)
                    {
                        BuySellInvestmentPanel.HidePanel();
                    }

                    // update progress bar
                    string localeText;
                    // Unlock progress comes in 0 to 1 and is scaled to the bar's 0 to 100 range,
                    // so 0.35 becomes 35.
                    investmentItem.Find<UIProgressBar>("RequirementProgressBar").value = investments[investmentIndex].Info.m_investmentAI.GetUnlockProgress(out localeText) * 100.0f;
                    investmentItem.Find<UILabel>("RequirementProgressBarText").text = localeText;
                }

                investmentItem.Find<UIButton>("Buy").isEnabled = !isSoldOut;
                investmentItem.Find<UIButton>("BuyOverlay").isEnabled = !isSoldOut;

                // update value
                investmentItem.Find<UILabel>("InvestmentValue").text = investments[investmentIndex].Info.m_investmentAI.GetFormattedCurrentValue(ref investments[investmentIndex]);

                // update change
                double rate = Math.Round(investments[investmentIndex].Info.m_investmentAI.CalculateChangeRate(investmentIndex, ref investments[investmentIndex], 5), 2);
                UILabel label = investmentItem.Find<UILabel>("InvestmentValueChange");
                string text = String.Format("{0}%", rate);
                if (rate > 0)
                {
                    text = "+" + text;
                }

                label.text = text;
                if (rate > 0)
                {
                    label.textColor = m_positiveNumberColor;
                }
                else if (rate < 0)
                {
                    label.textColor = m_negativeNumberColor;
                }
                else
                {
                    label.textColor = m_neutralNumberColor;
                }
            }
        }

        // update owned investment items
        for (byte investmentIndex = 1; investmentIndex < 255; ++investmentIndex)
        {
            UIPanel investmentItem;
            if (m_ownedInvestments.TryGetValue(investmentIndex, out investmentItem) && investmentItem != null)
            {
                int progressStatus;

                // update whether the investment is available based on system progress
                bool isAvailable = investments[investmentIndex].Info.m_investmentAI.IsAvailable(investmentIndex, ref investments[investmentIndex], out progressStatus);
                // Unavailable with no progress left counts as bankrupt: an open sell dialog for it
                // closes, the holding and money spent are set to zero in the investment buffer,
                // and the row is removed.
                if (!isAvailable && progressStatus <= 0)
                {
                    // hide buy/sell panel if impossible to sell it any more
                    BuySellInvestmentPanel panel = BuySellInvestmentPanel.instance;
                    if (panel.mode == BuySellInvestmentPanel.Mode.Sell && panel.currentInvestment == investmentIndex)
                    {
                        BuySellInvestmentPanel.HidePanel();
                    }

                    // bankrupt - all gone
                    investments[investmentIndex].m_playerOwnedShareCount = 0;
                    investments[investmentIndex].m_playerSpentMoney = 0;
                    RemoveOwnedInvestment(investmentIndex);
                }
                else
                {
                    var progressBar = investmentItem.Find<UIProgressBar>("BankruptProgressBar");
                    var rowDifference = investmentItem.Find<UIPanel>("RowDifference");
                    if (!isAvailable)
                    {
                        progressBar.isVisible = true;
                        rowDifference.isVisible = false;

                        // update progress
                        progressBar.value = progressStatus / (float)investments[investmentIndex].Info.m_investmentAI.m_availableDaysBeforeBankrupt * 100.0f;
                        progressBar.Find<UILabel>("BankruptProgressBarText").text = LocaleFormatter.FormatGeneric("INVESTMENTS_BANKRUPT", progressStatus);
                    }
                    else
                    {
                        progressBar.isVisible = false;
                        rowDifference.isVisible = true;
                    }

                    // update you invested
                    investmentItem.Find<UILabel>("YouInvestedNumber").text = investments[investmentIndex].m_playerSpentMoney.ToString(Settings.moneyFormatNoCents, LocaleManager.cultureInfo);

                    // update owned shares
                    investmentItem.Find<UILabel>("ShareCountNumber").text = investments[investmentIndex].m_playerOwnedShareCount.ToString();

                    // update current value
                    int currentValue = investments[investmentIndex].Info.m_investmentAI.CalculatePrice(ref investments[investmentIndex], investments[investmentIndex].m_playerOwnedShareCount);
                    investmentItem.Find<UILabel>("CurrentValueNumber").text = currentValue.ToString(Settings.moneyFormatNoCents, LocaleManager.cultureInfo);

                    // update difference
                    int difference = currentValue - investments[investmentIndex].m_playerSpentMoney;
                    UILabel label = investmentItem.Find<UILabel>("DifferenceNumber");
                    label.text = difference.ToString(Settings.moneyFormatNoCents, LocaleManager.cultureInfo);
                    // update difference label text and color
                    if (difference > 0)
                    {
                        label.textColor = m_positiveNumberColor;
                    }
                    else if (difference < 0)
                    {
                        label.textColor = m_negativeNumberColor;
                    }
                    else
                    {
                        label.textColor = m_neutralNumberColor;
                    }
                    rowDifference.Find<UILabel>("DifferenceLabel").text = difference < 0 ? Locale.Get("INVESTMENTS_LOSS") : Locale.Get("INVESTMENTS_GAIN");
                }
            }
        }

        // finally, sort
        this.m_purchasableInvestmentsTemplateList.Sort(InvestmentPanelPurchasableComparer.Instance);
        this.m_ownedInvestmentsTemplateList.Sort(InvestmentPanelOwnedComparer.Instance);
    }

    /// <summary>
    /// Query plus cache for one slice of income and expenses. Poll sums the figures for its
    /// service, sub-services and level, then reformats each string only when its number or the
    /// culture object changes. Update binds to named text components on its first call and writes
    /// the cached strings on every later call.
    /// </summary>
    private sealed class IncomeExpensesPoll
    {
        private ItemClass.Service m_Service;
        private ItemClass.Service m_SecondService;
        private ItemClass.SubService[] m_SubService;
        private ItemClass.Level m_Level;

        /// <summary>
        /// Set by the first Update; labels are then fixed to the root passed on that call.
        /// </summary>
        private bool m_Bound = false;
        private string m_IncomeFieldName;
        private string m_ExpensesFieldName;
        private string m_ProfitFieldName;
        private UITextComponent m_IncomeField;
        private UITextComponent m_ExpensesField;
        private UITextComponent m_ProfitField;

        /// <summary>
        /// Int64.MaxValue and "N/A" stand for "not yet polled"; the first Poll sees a different
        /// value and formats all three strings.
        /// </summary>
        private long m_Income = Int64.MaxValue;
        private long m_Expenses = Int64.MaxValue;
        private long m_Profit = Int64.MaxValue;
        private string m_IncomeString = "N/A";
        private string m_ExpensesString = "N/A";
        private string m_ProfitString = "N/A";
        /// <summary>
        /// Starts null so the first Poll formats even when the values match the starting numbers.
        /// </summary>
        private CultureInfo m_CultureInfo = null;
        /// <summary>
        /// When set, Poll skips the normal sum and computes player industry without its four
        /// specializations and fishing.
        /// </summary>
        private bool m_HackedForUniqueFactories = false;

        /// <summary>
        /// Service-level poll: one sub-service slot left at the enum's default value, no level, no
        /// profit label. A second service, when given, is polled with the same filters and added.
        /// </summary>
        public IncomeExpensesPoll(ItemClass.Service service,
                                  string incomeFieldName,
                                  string expensesFieldName,
                                  ItemClass.Service secondService = ItemClass.Service.None)
        {
            m_Service = service;
            m_SecondService = secondService;
            m_SubService = new ItemClass.SubService[1];
            m_Level = ItemClass.Level.None;
            m_IncomeFieldName = incomeFieldName;
            m_ExpensesFieldName = expensesFieldName;
        }

        /// <summary>
        /// Single sub-service poll with an optional profit label and the unique-factories flag.
        /// </summary>
        public IncomeExpensesPoll(ItemClass.Service service,
                                  ItemClass.SubService subService,
                                  string incomeFieldName,
                                  string expensesFieldName,
                                  string profitFieldName = "",
                                  bool hackedForUniqueFactories = false)
        {
            m_Service = service;
            m_SubService = new ItemClass.SubService[1];
            m_SubService[0] = subService;
            m_Level = ItemClass.Level.None;
            m_IncomeFieldName = incomeFieldName;
            m_ExpensesFieldName = expensesFieldName;
            m_ProfitFieldName = profitFieldName;
            m_HackedForUniqueFactories = hackedForUniqueFactories;
        }

        /// <summary>
        /// Keeps the caller's array itself, so a poll sums every sub-service listed there.
        /// </summary>
        public IncomeExpensesPoll(ItemClass.Service service,
                                  ItemClass.SubService[] subService,
                                  string incomeFieldName,
                                  string expensesFieldName)
        {
            m_Service = service;
            m_SubService = subService;
            m_Level = ItemClass.Level.None;
            m_IncomeFieldName = incomeFieldName;
            m_ExpensesFieldName = expensesFieldName;
        }

        /// <summary>
        /// Single sub-service at a given level, without a profit label.
        /// </summary>
        public IncomeExpensesPoll(ItemClass.Service service,
                                  ItemClass.SubService subService,
                                  ItemClass.Level level,
                                  string incomeFieldName,
                                  string expensesFieldName)
        {
            m_Service = service;
            m_SubService = new ItemClass.SubService[1];
            m_SubService[0] = subService;
            m_Level = level;
            m_IncomeFieldName = incomeFieldName;
            m_ExpensesFieldName = expensesFieldName;
        }

        /// <summary>
        /// Several sub-services at a given level, summed in Poll.
        /// </summary>
        public IncomeExpensesPoll(ItemClass.Service service,
                                  ItemClass.SubService[] subService,
                                  ItemClass.Level level,
                                  string incomeFieldName,
                                  string expensesFieldName)
        {
            m_Service = service;
            m_SubService = subService;
            m_Level = level;
            m_IncomeFieldName = incomeFieldName;
            m_ExpensesFieldName = expensesFieldName;
        }

        public string incomeString
        {
            get { return m_IncomeString; }
        }
        public string expensesString
        {
            get { return m_ExpensesString; }
        }        

        /// <summary>
        /// Raw numbers as double; they stay at Int64.MaxValue until the first Poll.
        /// </summary>
        public double income
        {
            get { return m_Income; }
        }
        public double expenses
        {
            get { return m_Expenses; }
        }
        
        /// <summary>
        /// Recomputes the figures. Without an EconomyManager all three become zero. Money values
        /// are stored at 100 times the displayed amount, so 123456 is shown as 1234.56 in the given
        /// format and culture.
        /// </summary>
        public void Poll(string moneyFormat, CultureInfo moneyLocale)
        {
            long income = 0;
            long expenses = 0;
            long profit = 0L;

            if (Singleton<EconomyManager>.exists)
            {
                if (m_HackedForUniqueFactories == false)
                {
                    // Normal path: income and expenses are summed over every sub-service, and the
                    // second service is added under the same filters when set.
                    for (int i = 0; i < m_SubService.Length; ++i)
                    {
                        long currIncome, currExpenses;                        

                        Singleton<EconomyManager>.instance.GetIncomeAndExpenses(m_Service, m_SubService[i], m_Level, out currIncome, out currExpenses);
                        income += currIncome;
                        expenses += currExpenses;

                        if (m_SecondService != ItemClass.Service.None)
                        {
                            Singleton<EconomyManager>.instance.GetIncomeAndExpenses(m_SecondService, m_SubService[i], m_Level, out currIncome, out currExpenses);
                            income += currIncome;
                            expenses += currExpenses;
                        }
                    }

                    // Fire department figures also include the Disaster service.
                    if (m_Service == ItemClass.Service.FireDepartment)
                    {
                        for (int i = 0; i < m_SubService.Length; ++i)
                        {
                            long currIncome = 0L, currExpenses = 0L;

                            Singleton<EconomyManager>.instance.GetIncomeAndExpenses(ItemClass.Service.Disaster, m_SubService[i], m_Level, out currIncome, out currExpenses);
                            income += currIncome;
                            expenses += currExpenses;
                        }
                    }
                    // Tourism income also includes the tourist share of transport income and, with
                    // ParksDLC, of park income.
                    if (m_Service == ItemClass.Service.Tourism)
                    {
                        income += PollPublicTransportTourismIncome();

                        if (SteamHelper.IsDLCOwned(SteamHelper.DLC.ParksDLC))
                        {
                            income += PollParkAreasTourismIncome();
                        }
                    }

                    // With CampusDLC, education figures include level 3 campus buildings and all
                    // varsity arenas; a campus type includes its own arenas; monuments include
                    // arenas outside any campus. These reads use m_arenas as last filled by
                    // SetupArenasData.
                    if (SteamHelper.IsDLCOwned(SteamHelper.DLC.CampusDLC))
                    {
                        // Education also includes the level 3 campus buildings and the Varsity arena expenses
                        if (m_Service == ItemClass.Service.Education)
                        {
                            long currIncome = 0, currExpenses = 0;
                            Singleton<EconomyManager>.instance.GetIncomeAndExpenses(ItemClass.Service.PlayerEducation, ItemClass.SubService.PlayerEducationLiberalArts, ItemClass.Level.Level3, out currIncome, out currExpenses);
                            income += currIncome;
                            expenses += currExpenses;

                            currIncome = currExpenses = 0;
                            Singleton<EconomyManager>.instance.GetIncomeAndExpenses(ItemClass.Service.PlayerEducation, ItemClass.SubService.PlayerEducationTradeSchool, ItemClass.Level.Level3, out currIncome, out currExpenses);
                            income += currIncome;
                            expenses += currExpenses;

                            currIncome = currExpenses = 0;
                            Singleton<EconomyManager>.instance.GetIncomeAndExpenses(ItemClass.Service.PlayerEducation, ItemClass.SubService.PlayerEducationUniversity, ItemClass.Level.Level3, out currIncome, out currExpenses);
                            income += currIncome;
                            expenses += currExpenses;

                            currIncome = currExpenses = 0;

                            // income handled separately
                            GetVarsityArenaExpenses(ItemClass.SubService.None, ref expenses);
                        }

                        // We need to increase Player Education's expenses with the expenses of the respective arenas
                        if (m_Service == ItemClass.Service.PlayerEducation)
                        {
                            // income handled separately                           
                            GetVarsityArenaExpenses(m_SubService[0], ref expenses);
                        }

                        // Monument expense is rounded up to 2 decimals after adding expenses of Arena Maintenance building
                        // This is a hack to get the exact expense of maintenance building of the monuments to be displayed in the EconomyPanel
                        if (m_Service == ItemClass.Service.Monument)
                        {
                            GetAdditionalMonumentExpenses(ref expenses);
                        }
                    }
                }
                else
                {
                    // Unique factories: start from all player industry, then subtract farming,
                    // forestry, ore, oil and fishing. With total 1000, farming 200, forestry 100,
                    // ore 150, oil 50 and fishing 100, the remainder is 400.
                    long currIncome = 0L, currExpenses = 0L;

                    Singleton<EconomyManager>.instance.GetIncomeAndExpenses(ItemClass.Service.PlayerIndustry, ItemClass.SubService.None, ItemClass.Level.None, out income, out expenses);

                    Singleton<EconomyManager>.instance.GetIncomeAndExpenses(ItemClass.Service.PlayerIndustry, ItemClass.SubService.PlayerIndustryFarming, ItemClass.Level.None, out currIncome, out currExpenses);
                    income -= currIncome;
                    expenses -= currExpenses;
                    currIncome = currExpenses = 0L;

                    Singleton<EconomyManager>.instance.GetIncomeAndExpenses(ItemClass.Service.PlayerIndustry, ItemClass.SubService.PlayerIndustryForestry, ItemClass.Level.None, out currIncome, out currExpenses);
                    income -= currIncome;
                    expenses -= currExpenses;
                    currIncome = currExpenses = 0L;

                    Singleton<EconomyManager>.instance.GetIncomeAndExpenses(ItemClass.Service.PlayerIndustry, ItemClass.SubService.PlayerIndustryOre, ItemClass.Level.None, out currIncome, out currExpenses);
                    income -= currIncome;
                    expenses -= currExpenses;
                    currIncome = currExpenses = 0L;

                    Singleton<EconomyManager>.instance.GetIncomeAndExpenses(ItemClass.Service.PlayerIndustry, ItemClass.SubService.PlayerIndustryOil, ItemClass.Level.None, out currIncome, out currExpenses);
                    income -= currIncome;
                    expenses -= currExpenses;

                    Singleton<EconomyManager>.instance.GetIncomeAndExpenses(ItemClass.Service.Fishing, ItemClass.SubService.None, ItemClass.Level.None, out currIncome, out currExpenses);
                    income -= currIncome;
                    expenses -= currExpenses;
                }
            }

            // Profit is always income minus expenses, including for the unique-factories
            // remainder.
            profit = income - expenses;

            // Each string is rebuilt only on change, comparing the culture by reference, which
            // avoids per-frame string allocation for unchanged values.
            if (income != m_Income || !object.ReferenceEquals(m_CultureInfo, moneyLocale))
            {
                m_Income = income;
                m_IncomeString = (m_Income / 100.0).ToString(moneyFormat, moneyLocale);
            }
            if (expenses != m_Expenses || !object.ReferenceEquals(m_CultureInfo, moneyLocale))
            {
                m_Expenses = expenses;
                m_ExpensesString = (m_Expenses / 100.0).ToString(moneyFormat, moneyLocale);
            }
            if (profit != m_Profit || !object.ReferenceEquals(m_CultureInfo, moneyLocale))
            {
                m_Profit = profit;
                m_ProfitString = (m_Profit / 100.0).ToString(moneyFormat, moneyLocale);
            }

            // Stored after the comparisons so a culture change reformats all three strings in the
            // same call.
            m_CultureInfo = moneyLocale;
        }

        /// <summary>
        /// Arenas outside any campus count toward monument expenses.
        /// </summary>
        private void GetAdditionalMonumentExpenses (ref long expenses)
        {
            CalculateArenasExpenses(ArenaIndex.NonVarsity, ref expenses);
        }

        /// <summary>
        /// Sub-service None adds all three varsity groups, as the education total does; a campus
        /// sub-service adds only its own group; any other sub-service adds nothing.
        /// </summary>
        private void GetVarsityArenaExpenses (ItemClass.SubService subService, ref long expenses)
        {               
            switch (subService)
            {
                // Collect the expenses of all Varsity Arenas
                case ItemClass.SubService.None:
                    {
                        CalculateArenasExpenses(ArenaIndex.TradeSchool, ref expenses);
                        CalculateArenasExpenses(ArenaIndex.LiberalArts, ref expenses);
                        CalculateArenasExpenses(ArenaIndex.University, ref expenses);
                        break;
                    }
                // Collect the expenses of Trade School Varsity Arenas
                case ItemClass.SubService.PlayerEducationTradeSchool:
                    {
                        CalculateArenasExpenses(ArenaIndex.TradeSchool, ref expenses);
                        break;
                    }
                // Collect the expenses of Liberal Arts Varsity Arenas
                case ItemClass.SubService.PlayerEducationLiberalArts:
                    {
                        CalculateArenasExpenses(ArenaIndex.LiberalArts, ref expenses);
                        break;
                    } 
                // Collect the expenses of University Varsity Arenas
                case ItemClass.SubService.PlayerEducationUniversity:
                    {
                        CalculateArenasExpenses(ArenaIndex.University, ref expenses);
                        break;
                    }
            }              
        }

        /// <summary>
        /// Adds the maintenance of each arena in the given group whose building AI is a
        /// PlayerBuildingAI; other buildings add nothing. Requires m_arenas to be allocated, which
        /// Start does.
        /// </summary>
        private void CalculateArenasExpenses (ArenaIndex arenaIndex, ref long expenses)
        {
            for (int i = 0; i < m_arenas[(int)arenaIndex].Count; ++i)
            {
                ushort buildingId = m_arenas[(int)arenaIndex][i];
                PlayerBuildingAI buildingAI = Singleton<BuildingManager>.instance.m_buildings.m_buffer[buildingId].Info.m_buildingAI as PlayerBuildingAI;
                if (buildingAI != null)
                {
                    int paidMaintenance = buildingAI.GetFinalMaintenanceCost(buildingId, ref Singleton<BuildingManager>.instance.m_buildings.m_buffer[buildingId]);

                    // Workaround to get the exact maintenance cost - round up after 2 decimals
                    paidMaintenance = (int)((float)paidMaintenance * 0.16) * 100;
                    expenses = ((expenses + paidMaintenance) * 100 + 99) / 100;
                }
            }
        }
        
        /// <summary>
        /// On the first call only looks up the income, expenses and profit labels under root and
        /// writes nothing; on later calls writes the cached strings into whichever labels were
        /// found. The post sub-service of public transport always shows "-" as income.
        /// </summary>
        public void Update(UIComponent root)
        {
            if (!m_Bound)
            {
                m_Bound = true;
                m_IncomeField = root.Find<UITextComponent>(m_IncomeFieldName);
                m_ExpensesField = root.Find<UITextComponent>(m_ExpensesFieldName);
                m_ProfitField = root.Find<UITextComponent>(m_ProfitFieldName);
                
            }
            else
            {
                if (m_IncomeField != null)
                {
                    if ((m_Service == ItemClass.Service.PublicTransport) && (m_SubService[0] == ItemClass.SubService.PublicTransportPost))
                    {
                        m_IncomeField.text = "-";
                    }
                    else
                    {
                        m_IncomeField.text = incomeString;
                    }
                }
                if (m_ExpensesField != null)
                {
                    m_ExpensesField.text = expensesString;
                }
                if (m_ProfitField != null)
                {
                    m_ProfitField.text = m_ProfitString;
                }
            }
        }

    }
}
