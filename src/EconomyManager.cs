using System;
using System.Collections.Generic;
using ColossalFramework;
using ColossalFramework.IO;
using ColossalFramework.Threading;
using UnityEngine;

/// <summary>
/// The city's money. Cash is kept in hundredths of a money unit. Income and expenses are booked by
/// item class into a weekly ledger (a week is 4096 frames), and the panels read the last finished
/// week. It also holds the loans, tax rates, service budgets and the investments.
/// </summary>
public class EconomyManager : SimulationManagerBase<EconomyManager, EconomyProperties>, ISimulationManager
{
	public enum Resource
	{
		CitizenIncome,
		TourismIncome,
		PublicIncome,
		PrivateIncome,
		RewardAmount,
		RefundAmount,
		LoanAmount,
		Construction,
		Maintenance,
		PolicyCost,
		Landscaping,
		FeePayment
	}

	/// <summary>
	/// Amounts in hundredths, the interest rate in hundredths of a percent, the length in weeks.
	/// </summary>
	public struct Loan
	{
		public int m_amountTaken;

		public int m_amountLeft;

		public int m_interestRate;

		public int m_length;
	}

	/// <summary>
	/// A bank's offer: the amount in whole units, the interest in percent, the length in weeks.
	/// </summary>
	[Serializable]
	public struct LoanInfo
	{
		public int m_amount;

		public int m_interest;

		public int m_length;

		public LoanInfo(int amount, int interest, int length)
		{
			m_amount = amount;
			m_interest = interest;
			m_length = length;
		}
	}

	private const int kLoanCount = 3;

	private const int kInvestmentCount = 255;

	private const int kDefaultTaxRate = 9;

	private const int kDefaultBudget = 100;

	private const int kTaxPolicyStep = 2;

	// Ledger kinds. Citizen and tourist income are kept apart from other income because the panels
	// ask for them across every class.
	private const int kOtherIncome = 0;

	private const int kCitizenIncome = 1;

	private const int kTourismIncome = 2;

	private const int kPrivateIncome = 3;

	private const int kExpenses = 4;

	private const int kKindCount = 5;

	private const int kIncomeKinds = (1 << kOtherIncome) | (1 << kCitizenIncome) | (1 << kTourismIncome);

	private const int kServiceSlots = ItemClass.ServiceCount + 1;

	private const int kSubServiceSlots = ItemClass.SubServiceCount + 1;

	// Slot 0 is Level.None, then Level1 to Level5.
	private const int kLevelSlots = ItemClass.LevelCount + 1;

	private const int kLedgerSize = kKindCount * kServiceSlots * kSubServiceSlots * kLevelSlots;

	// Slot 0 of the sub-service dimension stands for SubService.None: setting it sets every slot.
	private const int kTaxSubSlots = ItemClass.PrivateSubServiceCount + 1;

	private const int kBudgetSubSlots = ItemClass.PublicSubServiceCount + 1;

	public Array8<Investment> m_investments;

	[NonSerialized]
	[GuideMetaData(27)]
	public GenericGuide m_economyNotUsedGuide;

	[NonSerialized]
	[GuideMetaData(28)]
	public GenericGuide m_loanNeededGuide;

	[NonSerialized]
	[GuideMetaData(149)]
	public GenericGuide m_investmentsPanelOpened;

	[NonSerialized]
	[GuideMetaData(150)]
	public GenericGuide m_investmentBought;

	[NonSerialized]
	[GuideMetaData(151)]
	public GenericGuide m_investmentSold;

	[NonSerialized]
	public EconomyWrapper m_EconomyWrapper;

	/// <summary>
	/// Investment profit of the last finished game month, in whole units.
	/// </summary>
	public int m_finalMonthlyEarned;

	/// <summary>
	/// Money spent on shares this game month, in whole units.
	/// </summary>
	public int m_tempSpendOnInvestment;

	public DateTime m_lastInvestmentBuy;

	public DateTime m_lastInvestmentSell;

	public bool m_allIn;

	private readonly object m_cashLock = new object();

	private long m_cashAmount;

	private long m_lastCashAmount;

	private long m_lastCashDelta;

	private long m_weekStartCash;

	private int m_moneyEarnedFromInvestments;

	private int m_tempMonthlyEarned;

	private long[] m_tempLedger;

	private long[] m_finalLedger;

	private long m_tempPolicyExpenses;

	private long m_finalPolicyExpenses;

	private long m_tempLoanExpenses;

	private long m_finalLoanExpenses;

	private int[] m_taxRates;

	private int[] m_budgets;

	private Loan[] m_loans;

	private DateTime m_lastInvestmentDay;

	private int m_lastMonth;

	private uint m_lastStepFrame = uint.MaxValue;

	/// <summary>
	/// Set when a maintenance or policy payment could not be paid in full.
	/// </summary>
	private volatile bool m_outOfMoney;

	/// <summary>
	/// Fired on the main thread after the investments' values change.
	/// </summary>
	public event Action m_investmentsUpdated;

	/// <summary>
	/// The city's cash in whole units.
	/// </summary>
	public static long playerMoney => Singleton<EconomyManager>.instance.m_cashAmount / 100;

	/// <summary>
	/// The cash in hundredths as of the last simulation frame, for readers on other threads.
	/// </summary>
	public long LastCashAmount => m_lastCashAmount;

	/// <summary>
	/// How the cash changed over the last finished week, in hundredths.
	/// </summary>
	public long LastCashDelta => m_lastCashDelta;

	/// <summary>
	/// Profit from sold shares since the game began, in whole units.
	/// </summary>
	public int moneyEarnedFromInvestments => m_moneyEarnedFromInvestments;

