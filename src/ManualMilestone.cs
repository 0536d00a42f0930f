/// <summary>
/// Milestone that the game passes or relocks itself (park levels, landmarks): it has no condition
/// of its own, so checking it never changes it and only forcing does.
/// </summary>
public class ManualMilestone : MilestoneInfo
{
}
