/*
 * Holds the shared price and trading logic for investments; each subclass supplies only the raw
 * price through CalculateValue. Each update computes a price and damps it while the unlock
 * requirement is missing. It then appends the price to the investment's history and may warn the
 * player or post a growth or falling message. Buying and selling read the newest price, change the
 * owned share count and the money spent, and charge or credit the economy. m_notified lives on the
 * AI, not on the Investment data, so every Investment passed to this instance shares it.
 */
using System;
using ColossalFramework;
using ColossalFramework.Globalization;
using ColossalFramework.Threading;
using ColossalFramework.UI;
using UnityEngine;

public abstract class InvestmentAI : PrefabAI
{
	public enum Unit
	{
		Share,
		Coin
	}

	public static readonly int kPastValueCount;

	[NonSerialized]
	public InvestmentInfo m_info;

	/// <summary>
	/// Limits the missing-requirement warning to one per stretch of unavailability; it is reset
	/// when the requirement first goes missing.
	/// </summary>
	[NonSerialized]
	private bool m_notified;

	public Unit m_unit;

	public uint m_maximumShareCount = 1000u;

	/// <summary>
	/// Grace days once the requirement goes missing; during them the price is scaled by the days
	/// left out of this number.
	/// </summary>
	public uint m_availableDaysBeforeBankrupt = 7u;

	/// <summary>
	/// Percent change against the recent average at or above which a growth or falling message is
	/// requested.
	/// </summary>
	public uint m_notifyOnPriceChange = 15u;

	public float unlockProgress
	{
		get
		{
			if (m_info.m_unlockingMilestone == null)
			{
				return 1f;
			}
			return m_info.m_unlockingMilestone.GetProgress();
		}
	}

	static InvestmentAI()
	{
		kPastValueCount = 30;
	}

	protected abstract float CalculateValue(byte investmentID, ref Investment data);

	public virtual bool IsAvailable(byte investmentID, ref Investment data)
	{
		if (m_info.m_unlockingMilestone == null)
		{
			return true;
		}
		// Re-evaluates the milestone before reading whether it is passed.
		m_info.m_unlockingMilestone.CheckPassed(false, false);
		return m_info.m_unlockingMilestone.IsPassed();
	}

	public virtual bool IsAvailable(byte investmentID, ref Investment data, out int daysLeft)
	{
		bool num = IsAvailable(investmentID, ref data);
		if (num)
		{
			data.m_requirementMissingDate = DateTime.MaxValue.Date;
			daysLeft = -1;
		}
		else
		{
			// On the first update without the requirement, stamp the current game date and allow a
			// new warning.
			if (data.m_requirementMissingDate == DateTime.MaxValue.Date)
			{
				m_notified = false;
				data.m_requirementMissingDate = SimulationManager.instance.m_currentGameTime.Date;
			}
			// Example: with 7 grace days and the requirement missing for 3 days, daysLeft is 4. It
			// goes negative once the grace period is over.
			daysLeft = (int)m_availableDaysBeforeBankrupt - (SimulationManager.instance.m_currentGameTime.Date - data.m_requirementMissingDate).Days;
		}
		return num;
	}

	public virtual void InitializePrefab()
	{
	}

	public virtual void CreateInvestment(byte investmentID, ref Investment data)
	{
		data.m_playerOwnedShareCount = 0u;
		data.m_playerSpentMoney = 0;
		data.m_requirementMissingDate = DateTime.MaxValue.Date;
		// Seeds the history with a first price; the values queue must already exist, which
		// Investment.ClearValues ensures.
		data.allValues.Add(SafeCalculateValue(investmentID, ref data));
	}

	public virtual void ResetInvestment(byte investmentID, ref Investment data)
	{
		data.m_playerOwnedShareCount = 0u;
		data.m_playerSpentMoney = 0;
		data.m_requirementMissingDate = DateTime.MaxValue.Date;
		data.allValues.Clear();
		data.allValues.Add(SafeCalculateValue(investmentID, ref data));
	}