	protected override void Awake()
	{
		base.Awake();
		m_investments = new Array8<Investment>((uint)kInvestmentCount);
		// Slot 0 is never used, so 0 can mean "no investment".
		m_investments.CreateItem(out byte _);
		m_EconomyWrapper = new EconomyWrapper();
		m_tempLedger = new long[kLedgerSize];
		m_finalLedger = new long[kLedgerSize];
		m_taxRates = new int[ItemClass.PrivateServiceCount * kTaxSubSlots * ItemClass.LevelCount];
		m_budgets = new int[ItemClass.PublicServiceCount * kBudgetSubSlots * 2];
		m_loans = new Loan[kLoanCount];
		ResetEconomy(0);
	}

	/// <summary>
	/// Starts the money, rates and records over: the given cash in whole units, default taxes and
	/// budgets, no loans and empty ledgers.
	/// </summary>
	private void ResetEconomy(int startMoney)
	{
		lock (m_cashLock)
		{
			m_cashAmount = (long)startMoney * 100;
			m_lastCashAmount = m_cashAmount;
			m_weekStartCash = m_cashAmount;
			m_lastCashDelta = 0;
			Array.Clear(m_tempLedger, 0, m_tempLedger.Length);
			Array.Clear(m_finalLedger, 0, m_finalLedger.Length);
			m_tempPolicyExpenses = 0;
			m_finalPolicyExpenses = 0;
			m_tempLoanExpenses = 0;
			m_finalLoanExpenses = 0;
		}
		for (int i = 0; i < m_taxRates.Length; i++)
		{
			m_taxRates[i] = kDefaultTaxRate;
		}
		for (int j = 0; j < m_budgets.Length; j++)
		{
			m_budgets[j] = kDefaultBudget;
		}
		for (int k = 0; k < m_loans.Length; k++)
		{
			m_loans[k] = default(Loan);
		}
		m_moneyEarnedFromInvestments = 0;
		m_tempMonthlyEarned = 0;
		m_finalMonthlyEarned = 0;
		m_tempSpendOnInvestment = 0;
		m_lastInvestmentBuy = default(DateTime);
		m_lastInvestmentSell = default(DateTime);
		m_allIn = false;
		m_outOfMoney = false;
	}

	/// <summary>
	/// Adds money to the cash. Income resources are also booked to the class's ledger.
	/// </summary>
	public void AddResource(Resource resource, int amount, ItemClass itemClass)
	{
		AddResource(resource, amount, itemClass.m_service, itemClass.m_subService, itemClass.m_level);
	}

	public void AddResource(Resource resource, int amount, ItemClass.Service service, ItemClass.SubService subService, ItemClass.Level level = ItemClass.Level.None)
	{
		if (amount <= 0)
		{
			return;
		}
		lock (m_cashLock)
		{
			m_cashAmount += amount;
			switch (resource)
			{
			case Resource.CitizenIncome:
				Book(kCitizenIncome, service, subService, level, amount);
				break;
			case Resource.TourismIncome:
				Book(kTourismIncome, service, subService, level, amount);
				break;
			case Resource.PublicIncome:
			case Resource.RewardAmount:
				Book(kOtherIncome, service, subService, level, amount);
				break;
			}
		}
	}

	/// <summary>
	/// Pays as much of the amount as the cash holds and returns what was paid. Maintenance and
	/// policy costs are booked as the class's expenses; loan payments are counted as loan expenses.
	/// </summary>
	public int FetchResource(Resource resource, int amount, ItemClass itemClass)
	{
		return FetchResource(resource, amount, itemClass.m_service, itemClass.m_subService, itemClass.m_level);
	}

	public int FetchResource(Resource resource, int amount, ItemClass.Service service, ItemClass.SubService subService, ItemClass.Level level = ItemClass.Level.None)
	{
		if (amount <= 0)
		{
			return 0;
		}
		int paid;
		lock (m_cashLock)
		{
			paid = (int)Math.Min(amount, Math.Max(0L, m_cashAmount));
			m_cashAmount -= paid;
			switch (resource)
			{
			case Resource.Maintenance:
				Book(kExpenses, service, subService, level, paid);
				break;
			case Resource.PolicyCost:
				Book(kExpenses, service, subService, level, paid);
				m_tempPolicyExpenses += paid;
				break;
			case Resource.LoanAmount:
				m_tempLoanExpenses += paid;
				break;
			}
		}
		if (paid < amount && (resource == Resource.Maintenance || resource == Resource.PolicyCost))
		{
			m_outOfMoney = true;
		}
		return paid;
	}

	/// <summary>
	/// How much of the amount the cash could pay now, without paying it. Nothing is needed for an
	/// amount of zero or less, so that amount is returned as it is.
	/// </summary>
	public int PeekResource(Resource resource, int amount)
	{
		if (amount <= 0)
		{
			return amount;
		}
		return (int)Math.Min(amount, Math.Max(0L, m_cashAmount));
	}

	/// <summary>
	/// Records a business's private income and returns the city's tax on it, rounded to the
	/// nearest unit. The caller adds that tax as city income.
	/// </summary>
	public int AddPrivateIncome(int amount, ItemClass.Service service, ItemClass.SubService subService, ItemClass.Level level, int taxRate)
	{
		if (amount <= 0)
		{
			return 0;
		}
		lock (m_cashLock)
		{
			Book(kPrivateIncome, service, subService, level, amount);
		}
		return (int)(((long)amount * taxRate + 50) / 100);
	}

	private static int LedgerIndex(int kind, int service, int subService, int levelSlot)
	{
		return ((kind * kServiceSlots + service) * kSubServiceSlots + subService) * kLevelSlots + levelSlot;
	}

