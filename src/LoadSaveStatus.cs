using ColossalFramework;
using ColossalFramework.UI;

/// <summary>
/// The status line that follows the running load or save: shown with the task's name and
/// progress while the task runs, hidden once it has ended.
/// </summary>
public class LoadSaveStatus : UICustomControl
{
	private static volatile AsyncTaskBase s_ActiveTask;

	public static AsyncTaskBase activeTask
	{
		set
		{
			s_ActiveTask = value;
		}
	}

	private void Update()
	{
		AsyncTaskBase task = s_ActiveTask;
		UIComponent status = component;
		if (status == null)
		{
			return;
		}
		if (task == null || task.completedOrFailed)
		{
			status.isVisible = false;
			return;
		}
		status.isVisible = true;
		UILabel label = status as UILabel;
		if (label != null)
		{
			label.text = task.name + " " + (int)(task.progress * 100f) + "%";
		}
	}
}
