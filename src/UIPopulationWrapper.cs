using ColossalFramework.Globalization;

/// <summary>
/// A population count shown as text, formatted again only when the count changes.
/// </summary>
public class UIPopulationWrapper
{
	private uint m_Value;

	private string m_Result;

	public UIPopulationWrapper(uint value)
	{
		m_Value = value;
		m_Result = Format(value);
	}

	public string result => m_Result;

	public void Check(uint value)
	{
		if (value != m_Value)
		{
			m_Value = value;
			m_Result = Format(value);
		}
	}

	private static string Format(uint value)
	{
		return value.ToString("N0", LocaleManager.cultureInfo);
	}
}