	/// <summary>
	/// Values outside the enums' ranges are booked as None.
	/// </summary>
	private void Book(int kind, ItemClass.Service service, ItemClass.SubService subService, ItemClass.Level level, long amount)
	{
		int s = (uint)service < kServiceSlots ? (int)service : 0;
		int sub = (uint)subService < kSubServiceSlots ? (int)subService : 0;
		int lv = (uint)(level + 1) < kLevelSlots ? (int)level + 1 : 0;
		m_tempLedger[LedgerIndex(kind, s, sub, lv)] += amount;
	}

	/// <summary>
	/// Sums the ledger entries of the given kinds (a bit mask) over the classes that match. None
	/// matches every service, sub-service or level.
	/// </summary>
	private long Sum(long[] ledger, int kinds, ItemClass.Service service, ItemClass.SubService subService, ItemClass.Level level)
	{
		if ((uint)service >= kServiceSlots || (uint)subService >= kSubServiceSlots || (uint)(level + 1) >= kLevelSlots)
		{
			return 0;
		}
		int sMin = service == ItemClass.Service.None ? 0 : (int)service;
		int sMax = service == ItemClass.Service.None ? kServiceSlots - 1 : (int)service;
		int subMin = subService == ItemClass.SubService.None ? 0 : (int)subService;
		int subMax = subService == ItemClass.SubService.None ? kSubServiceSlots - 1 : (int)subService;
		int lvMin = level == ItemClass.Level.None ? 0 : (int)level + 1;
		int lvMax = level == ItemClass.Level.None ? kLevelSlots - 1 : (int)level + 1;
		long total = 0;
		for (int kind = 0; kind < kKindCount; kind++)
		{
			if ((kinds & (1 << kind)) == 0)
			{
				continue;
			}
			for (int s = sMin; s <= sMax; s++)
			{
				for (int sub = subMin; sub <= subMax; sub++)
				{
					int index = LedgerIndex(kind, s, sub, 0);
					for (int lv = lvMin; lv <= lvMax; lv++)
					{
						total += ledger[index + lv];
					}
				}
			}
		}
		return total;
	}

	/// <summary>
	/// The income and expenses of the last finished week, in hundredths. None matches all.
	/// Tourism and Citizen give the tourist and citizen income of every class (the commercial tab
	/// splits commercial income into these two), plus what is booked to that service itself.
	/// </summary>
	public void GetIncomeAndExpenses(ItemClass.Service service, ItemClass.SubService subService, ItemClass.Level level, out long income, out long expenses)
	{
		long[] ledger = m_finalLedger;
		int shareKind = -1;
		if (service == ItemClass.Service.Tourism)
		{
			shareKind = kTourismIncome;
		}
		else if (service == ItemClass.Service.Citizen)
		{
			shareKind = kCitizenIncome;
		}
		if (shareKind >= 0)
		{
			income = Sum(ledger, 1 << shareKind, ItemClass.Service.None, subService, level) + Sum(ledger, kIncomeKinds & ~(1 << shareKind), service, subService, level);
		}
		else
		{
			income = Sum(ledger, kIncomeKinds, service, subService, level);
		}
		expenses = Sum(ledger, 1 << kExpenses, service, subService, level);
	}

	/// <summary>
	/// Loan payments of the last finished week, in hundredths.
	/// </summary>
	public long GetLoanExpenses()
	{
		return m_finalLoanExpenses;
	}

	/// <summary>
	/// Policy costs of the last finished week, in hundredths.
	/// </summary>
	public long GetPolicyExpenses()
	{
		return m_finalPolicyExpenses;
	}

	private static int TaxIndex(int serviceIndex, int subSlot, int levelIndex)
	{
		return (serviceIndex * kTaxSubSlots + subSlot) * ItemClass.LevelCount + levelIndex;
	}

	/// <summary>
	/// The tax rate in percent of a zoned class. Level None reads Level1; services that pay no tax
	/// give 0.
	/// </summary>
	public int GetTaxRate(ItemClass.Service service, ItemClass.SubService subService, ItemClass.Level level)
	{
		int serviceIndex = ItemClass.GetPrivateServiceIndex(service);
		if (serviceIndex < 0)
		{
			return 0;
		}
		int levelIndex = Mathf.Clamp((int)level, 0, ItemClass.LevelCount - 1);
		return m_taxRates[TaxIndex(serviceIndex, ItemClass.GetPrivateSubServiceIndex(subService) + 1, levelIndex)];
	}

	/// <summary>
	/// The tax rate with a district's taxation policies applied: the commercial raise and lower
	/// policies each move the rate by kTaxPolicyStep points, so both together cancel.
	/// </summary>
	public int GetTaxRate(ItemClass.Service service, ItemClass.SubService subService, ItemClass.Level level, DistrictPolicies.Taxation taxationPolicies)
	{
		int taxRate = GetTaxRate(service, subService, level);
		if (subService == ItemClass.SubService.CommercialLow)
		{
			if ((taxationPolicies & DistrictPolicies.Taxation.TaxRaiseComLow) != DistrictPolicies.Taxation.None)
			{
				taxRate += kTaxPolicyStep;
			}
			if ((taxationPolicies & DistrictPolicies.Taxation.TaxLowerComLow) != DistrictPolicies.Taxation.None)
			{
				taxRate -= kTaxPolicyStep;
			}
		}
		else if (subService == ItemClass.SubService.CommercialHigh || subService == ItemClass.SubService.CommercialWallToWall)
		{
			if ((taxationPolicies & DistrictPolicies.Taxation.TaxRaiseComHigh) != DistrictPolicies.Taxation.None)
			{
				taxRate += kTaxPolicyStep;
			}
			if ((taxationPolicies & DistrictPolicies.Taxation.TaxLowerComHigh) != DistrictPolicies.Taxation.None)
			{
				taxRate -= kTaxPolicyStep;
			}
		}
		return Mathf.Max(0, taxRate);
	}