	public void UpdateInvestment(byte investmentID, ref Investment data)
	{
		// The price is computed before it is added to the history, so the flat-line check inside
		// sees only earlier prices.
		float num2 = SafeCalculateValue(investmentID, ref data);
		bool available = IsAvailable(investmentID, ref data, out var daysLeft);
		if (!available && daysLeft >= 0)
		{
			// Damps the price over the grace period: 1000 with 4 of 7 days left becomes about 571,
			// and 0 days left gives 0.
			num2 *= (float)daysLeft / (float)m_availableDaysBeforeBankrupt;
		}
		data.allValues.Add(num2);
		// Warns only while the player holds shares; the UI work is dispatched to the main thread.
		if (!available && data.m_playerOwnedShareCount > 0 && !m_notified)
		{
			m_notified = true;
			ThreadHelper.dispatcher.Dispatch(delegate
			{
				// Skips the modal when the economy panel's investment view is already showing.
				if (!ToolsModifierControl.economyPanel.isVisible || !ToolsModifierControl.economyPanel.isInvestmentOpen)
				{
					bool wasSimulationPaused = SimulationManager.instance.SimulationPaused;
					// Captures the paused state first so it can be restored, then pauses through
					// the simulation action queue.
					SimulationManager.instance.AddAction(delegate
					{
						SimulationManager.instance.SimulationPaused = true;
					});
					string title = Locale.Get("INVESTMENT_WARNING_TITLE");
					string text = string.Format(Locale.Get("INVESTMENT_WARNING_MESSAGE"), GetLocalizedName(), daysLeft);
					InvestmentWarningPanel.ShowModal(title, text, delegate(UIComponent comp, int ret)
					{
						// Button 0 resumes only if the simulation was running before the warning;
						// button 1 opens tab 3 of the economy panel.
						if (ret == 0)
						{
							if (!wasSimulationPaused)
							{
								SimulationManager.instance.AddAction(delegate
								{
									SimulationManager.instance.SimulationPaused = false;
								});
							}
						}
						else if (ret == 1)
						{
							ToolsModifierControl.mainToolbar.ShowEconomyPanel(3);
						}
					});
				}
			});
		}
		if (available && ColossalFramework.Singleton<UnlockManager>.instance.Unlocked(UnlockManager.Feature.Investments))
		{
			float num = CalculateChangeRate(investmentID, ref data);
			// With the default threshold of 15, a change rate of -20 posts a falling message and a
			// rate of 10 posts nothing.
			if (Mathf.Abs(num) >= (float)m_notifyOnPriceChange)
			{
				ColossalFramework.Singleton<MessageManager>.instance.TryCreateInvestmentMessage(investmentID, (!(num < 0f)) ? InvestmentMessage.Type.Growth : InvestmentMessage.Type.Falling);
			}
		}
	}

	private float SafeCalculateValue(byte investmentID, ref Investment data)
	{
		float num = CalculateValue(investmentID, ref data);
		// Prices under 10 are replaced by a random price between 10 and 2200.
		if (num < 10f)
		{
			return SimulationManager.instance.m_randomizer.Int32(10, 2200);
		}
		float num2 = CalculateFlatLineIndex(ref data);
		// A flat history gets noise. With an index of 0.5 the spread is 7.5%, so 1000 becomes a
		// random whole number between 925 and 1075.
		if (num2 > 0.05f)
		{
			float normalizedPercentage = 0.15f * num2;
			return AddRandomVariance(num, normalizedPercentage, investmentID);
		}
		return num;
	}

	public float CalculateChangeRate(byte investmentID, ref Investment data, int count = 5)
	{
		Investment.Queue<float> allValues = data.allValues;
		if (allValues.Count <= 1)
		{
			return 0f;
		}
		// Averages the newest count values, the newest included, and returns the newest value's
		// percent distance from that mean. Newest 110 followed by 100, 100, 100, 90 gives a mean
		// of 100 and a result of 10.
		int num = Math.Min(count, allValues.Count);
		float num2 = 0f;
		for (int i = 0; i < num; i++)
		{
			num2 += (float)allValues[i, Investment.Queue<float>.Direction.TopToBottom];
		}
		num2 /= (float)num;
		if (num2 == 0f)
		{
			return 0f;
		}
		float num3 = (float)allValues[0, Investment.Queue<float>.Direction.TopToBottom] - num2;
		float num4 = num3 / num2;
		return num4 * 100f;
	}

