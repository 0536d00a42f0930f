using ColossalFramework.UI;
using UnityEngine;

/// <summary>
/// A row of the budget tab: day and night sliders bound to the owner panel's budget of one
/// service (or public transport sub-service), and the service's expenses of last week.
/// </summary>
public class BudgetItem : UICustomControl
{
	[SerializeField]
	private UISlider m_DaySlider;
	[SerializeField]
	private UISlider m_NightSlider;
	[SerializeField]
	private UILabel m_DayPercentage;
	[SerializeField]
	private UILabel m_NightPercentage;
	[SerializeField]
	private UILabel m_Total;
	[SerializeField]
	private EconomyPanel m_Owner;
	private ItemClass.Service m_Service;
	private ItemClass.SubService m_SubService;
	private int m_ExpenseIndex = -1;

	/// <summary>
	/// expenseIndex is the row's slot in the owner's budget expenses polls.
	/// </summary>
	public void Init(ItemClass.Service service, ItemClass.SubService subService, int expenseIndex)
	{
		m_Service = service;
		m_SubService = subService;
		m_ExpenseIndex = expenseIndex;
		// Detached while the sliders take the stored budgets, so those are not written back.
		m_DaySlider.eventValueChanged -= OnDayBudgetChanged;
		m_NightSlider.eventValueChanged -= OnNightBudgetChanged;
		m_DaySlider.value = m_Owner.GetBudget(m_Service, m_SubService, false);
		m_NightSlider.value = m_Owner.GetBudget(m_Service, m_SubService, true);
		m_DayPercentage.text = m_DaySlider.value.ToString();
		m_NightPercentage.text = m_NightSlider.value.ToString();
		m_DaySlider.eventValueChanged += OnDayBudgetChanged;
		m_NightSlider.eventValueChanged += OnNightBudgetChanged;
	}

	private void OnDayBudgetChanged(UIComponent comp, float value)
	{
		m_Owner.SetBudget(m_Service, m_SubService, value, false);
		m_DayPercentage.text = value.ToString();
	}

	private void OnNightBudgetChanged(UIComponent comp, float value)
	{
		m_Owner.SetBudget(m_Service, m_SubService, value, true);
		m_NightPercentage.text = value.ToString();
	}

	private void Update()
	{
		if (m_ExpenseIndex >= 0 && m_Total != null)
		{
			m_Total.text = m_Owner.GetExpenseStringByIndex(m_ExpenseIndex);
		}
	}
}