	/// <summary>
	/// SubService None sets every sub-service of the service, Level None every level.
	/// </summary>
	public void SetTaxRate(ItemClass.Service service, ItemClass.SubService subService, ItemClass.Level level, int rate)
	{
		int serviceIndex = ItemClass.GetPrivateServiceIndex(service);
		if (serviceIndex < 0)
		{
			return;
		}
		rate = Mathf.Max(0, rate);
		int subSlot = ItemClass.GetPrivateSubServiceIndex(subService) + 1;
		int subMin = subSlot == 0 ? 0 : subSlot;
		int subMax = subSlot == 0 ? kTaxSubSlots - 1 : subSlot;
		int levelMin = level == ItemClass.Level.None ? 0 : Mathf.Clamp((int)level, 0, ItemClass.LevelCount - 1);
		int levelMax = level == ItemClass.Level.None ? ItemClass.LevelCount - 1 : levelMin;
		for (int sub = subMin; sub <= subMax; sub++)
		{
			for (int lv = levelMin; lv <= levelMax; lv++)
			{
				m_taxRates[TaxIndex(serviceIndex, sub, lv)] = rate;
			}
		}
	}

	private static int BudgetIndex(int serviceIndex, int subSlot, bool night)
	{
		return (serviceIndex * kBudgetSubSlots + subSlot) * 2 + (night ? 1 : 0);
	}

	/// <summary>
	/// The budget in percent for the current time of day.
	/// </summary>
	public int GetBudget(ItemClass itemClass)
	{
		return GetBudget(itemClass.m_service, itemClass.m_subService, Singleton<SimulationManager>.instance.m_isNightTime);
	}

	public int GetBudget(ItemClass itemClass, bool night)
	{
		return GetBudget(itemClass.m_service, itemClass.m_subService, night);
	}

	/// <summary>
	/// Services without a budget (the zoned ones) run at 100 percent.
	/// </summary>
	public int GetBudget(ItemClass.Service service, ItemClass.SubService subService, bool night)
	{
		int serviceIndex = ItemClass.GetPublicServiceIndex(service);
		if (serviceIndex < 0)
		{
			return kDefaultBudget;
		}
		return m_budgets[BudgetIndex(serviceIndex, ItemClass.GetPublicSubServiceIndex(subService) + 1, night)];
	}

	/// <summary>
	/// SubService None sets the whole service, its sub-services included.
	/// </summary>
	public void SetBudget(ItemClass.Service service, ItemClass.SubService subService, int budget, bool night)
	{
		int serviceIndex = ItemClass.GetPublicServiceIndex(service);
		if (serviceIndex < 0)
		{
			return;
		}
		budget = Mathf.Max(0, budget);
		int subSlot = ItemClass.GetPublicSubServiceIndex(subService) + 1;
		int subMin = subSlot == 0 ? 0 : subSlot;
		int subMax = subSlot == 0 ? kBudgetSubSlots - 1 : subSlot;
		for (int sub = subMin; sub <= subMax; sub++)
		{
			m_budgets[BudgetIndex(serviceIndex, sub, night)] = budget;
		}
	}

	public bool GetLoan(int index, out Loan loan)
	{
		if (index >= 0 && index < kLoanCount && m_loans[index].m_amountTaken != 0)
		{
			loan = m_loans[index];
			return true;
		}
		loan = default(Loan);
		return false;
	}

	public int CountLoans()
	{
		int count = 0;
		for (int i = 0; i < kLoanCount; i++)
		{
			if (m_loans[i].m_amountTaken != 0)
			{
				count++;
			}
		}
		return count;
	}

	private EconomyProperties.Bank GetBank(int index)
	{
		EconomyProperties properties = m_properties;
		if (properties == null || properties.m_banks == null || index < 0 || index >= properties.m_banks.Length)
		{
			return null;
		}
		return properties.m_banks[index];
	}

	/// <summary>
	/// The locale key of the bank of a loan slot, or null when the slot has no bank.
	/// </summary>
	public string GetBankName(int index)
	{
		EconomyProperties.Bank bank = GetBank(index);
		return bank?.m_name;
	}

	public bool GetLoanInfo(int index, out LoanInfo[] loanInfos)
	{
		EconomyProperties.Bank bank = GetBank(index);
		if (bank != null && bank.m_loanOffers != null && bank.m_loanOffers.Length != 0)
		{
			loanInfos = bank.m_loanOffers;
			return true;
		}
		loanInfos = null;
		return false;
	}

	private static bool IsLoanUnlocked(int index)
	{
		switch (index)
		{
		case 0:
			return Singleton<UnlockManager>.instance.Unlocked(UnlockManager.Feature.Loans);
		case 1:
			return Singleton<UnlockManager>.instance.Unlocked(UnlockManager.Feature.SecondLoan);
		case 2:
			return Singleton<UnlockManager>.instance.Unlocked(UnlockManager.Feature.ThirdLoan);
		default:
			return false;
		}
	}

