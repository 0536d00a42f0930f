using ColossalFramework.Globalization;

/// <summary>
/// A money amount (in cents) shown as text, formatted again only when the amount changes.
/// </summary>
public class UICurrencyWrapper
{
	private long m_Value;

	private string m_Result;

	public UICurrencyWrapper(long value)
	{
		m_Value = value;
		m_Result = Format(value);
	}

	public string result => m_Result;

	public void Check(long value)
	{
		if (value != m_Value)
		{
			m_Value = value;
			m_Result = Format(value);
		}
	}

	private static string Format(long value)
	{
		return (value / 100).ToString(Settings.moneyFormatNoCents, LocaleManager.cultureInfo);
	}
}