	protected float CalculateFlatLineIndex(ref Investment data)
	{
		if (data.allValues.Count <= 4)
		{
			return 0f;
		}
		// The movement budget is 90% of the newest price; the summed absolute steps between
		// neighbouring values are capped at it.
		float num = data.value * 0.9f;
		float num2 = 0f;
		for (int i = 1; i < data.allValues.Count; i++)
		{
			num2 += Mathf.Abs((float)data.allValues[i - 1, Investment.Queue<float>.Direction.TopToBottom] - (float)data.allValues[i, Investment.Queue<float>.Direction.TopToBottom]);
			if (num2 >= num)
			{
				num2 = num;
				break;
			}
		}
		float num3 = num2 / num;
		// 1 means no movement and 0 means movement used the whole budget. A newest price of 1000
		// with total steps of 450 gives 1 - 450/900 = 0.5.
		return 1f - num3;
	}

	protected float AddRandomVariance(float value, float normalizedPercentage, byte investmentID)
	{
		float num = value * normalizedPercentage;
		return SimulationManager.instance.m_randomizer.Int32(Mathf.RoundToInt(value - num), Mathf.RoundToInt(value + num));
	}

	public int BuyShares(byte investmentID, ref Investment data, uint shareCount)
	{
		// Clamps the purchase to the room left under m_maximumShareCount; buying zero shares costs
		// nothing and changes nothing.
		shareCount = Math.Min(shareCount, AvailableForBuyingCount(ref data));
		if (shareCount <= 0)
		{
			return 0;
		}
		int num = CalculatePrice(ref data, shareCount);
		// Money spent is the cost basis that a later sale uses to split proceeds into gain or
		// loss.
		data.m_playerSpentMoney += num;
		// The economy is charged the price times 100.
		ColossalFramework.Singleton<EconomyManager>.instance.FetchResource(EconomyManager.Resource.FeePayment, num * 100, ItemClass.Service.None, ItemClass.SubService.None, ItemClass.Level.None);
		data.m_playerOwnedShareCount += shareCount;
		if (!SteamHelper.IsAchieved("NoRiskNoFun") && ColossalFramework.Singleton<EconomyManager>.instance.CountLoans() > 0)
		{
			for (int i = 0; i < 3; i++)
			{
				if (ColossalFramework.Singleton<EconomyManager>.instance.GetLoan(i, out var loan))
				{
					// Estimates the installments still to pay from the fraction of the loan left.
					// 9000 of 10000 over 10 periods gives 9, so 1 period has passed.
					int num2 = Mathf.CeilToInt((float)loan.m_amountLeft / (float)loan.m_amountTaken * (float)loan.m_length);
					// Unlocks when the loan has run for at most 2 periods and this purchase, times
					// 100, is at least the amount borrowed.
					if (loan.m_length - num2 <= 2 && num * 100 >= loan.m_amountTaken)
					{
						SteamHelper.UnlockAchievement("NoRiskNoFun");
						break;
					}
				}
			}
		}
		GuideController properties = Singleton<GuideManager>.instance.m_properties;
		if ((object)properties != null)
		{
			// The guide activation is queued on the simulation thread.
			SimulationManager.instance.AddAction(delegate
			{
				ColossalFramework.Singleton<EconomyManager>.instance.m_investmentBought.Activate(properties.m_investmentBought);
			});
		}
		return num;
	}