	/// <summary>
	/// A simulation action: takes a loan into a free, unlocked slot and pays its amount into the
	/// cash. Amount in hundredths, interest in hundredths of a percent, length in weeks.
	/// </summary>
	public IEnumerator<bool> TakeNewLoan(int index, int amount, int interest, int length)
	{
		bool result = false;
		if (index >= 0 && index < kLoanCount && m_loans[index].m_amountTaken == 0 && amount > 0 && interest >= 0 && length > 0 && IsLoanUnlocked(index))
		{
			m_loans[index].m_amountTaken = amount;
			m_loans[index].m_amountLeft = amount;
			m_loans[index].m_interestRate = interest;
			m_loans[index].m_length = length;
			AddResource(Resource.LoanAmount, amount, ItemClass.Service.None, ItemClass.SubService.None, ItemClass.Level.None);
			if (m_loanNeededGuide != null)
			{
				m_loanNeededGuide.Disable();
			}
			result = true;
		}
		yield return result;
	}

	/// <summary>
	/// A simulation action: repays what is left of a loan at once, without further interest. It
	/// fails when the cash cannot pay all of it.
	/// </summary>
	public IEnumerator<bool> PayLoanNow(int index)
	{
		bool result = false;
		if (GetLoan(index, out Loan loan) && PeekResource(Resource.LoanAmount, loan.m_amountLeft) == loan.m_amountLeft)
		{
			FetchResource(Resource.LoanAmount, loan.m_amountLeft, ItemClass.Service.None, ItemClass.SubService.None, ItemClass.Level.None);
			m_loans[index] = default(Loan);
			result = true;
		}
		yield return result;
	}

	/// <summary>
	/// Each week a loan pays back its amount divided by its length, plus the interest on that
	/// part. For example, 10000 at 5 % over 52 weeks pays 192.31 + 9.62 a week. When the cash
	/// falls short, the principal goes down only by its share of what was paid.
	/// </summary>
	private void PayLoans()
	{
		for (int i = 0; i < kLoanCount; i++)
		{
			Loan loan = m_loans[i];
			if (loan.m_amountTaken == 0)
			{
				continue;
			}
			int principal = Math.Min(loan.m_amountLeft, (loan.m_amountTaken + loan.m_length - 1) / Math.Max(1, loan.m_length));
			int interest = (int)((long)principal * loan.m_interestRate / 10000);
			int due = principal + interest;
			int paid = FetchResource(Resource.LoanAmount, due, ItemClass.Service.None, ItemClass.SubService.None, ItemClass.Level.None);
			int repaid = due == 0 ? 0 : (int)((long)paid * principal / due);
			loan.m_amountLeft -= repaid;
			m_loans[i] = loan.m_amountLeft > 0 ? loan : default(Loan);
		}
	}

	/// <summary>
	/// Adds the profit of a share sale, in whole units.
	/// </summary>
	public void AddInvestmentProfit(int profit)
	{
		m_moneyEarnedFromInvestments += profit;
		m_tempMonthlyEarned += profit;
	}

	/// <summary>
	/// Creates the investment of a prefab. ClearValues comes first because the AI adds the first
	/// value to the history.
	/// </summary>
	private bool CreateInvestment(InvestmentInfo info)
	{
		if (info == null || info.m_investmentAI == null || !m_investments.CreateItem(out byte id))
		{
			return false;
		}
		m_investments.m_buffer[id] = default(Investment);
		m_investments.m_buffer[id].m_flags = Investment.Flags.Created;
		m_investments.m_buffer[id].Info = info;
		m_investments.m_buffer[id].ClearValues();
		info.m_investmentAI.CreateInvestment(id, ref m_investments.m_buffer[id]);
		return true;
	}

	private void ReleaseInvestment(byte id)
	{
		m_investments.m_buffer[id] = default(Investment);
		m_investments.ReleaseItem(id);
	}

	/// <summary>
	/// Sells nothing and refunds nothing: every investment starts again from its first value with
	/// no shares owned.
	/// </summary>
	public void ResetAllInvestments()
	{
		Investment[] buffer = m_investments.m_buffer;
		for (int i = 1; i < buffer.Length; i++)
		{
			if ((buffer[i].m_flags & Investment.Flags.Created) == Investment.Flags.None)
			{
				continue;
			}
			InvestmentInfo info = buffer[i].Info;
			if (info != null && info.m_investmentAI != null)
			{
				info.m_investmentAI.ResetInvestment((byte)i, ref buffer[i]);
				buffer[i].m_flags &= ~Investment.Flags.OutOfRequirements;
			}
		}
		InvestmentsUpdated();
	}

	/// <summary>
	/// The daily value tick. An investment whose requirement stays missing until its days run out
	/// goes bankrupt: it starts again and the player's shares are lost.
	/// </summary>
	private void UpdateInvestments()
	{
		Investment[] buffer = m_investments.m_buffer;
		for (int i = 1; i < buffer.Length; i++)
		{
			if ((buffer[i].m_flags & Investment.Flags.Created) == Investment.Flags.None)
			{
				continue;
			}
			InvestmentInfo info = buffer[i].Info;
			if (info == null || info.m_investmentAI == null)
			{
				continue;
			}
			byte id = (byte)i;
			InvestmentAI ai = info.m_investmentAI;
			ai.UpdateInvestment(id, ref buffer[i]);
			if (ai.IsAvailable(id, ref buffer[i], out int daysLeft))
			{
				buffer[i].m_flags &= ~Investment.Flags.OutOfRequirements;
			}
			else
			{
				buffer[i].m_flags |= Investment.Flags.OutOfRequirements;
				if (daysLeft <= 0)
				{
					ai.ResetInvestment(id, ref buffer[i]);
				}
			}
		}
		InvestmentsUpdated();
	}

	private void InvestmentsUpdated()
	{
		ThreadHelper.dispatcher.Dispatch(delegate
		{
			m_investmentsUpdated?.Invoke();
		});
	}

