/// <summary>
/// A scenario's trigger: it fires once the milestones it requires have passed (a combined
/// condition), and a forced check fires it at once. UnlockManager keeps the scenario's triggers
/// and checks them with the other milestones.
/// </summary>
public class TriggerMilestone : CombinedMilestone
{
}
