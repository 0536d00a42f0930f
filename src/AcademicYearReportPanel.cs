using System.Collections.Generic;
using ColossalFramework;
using ColossalFramework.UI;

/// <summary>
/// The report that pops up when an academic year ends: the closed year of one campus (its
/// reputation, students, attractiveness and academic works), with buttons to step through the
/// campuses whose year ended.
/// </summary>
public class AcademicYearReportPanel : UICustomControl
{
	private UILabel m_campusName;

	private UILabel m_reputationLevel;

	private UILabel m_studentCount;

	private UILabel m_attractiveness;

	private UILabel m_academicWorks;

	private UIButton m_previous;

	private UIButton m_next;

	// The caller's list, not a copy: it is read as it stands when the panel shows.
	private List<byte> m_campusAreas;

	private int m_index;

	private void Awake()
	{
		m_campusName = Find<UILabel>("CampusName");
		m_reputationLevel = Find<UILabel>("ReputationLevel");
		m_studentCount = Find<UILabel>("StudentCount");
		m_attractiveness = Find<UILabel>("Attractiveness");
		m_academicWorks = Find<UILabel>("AcademicWorks");
		m_previous = Find<UIButton>("Previous");
		m_next = Find<UIButton>("Next");
		m_previous.eventClick += delegate
		{
			ShowCampus(m_index - 1);
		};
		m_next.eventClick += delegate
		{
			ShowCampus(m_index + 1);
		};
		Find<UIButton>("Close").eventClick += delegate
		{
			component.Hide();
		};
	}

	/// <summary>
	/// Shows the report of campusAreas[index]; nothing shows when the list is empty.
	/// </summary>
	public void PopupPanel(List<byte> campusAreas, int index, bool focus)
	{
		m_campusAreas = campusAreas;
		if (m_campusAreas == null || m_campusAreas.Count == 0)
		{
			return;
		}
		component.Show(true);
		if (focus)
		{
			component.Focus();
		}
		ShowCampus(index);
	}

	private void ShowCampus(int index)
	{
		m_index = UnityEngine.Mathf.Clamp(index, 0, m_campusAreas.Count - 1);
		byte park = m_campusAreas[m_index];
		DistrictManager districtManager = Singleton<DistrictManager>.instance;
		DistrictYearReportData year = districtManager.m_parks.m_buffer[park].m_ledger.ReadYearData(DistrictPark.AcademicYear.Last);
		m_campusName.text = districtManager.GetParkName(park);
		m_reputationLevel.text = year.m_reputationLevel.ToString();
		m_studentCount.text = year.m_studentCount.ToString();
		m_attractiveness.text = year.m_attractiveness.ToString();
		m_academicWorks.text = year.m_academicWorksCount.ToString();
		m_previous.isEnabled = m_index > 0;
		m_next.isEnabled = m_index < m_campusAreas.Count - 1;
	}
}