	/// <summary>
	/// Gives every loaded investment prefab an investment and releases those whose prefab is gone.
	/// </summary>
	private void UpdateInvestmentList()
	{
		Investment[] buffer = m_investments.m_buffer;
		for (int i = 1; i < buffer.Length; i++)
		{
			if ((buffer[i].m_flags & Investment.Flags.Created) != Investment.Flags.None && buffer[i].Info == null)
			{
				ReleaseInvestment((byte)i);
			}
		}
		int count = PrefabCollection<InvestmentInfo>.LoadedCount();
		for (int j = 0; j < count; j++)
		{
			InvestmentInfo info = PrefabCollection<InvestmentInfo>.GetLoaded((uint)j);
			if (info == null || FindInvestment(info) != 0)
			{
				continue;
			}
			CreateInvestment(info);
		}
	}

	private byte FindInvestment(InvestmentInfo info)
	{
		Investment[] buffer = m_investments.m_buffer;
		for (int i = 1; i < buffer.Length; i++)
		{
			if ((buffer[i].m_flags & Investment.Flags.Created) != Investment.Flags.None && buffer[i].m_infoIndex == info.m_prefabDataIndex)
			{
				return (byte)i;
			}
		}
		return 0;
	}

	protected override void SimulationStepImpl(int subStep)
	{
		if (subStep == 0 || subStep == 1000)
		{
			return;
		}
		SimulationManager simulationManager = Singleton<SimulationManager>.instance;
		uint frame = simulationManager.m_currentFrameIndex;
		// The week, day and month work runs once per frame even when the frame is stepped in
		// several parts.
		if (frame == m_lastStepFrame)
		{
			return;
		}
		m_lastStepFrame = frame;
		m_lastCashAmount = m_cashAmount;
		if ((frame & 4095) == 4095)
		{
			EndWeek();
		}
		DateTime now = simulationManager.m_currentGameTime;
		if (now.Date != m_lastInvestmentDay)
		{
			if (m_lastInvestmentDay != default(DateTime))
			{
				UpdateInvestments();
			}
			m_lastInvestmentDay = now.Date;
		}
		int month = now.Year * 12 + now.Month;
		if (month != m_lastMonth)
		{
			if (m_lastMonth != 0)
			{
				m_finalMonthlyEarned = m_tempMonthlyEarned;
				m_tempMonthlyEarned = 0;
				m_tempSpendOnInvestment = 0;
			}
			m_lastMonth = month;
		}
		if ((frame & 255) == 128)
		{
			UpdateGuides();
		}
	}

	/// <summary>
	/// Pays the loans, then closes the week's ledger: what was booked becomes the figures the
	/// panels read.
	/// </summary>
	private void EndWeek()
	{
		PayLoans();
		lock (m_cashLock)
		{
			Array.Copy(m_tempLedger, m_finalLedger, kLedgerSize);
			Array.Clear(m_tempLedger, 0, kLedgerSize);
			m_finalPolicyExpenses = m_tempPolicyExpenses;
			m_tempPolicyExpenses = 0;
			m_finalLoanExpenses = m_tempLoanExpenses;
			m_tempLoanExpenses = 0;
			m_lastCashDelta = m_cashAmount - m_weekStartCash;
			m_weekStartCash = m_cashAmount;
			m_lastCashAmount = m_cashAmount;
		}
	}

	/// <summary>
	/// The economy hint waits for the economy to unlock; the loan hint follows a payment the cash
	/// could not cover while a loan slot is free.
	/// </summary>
	private void UpdateGuides()
	{
		GuideController properties = Singleton<GuideManager>.instance.m_properties;
		if (properties == null)
		{
			return;
		}
		if (m_economyNotUsedGuide != null && Singleton<UnlockManager>.instance.Unlocked(UnlockManager.Feature.Economy))
		{
			m_economyNotUsedGuide.Activate(properties.m_economyNotUsed);
		}
		if (m_outOfMoney)
		{
			m_outOfMoney = false;
			if (m_loanNeededGuide != null && CountLoans() < kLoanCount && Singleton<UnlockManager>.instance.Unlocked(UnlockManager.Feature.Loans))
			{
				m_loanNeededGuide.Activate(properties.m_loanNeededGuide);
			}
		}
	}

	public override void GetData(FastList<IDataContainer> data)
	{
		base.GetData(data);
		data.Add(new Data());
	}

	/// <summary>
	/// A new game or scenario from a map starts the money, rates, guides and investments over.
	/// Loading a save keeps what it held and only adds what it lacked.
	/// </summary>
	public override void UpdateData(SimulationManager.UpdateMode mode)
	{
		Singleton<LoadingManager>.instance.m_loadingProfilerSimulation.BeginLoading("EconomyManager.UpdateData");
		base.UpdateData(mode);
		bool newGame = mode == SimulationManager.UpdateMode.NewGameFromMap || mode == SimulationManager.UpdateMode.NewScenarioFromMap || mode == SimulationManager.UpdateMode.UpdateScenarioFromMap;
		if (newGame)
		{
			ResetEconomy(m_properties != null ? m_properties.m_startMoney : 0);
			Investment[] buffer = m_investments.m_buffer;
			for (int i = 1; i < buffer.Length; i++)
			{
				if (buffer[i].m_flags != Investment.Flags.None)
				{
					ReleaseInvestment((byte)i);
				}
			}
			DateTime now = Singleton<SimulationManager>.instance.m_currentGameTime;
			m_lastInvestmentDay = now.Date;
			m_lastMonth = now.Year * 12 + now.Month;
		}
		if (newGame || m_economyNotUsedGuide == null)
		{
			m_economyNotUsedGuide = new GenericGuide();
		}
		if (newGame || m_loanNeededGuide == null)
		{
			m_loanNeededGuide = new GenericGuide();
		}
		if (newGame || m_investmentsPanelOpened == null)
		{
			m_investmentsPanelOpened = new GenericGuide();
		}
		if (newGame || m_investmentBought == null)
		{
			m_investmentBought = new GenericGuide();
		}
		if (newGame || m_investmentSold == null)
		{
			m_investmentSold = new GenericGuide();
		}
		UpdateInvestmentList();
		m_lastStepFrame = uint.MaxValue;
		Singleton<LoadingManager>.instance.m_loadingProfilerSimulation.EndLoading();
	}