	public int SellShares(byte investmentID, ref Investment data, uint shareCount)
	{
		uint num = OwnedCount(ref data);
		shareCount = Math.Min(shareCount, num);
		if (shareCount <= 0)
		{
			return 0;
		}
		// Gain and price are read before the cost basis is reduced below.
		int gainOrLoss = CalculateSellingGainOrLoss(ref data, shareCount);
		int sellingPrice = CalculatePrice(ref data, shareCount);
		// Keeps the cost basis of the shares still held in proportion: 1000 spent on 10 shares
		// leaves 600 after selling 4.
		data.m_playerSpentMoney = Mathf.Max(0, (int)((float)data.m_playerSpentMoney / (float)num * (float)(num - shareCount)));
		data.m_playerOwnedShareCount -= shareCount;
		if (data.m_playerOwnedShareCount == 0)
		{
			data.m_playerSpentMoney = 0;
		}
		// Proceeds times 100, and any positive gain, are booked on the simulation thread, so the
		// economy changes after this method returns.
		SimulationManager.instance.AddAction(delegate
		{
			if (gainOrLoss > 0)
			{
				ColossalFramework.Singleton<EconomyManager>.instance.AddInvestmentProfit(gainOrLoss);
			}
			ColossalFramework.Singleton<EconomyManager>.instance.AddResource(EconomyManager.Resource.LoanAmount, sellingPrice * 100, ItemClass.Service.None, ItemClass.SubService.None, ItemClass.Level.Level1);
		});
		if (gainOrLoss > 0)
		{
			GuideController properties = Singleton<GuideManager>.instance.m_properties;
			if ((object)properties != null)
			{
				SimulationManager.instance.AddAction(delegate
				{
					ColossalFramework.Singleton<EconomyManager>.instance.m_investmentSold.Activate(properties.m_investmentSold);
				});
			}
		}
		return sellingPrice;
	}

	public int CalculatePrice(ref Investment data, uint shareCount)
	{
		return Mathf.RoundToInt(data.value * (float)shareCount);
	}

	public int CalculateSellingGainOrLoss(ref Investment data, uint shareCount)
	{
		uint num = OwnedCount(ref data);
		if (num <= 0)
		{
			return 0;
		}
		// Gain is the sale price minus the matching share of money spent. Selling 4 of 10 shares
		// bought for 1000, now worth 150 each, gives 600 - 400 = 200.
		int num2 = Mathf.RoundToInt((float)data.m_playerSpentMoney * ((float)shareCount / (float)num));
		int num3 = Mathf.RoundToInt(CalculatePrice(ref data, shareCount));
		return num3 - num2;
	}

	public uint OwnedCount(ref Investment data)
	{
		return Math.Max(data.m_playerOwnedShareCount, 0u);
	}

	public uint AvailableForBuyingCount(ref Investment data)
	{
		return Math.Max(0u, m_maximumShareCount - OwnedCount(ref data));
	}

	public string GetFormattedCurrentValue(ref Investment data)
	{
		return data.value.ToString(Settings.moneyFormatNoCents, LocaleManager.cultureInfo);
	}

	public string GetLocalizedName()
	{
		return Locale.Get("INVESTMENT_NAME", m_info.m_name);
	}

	public string GetLocalizedDescription()
	{
		return Locale.Get("INVESTMENT_DESC", m_info.m_name);
	}

	public string GetLocalizedRequirementText()
	{
		return Locale.Get("INVESTMENT_REQUIREMENT", m_info.m_name);
	}

	public string GetLocalizedUnit()
	{
		return Locale.Get("INVESTMENT_UNIT", m_unit.ToString());
	}

	public string GetLocalizedUnitPlural()
	{
		return Locale.Get("INVESTMENT_UNIT_PLURAL", m_unit.ToString());
	}

	public float GetUnlockProgress(out string text)
	{
		// Without a milestone the investment counts as fully unlocked, with no progress text.
		if (m_info.m_unlockingMilestone == null)
		{
			text = string.Empty;
			return 1f;
		}
		text = m_info.m_unlockingMilestone.GetLocalizedProgress().m_progress;
		return m_info.m_unlockingMilestone.GetProgress();
	}

	public void SetSpriteName(UISprite sprite)
	{
		string text = "InvestmentIcon" + m_info.m_name;
		// Uses a generic sprite when the atlas has no icon for this investment.
		if (sprite.atlas[text] != null)
		{
			sprite.spriteName = text;
		}
		else
		{
			sprite.spriteName = "MoneyThumb";
		}
	}
}
