/// <summary>
/// Info panel of a campus area.
/// </summary>
public class CampusWorldInfoPanel : WorldInfoPanel
{
	/// <summary>
	/// The year's results changed: what the panel shows for its campus is read again.
	/// </summary>
	public void OnAcademicYearEnded()
	{
		SetTarget(m_InstanceID);
	}
}