	string ISimulationManager.GetName()
	{
		return GetName();
	}

	ThreadProfiler ISimulationManager.GetSimulationProfiler()
	{
		return GetSimulationProfiler();
	}

	void ISimulationManager.SimulationStep(int subStep)
	{
		SimulationStep(subStep);
	}

	public class Data : IDataContainer
	{
		public void Serialize(DataSerializer s)
		{
			Singleton<LoadingManager>.instance.m_loadingProfilerSimulation.BeginSerialize(s, "EconomyManager");
			EconomyManager instance = Singleton<EconomyManager>.instance;
			s.WriteLong64(instance.m_cashAmount);
			s.WriteLong64(instance.m_lastCashDelta);
			s.WriteLong64(instance.m_weekStartCash);
			WriteLedger(s, instance.m_tempLedger, instance.m_finalLedger);
			s.WriteLong64(instance.m_tempPolicyExpenses);
			s.WriteLong64(instance.m_finalPolicyExpenses);
			s.WriteLong64(instance.m_tempLoanExpenses);
			s.WriteLong64(instance.m_finalLoanExpenses);
			for (int i = 0; i < instance.m_taxRates.Length; i++)
			{
				s.WriteUInt8((uint)Mathf.Clamp(instance.m_taxRates[i], 0, 255));
			}
			for (int j = 0; j < instance.m_budgets.Length; j++)
			{
				s.WriteUInt16((uint)Mathf.Clamp(instance.m_budgets[j], 0, 65535));
			}
			for (int k = 0; k < kLoanCount; k++)
			{
				s.WriteInt32(instance.m_loans[k].m_amountTaken);
				s.WriteInt32(instance.m_loans[k].m_amountLeft);
				s.WriteInt32(instance.m_loans[k].m_interestRate);
				s.WriteInt32(instance.m_loans[k].m_length);
			}
			s.WriteInt32(instance.m_moneyEarnedFromInvestments);
			s.WriteInt32(instance.m_tempMonthlyEarned);
			s.WriteInt32(instance.m_finalMonthlyEarned);
			s.WriteInt32(instance.m_tempSpendOnInvestment);
			s.WriteLong64(instance.m_lastInvestmentBuy.Ticks);
			s.WriteLong64(instance.m_lastInvestmentSell.Ticks);
			s.WriteBool(instance.m_allIn);
			s.WriteLong64(instance.m_lastInvestmentDay.Ticks);
			s.WriteInt32(instance.m_lastMonth);
			WriteInvestments(s, instance.m_investments.m_buffer);
			s.WriteObject(instance.m_economyNotUsedGuide);
			s.WriteObject(instance.m_loanNeededGuide);
			s.WriteObject(instance.m_investmentsPanelOpened);
			s.WriteObject(instance.m_investmentBought);
			s.WriteObject(instance.m_investmentSold);
			Singleton<LoadingManager>.instance.m_loadingProfilerSimulation.EndSerialize(s, "EconomyManager");
		}

		/// <summary>
		/// Only the entries booked in either week are written: their count, then index and both
		/// values.
		/// </summary>
		private static void WriteLedger(DataSerializer s, long[] temp, long[] final)
		{
			int count = 0;
			for (int i = 0; i < kLedgerSize; i++)
			{
				if (temp[i] != 0 || final[i] != 0)
				{
					count++;
				}
			}
			s.WriteInt32(count);
			for (int j = 0; j < kLedgerSize; j++)
			{
				if (temp[j] != 0 || final[j] != 0)
				{
					s.WriteInt32(j);
					s.WriteLong64(temp[j]);
					s.WriteLong64(final[j]);
				}
			}
		}

		/// <summary>
		/// The flags of every slot first, then the prefabs of the created ones through the prefab
		/// table, then their state. The reader replays the flags test to stay in step.
		/// </summary>
		private static void WriteInvestments(DataSerializer s, Investment[] buffer)
		{
			for (int i = 1; i < buffer.Length; i++)
			{
				s.WriteUInt16((uint)buffer[i].m_flags);
			}
			try
			{
				PrefabCollection<InvestmentInfo>.BeginSerialize(s);
				for (int j = 1; j < buffer.Length; j++)
				{
					if (buffer[j].m_flags != Investment.Flags.None)
					{
						PrefabCollection<InvestmentInfo>.Serialize(buffer[j].m_infoIndex);
					}
				}
			}
			finally
			{
				PrefabCollection<InvestmentInfo>.EndSerialize(s);
			}
			for (int k = 1; k < buffer.Length; k++)
			{
				if (buffer[k].m_flags == Investment.Flags.None)
				{
					continue;
				}
				s.WriteUInt32(buffer[k].m_playerOwnedShareCount);
				s.WriteInt32(buffer[k].m_playerSpentMoney);
				s.WriteFloat(buffer[k].m_baseValue);
				s.WriteLong64(buffer[k].m_requirementMissingDate.Ticks);
				s.WriteFloat(buffer[k].m_randomInfluence);
				s.WriteInt32((int)buffer[k].m_currentState);
				Investment.Queue<float> values = buffer[k].m_values;
				int count = values != null ? values.Count : 0;
				s.WriteUInt8((uint)count);
				for (int l = 0; l < count; l++)
				{
					s.WriteFloat(values[l, Investment.Queue<float>.Direction.BottomToTop]);
				}
			}
		}

		public void Deserialize(DataSerializer s)
		{
			Singleton<LoadingManager>.instance.m_loadingProfilerSimulation.BeginDeserialize(s, "EconomyManager");
			EconomyManager instance = Singleton<EconomyManager>.instance;
			instance.m_cashAmount = s.ReadLong64();
			instance.m_lastCashAmount = instance.m_cashAmount;
			instance.m_lastCashDelta = s.ReadLong64();
			instance.m_weekStartCash = s.ReadLong64();
			ReadLedger(s, instance.m_tempLedger, instance.m_finalLedger);
			instance.m_tempPolicyExpenses = s.ReadLong64();
			instance.m_finalPolicyExpenses = s.ReadLong64();
			instance.m_tempLoanExpenses = s.ReadLong64();
			instance.m_finalLoanExpenses = s.ReadLong64();
			for (int i = 0; i < instance.m_taxRates.Length; i++)
			{
				instance.m_taxRates[i] = (int)s.ReadUInt8();
			}
			for (int j = 0; j < instance.m_budgets.Length; j++)
			{
				instance.m_budgets[j] = (int)s.ReadUInt16();
			}
			for (int k = 0; k < kLoanCount; k++)
			{
				instance.m_loans[k].m_amountTaken = s.ReadInt32();
				instance.m_loans[k].m_amountLeft = s.ReadInt32();
				instance.m_loans[k].m_interestRate = s.ReadInt32();
				instance.m_loans[k].m_length = s.ReadInt32();
			}
			instance.m_moneyEarnedFromInvestments = s.ReadInt32();
			instance.m_tempMonthlyEarned = s.ReadInt32();
			instance.m_finalMonthlyEarned = s.ReadInt32();
			instance.m_tempSpendOnInvestment = s.ReadInt32();
			instance.m_lastInvestmentBuy = new DateTime(s.ReadLong64());
			instance.m_lastInvestmentSell = new DateTime(s.ReadLong64());
			instance.m_allIn = s.ReadBool();
			instance.m_lastInvestmentDay = new DateTime(s.ReadLong64());
			instance.m_lastMonth = s.ReadInt32();
			ReadInvestments(s, instance.m_investments);
			instance.m_economyNotUsedGuide = s.ReadObject<GenericGuide>();
			instance.m_loanNeededGuide = s.ReadObject<GenericGuide>();
			instance.m_investmentsPanelOpened = s.ReadObject<GenericGuide>();
			instance.m_investmentBought = s.ReadObject<GenericGuide>();
			instance.m_investmentSold = s.ReadObject<GenericGuide>();
			instance.m_outOfMoney = false;
			Singleton<LoadingManager>.instance.m_loadingProfilerSimulation.EndDeserialize(s, "EconomyManager");
		}

		private static void ReadLedger(DataSerializer s, long[] temp, long[] final)
		{
			Array.Clear(temp, 0, temp.Length);
			Array.Clear(final, 0, final.Length);
			int count = s.ReadInt32();
			for (int i = 0; i < count; i++)
			{
				int index = s.ReadInt32();
				long tempValue = s.ReadLong64();
				long finalValue = s.ReadLong64();
				if ((uint)index < (uint)kLedgerSize)
				{
					temp[index] = tempValue;
					final[index] = finalValue;
				}
			}
		}

		/// <summary>
		/// All slots are marked used, then the empty ones released again, as the flags say.
		/// </summary>
		private static void ReadInvestments(DataSerializer s, Array8<Investment> investments)
		{
			Investment[] buffer = investments.m_buffer;
			investments.ClearUnused();
			for (int i = 1; i < buffer.Length; i++)
			{
				buffer[i] = default(Investment);
				buffer[i].m_flags = (Investment.Flags)s.ReadUInt16();
			}
			PrefabCollection<InvestmentInfo>.BeginDeserialize(s);
			for (int j = 1; j < buffer.Length; j++)
			{
				if (buffer[j].m_flags != Investment.Flags.None)
				{
					buffer[j].m_infoIndex = (ushort)PrefabCollection<InvestmentInfo>.Deserialize(true);
				}
			}
			PrefabCollection<InvestmentInfo>.EndDeserialize(s);
			for (int k = 1; k < buffer.Length; k++)
			{
				if (buffer[k].m_flags == Investment.Flags.None)
				{
					investments.ReleaseItem((byte)k);
					continue;
				}
				buffer[k].m_playerOwnedShareCount = s.ReadUInt32();
				buffer[k].m_playerSpentMoney = s.ReadInt32();
				buffer[k].m_baseValue = s.ReadFloat();
				buffer[k].m_requirementMissingDate = new DateTime(s.ReadLong64());
				buffer[k].m_randomInfluence = s.ReadFloat();
				buffer[k].m_currentState = (RandomRiskInvestmentAI.State)s.ReadInt32();
				buffer[k].ClearValues();
				int count = (int)s.ReadUInt8();
				for (int l = 0; l < count; l++)
				{
					buffer[k].AddValue(s.ReadFloat());
				}
			}
		}

		public void AfterDeserialize(DataSerializer s)
		{
			Singleton<LoadingManager>.instance.m_loadingProfilerSimulation.BeginAfterDeserialize(s, "EconomyManager");
			Singleton<LoadingManager>.instance.WaitUntilEssentialScenesLoaded();
			Singleton<LoadingManager>.instance.m_loadingProfilerSimulation.EndAfterDeserialize(s, "EconomyManager");
		}
	}
}
